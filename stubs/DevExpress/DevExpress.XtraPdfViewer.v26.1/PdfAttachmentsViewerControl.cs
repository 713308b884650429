// Stand-in for DevExpress: the Attachments page of the PDF viewer's navigation pane: a bar and the list of the document's attachments.
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Pdf.Drawing;
using DevExpress.Pdf.Native;
using DevExpress.XtraBars;

namespace DevExpress.XtraPdfViewer
{
    /// <summary>
    /// Lists the entries of the viewer's DocumentState.FileAttachments, each with its file type's
    /// icon and file name. The list's SelectedItem is the chosen PdfFileAttachmentListItem.
    /// </summary>
    public class PdfAttachmentsViewerControl : Control
    {
        const int IconSize = 16;

        readonly PdfViewer viewer;
        readonly BarManager attachmentsViewerManager;
        readonly Bar attachmentsViewerBar;
        readonly ListBox attachmentsListBoxControl;
        readonly Win32IconService iconService = new Win32IconService();

        internal PdfAttachmentsViewerControl(PdfViewer viewer)
        {
            this.viewer = viewer;
            attachmentsListBoxControl = new ListBox
            {
                Dock = DockStyle.Fill,
                IntegralHeight = false,
                BorderStyle = BorderStyle.None,
                DrawMode = DrawMode.OwnerDrawFixed,
                ItemHeight = IconSize + 6,
            };
            attachmentsListBoxControl.DrawItem += List_DrawItem;
            attachmentsViewerManager = new BarManager();
            attachmentsViewerBar = new Bar(attachmentsViewerManager);
            // The list is added first so that the bar, docked at the top, is laid out before it.
            Controls.Add(attachmentsListBoxControl);
            Controls.Add(attachmentsViewerBar);
        }

        /// <summary>Empties the shown list.</summary>
        internal void Clear()
        {
            attachmentsListBoxControl.Items.Clear();
        }

        /// <summary>Fills an empty shown list from the viewer's DocumentState.FileAttachments.</summary>
        internal void EnsureAttachments()
        {
            PdfDocumentState state = viewer.DocumentState;
            if (attachmentsListBoxControl.Items.Count > 0 || state == null)
            {
                return;
            }
            foreach (PdfFileAttachmentListItem item in state.FileAttachments)
            {
                attachmentsListBoxControl.Items.Add(item);
            }
        }

        void List_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index < 0 || e.Index >= attachmentsListBoxControl.Items.Count)
            {
                return;
            }
            PdfFileAttachmentListItem item = (PdfFileAttachmentListItem)attachmentsListBoxControl.Items[e.Index];
            string fileName = item.ToString();
            Image icon = iconService.GetIcon(fileName);
            int top = e.Bounds.Top + (e.Bounds.Height - IconSize) / 2;
            e.Graphics.DrawImage(icon, e.Bounds.Left + 3, top, IconSize, IconSize);
            Rectangle text = Rectangle.FromLTRB(e.Bounds.Left + IconSize + 8, e.Bounds.Top, e.Bounds.Right, e.Bounds.Bottom);
            TextRenderer.DrawText(e.Graphics, fileName, e.Font, text, e.ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            e.DrawFocusRectangle();
        }
    }
}
