/*
 * An application event built around an ASP.NET page. Both constructors pass the page to the base
 * as sender and also keep it in the typed Page property. The second constructor also forwards
 * named parameters.
 */
using System.Collections.Generic;
using System.Web.UI;
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Common.AppEvents {

    public class PagePreRenderEvent: AppEventBase, IPagePreRenderEvent {

        public PagePreRenderEvent(Page sender): base(sender) {
            Page = sender;
        }

        public PagePreRenderEvent(Page sender, IDictionary<string, object> @params): base(sender, @params) {
            Page = sender;
        }

        public Page Page { get; }

    }

}
