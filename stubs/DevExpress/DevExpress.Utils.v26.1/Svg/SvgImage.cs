// Stand-in for DevExpress: SVG pictures for buttons (DevExpress.Utils.Svg), drawn by the Svg package.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace DevExpress.Utils.Svg
{
    public class SvgImage
    {
        readonly global::Svg.SvgDocument document;
        readonly Dictionary<int, Bitmap> rendered = new Dictionary<int, Bitmap>();

        SvgImage(global::Svg.SvgDocument document)
        {
            this.document = document;
        }

        /// <summary>Reads the whole SVG document from the stream now; throws when it is not SVG.</summary>
        public static SvgImage FromStream(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            return new SvgImage(global::Svg.SvgDocument.Open<global::Svg.SvgDocument>(stream));
        }

        /// <summary>The picture drawn into a square bitmap of that size, kept for the next call.</summary>
        internal Bitmap Render(int size)
        {
            Bitmap bitmap;
            if (!rendered.TryGetValue(size, out bitmap))
            {
                bitmap = document.Draw(size, size);
                rendered[size] = bitmap;
            }
            return bitmap;
        }
    }
}
