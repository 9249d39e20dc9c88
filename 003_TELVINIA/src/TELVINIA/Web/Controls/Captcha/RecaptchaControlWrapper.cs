/*
 * Adapts the Recaptcha library control to ICaptchaControl. Validation, validity and the error
 * message are forwarded to the wrapped instance created in the constructor, and settings are
 * applied to it by reflection.
 */
using System;
using System.Web.UI;
using System.Collections.Specialized;

namespace TELVINIA.Web.Controls.Captcha
{
    public class RecaptchaControlWrapper : ICaptchaControl
    {
        private Recaptcha.RecaptchaControl _captcha = null;  
        private NameValueCollection _settings = null;

        public RecaptchaControlWrapper()
        {
            _captcha = new Recaptcha.RecaptchaControl();
            // View state is disabled on the wrapped control, which GetControl hands out unchanged
            // for the page to host.
            _captcha.EnableViewState = false;
        }

        #region IValidator Members

        public void Validate()
        {
            _captcha.Validate();
        }

        public bool IsValid
        {
            get
            {
                return _captcha.IsValid;
            }
            set
            {
                _captcha.IsValid = value;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _captcha.ErrorMessage;
            }
            set
            {
                _captcha.ErrorMessage = value;
            }
        }

        #endregion IValidator Members

        #region ICaptchaControl Members

        public Control GetControl()
        {
            return _captcha;
        }


        /// <summary>
        /// Gets/sets recaptcha control settings. Refer to http://recaptcha.net/apidocs.html for the detailed api documentation
        /// </summary>
        public NameValueCollection Settings
        {
            get
            {
                return _settings;
            }
            // Each key is treated as a property name on the control's runtime type. Keys with no
            // matching property are skipped, and matching values are converted by
            // TypeConverter.ChangeType to the property type before assignment. Setting null only
            // clears the stored collection and leaves values already applied on the control; later
            // edits to the collection are not applied.
            set
            {
                _settings = value;
                if (_settings != null)
                {
                    Type t = _captcha.GetType();
                    for (int i = 0; i < _settings.Keys.Count; i++)
                    {
                        string propName = _settings.Keys[i];
                        System.Reflection.PropertyInfo propInfo = TELVINIA.Utils.Reflection.PropertyCache.CommonCache.GetProperty(t, propName);
                        if (propInfo != null)
                        {
                            // _settings[i] reads by position, which pairs each value with Keys[i].
                            propInfo.SetValue(_captcha, TELVINIA.Utils.TypeConverter.ChangeType(_settings[i], propInfo.PropertyType), null);
                        }
                    }
                }
            }
        }

        #endregion ICaptchaControl Members
    }
}
