using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using Dingo.Authentication.Nia;

namespace Fenrivo.WebForms
{
    /// <summary>
    /// Signing of documents in the browser: the hash the user signs, the check of the signature, and the
    /// XML record of it that goes back to the QI server.
    /// </summary>
    public static class DataSignature
    {
        public static byte[] GetHash(string data, HashAlgorithm hashAlgorithm)
        {
            return GetHash(Encoding.UTF8.GetBytes(data), hashAlgorithm);
        }

        public static byte[] GetHash(byte[] data, HashAlgorithm hashAlgorithm)
        {
            return hashAlgorithm.ComputeHash(data);
        }

        /// <summary>
        /// True when signature is the RSA (PKCS#1 v1.5, SHA-256) signature of data by the key of the
        /// certificate (DER); a certificate without an RSA key fails.
        /// </summary>
        public static bool VerifySignature(byte[] data, byte[] signature, byte[] publicCert)
        {
            var cert = new X509Certificate2(publicCert);
            using (RSA rsa = cert.GetRSAPublicKey())
                return rsa != null && rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        public static string GetSignedDataString(GetData.SignatureDto signature)
        {
            var cert = new X509Certificate2(Convert.FromBase64String(signature.publicCert));
            return new XElement("SignedData",
                new XElement("FileName", signature.fileName),
                new XElement("Hash", signature.hash),
                new XElement("Signature", signature.signature),
                new XElement("Certificate", signature.publicCert),
                new XElement("Signer", cert.Subject),
                new XElement("Issuer", cert.Issuer),
                new XElement("SerialNumber", cert.SerialNumber),
                new XElement("SigningTime", DateTime.UtcNow.ToString("o"))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The record of a document signed through NIA: the result NIA reported and who was signed in.
        /// </summary>
        public static string GetSignedDataStringNia(GetData.NiaSignatureDto signature, NiaAuthResult niaAuthResult)
        {
            var nia = signature.nia ?? new GetData.NiaSignatureDtoNia();
            return new XElement("SignedDataNia",
                new XElement("FileName", signature.fileName),
                new XElement("Hash", signature.hash),
                new XElement("Status", nia.status),
                new XElement("Detail", nia.detail),
                new XElement("IdUkonu", nia.idUkonu),
                new XElement("SePP", nia.sePP),
                new XElement("LoA", nia.loA),
                new XElement("Cas", nia.cas),
                new XElement("VysledekOvereni", nia.vysledekOvereni),
                new XElement("PersonalId", niaAuthResult?.PersonalId),
                new XElement("SessionIndex", niaAuthResult?.SessionIndex),
                new XElement("SigningTime", DateTime.UtcNow.ToString("o"))).ToString(SaveOptions.DisableFormatting);
        }
    }
}
