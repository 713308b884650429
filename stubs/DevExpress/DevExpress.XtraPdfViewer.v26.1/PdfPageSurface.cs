// Stand-in for DevExpress: the scrolling control inside the PDF viewer that draws the pages and gets the mouse.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DevExpress.Pdf;

namespace DevExpress.XtraPdfViewer
{
    /// <summary>
    /// Lays the pages out one under another at the viewer's zoom, centred across, and draws each as
    /// a white sheet with the outline of each annotation. Page content is not rendered. The Paint
    /// event is raised after the pages are drawn, so handlers draw on top of them.
    /// </summary>
    public class PdfPageSurface : Control
    {
        const int PageGap = 10;
        const int WheelStep = 60;

        readonly PdfViewer viewer;
        readonly VScrollBar verticalBar = new VScrollBar();
        readonly HScrollBar horizontalBar = new HScrollBar();
        readonly List<PageLayout> pages = new List<PageLayout>();
        readonly WheelFilter wheelFilter;
        Size documentSize;
        // The bars' Visible reads false while the viewer is hidden, so the layout keeps its own.
        bool showVertical;
        bool showHorizontal;
        bool updatingBars;

        internal PdfPageSurface(PdfViewer viewer)
        {
            this.viewer = viewer;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer
                | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = SystemColors.AppWorkspace;
            verticalBar.Dock = DockStyle.Right;
            verticalBar.Visible = false;
            verticalBar.SmallChange = WheelStep;
            horizontalBar.Dock = DockStyle.Bottom;
            horizontalBar.Visible = false;
            horizontalBar.SmallChange = WheelStep;
            verticalBar.ValueChanged += ScrollBar_ValueChanged;
            horizontalBar.ValueChanged += ScrollBar_ValueChanged;
            Controls.Add(verticalBar);
            Controls.Add(horizontalBar);
            wheelFilter = new WheelFilter(this);
        }

        /// <summary>The part of the client area that shows pages, without the scroll bars.</summary>
        internal Size ViewSize
        {
            get
            {
                return new Size(Math.Max(0, ClientSize.Width - (showVertical ? verticalBar.Width : 0)),
                    Math.Max(0, ClientSize.Height - (showHorizontal ? horizontalBar.Height : 0)));
            }
        }

        /// <summary>The width a vertical scroll bar takes.</summary>
        Point ScrollOffset
        {
            get { return new Point(showHorizontal ? horizontalBar.Value : 0, showVertical ? verticalBar.Value : 0); }
        }

        /// <summary>
        /// Lays the pages out again from the viewer's document and zoom and sets the scroll bars.
        /// </summary>
        internal void UpdateLayout()
        {
            pages.Clear();
            double scale = viewer.PixelsPerPoint;
            int width = 0;
            int height = PageGap;
            foreach (PdfPage page in viewer.DocumentPages)
            {
                PageLayout layout = new PageLayout(page.CropBox, page.Rotate, scale);
                layout.Top = height;
                pages.Add(layout);
                height += layout.Size.Height + PageGap;
                width = Math.Max(width, layout.Size.Width);
            }
            documentSize = pages.Count == 0 ? Size.Empty : new Size(width + 2 * PageGap, height);

            bool vertical = documentSize.Height > ClientSize.Height;
            bool horizontal = documentSize.Width > ClientSize.Width - (vertical ? verticalBar.Width : 0);
            if (horizontal && !vertical)
            {
                vertical = documentSize.Height > ClientSize.Height - horizontalBar.Height;
            }
            showVertical = vertical;
            showHorizontal = horizontal;
            Size view = ViewSize;
            foreach (PageLayout layout in pages)
            {
                layout.Left = (Math.Max(documentSize.Width, view.Width) - layout.Size.Width) / 2;
            }

            updatingBars = true;
            try
            {
                SetBar(verticalBar, vertical, documentSize.Height, view.Height);
                SetBar(horizontalBar, horizontal, documentSize.Width, view.Width);
            }
            finally
            {
                updatingBars = false;
            }
            Invalidate();
        }

        static void SetBar(ScrollBar bar, bool show, int content, int view)
        {
            if (!show)
            {
                bar.Value = 0;
                bar.Visible = false;
                return;
            }
            int value = bar.Value;
            bar.Minimum = 0;
            bar.Maximum = Math.Max(0, content - 1);
            bar.LargeChange = Math.Max(1, view);
            bar.Value = Math.Max(0, Math.Min(value, content - view));
            bar.Visible = true;
        }

