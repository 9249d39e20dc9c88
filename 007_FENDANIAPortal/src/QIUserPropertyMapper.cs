/*
 * Maps the flat property names of a portal user onto the organization, person and recipient
 * entities behind it, so callers can read, type and write them through one IQIUser. The
 * constructor builds _allProps from three property groups plus the recipient names and
 * CookiesConsent. hasProperty and getPropertiesList advertise these names, while getProperty,
 * getPropertyType and setProperty route each one to its backing entity. getPerson and
 * getOrganization find that entity, trying RegistrationData first, then temporary entities, then
 * stored records. The UsePersonRecipientData setting, read on every call, decides whether address
 * and recipient values come from the person or from the organization.
 */
using System;
using System.Collections.Generic;
using FENDANIA.Portal.Data;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;

namespace FENDANIA.Portal
{
    public class QIUserPropertyMapper : EntityPropertyMapperBase
    {
        private readonly string[] _allProps;
        /// <summary>
        /// Names read from and written to the user's organization. The exceptions are
        /// DealerCategoryIC and DealerCategoryU, which getProperty computes instead.
        /// </summary>
        private readonly string[] _orgProps =
            new string[]
            {
                "OrganizationName",
                "OrganizationCode",
                "VATNumber",
                "RegNumber",
                "TaxNumber",
                "DealerCategoryName",
                "DealerCategoryIC",
                "DealerCategoryU",
                "Currency",
                "IndDiscountPctBasic",
                "ShippingAddressIC",
                "ShippingAddressU",
                "NoVATClaim",
                "PricesStated",
                "PreferredShipmentMethodIC",
                "PreferredShipmentMethodU",
                "PreferredPaymentMethodIC",
                "PreferredPaymentMethodU"
            };
        /// <summary>
        /// Names read from and written to the user's person record.
        /// </summary>
        private readonly string[] _personProps =
            new string[]
            {
                "FirstName","LastName","SendInfoApproval"
            };
        /// <summary>
        /// Address names. They are served by the organization or by the person, depending on
        /// UsePersonRecipientData and on which links the user has.
        /// </summary>
        private readonly string[] _commonProps =
            new string[]
                {

                    "Street",
                    "City",
                    "ZIPCode",
                    "District",
                    "Country","CountryIC", "CountryU"
                };

        public QIUserPropertyMapper()
        {
            entityInstance = new QIUser();
            List<string> list = new List<string>();
            list.AddRange(_orgProps);
            list.AddRange(_personProps);
            list.AddRange(_commonProps);
            // When the organization supplies recipient names, the prefix is dropped: RecipientCity
            // becomes City and RecipientName becomes OrganizationName. When the person supplies
            // them, the full name is used.
            list.AddRange(new string[] { "RecipientName", "RecipientStreet", "RecipientCity", "RecipientZIPCode", "RecipientCountry", "RecipientCountryIC", "RecipientCountryU" });
            // CookiesConsent is held on no entity. It goes through the IPortalPersistence service,
            // keyed by the current user id.
            list.Add("CookiesConsent");

            _allProps = list.ToArray();
        }

        protected override bool hasProperty(string propertyName, out EntityPropertyOrigin propertyOrigin)
        {
            // Names found in _allProps or known to the country helper are reported as entity
            // properties; any other name goes to the base mapper.
            if (Array.IndexOf(_allProps, propertyName) > -1)
            {
                propertyOrigin = EntityPropertyOrigin.EntityProperty;
                return true;
            }
            else if (src.CountryPropertyMapperHelper.HasProperty(propertyName))
            {
                propertyOrigin = EntityPropertyOrigin.EntityProperty;
                return true;
            }
            return base.hasProperty(propertyName, out propertyOrigin);
        }
        protected override string[] getPropertiesList()
        {
            // Merges the base names with _allProps. Names known only to the country helper are
            // accepted by hasProperty but are not listed here.
            return TELVINIA.Utils.Collections.Tools.MergeStringArrays(base.getPropertiesList(), _allProps);
        }

