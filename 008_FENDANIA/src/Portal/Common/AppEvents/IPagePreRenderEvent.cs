/*
 * An application event that hands its handlers the System.Web.UI Page it concerns.
 */
using System.Web.UI;
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Common.AppEvents
{
  public interface IPagePreRenderEvent : IAppEvent
  {
    Page Page { get; }
  }
}
