// Stand-in for DevExpress: the icons of file types that the viewer's Attachments pane shows.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;

namespace DevExpress.Pdf.Drawing
{
    /// <summary>
    /// Gives a file type's icon from its extension: the system's icons are not read, so each type
    /// gets a sheet with its extension written on it, drawn once per extension and kept.
    /// </summary>
    public class Win32IconService
    {
        const int IconSize = 16;

        readonly Dictionary<string, Image> icons = new Dictionary<string, Image>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The icon for a file name or path.</summary>
        public Image GetIcon(string fileName)
        {
            string extension = Path.GetExtension(fileName ?? string.Empty);
            Image icon;
            if (!icons.TryGetValue(extension, out icon))
            {
                icon = DrawSheet(extension.TrimStart('.').ToUpperInvariant());
                icons[extension] = icon;
            }
            return icon;
        }

        // A sheet of paper with its top right corner folded and, unless it is empty, the extension
        // on a band across its lower half, in letters made smaller to fit.
        static Image DrawSheet(string extension)
        {
            Bitmap bitmap = new Bitmap(IconSize, IconSize);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Pen pen = new Pen(Color.FromArgb(0x60, 0x60, 0x60)))
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.Clear(Color.Transparent);
                PointF[] outline =
                {
                    new PointF(2.5f, 0.5f), new PointF(9.5f, 0.5f), new PointF(13.5f, 4.5f),
                    new PointF(13.5f, 15.5f), new PointF(2.5f, 15.5f),
                };
                graphics.FillPolygon(Brushes.White, outline);
                graphics.DrawPolygon(pen, outline);
                graphics.DrawLines(pen, new[] { new PointF(9.5f, 0.5f), new PointF(9.5f, 4.5f), new PointF(13.5f, 4.5f) });
                if (extension.Length > 0)
                {
                    RectangleF band = new RectangleF(0, 7, IconSize, 7);
                    graphics.FillRectangle(Brushes.SteelBlue, band);
                    graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                    using (StringFormat format = new StringFormat(StringFormat.GenericTypographic) { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, FormatFlags = StringFormatFlags.NoWrap })
                    {
                        float size = 6.5f;
                        using (Font font = new Font(FontFamily.GenericSansSerif, size, FontStyle.Bold, GraphicsUnit.Pixel))
                            size *= Math.Min(1, IconSize / graphics.MeasureString(extension, font, PointF.Empty, format).Width);
                        using (Font font = new Font(FontFamily.GenericSansSerif, size, FontStyle.Bold, GraphicsUnit.Pixel))
                            graphics.DrawString(extension, font, Brushes.White, band, format);
                    }
                }
            }
            return bitmap;
        }
    }
}
