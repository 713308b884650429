/*
 * Draws a fixed palette of colour circles in one row and lets a click pick one of them. A click
 * sets SelectedColor, which repaints the bar with a ring around the matching circle, and then
 * raises ColorPicked so the owner can read SelectedColor.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace AlroVo.Annotations {
    // Row of one-click colour circles
    internal sealed class ColorSwatchBar : Control {
        internal event EventHandler ColorPicked;

        /// <summary>
        /// Eight colours. Painting, spacing and the hit test all walk this array in order, so its
        /// order is the order on screen.
        /// </summary>
        internal static readonly Color[] Palette = { Color.Black, Color.FromArgb(96, 96, 96), Color.FromArgb(211, 47, 47),
            Color.FromArgb(245, 124, 0), Color.FromArgb(251, 192, 45), Color.FromArgb(56, 142, 60), Color.FromArgb(21, 101, 192),
            Color.FromArgb(123, 31, 162) };
        Color selected = Color.Black;

        internal ColorSwatchBar() {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor |
                ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            Cursor = Cursors.Hand;
        }

        internal Color SelectedColor {
            get { return selected; }
            set { selected = value; Invalidate(); }
        }

        Rectangle SwatchBounds(int index) {
            int diameter = Height - 4;
            // Spread the circles over the whole stripe with an equal step of at least 2 pixels
            int step = Math.Max(2, (Width - Palette.Length * diameter) / Math.Max(1, Palette.Length - 1));
            // Circles are inset 2 pixels from the top and left. Example: Height 26 and Width 250
            // give diameter 22 and step (250 - 176) / 7 = 10, so circle 3 starts at x = 3 * 32 + 2
            // = 98.
            return new Rectangle(index * (diameter + step) + 2, 2, diameter, diameter);
        }

        protected override void OnPaint(PaintEventArgs e) {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            for(int column = 0; column < Palette.Length; column++) {
                Rectangle bounds = SwatchBounds(column);
                using(SolidBrush brush = new SolidBrush(Palette[column]))
                    e.Graphics.FillEllipse(brush, bounds);
                // Compared by ARGB value rather than with ==, so a colour read back from a style
                // or the colour editor still matches a named palette entry such as Color.Black. A
                // colour outside the palette gets no ring.
                if(Palette[column].ToArgb() == selected.ToArgb())
                    using(Pen pen = new Pen(Color.FromArgb(0, 120, 215), 2F))
                        e.Graphics.DrawEllipse(pen, Rectangle.Inflate(bounds, 1, 1));
                else
                    using(Pen pen = new Pen(Color.FromArgb(80, 128, 128, 128)))
                        e.Graphics.DrawEllipse(pen, bounds);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e) {
            base.OnMouseClick(e);
            for(int column = 0; column < Palette.Length; column++)
                if(Rectangle.Inflate(SwatchBounds(column), 2, 2).Contains(e.Location)) {
                    SelectedColor = Palette[column];
                    ColorPicked?.Invoke(this, EventArgs.Empty);
                    return;
                }
        }
    }
}
