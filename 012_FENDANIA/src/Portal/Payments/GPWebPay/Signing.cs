/*
 * Creates and checks RSA PKCS#1 v1.5 signatures over a SHA-1 hash of text encoded as windows-1250,
 * carrying signatures as Base64. Each path-based overload reads its file and delegates to the
 * byte-array version. Sign needs a password-protected certificate containing the private key, and
 * Verify a certificate holding the public key.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using TELVINIA.Web;

namespace FENDANIA.Portal.Payments.GPWebPay
{
  public class Signing
  {
    public static string Sign(string text, string keyFile, string password)
    {
      return Sign(text, File.ReadAllBytes(keyFile), password);
    }

    public static string Sign(string text, byte[] privateCert, string password)
    {
      return Convert.ToBase64String(SignAsBytes(text, privateCert, password));
    }

    /// <summary>
    /// Characters outside windows-1250 are replaced by the encoding's fallback before hashing, so
    /// signer and verifier must use this code page for such text to match. The certificate is
    /// loaded into the machine key store and Reset afterwards to release its key handle.
    /// </summary>
    public static byte[] SignAsBytes(string text, byte[] privateCert, string password)
    {
      System.Security.Cryptography.SHA1Managed sha = new System.Security.Cryptography.SHA1Managed();
      byte[] hash = sha.ComputeHash(Encoding.GetEncoding("windows-1250").GetBytes(text));

      using (X509Certificate2 cert = new X509Certificate2(privateCert, password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet))
      {
        System.Security.Cryptography.AsymmetricAlgorithm aa = cert.PrivateKey;
        System.Security.Cryptography.RSAPKCS1SignatureFormatter rsaSigFormatter = new System.Security.Cryptography.RSAPKCS1SignatureFormatter(aa);
        rsaSigFormatter.SetHashAlgorithm("SHA1");

        byte[] sig = rsaSigFormatter.CreateSignature(hash);
        cert.Reset();
        return sig;
      }
    }

    public static bool Verify(string text, string sigb64, string keyFile)
    {
      return Verify(text, sigb64, File.ReadAllBytes(keyFile));
    }

    public static bool Verify(string text, string sigb64, byte[] publicCert)
    {
      System.Security.Cryptography.SHA1Managed sha = new System.Security.Cryptography.SHA1Managed();
      byte[] hash = sha.ComputeHash(Encoding.GetEncoding("windows-1250").GetBytes(text));

      // Invalid Base64 throws FormatException here; ReceiveReplyExt catches and logs it.
      byte[] sig = Convert.FromBase64String(sigb64);

      using (X509Certificate2 cert = new X509Certificate2(publicCert))
      {
        System.Security.Cryptography.AsymmetricAlgorithm aa = cert.PublicKey.Key;
        System.Security.Cryptography.RSAPKCS1SignatureDeformatter rsaSigDof = new System.Security.Cryptography.RSAPKCS1SignatureDeformatter(aa);
        rsaSigDof.SetHashAlgorithm("SHA1");
        bool isValid = rsaSigDof.VerifySignature(hash, sig);
        cert.Reset();

        return isValid;
      }
    }
  }
}
