/*
 * Shows a PDF document's file facts, lets the user edit its descriptive metadata, version and
 * standard, and lists its fonts on a second tab. Load reads pending edits for the viewer from
 * DocumentMetadataStore, or else the values in DocumentProperties, so the caller sets
 * DocumentProperties and Viewer before the form loads. The file's standard and its fonts are each
 * read on a background thread and handed back to the screen thread by BeginInvoke; the fonts are
 * read only when the Fonts tab is first selected. The two combo boxes are coupled: a standard that
 * requires a version selects and locks it, and a standard the attachments do not allow is refused.
 * OK writes to the store only when the edits differ from what was shown, and Cancel stores
 * nothing.
 */
using AlroVo.Annotations;
using AlroVo.Helpers;
using DataModels.Entities;
using DevExpress.Pdf;
using DevExpress.XtraEditors;
using DevExpress.XtraPdfViewer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Windows.Forms;

namespace AlroVo
{
    public class DocumentPropertiesForm : Form
    {
        /// <summary>
        /// Set on the first request for fonts and never cleared, so the Fonts tab reads the file at
        /// most once per dialog, even when that read failed.
        /// </summary>
        private bool fontsLoaded;
        /// <summary>Metadata as it was shown - what is written back to the viewer.</summary>
        private PdfDocumentMetadata originalMetadata;
		/// <summary>
		/// Created on the form's components container, so it is disposed together with the form in
		/// Dispose.
		/// </summary>
		private ToolTip dateTooltip;

		/// <summary>
		/// Load and both background reads take the file name, location, size and path from here.
		/// </summary>
		public PdfDocumentProperties DocumentProperties { get; set; }
        /// <summary>
        /// Shown on the General tab and also used by Describe to print font use as 'n of total';
        /// zero or less drops the total.
        /// </summary>
        public int NumberOfPages { get; set; }
        public string PageSize { get; set; }
        /// <summary>
        /// Key under which DocumentMetadataStore keeps pending edits and the pending standard, and
        /// the source of the live attachment list.
        /// </summary>
        public PdfViewer Viewer { get; set; }

        public DocumentPropertiesForm()
        {
            InitializeComponent();
			LocalizationHelper.Localize(this);
        }

        private void DocumentPropertiesForm_Load(object sender, EventArgs e)
        {
            txtFileValue.Text = DocumentProperties.FileName;
            locationValueLabel.Text = DocumentProperties.FileLocation;
            // The format groups thousands with the current culture's separator, e.g. 1234567
            // becomes 1,234,567 under English settings.
            fileSizeValueLabel.Text = DocumentProperties.FileSize.ToString("###,##0") + " bytes";
            numberOfPagesValueLabel.Text = NumberOfPages.ToString();
            pageSizeValueLabel.Text = PageSize;

            // Filled before ShowMetadata runs, so a known version is found by its described text
            // instead of being appended.
            foreach (string version in PdfMetadataHelper.KnownVersions)
                versionCombo.Items.Add(PdfVersionHelper.Describe(version));

            dateTooltip = new ToolTip(components);
            string dateTip = LocalizationHelper.TranslateText("Untick to remove the date from the document.");
            dateTooltip.SetToolTip(createdValuePicker, dateTip);
            dateTooltip.SetToolTip(modifiedValuePicker, dateTip);

			// Edits from the previous session are kept while the document is open,
			// so opening the dialog again shows those and not the original values.
			originalMetadata = DocumentMetadataStore.Get(Viewer)
							   ?? PdfDocumentMetadata.ReadFrom(DocumentProperties);
			// ShowMetadata fills the fields, then LoadStandard puts a placeholder in the standard
			// combo until the background read finishes.
			ShowMetadata(originalMetadata);
            LoadStandard();
        }

        private void ShowMetadata(PdfDocumentMetadata metadata)
        {
            txtTitleValue.Text = metadata.Title;
            txtAuthorValue.Text = metadata.Author;
            txtSubjectValue.Text = metadata.Subject;
            txtKeywordValue.Text = metadata.Keywords;
            txtApplicationValue.Text = metadata.Application;
            txtProducerValue.Text = metadata.Producer;

            ShowDate(createdValuePicker, metadata.Created);
            ShowDate(modifiedValuePicker, metadata.Modified);

            // Matching is by described text, the same form Load used. An unknown version is
            // appended so it still shows; an empty description leaves found at -1, which clears
            // the selection.
            string version = PdfVersionHelper.Describe(metadata.Version);
            int found = versionCombo.Items.IndexOf(version);
            if (found < 0 && !string.IsNullOrEmpty(version))
                found = versionCombo.Items.Add(version);
            versionCombo.SelectedIndex = found;
        }