        protected override object getProperty(IEntity entity, string propertyName)
        {
            IQIUser user = entity as IQIUser;
            if (user == null)
                return null;
            // CookiesConsent is read for PortalController.User.CurrentUserId, not for the passed
            // entity.
            if (propertyName == "CookiesConsent")
            {
                var ps = PortalController.GetService<IPortalPersistence>();
                var b = Tools.ToBool(ps?.Get(propertyName, null, PortalController.User.CurrentUserId));

                return b;
            }

            // The key User.UsePersonRecipientData is used first; UsePersonRecipientData is read
            // only when the first key returns null.
            bool usePersonRecipientData = Tools.StringToBool(
                PortalController.Configuration.GetConfigurationValue(null, "User.UsePersonRecipientData")
                                                    ?? PortalController.Configuration.GetConfigurationValue(null, "UsePersonRecipientData"));
            // Every mapped lookup below applies only to users that are not new. A new user goes
            // straight to the base mapper.
            if ((user.State & EntityState.IsNewEntity) == 0)
            {
                // Password is read from ClearPassword on the user, then from the ticket's
                // System.ClearPassword item. If both are missing, the lookup continues through the
                // later branches and finally reaches the base mapper.
                if ("Password".Equals(propertyName))
                {
                    string password = user["ClearPassword"] as string;
                    if (!string.IsNullOrEmpty(password))
                        return password;

                    IInstanceTicket ticket = PortalController.GetTicket();
                    if (ticket != null)
                    {
                        password = ticket.Items["System.ClearPassword"] as string;
                        if (password != null)
                            return password;
                    }
                }
                // Answer follows the same order, using ClearAnswer and then System.ClearAnswer.
                if ("Answer".Equals(propertyName))
                {
                    string answer = user["ClearAnswer"] as string;
                    if (!string.IsNullOrEmpty(answer))
                        return answer;

                    IInstanceTicket ticket = PortalController.GetTicket();
                    if (ticket != null)
                    {
                        answer = ticket.Items["System.ClearAnswer"] as string;
                        if (answer != null)
                            return answer;
                    }

                }
                
                // The country helper gets the first try at every remaining name. Any non-null
                // result from it wins over all the branches below.
                string propVal = src.CountryPropertyMapperHelper.GetProperty(propertyName, entity);
                if (propVal != null)
                {
                    return propVal;
                }

                // For recipient names, a user with no resolvable person is forced onto
                // organization data, even when the setting asks for the person.
                if (propertyName.StartsWith("Recipient"))
                {
                    IPerson person = getPerson(user);
                    if (person == null)
                        usePersonRecipientData = false;

                    if (!usePersonRecipientData)
                    {
                        IQIOrganization org = getOrganization(user) as IQIOrganization;
                        if (org != null)
                        {
                            IQIOrganization recipData = null;
                            // The shipping address is taken from the registration XML's
                            // ShippingAddress first. Next comes the stored organization named by
                            // ShippingAddressIC/ShippingAddressU, when ShippingAddressU > 0. Last
                            // comes a new empty organization, so a user with no address gets that
                            // entity's values rather than null.
                            if (!string.IsNullOrEmpty(user.XMLRegistrationData))
                                recipData = user.RegistrationData.ShippingAddress;
                            if (recipData == null && org.ShippingAddressU > 0)
                            {
                                if (recipData == null)
                                {
                                    recipData = PortalController.Entity.GetEntityByICU<IOrganization>(org.ShippingAddressIC, org.ShippingAddressU) as IQIOrganization;
                                }
                            }
                            if (recipData == null)
                            {
                                recipData = EntityHelper.CreateNewEntity<IOrganization>() as IQIOrganization;
                            }
                            if (recipData == null)
                                return null;
                            // Example: RecipientZIPCode becomes ZIPCode, and RecipientName becomes
                            // OrganizationName, before the address entity is read.
                            if (propertyName.Equals("RecipientName"))
                                propertyName = "OrganizationName";
                            else
                                propertyName = propertyName.Substring("Recipient".Length);
                            return EntityHelper.GetEntityProperty(recipData, propertyName);
                        }
                    }
                    // Reached when the setting selects the person or no organization resolves. The
                    // person is then read with the full Recipient-prefixed name.
                    if (person == null)
                        return null;
                    return EntityHelper.GetEntityProperty(person, propertyName);
                }
                
                if (Array.IndexOf(_orgProps, propertyName) > -1)
                {
                    // Dealer category values come from GetDealerICU, not from the organization.
                    // Each branch asks for both parts and returns one of them.
                    if ("DealerCategoryIC".Equals(propertyName))
                    {
                        long iC;
                        int u;
                        PortalController.User.GetDealerICU(user, out iC, out u);
                        return iC;
                    }
                    if ("DealerCategoryU".Equals(propertyName))
                    {
                        long iC;
                        int u;
                        PortalController.User.GetDealerICU(user, out iC, out u);
                        return u;
                    }
                    // When both exist, the organization in the registration data overrides the
                    // linked one. When neither exists, a new empty organization supplies default
                    // values.
                    IOrganization org = null;
                    if (user.OrganizationIC != 0)
                    {
                        org = user.Organization;
                    }
                    if (user.RegistrationData != null && user.RegistrationData.Organization != null)
                    {
                        org = user.RegistrationData.Organization;
                    }
                    if (org == null) org = EntityHelper.CreateNewEntity<IOrganization>();
                    if (org == null) return null;

                    return EntityHelper.GetEntityProperty(org, propertyName);
                }
                if (Array.IndexOf(_personProps, propertyName) > -1)
                {
                    // Person names come from the registration data first, or else from the stored
                    // person named by PersonIC/PersonU. If there is no person, the result is null.
                    IPerson person = null;
                    if (user.RegistrationData != null && user.RegistrationData.Person != null)
                    {
                        person = user.RegistrationData.Person;
                    }
                    else if (user.PersonIC != 0)
                        person = PortalController.Entity.GetEntityByICU<IPerson>(user.PersonIC, user.PersonU);
                    if (person == null)
                        return null;
                    return EntityHelper.GetEntityProperty(person, propertyName);
                }
                if (Array.IndexOf(_commonProps, propertyName) > -1)
                {
                    IEntity commonEntity = null;
                    // The stored organization is used when it is linked and either the setting is
                    // off or no person is linked; otherwise the stored person is used. Example:
                    // OrganizationIC 5, PersonIC 7, setting on gives the person. If neither loads,
                    // the registration data's organization is used, then its person.
                    if (user.OrganizationIC != 0 && (!usePersonRecipientData || user.PersonIC == 0))
                        commonEntity = PortalController.Entity.GetEntityByICU<IOrganization>(user.OrganizationIC, user.OrganizationU);
                    else if (user.PersonIC != 0)
                        commonEntity = PortalController.Entity.GetEntityByICU<IPerson>(user.PersonIC, user.PersonU);
                    if (commonEntity == null)
                    {
                        IOrganization org = null;
                        IPerson person = null;
                        if (user.RegistrationData != null)
                        {
                            org = user.RegistrationData.Organization;
                            person = user.RegistrationData.Person;
                        }
                        commonEntity = (IEntity)org ?? person;
                    }
                    if (commonEntity == null)
                        return null;
                    return EntityHelper.GetEntityProperty(commonEntity, propertyName);
                }
                // Reading OrganizationIC or PersonIC on a user whose registration data holds that
                // entity, but who has no link yet, writes long.MaxValue with U 0 onto the user.
                // The link then reads as non-zero, and setProperty treats long.MaxValue as having
                // no stored record.
                if (propertyName.Equals("OrganizationIC") && user.OrganizationIC == 0 && user.RegistrationData != null)
                {
                    if (user.RegistrationData.Organization != null)
                    {
                        user.OrganizationIC = long.MaxValue;
                        user.OrganizationU = 0;
                    }
                }
                if (propertyName.Equals("PersonIC") && user.PersonIC == 0 && user.RegistrationData != null)
                {
                    if (user.RegistrationData.Person != null)
                    {
                        user.PersonIC = long.MaxValue;
                        user.PersonU = 0;
                    }
                }
            }
            return base.getProperty(entity, propertyName);
        }
        
