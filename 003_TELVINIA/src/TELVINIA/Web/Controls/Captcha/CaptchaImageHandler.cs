/*
 * Serves a captcha image as a JPEG. It looks the CaptchaImage up by the guid query parameter in
 * the application cache, or in session state when an s parameter is present.
 */
using System.Web;
using System.Web.SessionState;
using System.Drawing.Imaging;

namespace TELVINIA.Web.Controls.Captcha
{
    public class CaptchaImageHandler : IHttpHandler
    {
        #region IHttpHandler Members

        public void ProcessRequest(HttpContext context)
        {
            HttpApplication app = context.ApplicationInstance;
            string guid = app.Request.QueryString["guid"];
            CaptchaImage captcha = null;
            if (!string.IsNullOrEmpty(guid))
            {
                // Any non-empty s value switches the lookup from the cache to the session.
                if (string.IsNullOrEmpty(app.Request.QueryString["s"]))
                {
                    captcha = (CaptchaImage)HttpRuntime.Cache.Get(guid);
                }
                else
                {
                    captcha = (CaptchaImage)HttpContext.Current.Session[guid];
                }
            }
            // A missing guid, or a guid with no stored captcha, ends the request with status 500
            // and no image.
            if (captcha == null)
            {
                app.Response.StatusCode = 500;
                context.ApplicationInstance.CompleteRequest();
                return;
            }

            using (System.Drawing.Bitmap bmp = captcha.RenderImage())
            {
                bmp.Save(app.Context.Response.OutputStream, ImageFormat.Jpeg);
            }
            app.Response.ContentType = "image/jpeg";
            app.Response.StatusCode = 200;
            context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// The handler holds no per-request state, so one instance can serve many requests.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        #endregion IHttpHandler Members
    }
}
