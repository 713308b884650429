// Stand-in for DevExpress: the viewer's Save As command.
using System;
using System.IO;
using System.Windows.Forms;

namespace DevExpress.XtraPdfViewer.Commands
{
    public class PdfSaveAsFileCommand : PdfViewerCommand
    {
        public PdfSaveAsFileCommand(PdfViewer control) : base(control)
        {
        }

        /// <summary>
        /// Asks for a file name and saves the viewer's document there.
        /// </summary>
        protected override void ExecuteInternal()
        {
            string destination;
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "PDF files (*.pdf)|*.pdf";
                dialog.DefaultExt = "pdf";
                dialog.AddExtension = true;
                dialog.OverwritePrompt = true;
                string sourcePath = Viewer.DocumentFilePath;
                if (!string.IsNullOrEmpty(sourcePath))
                {
                    dialog.InitialDirectory = Path.GetDirectoryName(sourcePath);
                    dialog.FileName = Path.GetFileName(sourcePath);
                }
                if (dialog.ShowDialog(Viewer.FindForm()) != DialogResult.OK)
                {
                    return;
                }
                destination = dialog.FileName;
            }
            try
            {
                Viewer.SaveDocument(destination);
            }
            catch (Exception error)
            {
                MessageBox.Show(Viewer.FindForm(), error.Message, "Save As", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
