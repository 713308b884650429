// Stand-in for DevExpress: the viewer service that makes the viewer's commands.
using DevExpress.XtraPdfViewer.Commands;

namespace DevExpress.XtraPdfViewer
{
    public interface IPdfViewerCommandFactoryService
    {
        PdfViewerCommand CreateCommand(PdfViewerCommandId id);
    }
}
