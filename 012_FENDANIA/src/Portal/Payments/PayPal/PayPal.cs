/*
 * Builds PayPal payment redirects and checks PayPal's replies. ConfigData holds the account name,
 * token, endpoint and callback URLs and log path, and can round-trip its persisted fields through
 * XML. PayPal takes one ConfigData and uses it in every step. SendOrder sends the customer to the
 * gateway with a query string built by GetSendOrderUrl. When the customer returns, ReceiveReply
 * uses doSynch to post the transaction id and PDT token back to PayPal and parse the answer, while
 * HandleIPN posts a notification body back for validation. Each step logs a line through writeLog,
 * which does nothing unless LogFile is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Web;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

namespace FENDANIA.Portal.Payments.PayPal
{
    /// <summary>
    /// Only PayPalUsername and PDTToken are written to or read from XML; the XmlIgnore fields are
    /// set in code after construction or loading.
    /// </summary>
    [XmlRoot(ElementName = "PaymentConfiguration")]
    public class ConfigData
    {
        public string PayPalUsername;
        public string PDTToken;
        [XmlIgnore]
        public string PayPalSubmitUrl;      // sandbox.paypal.com
        [XmlIgnore]
        public string ReturnUrl;
        [XmlIgnore]
        public string IPNUrl;
        [XmlIgnore]
        public string LogFile;

        /// <summary>
        /// The parameterless constructor, which XmlSerializer needs, defaults to the sandbox
        /// endpoint.
        /// </summary>
        public ConfigData() : this(true)
        {
        }
        public ConfigData(bool sandbox)
        {
            if (sandbox)
                PayPalSubmitUrl = "https://www.sandbox.paypal.com/cgi-bin/webscr";
            else
                PayPalSubmitUrl = "https://www.paypal.com/cgi-bin/webscr";
        }

        /// <summary>
        /// The XmlTextWriter is disposed before ToArray, so all buffered output has reached the
        /// stream; the bytes are then decoded as UTF-8 into the returned string.
        /// </summary>
        public string SerializeToXmlString()
        { 
            XmlSerializer serializer = new XmlSerializer(typeof(ConfigData));
            MemoryStream stream = new MemoryStream();
            using (var xmlWriter = new XmlTextWriter(stream, Encoding.UTF8))
            {
                serializer.Serialize(xmlWriter, this);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }
        /// <summary>
        /// Deserializes into a temporary instance and copies four fields onto this one, so
        /// PayPalSubmitUrl and LogFile keep the values they already had here. Malformed XML or a
        /// different root element makes Deserialize throw.
        /// </summary>
        public void LoadFromSerializedXmlString(string xmlString)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ConfigData));
            using (var stringReader = new StringReader(xmlString))
            {
                var d = serializer.Deserialize(stringReader) as ConfigData;
                this.PayPalUsername = d.PayPalUsername;
                this.PDTToken = d.PDTToken;
                this.ReturnUrl = d.ReturnUrl;
                this.IPNUrl = d.IPNUrl;
            }
        }
    }

    /// <summary>
    /// Trida pro praci s Paypalem.  
    /// 1. po odeslani objednavky: zavola sePayPal.SendOrder();
    /// 2. po prijeti odpovedi od PayPalu: zavola se PayPal.ReceiveReply();
    /// </summary>
    public class PayPal
    {
        #region Member variables

        /// <summary>
        /// Shared by every method; it supplies the endpoint, token, callback URLs and log path.
        /// </summary>
        private ConfigData configData;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructs the class
        /// </summary>
        /// <param name="configData">PayPal configuration options</param>
        public PayPal(ConfigData configData)
        {
            this.configData = configData;
        }
        #endregion

        #region Public methods

        public ConfigData GetConfigData()
        {
            return configData;
        }

        /// <summary>
        /// Posle objednavku zakazniku a presmeruje jej do platebni brany
        /// </summary>
        /// <param name="httpResponse">           HTTP odpoved - pres kterou se odesle objednavka do platebni brany</param>
        /// <param name="currency_code">          3 pismenny kod meny: napriklad CZK, EUR, USD</param>
        /// <param name="amount">                 Celkova cena objednavky</param>
        /// <param name="item_name">              Pokud obchod nabizi jedno produkt, tak text popisujici tento produkt</param>
        /// <param name="item_number">            Pokud obchod nabizi vice typu produktu, tak jedinecny index popisujici produkt</param>
        /// <param name="custom">                 Pole pro jakekoliv data, ktere chceme sledovat (napr. cislo objednavky) a nastaveni vlastniho PDT tokenu</param>
        /// <param name="locale">                 Jazyk HTML rozhrani platebni brany (en, fr, de, it, ...)</param>
        public string SendOrder(HttpResponse httpResponse, string currency_code, decimal amount, string item_name, string item_number, string custom, string locale)
        {
            string url = GetSendOrderUrl(currency_code, amount, item_name, item_number, custom, locale);
            writeLog("[" + custom + "] SendOrder " + url);
            // With a null httpResponse nothing is redirected and only the URL is returned.
            // Redirect with false does not end the response, so the calling page keeps running
            // after this method.
            if (httpResponse != null)
            {
                httpResponse.Redirect(url, false);
            }
            return url;
        }
        /// <summary>
        /// Every value is URL-encoded, and the result is PayPalSubmitUrl, then '?', then the
        /// parameters. The amount uses en-US and "#.##", so 1234.567 becomes "1234.57" with a dot
        /// separator whatever the server culture is.
        /// </summary>
        public string GetSendOrderUrl(string currency_code, decimal amount, string item_name, string item_number, string custom, string locale)    // IC udaju do custom
        {
            string payPalParams =
                             "cmd=_xclick&" +
                             "custom=" + HttpUtility.UrlEncode(custom) + "&" +                  // IC bude dostupne v logu
                             "business=" + HttpUtility.UrlEncode(configData.PayPalUsername) + "&" +
                             "return=" + HttpUtility.UrlEncode(configData.ReturnUrl) + "&" +    // GET udaje jsou predany pres url return parametru
                             "notify_url=" + HttpUtility.UrlEncode(configData.IPNUrl) + "&" +    // kazdy vstup IPN se bude logovat do souboru
                             "amount=" + HttpUtility.UrlEncode(amount.ToString("#.##", CultureInfo.GetCultureInfo("en-US"))) + "&" +
                             "item_name=" + HttpUtility.UrlEncode(item_name) + "&" +
                             "item_number=" + HttpUtility.UrlEncode(item_number) + "&" +
                             "currency_code=" + HttpUtility.UrlEncode(currency_code) + "&" +
                             "lc=" + HttpUtility.UrlEncode(locale) + "&" +
                             "rm=2" + "&" +                                                                 // tlacitko Back bude posilat udaje zpet a ne jako defaultni GET
                             "no_note=1" + "&" +                                                            // neptat se na popis transakce
                             "no_shipping=1" + "&" +
                             "charset=utf-8"; // uvitani a obratne nepise originalni diakritiku
            string link = configData.PayPalSubmitUrl + "?" + payPalParams;
            return link;
        }


        /// <summary>
        /// Prijme odpoved od PayPalu
        /// </summary>
        /// <param name="httpRequest">          HTTP data prijata v odpovedi od PayPalu</param>
        /// <param name="pdtSynch">             Data ziskana ze synchronizace PDT</param>
        /// <returns>Stav objednavky</returns>
        public PayPalReplyStatus ReceiveReply(HttpRequest httpRequest, out Dictionary<string, string> pdtSynch)
        {
            // Status is INVALID unless the synch answer's first line was SUCCESS. Otherwise
            // payment_status is upper-cased and parsed, so "Completed" becomes COMPLETED. A value
            // that names no PayPalReplyStatus member makes Enum.Parse throw.
            pdtSynch = doSynch(httpRequest);
            PayPalReplyStatus status;
            if (pdtSynch == null || !"SUCCESS".Equals(pdtSynch["PayPalStatusText"]))
            {
                status = PayPalReplyStatus.INVALID;
            }
            else
            {
                status = (PayPalReplyStatus)Enum.Parse(typeof(PayPalReplyStatus), pdtSynch["payment_status"].ToUpper());
            }
            // The custom value is looked up only for the log line. The synch data is tried first,
            // then the query string, then the form, checking both the "custom" and "cm" names at
            // each step.
            string custom = null;
            if (pdtSynch != null)
            {
                if (pdtSynch.ContainsKey("custom")) custom = pdtSynch["custom"];
                else if (pdtSynch.ContainsKey("cm")) custom = pdtSynch["cm"];
            }
            if (string.IsNullOrEmpty(custom)) custom = httpRequest.QueryString["custom"];
            if (string.IsNullOrEmpty(custom)) custom = httpRequest.QueryString["cm"];
            if (string.IsNullOrEmpty(custom)) custom = httpRequest.Form["custom"];
            if (string.IsNullOrEmpty(custom)) custom = httpRequest.Form["cm"];
            writeLog(httpRequest.HttpMethod + ": [" + custom + "] palReceiveReply " + status.ToString() + "  " + httpRequest.QueryString.ToString());
            return status;
        }

        /// <summary>
        /// Takes the transaction id from the tx query parameter on GET, or from the txn_id form
        /// field otherwise. It posts that id with the PDT token to PayPalSubmitUrl and parses the
        /// plain-text answer into a dictionary. The dictionary also holds the raw answer, the
        /// status line and, when the status is not SUCCESS, the second line as PayPalError.
        /// </summary>
        protected Dictionary<string, string> doSynch(HttpRequest httpRequest)
        {
            string retpar = "";
            string senpar = "";
            if ("GET".Equals(httpRequest.HttpMethod))
            {
                retpar = httpRequest.QueryString["tx"];
            }
            else
            {
                retpar = httpRequest.Form["txn_id"];
            }
            string[] urxar;
            int urxr = 1;
            int urxm;
            Dictionary<string, string> rvars = null;

            // ServicePointManager settings are process-wide, so they are saved here and restored
            // in finally even when the request throws. For the duration of the call, TLS 1.2 is
            // forced.
            bool oldExpect100Continue = ServicePointManager.Expect100Continue;
            SecurityProtocolType oldSecurityProtocol = ServicePointManager.SecurityProtocol;
            int oldDefaultConnectionLimit = ServicePointManager.DefaultConnectionLimit;
            try
            {
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.DefaultConnectionLimit = 9999;
                senpar = String.Format("cmd=_notify-synch&tx={0}&at={1}", retpar, configData.PDTToken);

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(configData.PayPalSubmitUrl);
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                // ContentLength counts characters, which matches the byte count because the body
                // is written as ASCII.
                req.ContentLength = senpar.Length;
                StreamWriter sw = new StreamWriter(req.GetRequestStream(), Encoding.ASCII);
                sw.Write(senpar);
                sw.Close();

                StreamReader sr = new StreamReader(req.GetResponse().GetResponseStream());
                retpar = sr.ReadToEnd();
                sr.Close();
            }
            finally
            {
                ServicePointManager.Expect100Continue = oldExpect100Continue;
                ServicePointManager.SecurityProtocol = oldSecurityProtocol;
                ServicePointManager.DefaultConnectionLimit = oldDefaultConnectionLimit;
            }

            urxar = retpar.Split('\n');
            urxr = 1;
            urxm = urxar.Length - 1;

            Encoding encoding = Encoding.UTF8;
            // The charset line is found first, so every value in the next loop is decoded with the
            // encoding PayPal declared; without one, UTF-8 is used.
            for (int urx = urxr; urx < urxm; urx++)
            {
                string it = urxar[urx];
                if (it.StartsWith("charset="))
                {
                    string charset = it.Substring(8);
                    if (!string.IsNullOrEmpty(charset))
                        encoding = Encoding.GetEncoding(charset);
                    break;
                }
            }

            rvars = new Dictionary<string, string>();
            for (int urx = urxr; urx < urxm; urx++)
            {
                string[] keyValue = (urxar[urx]).Split('=');
                string key = keyValue[0];
                string value = HttpUtility.UrlDecode(keyValue[1], encoding);
                // Dictionary.Add throws if the answer repeats a key.
                rvars.Add(key, value);
            }
            rvars.Add("PayPalNotifyResponse", retpar);
            string custom = rvars.ContainsKey("custom") ? rvars["custom"] : "";
            if (string.IsNullOrEmpty(custom) && rvars.ContainsKey("cm"))
                custom = rvars["cm"];
            // The PDT token is replaced by asterisks before the request is logged.
            string loggedSenpar = string.IsNullOrEmpty(configData.PDTToken) ? senpar : senpar.Replace(configData.PDTToken, "***");
            writeLog("[" + custom + "] doSynch " + urxar[0] + " " + configData.PayPalSubmitUrl + " " + loggedSenpar + "  " + retpar); ;
            rvars.Add("PayPalStatusText", urxar[0]);
            if (! "SUCCESS".Equals(urxar[0]))
            {
                rvars.Add("PayPalError", urxar[1]);
            }
            return rvars;
        }


        /// <summary>
        /// Prijme IPN odpoved od PayPalu -> je nutne pozadat o povoleni IPN pres formular na PayPalu, 
        /// od tohoto okamziku zacne chodit IPN odpoved pro vsechny platby
        /// </summary>
        /// <param name="httpRequest">          HTTP data prijata v odpovedi od PayPalu</param>
        /// <param name="IPNData">              Data ziskana z IPN</param>
        /// <returns>Stav objednavky</returns>
        public PayPalReplyStatus HandleIPN(HttpRequest httpRequest, out Dictionary<string, string> IPNData)
        {
            // Reads the raw notification body as ASCII and sends it back to PayPalSubmitUrl with
            // cmd=_notify-validate appended. The notification counts as genuine only if the reply
            // is exactly "VERIFIED". The original body, not the reply, is what gets parsed into
            // IPNData.
            string intendedRequest;
            string intendedResponse;
            bool oldExpect100Continue = ServicePointManager.Expect100Continue;
            SecurityProtocolType oldSecurityProtocol = ServicePointManager.SecurityProtocol;
            int oldDefaultConnectionLimit = ServicePointManager.DefaultConnectionLimit;
            try
            {
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.DefaultConnectionLimit = 9999;
                intendedRequest = Encoding.ASCII.GetString(httpRequest.BinaryRead(httpRequest.ContentLength));
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(configData.PayPalSubmitUrl);
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                StreamWriter sw = new StreamWriter(req.GetRequestStream(), Encoding.ASCII);
                sw.Write(intendedRequest + "&cmd=_notify-validate");
                sw.Close();

                StreamReader sr = new StreamReader(req.GetResponse().GetResponseStream());
                intendedResponse = sr.ReadToEnd();
                sr.Close();
            }
            finally
            {
                ServicePointManager.Expect100Continue = oldExpect100Continue;
                ServicePointManager.SecurityProtocol = oldSecurityProtocol;
                ServicePointManager.DefaultConnectionLimit = oldDefaultConnectionLimit;
            }


            // The form's charset field picks the encoding used to decode the values. Pairs that do
            // not split into exactly two parts on '=' are dropped.
            Encoding encoding = Encoding.UTF8;
            string charset = httpRequest.Form["charset"];
            if (!string.IsNullOrEmpty(charset))
                encoding = Encoding.GetEncoding(charset);

            string[] pairs = intendedRequest.Split('&');
            IPNData = new Dictionary<string, string>();
            foreach(string pair in pairs)
            {
                string[] items = pair.Split('=');
                if (items.Length == 2)
                {
                    IPNData.Add(items[0], HttpUtility.UrlDecode(items[1], encoding));
                }
            }
            var custom = IPNData.ContainsKey("custom") ? IPNData["custom"] : "";
            PayPalReplyStatus status;
            // Uses the same mapping as ReceiveReply: payment_status is upper-cased and parsed, and
            // any other reply gives INVALID.
            if (intendedResponse == "VERIFIED")
            {
                status = (PayPalReplyStatus)Enum.Parse(typeof(PayPalReplyStatus), IPNData["payment_status"].ToUpper());
            }
            else
            {
                status = PayPalReplyStatus.INVALID;
            }
            writeLog("[" + custom + "] HandleIPN " + status.ToString() + "   " + intendedResponse + "  " + intendedRequest);
            return status;
        }
        /// <summary>
        /// Jednoduchý zapisovač do souboru.
        /// </summary>
        /// <param name="s"></param>
        public void writeLog(string s)
        {
            // Logging is off when LogFile is empty. Newlines are flattened so each entry stays on
            // one line, and write errors are swallowed so logging never interrupts payment
            // handling.
            if (string.IsNullOrEmpty(configData.LogFile)) return;

            s = s.Replace("\n", " ").Replace("\r", "");
            string text = "*** " + DateTime.Now.ToString() + "  " + s + Environment.NewLine;
            try
            {
                File.AppendAllText(configData.LogFile, text);
            }
            catch { }
        }
        #endregion
    }
}
