/*
 * Declares a contract for events that carry a readable and writable cancel flag.
 */
namespace TELVINIA.Utils.Events
{
    public interface ICancallableEvent
    {
        bool Cancel { get; set; }
    }
}
