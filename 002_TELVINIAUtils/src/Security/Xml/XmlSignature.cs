/*
 * Signs an XmlDocument with an enveloped XML signature and checks such signatures. Signing digests
 * the whole document, embeds the RSA or DSA public key and an optional X509 certificate in
 * KeyInfo, and appends the Signature element to the root; an optional signer name and ID travel as
 * a data object in the signature. Verification finds the first dsig:Signature, checks it with the
 * key it carries, and can then compare that key with an expected one. Results come back as a
 * SignedDocumentInfo.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace TELVINIA.Utils.Security.Xml
{
    public class XmlSignature
    {
        public static string PublicKey = "30818902818100A6C58FB247DB888BD9E827CBB722C030CF13A4EE122B7473E89513FF76C3DC912390A1B8954F6231735BDCD95AFA67ECD0A4BB5382A8E5AFF3BE791FC421C6F76ED78A46811923F6D808CDFEC9E57FB16C8346376D3001FA93AD1F5A5972A63324A86A0B077E14C158069AB489A62EBB7F92D9E59B09E12CEFDB337DF35F0A450203010001";

        private const string _xpathTransString = "<XPath xmlns:my=\"urn://PL.QI\">ancestor-or-self::my:SignerID</XPath>";

        AsymmetricAlgorithm _signingKey = null;
        X509Certificate _x509Cert = null;

        public XmlSignature(AsymmetricAlgorithm signingKey)
        {
            // Goes through the setter, so a null key is replaced there.
            SigningKey = signingKey;
        }

        public X509Certificate X509Certificate { get { return _x509Cert; } set { _x509Cert = value; } }
        public AsymmetricAlgorithm SigningKey
        {
            get { return _signingKey; }
            set
            {
                // A null value gets a freshly generated RSA key, which verifies only against
                // itself; callers can read it back through SigningKey.
                if (value == null)
                    _signingKey = RSA.Create();
                else
                    _signingKey = value;

            }

        }

        public string SignMessage(XmlDocument messageToSign)
        {
            return SignMessage(messageToSign, null, null);
        }

        /// <summary>
        /// Modifies messageToSign in place and returns its full outer XML including the signature.
        /// </summary>
        public string SignMessage(XmlDocument messageToSign, string signerName, string signerID)
        {
            SignedXml signedXml = new SignedXml(messageToSign);
            signedXml.SigningKey = SigningKey;

            // An empty URI references the whole containing document.
            Reference reference = new Reference("");

            // Excludes the Signature element from the digest; it is appended to the same document
            // after signing.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());

            signedXml.AddReference(reference);

            if (signerName != null || signerID != null)
            {
                DataObject data = new DataObject();
                data.Id = "signer";
                XmlDocument tmpDoc = new XmlDocument();
                // SecurityElement.Escape keeps values with characters such as < or & from breaking
                // the XML being parsed.
                tmpDoc.LoadXml("<qi:SignerData xmlns:qi=\"urn:PL.QI\"><qi:SignerName>" + (signerName == null ? "" : System.Security.SecurityElement.Escape(signerName)) + "</qi:SignerName><qi:SignerID>" + (signerID == null ? "" : System.Security.SecurityElement.Escape(signerID)) + "</qi:SignerID></qi:SignerData>");
                data.Data = tmpDoc.ChildNodes;
                signedXml.AddObject(data);
                Reference dataReference = new Reference("#signer");
                tmpDoc.LoadXml(_xpathTransString);
                XmlDsigXPathTransform xTrans = new XmlDsigXPathTransform();
                xTrans.LoadInnerXml(tmpDoc.ChildNodes);
                dataReference.AddTransform(xTrans);
            }

            reference.AddTransform(new XmlDsigC14NTransform());


            signedXml.AddReference(reference);

            KeyInfo keyInfo = new KeyInfo();

            KeyInfoClause keyClause;
            // The key type picks the KeyInfo clause; any other algorithm throws
            // ApplicationException.
            if (SigningKey is RSA)
                keyClause = new RSAKeyValue((RSA)SigningKey);
            else if (SigningKey is DSA)
                keyClause = new DSAKeyValue((DSA)SigningKey);
            else
                throw new System.ApplicationException("Unknown Assymetric Algorithm : " + SigningKey.GetType().ToString());

            // Carrying the public key lets VerifyMessage check the signature without an external
            // key.
            keyInfo.AddClause(keyClause);

            // if the certificate is available add in into the
            // signature key info
            if (_x509Cert != null)
                keyInfo.AddClause(new KeyInfoX509Data(_x509Cert));

            signedXml.KeyInfo = keyInfo;

            // Must run before GetXml, which needs the computed signature value.
            signedXml.ComputeSignature();
            messageToSign.DocumentElement.AppendChild(signedXml.GetXml());

            return messageToSign.OuterXml;
        }

        public SignedDocumentInfo VerifyMessage(XmlDocument messageToVerify)
        {
            XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(new NameTable());
            xmlNamespaceManager.AddNamespace("dsig", "http://www.w3.org/2000/09/xmldsig#");
            xmlNamespaceManager.AddNamespace("qi", "urn:PL.QI");

            // Takes the first Signature element anywhere in the document; with none, LoadXml
            // receives null and throws.
            XmlElement element = (XmlElement)messageToVerify.SelectSingleNode("//dsig:Signature", xmlNamespaceManager);

            SignedXml signedXml = new SignedXml(messageToVerify);
            signedXml.LoadXml(element);

            AsymmetricAlgorithm publicKey;
            // Checks against the key in KeyInfo and returns that key for later comparison.
            bool result = signedXml.CheckSignatureReturningKey(out publicKey);

            SignedDocumentInfo sdi = new SignedDocumentInfo(messageToVerify, signedXml, publicKey, result);
            return sdi;
        }

        public SignedDocumentInfo VerifyMessage(XmlDocument messageToVerify, AsymmetricAlgorithm publicKey)
        {
            SignedDocumentInfo signedDocumentInfo = VerifyMessage(messageToVerify);
            // Compares only public parameters; a valid signature made with another key is marked
            // unverified.
            if (publicKey.ToXmlString(false) != signedDocumentInfo.PublicKey.ToXmlString(false))
            {
                signedDocumentInfo.setVerified(false);
            }
            return (signedDocumentInfo);
        }

        /// <summary>
        /// Contains information about signed document
        /// </summary>
        public class SignedDocumentInfo
        {
            XmlDocument _document = null;
            SignedXml _signedXml = null;
            AsymmetricAlgorithm _publicKey = null;
            bool _verified = false;

            internal SignedDocumentInfo(XmlDocument document, SignedXml signedXml, AsymmetricAlgorithm publicKey, bool verified)
            {
                _document = document;
                _signedXml = signedXml;
                _publicKey = publicKey;
                _verified = verified;
            }

            public ArrayList KeyInfo
            {
                get
                {
                    if (_signedXml == null)
                        return null;

                    // Copies the clauses into a new list, so changes to it do not reach the
                    // SignedXml.
                    ArrayList keyInfo = new ArrayList(_signedXml.KeyInfo.Count);
                    foreach (object keyObj in _signedXml.KeyInfo)
                    {
                        keyInfo.Add(keyObj);
                    }
                    return keyInfo;
                }
            }

            public XmlDocument Document
            {
                get
                {
                    // Returns a deep copy, so callers cannot alter the verified document held
                    // here.
                    return (_document == null ? null : (XmlDocument)(_document.Clone()));
                }
            }

            public bool Verified { get { return _verified; } }

            public AsymmetricAlgorithm PublicKey { get { return _publicKey; } }

            /// <summary>
            /// Internal so that only code in this assembly, such as VerifyMessage, can change the
            /// verdict.
            /// </summary>
            internal void setVerified(bool verified)
            {
                _verified = verified;
            }
        }
    }
}
