using System.Collections.Specialized;
using System.Web.UI;

namespace TELVINIA.Web.Controls.Captcha
{ 
    /// <summary>
    /// Interface that is implemented by all captcha controls
    /// </summary>
    public interface ICaptchaControl : IValidator
    {
        /// <summary>
        /// Creates and returns inner control
        /// </summary>
        /// <returns></returns>
        Control GetControl();

        /// <summary>
        /// Gets/sets control specific settings
        /// </summary>
        NameValueCollection Settings { get; set; }
    }

   
}
