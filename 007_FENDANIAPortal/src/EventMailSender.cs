/*
 * Turns an application event into an e-mail. SendMail picks the recipient from args and the event,
 * then renders the Subject template and then the HtmlBody or Body template through one
 * TemplateHelper loaded with the event's entities. It then queues sendMail through a delegate's
 * BeginInvoke. Templates can stop the send or mark the body as HTML through the Mail.SendMail and
 * Mail.BodyIsHtml variables. The three token callbacks at the end fill tokens the helper does not
 * resolve. ThreadCurrentUser is swapped while an order is rendered and restored in finally, and
 * sendMail sets it again on the worker thread.
 */
using TELVINIA.Utils.Events;
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using TELVINIA.Utils;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Web;
using FENDANIA.Portal.Events;

namespace FENDANIA.Portal
{
    public class EventMailSender
    {
        /// <summary>
        /// Metoda wysyŇāajńÖca mail wykorzystywana do wysyŇāania maila z peŇānymi danymi (Body i prawdopodobnie GodnoŇõciami)
        /// </summary>
        /// <param name="appEvent"> Event wywoŇāany w systemie, na podstawie niego wysyŇāany jest mail </param>
        /// <param name="args"> Argumenty zdarzenia w postaci NameValueCollection </param>
        public static void SendMail(IAppEvent appEvent, NameValueCollection args)
        {
            // Saved before anything changes it. The order branch replaces ThreadCurrentUser with
            // the order's user, the finally block puts this one back, and sendMail sets it on the
            // worker thread when it finishes.
            IUser orgThreadUser = PortalController.User.ThreadCurrentUser;
            try
            {
                //Dodanie correlationId na Debugu w systemie
                Object correlObj = appEvent["Event.CorrelationID"];
                // Without a CorrelationID on the event a fresh GUID is used, so the log lines
                // written here and in sendMail still share one id.
                string msgCorrelation = correlObj == null ? Guid.NewGuid().ToString() : correlObj.ToString();

                string bodySource = null;
                string bodyHtmlSource = null;
                string recipAddr = null;

                const bool @default = true;
                // Stays true unless a handled event's template leaves Mail.SendMail at a value
                // that Tools.ToBool reads as false; events of other types never change it.
                bool shoudSendMail = @default;

                // Becomes true when HtmlBody is non-empty, or when the plain Body template sets
                // Mail.BodyIsHtml.
                bool bodyIsHtml = false;

                // AddressType "1" sends to the admin address from the mail settings and "2" sends
                // to args["Address"]. "0" is resolved inside each event branch from the event's
                // user or order. Any other value leaves recipAddr null, so no mail goes out.
                string type = args["AddressType"];
                if ("1".Equals(type))
                {
                    recipAddr = PortalController.Mail.Controller.Settings.AdminAddress;
                }
                else if ("2".Equals(type))
                {
                    recipAddr = args["Address"];
                }

                #region Podzia Ňāy na eventy
                // Each branch renders the Subject first, then the body, with the same
                // TemplateHelper; Mail.SendMail read after the subject is set again before the
                // body is processed.
                if (appEvent is IOrderCompletedEvent)
                {
                    IOrderCompletedEvent orderEvent = appEvent as IOrderCompletedEvent;
                    // Works on a clone of the event's order, and the Customer* keys below are
                    // written to that clone, which the template then sees.
                    var order = (orderEvent.Order as ICloneable).Clone() as Shop.IOrder;
                    // The order's owner is looked up by the order's LoginIC and LoginU values;
                    // ordUser is null when the entity is not an IQIUser.
                    var ordUser = PortalController.Entity.GetEntityByICU<IUser>((Int64)order["LoginIC"], (Int32)order["LoginU"]) as IQIUser;

                    // Rendering runs with the order's user as ThreadCurrentUser, and the user that
                    // is current at BeginInvoke is the one sendMail runs under.
                    PortalController.User.ThreadCurrentUser = ordUser;

                    // Customer fields are filled from the user's properties only when the user was
                    // found and its LoginType is 0.
                    if (ordUser != null && ordUser.LoginType == 0)
                    {
                        var uPropertyMapper = EntityHelper.GetEntityPropertyMapper(ordUser);
                        order["CustomerName"] = uPropertyMapper.GetProperty(ordUser, "UserName");
                        order["CustomerVATNumber"] = uPropertyMapper.GetProperty(ordUser, "VATNumber");
                        order["CustomerRegNumber"] = uPropertyMapper.GetProperty(ordUser, "RegNumber");
                        order["CustomerStreet"] = uPropertyMapper.GetProperty(ordUser, "Street");
                        order["CustomerCity"] = uPropertyMapper.GetProperty(ordUser, "City");
                        order["CustomerZIPCode"] = uPropertyMapper.GetProperty(ordUser, "ZIPCode");
                        order["CustomerCountry"] = uPropertyMapper.GetProperty(ordUser, "Country");
                        order["CustomerEmail"] = uPropertyMapper.GetProperty(ordUser, "Email");
                        order["CustomerPhone"] = uPropertyMapper.GetProperty(ordUser, "Phone");
                    }

                    TemplateHelper tplh = new TemplateHelper();
                    // Lets DetailLink tokens default to the Order entity; see
                    // orderUnknownRegToken.
                    tplh.UnknownTokenDelegate = orderUnknownRegToken;
                    tplh.UserValues["System.ImmediateEval"] = "1";
                    TemplateInfo tpli = new TemplateInfo();
                    tpli.Content = args["Subject"];

                    tplh.AddEntity("Order", order);

                    tplh.AddEntity("User", ordUser);

                    // Seeded with "true" so that a template which never touches the variable still
                    // sends.
                    tplh.SetVariable("Mail.SendMail", "true");
                    // The rendered subject is kept in bodySource, which is later passed as the
                    // subject argument of sendMail.
                    bodySource = TemplateHelper.GetControlHtml(tplh.Process(tpli), true);
                    object shouldSendMail_1 = tplh.GetVariable("Mail.SendMail");

                    // A non-empty HtmlBody wins and marks the body as HTML; the plain Body
                    // template is used only when HtmlBody is null or empty.
                    tpli.Content = args["HtmlBody"];
                    if (string.IsNullOrEmpty(tpli.Content))
                    {
                        tpli.Content = args["Body"];
                    }
                    else
                    {
                        bodyIsHtml = true;
                    }
                    // Carries the subject's Mail.SendMail into body rendering. The value read back
                    // after the body is the one that decides.
                    tplh.SetVariable("Mail.SendMail", shouldSendMail_1);
                    bodyHtmlSource = TemplateHelper.GetControlHtml(tplh.Process(tpli), true);
                    shouldSendMail_1 = tplh.GetVariable("Mail.SendMail");

                    // Mail.BodyIsHtml from the template is consulted only for the plain Body.
                    if (!bodyIsHtml)
                    {
                        object bIsHtml = tplh.GetVariable("Mail.BodyIsHtml");
                        if (bIsHtml != null)
                            bodyIsHtml = Tools.StringToBool(bIsHtml.ToString());
                    }
                    // For AddressType "0" the order's CustomerEmail is used; when it is empty, the
                    // order owner's Email is taken instead.
                    if ("0".Equals(type))
                    {
                        recipAddr = order.CustomerEmail;
                        if (string.IsNullOrEmpty(recipAddr))
                        {
                            Int64 ic = (Int64)order["LoginIC"];
                            Int32 u = (Int32)order["LoginU"];

                            IUser sender = PortalController.GetUser();
                            IQIUser senderQIUser = sender as IQIUser;
                            // The current user is reused only when it is an IQIUser and Equals(ic,
                            // u) holds; otherwise the user is loaded by the same values.
                            if (null == senderQIUser || !senderQIUser.Equals(ic, u))
                            {
                                senderQIUser = PortalController.Entity.GetEntityByICU<IUser>(ic, u) as IQIUser;
                            }

                            if (senderQIUser != null)
                                recipAddr = senderQIUser.Email;
                        }
                    }

                    // A null variable keeps the default of true; any other value is converted with
                    // Tools.ToBool.
                    if (shouldSendMail_1 != null)
                        shoudSendMail = Tools.ToBool(shouldSendMail_1);
                }
                else if (appEvent is IRegistrationCompletedEvent)
                {
                    IRegistrationCompletedEvent evnt = appEvent as IRegistrationCompletedEvent;

                    var tpli = new TemplateInfo();
                    tpli.Content = args["Subject"];

                    var tplh = new TemplateHelper();
                    // ActivationLink and RegConfirmLink are resolved by unknownRegToken; User,
                    // Organization and Person come from the event.
                    tplh.UnknownTokenDelegate = unknownRegToken;
                    tplh.AddEntity("User", evnt.User);
                    tplh.AddEntity("Organization", evnt.Organization);
                    tplh.AddEntity("Person", evnt.Person);
                    tplh.SetVariable("Mail.SendMail", "true");
                    bodySource = TemplateHelper.GetControlHtml(tplh.Process(tpli), true);
                    var shouldSendMail_1 = tplh.GetVariable("Mail.SendMail");

                    tpli.Content = args["HtmlBody"];
                    if (string.IsNullOrEmpty(tpli.Content))
                    {
                        tpli.Content = args["Body"];
                    }
                    else
                    {
                        bodyIsHtml = true;
                    }
                    tplh.SetVariable("Mail.SendMail", shouldSendMail_1);
                    bodyHtmlSource = TemplateHelper.GetControlHtml(tplh.Process(tpli), true);
                    shouldSendMail_1 = tplh.GetVariable("Mail.SendMail");

                    if (!bodyIsHtml)
                    {
                        object bIsHtml = tplh.GetVariable("Mail.BodyIsHtml");
                        if (bIsHtml != null)
                            bodyIsHtml = Tools.StringToBool(bIsHtml.ToString());
                    }
                    // The registered user's Email is used only when the user is an IQIUser;
                    // otherwise recipAddr stays null and nothing is sent.
                    if ("0".Equals(type))
                    {
                        if (evnt.User is IQIUser)
                            recipAddr = (evnt.User as IQIUser).Email;
                    }

                    if (shouldSendMail_1 != null)
                        shoudSendMail = Tools.ToBool(shouldSendMail_1);
                }
                else if (appEvent is INewPasswordEvent)
                {
                    INewPasswordEvent evnt = appEvent as INewPasswordEvent;

                    var tpli = new TemplateInfo();
                    tpli.Content = args["Subject"];

                    var tplh = new TemplateHelper();
                    // NewPasswordLink tokens are built by unknownNewPwdToken from the User entity
                    // added next.
                    tplh.UnknownTokenDelegate = unknownNewPwdToken;
                    tplh.AddEntity("User", evnt.User);
                    tplh.SetVariable("Mail.SendMail", "true");
                    bodySource = TemplateHelper.GetControlHtml(tplh.Process(tpli), true);
                    var shouldSendMail_1 = tplh.GetVariable("Mail.SendMail");

                    tpli.Content = args["HtmlBody"];
                    if (string.IsNullOrEmpty(tpli.Content))
                    {
                        tpli.Content = args["Body"];
                    }
                    else
                    {
                        bodyIsHtml = true;
                    }
                    tplh.SetVariable("Mail.SendMail", shouldSendMail_1);
                    bodyHtmlSource = TemplateHelper.GetControlHtml(tplh.Process(tpli), true);
                    shouldSendMail_1 = tplh.GetVariable("Mail.SendMail");

                    if (!bodyIsHtml)
                    {
                        object bIsHtml = tplh.GetVariable("Mail.BodyIsHtml");
                        if (bIsHtml != null)
                            bodyIsHtml = Tools.StringToBool(bIsHtml.ToString());
                    }
                    if ("0".Equals(type))
                    {
                        if (evnt.User is IQIUser)
                            recipAddr = (evnt.User as IQIUser).Email;
                    }

                    if (shouldSendMail_1 != null)
                        shoudSendMail = Tools.ToBool(shouldSendMail_1);
                }

                #endregion

                // A switched-off template or a null recipient returns silently; only empty output
                // is logged. For example, an event of none of the three types with AddressType "1"
                // gets the admin address but leaves both texts null, so the error below is logged.
                if (!shoudSendMail)
                    return;

                if (recipAddr == null)
                {
                    return;
                }

                if (string.IsNullOrEmpty(bodySource) && string.IsNullOrEmpty(bodyHtmlSource))
                {
                    PortalController.Logging.LogItem(LogItemTypes.Error, "SendMail", msgCorrelation, "Both Subject and Body are empty.", "");
                    return;
                }

                // BeginInvoke runs sendMail asynchronously, so SendMail returns before the mail is
                // sent and failures only reach the log. The arguments map as follows: subject to
                // subject, body to body, recipientName null, highPriority false. The last two
                // nulls are the callback and the state.
                sendMailDelegate mailSent = new sendMailDelegate(sendMail);
                mailSent.BeginInvoke(
                    HttpCallContext.Current,
                    PortalController.Mail.Controller.Settings.SenderAddress,
                    PortalController.Mail.Controller.Settings.SenderName,
                    recipAddr, null,
                    bodySource, bodyHtmlSource, bodyIsHtml, false,
                    PortalController.User.ThreadCurrentUser,
                    orgThreadUser,
                    msgCorrelation, null, null
                );
            }
            finally
            {
                // Runs on every exit, including the early returns, so the order branch's user
                // change does not outlast this call.
                PortalController.User.ThreadCurrentUser = orgThreadUser;
            }
        }

