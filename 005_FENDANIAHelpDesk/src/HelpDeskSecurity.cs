using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Extensions;
using TELVINIA.Utils.Security;
using FENDANIA.Portal;
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;

namespace FENDANIA.HelpDesk
{
    /// <summary>
    /// Bezpečnostní modul helpdesku
    /// </summary>
    public class HelpDeskSecurity : IHelpDeskSecurity
    {
        /// <summary>
        /// Kontroluje, zda uživatel může vidět ticket
        /// </summary>
        /// <param name="ticket">Požadavek k nahlédnutí</param>
        /// <returns>Pokud uživatel může nahlédnout požadavek, pak true</returns>
        public bool IsTicketAccessible(IQIHelpDeskTicket ticket)
        {
            return IsTicketAccessible(ticket, PortalController.GetUser());
        }

        /// <summary>
        /// Kontroluje, zda uživatel může vidět ticket
        /// </summary>
        /// <param name="ticket">Požadavek k nahlédnutí</param>
        /// <param name="user">Uživatel</param>
        /// <returns>Pokud uživatel může nahlédnout požadavek, pak true</returns>
        public bool IsTicketAccessible(IQIHelpDeskTicket ticket, IUser user)
        {
            if (ticket is null) return false;

            //kontroluji u přijatého uživatele, jinak u aktuálního
            if (user is null) user = PortalController.GetUser();

            //pokud se nejedná o FENDANIA uživatele, nemůže být nikdy vlastníkem uživatele
            if (!(user as IQIUser is { } qiUser)) return false;

            bool hasRights;

            //veřejný požadavek může zobrazit každý, kdo má právo PublicTicket
            if (ticket.IsPublic && PortalController.Security.HasAccessRights("PublicTicket"))
            {
                hasRights = true;
            }
            else //jinak kontroluji organizační oprávnění
            {
                hasRights = CheckRightsInternal(ticket, qiUser, "OrganizationTicket", "ChildOrganizationTicket");
            }

            return hasRights;
        }

        /// <summary>
        /// Kontroluje, zda uživatel může editovat ticket
        /// </summary>
        /// <param name="ticket">Požadavek k editaci</param>
        /// <returns>Pokud uživatel může editovat požadavek, pak true</returns>
        public bool IsTicketEditable(IQIHelpDeskTicket ticket)
        {
            return IsTicketEditable(ticket, PortalController.GetUser(), out string _);
        }

        /// <summary>
        /// Kontroluje, zda uživatel může editovat ticket
        /// </summary>
        /// <param name="ticket">Požadavek k editaci</param>
        /// <param name="errorText">Nevoli chybová hláška</param>
        /// <returns>Pokud uživatel může editovat požadavek, pak true</returns>
        public bool IsTicketEditable(IQIHelpDeskTicket ticket, out string errorText)
        {
            return IsTicketEditable(ticket, PortalController.GetUser(), out errorText);
        }

        /// <summary>
        /// Kontroluje, zda uživatel může editovat ticket
        /// </summary>
        /// <param name="ticket">Požadavek k editaci</param>
        /// <param name="user">Uživatel</param>
        /// <param name="errorText">Nevoli chybová hláška</param>
        /// <returns>Pokud uživatel může editovat požadavek, pak true</returns>
        public bool IsTicketEditable(IQIHelpDeskTicket ticket, IUser user, out string errorText)
        {
            //kontroluji u přijatého uživatele, jinak u aktuálního
            if (user is null) user = PortalController.GetUser();

            //tady má být standardní hláška
            errorText = PortalController.Globalization.GetText("Text.NoTicketRightsEdit", "Nemáte oprávnění na editaci tohoto požadavku.");

            if (!IsTicketAccessible(ticket, user)) return false;

            //pokud se nejedná o FENDANIA uživatele, nemůže být nikdy vlastníkem uživatele
            if (!(user as IQIUser is { } qiUser) || user.IsAnonymous) return false;

            bool hasRights = CheckRightsInternal(ticket, qiUser, "OrganizationEditTicket", "ChildOrganizationEditTicket");

            if (hasRights)
            {
                int StatusMask = 0;
                string maskStr = PortalController.Configuration.GetConfigurationValue("HelpDesk", "AllowEditTicketStatus");
                // The status test is applied only when the configuration value parses as an int; a
                // missing or malformed value allows editing in every status. Bit TicketStatus of
                // the mask has to be set for the status to allow editing.
                if (int.TryParse(maskStr, out StatusMask))
                {
                    //zde se testuje povolení na základě stavu požadavku
                    if (!Tools.IsBitSet(StatusMask, ticket.TicketStatus))
                    {
                        hasRights = false;
                        errorText = PortalController.Globalization.GetText("Text.NoEditTicketByStatus", "Daný stav požadavku neumožňuje jeho editaci.");
                    }
                }
            }

            // errorText is null only on success; on failure it keeps the general rights message or
            // the status-specific one.
            if (hasRights) errorText = null;

            return hasRights;
        }

