/*
 * Holds the gateway connection settings as an XML-serializable object whose root element is
 * PaymentConfiguration. Only ClientId, ClientSecret and GoId take part in serialization. Sandbox
 * and the three URL properties are XmlIgnore and resolved at run time from portal configuration,
 * falling back to built-in defaults. The secret stays in stored form in _clientSecret and is
 * decrypted with AesQI on each read. LoadFromSerializedXmlString copies the stored form across
 * without decrypting it.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using TELVINIA.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Security;

namespace FENDANIA.Portal.Payments.GoPay
{
    [XmlRoot(ElementName = "PaymentConfiguration")]
    public class ConfigData
    {
        private string _clientSecret;
        private string _replayUrl;
        private string _notificationUrl;

        /// <summary>
        /// Parameterless constructor required by XmlSerializer.
        /// </summary>
        public ConfigData()
        {
        }

        public ConfigData(bool sandBox)
        {
            Sandbox = sandBox;
        }

        /// <summary>
        /// clientSecret passes through the setter unchanged, so it must already be in the form
        /// AesQI decrypts.
        /// </summary>
        public ConfigData(string clientId, string clientSecret, long goId)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
            GoId = goId;
        }


        [XmlIgnore()]
        public bool Sandbox { get; set; }

        public string ClientId { get; set; }

        /// <summary>
        /// Each read decrypts, so callers see plain text while the field keeps the stored form.
        /// </summary>
        public string ClientSecret
        {
            get { return new AesQI().Decrypt(_clientSecret); }
            set { _clientSecret = value; }
        }

        public long GoId { get; set; }

        [XmlIgnore]
        public string ApiUrl
        {
            get
            {
                // ?? falls through only on null, so an empty GoPay/Url value skips GoPayUrl but is
                // then replaced by the sandbox or production default chosen by Sandbox.
                string url = PortalController.Configuration.GetConfigurationValue("GoPay", "Url") ?? PortalController.Configuration.GetConfigurationValue("GoPayUrl");
               
                if (string.IsNullOrEmpty(url))
                    url = Sandbox ? "https://gw.sandbox.GoPay.com/api" : "https://gate.gopay.cz/api";
                return url;
            }
        }

        [XmlIgnore]
        public string ReplayUrl
        {
            get
            {
                // Resolved once and cached in _replayUrl, so later configuration changes go unseen
                // until the property is set again. appRoot is concatenated directly and must end
                // with a path separator.
                if (string.IsNullOrEmpty(_replayUrl))
                {
                    _replayUrl = PortalController.Configuration.GetConfigurationValue("GoPay", "ReplayUrl") ?? PortalController.Configuration.GetConfigurationValue("GoPayReplayUrl");
                    if (string.IsNullOrEmpty(_replayUrl))
                    {
                        string appRoot = PortalController.Configuration.GetConfigurationValue(null, "ApplicationRoot");
                        if (string.IsNullOrEmpty(appRoot))
                            appRoot = Utils.GetApplicationRoot();

                        _replayUrl = appRoot + "GoPayReplay.aspx";                        
                    }
                }

                return _replayUrl;
            }
            set
            {
                _replayUrl = value;
            }
        }

        [XmlIgnore]
        public string NotificationUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_notificationUrl))
                {
                    // Same lookup order as ReplayUrl: GoPay/NotificationUrl, then
                    // GoPayNotificationUrl, then the application root plus the page name, cached
                    // after the first read.
                    _notificationUrl = PortalController.Configuration.GetConfigurationValue("GoPay", "NotificationUrl") ?? PortalController.Configuration.GetConfigurationValue("GoPayNotificationUrl");
                    if (string.IsNullOrEmpty(_notificationUrl))
                    {
                        string appRoot = PortalController.Configuration.GetConfigurationValue(null, "ApplicationRoot");
                        if (string.IsNullOrEmpty(appRoot))
                            appRoot = Utils.GetApplicationRoot();

                        _notificationUrl = appRoot + "GoPayNotification.aspx";
                    }
                }
                return _notificationUrl;
            }
            set
            {
                _notificationUrl = value;
            }
        }


        /// <summary>
        /// DTDs are prohibited and no resolver is set, so external entities are never loaded.
        /// Sandbox and the URL overrides keep their current values. The private _clientSecret is
        /// copied instead of the getter's result, so the secret stays in stored form.
        /// </summary>
        public void LoadFromSerializedXmlString(string xmlString)
        {
            var xs = new XmlSerializer(typeof(ConfigData));
            var ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xmlString));
            var tr = new System.Xml.XmlTextReader(ms);
            tr.DtdProcessing = DtdProcessing.Prohibit;
            tr.XmlResolver = null;

            var typedPaymentdata = xs.Deserialize(tr) as ConfigData;

            ClientId = typedPaymentdata.ClientId;
            ClientSecret = typedPaymentdata._clientSecret;
            GoId = typedPaymentdata.GoId;
        }
    }

}
