/*
 * Shows a PDF-filtered open-file dialog and returns the chosen path, reporting any exception in a
 * message box instead of throwing.
 */
using System;
using System.Windows.Forms;

namespace AlroVo.Helpers
{
    static class FileHelper
    {
        public static string Open()
        {
            try
            {
                using (var openFileDialog = new System.Windows.Forms.OpenFileDialog())
                {
                    // The filter's text before the pipe is the label the dialog shows, and the
                    // text after it is the file pattern.
                    openFileDialog.Filter = "PDF files (*.pdf) | *.pdf";
                    openFileDialog.DefaultExt = ".pdf";
                    openFileDialog.ShowDialog();

                    if (openFileDialog.FileName == null)
                    {
                        return null;
                    }

                    return openFileDialog.FileName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, System.Windows.Forms.Application.ProductName + " - Error occurred", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // Errors give callers an empty string, not the null returned above.
                return "";
            }
        }
    }
}
