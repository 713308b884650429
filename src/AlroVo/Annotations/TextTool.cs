using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;

namespace AlroVo.Annotations
{
    /// <summary>
    /// Click to place a text box: a small editor opens at the click (sized to the page's zoom so what you type
    /// is what you get), and committing it writes a <c>/FreeText</c> annotation that the viewer renders and
    /// re-edits directly. Clicking an existing text annotation while the tool is active opens it for editing.
    /// </summary>
    internal sealed class TextTool : IDisposable
    {
        const int WM_KEYDOWN = 0x0100;
        const int WM_MOUSEMOVE = 0x0200;
        const int WM_LBUTTONDOWN = 0x0201, WM_LBUTTONUP = 0x0202, WM_LBUTTONDBLCLK = 0x0203;
        const int WM_RBUTTONDOWN = 0x0204, WM_RBUTTONUP = 0x0205, WM_MBUTTONDOWN = 0x0207;

        readonly ThreadMessageHook hook;
        Control invoker;
        int pendingButtonUp;

        PdfViewer viewer;
        Control surface;
        bool cursorOverridden;
        Cursor surfaceCursor;

        TextEditorForm editor;
        int editPage;
        PdfPoint editAnchor;                        // top-left of the box, user space
        string editName;                            // null when the box is new
        TextStyle editStyle;

        internal TextTool()
        {
            hook = new ThreadMessageHook(HandleMessage);
            Style = TextStyle.Load();
        }

        internal TextStyle Style { get; private set; }
        internal bool IsActive { get { return viewer != null; } }
        internal bool IsEditing { get { return editor != null; } }
        internal PdfViewer Viewer { get { return viewer; } }

        internal event EventHandler Ended;
        internal event EventHandler<AnnotationEventArgs> Committed;

        internal void Start(PdfViewer target)
        {
            if (ReferenceEquals(target, viewer))
                return;
            Stop();

            if (target == null || target.IsDisposed || target.PageCount <= 0)
                return;

            viewer = target;
            surface = ViewerHitTest.FindPageSurface(viewer);
            viewer.ZoomChanged += Viewer_ViewChanged;
            viewer.ScrollPositionChanged += Viewer_ViewChanged;
            viewer.DocumentClosing += Viewer_DocumentClosing;
            viewer.Disposed += Viewer_Disposed;

            invoker = viewer;
            hook.Install();
        }

        internal void Stop()
        {
            if (viewer == null)
                return;

            // Commit, never cancel: text someone typed is not thrown away when the tool is switched off.
            CommitEditor();

            viewer.ZoomChanged -= Viewer_ViewChanged;
            viewer.ScrollPositionChanged -= Viewer_ViewChanged;
            viewer.DocumentClosing -= Viewer_DocumentClosing;
            viewer.Disposed -= Viewer_Disposed;
            RestoreCursor();

            viewer = null;
            surface = null;
            // While a button-up is still to be swallowed the hook must stay installed; the
            // deferred handler removes it once that message arrives.
            if (pendingButtonUp == 0)
                RemoveHook();

            if (Ended != null)
                Ended(this, EventArgs.Empty);
        }

        /// <summary>Commits an open editor without ending the tool.</summary>
        internal void CommitPending()
        {
            CommitEditor();
        }

        /// <summary>Opens an existing text annotation in the editor, ready to change or delete.</summary>
        internal void EditExisting(PdfViewer target, int pageNumber, string annotationName)
        {
            Start(target);
            if (viewer == null)
                return;

            // Any box already open is committed before another one is opened, so two editors never
            // exist at once.
            CommitEditor();
            PdfFreeTextAnnotationFacade text = AnnotationKinds.Find(viewer, pageNumber, annotationName) as PdfFreeTextAnnotationFacade;
            if (text == null)
                return;

            // The box is reopened at its top-left so text grows right and down from where it was.
            OpenEditor(pageNumber, new PdfPoint(text.Rectangle.Left, text.Rectangle.Top), TextStyle.From(text),
                text.Contents ?? "", annotationName);
        }

