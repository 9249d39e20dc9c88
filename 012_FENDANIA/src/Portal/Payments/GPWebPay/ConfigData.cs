/*
 * Holds the gateway settings for one payment method and moves them to and from the XML stored with
 * it. Certificates are kept as raw bytes but appear in the XML as Base64 strings. The two gateway
 * addresses are not serialized: createUrls recomputes them from portal configuration, the sandbox
 * flag and the bank code. The constructor and every URLBankCode assignment rebuild them, so
 * setting the bank code, directly or through deserialization, keeps the addresses in step.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Payments;
using FENDANIA.Portal.Security;

namespace FENDANIA.Portal.Payments.GPWebPay
{
	[XmlRoot(ElementName = "PaymentConfiguration")]
	public class ConfigData 
	{
		
		private byte[] _privateCert = null;
		private byte[] _muzoPublicCert = null;		
		private string _createOrderUrl = null;
		private string _WSUrl = null;


		public string MerchantNumber;	
		public string PrivateCertPwd;		
		public string IsDevel;
		
		[XmlIgnore]
		public bool IsPrivateCertEncoded;
		public bool IsPrivateCertPwdEncoded;		

		[System.Xml.Serialization.XmlIgnore]
		public string ReplyUrl;
		[System.Xml.Serialization.XmlIgnore]
		public string LogFile;
		[System.Xml.Serialization.XmlIgnore]
		public string CreateOrderUrl
		{
			get { return _createOrderUrl; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public string WSUrl
		{
			get { return _WSUrl; }
		}

		private string _urlBankCode=null;

		

		/// <summary>
		/// The parameterless constructor, which XmlSerializer uses when deserializing, selects
		/// sandbox addresses.
		/// </summary>
		public ConfigData() : this(true)
		{
		}

		private bool _sandbox=false;

		public ConfigData(bool sandbox)
		{
			_sandbox=sandbox;
			IsPrivateCertEncoded=true;
			IsPrivateCertPwdEncoded=true;

			// URLBankCode is still null here, so the bank code comes from the GPWebPay/Bank
			// configuration value or its default.
			createUrls();
		}

		private void createUrls()
		{
			string urlBranka=!string.IsNullOrEmpty(URLBankCode)?URLBankCode:PortalController.Configuration.GetConfigurationValue("GPWebPay", "Bank", "csob");
			// A configured order URL (section key first, then the flat GPWebPayUrl key) overrides
			// the built-in addresses, which are used only when both are empty.
			_createOrderUrl = PortalController.Configuration.GetConfigurationValue("GPWebPay", "Url") ?? PortalController.Configuration.GetConfigurationValue("GPWebPayUrl");
			bool useGPWebPaySystem=Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("UseGPWebPayUrlForCSOB"));
			if (string.IsNullOrEmpty(_createOrderUrl))
			{
				if (urlBranka.Equals("csob", StringComparison.InvariantCultureIgnoreCase) && !useGPWebPaySystem)
					_createOrderUrl = _sandbox ? @"https://iplatebnibrana.csob.cz/pay/entry/merchant" : @"https://platebnibrana.csob.cz/pay/entry/merchant";
				else
					_createOrderUrl = _sandbox ? @"https://test.3dsecure.gpwebpay.com/pgw/order.do" : @"https://3dsecure.gpwebpay.com/pgw/order.do";
			}

			// The web-service URL is assigned only for a non-default bank code or when
			// UseGPWebPayUrlForCSOB is true; otherwise it keeps its previous value, which after
			// construction is null.
			if (!urlBranka.Equals("csob", StringComparison.InvariantCultureIgnoreCase) | useGPWebPaySystem)
			{
				_WSUrl = PortalController.Configuration.GetConfigurationValue("GPWebPay", "WSUrl") ?? (_sandbox ? "https://test.3dsecure.gpwebpay.com/pay-ws/v1/PaymentService" : "https://3dsecure.gpwebpay.com/pay-ws/PaymentService");
			}

		}

		[XmlIgnore]
		public byte[] PrivateCertBytes
		{
			get { return _privateCert; }
		}

		public string PrivateCertificate
		{
			get {
				if (_privateCert == null)
					return null;
				else
					return Convert.ToBase64String(_privateCert);
			}
			// Null or empty clears the certificate; any other value must be valid Base64 or
			// Convert throws FormatException.
			set {
				if (string.IsNullOrEmpty(value))
					_privateCert = null;
				else
					_privateCert = Convert.FromBase64String(value);
			}

		}

		[XmlIgnore]
		public byte[] MuzoPublicCertBytes
		{
			get { return _muzoPublicCert; }
		}
		

		public string MuzoPublicCert
		{
			get
			{
				if (_muzoPublicCert == null)
					return null;
				else
					return Convert.ToBase64String(_muzoPublicCert);
			}
			set
			{
				if (string.IsNullOrEmpty(value))
					_muzoPublicCert= null;
				else
					_muzoPublicCert = Convert.FromBase64String(value);
			}

		}

		public string URLBankCode
		{
			get { return _urlBankCode; }
			set {
				// Any assignment, even of the same value, recomputes both URLs using this
				// instance's sandbox flag.
				_urlBankCode = value;
				createUrls();
			}
		}

		public string SerializeToXmlString()
		{
			XmlSerializer serializer = new XmlSerializer(typeof(ConfigData));
			MemoryStream memStream = new MemoryStream();
			// Disposing the writer flushes it into the stream before ToArray reads the bytes;
			// ToArray still works on the closed MemoryStream.
			using (XmlTextWriter xmlTextWriter = new XmlTextWriter(memStream, Encoding.UTF8))
			{
				serializer.Serialize(xmlTextWriter, this);
			}
			return Encoding.UTF8.GetString(memStream.ToArray());
		}

		public void LoadFromSerializedXmlString(string xmlString)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(ConfigData));
			MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(xmlString));
			XmlTextReader xmlTextReader = new XmlTextReader(memStream);
			// The deserializer builds a separate sandbox-mode instance, and only the values below
			// are copied, so this object's sandbox flag, ReplyUrl and LogFile stay as they were.
			ConfigData data = serializer.Deserialize(xmlTextReader) as ConfigData;
			this.IsDevel = data.IsDevel;
			this.MerchantNumber = data.MerchantNumber;
			this.PrivateCertificate = data.PrivateCertificate;
			this.PrivateCertPwd = data.PrivateCertPwd;
			this.MuzoPublicCert = data.MuzoPublicCert;
			// Assigned last, so its setter rebuilds the URLs with this instance's sandbox flag
			// rather than the temporary one's.
			this.URLBankCode = data.URLBankCode;
		}
	}
}