        /// <summary>
        /// Mirrors sendMail's signature so it can be queued with BeginInvoke.
        /// </summary>
        private delegate void sendMailDelegate(
            HttpContext ctx, string senderAddress, string senderName, string recipientAddress,
            string recipientName, string subject, string body, bool bodyIsHtml, bool highPriority,
            IUser threadCurrentUser, IUser orgThreadUser, string msgCorrelation
        );
        /// <summary>
        /// Runs on the worker thread. It sets the passed user and, when hosted, the captured
        /// request context, then sends through the mail controller and logs success or the
        /// exception under msgCorrelation. Exceptions are logged and not rethrown.
        /// </summary>
        private static void sendMail(
            HttpContext ctx, string senderAddress, string senderName, string recipientAddress,
            string recipientName, string subject, string body, bool bodyIsHtml, bool highPriority,
            IUser threadCurrentUser, IUser orgThreadUser, string msgCorrelation
        )
        {
            try
            {
                PortalController.User.ThreadCurrentUser = threadCurrentUser;
                if (HostingEnvironment.IsHosted)
                {
                    HttpCallContext.Current = ctx;
                }

                PortalController.Mail.Controller.SendMail(senderAddress, senderName, recipientAddress,
                    recipientName, subject, body, bodyIsHtml, highPriority);
                PortalController.Logging.LogItem(LogItemTypes.Information, "SendMail", msgCorrelation,
                     "Mail sent from \"" + senderAddress + "\" to \"" + recipientAddress + "\", subject: " + subject, null);
            }
            catch (Exception ex)
            {
                PortalController.Logging.LogException(ex, "EventMailSender.SendMail", msgCorrelation);
            }
            finally
            {
                // Leaves the worker thread with orgThreadUser, the user that SendMail started
                // with.
                PortalController.User.ThreadCurrentUser = orgThreadUser;
            }
        }