        /// <summary>Scrolls by the given pixels, as far as the document allows.</summary>
        internal void ScrollBy(int dx, int dy)
        {
            ScrollTo(ScrollOffset.X + dx, ScrollOffset.Y + dy);
        }

        void ScrollTo(int x, int y)
        {
            Size view = ViewSize;
            if (showHorizontal)
            {
                horizontalBar.Value = Math.Max(0, Math.Min(x, documentSize.Width - view.Width));
            }
            if (showVertical)
            {
                verticalBar.Value = Math.Max(0, Math.Min(y, documentSize.Height - view.Height));
            }
        }

        /// <summary>Scrolls so that the page's top edge is at the top of the view.</summary>
        internal void ScrollToPage(int pageNumber)
        {
            if (pageNumber >= 1 && pageNumber <= pages.Count)
            {
                ScrollTo(ScrollOffset.X, pages[pageNumber - 1].Top - PageGap);
            }
        }

        /// <summary>Scrolls so that a document position comes under the given point of this control.</summary>
        internal void ScrollPositionTo(PdfDocumentPosition position, PointF point)
        {
            PointF now = ToSurface(position);
            ScrollBy((int)Math.Round(now.X - point.X), (int)Math.Round(now.Y - point.Y));
        }

        /// <summary>The page showing the most of itself in the view, 0 when there is none.</summary>
        internal int MostVisiblePage()
        {
            int best = 0;
            int bestHeight = 0;
            int top = ScrollOffset.Y;
            int bottom = top + ViewSize.Height;
            for (int i = 0; i < pages.Count; i++)
            {
                int shown = Math.Min(bottom, pages[i].Top + pages[i].Size.Height) - Math.Max(top, pages[i].Top);
                if (shown > bestHeight)
                {
                    best = i + 1;
                    bestHeight = shown;
                }
            }
            return best;
        }

        /// <summary>
        /// The page and page-space point under a point of this control. Off the pages it is null
        /// when inPageBounds is true, else the point taken on the nearest page.
        /// </summary>
        internal PdfDocumentPosition PositionAt(PointF point, bool inPageBounds)
        {
            if (pages.Count == 0)
            {
                return null;
            }
            Point offset = ScrollOffset;
            float x = point.X + offset.X;
            float y = point.Y + offset.Y;
            int nearest = 0;
            float nearestDistance = float.MaxValue;
            for (int i = 0; i < pages.Count; i++)
            {
                PageLayout layout = pages[i];
                float distance = y < layout.Top ? layout.Top - y : Math.Max(0, y - (layout.Top + layout.Size.Height));
                if (distance == 0 && x >= layout.Left && x <= layout.Left + layout.Size.Width)
                {
                    nearest = i;
                    nearestDistance = -1;
                    break;
                }
                if (distance < nearestDistance)
                {
                    nearest = i;
                    nearestDistance = distance;
                }
            }
            if (nearestDistance >= 0 && inPageBounds)
            {
                return null;
            }
            PageLayout page = pages[nearest];
            return new PdfDocumentPosition(nearest + 1, page.ToPage(x - page.Left, y - page.Top));
        }

        /// <summary>A document position as a point of this control.</summary>
        internal PointF ToSurface(PdfDocumentPosition position)
        {
            if (position == null || position.PageNumber < 1 || position.PageNumber > pages.Count)
            {
                throw new ArgumentOutOfRangeException("position", "The position is on no page of the document.");
            }
            PageLayout page = pages[position.PageNumber - 1];
            PointF point = page.ToDevice(position.Point.X, position.Point.Y);
            Point offset = ScrollOffset;
            return new PointF(point.X + page.Left - offset.X, point.Y + page.Top - offset.Y);
        }