        private void standardCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // While the 'Reading...' placeholder string is selected the item is not a
            // StandardChoice, so nothing is checked or locked until ShowStandard fills the real
            // choices.
            if (!(standardCombo.SelectedItem is StandardChoice choice))
                return;

			// An attached file that is not PDF/A must be removed before the document
			// can become PDF/A.
			if (!PdfAttachmentHelper.AllowsExisting(choice.Standard, attachmentNames,
													attachmentsArePdfA, out string blocker))
			{
				XtraMessageBox.Show(this,
					blocker + Environment.NewLine + Environment.NewLine +
					LocalizationHelper.TranslateText("Remove the attachments to use this standard."),
					LocalizationHelper.TranslateText("Document standard"),
					MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				// Selecting the earlier standard raises this handler again for that standard.
				Select(lastAllowedStandard);
				return;
			}

			// Only a standard that passed the attachment check becomes the one a later refusal
			// returns to.
			lastAllowedStandard = choice.Standard;

			// The standard decides the PDF version, so the version cannot be changed by hand.
			string forced = PdfStandardHelper.RequiredVersion(choice.Standard);
            // A standard with no required version frees the version, re-enabling a combo that an
            // earlier standard locked.
            if (forced == null)
            {
                versionCombo.Enabled = true;
                return;
            }

            string text = PdfVersionHelper.Describe(forced);
            int found = versionCombo.Items.IndexOf(text);
            // If the required version is not in the list the current selection stays, but the
            // combo is still locked.
            if (found >= 0)
                versionCombo.SelectedIndex = found;
            versionCombo.Enabled = false;
        }

		/// <summary>The standard that was in effect before the last change - what a
		/// refused change returns to.</summary>
		private PdfStandard lastAllowedStandard;

        /// <summary>
        /// A missing date shows as an unticked picker; the picker still needs a value, so the
        /// current time fills it and ReadDate ignores it while unticked.
        /// </summary>
        private static void ShowDate(DateTimePicker picker, DateTimeOffset? value)
        {
            if (value.HasValue)
            {
                // Converted to local time because the picker holds a plain DateTime.
                picker.Value = value.Value.LocalDateTime;
                picker.Checked = true;
            }
            else
            {
                picker.Value = DateTime.Now;
                picker.Checked = false;
            }
        }

        private static DateTimeOffset? ReadDate(DateTimePicker picker)
        {
            // The picker's value is taken as local time, so the offset attached is the computer's
            // own.
            return picker.Checked ? (DateTimeOffset?)new DateTimeOffset(picker.Value) : null;
        }

        private PdfDocumentMetadata ReadMetadata()
        {
            // Everything from the first space on is dropped, so an item 'A B' gives 'A'; text
            // without a space, or starting with one, is kept whole, and no selection gives null.
            string version = versionCombo.SelectedItem as string;
            if (!string.IsNullOrEmpty(version))
            {
                int space = version.IndexOf(' ');
                if (space > 0)
                    version = version.Substring(0, space);
            }

            // Text fields are trimmed, so a field holding only spaces reads as empty; keywords go
            // through PdfXmpHelper.NormalizeKeywords instead.
            return new PdfDocumentMetadata
            {
                Title = txtTitleValue.Text.Trim(),
                Author = txtAuthorValue.Text.Trim(),
                Subject = txtSubjectValue.Text.Trim(),
                Keywords = PdfXmpHelper.NormalizeKeywords(txtKeywordValue.Text),
                Application = txtApplicationValue.Text.Trim(),
                Producer = txtProducerValue.Text.Trim(),
                Created = ReadDate(createdValuePicker),
                Modified = ReadDate(modifiedValuePicker),
                Version = version,
                Standard = ReadStandard()
            };
        }

		private PdfStandard ReadStandard()
		{
			// Before ShowStandard has run the placeholder is selected, so the standard derived
			// from currentCompatibility, still at its default, is returned.
			return standardCombo.SelectedItem is StandardChoice choice
				? choice.Standard
				: PdfStandardHelper.FromCompatibility(currentCompatibility);
		}

        private void okButton_Click(object sender, EventArgs e)
        {
            PdfDocumentMetadata edited = ReadMetadata();

            // An unchanged dialog leaves the store as it was. The standard stored beside the edits
            // is the one read from the file; the chosen standard travels inside edited.
            if (!edited.SameAs(originalMetadata))
			{
				DocumentMetadataStore.Set(Viewer, edited);
				DocumentMetadataStore.SetStandard(
					Viewer, PdfStandardHelper.FromCompatibility(currentCompatibility));
			}

			// The button also carries DialogResult.OK, so a modally shown dialog reports OK to its
			// caller.
			Close();
        }

		#region Standard

		/// <summary>The standard that was read from the file.</summary>
		private PdfACompatibility currentCompatibility;

