using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TELVINIA.Web.Controls.Captcha
{
    /// <summary>
    /// A captcha: the text the visitor must retype and the image drawn for it. The page showing the
    /// captcha keeps the instance under UniqueId in HttpRuntime.Cache (or in Session), and
    /// CaptchaImageHandler draws it for the "guid" of its query string.
    /// </summary>
    [Serializable]
    public class CaptchaImage
    {
        private string _text;
        private string _uniqueId;
        private int _width;
        private int _height;

        public CaptchaImage(string text, int width, int height)
        {
            if (string.IsNullOrEmpty(text))
                throw new ArgumentException("Captcha text is empty.", "text");
            if (width < 1 || height < 1)
                throw new ArgumentOutOfRangeException(width < 1 ? "width" : "height");

            _text = text;
            _width = width;
            _height = height;
            _uniqueId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The text shown in the image.
        /// </summary>
        public string Text
        {
            get { return _text; }
        }

        /// <summary>
        /// The key the captcha is stored under, passed to CaptchaImageHandler as "guid".
        /// </summary>
        public string UniqueId
        {
            get { return _uniqueId; }
        }

        public int Width
        {
            get { return _width; }
        }

        public int Height
        {
            get { return _height; }
        }

        /// <summary>
        /// Draws the text on a hatched background, each character in its own cell with a random tilt
        /// and shift, then crosses it with a few lines. Every call gives a new picture of the same text.
        /// The caller disposes the bitmap.
        /// </summary>
        public Bitmap RenderImage()
        {
            Random random = new Random(Guid.NewGuid().GetHashCode());
            Bitmap bmp = new Bitmap(_width, _height);

            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (HatchBrush background = new HatchBrush(HatchStyle.SmallConfetti, Color.LightGray, Color.White))
                {
                    g.FillRectangle(background, 0, 0, _width, _height);
                }

                float cell = (float)_width / _text.Length;
                float fontSize = Math.Max(1f, Math.Min(cell, _height) * 0.8f);
                using (Font font = new Font(FontFamily.GenericSansSerif, fontSize, FontStyle.Bold, GraphicsUnit.Pixel))
                using (Brush textBrush = new SolidBrush(Color.FromArgb(48, 48, 96)))
                using (StringFormat format = new StringFormat())
                {
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Center;
                    int shift = _height / 8;
                    for (int i = 0; i < _text.Length; i++)
                    {
                        GraphicsState state = g.Save();
                        g.TranslateTransform(cell * i + cell / 2, _height / 2f + random.Next(-shift, shift + 1));
                        g.RotateTransform(random.Next(-25, 26));
                        g.DrawString(_text[i].ToString(), font, textBrush, 0, 0, format);
                        g.Restore(state);
                    }
                }

                using (Pen pen = new Pen(Color.FromArgb(96, 96, 128), 1.5f))
                {
                    for (int i = 0; i < 4; i++)
                        g.DrawLine(pen, random.Next(_width), random.Next(_height), random.Next(_width), random.Next(_height));
                }
            }
            return bmp;
        }
    }
}
