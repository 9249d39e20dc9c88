using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Net;
using System.Net.Mail;
using FENDANIA.Portal.Security;
using String = System.String;
using System.Net.Sockets;
using TELVINIA.Utils;
using TELVINIA.Utils.Logging;
using System.Threading;
using FENDANIA.Portal.Events;
using TELVINIA.Utils.Events;
using System.Text.RegularExpressions;
using System.Net.Mime;

namespace FENDANIA.Portal.Mail
{
    /// <summary>
    /// Sends portal mail through SmtpClient. Settings are read lazily from the CommSettings
    /// configuration value, then dropped and read again after the configuration manager
    /// reinitializes.
    /// </summary>
    public class MailController : IMailController
    {
        private IMailSettings _settings = null;

        /// <summary>
        /// Gets or sets the settings used for sending e-mail messages.
        /// </summary>
        /// <value>The settings.</value>
        public IMailSettings Settings
        {
            get
            {
                // Loads settings on first access. The result is still null when CommSettings is
                // empty or holds no matching Settings element.
                initializeSettings();

                return _settings;
            }
            set
            {
                // Any assignment, null included, unsubscribes the reset handler. The next lazy
                // load of Settings subscribes it again.
                _settings = value;
                if (PortalController.Events != null)
                    PortalController.Events.RemoveHandler<IConfigManagerInitializedEvent>(configInitialized);
            }

        }