		/// <summary>The file's attachments, and whether every one is itself PDF/A.</summary>
		private List<string> attachmentNames = new List<string>();
		private bool attachmentsArePdfA = true;

		/// <summary>Asks for the standard away from the calling thread, because reading a large
		/// document takes long enough to freeze the screen.</summary>
		private void LoadStandard()
		{
			// Disabled with a placeholder so no standard can be picked or checked before the real
			// choices exist.
			standardCombo.Enabled = false;
			standardCombo.Items.Clear();
			standardCombo.Items.Add(LocalizationHelper.TranslateText("Reading..."));
			standardCombo.SelectedIndex = 0;

			// The attachments are read from the open document.
			List<string> attachments = PdfAttachmentHelper
				.ReadLive(Viewer, out bool allArePdfA);
			// The worker captures only the path and the attachment list; the attachments are read
			// from the viewer here on the screen thread, before the thread starts.
			string file = DocumentProperties.FilePath;

			new System.Threading.Thread(() =>
			{
				// ShowStandard receives None when there is no file on disk or the read throws.
				PdfACompatibility compatibility = PdfACompatibility.None;

				try
				{
					if (!string.IsNullOrEmpty(file) && File.Exists(file))
						compatibility = PdfStandardHelper.ReadCompatibility(file);
				}
				catch (Exception ex)
				{
					LogHelper.LogEvent("The standard of " + file + " could not be read: " + ex.Message);
				}

				// BeginInvoke needs a window handle; this check skips it for a form never shown or
				// already disposed, and the catch below covers a close between the check and the
				// call.
				if (!IsHandleCreated || IsDisposed)
					return;

				try
				{
					// ShowStandard runs on the screen thread, which alone may touch the combo
					// boxes.
					BeginInvoke(new Action(() => ShowStandard(compatibility, attachments, allArePdfA)));
				}
				catch (InvalidOperationException)
				{
					// The form was closed while the file was being read.
				}
			}) { IsBackground = true }.Start();
		}

		private void ShowStandard(PdfACompatibility compatibility,
								  List<string> attachments, bool allArePdfA)
		{
			if (IsDisposed)
				return;

			currentCompatibility = compatibility;
			// A null list is replaced by an empty one so the attachment check always gets a list.
			attachmentNames = attachments ?? new List<string>();
			attachmentsArePdfA = allArePdfA;
			PdfStandard fileStandard = PdfStandardHelper.FromCompatibility(compatibility);
			standardCombo.Items.Clear();

			foreach (PdfStandard standard in PdfStandardHelper.Choices)
				standardCombo.Items.Add(new StandardChoice(
					standard, PdfStandardHelper.Describe(standard, compatibility)));

			// A standard that is not among the choices is offered as it is, so that it can be kept.
			if (fileStandard == PdfStandard.Other)
			{
				string described = string.Format(
					LocalizationHelper.TranslateText("{0} (keep as it is)"),
					PdfStandardHelper.DescribeCompatibility(compatibility));
				// Inserted first, so Select's fallback to index 0 lands on the file's own
				// standard.
				standardCombo.Items.Insert(0, new StandardChoice(PdfStandard.Other, described));
			}

			// The metadata dialog can be opened again before the save has been carried out,
			// so the pending choice is shown and not the one that the file reports.
			PdfStandard wanted = fileStandard;
			// Two rules in order: a pending standard other than None wins over the file's, and
			// when the store holds edits their standard wins even if it is None.
			if (originalMetadata != null && originalMetadata.Standard != PdfStandard.None)
				wanted = originalMetadata.Standard;
			if (DocumentMetadataStore.Get(Viewer) != null)
				wanted = originalMetadata.Standard;

			// Selecting already raises the change handler while lastAllowedStandard holds its
			// earlier value; the explicit call at the end repeats the check and version lock with
			// the final state.
			Select(wanted);

			// Later edits are compared with the standard of the file itself.
			if (originalMetadata != null)
				originalMetadata.Standard = fileStandard;

			// Whatever ended up selected, including a standard restored after a refusal, becomes
			// the return point for later refusals.
			lastAllowedStandard = ReadStandard();
			standardCombo.Enabled = true;

			// A standard forces its version, so the forced version is shown at once as well.
			standardCombo_SelectedIndexChanged(standardCombo, EventArgs.Empty);
		}

		private void Select(PdfStandard standard)
		{
			// Casts every item to StandardChoice, which holds once ShowStandard has replaced the
			// placeholder. The first match is chosen; with none, index 0 is selected.
			for (int index = 0; index < standardCombo.Items.Count; index++)
			{
				if (((StandardChoice)standardCombo.Items[index]).Standard == standard)
				{
					standardCombo.SelectedIndex = index;
					return;
				}
			}

			standardCombo.SelectedIndex = 0;
		}

