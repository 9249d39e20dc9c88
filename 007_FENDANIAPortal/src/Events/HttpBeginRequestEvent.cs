/*
 * Event carrying the HttpContext of a starting request, plus a settable Handled flag that starts
 * as false.
 */
using System;
using System.Web;
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    public class HttpBeginRequestEvent : AppEventBase, IHttpBeginRequestEvent
    {
        public HttpBeginRequestEvent(object sender, HttpContext context) : base(sender)
        {
            Context = context;
        }

        public HttpContext Context { get; }
        public Boolean Handled { get; set; } = false;
    }
}
