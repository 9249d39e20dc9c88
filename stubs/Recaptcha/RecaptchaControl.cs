// Stand-in for Recaptcha.RecaptchaControl of the reCAPTCHA v1 ASP.NET library (package "recaptcha"),
// which is not served. It holds only what TELVINIA.Web.Controls.Captcha.RecaptchaControlWrapper uses
// (Validate, IsValid, ErrorMessage, the keys set through its Settings) and does the v1 round trip:
// it renders the challenge script of ApiServer and asks VerifyServer whether the posted answer is right.
// Both servers are settings; with no VerifyServer set an answer is never valid.
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Recaptcha
{
    public class RecaptchaControl : WebControl, IValidator
    {
        private const string ChallengeField = "recaptcha_challenge_field";
        private const string ResponseField = "recaptcha_response_field";

        private bool _isValid = true;

        public string PublicKey { get; set; }

        public string PrivateKey { get; set; }

        /// <summary>Base address of the challenge script, e.g. http://127.0.0.1:8081/recaptcha/api.</summary>
        public string ApiServer { get; set; }

        /// <summary>Address the answer is posted to, e.g. http://127.0.0.1:8081/recaptcha/api/verify.</summary>
        public string VerifyServer { get; set; }

        public string ErrorMessage { get; set; }

        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }

        /// <summary>
        /// Posts privatekey, remoteip, challenge and response to VerifyServer; the answer is valid when the
        /// first line of the reply is "true". An empty answer or a failed request is not valid.
        /// </summary>
        public void Validate()
        {
            HttpRequest request = HttpContext.Current != null ? HttpContext.Current.Request : null;
            string challenge = request != null ? request.Form[ChallengeField] : null;
            string response = request != null ? request.Form[ResponseField] : null;

            if (string.IsNullOrEmpty(response) || string.IsNullOrEmpty(VerifyServer))
            {
                _isValid = false;
                return;
            }

            NameValueCollection data = new NameValueCollection();
            data["privatekey"] = PrivateKey ?? "";
            data["remoteip"] = request.UserHostAddress ?? "";
            data["challenge"] = challenge ?? "";
            data["response"] = response;
            try
            {
                using (WebClient wc = new WebClient())
                {
                    string reply = Encoding.UTF8.GetString(wc.UploadValues(VerifyServer, data));
                    _isValid = reply.Split('\n')[0].Trim() == "true";
                }
            }
            catch (WebException)
            {
                _isValid = false;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<script type=\"text/javascript\" src=\"{0}/challenge?k={1}\"></script>",
                HttpUtility.HtmlAttributeEncode(ApiServer), HttpUtility.UrlEncode(PublicKey));
            writer.Write("<noscript><input type=\"text\" name=\"{0}\" autocomplete=\"off\" /><input type=\"hidden\" name=\"{1}\" /></noscript>",
                ResponseField, ChallengeField);
        }
    }
}
