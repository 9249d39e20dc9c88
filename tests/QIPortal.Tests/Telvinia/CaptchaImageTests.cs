using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using TELVINIA.Web.Controls.Captcha;
using Xunit;

namespace QIPortal.Tests.Telvinia
{
	public class CaptchaImageTests
	{
		[Fact]
		public void RendersTextIntoJpegOfRequestedSize()
		{
			CaptchaImage captcha = new CaptchaImage("K7PX4", 180, 50);

			byte[] jpeg;
			using (Bitmap bmp = captcha.RenderImage())
			{
				// The text is drawn in dark strokes over a light background.
				int dark = 0;
				for (int x = 0; x < bmp.Width; x++)
					for (int y = 0; y < bmp.Height; y++)
						if (bmp.GetPixel(x, y).GetBrightness() < 0.35f)
							dark++;
				Assert.True(dark > 200, "dark pixels: " + dark);

				// CaptchaImageHandler sends the bitmap as JPEG.
				using (MemoryStream ms = new MemoryStream())
				{
					bmp.Save(ms, ImageFormat.Jpeg);
					jpeg = ms.ToArray();
				}
			}
			using (Image image = Image.FromStream(new MemoryStream(jpeg)))
			{
				Assert.Equal(ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
				Assert.Equal(new Size(180, 50), image.Size);
			}
		}
	}
}
