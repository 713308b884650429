// Stand-in for DevExpress: an RGB colour with components 0..1, written from the program's callers.
namespace DevExpress.Pdf
{
    public class PdfRGBColor
    {
        public PdfRGBColor(double r, double g, double b)
        {
            R = r;
            G = g;
            B = b;
        }

        public double R { get; }

        public double G { get; }

        public double B { get; }
    }
}
