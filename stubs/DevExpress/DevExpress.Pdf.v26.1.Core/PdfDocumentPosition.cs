// Stand-in for DevExpress: a page number (1-based) and a point in that page's space.
namespace DevExpress.Pdf
{
    public class PdfDocumentPosition
    {
        public PdfDocumentPosition(int pageNumber, PdfPoint point)
        {
            PageNumber = pageNumber;
            Point = point;
        }

        public int PageNumber { get; }

        public PdfPoint Point { get; }
    }
}
