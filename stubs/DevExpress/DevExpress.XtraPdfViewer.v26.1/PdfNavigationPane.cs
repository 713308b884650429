// Stand-in for DevExpress: the PDF viewer's navigation pane, with the page that lists the document's attachments.
using System.Windows.Forms;

namespace DevExpress.XtraPdfViewer
{
    sealed class PdfNavigationPane : TabControl
    {
        internal PdfNavigationPane(PdfViewer viewer)
        {
            Width = 200;
            Attachments = new PdfAttachmentsViewerControl(viewer) { Dock = DockStyle.Fill };
            TabPage page = new TabPage("Attachments");
            page.Controls.Add(Attachments);
            TabPages.Add(page);
        }

        internal PdfAttachmentsViewerControl Attachments { get; }
    }
}
