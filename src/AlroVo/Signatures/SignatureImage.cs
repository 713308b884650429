using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace AlroVo.Signatures
{
    /// <summary>Loading, cleaning up and shrinking signature pictures.</summary>
    internal static class SignatureImage
    {
        /// <summary>A pixel whose darkest channel is at least this bright becomes fully transparent.</summary>
        const int WhiteLevel = 235;
        /// <summary>Between this and WhiteLevel a pixel fades, so pen edges stay smooth.</summary>
        const int FadeLevel = 185;
        /// <summary>Pixels this transparent or more do not count as part of the signature when cropping.</summary>
        const int VisibleAlpha = 16;

        /// <summary>
        /// Reads the picture into a 32-bit bitmap of its own; the file is read whole and closed, so it is
        /// not held open while the picture is in use.
        /// </summary>
        internal static Bitmap LoadFromFile(string path)
        {
            using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(path)))
            using (Image image = Image.FromStream(stream))
                return ToArgb(image);
        }

        /// <summary>
        /// A copy of the picture, with near-white made transparent when asked, cropped to what is left.
        /// Null when nothing is left.
        /// </summary>
        internal static Bitmap Prepare(Bitmap source, bool makeWhiteTransparent)
        {
            int width = source.Width, height = source.Height;
            int[] pixels = new int[width * height];
            using (Bitmap copy = ToArgb(source))
            {
                BitmapData data = copy.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    for (int y = 0; y < height; y++)
                        Marshal.Copy(IntPtr.Add(data.Scan0, y * data.Stride), pixels, y * width, width);
                }
                finally
                {
                    copy.UnlockBits(data);
                }
            }

            int left = width, top = height, right = -1, bottom = -1;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = y * width + x;
                    int argb = pixels[i];
                    int a = (argb >> 24) & 0xFF;
                    if (makeWhiteTransparent && a > 0)
                    {
                        int r = (argb >> 16) & 0xFF, g = (argb >> 8) & 0xFF, b = argb & 0xFF;
                        int darkest = Math.Min(r, Math.Min(g, b));
                        if (darkest >= WhiteLevel)
                            a = 0;
                        else if (darkest > FadeLevel)
                            // Example: darkest 210 is half way, so alpha 255 becomes 127.
                            a = a * (WhiteLevel - darkest) / (WhiteLevel - FadeLevel);
                        pixels[i] = (a << 24) | (argb & 0xFFFFFF);
                    }
                    if (a >= VisibleAlpha)
                    {
                        if (x < left) left = x;
                        if (x > right) right = x;
                        if (y < top) top = y;
                        if (y > bottom) bottom = y;
                    }
                }
            }

            if (right < 0)
                return null;

            int cropWidth = right - left + 1, cropHeight = bottom - top + 1;
            Bitmap result = new Bitmap(cropWidth, cropHeight, PixelFormat.Format32bppArgb);
            BitmapData target = result.LockBits(new Rectangle(0, 0, cropWidth, cropHeight), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < cropHeight; y++)
                    Marshal.Copy(pixels, (top + y) * width + left, IntPtr.Add(target.Scan0, y * target.Stride), cropWidth);
            }
            finally
            {
                result.UnlockBits(target);
            }
            return result;
        }

        /// <summary>A width by height picture with the image fitted in its middle, proportions kept, on transparent ground.</summary>
        internal static Image CreateThumbnail(Image image, int width, int height)
        {
            Bitmap thumbnail = new Bitmap(Math.Max(1, width), Math.Max(1, height), PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(thumbnail))
            {
                g.Clear(Color.Transparent);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                // Example: 300x100 into 84x52 gives scale 0.28 and 84x28, 12 pixels from the top.
                float scale = Math.Min((float)thumbnail.Width / image.Width, (float)thumbnail.Height / image.Height);
                float w = image.Width * scale, h = image.Height * scale;
                g.DrawImage(image, (thumbnail.Width - w) / 2, (thumbnail.Height - h) / 2, w, h);
            }
            return thumbnail;
        }

        static Bitmap ToArgb(Image image)
        {
            Bitmap copy = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(copy))
            {
                g.Clear(Color.Transparent);
                g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height));
            }
            return copy;
        }
    }
}
