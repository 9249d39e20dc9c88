/*
 * Gives access to the current HttpContext when HttpContext.Current is null, through a copy kept in
 * an AsyncLocal that flows with async calls.
 */
using System.Threading;
using System.Web;

namespace Fenrivo.WebForms {
    public class HttpContextAccessor {
        private static readonly AsyncLocal<HttpContextHolder> _httpContextCurrent = new AsyncLocal<HttpContextHolder>();

        public static HttpContext HttpContext {
            get {
                // HttpContext.Current wins when set; the stored copy is only a fallback.
                if(HttpContext.Current != null) {
                    return HttpContext.Current;
                }

                return _httpContextCurrent.Value?.Context;
            }
            set {
                var holder = _httpContextCurrent.Value;
                // Emptying the old holder also clears it for async flows that captured it; a null
                // value leaves no new holder.
                if(holder != null) {
                    //Incase someone tries to run the current collection in async
                    holder.Context = null;
                }

                if(value != null) {
                    _httpContextCurrent.Value = new HttpContextHolder { Context = value };
                }
            }
        }

        public static bool IsSet => (_httpContextCurrent.Value?.Context != null);

        private class HttpContextHolder {
            public HttpContext Context;
        }
    }
}
