/*
 * Serves a portal page whose behaviour is chosen by the portalAct request value. OnInit
 * initializes the portal controller before anything else runs. For "1", doLogin builds a script
 * that polls until the parent frame exposes ICApp, then passes it credentials, the user identity
 * and a function call. For "proxy", the request is forwarded to the configured service URL.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using FENDANIA.Portal;


namespace FENDANIA.IC
{
    public class PortalIC : System.Web.UI.Page
    {
        protected HtmlGenericControl body;

        /// <summary>
        /// Initializing before base.OnInit readies configuration and services before OnLoad reads
        /// them.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            FENDANIA.Portal.PortalController.Initialization.Initialize();

            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            string act;

            act = Request["portalAct"];
            // Without portalAct the page renders as plain markup with no script.
            if (act == null)
            { return; }

            // Value "2" is where the login script sends the frame afterwards, so it renders
            // without script and the polling stops.
            if (act.Equals("1"))
            { doLogin(); }
            else if (act.Equals("2"))
            { }
            else if (act.Equals("proxy"))
            {
                // Clearing controls and buffered output keeps the page's own markup out of the
                // forwarded response.
                Controls.Clear();
                Response.Clear();
                Response.BufferOutput = true;
                TELVINIA.Utils.Web.HttpUtils.ForwardRequest(
                    Context,
                    FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue(null, "UrlWSIS")
                        .Replace("?act=soap", "")
                        .Replace("?act=wsdl", ""));
            }
        }

        private void doLogin()
        {
            IQIUser u;
            u = PortalController.GetService<IUser>() as IQIUser;
            // Without an IQIUser service no script is added.
            if (u == null)
            { return; }

            string iu;
            string functionCode;
            string functionParams;
            string isLogin;
            string isPassword;
            string script;

            // When auth is "1", empty login and password are passed to the parent.
            if (!"1".Equals(Request["auth"]))
            {
                isLogin = PortalController.Configuration.GetConfigurationValue(null,
                    "LoginIS");

                isPassword = "";

                // The AES helper is tried first; if it throws for any reason, the same configured
                // value is decoded with RC6_QI instead.
                try
                {
                    FENDANIA.Portal.Security.AesQI aes = new FENDANIA.Portal.Security.AesQI();

                    isPassword = aes.Decrypt(PortalController.Configuration.GetConfigurationValue(
                        null, "PasswordIS"));
                }
                catch (Exception)
                {
                    TELVINIA.Utils.Security.RC6_QI rc6 = new TELVINIA.Utils.Security.RC6_QI(
                        TELVINIA.Utils.Security.RC6_QI.RC6Key, true);

                    isPassword = rc6.DecodeQIText(PortalController.Configuration.GetConfigurationValue(
                        null, "PasswordIS"));
                }
            }
            else
            {
                isLogin = "";
                isPassword = "";
            }

            iu = string.Format(PortalController.ICUFormat, u.IC, u.U);
            functionCode = HttpUtility.JavaScriptStringEncode(HttpUtility.UrlDecode(Request["functionCode"]));

            // A non-empty value becomes a fifth quoted argument, e.g. "a" gives ", 'a'"; null or
            // empty leaves the call with four.
            functionParams = HttpUtility.UrlDecode(Request["functionParams"]);
            if (!string.IsNullOrEmpty(functionParams))
            { functionParams = ", '" + HttpUtility.JavaScriptStringEncode(functionParams) + "'"; }

            // Braces are doubled because the text passes through string.Format; the function
            // retries every 2000 ms until the parent exposes ICApp.
            script = @"
function doLogin()
{{
	if ((window.parent != null) && (window.parent.ICApp))
	{{
		window.parent.ICApp.loginPortalUser('{0}', '{1}', '{2}', '{3}'{4});
		window.location.replace('PortalIC.aspx?portalAct=2');
		return;
	}}

	window.setTimeout('doLogin()', 2000);
}}
";
            script = "<script type=\"text/javascript\">"+string.Format(script, HttpUtility.JavaScriptStringEncode(isLogin), HttpUtility.JavaScriptStringEncode(isPassword), 
                iu, functionCode, functionParams)+"</script>";

            // The script sits in the head and the body's onload starts the first attempt.
            Header.Controls.Add(new LiteralControl(script));
            body.Attributes.Add("onload", "doLogin()");
        }
    }
}
