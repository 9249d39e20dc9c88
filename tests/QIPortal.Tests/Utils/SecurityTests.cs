using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using TELVINIA.Utils.Security;
using TELVINIA.Utils.Security.Xml;
using Xunit;

namespace QIPortal.Tests.Utils
{
	public class SecurityTests
	{
		private static SymmetricAlgorithm aes(byte keyByte)
		{
			Aes alg = Aes.Create();
			byte[] key = new byte[32];
			for (int i = 0; i < key.Length; i++) key[i] = (byte)(keyByte + i);
			alg.Key = key;
			alg.IV = new byte[16];
			return alg;
		}

		[Fact]
		public void HashesMatchPublishedVectors()
		{
			// RFC 6070: PBKDF2-HMAC-SHA1, 4096 iterations, 25 bytes.
			Assert.Equal(Convert.ToBase64String(hex("3d2eec4fe41c849b80c8d83662c0e44a8b291a964cf2f07038")),
				SecTools.GenerateHash("passwordPASSWORDpassword", Encoding.ASCII.GetBytes("saltSALTsaltSALTsaltSALTsaltSALTsalt"), 4096, 25));
			Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", SecTools.GetSHA256("abc", Encoding.ASCII));
			Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", SecTools.GetSHA1("abc", Encoding.ASCII));
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", SecTools.GetMD5("abc", Encoding.ASCII));
			Assert.Equal("cbf43926", SecTools.GetCRC32("123456789", Encoding.ASCII));
			Assert.Equal(16, SecTools.GenerateSalt(16).Length);
		}

		[Fact]
		public void AesRoundTripsAndAWrongKeyFails()
		{
			byte[] cipher = SecTools.EncryptStringToBytes("Příliš žluťoučký kůň", aes(1));
			Assert.Equal("Příliš žluťoučký kůň", SecTools.DecryptStringFromBytes(cipher, aes(1)));
			byte[] data = SecTools.EncryptData(new byte[] { 1, 2, 3 }, aes(1));
			Assert.Equal(new byte[] { 1, 2, 3 }, SecTools.DecryptData(data, aes(1)));

			Assert.ThrowsAny<Exception>(() => SecTools.DecryptStringFromBytes(cipher, aes(7)));
		}

		[Fact]
		public void SignedXmlVerifiesOnlyUnchangedAndWithTheSignersKey()
		{
			RSA key = RSA.Create();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<Order><Id>42</Id></Order>");
			string signed = new XmlSignature(key).SignMessage(doc, "Shop", "1");

			XmlDocument received = new XmlDocument();
			received.PreserveWhitespace = true;
			received.LoadXml(signed);
			XmlSignature verifier = new XmlSignature(null);
			Assert.True(verifier.VerifyMessage(received).Verified);
			Assert.True(verifier.VerifyMessage(received, key).Verified);
			Assert.False(verifier.VerifyMessage(received, RSA.Create()).Verified);

			received.SelectSingleNode("/Order/Id").InnerText = "43";
			Assert.False(verifier.VerifyMessage(received).Verified);
		}

		private static byte[] hex(string s)
		{
			byte[] b = new byte[s.Length / 2];
			for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(s.Substring(i * 2, 2), 16);
			return b;
		}
	}
}
