using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using AlroVo.Annotations;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;

namespace AlroVo.Signatures
{
    /// <summary>
    /// Places a signature or picture: a faint copy follows the pointer over the pages, and a click stamps it
    /// there as a <c>/Stamp</c> annotation at the picture's own proportions. ESC or a right-click cancels.
    /// One click places one picture; the tool then ends.
    /// </summary>
    internal sealed class SignaturePlacementController : IDisposable
    {
        const int WM_KEYDOWN = 0x0100;
        const int WM_MOUSEMOVE = 0x0200;
        const int WM_LBUTTONDOWN = 0x0201, WM_LBUTTONUP = 0x0202, WM_LBUTTONDBLCLK = 0x0203;
        const int WM_RBUTTONDOWN = 0x0204, WM_RBUTTONUP = 0x0205, WM_MBUTTONDOWN = 0x0207;

        /// <summary>
        /// The largest size a new object is given, in points: a signature fits a signature line, a
        /// picture a modest square. Either is also kept within half the page.
        /// </summary>
        static readonly SizeF SignatureBox = new SizeF(180, 72);
        static readonly SizeF ImageBox = new SizeF(240, 240);

        readonly ThreadMessageHook hook;
        Control invoker;
        int pendingButtonUp;

        PdfViewer viewer;
        Control surface;
        bool cursorOverridden;
        Cursor surfaceCursor;

        /// <summary>A copy owned here, so the caller may dispose its picture as soon as Start returns.</summary>
        Bitmap image;
        AnnotationKind kind;

        int previewPage;                             // 0 while no preview is shown
        RectangleF previewRect;                      // surface client pixels

        internal SignaturePlacementController()
        {
            hook = new ThreadMessageHook(HandleMessage);
        }

        internal bool IsActive { get { return viewer != null; } }

        internal event EventHandler<AnnotationEventArgs> Placed;
        internal event EventHandler Ended;

        internal void Start(PdfViewer target, Image picture, AnnotationKind placeAs)
        {
            if (!ReferenceEquals(target, viewer))
                Cancel();
            if (target == null || target.IsDisposed || target.PageCount <= 0 || picture == null)
            {
                Cancel();
                return;
            }

            // Starting again on the same viewer only swaps the picture.
            SetImage(new Bitmap(picture));
            kind = placeAs;
            if (viewer != null)
            {
                HidePreview();
                return;
            }

            viewer = target;
            surface = ViewerHitTest.FindPageSurface(viewer);
            if (surface != null)
                surface.Paint += Surface_Paint;
            viewer.ZoomChanged += Viewer_ViewChanged;
            viewer.ScrollPositionChanged += Viewer_ViewChanged;
            viewer.DocumentClosing += Viewer_DocumentClosing;
            viewer.Disposed += Viewer_Disposed;

            invoker = viewer;
            hook.Install();
        }

        internal void Cancel()
        {
            if (Stop() && Ended != null)
                Ended(this, EventArgs.Empty);
        }

        /// <summary>Ends the session without telling anyone; false when none was running.</summary>
        bool Stop()
        {
            if (viewer == null)
                return false;

            HidePreview();
            if (surface != null)
                surface.Paint -= Surface_Paint;
            viewer.ZoomChanged -= Viewer_ViewChanged;
            viewer.ScrollPositionChanged -= Viewer_ViewChanged;
            viewer.DocumentClosing -= Viewer_DocumentClosing;
            viewer.Disposed -= Viewer_Disposed;
            RestoreCursor();

            viewer = null;
            surface = null;
            SetImage(null);
            // While a button-up is still to be swallowed the hook must stay installed; the
            // deferred handler removes it once that message arrives.
            if (pendingButtonUp == 0)
                RemoveHook();
            return true;
        }

        public void Dispose()
        {
            Cancel();
            RemoveHook();
        }

