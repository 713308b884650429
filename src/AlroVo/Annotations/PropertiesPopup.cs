/*
 * Builds ribbon drop-down panels for editing the style of text annotations and drawn lines. The
 * base class lays out caption and editor rows in a two-column table, sizes the popup to that table
 * before each showing, and raises PropertiesChanged when an editor changes. Each subclass fills
 * its editors from a style with ShowStyle, which sets the shared Updating flag so those changes
 * raise nothing, and builds a new style from the editors with ReadStyle. The colour circles and
 * the colour editor mirror each other and use the same flag so a change is not echoed back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using AlroVo.Helpers;

namespace AlroVo.Annotations {
    internal abstract class PropertiesPopupBase : PopupControlContainer {
        const int EditorColumnWidth = 210;
        /// <summary>
        /// While true, RaisePropertiesChanged stays silent and the colour editor's change handler
        /// returns at once; it is set around changes the code makes itself.
        /// </summary>
        protected bool Updating;
        readonly TableLayoutPanel table;

        internal event EventHandler PropertiesChanged;

        protected PropertiesPopupBase(RibbonControl ribbon) {
            Ribbon = ribbon;
            BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            ShowCloseButton = false;
            ShowSizeGrip = false;
            // Column 0 holds the captions and sizes to the widest of them. Column 1 has a fixed,
            // DPI-scaled width of 210 pixels, so every editor row is the same width.
            table = new TableLayoutPanel {
                ColumnCount = 2, RowCount = 0, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Location = Point.Empty, Padding = new Padding(UiScale.Scale(10)), BackColor = Color.Transparent
            };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, UiScale.Scale(EditorColumnWidth)));
            Controls.Add(table);
            // Refit just before opening so the popup matches the table's current preferred size.
            BeforePopup += (s, e) => FitToContent();
        }

        protected void AddRow(string caption, Control editor) {
            int row = table.RowCount;
            table.RowCount = row + 1;
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // A null caption leaves column 0 empty, so an editor can sit under the row above, as
            // the colour editor does below the colour circles.
            if(caption != null) {
                LabelControl label = new LabelControl { Text = LocalizationHelper.TranslateText(caption), Anchor = AnchorStyles.Left, Margin = new Padding(0, UiScale.Scale(4), UiScale.Scale(10), UiScale.Scale(4)) };
                table.Controls.Add(label, 0, row);
            }
            editor.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            editor.Margin = new Padding(0, UiScale.Scale(4), 0, UiScale.Scale(4));
            table.Controls.Add(editor, 1, row);
        }

        /// <summary>
        /// Puts controls side by side in one row. The first takes all spare width, and the others
        /// size to content with 4 scaled pixels to their left. It pairs a track bar with its value
        /// label, or a size box with toggle buttons.
        /// </summary>
        protected static TableLayoutPanel Group(params Control[] controls) {
            TableLayoutPanel panel = new TableLayoutPanel {
                ColumnCount = controls.Length, RowCount = 1, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent, Margin = Padding.Empty, Padding = Padding.Empty
            };
            for(int column = 0; column < controls.Length; column++) {
                panel.ColumnStyles.Add(new ColumnStyle(column == 0 ? SizeType.Percent : SizeType.AutoSize, 100F));
                controls[column].Anchor = column == 0 ? AnchorStyles.Left | AnchorStyles.Right : AnchorStyles.Left;
                controls[column].Margin = new Padding(column == 0 ? 0 : UiScale.Scale(4), 0, 0, 0);
                panel.Controls.Add(controls[column], column, 0);
            }
            return panel;
        }

        /// <summary>
        /// Tick marks are hidden, and small and large changes both use the given step, so arrow
        /// keys and page keys move by the same amount. The temporary TextEdit is disposed once its
        /// best height has been read.
        /// </summary>
        protected static TrackBarControl CreateTrackBar(int minimum, int maximum, int step) {
            // Same height as a text editor so the rows line up
            using(TextEdit measure = new TextEdit())
                return new TrackBarControl { Properties = { Minimum = minimum, Maximum = maximum, SmallChange = step, LargeChange = step, TickStyle = TickStyle.None, ShowValueToolTip = true, AutoSize = false }, Height = measure.CalcBestSize().Height };
        }

        protected static LabelControl CreateValueLabel(string widestText) {
            // Fixed width and a middle-right alignment keep the value from jumping around
            LabelControl label = new LabelControl { AutoSizeMode = LabelAutoSizeMode.None };
            label.Appearance.TextOptions.VAlignment = VertAlignment.Center;
            label.Appearance.TextOptions.HAlignment = HorzAlignment.Far;
            // Width comes from the widest expected text, such as "100 %", plus 6 scaled pixels, so
            // shorter values fit in the same box.
            label.Width = TextRenderer.MeasureText(widestText, label.Font).Width + UiScale.Scale(6);
            return label;
        }

        protected void FitToContent() {
            // Layout runs first so PreferredSize includes rows added since the last layout.
            table.PerformLayout();
            Size = table.PreferredSize;
        }

        protected void RaisePropertiesChanged() {
            // Suppressed while Updating is set, so ShowStyle filling the editors raises nothing.
            if(!Updating)
                PropertiesChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    // Font, size, bold, italic, colour, colour circles with more colour dialog, and 10 % steps opacity
    internal sealed class TextPropertiesPopup : PropertiesPopupBase {
        readonly FontEdit fontEdit;
        readonly SpinEdit sizeEdit;
        readonly CheckButton boldButton;
        readonly CheckButton italicButton;
        readonly ColorSwatchBar swatches;
        readonly ColorPickEdit colorEdit;
        readonly TrackBarControl opacityTrack;
        readonly LabelControl opacityLabel;

        /// <summary>
        /// Rows are font, size with bold and italic toggles, colour circles, colour editor, and
        /// opacity. FitToContent at the end gives the popup a size before it is first shown.
        /// </summary>
        internal TextPropertiesPopup(RibbonControl ribbon) : base(ribbon) {
            fontEdit = new FontEdit();
            fontEdit.EditValueChanged += (s, e) => RaisePropertiesChanged();
            AddRow("Font:", fontEdit);

            sizeEdit = new SpinEdit();
            sizeEdit.Properties.MinValue = 4;
            sizeEdit.Properties.MaxValue = 144;
            sizeEdit.Properties.IsFloatValue = false;
            sizeEdit.EditValueChanged += (s, e) => RaisePropertiesChanged();
            // The toggles are square and as tall as the spin editor, so they line up in its row.
            int toggleHeight = sizeEdit.Height;
            boldButton = new CheckButton { Text = "B", Size = new Size(toggleHeight, toggleHeight) };
            boldButton.Appearance.Font = new Font(boldButton.Font, FontStyle.Bold);
            boldButton.ToolTip = LocalizationHelper.TranslateText("Bold");
            boldButton.CheckedChanged += (s, e) => RaisePropertiesChanged();
            italicButton = new CheckButton { Text = "I", Size = new Size(toggleHeight, toggleHeight) };
            italicButton.Appearance.Font = new Font(italicButton.Font, FontStyle.Italic);
            italicButton.ToolTip = LocalizationHelper.TranslateText("Italic");
            italicButton.CheckedChanged += (s, e) => RaisePropertiesChanged();
            AddRow("Size:", Group(sizeEdit, boldButton, italicButton));

            swatches = new ColorSwatchBar { Height = UiScale.Scale(26) };
            // Runs on a click, by which time the constructor has assigned colorEdit. Updating
            // stops colorEdit's own handler from syncing back and raising, so one
            // PropertiesChanged follows a click.
            swatches.ColorPicked += (s, e) => { Updating = true; colorEdit.Color = swatches.SelectedColor; Updating = false; RaisePropertiesChanged(); };
            AddRow("Color:", swatches);
            colorEdit = new ColorPickEdit();
            colorEdit.Properties.ShowWebColors = false;
            colorEdit.Properties.ShowSystemColors = false;
            colorEdit.Properties.ColorDialogOptions.AllowTransparency = false;
            colorEdit.Properties.ShowAutomaticButton = false;
            // The early return covers both ShowStyle and the swatch handler. A colour picked here
            // that is not in the palette leaves no circle ringed.
            colorEdit.EditValueChanged += (s, e) => { if(Updating) return; Updating = true; swatches.SelectedColor = colorEdit.Color; Updating = false; RaisePropertiesChanged(); };
            AddRow(null, colorEdit);

            opacityTrack = CreateTrackBar(10, 100, 10);
            opacityLabel = CreateValueLabel("100 %");
            // Values run from 10 to 100 in steps of 10, and the label shows the value followed by
            // " %".
            opacityTrack.EditValueChanged += (s, e) => { opacityLabel.Text = opacityTrack.Value + " %"; RaisePropertiesChanged(); };
            AddRow("Opacity:", Group(opacityTrack, opacityLabel));
            FitToContent();
        }

        internal void ShowStyle(TextStyle style) {
            Updating = true;
            try {
                fontEdit.EditValue = style.FontName;
                // The spin editor takes whole numbers only, so a size such as 12.5 shows as 12
                // under .NET's round-half-to-even, and ReadStyle then returns the rounded size.
                sizeEdit.Value = (decimal)Math.Round(style.FontSize);
                boldButton.Checked = style.Bold;
                italicButton.Checked = style.Italic;
                swatches.SelectedColor = style.Color;
                colorEdit.Color = style.Color;
                // Opacity snaps to the track's 10 % steps. For example, 47 gives 4.7, which rounds
                // to 5, so 50. 45 gives 4.5, which rounds to the even 4, so 40.
                opacityTrack.Value = (int)(Math.Round(style.OpacityPercent / 10D) * 10);
                opacityLabel.Text = opacityTrack.Value + " %";
            }
            finally {
                Updating = false;
            }
        }

        /// <summary>
        /// Builds a new style from the editors. An empty or blank font box falls back to Arial, and
        /// the colour's alpha is forced to 255 because opacity travels separately in
        /// OpacityPercent.
        /// </summary>
        internal TextStyle ReadStyle() {
            return new TextStyle {
                FontName = string.IsNullOrWhiteSpace(fontEdit.Text) ? "Arial" : fontEdit.Text,
                FontSize = (float)sizeEdit.Value,
                Bold = boldButton.Checked,
                Italic = italicButton.Checked,
                Color = Color.FromArgb(255, colorEdit.Color),
                OpacityPercent = opacityTrack.Value
            };
        }
    }

    // Colour, thickness, line type and opacity of drawn lines
    internal sealed class InkPropertiesPopup : PropertiesPopupBase {
        readonly ColorSwatchBar swatches;
        readonly ColorPickEdit colorEdit;
        readonly TrackBarControl widthTrack;
        readonly LabelControl widthLabel;
        readonly ImageComboBoxEdit lineStyleEdit;
        readonly ImageList lineImages = new ImageList();
        readonly TrackBarControl opacityTrack;
        readonly LabelControl opacityLabel;

        /// <summary>
        /// Same colour and opacity rows as the text popup, plus a thickness track from 1 to 20 pt
        /// and a line-type list with drawn previews.
        /// </summary>
        internal InkPropertiesPopup(RibbonControl ribbon) : base(ribbon) {
            swatches = new ColorSwatchBar { Height = UiScale.Scale(26) };
            swatches.ColorPicked += (s, e) => { Updating = true; colorEdit.Color = swatches.SelectedColor; Updating = false; RaisePropertiesChanged(); };
            AddRow("Color:", swatches);
            colorEdit = new ColorPickEdit();
            colorEdit.Properties.ShowWebColors = false;
            colorEdit.Properties.ShowSystemColors = false;
            colorEdit.Properties.ColorDialogOptions.AllowTransparency = false;
            colorEdit.Properties.ShowAutomaticButton = false;
            colorEdit.EditValueChanged += (s, e) => { if(Updating) return; Updating = true; swatches.SelectedColor = colorEdit.Color; Updating = false; RaisePropertiesChanged(); };
            AddRow(null, colorEdit);

            widthTrack = CreateTrackBar(1, 20, 1);
            widthLabel = CreateValueLabel("20 pt");
            widthTrack.EditValueChanged += (s, e) => { widthLabel.Text = widthTrack.Value + " pt"; RaisePropertiesChanged(); };
            AddRow("Thickness:", Group(widthTrack, widthLabel));

            lineStyleEdit = new ImageComboBoxEdit();
            // Preview bitmaps are 60 by 14 scaled pixels and 32-bit, so the transparent background
            // is kept.
            lineImages.ImageSize = new Size(UiScale.Scale(60), UiScale.Scale(14));
            lineImages.ColorDepth = ColorDepth.Depth32Bit;
            lineStyleEdit.Properties.SmallImages = lineImages;
            AddLineStyle(InkLineStyle.Solid, "Solid");
            AddLineStyle(InkLineStyle.Dashed, "Dashed");
            AddLineStyle(InkLineStyle.Dotted, "Dotted");
            AddLineStyle(InkLineStyle.DashDot, "Dash-dot");
            // The text part is disabled, so only the listed styles can be chosen.
            lineStyleEdit.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            lineStyleEdit.EditValueChanged += (s, e) => RaisePropertiesChanged();
            AddRow("Line type:", lineStyleEdit);

            opacityTrack = CreateTrackBar(10, 100, 10);
            opacityLabel = CreateValueLabel("100 %");
            opacityTrack.EditValueChanged += (s, e) => { opacityLabel.Text = opacityTrack.Value + " %"; RaisePropertiesChanged(); };
            AddRow("Opacity:", Group(opacityTrack, opacityLabel));
            FitToContent();
        }

        /// <summary>
        /// Draws a dark grey sample line of the given style into a new bitmap and adds it to the
        /// image list. It then adds a list item whose value is the style and whose image is that
        /// bitmap. Pen width is a sixth of the image height but at least 2, so an image 14 pixels
        /// high gives 2.33.
        /// </summary>
        void AddLineStyle(InkLineStyle style, string caption) {
            Size imageSize = lineImages.ImageSize;
            Bitmap image = new Bitmap(imageSize.Width, imageSize.Height);
            using(Graphics g = Graphics.FromImage(image)) {
                InkStyle preview = new InkStyle();
                preview.Color = Color.FromArgb(70, 70, 70);
                preview.LineStyle = style;
                using(Pen pen = preview.CreatePen(Math.Max(2F, imageSize.Height / 6F))) {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    g.DrawLine(pen, 2F, imageSize.Height / 2F, imageSize.Width - 3, imageSize.Height / 2F);
                }
            }
            lineImages.Images.Add(image);
            // Count - 1 is the index of the bitmap just added, so items and images must keep being
            // added in pairs.
            lineStyleEdit.Properties.Items.Add(new DevExpress.XtraEditors.Controls.ImageComboBoxItem(LocalizationHelper.TranslateText(caption), style, lineImages.Images.Count - 1));
        }

        internal void ShowStyle(InkStyle style) {
            Updating = true;
            try {
                swatches.SelectedColor = style.Color;
                colorEdit.Color = style.Color;
                // Width is rounded and clamped to the track's range of 1 to 20, so 0.4 becomes 1
                // and 27.6 becomes 20.
                widthTrack.Value = (int)Math.Max(1, Math.Min(20, Math.Round(style.Width)));
                widthLabel.Text = widthTrack.Value + " pt";
                lineStyleEdit.EditValue = style.LineStyle;
                opacityTrack.Value = (int)(Math.Round(style.OpacityPercent / 10D) * 10);
                opacityLabel.Text = opacityTrack.Value + " %";
            }
            finally {
                Updating = false;
            }
        }

        internal InkStyle ReadStyle() {
            return new InkStyle {
                Color = Color.FromArgb(255, colorEdit.Color),
                Width = widthTrack.Value,
                LineStyle = lineStyleEdit.EditValue is InkLineStyle ? (InkLineStyle)lineStyleEdit.EditValue : InkLineStyle.Solid,
                OpacityPercent = opacityTrack.Value
            };
        }

        protected override void Dispose(bool disposing) {
            // The popup owns the image list and releases it with itself.
            if(disposing)
                lineImages.Dispose();
            base.Dispose(disposing);
        }
    }
}
