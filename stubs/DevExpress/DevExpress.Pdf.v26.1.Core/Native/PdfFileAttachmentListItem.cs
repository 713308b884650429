// Stand-in for DevExpress: an entry of the viewer's attachments list. The program finds this type by
// its full name in the assembly of PdfFileAttachment and builds entries through reflection.
namespace DevExpress.Pdf.Native
{
    public class PdfFileAttachmentListItem
    {
        /// <summary>Gives the entry its icon; the viewer's own type, kept as it was passed.</summary>
        readonly object iconService;

        public PdfFileAttachmentListItem(PdfFileAttachment attachment, object iconService)
        {
            Attachment = attachment;
            this.iconService = iconService;
        }

        public PdfFileAttachment Attachment { get; }

        public override string ToString()
        {
            return Attachment != null ? Attachment.FileName : string.Empty;
        }
    }
}