        bool HandleMessage(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam)
        {
            switch (message)
            {
                case WM_LBUTTONUP:
                case WM_RBUTTONUP:
                    if (pendingButtonUp == message)
                    {
                        pendingButtonUp = 0;
                        // Removal is deferred so the hook is not taken out while it is dispatching
                        // this very message.
                        Defer(delegate { if (viewer == null) RemoveHook(); });
                        return true;
                    }
                    return false;

                case WM_LBUTTONDOWN:
                case WM_RBUTTONDOWN:
                case WM_MBUTTONDOWN:
                    // The awaited button-up will not come; a hook kept after the end only for it is removed.
                    if (pendingButtonUp != 0)
                        Defer(delegate { if (viewer == null) RemoveHook(); });
                    pendingButtonUp = 0;
                    break;
            }

            if (viewer == null || viewer.IsDisposed || surface == null || !surface.IsHandleCreated || image == null)
                return false;

            switch (message)
            {
                case WM_MOUSEMOVE:
                    if (hwnd == surface.Handle)
                    {
                        PdfDocumentPosition position = PagePosition(lParam);
                        if (position != null)
                        {
                            ShowPreview(position);
                            SetCursor(Cursors.Hand);
                            return true;
                        }
                    }
                    HidePreview();
                    RestoreCursor();
                    return false;

                case WM_LBUTTONDOWN:
                case WM_LBUTTONDBLCLK:
                    if (hwnd != surface.Handle)
                        return false;
                    PdfDocumentPosition click = PagePosition(lParam);
                    if (click == null)
                        return false;
                    // Worked out now, in the view the user clicked in.
                    PdfRectangle rectangle = RectangleAt(click);
                    pendingButtonUp = WM_LBUTTONUP;
                    // Deferred so the annotation is written after the hook returns, outside message
                    // dispatch.
                    Defer(delegate { Place(click.PageNumber, rectangle); });
                    return true;

                case WM_RBUTTONDOWN:
                    if (hwnd == surface.Handle)
                    {
                        // The right-up that follows would otherwise open the viewer's context
                        // menu.
                        pendingButtonUp = WM_RBUTTONUP;
                        Defer(Cancel);
                        return true;
                    }
                    return false;

                case WM_KEYDOWN:
                    if ((int)wParam == (int)Keys.Escape && IsInViewerForm(hwnd))
                    {
                        Defer(Cancel);
                        return true;
                    }
                    return false;
            }
            return false;
        }

        /// <summary>
        /// The page rectangle of the picture centred on the position, upright on screen however the page is
        /// turned, and kept inside the crop box.
        /// </summary>
        PdfRectangle RectangleAt(PdfDocumentPosition position)
        {
            PdfRectangle crop = viewer.GetPageInfo(position.PageNumber).CropBox;
            SizeF box = kind == AnnotationKind.Signature ? SignatureBox : ImageBox;
            // The picture's own size at 96 pixels per inch is 0.75 point a pixel; it is shrunk to the
            // box and to half the page, never enlarged. Example: a 600x200 signature is 450x150 pt
            // and shrinks by 0.36 to 162x54 pt.
            double width = image.Width * 0.75, height = image.Height * 0.75;
            double scale = Math.Min(1, Math.Min(box.Width / width, box.Height / height));
            scale = Math.Min(scale, Math.Min(crop.Width / 2 / width, crop.Height / 2 / height));
            width *= scale;
            height *= scale;

            // Sized in client pixels and mapped back, so a turned page still gets the picture upright.
            double ppp = ViewerHitTest.PixelsPerPoint(viewer, position.PageNumber);
            PageTransform transform = PageTransform.Create(viewer, position.PageNumber);
            PointF centre = transform.ToClient(position.Point.X, position.Point.Y);
            float w = (float)(width * ppp), h = (float)(height * ppp);
            RectangleF client = new RectangleF(centre.X - w / 2, centre.Y - h / 2, w, h);
            return PdfGeometry.ClampToCrop(transform.ToUser(client), crop);
        }