        internal void SetStyle(TextStyle style)
        {
            Style = style.Clone();
            if (editor != null)
            {
                editStyle = style.Clone();
                // The editor font is scaled by the page's current zoom so typed text shows at the
                // size it will have on the page.
                editor.SetFont(editStyle.CreateFont((float)(editStyle.FontSize * ViewerHitTest.PixelsPerPoint(viewer, editPage))),
                    editStyle.PreviewColor);
            }
        }

        public void Dispose()
        {
            Stop();
            RemoveHook();
        }

        bool HandleMessage(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam)
        {
            switch (message)
            {
                case WM_LBUTTONUP:
                case WM_RBUTTONUP:
                    // Unlike the ink tool no stroke can be running here, so any awaited button-up
                    // is swallowed.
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

            if (viewer == null || viewer.IsDisposed || surface == null || !surface.IsHandleCreated)
                return false;

            // Clicks inside the editor itself are not ours to act on.
            if (editor != null && !editor.IsDisposed &&
                (hwnd == editor.Handle || editor.Contains(Control.FromChildHandle(hwnd))))
                return false;

            switch (message)
            {
                case WM_MOUSEMOVE:
                    if (hwnd == surface.Handle && PagePosition(lParam) != null)
                    {
                        SetCursor(Cursors.IBeam);
                        return true;
                    }
                    RestoreCursor();
                    return false;

                case WM_LBUTTONDOWN:
                case WM_LBUTTONDBLCLK:
                    if (hwnd != surface.Handle)
                        return false;
                    PdfDocumentPosition click = PagePosition(lParam);
                    if (click == null)
                        return false;
                    // The matching mouse-up is swallowed so it does not reach the viewer.
                    pendingButtonUp = WM_LBUTTONUP;
                    // Deferred so the editor opens after the hook returns and after the mouse-down
                    // has been swallowed.
                    Defer(delegate { ClickAt(click); });
                    return true;

                case WM_RBUTTONDOWN:
                    if (hwnd == surface.Handle)
                    {
                        pendingButtonUp = WM_RBUTTONUP;
                        Defer(Stop);
                        return true;
                    }
                    return false;

                case WM_KEYDOWN:
                    // ESC ends the tool and commits what is typed; only for windows of the viewer's form.
                    if ((int)wParam == (int)Keys.Escape && IsInViewerForm(hwnd))
                    {
                        Defer(Stop);
                        return true;
                    }
                    return false;
            }
            return false;
        }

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

        void ClickAt(PdfDocumentPosition position)
        {
            if (viewer == null)
                return;

            // First click closes any box that is still open rather than starting another one.
            if (editor != null)
            {
                CommitEditor();
                return;
            }

            PdfAnnotationFacade existing = AnnotationEditController.HitTest(viewer, position, AnnotationKind.Text);
            if (existing != null)
            {
                // Existing text boxes are reopened instead of a new box being stacked on top of
                // them.
                EditExisting(viewer, position.PageNumber, existing.Name);
                return;
            }

            OpenEditor(position.PageNumber, position.Point, Style.Clone(), "", null);
        }

        void OpenEditor(int pageNumber, PdfPoint anchor, TextStyle style, string text, string annotationName)
        {
            editPage = pageNumber;
            editAnchor = anchor;
            editName = annotationName;
            editStyle = style;

            double ppp = ViewerHitTest.PixelsPerPoint(viewer, pageNumber);
            PointF atClient = PageTransform.Create(viewer, pageNumber).ToClient(anchor.X, anchor.Y);
            Point atScreen = viewer.PointToScreen(Point.Round(atClient));

            editor = new TextEditorForm(style.CreateFont((float)(style.FontSize * ppp)), style.PreviewColor, text);
            // Shift the form so its text insertion point sits where the annotation will be placed.
            editor.Location = new Point(atScreen.X - 3, atScreen.Y - 3);
            // Deferred so the form is not closed and disposed from inside its own event handler.
            editor.CommitRequested += (s, e) => Defer(CommitEditor);
            editor.CancelRequested += (s, e) => Defer(CancelEditor);
            editor.Show(viewer.FindForm());
            editor.FocusText();
        }

        void CancelEditor()
        {
            TextEditorForm closing = editor;
            editor = null;
            if (closing != null)
            {
                closing.Close();
                closing.Dispose();
            }
        }

        void CommitEditor()
        {
            TextEditorForm closing = editor;
            if (closing == null)
                return;

            // Cleared before closing so events raised while the form closes see no open editor and
            // do nothing.
            editor = null;
            string text = closing.EditedText;
            closing.Close();
            closing.Dispose();

            // The editor closes even when the viewer is gone; the text is then dropped.
            if (viewer == null || viewer.IsDisposed)
                return;
            try
            {
                Apply(text);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, Application.ProductName + " - Error occurred (text)",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        void Apply(string text)
        {
            // Trailing blanks and newlines are dropped so the box does not carry empty lines at
            // its foot.
            text = (text ?? "").TrimEnd();
            PdfFreeTextAnnotationFacade existing = editName == null
                ? null : AnnotationKinds.Find(viewer, editPage, editName) as PdfFreeTextAnnotationFacade;

            // Emptying an existing box deletes it; an empty new box simply leaves nothing behind.
            if (text.Length == 0)
            {
                if (existing != null)
                {
                    existing.Remove();
                    viewer.Invalidate();
                }
                return;
            }

            SizeF measured = MeasureText(text, editStyle);
            double ppp = ViewerHitTest.PixelsPerPoint(viewer, editPage);
            PageTransform transform = PageTransform.Create(viewer, editPage);
            PointF topLeftClient = transform.ToClient(editAnchor.X, editAnchor.Y);
            // The size in points is turned into client pixels at the current zoom, then mapped
            // back, so the page transform handles rotation and flipping; e.g. 100 pt at 1.5 px per
            // point spans 150 px.
            RectangleF boxClient = new RectangleF(topLeftClient.X, topLeftClient.Y,
                (float)(measured.Width * ppp), (float)(measured.Height * ppp));
            // A box that would run past the page edge is moved back inside the crop box (cut to it only when larger).
            PdfRectangle rectangle = PdfGeometry.ClampToCrop(transform.ToUser(boxClient), viewer.GetPageInfo(editPage).CropBox);

            string name;
            if (existing != null)
            {
                existing.Contents = text;
                existing.Rectangle = rectangle;
                editStyle.ApplyTo(existing);
                name = existing.Name;
            }
            else
            {
                PdfFreeTextAnnotationFacade created = viewer.GetDocumentFacade().Pages[editPage - 1]
                    .AddFreeTextAnnotation(rectangle, text);
                created.Name = AnnotationKinds.NewName(AnnotationKind.Text);
                created.Subject = "Text";
                created.CreationDate = DateTimeOffset.Now;
                editStyle.ApplyTo(created);
                name = created.Name;
            }

            viewer.Invalidate();
            if (Committed != null)
                Committed(this, new AnnotationEventArgs(viewer, editPage, name));
        }

        /// <summary>
        /// Measured at 72 dpi, so one unit is one point and the box frames the text at any zoom.
        /// The margins are generous: measuring larger only wastes a few points of page space, never undersizes the box.
        /// </summary>
        internal static SizeF MeasureText(string text, TextStyle style)
        {
            using (Bitmap sizing = new Bitmap(1, 1))
            {
                sizing.SetResolution(72, 72);
                using (Graphics g = Graphics.FromImage(sizing))
                using (Font measuring = style.CreateFont(style.FontSize))
                {
                    // A trailing blank line measures as nothing at all.
                    string toMeasure = text.EndsWith("\n") ? text + " " : text;
                    SizeF m = g.MeasureString(toMeasure, measuring, int.MaxValue, StringFormat.GenericTypographic);
                    // Example: 12 pt font, text measuring 100 by 14 gives 110 + 6 + 6 = 122 pt
                    // wide and about 15.1 + 3 + 4 = 22.1 pt high.
                    return new SizeF(m.Width * 1.10f + style.FontSize * 0.5f + 6f,
                        m.Height * 1.08f + style.FontSize * 0.25f + 4f);
                }
            }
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
            // Zooming or scrolling away from an open editor should not strand typed text on the old page.
            CommitEditor();
        }

        void Viewer_DocumentClosing(object sender, PdfDocumentClosingEventArgs e)
        {
            Stop();
        }

        void Viewer_Disposed(object sender, EventArgs e)
        {
            Stop();
            RemoveHook();
        }
    }
}