        /// <summary>
        /// Renders NewPasswordLink (compared after lowercasing) as the application root plus
        /// "{page}.aspx?token=" and a new token for the template's User. With no NewPassword
        /// function the page is NewPassword.aspx; otherwise CreateWebName builds the page name from
        /// the function's Name. Hidden template parts and other tokens return null.
        /// </summary>
        private static Control unknownNewPwdToken(TokenInfo tokenInfo)
        {
            TemplateHelper tplh = TemplateHelper.GetInstanceFromToken(tokenInfo);
            if (tplh != null && !tplh.IsCurrentVisible)
                return null;
            string tokenName = tokenInfo.TokenName.ToLowerInvariant();

            if (tokenName.Equals("newpasswordlink"))
            {
                tokenInfo.Handled = true;
                IUser user = tplh.GetEntity("User") as IUser;

                var func = PortalController.Functions.GetFunction("NewPassword");
                string pageName = func == null ? "NewPassword" : TELVINIA.Web.Utils.CreateWebName(func.Name, "default");
                string resULt = TELVINIA.Web.Utils.GetApplicationRoot() + string.Format("{0}.aspx?token={1}",
                    pageName, PortalController.Security.GenerateNewPasswordToken(user));

                return new LiteralControl(resULt);
            }
            return null;
        }