		/// <summary>Displays a standard together with its meaning.</summary>
		private sealed class StandardChoice
		{
			internal StandardChoice(PdfStandard standard, string text)
			{
				Standard = standard;
				Text = text;
			}

			internal PdfStandard Standard { get; private set; }
			internal string Text { get; private set; }

			/// <summary>
			/// The combo box shows an item through ToString, so this is the text the user sees.
			/// </summary>
			public override string ToString() => Text;
		}

		#endregion

		#region Fonts

		/// <summary>
		/// Indexes into fontImages, matching the order in which LoadFonts adds the blank bitmap and
		/// the drawn icon.
		/// </summary>
		private const int BlankIcon = 0;
		private const int FontIcon = 1;

		private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Every visit to the Fonts tab calls LoadFonts, which returns at once after the first
			// call.
			if (tabControl.SelectedTab == tabFonts)
				LoadFonts();
		}

		/// <summary>Reads the fonts away from the calling thread, because doing it on the
		/// screen thread makes the application freeze.</summary>
		private void LoadFonts()
		{
			if (fontsLoaded)
				return;
			fontsLoaded = true;

			// Sized for the screen; the list of images is rebuilt rather than appended to.
			fontImages.ImageSize = new Size(FontIconSize, FontIconSize);
			fontImages.Images.Clear();
			// A blank image and a drawn font icon.
			fontImages.Images.Add(new Bitmap(FontIconSize, FontIconSize));
			// With UiScale.Factor 1.5, for example, both images are round(16 × 1.5) = 24 pixels
			// square.
			fontImages.Images.Add(CreateFontIcon(FontIconSize));

			// Rows and indent follow the tree's font: a 13-pixel font gives rows of (int)(13 ×
			// 1.7) = 22 and an indent of 26.
			fontsTreeView.ItemHeight = (int)(fontsTreeView.Font.Height * 1.7);
			fontsTreeView.Indent = fontsTreeView.Font.Height * 2;

			fontsTreeView.Nodes.Clear();
			AddPlainNode(LocalizationHelper.TranslateText("Reading fonts..."));

			string file = DocumentProperties.FilePath;

			new System.Threading.Thread(() =>
			{
				List<PdfFontInfo> fonts = null;
				string error = null;

				try
				{
					// On failure fonts stays null and error holds the message, which ShowFonts
					// turns into a single line.
					fonts = PdfFontHelper.GetFonts(file);
				}
				catch (Exception ex)
				{
					error = ex.Message;
					LogHelper.LogEvent($"Reading the fonts of {file} failed: {ex}");
				}

				if (!IsHandleCreated || IsDisposed)
					return;

				try
				{
					BeginInvoke(new Action(() => ShowFonts(fonts, error)));
				}
				catch (InvalidOperationException)
				{
					// The form was closed while the fonts were being read.
				}
			})
			{
				// A background thread does not keep the application running if it closes during
				// the read.
				IsBackground = true
			}.Start();
		}

		/// <summary>The size of the font icons, scaled for the screen.</summary>
		private static int FontIconSize => (int)Math.Round(16f * UiScale.Factor);

		private static Bitmap CreateFontIcon(int size)
		{
			Bitmap icon = new Bitmap(size, size);

			using (Graphics graphics = Graphics.FromImage(icon))
			{
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
				// Clearing to transparent lets the corners outside the square show the tree's
				// background.
				graphics.Clear(Color.Transparent);

				// Inset slightly from the edge.
				float pad = Math.Max(1f, size * 0.08f);
				// For size 16: pad = max(1, 1.28) = 1.28 and each side is 16 - 2.56 - 1 = 12.44;
				// the extra pixel keeps the right and bottom border inside the bitmap.
				RectangleF square = new RectangleF(pad, pad, size - 2f * pad - 1f, size - 2f * pad - 1f);

				// The border width grows with the icon, size/16 but at least 1 pixel.
				using (SolidBrush fill = new SolidBrush(Color.White))
				using (Pen border = new Pen(Color.FromArgb(130, 130, 130), Math.Max(1f, size / 16f)))
				{
					graphics.FillRectangle(fill, square);
					graphics.DrawRectangle(border, square.X, square.Y, square.Width, square.Height);
				}

				// Sized in pixels at 0.66 of the icon, about 10.6 pixels for 16, and centred in
				// the square.
				using (Font letter = new Font("Times New Roman", size * 0.66f, FontStyle.Bold, GraphicsUnit.Pixel))
				using (SolidBrush ink = new SolidBrush(Color.FromArgb(32, 64, 140)))
				using (StringFormat format = new StringFormat
				{
					Alignment = StringAlignment.Center,
					LineAlignment = StringAlignment.Center
				})
				{
					graphics.DrawString("A", letter, ink, square, format);
				}
			}

			return icon;
		}

