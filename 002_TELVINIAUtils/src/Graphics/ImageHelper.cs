using System;
using System.Linq;
using System.Web;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace TELVINIA.Utils.Graphics
{
    /// <summary>
    /// Static helpers that scale, thumbnail, detect and re-encode images with System.Drawing;
    /// results are byte arrays or new Image objects owned by the caller.
    /// </summary>
    public class ImageHelper
    {
        /// <summary>
        /// GDI+ has no built-in WebP format, so this GUID-based instance only serves as a marker
        /// that MagickImageHelper compares against to pick WebP output.
        /// </summary>
        public static readonly ImageFormat WebPImageFormat 
            = new ImageFormat(Guid.Parse("178a1e30-d438-4d50-a424-42230a3ad750"));

        /// <summary>
        /// JPEG gets quality 90 with interlaced scan and progressive render parameters; every other
        /// format is saved with the default encoder settings.
        /// </summary>
        private static byte[] imageToByteArray(Image image, ImageFormat format)
        {
            using (var ms = new MemoryStream())
            {
                if (ImageFormat.Jpeg.Equals(format))
                {
                    using (var paramQuality = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 90L))
                    using (var paramSc = new EncoderParameter(System.Drawing.Imaging.Encoder.ScanMethod, (byte)EncoderValue.ScanMethodInterlaced))
                    using (var paramRm = new EncoderParameter(System.Drawing.Imaging.Encoder.RenderMethod, (byte)EncoderValue.RenderProgressive))
                    {
                        // First throws InvalidOperationException if no JPEG encoder is registered.
                        var jpegEncoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                        var encParams = new EncoderParameters(3);
                        encParams.Param[0] = paramQuality;
                        encParams.Param[1] = paramSc;
                        encParams.Param[2] = paramRm;
                        image.Save(ms, jpegEncoder, encParams);
                    }
                }
                else
                {
                    image.Save(ms, format);
                }
                // ToArray copies the whole buffer, so the stream can be disposed while the
                // returned bytes stay valid.
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Scale the image by given percentage
        /// </summary>
        /// <param name="imageData">Image to scale</param>
        /// <param name="percent">Percentage of scaling</param>
        /// <returns>The scaled image</returns>
        public static byte[] ScaleByPercent(byte[] imageData, int percent)
        {
            // The stream stays open and undisposed because GDI+ needs the source stream for as
            // long as the Image loaded from it is alive.
            MemoryStream ms = new MemoryStream(imageData);
            ms.Position = 0;
            Image origImage = Image.FromStream(ms);
            var newImage = ScaleByPercent(origImage, percent);
            // The output keeps the source format through RawFormat, so a PNG stays a PNG and a
            // JPEG goes through the progressive JPEG path.
            return imageToByteArray(newImage, origImage.RawFormat);
        }

        /// <summary>
        /// Scale the image by given percentage
        /// </summary>
        /// <param name="image">Image to scale</param>
        /// <param name="percent">Percentage of scaling</param>
        /// <returns>The scaled image</returns>
        public static Image ScaleByPercent(Image image, int percent)
        {
            // Get the image's original width and height
            int originalWidth = image.Width;
            int originalHeight = image.Height;
            // Initialize the sourceX and sourceY locations. Not sure why; perhaps for cropping source
            int sourceX = 0;
            int sourceY = 0;
            // Destination locations. Again, not sure why; probably for cropping
            int destX = 0;
            int destY = 0;
            // Integer percent becomes a factor, for example 50 gives 0.5, so an 800x600 image
            // becomes 400x300; fractional pixels are truncated.
            float nPercent = (float)percent / 100;
            int destWidth = (int)(originalWidth * nPercent);
            int destHeight = (int)(originalHeight * nPercent);
            // Create a new image with the possibly new dimensions
            Bitmap newImage = new Bitmap(destWidth, destHeight, PixelFormat.Format32bppRgb);
            // Set the new image's resolution
            newImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            // Create the resizing tool, Graphics
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(newImage);
            //Set the method of interpolation
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            // Draw the image again
            graphics.DrawImage(image,
                new Rectangle(destX, destY, destWidth, destHeight),
                new Rectangle(sourceX, sourceY, originalWidth, originalHeight),
                GraphicsUnit.Pixel);
            // Clean up
            graphics.Dispose();

            return newImage;
        }
        /// <summary>
        /// Decodes the bytes, scales to the given size and re-encodes in the source format.
        /// </summary>
        public static byte[] ScaleToFixedSize(byte[] imageData, int width, int height, bool transparent)
        {
            using (MemoryStream ms = new MemoryStream(imageData))
            {
                ms.Position = 0;
                var image = Image.FromStream(ms);
                var newImage = ScaleToFixedSize(image, width, height, transparent);
                return imageToByteArray(newImage, image.RawFormat);
            }
        }

        /// <summary>
        /// Stretches to exactly width x height with no letterboxing; a size of 0 or less on one
        /// side is derived from the aspect ratio, for example width 200 on a 4:3 image gives height
        /// 150.
        /// </summary>
        public static Image ScaleToFixedSize(Image image, int width, int height, bool transparent)
        {
            // An image with a height of 0 would cause a DivideByZeroException here.
            decimal ratio = (decimal)image.Width / (decimal)image.Height;

            //calculate the image ratio
            if (height <= 0)
            {
                //calculate the image ratio
                height = (int)(width / ratio);
            }
            else if (width <= 0)
            {
                width = (int)(height * ratio);
            }
                
            // If both sizes are 0 or less, neither gets derived and the Bitmap constructor throws.
            Bitmap thumbnailBitmap = new Bitmap(width, height, PixelFormat.Format32bppRgb);

            thumbnailBitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            // Format32bppRgb has no alpha channel, and the white Clear below paints over the whole
            // surface, so the transparent flag has no visible effect on the result.
            if (transparent)
                thumbnailBitmap.MakeTransparent();

            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(thumbnailBitmap))
            {
                g.Clear(Color.FromArgb(255, 255, 255));

                //set the resize quality modes to high quality
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;

                //draw the image into the target bitmap
                g.DrawImage(image, 0, 0, width, height);
            }

            return thumbnailBitmap;
        }

        /// <summary>
        /// Fits the image inside width x height keeping its aspect ratio and fills the leftover
        /// band with color; anchor decides which side the band goes to.
        /// </summary>
        public static Image ScaleToFixedSize(Image image, int width, int height, AnchorPosition anchor, Color color)
        {
            double ratio = (double)image.Width / (double)image.Height;

            //calculate the image ratio
            if (height <= 0)
            {
                //calculate the image ratio
                height = (int)(width / ratio);
            }
            else if (width <= 0)
            {
                width = (int)(height * ratio);
            }
            
            // Get the image's original width and height
            int originalWidth = image.Width;
            int originalHeight = image.Height;
            // Initialize the sourceX and sourceY locations. Not sure why; perhaps for cropping source
            int sourceX = 0;
            int sourceY = 0;
            // Destination locations. Again, not sure why; probably for cropping
            int destX = 0;
            int destY = 0;

            double nPercent = 0;
            double nPercentW = 0;
            double nPercentH = 0;

            nPercentW = (double)width / (double)originalWidth;
            nPercentH = (double)height / (double)originalHeight;

            // The smaller scale factor wins so the whole image fits. Example: 400x200 into 100x100
            // gives W=0.25 and H=0.5, so it scales by 0.25 to 100x50 and the free space is
            // vertical.
            if (nPercentW <= nPercentH)
            {
                nPercent = nPercentW;
                switch (anchor)
                {
                    case AnchorPosition.Top:
                        destY = 0;
                        break;
                    case AnchorPosition.Bottom:
                        // Bottom anchor pushes the image down by the whole leftover height; in the
                        // example that is 100-50=50.
                        destY = (int)(height - (originalHeight * nPercent));
                        break;
                    default:
                        // Center and every other anchor split the leftover evenly, giving 25 in
                        // the example; Left and Right are ignored on this branch.
                        destY = (int)((height - (originalHeight * nPercent)) / 2);
                        break;
                }
            }
            else
            {
                // The free space is horizontal here, so only Left, Right or centering apply and
                // Top and Bottom fall through to center.
                nPercent = nPercentH;
                switch (anchor)
                {
                    case AnchorPosition.Left:
                        destX = 0;
                        break;
                    case AnchorPosition.Right:
                        destX = (int)(width - (originalWidth * nPercent));
                        break;
                    default:
                        destX = (int)((width - (originalWidth * nPercent)) / 2);
                        break;
                }
            }

            int destWidth = (int)(originalWidth * nPercent);
            int destHeight = (int)(originalHeight * nPercent);

            Bitmap newImage = new Bitmap(width, height, PixelFormat.Format32bppRgb);
            newImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            // When the color is Transparent, Clear is skipped, so the leftover band keeps the
            // bitmap's initial contents.
            if (color == Color.Transparent)
                newImage.MakeTransparent();

            // Create the resizing tool, Graphics
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(newImage))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;

                if (color != Color.Transparent)
                {
                    graphics.Clear(color);
                }

                graphics.DrawImage(image,
                   new Rectangle(destX, destY, destWidth, destHeight),
                   new Rectangle(sourceX, sourceY, originalWidth, originalHeight),
                   GraphicsUnit.Pixel);
            }

            return newImage;
        }

        /// <summary>
        /// GetThumbnailImage requires an abort callback; returning false never aborts.
        /// </summary>
        private static bool thumbnailCallback()
        {
            return false;
        }

        /// <summary>
        /// The decoded source is disposed in finally, after the scaler has drawn it into a new
        /// bitmap, so the returned Image does not depend on imageData.
        /// </summary>
        public static Image GetThumbnailImage(byte[] imageData, int width, int height, bool fitToSize, Color color)
        {
            using (MemoryStream ms = new MemoryStream(imageData))
            {
                ms.Position = 0;
                Image image = Image.FromStream(ms);
                Image resultImage = null;
                try
                {
                    // fitToSize pads to the exact box using the color, centered; otherwise the
                    // image is stretched.
                    resultImage = fitToSize ? ScaleToFixedSize(image, width, height, AnchorPosition.Center, color)
                        : ScaleToFixedSize(image, width, height, color == Color.Transparent);
                }
                finally
                {
                    image.Dispose();
                }
                return resultImage;
            }

        }

        /// <summary>
        /// Defaults the output to JPEG, which uses the progressive quality-90 path.
        /// </summary>
        public static byte[] GetThumbnail(byte[] imageData, int width, int height, bool fitToSize, Color color)
        {
            return GetThumbnail(imageData, width, height, fitToSize, color, ImageFormat.Jpeg);
        }

        public static byte[] GetThumbnail(byte[] imageData, int width, int height, bool fitToSize, Color color, ImageFormat format)
        {
            var img = GetThumbnailImage(imageData, width, height, fitToSize, color);
            return imageToByteArray(img, format);
        }

        /// <summary>
        /// With fitToSize, the side that would overflow is zeroed so it gets recalculated from the
        /// ratio. Example: a 400x200 image into 100x100 has ratio 2, which is greater than 1, so it
        /// becomes 100x50.
        /// </summary>
        public static Image GetThumbnail(Image image, int width, int height, bool fitToSize)
        {
            Image.GetThumbnailImageAbort dummyCallBack =
                new Image.GetThumbnailImageAbort(thumbnailCallback);

            decimal ratio = (decimal)image.Width / (decimal)image.Height;

            if (fitToSize)
            {
                decimal destinationRatio = (decimal)width / (decimal)height;
                if(ratio > destinationRatio)
                {
                    height = 0;
                }
                if(ratio < destinationRatio)
                {
                    width = 0;
                }
            }

            //calculate the image ratio
            if (height <= 0)
            {
                //calculate the image ratio
                height = (int)(width / ratio);
            }
            else if (width <= 0)
            {
                width = (int)(height * ratio);
            }

            // GDI+ may use an embedded thumbnail when one exists, so quality can vary; the result
            // is a new Image for the caller to dispose.
            Image thumbNailImage = image.GetThumbnailImage(width, height, dummyCallBack, IntPtr.Zero);
            return thumbNailImage;
        }

        /// <summary>
        /// Unknown maps to an empty string; other types use the lowercase enum name, for example
        /// "jpeg".
        /// </summary>
        public static string GetFileExtension(ImageType imageType)
        {
            if (imageType.Equals(ImageType.Unknown))
                return string.Empty;
            return imageType.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// changed is false for null input or a matching format, and when conversion fails, in
        /// which case the original bytes are returned.
        /// </summary>
        public static byte[] ChangeImageFormat(byte[] imageData, ImageFormat format, out bool changed)
        {
            changed = false;

            // A signature check runs first so that matching input skips a full GDI+ decode.
            ImageType imageType = imageData == null ? null : GetImageType(imageData);
            if (imageData == null || (imageType != null && imageType != ImageType.Unknown && imageType.GetAsImageFormat().Equals(format)))
            {
                return imageData; //no changes needed
            }

            var result = imageData;

            try
            {
                using (MemoryStream ms = new MemoryStream(imageData))
                {
                    ms.Position = 0;
                    System.Drawing.Image image = System.Drawing.Image.FromStream(ms);
                    try
                    {
                        // A second check against the decoded RawFormat catches formats the
                        // signature table does not recognise.
                        if (format.Equals(image.RawFormat))
                            return imageData; //no changes needed

                        result = imageToByteArray(image, format);
                        changed = true;
                    }
                    finally
                    {
                        image.Dispose();
                    }
                };
            }
            catch
            {
                // no handling of format conversation result.
                // at this point it should have been validated that the Image type is supported
            }
            return result;
        }

        /// <summary>
        /// Returns the kind of image, based on the first bytes of the stream
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static ImageType GetImageType(Stream stream)
        {
            // Reads 45 bytes when available so the EMF marker at offset 41 can be checked, 16 for
            // the WMF GUID, otherwise 4. A stream shorter than 4 returns Unknown.
            var bytesToCheck = stream.Length >= 45 ? 45 : (stream.Length >= 16 ? 16 : 4);
            if (stream.Length < bytesToCheck)
                return ImageType.Unknown;

            byte[] imageSignature = new byte[bytesToCheck];
            // Reads from the current position without rewinding, and a single Read may return
            // fewer bytes than requested.
            stream.Read(imageSignature, 0, bytesToCheck);

            return GetImageType(imageSignature);
        }

        /// <summary>
        /// https://en.wikipedia.org/wiki/Image_file_formats
        /// bytes to check must be at least 41b length
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static ImageType GetImageType(byte[] buffer)
        {
            byte[] BMP = Encoding.ASCII.GetBytes("BM");
            byte[] GIF = Encoding.ASCII.GetBytes("GIF");
            byte[] PNG = new byte[] { 137, 80, 78, 71 };					// PNG  	0x89 0x50 0x4E 0x47
            byte[] TIFFII = new byte[] { 73, 73, 42 };						// TIFF 	0x49 0x49 0x2A
            byte[] TIFFMM = new byte[] { 77, 77, 42 };						// TIFF 	0x4D 0x4D 0x2A
            byte[] JPEG = new byte[] { 255, 216, 255, 224 };				// jpeg 	0xFF 0xD8 ** 0xFF 0xE0
            byte[] JPEG2 = new byte[] { 255, 216, 255, 225 };				// jpeg 	0xFF 0xD8 ** 0xFF 0xE1
            byte[] EMF = Encoding.ASCII.GetBytes("EMF");                	// EMF of I_EMR_HEADER record (Offset: 0x28, 40 Length: 3 ) 
            byte[] WMF = new byte[] { 48, 38, 178, 117, 142, 102, 207, 17, 166, 217, 00, 170, 00, 98, 206, 108 };
            byte[] WEBP1 = Encoding.ASCII.GetBytes("RIFF");                	// WEBP container, Offset: 0
            byte[] WEBP2 = Encoding.ASCII.GetBytes("WEBP");                	// WEBP Offset: 0x8 (8)

            if (compareBytes(buffer, BMP, BMP.Length)) return ImageType.Bmp;
            else if (compareBytes(buffer, GIF, GIF.Length)) return ImageType.Gif;
            else if (compareBytes(buffer, PNG, PNG.Length)) return ImageType.Png;
            else if (compareBytes(buffer, TIFFII, TIFFII.Length)) return ImageType.Tiff;
            else if (compareBytes(buffer, TIFFMM, TIFFMM.Length)) return ImageType.Tiff;
            else if (compareBytes(buffer, JPEG, JPEG.Length)) return ImageType.Jpeg;
            else if (compareBytes(buffer, JPEG2, JPEG2.Length)) return ImageType.Jpeg;
            else if (buffer.Length >= 45 && compareBytes(buffer, EMF, 41, EMF.Length)) return ImageType.Emf;
            else if (buffer.Length >= 16 && compareBytes(buffer, WMF, WMF.Length)) return ImageType.Wmv;
            else if (compareBytes(buffer, WEBP1, WEBP1.Length) && compareBytes(buffer, WEBP2, 8, WEBP2.Length)) return ImageType.Webp;
            else return ImageType.Unknown;
        }

        private static bool compareBytes(byte[] source, byte[] bytesToCompare, int length)
        {
            return compareBytes(source, bytesToCompare, 0, length);
        }

        /// <summary>
        /// compares components in a byte array
        /// </summary>
        /// <param name="source">source to generate array</param>
        /// <param name="bytesToCompare"> array to check if it is contained in source</param>
        /// <param name="start">position to start comparation </param>
        /// <param name="length">length to compare</param>
        /// <returns></returns>
        private static bool compareBytes(byte[] source, byte[] bytesToCompare, int start, int length)
        {
            if (source == null || bytesToCompare == null ||
                source.Length < start + length || bytesToCompare.Length < length)
                return false;
            bool ret = true;
            for (int i = 0; i < length; i++)
            {
                if (source[start + i] != bytesToCompare[i])
                {
                    ret = false; break;
                }
            }
            return ret;
        }
    }
}