        /// <summary>
        /// Renders nothing. For a DetailLink token without an Entity property it adds Entity=Order,
        /// leaves Handled unset and returns null.
        /// </summary>
        private static Control orderUnknownRegToken(TokenInfo tokenInfo)
        {
            TemplateHelper tplh = TemplateHelper.GetInstanceFromToken(tokenInfo);
            if (tplh != null && !tplh.IsCurrentVisible)
                return null;
            if ("DetailLink".Equals(tokenInfo.TokenName, StringComparison.InvariantCultureIgnoreCase))
            {
                if(!tokenInfo.HasProperty("Entity")) tokenInfo.AddProperty("Entity", "Order");
            }

            return null;
        }

        /// <summary>
        /// ActivationLink and RegConfirmLink both render the same activation link for the
        /// template's User; hidden parts and other tokens return null.
        /// </summary>
        private static Control unknownRegToken(TokenInfo tokenInfo)
        {
            TemplateHelper tplh = TemplateHelper.GetInstanceFromToken(tokenInfo);
            if (tplh != null && !tplh.IsCurrentVisible)
                return null;
            if ("ActivationLink".Equals(tokenInfo.TokenName, StringComparison.InvariantCultureIgnoreCase)
                || "RegConfirmLink".Equals(tokenInfo.TokenName, StringComparison.InvariantCultureIgnoreCase))
            {
                tokenInfo.Handled = true;
                IUser user = tplh.GetEntity("User") as IUser;

                return new LiteralControl(PortalController.User.CreateActivationLink(user));
            }
            return null;
        }
    }
}
