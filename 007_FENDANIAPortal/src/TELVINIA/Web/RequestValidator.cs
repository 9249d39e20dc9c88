using System;
using System.Web;
using System.Web.Util;

namespace TELVINIA.Web
{
    /// <summary>
    /// Request validation of the portal: the framework's checks, except for the full-text search terms
    /// (query string "FullText"), which are searched for as the user typed them (see PortalController.Internals.CheckQueryString).
    /// </summary>
    public class RequestValidator : System.Web.Util.RequestValidator
    {
        /// <summary>
        /// Makes this validator the one the runtime uses for all requests.
        /// </summary>
        public static void SetAsSystemValidator()
        {
            System.Web.Util.RequestValidator.Current = new RequestValidator();
        }

        protected override bool IsValidRequestString(HttpContext context, string value, RequestValidationSource requestValidationSource, string collectionKey, out int validationFailureIndex)
        {
            if (requestValidationSource == RequestValidationSource.QueryString && string.Equals(collectionKey, "FullText", StringComparison.OrdinalIgnoreCase))
            {
                validationFailureIndex = 0;
                return true;
            }
            return base.IsValidRequestString(context, value, requestValidationSource, collectionKey, out validationFailureIndex);
        }
    }
}