        void ScrollBar_ValueChanged(object sender, EventArgs e)
        {
            Invalidate();
            if (!updatingBars)
            {
                viewer.OnSurfaceScrolled();
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateLayout();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Application.AddMessageFilter(wheelFilter);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            Application.RemoveMessageFilter(wheelFilter);
            base.OnHandleDestroyed(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            base.OnMouseDown(e);
        }

        /// <summary>The wheel scrolls; with Ctrl held it zooms about the pointer.</summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            int notches = e.Delta / 120;
            if (notches == 0)
            {
                notches = Math.Sign(e.Delta);
            }
            if ((ModifierKeys & Keys.Control) != 0)
            {
                viewer.ZoomAbout(viewer.ZoomFactor * (float)Math.Pow(1.1, notches), e.Location);
            }
            else if ((ModifierKeys & Keys.Shift) != 0)
            {
                ScrollBy(-notches * WheelStep, 0);
            }
            else
            {
                ScrollBy(0, -notches * WheelStep);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            graphics.Clear(BackColor);
            Point offset = ScrollOffset;
            Size view = ViewSize;
            IReadOnlyList<PdfPageFacade> facades = viewer.FacadePages;
            for (int i = 0; i < pages.Count; i++)
            {
                PageLayout layout = pages[i];
                Rectangle bounds = new Rectangle(layout.Left - offset.X, layout.Top - offset.Y, layout.Size.Width, layout.Size.Height);
                if (bounds.Bottom < 0 || bounds.Top > view.Height || !bounds.IntersectsWith(e.ClipRectangle))
                {
                    continue;
                }
                using (SolidBrush shadow = new SolidBrush(Color.FromArgb(70, 0, 0, 0)))
                {
                    graphics.FillRectangle(shadow, bounds.X + 3, bounds.Y + 3, bounds.Width, bounds.Height);
                }
                graphics.FillRectangle(Brushes.White, bounds);
                graphics.DrawRectangle(Pens.DimGray, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
                if (facades != null && i < facades.Count)
                {
                    GraphicsState state = graphics.Save();
                    graphics.SetClip(bounds, CombineMode.Intersect);
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    foreach (PdfAnnotationFacade annotation in facades[i].Annotations)
                    {
                        DrawAnnotation(graphics, layout, new PointF(bounds.X, bounds.Y), annotation);
                    }
                    graphics.Restore(state);
                }
            }
            base.OnPaint(e);
        }

        static void DrawAnnotation(Graphics graphics, PageLayout layout, PointF origin, PdfAnnotationFacade annotation)
        {
            PdfRectangle rectangle = annotation.Rectangle;
            if (rectangle == null)
            {
                return;
            }
            RectangleF box = layout.ToDevice(rectangle);
            box.Offset(origin);
            int alpha = (int)Math.Round(255 * Math.Max(0, Math.Min(1, annotation.Opacity)));

            PdfInkAnnotationFacade ink = annotation as PdfInkAnnotationFacade;
            PdfFreeTextAnnotationFacade text = annotation as PdfFreeTextAnnotationFacade;
            if (ink != null)
            {
                float width = (float)Math.Max(1, ink.BorderWidth * layout.Scale);
                using (Pen pen = new Pen(ToColor(ink.Color, alpha, Color.Black), width))
                {
                    pen.StartCap = pen.EndCap = LineCap.Round;
                    pen.LineJoin = LineJoin.Round;
                    pen.DashStyle = ToDashStyle(ink.BorderStyle);
                    foreach (PdfPoint[] stroke in ink.Inks)
                    {
                        if (stroke == null || stroke.Length == 0)
                        {
                            continue;
                        }
                        PointF[] points = new PointF[Math.Max(2, stroke.Length)];
                        for (int i = 0; i < points.Length; i++)
                        {
                            PdfPoint point = stroke[Math.Min(i, stroke.Length - 1)];
                            PointF device = layout.ToDevice(point.X, point.Y);
                            points[i] = new PointF(device.X + origin.X, device.Y + origin.Y);
                        }
                        graphics.DrawLines(pen, points);
                    }
                }
            }
            else if (text != null)
            {
                float size = (float)Math.Max(1, (text.FontSize > 0 ? text.FontSize : 12) * layout.Scale);
                FontStyle style = (text.FontBold ? FontStyle.Bold : FontStyle.Regular) | (text.FontItalic ? FontStyle.Italic : FontStyle.Regular);
                using (Font font = new Font(string.IsNullOrEmpty(text.FontName) ? "Arial" : text.FontName, size, style, GraphicsUnit.Pixel))
                using (SolidBrush brush = new SolidBrush(ToColor(text.FontColor, alpha, Color.Black)))
                {
                    graphics.DrawString(text.Contents ?? string.Empty, font, brush, box);
                }
            }
            else if (annotation.Type == PdfAnnotationType.RubberStamp)
            {
                using (SolidBrush fill = new SolidBrush(Color.FromArgb(40, 70, 110, 200)))
                using (Pen pen = new Pen(Color.FromArgb(70, 110, 200)))
                {
                    graphics.FillRectangle(fill, box);
                    graphics.DrawLine(pen, box.Left, box.Top, box.Right, box.Bottom);
                    graphics.DrawLine(pen, box.Left, box.Bottom, box.Right, box.Top);
                }
            }
            using (Pen outline = new Pen(Color.Gray))
            {
                outline.DashStyle = DashStyle.Dot;
                graphics.DrawRectangle(outline, box.X, box.Y, box.Width, box.Height);
            }
        }

        static Color ToColor(PdfRGBColor color, int alpha, Color fallback)
        {
            if (color == null)
            {
                return Color.FromArgb(alpha, fallback);
            }
            return Color.FromArgb(alpha, ToByte(color.R), ToByte(color.G), ToByte(color.B));
        }

        static int ToByte(double component)
        {
            return (int)Math.Round(255 * Math.Max(0, Math.Min(1, component)));
        }

        static DashStyle ToDashStyle(PdfBorderStyle style)
        {
            switch (style)
            {
                case PdfBorderStyle.Dash: return DashStyle.Dash;
                case PdfBorderStyle.Dot: return DashStyle.Dot;
                case PdfBorderStyle.DashDot: return DashStyle.DashDot;
                case PdfBorderStyle.DashDotDot: return DashStyle.DashDotDot;
                default: return DashStyle.Solid;
            }
        }

        /// <summary>
        /// The wheel message goes to the focused control. While the pointer is over the pages of
        /// this surface, a wheel message for another control of the same window, or of a window it
        /// owns, scrolls this surface instead.
        /// </summary>
        sealed class WheelFilter : IMessageFilter
        {
            const int WM_MOUSEWHEEL = 0x020A;

            readonly PdfPageSurface surface;

            internal WheelFilter(PdfPageSurface surface)
            {
                this.surface = surface;
            }

            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg != WM_MOUSEWHEEL || !surface.IsHandleCreated || m.HWnd == surface.Handle || !surface.Visible)
                {
                    return false;
                }
                Control target = Control.FromHandle(m.HWnd);
                Form form = surface.FindForm();
                Form targetForm = target != null ? target.FindForm() : null;
                if (form == null || targetForm == null || (targetForm != form && targetForm.Owner != form))
                {
                    return false;
                }
                Point screen = MousePosition;
                foreach (Form owned in form.OwnedForms)
                {
                    if (owned.Visible && owned.Bounds.Contains(screen))
                    {
                        return false;
                    }
                }
                Point point = surface.PointToClient(screen);
                if (!new Rectangle(Point.Empty, surface.ViewSize).Contains(point))
                {
                    return false;
                }
                int delta = unchecked((short)((long)m.WParam >> 16));
                surface.OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, point.X, point.Y, delta));
                return true;
            }
        }

