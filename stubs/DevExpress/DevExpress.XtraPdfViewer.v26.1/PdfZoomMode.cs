// Stand-in for DevExpress: how the PDF viewer chooses its zoom factor.
namespace DevExpress.XtraPdfViewer
{
    public enum PdfZoomMode
    {
        /// <summary>The factor set through PdfViewer.ZoomFactor.</summary>
        Custom,
        /// <summary>100 %.</summary>
        ActualSize,
    }
}
