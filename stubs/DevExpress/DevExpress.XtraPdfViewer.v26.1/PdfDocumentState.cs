// Stand-in for DevExpress: what the PDF viewer keeps about the document it shows.
using System.Collections.Generic;
using DevExpress.Pdf;
using DevExpress.Pdf.Drawing;
using DevExpress.Pdf.Native;

namespace DevExpress.XtraPdfViewer
{
    sealed class PdfDocumentState
    {
        internal PdfDocumentState(PdfDocument document)
        {
            Document = document;
            FileAttachments = new List<PdfFileAttachmentListItem>();
            if (document.FileAttachments != null)
            {
                Win32IconService iconService = new Win32IconService();
                foreach (PdfFileAttachment attachment in document.FileAttachments)
                {
                    FileAttachments.Add(new PdfFileAttachmentListItem(attachment, iconService));
                }
            }
        }

        internal PdfDocument Document { get; }

        /// <summary>The entries the Attachments pane lists, filled from the document's attachments on load.</summary>
        internal IList<PdfFileAttachmentListItem> FileAttachments { get; }
    }
}
