/*
 * HTTP handler that forwards a request to the session's stored URL, with its query string removed,
 * using the session ticket; it needs session state to read both.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using System.Web.SessionState;
using Fenrivo.WebForms.QI;

namespace Fenrivo.WebForms {
    public class GetFile : HttpTaskAsyncHandler, IRequiresSessionState {
        /// <summary>
        /// The synchronous entry point blocks until the async version finishes.
        /// </summary>
        public override void ProcessRequest(HttpContext context) {
            ProcessRequestAsync(context).Wait();
        }

        public override Task ProcessRequestAsync(HttpContext context) {
            // Stores the context in the async-local accessor and reads it back; a mismatch or
            // missing session is only logged, with a fallback to the given context.
            HttpContextAccessor.HttpContext = context;
            var ctx = HttpContextAccessor.HttpContext;
            if(ctx != context) {
                Controller.WriteToLog("ctx != context", false);
            }
            if(ctx == null || ctx.Session == null) {
                Controller.WriteToLog("HttpContextAccessor.HttpContext or session is null", false);
                ctx = context;
                if(ctx == null || ctx.Session == null) {
                    Controller.WriteToLog("ProcessRequestAsync(HttpContext context) context or session is null", false);
                }
            }
            try {
                string qiUrl = QI.Controller.Current.SessionQIUrl;
                // Everything from the first '?' is dropped, so a/b?x=1 becomes a/b.
                int n = qiUrl.IndexOf('?');
                if(n > -1) {
                    qiUrl = qiUrl.Substring(0, n);
                }
                var httpUtils = new HttpUtils(QI.Controller.Current.SessionTicket);
                httpUtils.ForwardRequest(ctx, qiUrl);
            } finally {
                HttpContext.Current = ctx;
            }
            return Task.CompletedTask;
        }
    }
}
