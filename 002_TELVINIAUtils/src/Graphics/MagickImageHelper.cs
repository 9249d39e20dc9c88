/*
 * Re-encodes images with ImageMagick, mostly into progressive or interlaced output, and tests
 * whether an image is interlaced. Byte arrays and streams go straight into a MagickImage, while
 * System.Drawing images are first saved as an in-memory BMP. The private overload then maps a
 * System.Drawing ImageFormat to a MagickFormat and picks the matching interlace mode before
 * writing to a byte array.
 */
using System;
using System.IO;
using System.Linq;
using ImageMagick;

namespace TELVINIA.Utils.Graphics
{
    public class MagickImageHelper
    {

        public static bool IsProgressive(Stream imageStream)
        {
            bool isProg = false;
            using (var image = new MagickImage(imageStream))
            {
                // Any interlace mode other than NoInterlace or Undefined counts as progressive.
                // The stream is read from its current position, not rewound.
                isProg = !(image.Interlace == Interlace.NoInterlace || image.Interlace == Interlace.Undefined);
            }
            return isProg;
        }

        public static byte[] ConvertToProgressiveJpeg(Stream inputStream)
        {
           // Rewinds first, so the input must be seekable. The output is always progressive JPEG
           // with JPEG interlacing.
           inputStream.Position = 0;
            byte[] outputImageData = null;
            using (var image = new MagickImage(inputStream))
            {
                image.Format = MagickFormat.Pjpeg;
                image.Settings.Interlace = Interlace.Jpeg;
                using (var outStream = new MemoryStream())
                {
                    image.Write(outStream);
                    outputImageData = outStream.ToArray();
                }
            }
            return outputImageData;
        }

        public static byte[] ConvertToProgressive(byte[] imageData, System.Drawing.Imaging.ImageFormat format)
        {
            using (var image = new MagickImage(imageData))
            {
                return ConvertToProgressive(image, format);
            }
        }

        /// <summary>
        /// converts an image to progressive/interlace, 
        /// Does not support format Unknown and source format it must be a format supported by ImageMagick 
        /// </summary>
        /// <param name="image"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static byte[] ConvertToProgressive(System.Drawing.Image image, System.Drawing.Imaging.ImageFormat format)
        {
            using (var inputStream = new MemoryStream())
            {
                // BMP is only the hand-over format between the two libraries; the stream is
                // rewound so ImageMagick reads it from the start.
                image.Save(inputStream, System.Drawing.Imaging.ImageFormat.Bmp); //format must be write/read supported
                inputStream.Position = 0;
                using (var mi = new MagickImage(inputStream))
                {
                    return ConvertToProgressive(mi, format);
                }
            }
        }

        private static byte[] ConvertToProgressive(MagickImage mi, System.Drawing.Imaging.ImageFormat format)
        {
            byte[] outputImageData = null;

            MagickFormat mf;
            // WebP is recognised by the GUID kept in ImageHelper.WebPImageFormat.
            if (format.Equals(ImageHelper.WebPImageFormat))
                mf = MagickFormat.WebP;
            else
            {
                // Built-in formats print their names, such as "Bmp" or "Png", which Enum.TryParse
                // matches ignoring case. ImageFormat.Bmp thus becomes MagickFormat.Bmp, while a
                // name with no MagickFormat member falls back to progressive JPEG.
                string enumStr = format.ToString();
                if (!Enum.TryParse(enumStr, true, out mf))
                    mf = MagickFormat.Pjpeg; //jpeg is pretty common to all image types
            }
            mi.Format = mf;
            // JPEG variants, GIF and PNG get their own interlace modes. Every other format, such
            // as Bmp in the example above, is written without interlacing.
            mi.Settings.Interlace = mf == MagickFormat.Jpeg || mf == MagickFormat.Jpg || mf == MagickFormat.Pjpeg ? Interlace.Jpeg
                : mf == MagickFormat.Gif ? Interlace.Gif
                : mf == MagickFormat.Png ? Interlace.Png
                : Interlace.NoInterlace;
            using (var outStream = new MemoryStream())
            {
                mi.Write(outStream);
                outputImageData = outStream.ToArray();
            }

            return outputImageData;
        }


        public static void ConvertToProgressive(Stream inputStream, Stream outputStream)
        {
            inputStream.Position = 0;
            using (var image = new MagickImage(inputStream))
            {
                // Sets the Pjpeg format but no interlace setting, and writes into the caller's
                // stream at its current position.
                image.Format = MagickFormat.Pjpeg;
                image.Write(outputStream);
            }
        }


        public static void ConvertFormat(Stream inputStream, Stream outputStream, string format = "Pjpeg", bool progressive = true)
        {
            MagickFormat mf; 
            // The format name is matched ignoring case, so "png" selects Png and an unknown name
            // falls back to Pjpeg. No interlace setting is applied in this method.
            if (!Enum.TryParse(format, true, out mf))
                mf = MagickFormat.Pjpeg; 

            inputStream.Position = 0;
            using (var image = new MagickImage(inputStream))
            {
                image.Format = mf;
                image.Write(outputStream);
            }
        }

    }
}
