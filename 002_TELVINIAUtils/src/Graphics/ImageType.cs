/*
 * Defines a fixed set of image-type values, each holding a small byte code, and maps them to
 * System.Drawing ImageFormat objects and MIME types. The code stored in each static instance is
 * the key that the switch statements and comparisons use, so the codes 1 to 7, 100 and 0 must stay
 * in step with the case labels below. Comparison against an ImageFormat goes through
 * ImageFormat.Equals rather than a raw Guid check, and WebP is matched through
 * ImageHelper.WebPImageFormat.
 */
using System;
using System.Web;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using Microsoft.Win32;

using TELVINIA.Utils.Web;

namespace TELVINIA.Utils.Graphics
{
    /// <summary>
    /// Слабая типизация изображений для устранения противоречия, возникающего при условии
    /// выполнения проверки Image.RawFormat.get_Guid() == ImageFormat.Bmp.Guid.
    /// MSDN: ImageFormat.Bmp.Guid = {b96b3cab-0728-11d3-9d7b-0000f81ef32e}
    /// image.RawFormat = {b96b3caa-0728-11d3-9d7b-0000f81ef32e}
    /// </summary>
    public class ImageType
    {
        /// <summary>
        /// Тип изображения - BMP (Bitmap)
        /// </summary>
        public static readonly ImageType Bmp = new ImageType(1);

        /// <summary>
        /// Тип изображения - JPEG
        /// </summary>
        public static readonly ImageType Jpeg = new ImageType(2);

        /// <summary>
        /// Тип изображения - GIF
        /// </summary>
        public static readonly ImageType Gif = new ImageType(3);

        /// <summary>
        /// Тип изображения - TIFF
        /// </summary>
        public static readonly ImageType Tiff = new ImageType(4);

        /// <summary>
        /// Тип изображения - PNG
        /// </summary>
        public static readonly ImageType Png = new ImageType(5);

        /// <summary>
        /// Тип изображения - EMF
        /// </summary>
        public static readonly ImageType Emf = new ImageType(6);

        /// <summary>
        /// Тип изображения - WMV
        /// </summary>
        public static readonly ImageType Wmv = new ImageType(7);

        /// <summary>
        /// Тип изображения - WEBP
        /// </summary>
        public static readonly ImageType Webp = new ImageType(100);

        /// <summary>
        /// Тип изображения - неизвестен
        /// </summary>
        public static readonly ImageType Unknown = new ImageType(0);
        /// <summary>
        /// Numeric code that identifies the type; Equals(ImageType) treats two ImageType objects as
        /// equal when their codes match, so reference identity is not needed.
        /// </summary>
        private byte _value;

        /// <summary>
        /// Private, so the static fields above are the only instances; a new type must be added as
        /// a field with a distinct code and matching case labels in each switch.
        /// </summary>
        private ImageType(byte value)
        {
            this._value = value;
        }

        /// <summary>
        /// Сравнить тип изображения с типом изображения <see cref="System.Drawing.Imaging.ImageFormat"/>
        /// </summary>
        /// <param name="imgFormat">Тип <see cref="System.Drawing.Imaging.ImageFormat"/></param>
        public bool Equals(ImageFormat imgFormat)
        {
            // Finds which known format imgFormat is, then reports whether this instance carries
            // that format's code. For example, ImageType.Jpeg.Equals(ImageFormat.Jpeg) fails the
            // Bmp test, matches Jpeg and returns 2 == 2, which is true, while ImageType.Png
            // against the same format returns 5 == 2, which is false.
            if (ImageFormat.Bmp.Equals(imgFormat))
            {
                return this._value == Bmp._value;
            }
            else if (ImageFormat.Jpeg.Equals(imgFormat))
            {
                return this._value == Jpeg._value;
            }
            else if (ImageFormat.Gif.Equals(imgFormat))
            {
                return this._value == Gif._value;
            }
            else if (ImageFormat.Tiff.Equals(imgFormat))
            {
                return this._value == Tiff._value;
            }
            else if (ImageFormat.Png.Equals(imgFormat))
            {
                return this._value == Png._value;
            }
            else if (ImageFormat.Emf.Equals(imgFormat))
            {
                return this._value == Emf._value;
            }
            else if (ImageHelper.WebPImageFormat.Equals(imgFormat))
            {
                return this._value == Webp._value;
            }

            // A format outside the checked list gives false for every ImageType, Unknown included;
            // Wmv has no branch above, so it compares equal to no format.
            return false;
        }

        /// <summary>
        /// Получить тип, идентифицирующий формат изображения как <see cref="System.Drawing.Imaging.ImageFormat"/>
        /// </summary>
        public ImageFormat GetAsImageFormat()
        {
            // Inverse of Equals(ImageFormat): the code selects the matching ImageFormat, and 100
            // resolves through ImageHelper.WebPImageFormat.
            switch (this._value)
            {
                case 1:
                    {
                        return ImageFormat.Bmp;
                    }
                case 2:
                    {
                        return ImageFormat.Jpeg;
                    }
                case 3:
                    {
                        return ImageFormat.Gif;
                    }
                case 4:
                    {
                        return ImageFormat.Tiff;
                    }
                case 5:
                    {
                        return ImageFormat.Png;
                    }
                case 6:
                    {
                        return ImageFormat.Emf;
                    }
                case 100:
                    {
                        return ImageHelper.WebPImageFormat;
                    }
                // Codes without a case, 0 for Unknown and 7 for Wmv, return null, so callers must
                // handle a null result.
                default:
                    {
                        return null;
                    }
            }
        }

        /// <summary>
        /// Static form of the instance method; imageType must not be null, since it is dereferenced
        /// directly.
        /// </summary>
        public static ImageFormat GetAsImageFormat(ImageType imageType)
        {
            return imageType.GetAsImageFormat();
        }

        /// <summary>
        /// Получить Mime-Type для типа изображения
        /// </summary>
        public string GetAsMimeType()
        {
            // Passes a lowercase extension name to MimeTypes.GetMimeType for each known code; as
            // in GetAsImageFormat, Unknown and Wmv fall to the default and return null without
            // consulting MimeTypes.
            switch (this._value)
            {
                case 1:
                    {
                        return MimeTypes.GetMimeType("bmp");
                    }
                case 2:
                    {
                        return MimeTypes.GetMimeType("jpeg");
                    }
                case 3:
                    {
                        return MimeTypes.GetMimeType("gif");
                    }
                case 4:
                    {
                        return MimeTypes.GetMimeType("tiff");
                    }
                case 5:
                    {
                        return MimeTypes.GetMimeType("png");
                    }
                case 6:
                    {
                        return MimeTypes.GetMimeType("emf");
                    }
                case 100:
                    {
                        return MimeTypes.GetMimeType("webp");
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        /// <summary>
        /// Compares codes only; imageType must not be null, because its field is read without a
        /// check.
        /// </summary>
        public bool Equals(ImageType imageType)
        {
            return this._value == imageType._value;
        }
    }
}