        /// <summary>
        /// Types come from the backing entity's mapper. The organization mapper covers _orgProps.
        /// The person mapper covers _personProps and every Recipient name. Address names use the
        /// same organization-or-person choice as getProperty. If no mapper is registered, the
        /// result is null.
        /// </summary>
        protected override Type getPropertyType(string propertyName)
        {
            if (propertyName == "CookiesConsent")
            {
                return typeof(bool);
            }
            bool usePersonRecipientData = Tools.StringToBool(
                PortalController.Configuration.GetConfigurationValue(null, "User.UsePersonRecipientData")
                                                    ?? PortalController.Configuration.GetConfigurationValue(null, "UsePersonRecipientData"));
            // The user comes from the inherited mappedEntity, and only the address branch uses it.
            IQIUser user = mappedEntity as IQIUser;
            
            if (Array.IndexOf(_orgProps, propertyName) > -1)
            {
                IEntityPropertyMapper mapper = EntityHelper.GetEntityPropertyMapper<IOrganization>();
                if (mapper == null)
                    return null;
                return mapper.GetPropertyType(propertyName);
            }
            if (Array.IndexOf(_personProps, propertyName) > -1
                || propertyName.StartsWith("Recipient"))
            {
                IEntityPropertyMapper mapper = EntityHelper.GetEntityPropertyMapper<IPerson>();
                if (mapper == null)
                    return null;
                return mapper.GetPropertyType(propertyName);
            }
            if (Array.IndexOf(_commonProps, propertyName) > -1)
            {
                IEntityPropertyMapper mapper = null;
                if (user.OrganizationIC != 0 && (!usePersonRecipientData || user.PersonIC == 0))
                    mapper = EntityHelper.GetEntityPropertyMapper<IOrganization>();
                else
                    mapper = EntityHelper.GetEntityPropertyMapper<IPerson>();
                if (mapper == null)
                    return null;
                return mapper.GetPropertyType(propertyName);
            }
            
            return base.getPropertyType(propertyName);
        }

