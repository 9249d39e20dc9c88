/*
 * An application event that hands its handlers the IConfigManager instance it concerns.
 */
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    public interface IConfigManagerInitializedEvent : IAppEvent
    {
        IConfigManager ConfigManager { get; }
    }
}
