using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using TELVINIA.Utils.Graphics;
using Xunit;

namespace QIPortal.Tests.Utils
{
	public class ImageHelperTests
	{
		private static byte[] png(int width, int height)
		{
			using (Bitmap bmp = new Bitmap(width, height))
			using (MemoryStream ms = new MemoryStream())
			{
				using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp)) g.Clear(Color.Red);
				bmp.Save(ms, ImageFormat.Png);
				return ms.ToArray();
			}
		}

		[Fact]
		public void ResizesKeepingTheFormat()
		{
			byte[] scaled = ImageHelper.ScaleByPercent(png(80, 40), 50);
			Assert.Equal(ImageType.Png, ImageHelper.GetImageType(scaled));
			using (Image img = Image.FromStream(new MemoryStream(scaled)))
				Assert.Equal(new Size(40, 20), img.Size);

			// A zero height is derived from the aspect ratio.
			using (Image img = ImageHelper.ScaleToFixedSize(Image.FromStream(new MemoryStream(png(80, 40))), 20, 0, false))
				Assert.Equal(new Size(20, 10), img.Size);
		}

		[Fact]
		public void ChangeImageFormatReportsWhetherItConverted()
		{
			bool changed;
			byte[] gif = ImageHelper.ChangeImageFormat(png(10, 10), ImageFormat.Gif, out changed);
			Assert.True(changed);
			Assert.Equal(ImageType.Gif, ImageHelper.GetImageType(gif));

			byte[] notAnImage = { 1, 2, 3, 4, 5, 6 };
			Assert.Same(notAnImage, ImageHelper.ChangeImageFormat(notAnImage, ImageFormat.Gif, out changed));
			Assert.False(changed);
		}
	}
}