        protected override void setProperty(IEntity entity, string propertyName, object value)
        {
            // CookiesConsent is stored for the current user as a lowercase "true" or "false". If
            // the persistence service is missing, the write is dropped.
            if (propertyName == "CookiesConsent")
            {
                var ps = PortalController.GetService<IPortalPersistence>();
                if (ps == null)
                {
                    return;
                }
                ps.Set(propertyName, null, PortalController.User.CurrentUserId, Tools.ToBool(value).ToString().ToLowerInvariant());
                return;
            }
            bool usePersonRecipientData = Tools.StringToBool(
                            PortalController.Configuration.GetConfigurationValue(null, "User.UsePersonRecipientData")
                                                                ?? PortalController.Configuration.GetConfigurationValue(null, "UsePersonRecipientData"));
            IQIUser user = entity as IQIUser;
            if (user != null)
            {
                if (propertyName.StartsWith("Recipient"))
                {
                    // In the recipient and address branches, a link equal to long.MaxValue
                    // (stamped by getProperty) counts as absent.
                    bool useOrg = user.OrganizationIC != 0 && user.OrganizationIC < long.MaxValue;
                    IEntity person = (user.PersonIC != 0 && user.PersonIC < long.MaxValue) ? getPerson(user) : null;
                    IEntity recip = null;
                    // The organization is the recipient when it is linked and either the setting
                    // is off or no person resolves; it receives the name with the prefix stripped.
                    // Otherwise the person receives the full Recipient name. If neither applies,
                    // the write is skipped.
                    if (useOrg && (!usePersonRecipientData || person == null))
                    {
                        recip = getOrganization(user);
                        if (propertyName.Equals("RecipientName"))
                            propertyName = "OrganizationName";
                        else
                            propertyName = propertyName.Substring("Recipient".Length);
                    }
                    else if (person != null)
                    {
                        recip = person;
                    }
                    if (recip == null) return;
                    ((IEntity)recip)[propertyName] = value;
                    return;
                }
                if (Array.IndexOf(_orgProps, propertyName) > -1)
                {
                    // The value is written to whatever getOrganization returns, which may be a
                    // registration or temporary entity. Nothing is written when none resolves.
                    IOrganization org = getOrganization(user);
                    if (org == null)
                        return;
                    org[propertyName] = value;
                    return;
                }
                if (Array.IndexOf(_personProps, propertyName) > -1)
                {
                    // Same as the organization branch, using whatever getPerson returns.
                    IPerson person = getPerson(user);
                    if (person == null)
                        return;
                    person[propertyName] = value;
                    return;
                }
                if (Array.IndexOf(_commonProps, propertyName) > -1)
                {
                    IEntity commonEntity = null;
                    // Same organization-or-person choice as getProperty, except that links at
                    // long.MaxValue are skipped. Example: OrganizationIC set to long.MaxValue with
                    // a real PersonIC writes to the person.
                    if (user.OrganizationIC != 0 && user.OrganizationIC < long.MaxValue && (!usePersonRecipientData || user.PersonIC == 0))
                    {
                        commonEntity = getOrganization(user);
                    }
                    else if (user.PersonIC != 0 && user.PersonIC < long.MaxValue)
                    {
                        commonEntity = getPerson(user);
                    }
                    if (commonEntity == null)
                        return;
                    ((IEntity)commonEntity)[propertyName] = value;

                    return;
                }
            }
            // Reached for names outside these groups and for entities that are not IQIUser.
            base.setProperty(entity, propertyName, value);
        }
        /// <summary>
        /// Lookup order: RegistrationData.Person, then a temporary entity under PersonIC/PersonU,
        /// then the stored person. The last try is a temporary entity keyed by "$Person$" plus the
        /// login's hash code. The result may be null.
        /// </summary>
        private IPerson getPerson(IQIUser qiUser)
        {
            IPerson person = null;
            if (qiUser.RegistrationData != null
                && qiUser.RegistrationData.Person != null)
                person = qiUser.RegistrationData.Person;
            if (person == null && qiUser.PersonIC != 0)
            {
                person = PortalController.Entity.GetTemporaryEntity<IPerson>(qiUser.PersonIC, qiUser.PersonU);
                if (person == null)
                    person = PortalController.Entity.GetEntityByICU<IPerson>(qiUser.PersonIC, qiUser.PersonU);
            }
            if (person == null && qiUser.Login != null)
                person = PortalController.Entity.GetTemporaryEntity<IPerson>("$Person$" + qiUser.Login.GetHashCode().ToString());
            return person;
        }
        /// <summary>
        /// Same order as getPerson, except that the service's IOrganization instance is reused when
        /// it matches OrganizationIC/OrganizationU, before the temporary and stored lookups.
        /// </summary>
        private IOrganization getOrganization(IQIUser qiUser)
        {
            IOrganization org = null;
            if (qiUser.RegistrationData != null
                && qiUser.RegistrationData.Organization != null)
                org = qiUser.RegistrationData.Organization;
            if (org == null && qiUser.OrganizationIC != 0)
            {
                IQIOrganization svcOrg = PortalController.GetService<IOrganization>() as IQIOrganization;
                if (svcOrg != null && ((IQIObjectBase)svcOrg).Equals(qiUser.OrganizationIC, qiUser.OrganizationU))
                    org = svcOrg;
                else
                {
                    org = PortalController.Entity.GetTemporaryEntity<IOrganization>(qiUser.OrganizationIC, qiUser.OrganizationU);
                    if (org == null)
                        org = PortalController.Entity.GetEntityByICU<IOrganization>(qiUser.OrganizationIC, qiUser.OrganizationU);
                }
            }

            if (org == null && qiUser.Login != null)
                org = PortalController.Entity.GetTemporaryEntity<IOrganization>("$Organization$" + qiUser.Login.GetHashCode().ToString());
            return org;
        }
	}
}
