/*
 * Lets the user pick a signature picture by browsing, dropping a file on the preview, clicking the
 * empty preview or pressing Ctrl+V, then shows it processed and hands the result out through three
 * read-only properties. Every input path ends in SetSource, which shrinks oversized pictures,
 * replaces the owned source bitmap and fills in a default name. SetSource then calls
 * UpdatePrepared, which rebuilds the prepared bitmap from the source and the transparency option.
 * The form owns both bitmaps and disposes them itself, and the Add button is enabled only while a
 * prepared bitmap exists. Failures while opening or pasting a picture are shown in message boxes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlroVo.Helpers;
using DevExpress.Utils;
using DevExpress.XtraEditors;

namespace AlroVo.Signatures
{
    /// <summary>Dialog for picking and cleaning up a signature picture: browse, drop or paste, with an
    /// instant preview, plus the option to keep it for future use.</summary>
    sealed class AddSignatureForm : XtraForm
    {
        /// <summary>
        /// File extensions, each with its leading dot, used by the browse filter, by drag-and-drop
        /// and by pasted file lists; IsImageFile compares against them ignoring case.
        /// </summary>
        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".tif", ".tiff" };
        // downscale very large images up front
        const int MaxSourcePixels = 2400;

        readonly SimpleButton browseButton;
        readonly LabelControl fileLabel;
        readonly PreviewPanel preview;
        readonly CheckEdit transparentCheck;
        readonly TextEdit nameEdit;
        readonly CheckEdit saveCheck;
        readonly SimpleButton okButton;
        readonly SimpleButton cancelButton;
        /// <summary>
        /// The loaded picture after LimitSize, owned by the form and replaced by SetSource;
        /// prepared is always derived from it.
        /// </summary>
        Bitmap source;
        /// <summary>
        /// Result of SignatureImage.Prepare for the current source and option, or null; it is shown
        /// in the preview and disposed on every rebuild and in Dispose.
        /// </summary>
        Bitmap prepared;

        /// <summary>
        /// Builds a two-column table of seven rows: hint, browse button with path, preview,
        /// transparency option, name, save option and the button row; Add starts disabled until a
        /// picture is prepared.
        /// </summary>
        internal AddSignatureForm()
        {
            // Layout is suspended while the controls are added and resumed at the end, so the
            // auto-sized form is measured once instead of after every control.
            SuspendLayout();
            Text = LocalizationHelper.TranslateText("Add new signature");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // KeyPreview lets Form_KeyDown see Ctrl+V before the focused child control does.
            KeyPreview = true;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(12);

            var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, BackColor = Color.Transparent, Dock = DockStyle.Fill };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));

            var info = new LabelControl
            {
                Text = LocalizationHelper.TranslateText("Choose a picture of your signature, or drop or paste one below."),
                Margin = new Padding(0, 0, 0, 8),
                AutoSizeMode = LabelAutoSizeMode.Horizontal
            };
            layout.Controls.Add(info, 0, 0);
            layout.SetColumnSpan(info, 2);

            browseButton = new SimpleButton { Text = LocalizationHelper.TranslateText("Browse..."), AutoSize = true, MinimumSize = new Size(90, 0), Margin = new Padding(0, 0, 8, 8) };
            browseButton.ImageOptions.ImageUri.Uri = "Open;Size16x16";
            browseButton.Click += (s, e) => Browse();
            layout.Controls.Add(browseButton, 0, 1);
            fileLabel = new LabelControl { Text = "", Anchor = AnchorStyles.Left, Margin = new Padding(0, 0, 0, 8), AutoSizeMode = LabelAutoSizeMode.None, Width = 330 };
            // EllipsisPath shortens a long path in the middle, so the file name stays visible in
            // the fixed 330-pixel label.
            fileLabel.Appearance.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisPath;
            layout.Controls.Add(fileLabel, 1, 1);

            preview = new PreviewPanel { Size = new Size(440, 170), Margin = new Padding(0, 0, 0, 8), AllowDrop = true, EmptyText = LocalizationHelper.TranslateText("Drop a signature picture here") };
            preview.DragEnter += Preview_DragEnter;
            preview.DragDrop += Preview_DragDrop;
            // Clicking the preview opens the file dialog only while nothing is prepared, so clicks
            // on a shown picture do nothing.
            preview.Click += (s, e) => { if (prepared == null) Browse(); };
            layout.Controls.Add(preview, 0, 2);
            layout.SetColumnSpan(preview, 2);

            transparentCheck = new CheckEdit { Text = LocalizationHelper.TranslateText("Make white background transparent"), Checked = true, Width = 440, Margin = new Padding(0, 0, 0, 8) };
            // Toggling the option reprocesses the current source at once; with no source,
            // UpdatePrepared just clears the preview.
            transparentCheck.CheckedChanged += (s, e) => UpdatePrepared();
            layout.Controls.Add(transparentCheck, 0, 3);
            layout.SetColumnSpan(transparentCheck, 2);

            var nameLabel = new LabelControl { Text = LocalizationHelper.TranslateText("Name:"), Anchor = AnchorStyles.Left, Margin = new Padding(0, 0, 8, 8) };
            layout.Controls.Add(nameLabel, 0, 4);
            nameEdit = new TextEdit { Width = 330, Anchor = AnchorStyles.Left | AnchorStyles.Right, Margin = new Padding(0, 0, 0, 8) };
            // Caps the typed name at 80 characters.
            nameEdit.Properties.MaxLength = 80;
            layout.Controls.Add(nameEdit, 1, 4);

            // Read once when the dialog is built, so the save option's label and state don't
            // change while it is open.
            bool limitReached = SignatureStore.Count >= SignatureStore.MaxSignatures;
            // always visible; when the maximum is kept already it says why and stays off, so it's discoverable that
            // the maximum exists (dim rather than hidden, so the option doesn't seem to appear and disappear)
            saveCheck = new CheckEdit
            {
                Text = limitReached ? LocalizationHelper.TranslateFormat("Save for future use (maximum of {0} reached)", SignatureStore.MaxSignatures) : LocalizationHelper.TranslateText("Save for future use"),
                Checked = !limitReached,
                Enabled = !limitReached,
                Width = 440,
                Margin = new Padding(0, 0, 0, 12)
            };
            layout.Controls.Add(saveCheck, 0, 5);
            layout.SetColumnSpan(saveCheck, 2);

            // Right-to-left flow puts the first added control, Cancel, at the far right and Add to
            // its left.
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Fill, BackColor = Color.Transparent, Margin = new Padding(0) };
            cancelButton = new SimpleButton { Text = LocalizationHelper.TranslateText("Cancel"), DialogResult = DialogResult.Cancel, MinimumSize = new Size(80, 0), AutoSize = true, Margin = new Padding(8, 0, 0, 0) };
            // Clicking Add closes the dialog with OK; its Enabled state is switched only by
            // UpdatePrepared.
            okButton = new SimpleButton { Text = LocalizationHelper.TranslateText("Add"), DialogResult = DialogResult.OK, MinimumSize = new Size(80, 0), AutoSize = true, Enabled = false, Margin = new Padding(0) };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);
            layout.Controls.Add(buttons, 0, 6);
            layout.SetColumnSpan(buttons, 2);

            Controls.Add(layout);
            // Enter and Esc are mapped to the Add and Cancel buttons.
            AcceptButton = okButton;
            CancelButton = cancelButton;
            ResumeLayout(false);
            PerformLayout();

            KeyDown += Form_KeyDown;
        }

        /// <summary>The picture to sign with - cleaned up when the background is made transparent;
        /// <c>null</c> while no usable picture is loaded.</summary>
        internal Bitmap PreparedImage { get { return prepared; } }
        /// <summary>
        /// Trimmed, so a name of only spaces comes back empty.
        /// </summary>
        internal string SignatureName { get { return nameEdit.Text.Trim(); } }
        /// <summary>
        /// Requires the option to be both enabled and checked, so it is false whenever the store
        /// was full when the dialog opened.
        /// </summary>
        internal bool SaveSignature { get { return saveCheck.Enabled && saveCheck.Checked; } }

        /// <summary>
        /// Disposes the source and prepared bitmaps the form owns; the bitmap returned by
        /// PreparedImage is one of them, so a caller must use or copy it before disposing the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (source != null) source.Dispose();
                if (prepared != null) prepared.Dispose();
            }
            base.Dispose(disposing);
        }

        void Browse()
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Title = LocalizationHelper.TranslateText("Choose signature picture");
                // Builds a filter such as "Images|*.png;*.jpg;...;*.tiff|All files|*.*", with both
                // labels translated.
                dlg.Filter = LocalizationHelper.TranslateText("Images") + "|" + string.Join(";", ImageExtensions.Select(x => "*" + x)) + "|" + LocalizationHelper.TranslateText("All files") + "|*.*";
                // Cancelling the dialog leaves the current picture unchanged.
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    LoadFile(dlg.FileName);
            }
        }

        /// <summary>
        /// Loads a file, takes its name without the extension as the default name and shows the
        /// full path; when loading throws, the previous picture stays and a warning with the
        /// exception message appears.
        /// </summary>
        void LoadFile(string path)
        {
            try
            {
                SetSource(SignatureImage.LoadFromFile(path), Path.GetFileNameWithoutExtension(path));
                // The path is shown only after SetSource has returned, so a failed load keeps the
                // old label.
                fileLabel.Text = path;
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(this, LocalizationHelper.TranslateText("The picture could not be opened.") + Environment.NewLine + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        void SetSource(Bitmap image, string defaultName)
        {
            // The old source is disposed only once the new one is made, so a failure keeps it;
            // prepared is rebuilt from the new source by UpdatePrepared.
            Bitmap limited = LimitSize(image);
            if (source != null) source.Dispose();
            source = limited;
            // SetSource takes ownership of the bitmap it is given; when LimitSize returned a new,
            // smaller one, the passed bitmap is no longer needed.
            if (!ReferenceEquals(source, image)) image.Dispose();
            // Tag holds the last name filled in automatically, and the name is replaced only when
            // it is empty or still equals that value, so a typed name survives a new picture.
            // Example: loading scan.png sets "scan"; loading sig2.jpg afterwards gives "sig2", but
            // if the user had typed "Mine" it stays.
            if (string.IsNullOrWhiteSpace(nameEdit.Text) || (nameEdit.Tag as string) == nameEdit.Text)
            {
                nameEdit.Text = defaultName;
                nameEdit.Tag = defaultName;
            }
            UpdatePrepared();
        }

        /// <summary>
        /// Discards the prepared bitmap and rebuilds it from source with the current option, then
        /// shows it and enables Add only when the result is non-null.
        /// </summary>
        void UpdatePrepared()
        {
            if (prepared != null) prepared.Dispose();
            prepared = null;
            // Clearing the preview here means the panel never keeps a reference to the bitmap just
            // disposed.
            preview.Image = null;
            if (source != null)
            {
                Cursor = Cursors.WaitCursor;
                // The finally block restores the cursor even when Prepare throws.
                try { prepared = SignatureImage.Prepare(source, transparentCheck.Checked); }
                finally { Cursor = Cursors.Default; }
                // A null result despite a loaded source means Prepare kept nothing, so the message
                // suggests turning off the background removal.
                if (prepared == null)
                    XtraMessageBox.Show(this, LocalizationHelper.TranslateText("No signature was found in the picture. Try turning off \"Make white background transparent\"."), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            preview.Image = prepared;
            okButton.Enabled = prepared != null;
        }

        static Bitmap LimitSize(Bitmap image)
        {
            // For 4800×1200 the scale is 2400/4800 = 0.5, giving 2400×600; for 2000×1000 it is
            // min(1, 1.2) = 1 and the same bitmap comes back.
            double scale = Math.Min(1, (double)MaxSourcePixels / Math.Max(image.Width, image.Height));
            if (scale >= 1) return image;
            // Sizes are truncated, so 3000×1001 at scale 0.8 becomes 2400×800; the input is not
            // disposed here and is left to the caller.
            var result = new Bitmap((int)(image.Width * scale), (int)(image.Height * scale), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, 0, 0, result.Width, result.Height);
            }
            return result;
        }

        void Form_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+V loads a picture unless the name box has focus, where it must paste text as
            // usual; marking the key handled keeps the focused control from processing it too.
            if (e.Control && e.KeyCode == Keys.V && !nameEdit.ContainsFocus)
            {
                PasteFromClipboard();
                e.Handled = true;
            }
        }

        void PasteFromClipboard()
        {
            try
            {
                // An image on the clipboard takes precedence over a copied file list.
                if (Clipboard.ContainsImage())
                {
                    using (Image image = Clipboard.GetImage())
                    {
                        // The clipboard image is redrawn into a new 32-bit ARGB bitmap because the
                        // using block disposes the original; SetSource then owns the copy.
                        var copy = new Bitmap(image.Width, image.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                        using (Graphics g = Graphics.FromImage(copy)) g.DrawImage(image, 0, 0, image.Width, image.Height);
                        SetSource(copy, LocalizationHelper.TranslateText("Signature"));
                        fileLabel.Text = LocalizationHelper.TranslateText("(pasted picture)");
                    }
                }
                else if (Clipboard.ContainsFileDropList())
                {
                    // Of the copied files, the first whose extension is in ImageExtensions is
                    // loaded, and LoadFile reports its own errors; if none matches, nothing
                    // happens.
                    string file = Clipboard.GetFileDropList().Cast<string>().FirstOrDefault(IsImageFile);
                    if (file != null) LoadFile(file);
                }
            }
            catch (Exception ex)
            {
                // Clipboard errors and picture failures are shown as a warning containing only the
                // exception message.
                XtraMessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        void Preview_DragEnter(object sender, DragEventArgs e)
        {
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            // Copy is offered only if at least one dropped path has an image extension; otherwise
            // the drop is refused.
            e.Effect = files != null && files.Any(IsImageFile) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        void Preview_DragDrop(object sender, DragEventArgs e)
        {
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            // Only the first image file of a multi-file drop is used.
            string file = files != null ? files.FirstOrDefault(IsImageFile) : null;
            if (file != null) LoadFile(file);
        }

        static bool IsImageFile(string path)
        {
            // Path.GetExtension keeps the dot, so "Sig.PNG" yields ".PNG", which matches ".png"
            // ignoring case; a path with no extension never matches.
            return ImageExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Shows the picture scaled to fit the panel (checkerboard shows transparency).</summary>
        sealed class PreviewPanel : Panel
        {
            Image image;
            internal string EmptyText { get; set; }
            internal Image Image
            {
                get { return image; }
                // Setting the image repaints the panel; the panel only displays the bitmap and
                // does not dispose it.
                set { image = value; Invalidate(); }
            }

            internal PreviewPanel()
            {
                // Owner-drawn with double buffering and a full repaint on every resize, so the
                // checkerboard and the centred picture are redrawn whole each time without
                // flicker.
                SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                BorderStyle = BorderStyle.FixedSingle;
                Cursor = Cursors.Hand;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                const int cell = 8;
                using (var light = new SolidBrush(Color.White)) using (var dark = new SolidBrush(Color.FromArgb(232, 232, 236)))
                {
                    // Checkerboard of 8-pixel cells picked by the parity of column plus row: the
                    // cell at x=8, y=0 gives (1 + 0) % 2 = 1, the grey one. Transparent parts of
                    // the picture let it show through.
                    for (int y = 0; y < Height; y += cell)
                        for (int x = 0; x < Width; x += cell)
                            g.FillRectangle(((x / cell + y / cell) % 2 == 0) ? light : dark, x, y, cell, cell);
                }
                // With no picture, EmptyText is drawn centred and wrapped instead.
                if (image == null)
                {
                    TextRenderer.DrawText(g, EmptyText, Font, ClientRectangle, Color.FromArgb(110, 110, 110), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
                    return;
                }
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                var area = RectangleF.Inflate(ClientRectangle, -12, -12);
                // The picture is fitted into the client area inset by 12 pixels, using the smaller
                // ratio, so small pictures are also enlarged. Example: 800×200 in a 400×140 area
                // gets min(0.5, 0.7) = 0.5, is drawn at 400×100 and is centred with 20 pixels
                // above and below.
                float scale = Math.Min(1F * area.Width / image.Width, 1F * area.Height / image.Height);
                float w = image.Width * scale, h = image.Height * scale;
                g.DrawImage(image, area.X + (area.Width - w) / 2, area.Y + (area.Height - h) / 2, w, h);
            }
        }
    }
}
