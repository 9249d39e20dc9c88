/*
 * An application event raised when the image cache has been cleared.
 */
using TELVINIA.Utils.Events;

namespace FENDANIA.Shop.Events
{
    public class ImageCacheClearedEvent : AppEventBase, IImageCacheClearedEvent
    {
        public ImageCacheClearedEvent(object sender) : base(sender)
        {
        }
    }
}
