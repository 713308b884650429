// Stand-in for DevExpress: the pictures of buttons (image, SVG image, gallery URI), written from the program's calls.
using System;
using System.Drawing;
using DevExpress.Utils.Svg;

namespace DevExpress.Utils
{
    /// <summary>
    /// A name in DevExpress's own icon gallery ("Open;Size16x16"). The gallery is not part of the
    /// stand-in, so a URI shows no picture.
    /// </summary>
    public class ImageUriOptions
    {
        public string Uri { get; set; }
    }

    /// <summary>The picture of a button: a bitmap, or an SVG image drawn at the size the button needs.</summary>
    public class ImageOptionsBase
    {
        Image image;
        SvgImage svgImage;

        public ImageOptionsBase()
        {
            ImageUri = new ImageUriOptions();
        }

        internal event EventHandler Changed;

        public ImageUriOptions ImageUri { get; }

        public Image Image
        {
            get { return image; }
            set { image = value; OnChanged(); }
        }

        public SvgImage SvgImage
        {
            get { return svgImage; }
            set { svgImage = value; OnChanged(); }
        }

        protected void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The SVG image at size x size, else the bitmap (never larger than size); null when there is none.</summary>
        internal Image GetImage(int size)
        {
            if (svgImage != null)
            {
                try
                {
                    return svgImage.Render(size);
                }
                catch (Exception)
                {
                    // An SVG the package cannot draw falls back to the bitmap, if any.
                }
            }
            return image;
        }

        internal static Size FitSize(Image image, int size)
        {
            if (image == null)
                return Size.Empty;
            if (image.Width <= size && image.Height <= size)
                return image.Size;
            double scale = Math.Min((double)size / image.Width, (double)size / image.Height);
            return new Size(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
        }
    }
}

namespace DevExpress.XtraEditors
{
    public enum ImageLocation
    {
        Default,
        MiddleLeft,
        MiddleCenter
    }

    public class SimpleButtonImageOptions : DevExpress.Utils.ImageOptionsBase
    {
        ImageLocation location;
        int imageToTextIndent = 4;

        public ImageLocation Location
        {
            get { return location; }
            set { location = value; OnChanged(); }
        }

        /// <summary>Pixels between the picture and the text.</summary>
        public int ImageToTextIndent
        {
            get { return imageToTextIndent; }
            set { imageToTextIndent = value; OnChanged(); }
        }
    }
}