		private void AddPlainNode(string text)
		{
			TreeNode node = fontsTreeView.Nodes.Add(text);
			node.ImageIndex = BlankIcon;
			node.SelectedImageIndex = BlankIcon;
		}

		private void ShowFonts(List<PdfFontInfo> fonts, string error)
		{
			if (IsDisposed)
				return;

			// Redrawing is held while nodes are replaced; EndUpdate sits in finally so the early
			// returns below still let the tree redraw.
			fontsTreeView.BeginUpdate();

			try
			{
				fontsTreeView.Nodes.Clear();

				// A failed read is reported first, so an empty list counts as a document without
				// fonts only when reading worked.
				if (error != null || fonts == null)
				{
					AddPlainNode(LocalizationHelper.TranslateText("The fonts could not be read."));
					return;
				}

				if (fonts.Count == 0)
				{
					AddPlainNode(LocalizationHelper.TranslateText("This document does not use any fonts."));
					return;
				}

				foreach (PdfFontInfo font in fonts)
				{
					TreeNode node = fontsTreeView.Nodes.Add(font.DisplayName);
					node.ImageIndex = FontIcon;
					node.SelectedImageIndex = FontIcon;

					foreach (string line in Describe(font))
					{
						TreeNode child = node.Nodes.Add(line);
						child.ImageIndex = BlankIcon;
						child.SelectedImageIndex = BlankIcon;
					}

					// Expanded at once so each font's details show without clicking.
					node.Expand();
				}
			}
			finally
			{
				fontsTreeView.EndUpdate();
			}
		}

		private IEnumerable<string> Describe(PdfFontInfo font)
		{
			yield return LocalizationHelper.TranslateText("Type:") + " " + font.FontType;
			yield return LocalizationHelper.TranslateText("Encoding:") + " " + font.Encoding;

			if (!string.IsNullOrEmpty(font.Style))
				yield return LocalizationHelper.TranslateText("Style:") + " " + font.Style;

			// More than one subset wins; the actual font is shown only for a single variant whose
			// BaseFont is set and differs from Name.
			if (font.VariantCount > 1)
				yield return $"{LocalizationHelper.TranslateText("Subsets:")} {font.VariantCount}";
			else if (!string.IsNullOrEmpty(font.BaseFont) && font.BaseFont != font.Name)
				yield return LocalizationHelper.TranslateText("Actual font:") + " " + font.BaseFont;

			if (font.Embedded)
			{
				// An embedded size of zero or less is shown as part of the page content instead of
				// a byte count.
				string size = font.EmbeddedSize > 0
							  ? FormatSize(font.EmbeddedSize)
							  : LocalizationHelper.TranslateText("part of the page content");
				yield return LocalizationHelper.TranslateText("Embedded:") + " " +
							 LocalizationHelper.TranslateText("Yes") + ", " + size;
			}
			else
			{
				yield return LocalizationHelper.TranslateText("Embedded:") + " " +
							 LocalizationHelper.TranslateText("No") + ", " +
							 LocalizationHelper.TranslateText("supplied by the computer showing the document");
			}

			// A font on 3 pages of a 10-page document reads 'Used on: 3 of 10 pages'; with
			// NumberOfPages 0 it reads '3 pages'.
			string pages = NumberOfPages > 0
						   ? string.Format(LocalizationHelper.TranslateText("{0} of {1} pages"), font.PageCount, NumberOfPages)
						   : string.Format(LocalizationHelper.TranslateText("{0} pages"), font.PageCount);
			yield return LocalizationHelper.TranslateText("Used on:") + " " + pages;
		}

		/// <summary>
		/// Steps are powers of 1024: 1536 gives '1.5 KB', 2621440 gives '2.5 MB', and 1023 stays
		/// '1,023 bytes' under English settings.
		/// </summary>
		private static string FormatSize(long bytes)
		{
			if (bytes >= 1024 * 1024)
				return (bytes / 1024.0 / 1024).ToString("0.0") + " MB";
			if (bytes >= 1024)
				return (bytes / 1024.0).ToString("0.0") + " KB";
			return bytes.ToString("###,##0") + " bytes";
		}

		#endregion

