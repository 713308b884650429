using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlroVo.Annotations
{
    /// <summary>
    /// The small borderless window the text tool opens at a click: a multi-line box in the note's font
    /// and colour that grows with what is typed. Leaving it or Ctrl+Enter asks to commit, Escape to cancel;
    /// the owner decides and closes it.
    /// </summary>
    internal sealed class TextEditorForm : Form
    {
        static readonly Color FrameColor = Color.FromArgb(0, 120, 215);

        readonly TextBox textBox;
        Font font;
        bool closing;
        bool commitRequested;
        bool hadFocus;

        internal TextEditorForm(Font font, Color color, string text)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            // The blue edge is the form's own background around the box.
            BackColor = FrameColor;
            Padding = new Padding(1);

            textBox = new TextBox
            {
                Multiline = true,
                AcceptsReturn = true,
                WordWrap = false,
                ScrollBars = ScrollBars.None,
                BorderStyle = BorderStyle.None,
                BackColor = Color.White,
                Dock = DockStyle.Fill,
                // A note's lines are kept with Windows line ends in the box.
                Text = (text ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n")
            };
            textBox.TextChanged += (s, e) => FitToText();
            textBox.KeyDown += TextBox_KeyDown;
            // Under a window manager Mono takes the focus from the box and gives it back when the form is
            // activated; only focus that has left the form by the time the queue gets here asks to commit.
            textBox.LostFocus += (s, e) =>
            {
                if (!closing)
                    BeginInvoke(new Action(delegate { if (!ContainsFocus) RequestCommit(); }));
            };
            Controls.Add(textBox);

            SetFont(font, color);
        }

        internal event EventHandler CommitRequested;
        internal event EventHandler CancelRequested;

        /// <summary>The text as typed, with <c>\n</c> line ends.</summary>
        internal string EditedText
        {
            get { return textBox.Text.Replace("\r\n", "\n"); }
        }

        /// <summary>Uses the font from now on; the form owns it and disposes it when replaced or closed.</summary>
        internal void SetFont(Font font, Color color)
        {
            Font previous = this.font;
            this.font = font;
            textBox.Font = font;
            textBox.ForeColor = color;
            if (previous != null && !ReferenceEquals(previous, font))
                previous.Dispose();
            FitToText();
        }

        internal void FocusText()
        {
            Activate();
            textBox.Focus();
            textBox.SelectionStart = textBox.TextLength;
            textBox.SelectionLength = 0;
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            RequestCommit();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Focus moving away while the form closes is not a request of its own.
            closing = true;
            hadFocus = ContainsFocus;
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Mono leaves the keyboard with no window when an active owned form closes; the owner
            // takes it back, as Windows does, so its keys (ESC, Delete, Ctrl+Z) keep working. Deferred
            // until this window is gone, or its going takes the focus along again.
            Form owner = Owner;
            if (hadFocus && owner != null && !owner.IsDisposed && owner.IsHandleCreated)
                owner.BeginInvoke(new Action(delegate
                {
                    if (owner.IsDisposed)
                        return;
                    owner.Activate();
                    if (owner.ActiveControl != null)
                        owner.ActiveControl.Focus();
                }));
        }

        protected override void Dispose(bool disposing)
        {
            closing = true;
            base.Dispose(disposing);
            if (disposing && font != null)
            {
                font.Dispose();
                font = null;
            }
        }

        void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                if (!closing && CancelRequested != null)
                    CancelRequested(this, EventArgs.Empty);
            }
            else if (e.KeyCode == Keys.Enter && e.Control)
            {
                e.SuppressKeyPress = true;
                RequestCommit();
            }
        }

        void RequestCommit()
        {
            // Asked once: losing focus and deactivating often come together.
            if (closing || commitRequested)
                return;
            commitRequested = true;
            if (CommitRequested != null)
                CommitRequested(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sizes the form to the text plus room for the next character, at least a few characters
        /// wide, so the box grows right and down from where it was opened.
        /// </summary>
        void FitToText()
        {
            if (font == null)
                return;
            string text = textBox.Text;
            // An empty last line still takes a line's height.
            if (text.Length == 0 || text.EndsWith("\n"))
                text += " ";
            TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl;
            Size measured = TextRenderer.MeasureText(text, font, new Size(int.MaxValue, int.MaxValue), flags);
            int minimumWidth = TextRenderer.MeasureText("MMMMM", font, Size.Empty, flags).Width;
            int lines = text.Split('\n').Length;
            int width = Math.Max(measured.Width, minimumWidth) + font.Height;
            // Boxes may space lines wider than the measure does; half a line more keeps the first
            // line from scrolling out of sight.
            int height = Math.Max(measured.Height, lines * font.Height) + font.Height / 2 + 4;
            ClientSize = new Size(width + Padding.Horizontal, height + Padding.Vertical);
        }
    }
}
