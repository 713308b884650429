/*
 * Lets the user draw freehand ink on a PDF page by intercepting the thread's mouse and key
 * messages before the viewer acts on them. A left press on a page starts collecting surface pixel
 * points, which are previewed in the surface's Paint handler. On release the points are mapped
 * into page user space, clamped to the crop box and simplified. Each page's strokes are gathered
 * into one ink annotation that is removed and re-added on every change. The undo list of pages and
 * the per-page session are shared by stroke commits, Undo and Stop, and the hook can outlive Stop
 * until a pending button-up has been swallowed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;

namespace AlroVo.Annotations
{
    /// <summary>
    /// Single-stroke drawing: press-drag-release over a page paints an ink annotation into the viewer's own
    /// document. Strokes simplify to a handful of points, so the file stays small; undo removes the last
    /// stroke; ESC or a right-click ends the session.
    /// </summary>
    internal sealed class InkTool : IDisposable
    {
        const int WM_KEYDOWN = 0x0100;
        const int WM_MOUSEMOVE = 0x0200;
        const int WM_LBUTTONDOWN = 0x0201, WM_LBUTTONUP = 0x0202, WM_LBUTTONDBLCLK = 0x0203;
        const int WM_RBUTTONDOWN = 0x0204, WM_RBUTTONUP = 0x0205, WM_MBUTTONDOWN = 0x0207;

        /// <summary>
        /// Measured in PDF user-space points, because Simplify runs on points already converted
        /// from pixels; interior points within half a point of a straight run are dropped.
        /// </summary>
        const double SimplifyTolerancePt = 0.5;

        readonly ThreadMessageHook hook;
        /// <summary>
        /// The control that deferred actions are posted to; it is cleared only by RemoveHook, so it
        /// can outlast Stop and still run the final deferred hook removal.
        /// </summary>
        Control invoker;
        /// <summary>
        /// Message id of the button-up to swallow after a right-click stop, or 0 when none is
        /// awaited; while it is nonzero, Stop leaves the hook installed.
        /// </summary>
        int pendingButtonUp;

        PdfViewer viewer;
        Control surface;
        bool cursorOverridden;
        Cursor surfaceCursor;

        List<Point> stroke;                          // in-progress polyline, surface client pixels
        /// <summary>
        /// Page where the current stroke was pressed; every point of the stroke is mapped onto this
        /// page, even when the cursor crosses onto another page.
        /// </summary>
        int strokePage;

        /// <summary>
        /// Strokes committed per page during this session; each page's entry becomes a single ink
        /// annotation, which is named on its first Rebuild.
        /// </summary>
        readonly Dictionary<int, PageInk> session = new Dictionary<int, PageInk>();
        /// <summary>
        /// Page of each committed stroke, in commit order, so Undo removes the most recent stroke
        /// across all pages.
        /// </summary>
        readonly List<int> undoPages = new List<int>();

        internal InkTool()
        {
            hook = new ThreadMessageHook(HandleMessage);
            Style = InkStyle.Load();
        }

        internal InkStyle Style { get; private set; }
        internal bool IsActive { get { return viewer != null; } }
        internal PdfViewer Viewer { get { return viewer; } }

        internal event EventHandler Ended;
        internal event EventHandler<AnnotationEventArgs> Committed;

        internal void Start(PdfViewer target)
        {
            // Restarting on the same viewer does nothing and keeps the session and undo history; a
            // different viewer first stops the current one, which raises Ended.
            if (ReferenceEquals(target, viewer))
                return;
            Stop();

            if (target == null || target.IsDisposed || target.PageCount <= 0)
                return;

            viewer = target;
            // If no surface is found, nothing is previewed and HandleMessage ignores every message
            // after its first switch, because of the surface check there.
            surface = ViewerHitTest.FindPageSurface(viewer);
            if (surface != null)
            {
                surface.Paint += Surface_Paint;
                surface.MouseCaptureChanged += Surface_MouseCaptureChanged;
            }
            viewer.DocumentClosing += Viewer_DocumentClosing;
            viewer.Disposed += Viewer_Disposed;

            invoker = viewer;
            hook.Install();
        }

        internal void Stop()
        {
            if (viewer == null)
                return;

            // A stroke in progress stays drawn: stopping the tool commits it rather than dropping it.
            if (stroke != null)
                FinishStroke(now: true);

            if (surface != null)
            {
                surface.Paint -= Surface_Paint;
                surface.MouseCaptureChanged -= Surface_MouseCaptureChanged;
            }
            viewer.DocumentClosing -= Viewer_DocumentClosing;
            viewer.Disposed -= Viewer_Disposed;

            RestoreCursor();
            session.Clear();
            undoPages.Clear();

            viewer = null;
            surface = null;
            // After a right-click stop, the hook stays installed so that the matching button-up is
            // swallowed; HandleMessage then removes the hook.
            if (pendingButtonUp == 0)
                RemoveHook();

            if (Ended != null)
                Ended(this, EventArgs.Empty);
        }

        internal void SetStyle(InkStyle style)
        {
            Style = style.Clone();
            // A new pen applies to strokes drawn after; strokes already in the file keep the pen they had.
            session.Clear();
            undoPages.Clear();
        }

        public void Dispose()
        {
            Stop();
            // Also covers a hook kept after an earlier Stop for a pending button-up, or a tool
            // that was never active.
            RemoveHook();
        }

        /// <summary>
        /// The first switch runs even after Stop, so it can finish the leftover pending-button-up
        /// handling; the second switch acts only while a viewer and surface are live. Returning
        /// true marks a message as taken by the tool.
        /// </summary>
        bool HandleMessage(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam)
        {
            switch (message)
            {
                case WM_LBUTTONUP:
                case WM_RBUTTONUP:
                    // During a stroke, a left button-up skips this branch and reaches the second
                    // switch, which finishes the stroke.
                    if (stroke == null && pendingButtonUp == message)
                    {
                        pendingButtonUp = 0;
                        // Runs after the current message; if the tool has been started again by
                        // then, the hook stays installed.
                        Defer(delegate { if (viewer == null) RemoveHook(); });
                        return true;
                    }
                    break;

                case WM_LBUTTONDOWN:
                case WM_RBUTTONDOWN:
                case WM_MBUTTONDOWN:
                    // A fresh button press means the awaited button-up will not come as expected,
                    // so it is no longer waited for; a hook kept after Stop only for it is removed.
                    if (pendingButtonUp != 0)
                        Defer(delegate { if (viewer == null) RemoveHook(); });
                    pendingButtonUp = 0;
                    break;
            }

            if (viewer == null || viewer.IsDisposed || surface == null || !surface.IsHandleCreated)
                return false;

            switch (message)
            {
                case WM_MOUSEMOVE:
                    if (stroke != null)
                    {
                        Point p = PointFromLParam(hwnd, lParam);
                        Point last = stroke[stroke.Count - 1];
                        // A move to the same pixel adds no point, so consecutive points in the
                        // list always differ.
                        if (p != last)
                        {
                            stroke.Add(p);
                            InvalidateSegment(last, p);
                        }
                        // While the surface holds capture, moves over any window are taken and
                        // mapped into surface pixels.
                        return true;
                    }
                    if (hwnd == surface.Handle && PagePosition(lParam) != null)
                    {
                        SetCursor(Cursors.Cross);
                        return true;
                    }
                    RestoreCursor();
                    return false;

                case WM_LBUTTONDOWN:
                // The second press of a double-click arrives as a double-click message, so it
                // starts a stroke just as a normal press does.
                case WM_LBUTTONDBLCLK:
                    if (hwnd != surface.Handle)
                        return false;
                    PdfDocumentPosition position = PagePosition(lParam);
                    if (position == null)
                        return false;

                    strokePage = position.PageNumber;
                    Point start = PointFromLParam(hwnd, lParam);
                    stroke = new List<Point> { start };
                    surface.Capture = true;             // keep the stroke going if the cursor leaves the viewer
                    InvalidateSegment(start, start);
                    return true;

                case WM_LBUTTONUP:
                    if (stroke != null)
                    {
                        // The release position is appended so the stroke ends exactly where the
                        // button came up.
                        Point end = PointFromLParam(hwnd, lParam);
                        if (end != stroke[stroke.Count - 1])
                            stroke.Add(end);
                        FinishStroke(now: false);
                        return true;
                    }
                    return false;

                case WM_RBUTTONDOWN:
                    // A right press during a stroke is passed on and does not stop the tool.
                    if (hwnd == surface.Handle && stroke == null)
                    {
                        pendingButtonUp = WM_RBUTTONUP;
                        Defer(Stop);
                        return true;
                    }
                    return false;

                case WM_KEYDOWN:
                    Keys key = (Keys)(int)wParam;
                    if (!IsInViewerForm(hwnd))
                        return false;
                    if (key == Keys.Escape)
                    {
                        Defer(Stop);
                        return true;
                    }
                    // The Ctrl state is read from the current modifier keys, not from the message.
                    if (key == Keys.Z && (Control.ModifierKeys & Keys.Control) == Keys.Control)
                    {
                        Defer(Undo);
                        return true;
                    }
                    return false;
            }
            return false;
        }

        void FinishStroke(bool now)
        {
            // The field is cleared before capture is released, because releasing capture raises
            // MouseCaptureChanged, which would otherwise finish the same stroke a second time.
            List<Point> points = stroke;
            int page = strokePage;
            stroke = null;
            if (surface != null && surface.Capture)
                surface.Capture = false;
            if (points == null || viewer == null)
                return;

            // Points are converted now, while the zoom and scroll still match the captured pixels;
            // only the annotation write is deferred.
            PdfPoint[] user = ToUser(page, points);
            if (now)
                AddStroke(page, user);
            else
                Defer(delegate { AddStroke(page, user); });
        }

        PdfPoint[] ToUser(int page, List<Point> points)
        {
            // Offset from surface client to viewer client, which PageTransform works in: with the
            // surface at (10,20) inside the viewer, pixel (100,50) becomes (110,70).
            Point offset = viewer.PointToClient(surface.PointToScreen(Point.Empty));
            PageTransform transform = PageTransform.Create(viewer, page);
            PdfRectangle crop = viewer.GetPageInfo(page).CropBox;
            // Each point is clamped into the crop box, so dragging off the page leaves the stroke
            // on the page's edge.
            return points
                .Select(p => PdfGeometry.ClampToCrop(transform.ToUser(new PointF(p.X + offset.X, p.Y + offset.Y)), crop))
                .ToArray();
        }

        void AddStroke(int page, PdfPoint[] points)
        {
            if (viewer == null || points.Length == 0)
                return;

            PdfPoint[] simplified = Simplify(points, SimplifyTolerancePt);
            // Simplify returns one- and two-point arrays unchanged; a lone point gains a twin 0.01
            // pt to its right so the ink path has a segment to draw.
            if (simplified.Length == 1)
                // A click without a drag still leaves a visible point rather than no annotation.
                simplified = new[] { simplified[0], new PdfPoint(simplified[0].X + 0.01, simplified[0].Y) };

            PageInk pageInk;
            // The first stroke on a page snapshots the current Style; later strokes on that page
            // reuse that snapshot.
            if (!session.TryGetValue(page, out pageInk))
            {
                pageInk = new PageInk { Style = Style.Clone() };
                session[page] = pageInk;
            }
            pageInk.Strokes.Add(simplified);
            undoPages.Add(page);

            Rebuild(page);
            // Repainting the surface clears the live preview lines now that the stroke exists in
            // the document.
            if (surface != null)
                surface.Invalidate();
        }

        void Undo()
        {
            if (viewer == null || undoPages.Count == 0)
                return;
            int page = undoPages[undoPages.Count - 1];
            undoPages.RemoveAt(undoPages.Count - 1);

            PageInk pageInk;
            if (!session.TryGetValue(page, out pageInk) || pageInk.Strokes.Count == 0)
                return;
            pageInk.Strokes.RemoveAt(pageInk.Strokes.Count - 1);
            Rebuild(page);
        }

        /// <summary>
        /// Ink annotations are drawn from their point paths rather than by referencing earlier strokes, so a
        /// stroke can only be added or removed by replacing the whole <c>/InkList</c>.
        /// </summary>
        void Rebuild(int page)
        {
            // Both callers guarantee that the page is in the session: AddStroke inserts it and
            // Undo checks for it first.
            PageInk pageInk = session[page];

            // The current annotation is found by its remembered name and removed; if none is
            // found, a fresh one is added under that same name.
            PdfAnnotationFacade existing = pageInk.Name == null ? null : AnnotationKinds.Find(viewer, page, pageInk.Name);
            if (existing != null)
                existing.Remove();

            if (pageInk.Strokes.Count == 0)
            {
                // Once the last stroke is undone, the page entry goes, so a later stroke creates a
                // new annotation with a new name and the current Style.
                session.Remove(page);
                viewer.Invalidate();
                return;
            }

            var inkList = pageInk.Strokes.Select(s => (IList<PdfPoint>)s.ToList()).ToList();
            PdfInkAnnotationFacade ink = viewer.GetDocumentFacade().Pages[page - 1]
                .AddInkAnnotation(inkList);
            // Reusing the name keeps the annotation's identity across rebuilds, which is how Find
            // locates it next time.
            ink.Name = pageInk.Name ?? AnnotationKinds.NewName(AnnotationKind.Ink);
            ink.Subject = "Drawing";
            ink.CreationDate = DateTimeOffset.Now;
            pageInk.Style.ApplyTo(ink);
            pageInk.Name = ink.Name;

            viewer.Invalidate();
            if (Committed != null)
                Committed(this, new AnnotationEventArgs(viewer, page, pageInk.Name));
        }

        /// <summary>Ramer-Douglas-Peucker: keeps corners and drops points that lie on a straight run.</summary>
        internal static PdfPoint[] Simplify(PdfPoint[] points, double tolerance)
        {
            if (points.Length < 3)
                return points;

            bool[] keep = new bool[points.Length];
            // Endpoints are always kept.
            keep[0] = keep[points.Length - 1] = true;

            // An explicit stack of index ranges replaces recursion, so call depth does not grow
            // with the stroke's length.
            var stack = new Stack<Tuple<int, int>>();
            stack.Push(Tuple.Create(0, points.Length - 1));
            while (stack.Count > 0)
            {
                Tuple<int, int> range = stack.Pop();
                int first = range.Item1;
                int last = range.Item2;

                double worst = 0;
                int worstIndex = -1;
                for (int i = first + 1; i < last; i++)
                {
                    double d = DistanceToSegment(points[i], points[first], points[last]);
                    if (d > worst) { worst = d; worstIndex = i; }
                }
                // Splits at the farthest point only when it exceeds tolerance; otherwise the
                // range's interior is dropped. With tolerance 0.5, (0,0),(1,0.2),(2,0) becomes
                // (0,0),(2,0), while (1,1) would be kept.
                if (worstIndex >= 0 && worst > tolerance)
                {
                    keep[worstIndex] = true;
                    stack.Push(Tuple.Create(first, worstIndex));
                    stack.Push(Tuple.Create(worstIndex, last));
                }
            }

            return points.Where((p, i) => keep[i]).ToArray();
        }

        static double DistanceToSegment(PdfPoint p, PdfPoint a, PdfPoint b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double lengthSquared = dx * dx + dy * dy;
            // Coinciding endpoints, as on a closed loop, fall back to the plain point distance.
            if (lengthSquared < 1e-12)
                return Math.Sqrt((p.X - a.X) * (p.X - a.X) + (p.Y - a.Y) * (p.Y - a.Y));
            // The projection is clamped to the segment: for p=(3,1), a=(0,0), b=(2,0), t=6/4=1.5
            // is clamped to 1, so the nearest point is (2,0) at distance about 1.414.
            double t = Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lengthSquared));
            double ex = a.X + t * dx - p.X, ey = a.Y + t * dy - p.Y;
            return Math.Sqrt(ex * ex + ey * ey);
        }

        // --- shared viewer plumbing ------------------------------------------

        PdfDocumentPosition PagePosition(IntPtr lParam)
        {
            // lParam is always read as surface coordinates, so callers check that hwnd is the
            // surface first.
            return ViewerHitTest.GetPagePosition(viewer, ViewerHitTest.ToViewerClient(viewer, surface.Handle, lParam));
        }

        Point PointFromLParam(IntPtr hwnd, IntPtr lParam)
        {
            // Each word is cast to short so positions left of or above the window, possible under
            // capture, come out negative: a high word of 0xFFFB gives y = -5.
            Point p = new Point((short)((long)lParam & 0xFFFF), (short)(((long)lParam >> 16) & 0xFFFF));
            if (hwnd == surface.Handle)
                return p;
            // Messages for other windows are mapped through screen coordinates into surface
            // pixels; an unknown handle is returned unchanged.
            Control owner = Control.FromChildHandle(hwnd);
            return owner == null ? p : surface.PointToClient(owner.PointToScreen(p));
        }

        bool IsInViewerForm(IntPtr hwnd)
        {
            Control owner = Control.FromChildHandle(hwnd);
            // Keys pressed in other top-level windows of the application are ignored.
            return owner != null && viewer != null && owner.FindForm() == viewer.FindForm();
        }

        void Defer(Action action)
        {
            Control target = invoker;
            // Once RemoveHook has cleared the invoker, deferred actions are dropped.
            if (target != null && !target.IsDisposed && target.IsHandleCreated)
                target.BeginInvoke(action);
        }

        void RemoveHook()
        {
            hook.Remove();
            pendingButtonUp = 0;
            invoker = null;
        }

        float PixelWidth()
        {
            // Pen width in points times the page's pixels per point, e.g. 2 pt at 1.5 gives 3 px;
            // Math.Max keeps page 0 out of the lookup before any stroke.
            return (float)(Style.Width * ViewerHitTest.PixelsPerPoint(viewer, Math.Max(1, strokePage)));
        }

        /// <summary>Repaints only the rectangle of the segment just added, padded for the pen width.</summary>
        void InvalidateSegment(Point a, Point b)
        {
            // With a 3 px pen the pad is 7, so segment (10,10)-(20,15) repaints (3,3)-(27,22).
            int pad = (int)Math.Ceiling(PixelWidth()) + 4;
            Rectangle r = Rectangle.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
            surface.Invalidate(Rectangle.Inflate(r, pad, pad));
        }

        /// <summary>Live preview of the stroke in progress, before it is committed.</summary>
        void Surface_Paint(object sender, PaintEventArgs e)
        {
            // Reads the field once, so a stroke finished mid-paint does not change the list being
            // drawn.
            List<Point> points = stroke;
            if (points == null || points.Count == 0 || viewer == null)
                return;

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            float width = PixelWidth();
            if (points.Count == 1)
            {
                // Opacity percent becomes alpha: 50% gives 127.5, which rounds to 128.
                using (SolidBrush brush = new SolidBrush(Color.FromArgb((int)Math.Round(255 * Style.OpacityPercent / 100.0), Style.Color)))
                    e.Graphics.FillEllipse(brush, points[0].X - width / 2f, points[0].Y - width / 2f, width, width);
                return;
            }
            using (Pen pen = Style.CreatePen(width))
                e.Graphics.DrawLines(pen, points.ToArray());
        }

        void Surface_MouseCaptureChanged(object sender, EventArgs e)
        {
            // Losing the capture (e.g. a dialog stealing focus) ends an in-progress stroke.
            if (stroke != null && surface != null && !surface.Capture)
                FinishStroke(now: false);
        }

        void SetCursor(Cursor cursor)
        {
            // Only the first override saves the surface's own cursor, so repeated calls do not
            // save the cross as the original.
            if (!cursorOverridden)
            {
                surfaceCursor = surface.Cursor;
                cursorOverridden = true;
            }
            surface.Cursor = cursor;
            Cursor.Current = cursor;
        }

        void RestoreCursor()
        {
            if (!cursorOverridden)
                return;
            // On a disposed surface, restoration is skipped but the override state is still reset.
            if (surface != null && !surface.IsDisposed)
                surface.Cursor = surfaceCursor;
            cursorOverridden = false;
            surfaceCursor = null;
        }

        void Viewer_DocumentClosing(object sender, PdfDocumentClosingEventArgs e)
        {
            // Stop commits any stroke in progress into the document before it closes.
            Stop();
        }

        void Viewer_Disposed(object sender, EventArgs e)
        {
            Stop();
            // The viewer was the invoker, so a hook kept for a pending button-up is removed here
            // directly.
            RemoveHook();
        }

        sealed class PageInk
        {
            /// <summary>
            /// Null until the page's first Rebuild assigns the annotation name.
            /// </summary>
            internal string Name;
            internal InkStyle Style;
            internal readonly List<PdfPoint[]> Strokes = new List<PdfPoint[]>();
        }
    }
}