		private void locationValueLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// A file no longer on disk makes the link do nothing.
			if (File.Exists(DocumentProperties.FilePath))
				Document.OpenExplorerFileLocation(DocumentProperties.FilePath);
		}

		private void pageSizeValueLabel_Click(object sender, EventArgs e)
		{
		}

		#region Layout

		/// <summary>
		/// Owns the image list and the date tooltip, which Dispose releases with the form.
		/// </summary>
		private IContainer components;
		private Button okButton;
		private Button cancelButton;
		private ImageList fontImages;
		private Label descriptionHeadlineLabel;
		private Label fileLabel;
		private Label titleLabel;
		private Label authorLabel;
		private Label subjectLabel;
		private Label applicationLabel;
		private Label modifiedLabel;
		private Label createdLabel;
		private Label locationLabel;
		private ComboBox versionCombo;
		private Label standardLabel;
		private ComboBox standardCombo;
		private Label versionLabel;
		private Label producerLabel;
		private Label advancedHeadlineLabel;
		private Label pageSizeValueLabel;
		private Label pageSizeLabel;
		private Label numberOfPagesValueLabel;
		private Label numberOfPagesLabel;
		private Label fileSizeValueLabel;
		private Label fileSizeLabel;
		private LinkLabel locationValueLabel;
		private TextBox txtFileValue;
		private TextBox txtTitleValue;
		private Label keywordsLabel;
		private TextBox txtKeywordValue;
		private TextBox txtAuthorValue;
		private TextBox txtSubjectValue;
		private DateTimePicker createdValuePicker;
		private DateTimePicker modifiedValuePicker;
		private TextBox txtApplicationValue;
		private TextBox txtProducerValue;
		private TabControl tabControl;
		private TabPage tabGeneral;
		private TabPage tabFonts;
		private Label fontsHeadlineLabel;
		private TreeView fontsTreeView;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Labels size themselves to their text; alignRight is off for headlines and value labels,
		/// which start at the left of their column.
		/// </summary>
		private static void SetUpLabel(Label label, string name, string text, Point location, Size size,
									   int tabIndex, float fontSize = 8f, bool alignRight = true)
		{
			label.AutoSize = true;
			label.Font = new Font("Microsoft Sans Serif", fontSize, FontStyle.Regular, GraphicsUnit.Point, 0);
			label.Location = location;
			label.Margin = new Padding(2, 0, 2, 0);
			label.Name = name;
			label.Size = size;
			label.TabIndex = tabIndex;
			label.Text = text;
			if (alignRight)
				label.TextAlign = ContentAlignment.TopRight;
		}

		/// <summary>
		/// Every edit field starts at x 126, is 359 wide, and stretches with the form through its
		/// anchor.
		/// </summary>
		private static void SetUpTextBox(TextBox box, string name, int top, int tabIndex)
		{
			box.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			box.Location = new Point(126, top);
			box.Name = name;
			box.Size = new Size(359, 20);
			box.TabIndex = tabIndex;
		}

		/// <summary>
		/// ShowCheckBox gives the tick that ShowDate and ReadDate use to mean 'no date'.
		/// </summary>
		private static void SetUpDatePicker(DateTimePicker picker, string name, int top, int tabIndex)
		{
			picker.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			picker.CustomFormat = "yyyy-MM-dd HH:mm:ss";
			picker.Format = DateTimePickerFormat.Custom;
			picker.Location = new Point(126, top);
			picker.Name = name;
			picker.ShowCheckBox = true;
			picker.Size = new Size(359, 20);
			picker.TabIndex = tabIndex;
		}

		/// <summary>
		/// Buttons sit at the bottom right; their DialogResult closes a modally shown dialog with
		/// that result.
		/// </summary>
		private static void SetUpButton(Button button, string name, string text, DialogResult result, int left, int tabIndex)
		{
			button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			button.DialogResult = result;
			button.Location = new Point(left, 591);
			button.Margin = new Padding(2, 3, 2, 3);
			button.Name = name;
			button.Size = new Size(103, 32);
			button.TabIndex = tabIndex;
			button.Text = text;
			button.UseVisualStyleBackColor = true;
		}

		/// <summary>
		/// Builds every control between SuspendLayout and ResumeLayout so layout runs once at the
		/// end. The keyword box is made multiline before its height is set to 70, since a
		/// single-line box keeps its own height; fontImages starts at 16 pixels and LoadFonts
		/// resizes it. AcceptButton and CancelButton tie Enter and Esc to OK and Cancel.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			okButton = new Button();
			cancelButton = new Button();
			fontImages = new ImageList(components);
			descriptionHeadlineLabel = new Label();
			fileLabel = new Label();
			titleLabel = new Label();
			authorLabel = new Label();
			subjectLabel = new Label();
			applicationLabel = new Label();
			modifiedLabel = new Label();
			createdLabel = new Label();
			locationLabel = new Label();
			versionCombo = new ComboBox();
			standardLabel = new Label();
			standardCombo = new ComboBox();
			versionLabel = new Label();
			producerLabel = new Label();
			advancedHeadlineLabel = new Label();
			pageSizeValueLabel = new Label();
			pageSizeLabel = new Label();
			numberOfPagesValueLabel = new Label();
			numberOfPagesLabel = new Label();
			fileSizeValueLabel = new Label();
			fileSizeLabel = new Label();
			locationValueLabel = new LinkLabel();
			txtFileValue = new TextBox();
			txtTitleValue = new TextBox();
			keywordsLabel = new Label();
			txtKeywordValue = new TextBox();
			txtAuthorValue = new TextBox();
			txtSubjectValue = new TextBox();
			createdValuePicker = new DateTimePicker();
			modifiedValuePicker = new DateTimePicker();
			txtApplicationValue = new TextBox();
			txtProducerValue = new TextBox();
			tabControl = new TabControl();
			tabGeneral = new TabPage();
			tabFonts = new TabPage();
			fontsHeadlineLabel = new Label();
			fontsTreeView = new TreeView();
			tabControl.SuspendLayout();
			tabGeneral.SuspendLayout();
			tabFonts.SuspendLayout();
			SuspendLayout();

			SetUpButton(okButton, "okButton", "OK", DialogResult.OK, 299, 30);
			okButton.Click += okButton_Click;
			SetUpButton(cancelButton, "cancelButton", "Cancel", DialogResult.Cancel, 408, 31);

			fontImages.ColorDepth = ColorDepth.Depth32Bit;
			fontImages.ImageSize = new Size(16, 16);
			fontImages.TransparentColor = Color.Transparent;

			SetUpLabel(descriptionHeadlineLabel, "descriptionHeadlineLabel", "Description",
					   new Point(15, 18), new Size(104, 24), 0, 14f, false);
			SetUpLabel(fileLabel, "fileLabel", "File:", new Point(95, 50), new Size(26, 13), 1);
			SetUpLabel(titleLabel, "titleLabel", "Title:", new Point(91, 76), new Size(30, 13), 3);
			SetUpLabel(authorLabel, "authorLabel", "Author:", new Point(80, 102), new Size(41, 13), 5);
			SetUpLabel(subjectLabel, "subjectLabel", "Subject:", new Point(75, 128), new Size(46, 13), 7);
			SetUpLabel(applicationLabel, "applicationLabel", "Application:", new Point(59, 322), new Size(62, 13), 16);
			SetUpLabel(modifiedLabel, "modifiedLabel", "Modified:", new Point(71, 256), new Size(50, 13), 13);
			SetUpLabel(createdLabel, "createdLabel", "Created:", new Point(74, 230), new Size(47, 13), 11);
			SetUpLabel(locationLabel, "locationLabel", "Location:", new Point(70, 374), new Size(51, 13), 20);

			versionCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			versionCombo.FormattingEnabled = true;
			versionCombo.Location = new Point(126, 396);
			versionCombo.Name = "versionCombo";
			versionCombo.Size = new Size(140, 21);
			versionCombo.TabIndex = 21;

			SetUpLabel(standardLabel, "standardLabel", "Standard:", new Point(64, 428), new Size(55, 13), 22);

			standardCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			standardCombo.FormattingEnabled = true;
			standardCombo.Location = new Point(126, 424);
			standardCombo.Name = "standardCombo";
			standardCombo.Size = new Size(200, 21);
			standardCombo.TabIndex = 23;
			standardCombo.SelectedIndexChanged += standardCombo_SelectedIndexChanged;

			SetUpLabel(versionLabel, "versionLabel", "Version:", new Point(74, 400), new Size(45, 13), 22);
			SetUpLabel(producerLabel, "producerLabel", "Producer:", new Point(67, 348), new Size(53, 13), 18);
			SetUpLabel(advancedHeadlineLabel, "advancedHeadlineLabel", "Advanced",
					   new Point(15, 288), new Size(96, 24), 15, 14f, false);
			SetUpLabel(pageSizeValueLabel, "pageSizeValueLabel", "...",
					   new Point(123, 506), new Size(16, 13), 29, 8f, false);
			pageSizeValueLabel.Click += pageSizeValueLabel_Click;
			SetUpLabel(pageSizeLabel, "pageSizeLabel", "Page Size:", new Point(61, 506), new Size(58, 13), 28);
			SetUpLabel(numberOfPagesValueLabel, "numberOfPagesValueLabel", "...",
					   new Point(123, 480), new Size(16, 13), 27, 8f, false);
			SetUpLabel(numberOfPagesLabel, "numberOfPagesLabel", "Number of Pages:",
					   new Point(27, 480), new Size(92, 13), 26);
			SetUpLabel(fileSizeValueLabel, "fileSizeValueLabel", "...",
					   new Point(123, 454), new Size(16, 13), 25, 8f, false);
			SetUpLabel(fileSizeLabel, "fileSizeLabel", "File Size:", new Point(70, 454), new Size(49, 13), 24);

			locationValueLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			locationValueLabel.AutoEllipsis = true;
			locationValueLabel.AutoSize = false;
			locationValueLabel.Location = new Point(123, 374);
			locationValueLabel.Name = "locationValueLabel";
			locationValueLabel.Size = new Size(362, 16);
			locationValueLabel.TabIndex = 21;
			locationValueLabel.TabStop = true;
			locationValueLabel.Text = "...";
			locationValueLabel.LinkClicked += locationValueLabel_LinkClicked;

			SetUpTextBox(txtFileValue, "txtFileValue", 47, 2);
			txtFileValue.ReadOnly = true;
			txtFileValue.TabStop = false;
			SetUpTextBox(txtTitleValue, "txtTitleValue", 73, 4);

			SetUpLabel(keywordsLabel, "keywordsLabel", "Keywords:", new Point(65, 154), new Size(56, 13), 9);

			txtKeywordValue.Multiline = true;
			SetUpTextBox(txtKeywordValue, "txtKeywordValue", 151, 10);
			txtKeywordValue.ScrollBars = ScrollBars.Vertical;
			txtKeywordValue.Size = new Size(359, 70);

			SetUpTextBox(txtAuthorValue, "txtAuthorValue", 99, 6);
			SetUpTextBox(txtSubjectValue, "txtSubjectValue", 125, 8);
			SetUpDatePicker(createdValuePicker, "createdValuePicker", 227, 13);
			SetUpDatePicker(modifiedValuePicker, "modifiedValuePicker", 253, 15);
			SetUpTextBox(txtApplicationValue, "txtApplicationValue", 319, 17);
			SetUpTextBox(txtProducerValue, "txtProducerValue", 345, 19);

			tabControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			tabControl.Controls.Add(tabGeneral);
			tabControl.Controls.Add(tabFonts);
			tabControl.Location = new Point(6, 6);
			tabControl.Name = "tabControl";
			tabControl.SelectedIndex = 0;
			tabControl.Size = new Size(505, 575);
			tabControl.TabIndex = 0;
			tabControl.SelectedIndexChanged += tabControl_SelectedIndexChanged;

			tabGeneral.Controls.AddRange(new Control[]
			{
				txtProducerValue, txtApplicationValue, modifiedValuePicker, createdValuePicker,
				txtSubjectValue, txtAuthorValue, txtKeywordValue, keywordsLabel, txtTitleValue, txtFileValue,
				locationValueLabel, pageSizeValueLabel, pageSizeLabel, numberOfPagesValueLabel,
				numberOfPagesLabel, fileSizeValueLabel, fileSizeLabel, locationLabel, standardCombo,
				standardLabel, versionCombo, versionLabel, producerLabel, advancedHeadlineLabel,
				applicationLabel, modifiedLabel, createdLabel, subjectLabel, authorLabel, titleLabel,
				fileLabel, descriptionHeadlineLabel
			});
			tabGeneral.Location = new Point(4, 22);
			tabGeneral.Name = "tabGeneral";
			tabGeneral.Padding = new Padding(3);
			tabGeneral.Size = new Size(497, 549);
			tabGeneral.TabIndex = 0;
			tabGeneral.Text = "General";
			tabGeneral.UseVisualStyleBackColor = true;

			tabFonts.Controls.Add(fontsTreeView);
			tabFonts.Controls.Add(fontsHeadlineLabel);
			tabFonts.Location = new Point(4, 22);
			tabFonts.Name = "tabFonts";
			tabFonts.Padding = new Padding(3);
			tabFonts.Size = new Size(497, 549);
			tabFonts.TabIndex = 1;
			tabFonts.Text = "Fonts";
			tabFonts.UseVisualStyleBackColor = true;

			SetUpLabel(fontsHeadlineLabel, "fontsHeadlineLabel", "Document Font Information",
					   new Point(15, 18), new Size(259, 24), 0, 14f, false);

			fontsTreeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			fontsTreeView.HideSelection = false;
			fontsTreeView.ImageIndex = BlankIcon;
			fontsTreeView.ImageList = fontImages;
			fontsTreeView.SelectedImageIndex = BlankIcon;
			fontsTreeView.Location = new Point(18, 52);
			fontsTreeView.Name = "fontsTreeView";
			fontsTreeView.ShowRootLines = false;
			fontsTreeView.Size = new Size(464, 480);
			fontsTreeView.TabIndex = 1;

			AcceptButton = okButton;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			ClientSize = new Size(517, 631);
			Controls.Add(tabControl);
			Controls.Add(okButton);
			Controls.Add(cancelButton);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Margin = new Padding(2, 3, 2, 3);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "DocumentPropertiesForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Document Properties";
			Load += DocumentPropertiesForm_Load;

			tabControl.ResumeLayout(false);
			tabGeneral.ResumeLayout(false);
			tabGeneral.PerformLayout();
			tabFonts.ResumeLayout(false);
			tabFonts.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion
	}
}