        void Place(int pageNumber, PdfRectangle rectangle)
        {
            if (viewer == null || image == null)
                return;

            PdfViewer target = viewer;
            string name;
            try
            {
                PdfRubberStampAnnotationFacade stamp = target.GetDocumentFacade().Pages[pageNumber - 1]
                    .AddRubberStampAnnotation(rectangle, image);
                stamp.Name = AnnotationKinds.NewName(kind);
                stamp.Subject = kind == AnnotationKind.Signature ? "Signature" : "Image";
                stamp.CreationDate = DateTimeOffset.Now;
                name = stamp.Name;
            }
            catch (Exception exception)
            {
                Cancel();
                MessageBox.Show(exception.Message, Application.ProductName + " - Error occurred (place)",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            target.Invalidate();
            // The swallowed click would have given the page the keyboard; it takes it here, so the
            // Delete key reaches the new selection.
            if (surface != null && surface.CanFocus)
                surface.Focus();
            // The session is over before anyone hears of the new object, so a handler may start the
            // next placement.
            Stop();
            if (Placed != null)
                Placed(this, new AnnotationEventArgs(target, pageNumber, name));
            if (Ended != null)
                Ended(this, EventArgs.Empty);
        }

        // --- preview ---------------------------------------------------------

        void ShowPreview(PdfDocumentPosition position)
        {
            RectangleF client = PageTransform.Create(viewer, position.PageNumber).ToClient(RectangleAt(position));
            // The page transform works in viewer client pixels; the preview is drawn on the surface.
            Point offset = viewer.PointToClient(surface.PointToScreen(Point.Empty));
            client.Offset(-offset.X, -offset.Y);

            if (previewPage != 0)
                InvalidatePreview();
            previewPage = position.PageNumber;
            previewRect = client;
            InvalidatePreview();
        }

        void HidePreview()
        {
            if (previewPage == 0)
                return;
            InvalidatePreview();
            previewPage = 0;
        }

        void InvalidatePreview()
        {
            if (surface != null && !surface.IsDisposed && surface.IsHandleCreated)
                surface.Invalidate(Rectangle.Inflate(Rectangle.Round(previewRect), 3, 3));
        }

        void Surface_Paint(object sender, PaintEventArgs e)
        {
            if (previewPage == 0 || image == null)
                return;

            // Drawn at 60 % so the page shows through and the picture reads as not yet placed.
            using (ImageAttributes faint = new ImageAttributes())
            {
                faint.SetColorMatrix(new ColorMatrix { Matrix33 = 0.6f });
                Rectangle bounds = Rectangle.Round(previewRect);
                e.Graphics.DrawImage(image, bounds, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, faint);
                using (Pen frame = new Pen(Color.FromArgb(0, 120, 215)) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                    e.Graphics.DrawRectangle(frame, bounds);
            }
        }

        void SetImage(Bitmap picture)
        {
            // Hidden first so the surface never paints a disposed picture.
            HidePreview();
            if (image != null)
                image.Dispose();
            image = picture;
        }

        // --- shared viewer plumbing ------------------------------------------

        PdfDocumentPosition PagePosition(IntPtr lParam)
        {
            return ViewerHitTest.GetPagePosition(viewer, ViewerHitTest.ToViewerClient(viewer, surface.Handle, lParam));
        }

        bool IsInViewerForm(IntPtr hwnd)
        {
            Control owner = Control.FromChildHandle(hwnd);
            return owner != null && viewer != null && owner.FindForm() == viewer.FindForm();
        }

        void Defer(Action action)
        {
            Control target = invoker;
            if (target != null && !target.IsDisposed && target.IsHandleCreated)
                target.BeginInvoke(action);
        }

        void RemoveHook()
        {
            hook.Remove();
            pendingButtonUp = 0;
            invoker = null;
        }

        void SetCursor(Cursor cursor)
        {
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
            if (surface != null && !surface.IsDisposed)
                surface.Cursor = surfaceCursor;
            cursorOverridden = false;
            surfaceCursor = null;
        }

        void Viewer_ViewChanged(object sender, EventArgs e)
        {
            // The preview was placed for the old view; it comes back with the next pointer move.
            HidePreview();
        }

        void Viewer_DocumentClosing(object sender, PdfDocumentClosingEventArgs e)
        {
            Cancel();
        }

        void Viewer_Disposed(object sender, EventArgs e)
        {
            Cancel();
            RemoveHook();
        }
    }
}
