// Stand-in for DevExpress: a rectangle in page space (y up, Top > Bottom), written from the program's callers.
using System;

namespace DevExpress.Pdf
{
    public class PdfRectangle
    {
        public PdfRectangle(double left, double bottom, double right, double top)
        {
            Left = Math.Min(left, right);
            Right = Math.Max(left, right);
            Bottom = Math.Min(bottom, top);
            Top = Math.Max(bottom, top);
        }

        public double Left { get; }

        public double Bottom { get; }

        public double Right { get; }

        public double Top { get; }

        public double Width
        {
            get { return Right - Left; }
        }

        public double Height
        {
            get { return Top - Bottom; }
        }
    }
}
