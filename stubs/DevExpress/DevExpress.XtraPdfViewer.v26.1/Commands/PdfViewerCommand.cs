// Stand-in for DevExpress: a command acting on the document of a PDF viewer.
namespace DevExpress.XtraPdfViewer.Commands
{
    public abstract class PdfViewerCommand
    {
        protected PdfViewerCommand(PdfViewer control)
        {
            Viewer = control;
        }

        protected PdfViewer Viewer { get; }

        /// <summary>
        /// Runs the command. Commands act on the open document, so without one nothing happens.
        /// </summary>
        public void Execute()
        {
            if (Viewer != null && Viewer.IsDocumentOpened)
            {
                ExecuteInternal();
            }
        }

        protected abstract void ExecuteInternal();
    }
}
