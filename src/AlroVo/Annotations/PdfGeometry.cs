using System;
using DevExpress.Pdf;

namespace AlroVo.Annotations
{
    /// <summary>Keeps points and rectangles of page space inside a page's crop box.</summary>
    internal static class PdfGeometry
    {
        internal static PdfPoint ClampToCrop(PdfPoint point, PdfRectangle crop)
        {
            return new PdfPoint(Clamp(point.X, crop.Left, crop.Right), Clamp(point.Y, crop.Bottom, crop.Top));
        }

        /// <summary>
        /// Moves the rectangle back inside the crop box, keeping its size; a side longer than the crop
        /// box is cut to it. Example: crop 0..600 wide, a box 550..650 moves to 500..600.
        /// </summary>
        internal static PdfRectangle ClampToCrop(PdfRectangle rectangle, PdfRectangle crop)
        {
            double width = Math.Min(rectangle.Width, crop.Width);
            double height = Math.Min(rectangle.Height, crop.Height);
            double left = Clamp(rectangle.Left, crop.Left, crop.Right - width);
            double bottom = Clamp(rectangle.Bottom, crop.Bottom, crop.Top - height);
            return new PdfRectangle(left, bottom, left + width, bottom + height);
        }

        static double Clamp(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }
    }
}
