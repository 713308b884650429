// Stand-in for DevExpress: a point in page space (PDF user space, y up), written from the program's callers.
namespace DevExpress.Pdf
{
    public struct PdfPoint
    {
        public PdfPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }
    }
}
