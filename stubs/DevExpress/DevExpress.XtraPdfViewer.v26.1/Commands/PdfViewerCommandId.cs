// Stand-in for DevExpress: the ids of the viewer commands the program runs.
namespace DevExpress.XtraPdfViewer.Commands
{
    public enum PdfViewerCommandId
    {
        SaveAsFile,
    }
}
