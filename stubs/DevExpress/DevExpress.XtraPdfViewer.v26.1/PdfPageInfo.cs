// Stand-in for DevExpress: what PdfViewer.GetPageInfo tells about one page.
using DevExpress.Pdf;

namespace DevExpress.XtraPdfViewer
{
    public class PdfPageInfo
    {
        internal PdfPageInfo(PdfRectangle cropBox)
        {
            CropBox = cropBox;
        }

        /// <summary>The visible region of the page, in page space.</summary>
        public PdfRectangle CropBox { get; }
    }
}