        /// <summary>
        /// Kontroluje, zda uživatel může k ticketu může přidat popis
        /// </summary>
        /// <param name="ticket">Požadavek</param>
        /// <returns>Pokud uživatel může přidat popis, pak true</returns>
        public bool CanAddNewTicketDescription(IQIHelpDeskTicket ticket)
        {
            return CanAddNewTicketDescription(ticket, PortalController.GetUser(), out string _);
        }

        /// <summary>
        /// Kontroluje, zda uživatel může k ticketu může přidat popis
        /// </summary>
        /// <param name="ticket">Požadavek</param>
        /// <param name="errorText">Nevoli chybová hláška</param>
        /// <returns>Pokud uživatel může přidat popis, pak true</returns>
        public bool CanAddNewTicketDescription(IQIHelpDeskTicket ticket, out string errorText)
        {
            return CanAddNewTicketDescription(ticket, PortalController.GetUser(), out errorText);
        }

        /// <summary>
        /// Kontroluje, zda uživatel může k ticketu může přidat popis
        /// </summary>
        /// <param name="ticket">Požadavek</param>
        /// <param name="user">Uživatel</param>
        /// <param name="errorText">Nevoli chybová hláška</param>
        /// <returns>Pokud uživatel může přidat popis, pak true</returns>
        public bool CanAddNewTicketDescription(IQIHelpDeskTicket ticket, IUser user, out string errorText)
        {
            //kontroluji u přijatého uživatele, jinak u aktuálního
            if (user is null) user = PortalController.GetUser();

            //tady má být standardní hláška
            errorText = PortalController.Globalization.GetText("Text.NoTicketRightsNewDesc", "Nemáte oprávnění na přídání popisu k tomuto požadavku.");

            if (!IsTicketAccessible(ticket, user)) return false;

            IQIUser qiUser = user as IQIUser;

            // Anonymous users skip the ownership and organisation check here. Non-anonymous users
            // must be IQIUser, because CheckRightsInternal dereferences qiUser.
            if (!user.IsAnonymous)
            {
                //pokud se nejedná o FENDANIA uživatele, nemůže být nikdy vlastníkem uživatele
                bool hasRights = CheckRightsInternal(ticket, qiUser, "OrganizationNewTicketDesc", "ChildOrganizationNewTicketDesc");

                if (!hasRights) return false;
            }

            int StatusMask = 0;
            string maskStr = PortalController.Configuration.GetConfigurationValue("HelpDesk", "AllowNewTicketDescStatus");
            // The same rule as for editing: an unparsable AllowNewTicketDescStatus disables the
            // status restriction.
            if (int.TryParse(maskStr, out StatusMask))
            {
                //zde se testuje povolení na základě stavu požadavku
                if (!Tools.IsBitSet(StatusMask, ticket.TicketStatus))
                {
                    errorText = PortalController.Globalization.GetText("Text.NoNewTicketDescByStatus", "Daný stav požadavku neumožňuje přidání popisu.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Kontroluje, zda uživatel může ticket uzavřít
        /// </summary>
        /// <param name="ticket">Editovaný požadavek</param>
        /// <returns>Pokud uživatel může požadavek uzavřít, pak true</returns>
        public bool CanCloseTicket(IQIHelpDeskTicket ticket)
        {
            return CanCloseTicket(ticket, PortalController.GetUser());
        }

        /// <summary>
        /// Kontroluje, zda uživatel může ticket uzavřít
        /// </summary>
        /// <param name="ticket">Editovaný požadavek</param>
        /// <param name="user">Uživatel</param>
        /// <returns>Pokud uživatel může požadavek uzavřít, pak true</returns>
        public bool CanCloseTicket(IQIHelpDeskTicket ticket, IUser user)
        {
            //kontroluji u přijatého uživatele, jinak u aktuálního
            if (user is null) user = PortalController.GetUser();

            if (!IsTicketAccessible(ticket, user)) return false;

            //Práva na uzavření požadavku
            if (!PortalController.Security.HasAccessRights("CloseTicket")) return false;

            bool hasRights = false;

            IQIUser qiUser = user as IQIUser;

            // Anonymous users always get false, because hasRights starts as false.
            if (!user.IsAnonymous)
            {
                //pokud se nejedná o FENDANIA uživatele, nemůže být nikdy vlastníkem uživatele
                hasRights = CheckRightsInternal(ticket, qiUser, "OrganizationCloseTicket", "ChildOrganizationCloseTicket");
            }

            return hasRights;
        }

        /// <summary>
        /// Univerzální kontrola práv
        /// </summary>
        /// <param name="ticket">Požadavek</param>
        /// <param name="qiUser">Uživatel</param>
        /// <param name="rightsName">Jméno zákl. oprávnění</param>
        /// <param name="childRightsName">Jméno nadřízeného oprávnění</param>
        /// <returns>Pokud je povoleno, pak true</returns>
        private bool CheckRightsInternal(IQIHelpDeskTicket ticket, IQIUser qiUser, string rightsName, string childRightsName)
        {
            //stejný uživatel vždy může
            bool hasRights = qiUser.Equals(ticket.User);

            if (!hasRights)
            {
                //porovnávám, zda uživatel tiketu a současný uživatel jsou ze stejné organizace
                if (PortalController.Security.HasAccessRights(rightsName))
                {
                    if (ticket.OrganizationInstance != null && qiUser.Organization != null &&
                        ticket.OrganizationInstance.Equals(qiUser.Organization))
                    {
                        hasRights = true;

                        //pokud je vyplněná přenášená organizace, pak se nejedná o standard a musí se testovat celý záznam
                        if (qiUser.NextOrganizationIC != 0)
                        {
                            // When the user carries a forwarded organisation (NextOrganizationIC
                            // not 0), matching organisations are not enough; the ticket's
                            // recipient IC/U pair has to equal the forwarded pair too.
                            hasRights = ticket.RecipientIC == qiUser.NextOrganizationIC && ticket.RecipientU == qiUser.NextOrganizationU;
                        }
                    }
                }

                //kontroluji nadřízenou organizaci
                if (!hasRights && PortalController.Security.HasAccessRights(childRightsName))
                {
                    // With a forwarded organisation, the child right falls back to the
                    // same-organisation test, without the recipient check above; without one, the
                    // ticket's organisation has to be the parent of the user's organisation.
                    if (qiUser.NextOrganizationIC != 0)
                    {
                        //v tomto případě kontroluji, zda uživatel je ze stejné organizace.
                        hasRights = (ticket.OrganizationInstance != null && qiUser.Organization != null && ticket.OrganizationInstance.Equals(qiUser.Organization));
                    }
                    else
                    {
                        //pokud jsou vystupňovaná práva, pak kontroluji, zda organizace požadavku je nadřízená vůči organizaci uživatele
                        hasRights = (ticket.OrganizationInstance != null && qiUser.Organization != null &&
                            qiUser.Organization.Equals(ticket.OrganizationInstance.ParentOrganizationIC, ticket.OrganizationInstance.ParentOrganizationU));
                    }
                }
            }

            return hasRights;
        }


        /// <summary>
        /// Vypočte hash tiketu a k němu data, která jsou zkalkulována (pro budoucí kontrolu, zda data nebyla porušena)
        /// </summary>
        /// <param name="ticket">Požadavek</param>
        /// <returns>Tuple hexadecimální HASH a elment s daty, která jsou stejná pro vytvoření hash.</returns>
        public (string, XElement) CalculateHash(IQIHelpDeskTicket ticket)
        {
            return CalculateHash(ticket, new SHA512Managed());
        }

        /// <summary>
        /// Vypočte hash tiketu a k němu data, která jsou zkalkulována (pro budoucí kontrolu, zda data nebyla porušena)
        /// </summary>
        /// <param name="ticket">Požadavek</param>
        /// <param name="hashAlgorithm">Algoritmus pro hash</param>
        /// <returns>Tuple hexadecimální HASH a elment s daty, která jsou stejná pro vytvoření hash.</returns>
        public (string, XElement) CalculateHash(IQIHelpDeskTicket ticket, HashAlgorithm hashAlgorithm)
        {
            XElement xElement = new XElement("Ticket");

            //properties
            XElement xProps = new XElement("Properties");
            xElement.Add(xProps);
            foreach (var itm in FENDANIA.Portal.EntityHelper.GetEntityPropertyMapper<IQIHelpDeskTicket>().GetPropertiesList())
            {
                // Properties in _hashIgnoreProps and empty properties are left out, so sync and
                // bookkeeping fields can change without altering the hash; adding a name to that
                // list changes every hash computed afterwards.
                if (Array.IndexOf(_hashIgnoreProps, itm) == -1 && !ticket.IsPropertyEmpty(itm))
                {
                    //ext_ standardně odeberu - je to rozšíření OnlineGIS'u, které je také třeba odstínit.
                    string nm = itm;
                    // The "ext_" prefix is removed, so "ext_Foo" and "Foo" both give the element
                    // "Foo"; if both exist on one entity, two elements with the same name are
                    // written.
                    if (nm.StartsWith("ext_")) nm = nm.Substring(4);

                    xProps.Add(new XElement(nm,
                        EntityHelper.GetStringValue(FENDANIA.Portal.EntityHelper.GetEntityPropertyMapper<IQIHelpDeskTicket>().GetProperty(ticket, itm))));
                }
            }


            //podmínka pro dohledání záznamů k požadavku
            IEntityPropertyMapper dm = FENDANIA.Portal.EntityHelper.GetEntityPropertyMapper<IQIHelpDeskTicketDesc>();
            string[] props = dm.GetPropertiesList();

            Condition condition = PortalUtils.AddICUCondition("TicketIC", "TicketU", ticket.IC, ticket.U);

            // Notes are loaded newest first ("Date DESC", no limit), and this order sets the
            // element order inside the hashed XML, so a different sort order gives a different
            // hash for the same data.
            IQIHelpDeskTicketDesc[] descs = FENDANIA.Portal.EntityHelper.GetEntities<IQIHelpDeskTicketDesc>(condition, "Date DESC", -1);
            if (descs != null && descs.Length > 0)
            {
                XElement xDescs = new XElement("Descriptions");
                xElement.Add(xDescs);

                foreach (var desc in descs)
                {
                    XElement xDesc = new XElement("Description");
                    xDescs.Add(xDesc);

                    //properties
                    xProps = new XElement("Properties");
                    xDesc.Add(xProps);

                    foreach (var itm in props)
                    {
                        if (Array.IndexOf(_hashIgnoreProps, itm) == -1 && !desc.IsPropertyEmpty(itm))
                        {
                            //ext_ standardně odeberu - je to rozšíření OnlineGIS'u, které je také třeba odstínit.
                            string nm = itm;
                            if (nm.StartsWith("ext_")) nm = nm.Substring(4);

                            xProps.Add(new XElement(nm,
                                EntityHelper.GetStringValue(dm.GetProperty(desc, itm))));
                        }
                    }

                    var atts = HelpDeskController.Attachments.GetAttachments(desc, null);
                    if (atts != null && atts.Length > 0)
                    {
                        XElement xAttsDesc = new XElement("Attachments");
                        // The Attachments element is added to Descriptions as a sibling after its
                        // Description, not inside it; verification has to rebuild exactly this
                        // structure to get the same hash.
                        xDescs.Add(xAttsDesc);
                        //ukázka přílohy
                        foreach (var att in atts)
                        {
                            var xAtt = new XElement("Attachment");
                            xAttsDesc.Add(xAtt);

                            // An attachment with no resolvable path still gets an empty Attachment
                            // element, so the count of attachments is hashed even when their
                            // content is not; a path that is not empty but missing on disk makes
                            // File.Open throw.
                            string fullPath = HelpDeskController.Attachments.GetAttachmentFullPath(ticket, att);

                            if (!string.IsNullOrEmpty(fullPath))
                            {
                                string attHash;

                                using (FileStream fileStream = File.Open(fullPath, FileMode.Open, FileAccess.Read))
                                {
                                    // The same hashAlgorithm object hashes each attachment and
                                    // then the final XML, so it has to be reusable after each
                                    // ComputeHash-style call.
                                    attHash = SecTools.GetHash(hashAlgorithm, fileStream);
                                }

                                xAtt.SetAttributeValue("Name", att.Name);
                                xAtt.SetAttributeValue("FileName", att.FileName);
                                xAtt.SetAttributeValue("FileSize", att.FileSize);

                                xAtt.Add(attHash);
                            }
                        }
                    }
                }
            }

            // The Date uses local time and is informational only, since it lies outside the hashed
            // element.
            var ret_xElement = new XElement("TicketSignature", new XAttribute("Date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));

            ret_xElement.Add(xElement);


            //Xml podepisu
            MemoryStream mem = new MemoryStream();
            // The hash covers only the "Ticket" element, not its "TicketSignature" wrapper, so the
            // Date attribute and the Hash element stay outside the hashed bytes; otherwise the
            // hash would differ on every call.
            xElement.Save(mem, SaveOptions.None);

            mem.Position = 0;

            // Exclusive C14N fixes whitespace, attribute order and namespace handling, so the same
            // ticket data gives the same bytes, and the same hash, whenever the XML is rebuilt and
            // verified later.
            XmlDsigC14NTransform t = new XmlDsigC14NTransform
            {
                Algorithm = "http://www.w3.org/2001/10/xml-exc-c14n#"
            };

            t.LoadInput(mem);

            Stream s = (Stream)t.GetOutput(typeof(Stream));
            //Hash byte[] kvůli signování, dalším šifrováním..
            byte[] hash = hashAlgorithm.ComputeHash(s);
            //Hexadecimální řetezec kvůli HTML
            string hashStr = hash.ToHexString();

            ret_xElement.Add(new XElement("Hash",hashStr));

            return (hashStr, ret_xElement);
        }

        public bool VerifySignature(byte[] data, byte[] signature, byte[] certificate)
        {
            // The certificate supplies only the public key; its validity or chain is not checked
            // here.
            using (var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(certificate))
            {
                // Vypočítání hashe dat pomocí algoritmu SHA-256
                var sha256 = new SHA256Managed();
                // The data is hashed once with SHA-256 here, and the deformatter receives that
                // hash, so the signature has to be PKCS#1 v1.5 over SHA-256 of the raw data.
                byte[] hash = sha256.ComputeHash(data);

                // Ověření platnosti podpisu pomocí asymetrického algoritmu
                AsymmetricAlgorithm publicKey = cert.PublicKey.Key;
                RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(publicKey);
                // Nastavení algoritmu pro hashování
                deformatter.SetHashAlgorithm("SHA256");
                // Ověření platnosti podpisu
                bool isValid = deformatter.VerifySignature(hash, signature);

                // Uvolnění zdrojů
                cert.Reset();

                return isValid;
            }
        }

        private static readonly string[] _hashIgnoreProps = new string[]
        {
            "IC", "U", "LastUpdate", "InternalID", "LastISUpdate", "XMLTicketData", "ProcessStatus", "ErrorMessage",
            "SyncStartDate", "SyncEndDate", "SyncLastCallDate", "SyncRetryCount", "XMLTicketDescData", "IsSystemCreated"
        };
    }
}
