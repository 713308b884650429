// Stand-in for DevExpress: the command factory a PDF viewer holds from the start.
namespace DevExpress.XtraPdfViewer.Commands
{
    sealed class PdfViewerCommandFactoryService : IPdfViewerCommandFactoryService
    {
        readonly PdfViewer viewer;

        internal PdfViewerCommandFactoryService(PdfViewer viewer)
        {
            this.viewer = viewer;
        }

        public PdfViewerCommand CreateCommand(PdfViewerCommandId id)
        {
            switch (id)
            {
                case PdfViewerCommandId.SaveAsFile:
                    return new PdfSaveAsFileCommand(viewer);
                default:
                    return null;
            }
        }
    }
}