        /// <summary>
        /// One page's place in the document, in pixels from the document's top left corner, and
        /// the mapping between its page space (y up, before rotation) and its shown sheet.
        /// </summary>
        sealed class PageLayout
        {
            readonly PdfRectangle box;
            readonly int rotate;
            // The sheet before rotation.
            readonly double width;
            readonly double height;

            internal PageLayout(PdfRectangle box, int rotate, double scale)
            {
                this.box = box;
                this.rotate = ((rotate % 360) + 360) % 360;
                Scale = scale;
                width = box.Width * scale;
                height = box.Height * scale;
                bool turned = this.rotate == 90 || this.rotate == 270;
                Size = new Size((int)Math.Round(turned ? height : width), (int)Math.Round(turned ? width : height));
            }

            internal double Scale { get; }

            internal Size Size { get; }

            internal int Left { get; set; }

            internal int Top { get; set; }

            /// <summary>A page-space point as pixels from the sheet's top left corner.</summary>
            internal PointF ToDevice(double x, double y)
            {
                double u = (x - box.Left) * Scale;
                double v = (box.Top - y) * Scale;
                switch (rotate)
                {
                    case 90: return new PointF((float)(height - v), (float)u);
                    case 180: return new PointF((float)(width - u), (float)(height - v));
                    case 270: return new PointF((float)v, (float)(width - u));
                    default: return new PointF((float)u, (float)v);
                }
            }

            internal RectangleF ToDevice(PdfRectangle rectangle)
            {
                PointF a = ToDevice(rectangle.Left, rectangle.Bottom);
                PointF b = ToDevice(rectangle.Right, rectangle.Top);
                return RectangleF.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
            }

            /// <summary>Pixels from the sheet's top left corner as a page-space point.</summary>
            internal PdfPoint ToPage(double dx, double dy)
            {
                double u;
                double v;
                switch (rotate)
                {
                    case 90: u = dy; v = height - dx; break;
                    case 180: u = width - dx; v = height - dy; break;
                    case 270: u = width - dy; v = dx; break;
                    default: u = dx; v = dy; break;
                }
                return new PdfPoint(box.Left + u / Scale, box.Top - v / Scale);
            }
        }
    }
}