        private object syncRoot = new Object();
        protected virtual void initializeSettings()
        {
            if (_settings == null)
            {
                // Checked again under the lock so that concurrent first readers load the settings
                // only once.
                lock (syncRoot)
                {
                    if (_settings == null)
                    {
                        PortalController.Events.AddGlobalHandler<IConfigManagerInitializedEvent>(configInitialized);
                        String xml = PortalController.Configuration.GetConfigurationValue(@"CommSettings");
                        if (!String.IsNullOrEmpty(xml))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(xml);
                            InitializeSettings(doc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the settings from xml document.
        /// </summary>
        /// <param name="doc">The doc.</param>
        public void InitializeSettings(XmlDocument doc)
        {
            // Only the first Settings element with Type="0" is used, and the break stops there. If
            // no element matches, _settings keeps its previous value.
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null || !"Settings".Equals(element.Name))
                    continue;

                if (!"0".Equals(element.GetAttribute("Type")))
                    continue;

                // A missing or non-numeric ServerPort falls back to 25, so ServerPort="" gives
                // port 25.
                int port;
                if (!Int32.TryParse(element.GetAttribute("ServerPort"), out port))
                    port = 25;

                _settings = new MailSettings(element.GetAttribute("AdminAddress"),
                                             element.GetAttribute("ServerAddress"),
                                             port,
                                             element.GetAttribute("ServerLogin"),
                                             element.GetAttribute("ServerPassword"),
                                             true,
                                             element.GetAttribute("SenderAddress"),
                                             element.GetAttribute("SenderName"),
                                             element.GetAttribute("ReplayToAddress"),
                                             Tools.StringToBool(element.GetAttribute("UseSSL")));

                break;
            }
        }

        /// <summary>
        /// Respond to ConfigManagerInitialized event occurs (reset settings).
        /// </summary>
        /// <param name="appevent">The appevent.</param>
        private void configInitialized(IConfigManagerInitializedEvent appevent)
        {
            // Goes through the setter, which also removes this handler. The next read of Settings
            // reloads from configuration.
            Settings = null;
        }

        /// <summary>
        /// E-mail notifications send.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="recipient">The recipient.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="body">The body.</param>
        public void SendMail(String sender, String recipient, String subject, String body)
        {
            SendMail(sender, recipient, subject, body, false, false);
        }

        /// <summary>
        /// E-mail notifications send.
        /// </summary>
        /// <param name="senderAddress">The sender address.</param>
        /// <param name="senderName">The sender name.</param>
        /// <param name="recipientAddress">The recipient address.</param>
        /// <param name="recipientName">The recipient name.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="body">The body.</param>
        public void SendMail(String senderAddress, String senderName, String recipientAddress, String recipientName, String subject, String body)
        {
            SendMail(senderAddress, senderName, recipientAddress, recipientName, subject, body, false, false);
        }

        /// <summary>
        /// E-mail notifications send.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="recipient">The recipient.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="body">The body.</param>
        /// <param name="bodyIsHtml">if set to <c>true</c> body of message is html.</param>
        /// <param name="highPriority">if set to <c>true</c> priority of mail message is high.</param>
        public void SendMail(String sender, String recipient, String subject, String body, bool bodyIsHtml, bool highPriority)
        {
            // The string constructor parses both addresses. The using disposes the message, its
            // alternate views and their image streams only after sending.
            using (MailMessage msg = new MailMessage(sender, recipient))
            {
                msg.Subject = subject;
                msg.SubjectEncoding = System.Text.Encoding.UTF8;
                msg.IsBodyHtml = bodyIsHtml;
                msg.BodyEncoding = System.Text.Encoding.UTF8;
                msg.Body = body;
                msg.Priority = highPriority ? MailPriority.High : MailPriority.Normal;

                // HTML version of the message
                if (bodyIsHtml)
                {
                    // The HTML stays in Body as well. The alternate view carries a copy whose
                    // image sources point at embedded cid: resources.
                    msg.AlternateViews.Add(GetAlternateViewWithInlineImages(body));
                }

                // pokusim se to poslat
                SendMail(msg);
            }
        }

        /// <summary>
        /// E-mail notifications send.
        /// </summary>
        /// <param name="senderAddress">The sender address.</param>
        /// <param name="senderName">The sender name.</param>
        /// <param name="recipientAddress">The recipient address.</param>
        /// <param name="recipientName">The recipient name.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="body">The body.</param>
        /// <param name="bodyIsHtml">if set to <c>true</c> body of message is html.</param>
        /// <param name="highPriority">if set to <c>true</c> priority of mail message is high.</param>
        public void SendMail(String senderAddress, String senderName, String recipientAddress, String recipientName, String subject, String body, bool bodyIsHtml, bool highPriority)
        {
            SendMail(senderAddress, senderName, recipientAddress, recipientName, subject, body, bodyIsHtml, highPriority, null);
        }

        /// <summary>
        /// Sends the mail with callback.
        /// </summary>
        /// <param name="senderAddress">The sender address.</param>
        /// <param name="senderName">The sender name.</param>
        /// <param name="recipientAddress">The recipient address.</param>
        /// <param name="recipientName">The recipient name.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="body">The body.</param>
        /// <param name="bodyIsHtml">if set to <c>true</c> [body is HTML].</param>
        /// <param name="highPriority">if set to <c>true</c> [high priority].</param>
        /// <param name="beforeSend">Action called before call send</param>
        public void SendMail(String senderAddress, String senderName, String recipientAddress, String recipientName, String subject, String body, bool bodyIsHtml, bool highPriority, Action<MailMessage> beforeSend)
        {
            using (MailMessage msg = new MailMessage())
            {
                msg.From = new MailAddress(senderAddress, senderName);
                // Without a recipient name, the string may list several recipients, and semicolons
                // become commas, so "a;b" is added as "a,b". With a name, the whole string is one
                // address.
                if (String.IsNullOrEmpty(recipientName))
                    msg.To.Add(recipientAddress.Replace(";", ","));
                else
                    msg.To.Add(new MailAddress(recipientAddress, recipientName));
                msg.Subject = subject;
                msg.SubjectEncoding = System.Text.Encoding.UTF8;
                msg.IsBodyHtml = bodyIsHtml;
                msg.BodyEncoding = System.Text.Encoding.UTF8;
                msg.Body = body;
                msg.Priority = highPriority ? MailPriority.High : MailPriority.Normal;

                // HTML version of the message
                if (bodyIsHtml)
                {
                    msg.AlternateViews.Add(GetAlternateViewWithInlineImages(body));
                }

                // volam callback
                if (beforeSend != null)
                    beforeSend(msg);

                // Sent after beforeSend, so the callback sees the fully built message, alternate
                // view included, and its changes are sent.
                SendMail(msg);
            }
        }

        /// <summary>
        /// E-mail notifications send.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="recipient">The recipient.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="body">The body.</param>
        /// <param name="bodyIsHtml">if set to <c>true</c> body of message is html.</param>
        /// <param name="highPriority">if set to <c>true</c> priority of mail message is high.</param>
        public void SendMail(MailAddress sender, MailAddress recipient, String subject, String body, bool bodyIsHtml, bool highPriority)
        {
            using(MailMessage msg = new MailMessage(sender, recipient))
            {
                msg.Subject = subject;
                msg.SubjectEncoding = System.Text.Encoding.UTF8;
                msg.IsBodyHtml = bodyIsHtml;
                msg.BodyEncoding = System.Text.Encoding.UTF8;
                msg.Body = body;
                msg.Priority = highPriority ? MailPriority.High : MailPriority.Normal;

                // HTML version of the message
                if (bodyIsHtml)
                {
                    msg.AlternateViews.Add(GetAlternateViewWithInlineImages(body));
                }

                // pokusim se to poslat
                SendMail(msg);
            }
        }

        /// <summary>
        /// Gets the alternate view with inline images.
        /// Finds all inline images and re-results their links in content body,
        /// all found resources are added to linked resources in alternate view.
        /// 
        /// Only images in format "_a{0}_{1}.aspx?{2}&amp;name={3}" are re-resulted, 
        /// when {0} is file id, {1} is version {2} is random string, {3} is file name
        /// </summary>
        /// <param name="body">The body.</param>
        /// <returns></returns>
        public AlternateView GetAlternateViewWithInlineImages(String body)
        {
            // Only double-quoted src attributes match. Matches come from the original body, so
            // later Replace calls do not change which images are processed.
            MatchCollection matches = _imagePatternRegex.Matches(body);
            var fileProvider = PortalController.GetService<IQIFormattedTextImageFileProvider>();
            List<LinkedResource> resources = new List<LinkedResource>();
            foreach (Match item in matches)
            {
                // try find image regex in a
                string pattern = @"_a([\d_]+)\.aspx\?.*name=([^&]+)";
                // Example: src "_a123_4.aspx?xyz&amp;name=logo.png" gives fileId "123_4" and
                // fileName "logo.png".
                var result = Regex.Match(item.Groups[1].Value.ToString(), pattern);

                if (result.Success)
                {
                    string fileId = result.Groups[1].Value;
                    string fileName = result.Groups[2].Value;

                    // fileId needs at least id_version. "123" alone leaves one part, so parts[1]
                    // throws, and an empty piece as in "1__2" fails int.Parse. Pieces after the
                    // second are ignored.
                    int[] parts = fileId.Split('_').Select(x => int.Parse(x)).ToArray();

                    int id = parts[0];
                    int version = parts[1];

                    string contentId = fileId;
                    string cid = "cid:" + contentId;

                    string mediaType;
                    string contentDisposition;
                    string owner;
                    DateTime modifiedOn;

                    // Each image is read fully into memory. The MemoryStream belongs to the
                    // LinkedResource and is released when the message is disposed.
                    byte[] fileBytes = ((IQIFileProvider)fileProvider).GetFile(id, version, fileName,
                                                out mediaType,
                                                out contentDisposition,
                                                out owner,
                                                out modifiedOn);

                    LinkedResource resource = new LinkedResource(new MemoryStream(fileBytes), mediaType);
                    // Must equal the text after "cid:" written into the body, or the image does
                    // not resolve. Example: id 123, version 4 gives "cid:123_4".
                    resource.ContentId = contentId;
                    resources.Add(resource);

                    // Replaces every occurrence of this src string in the whole body, not only
                    // inside this img tag.
                    body = body.Replace(item.Groups[1].Value/*path*/, cid);
                }
            }

            AlternateView alternateView = AlternateView.CreateAlternateViewFromString(
                                                        body,
                                                        new ContentType("text/html"));

            foreach (LinkedResource item in resources)
            {
                alternateView.LinkedResources.Add(item);
            }

            return alternateView;
        }

        /// <summary>
        /// Sends the mail.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        /// <exception cref="Exception">
        /// E-mail na adresu <c>EMAIL_ADDRESS</c> se nepodařilo odeslat. (<c>EXCEPTION_MESSAGE</c>)
        /// </exception>
        public void SendMail(MailMessage msg)
        {
            // The timeout is in milliseconds, default 10000, and bounds both the connection probe
            // and Send. A non-numeric value throws here, before any attempt.
            int timeout = int.Parse(PortalController.Configuration.GetConfigurationValue("SMTP", "Timeout", "10000"));
            String server = Settings.ServerAddress;
            if (String.IsNullOrEmpty(server))
                throw new ApplicationException("No SMTP Server defined in configuration.");

            SmtpClient client;
            client = new SmtpClient(server, Settings.ServerPort);
            client.Timeout = timeout;
            //nastavim konkretni metodu doruceni (doruceni pres sit)
            client.DeliveryMethod = SmtpDeliveryMethod.Network;
            // Pooled SMTP connections that stay idle for more than 1000 ms are closed (Mono's SmtpClient has no ServicePoint and pools none).
            if (Type.GetType("Mono.Runtime") == null)
                client.ServicePoint.MaxIdleTime = 1000;
            if (!String.IsNullOrEmpty(Settings.ServerLogin))
            {
                //decrypt the password if needed
                String decryptedPassword = Settings.ServerPassword;
                // Only a non-empty password flagged as encrypted is decrypted. Otherwise the
                // stored value is used as is.
                if (!String.IsNullOrEmpty(Settings.ServerPassword) && Settings.IsPasswordEncrypted)
                {
                    AesQI decrypter = new AesQI();
                    decryptedPassword = decrypter.Decrypt(Settings.ServerPassword);
                }
                client.Credentials = new NetworkCredential(Settings.ServerLogin, decryptedPassword);
                // SSL is on when UseSSL is set or the port is 465 or 587, so port 587 with UseSSL
                // false still uses SSL. Without a login, EnableSsl keeps the SmtpClient default.
                if (Settings.UseSSL == false && Settings.ServerPort != 465 && Settings.ServerPort != 587)
                    client.EnableSsl = false;
                else
                    client.EnableSsl = true;
                if (Settings.ServerPort == 465)
                   client.UseDefaultCredentials = false;
            }
            // Only the SmtpException with the HResult checked below repeats the loop. Every other
            // outcome leaves it after one pass.
            int retriesCounter = 0;
            do {
                retriesCounter++;
                    try
                    {
                        // try to establish connection with SMTP server to determine if it is running now
                        Socket testSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        // The probe socket is IPv4 only, and the wait for it lasts at most the
                        // configured timeout.
                        IAsyncResult testSocketResult = testSocket.BeginConnect(server, Settings.ServerPort, null, null);
                        // The wait handle is signalled when the connect completes, even on
                        // failure, so Connected is checked too.
                        bool success = testSocketResult.AsyncWaitHandle.WaitOne(timeout, true);
                        if (success)
                        {
                            // connection has been established
                            success = testSocket.Connected;
                        }
                        // The probe connection is only a reachability check; SmtpClient opens its
                        // own connection.
                        testSocket.Close();

                        // trying to connect to server
                        if (success)
                        {
                            client.Send(msg);
                            break;
                        }
                        else
                        {
                            // failed, log
                            PortalController.Logging.LogItem(
                                TELVINIA.Utils.Logging.LogItemTypes.Error,
                                null,
                                null,
                                String.Format("Sending mail failed. Unable to connect to server {0}:{1}", server, Settings.ServerPort),
                                null);
                        }
                    }
                    catch (SmtpException smtpEx)
                    {
                        // Attempts 1 and 2 sleep 1 s and loop. The third falls through to logging
                        // and the rethrow.
                        if (smtpEx.HResult == -2146232800)
                        {
                            // Firewall can forbid sending mail immediatelly by some reason,
                            // we need to wait and try sending it after.

                            // re-try sending after timeout
                            if (retriesCounter < 3)
                            {
                                Thread.Sleep(1000);
                                // In a do-while, continue jumps to the always-true condition, so
                                // the loop runs again.
                                continue;
                            }
                        }
                        // Log exception and throw exception
                        PortalController.Logging.LogException(smtpEx);

                        bool throwException = true;

                        // re-try sending to local mail server using machine name as backup connection
                        if ("localhost".Equals(server, StringComparison.InvariantCultureIgnoreCase)
                            || "127.0.0.1".Equals(server))
                        {
                            //localhost doesn't work at all
                            //'The SMTP service is not available.' for localhost
                            //'The Service is not active.' for 127.0.0.1
                            if (smtpEx.StatusCode == SmtpStatusCode.GeneralFailure)
                            {
                                client.Host = Environment.MachineName;
                                client.Send(msg);
                                throwException = false;
                            }
                        }
                    
                        if (throwException)
                        {
                            // The wrapper names all To recipients and keeps the SMTP exception as
                            // inner.
                            Exception exc = new Exception("E-mail na adresu " + msg.To.ToString() + " se nepodařilo odeslat. (" + smtpEx.Message + ")", smtpEx);
                            PortalController.Logging.LogException(exc);
                            throw exc;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other failure, probe socket and name resolution errors included, is
                        // wrapped the same way and rethrown.
                        Exception exc = new Exception("E-mail na adresu " + msg.To.ToString() + " se nepodařilo odeslat. (" + ex.Message + ")", ex);
                        PortalController.Logging.LogException(exc);
                        throw exc;
                    }
                    // Reached after a logged failed probe or a successful localhost fallback. In
                    // both cases the method returns normally, and after a failed probe nothing was
                    // sent.
                    break;
            } while (true);
        }

        /// <summary>
        /// Captures the src value of each img tag with a double-quoted src. Single-quoted or
        /// unquoted sources are left as links.
        /// </summary>
        private static readonly Regex _imagePatternRegex = new Regex(@"<img[^>]*src=""([^""]*)""[^>]*>");
    }
   
}
