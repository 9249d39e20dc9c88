using TELVINIA.Utils;
using TELVINIA.Utils.Extensions;
using System;

namespace FENDANIA.Portal.src
{
    /// <summary>
    /// Предоставя възможността за показване на увеличена снимка/изображение.<br />
    /// Прилага се върху тагове от обкръжаващият документации клас.
    /// </summary>
    public sealed class ImageDetail
    {
        private static readonly Lazy<ImageDetail> lazyInstance = new Lazy<ImageDetail>(() => new ImageDetail());

        private ImageDetail()
        {
        }

        public static ImageDetail Instance
        {
            get
            {
                return lazyInstance.Value;
            }
        }

        /// <summary>
        /// Null or empty content is returned unchanged. Anything else is wrapped in the
        /// click-to-enlarge div class.
        /// </summary>
        public static string WrapContent(string content)
        {
            return content.IsNotNullOrEmpty() 
                ? $"<div class='FormattedTextHandlerImageOnClick'>{content}</div>" 
                : content;
        }
    }
}
