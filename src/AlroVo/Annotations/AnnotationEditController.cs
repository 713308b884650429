/*
 * Turns mouse and key messages aimed at a PDF viewer's page surface into select, move, resize,
 * delete and text-edit actions on annotations that AnnotationKinds recognises as editable. Attach
 * subscribes to viewer events, finds the page surface and installs the thread message hook, and
 * Detach undoes all three. The selection is kept only as a page number plus an annotation name and
 * is looked up again on each use, so a removed or replaced annotation drops the selection. A drag
 * works in surface pixels on a preview rectangle that Surface_Paint draws, and only on mouse-up is
 * it converted into page space by a deferred Commit. Document changes go through Defer, so they
 * run after the current message has been handled.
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
  /// Lets the viewer host objects (signatures, images, text notes, ink) directly on the
  /// drawing surface: click to select, drag to move, drag a corner to resize, Delete to
  /// remove, Escape to deselect, and a double click on a text note to open its editor.
  ///
  /// Items are found by their annotation name prefix (see AnnotationKinds), so an
  /// annotation only becomes editable here when this program created it.
  /// </summary>
  internal sealed class AnnotationEditController : IDisposable
  {
    /// <summary>
    /// Move drags the whole rectangle; each corner value names the grabbed handle, and
    /// ResizeFromCorner keeps the opposite corner fixed.
    /// </summary>
    private enum DragKind { None, Move, TopLeft, TopRight, BottomRight, BottomLeft }

    private const int WM_KEYDOWN = 0x100;
    private const int WM_MOUSEMOVE = 0x200;
    private const int WM_LBUTTONDOWN = 0x201;
    private const int WM_LBUTTONUP = 0x202;
    private const int WM_LBUTTONDBLCLK = 0x203;

    /// <summary>
    /// HandleSize is the side of the painted square in pixels. HandleHitRadius is the tolerance
    /// used by Near, so a handle reacts inside a 15 by 15 pixel square around each corner.
    /// MinShortSidePt is in page points and is converted to pixels at the current zoom. A press
    /// becomes a drag only once the mouse moves more than DragThreshold pixels on either axis.
    /// </summary>
    private const int HandleSize = 8;
    private const int HandleHitRadius = 7;
    private const float MinShortSidePt = 8f;
    private const int DragThreshold = 2;

    private static readonly Color FrameColor = Color.FromArgb(0, 120, 215);

    private readonly ThreadMessageHook hook;
    private PdfViewer viewer;
    private Control surface;
    /// <summary>
    /// selectedName is null when nothing is selected; selectedPage is 1-based while set and reset
    /// to 0 on deselect.
    /// </summary>
    private int selectedPage;
    private string selectedName;

    private DragKind drag = DragKind.None;
    /// <summary>
    /// dragStart and dragOrigin hold the press point and the selection rectangle at the press,
    /// dragRect holds the current preview, and dragMoved becomes true once the threshold is
    /// crossed. Only a moved drag is committed.
    /// </summary>
    private Point dragStart;
    private RectangleF dragOrigin;
    private RectangleF dragRect;
    private bool dragMoved;

    /// <summary>
    /// surfaceCursor holds the surface's own cursor only while cursorOverridden is true, so
    /// RestoreCursor puts it back exactly once.
    /// </summary>
    private bool cursorOverridden;
    private Cursor surfaceCursor;

    internal event EventHandler SelectionChanged;
    internal event EventHandler<AnnotationEventArgs> TextEditRequested;

    internal AnnotationEditController()
    {
      // HandleMessage returns true for the messages this controller has acted on and false for
      // those it leaves to the viewer.
      hook = new ThreadMessageHook(HandleMessage);
    }

    internal bool HasSelection
    {
      get { return selectedName != null; }
    }

    internal PdfViewer Viewer
    {
      get { return viewer; }
    }

    /// <summary>
    /// The selected object, resolved from its page and name on every access.
    /// </summary>
    internal PdfAnnotationFacade SelectedAnnotation
    {
      get { return selectedName == null ? null : AnnotationKinds.Find(viewer, selectedPage, selectedName); }
    }

    internal AnnotationKind SelectedKind
    {
      get { return AnnotationKinds.KindOf(SelectedAnnotation); }
    }

    internal void Attach(PdfViewer target)
    {
      // Attaching the same viewer again only looks for the page surface again, because
      // EnsureSurface swaps handlers when a different surface control is found.
      if (object.ReferenceEquals(target, viewer))
      {
        EnsureSurface();
        return;
      }

      // The previous viewer is detached first, so its event handlers, hook and selection are gone
      // before the new one is wired.
      Detach();

      if (target == null || target.IsDisposed)
        return;

      viewer = target;
      viewer.ZoomChanged += Viewer_ZoomChanged;
      viewer.ScrollPositionChanged += Viewer_ScrollPositionChanged;
      viewer.CurrentPageChanged += Viewer_CurrentPageChanged;
      viewer.DocumentChanged += Viewer_DocumentChanged;
      viewer.DocumentClosing += Viewer_DocumentClosing;
      viewer.Disposed += Viewer_Disposed;

      EnsureSurface();
      // The hook is installed last; HandleMessage ignores every message until viewer and surface
      // are set.
      hook.Install();
    }

    internal void Detach()
    {
      if (viewer == null)
        return;

      // The hook goes first so no message arrives mid-teardown, and Deselect runs before
      // ReleaseSurface because it needs the surface to repaint.
      hook.Remove();
      Deselect();
      ReleaseSurface();

      viewer.ZoomChanged -= Viewer_ZoomChanged;
      viewer.ScrollPositionChanged -= Viewer_ScrollPositionChanged;
      viewer.CurrentPageChanged -= Viewer_CurrentPageChanged;
      viewer.DocumentChanged -= Viewer_DocumentChanged;
      viewer.DocumentClosing -= Viewer_DocumentClosing;
      viewer.Disposed -= Viewer_Disposed;
      viewer = null;
    }

    internal void Select(PdfViewer target, int pageNumber, string annotationName)
    {
      Attach(target);

      // A name that does not resolve to an editable annotation on that page leaves the current
      // selection unchanged.
      if (viewer == null || AnnotationKinds.Find(viewer, pageNumber, annotationName) == null)
        return;

      CancelDrag();

      // Selecting the same object again repaints but does not raise SelectionChanged.
      bool changed = selectedPage != pageNumber || selectedName != annotationName;
      selectedPage = pageNumber;
      selectedName = annotationName;
      InvalidateSurface();

      if (changed && SelectionChanged != null)
        SelectionChanged(this, EventArgs.Empty);
    }

    internal void Deselect()
    {
      // A running drag is cancelled even when nothing is selected.
      CancelDrag();

      if (selectedName == null)
        return;

      selectedName = null;
      selectedPage = 0;
      InvalidateSurface();

      if (SelectionChanged != null)
        SelectionChanged(this, EventArgs.Empty);
    }

    internal void Refresh()
    {
      InvalidateSurface();
    }

    public void Dispose()
    {
      Detach();
      hook.Dispose();
    }

    // Surface

    private void EnsureSurface()
    {
      if (viewer == null)
        return;

      // Handlers are moved only when the surface control found differs from the one in use.
      Control found = ViewerHitTest.FindPageSurface(viewer);

      if (ReferenceEquals(found, surface))
        return;

      ReleaseSurface();

      if (found == null)
        return;

      surface = found;
      surface.Paint += Surface_Paint;
      surface.MouseCaptureChanged += Surface_MouseCaptureChanged;
    }

    private void ReleaseSurface()
    {
      // The drag is cancelled and the cursor restored while the surface field is still set,
      // because both act on it.
      CancelDrag();
      RestoreCursor();

      if (surface != null)
      {
        surface.Paint -= Surface_Paint;
        surface.MouseCaptureChanged -= Surface_MouseCaptureChanged;
        surface = null;
      }
    }

    private void Surface_MouseCaptureChanged(object sender, EventArgs e)
    {
      // Capture can be taken away by another control; the drag must not keep going
      // without the mouse.
      if (drag != DragKind.None && surface != null && !surface.Capture)
      {
        drag = DragKind.None;
        InvalidateSurface();
      }
    }

    // Message interception

    private bool HandleMessage(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam)
    {
      // With no viewer, no surface, no handle or no pages, every message is passed on untouched.
      if (viewer == null || surface == null || viewer.IsDisposed || !surface.IsHandleCreated || viewer.PageCount <= 0)
        return false;

      switch (message)
      {
        case WM_KEYDOWN:
          // Key messages are checked for any window; HandleKey decides from the window that holds
          // the focus.
          return HandleKey(hwnd, (Keys)wParam.ToInt32());

        case WM_MOUSEMOVE:
          // Moving over another window restores the surface cursor so an override does not linger.
          if (hwnd != surface.Handle)
          {
            RestoreCursor();
            return false;
          }

          Point moved = PointFromLParam(lParam);

          // During a drag each move on the surface updates the preview and is reported as handled.
          if (drag != DragKind.None)
          {
            UpdateDrag(moved);
            return true;
          }

          // A null cursor means nothing editable lies under the pointer, so the surface's own
          // cursor returns and the message passes on.
          Cursor cursor = CursorAt(moved);

          if (cursor != null)
          {
            SetCursor(cursor);
            return true;
          }

          RestoreCursor();
          return false;

        case WM_LBUTTONDOWN:
          if (hwnd != surface.Handle)
            return false;

          Point point = PointFromLParam(lParam);
          // Handles are tested only when something is selected; a press on the selected object's
          // corner starts a resize without hit-testing the page.
          DragKind kind = selectedName != null ? HitHandle(point) : DragKind.None;

          if (kind == DragKind.None)
          {
            int page;
            string name;

            // A press on an empty spot clears the selection and returns false, leaving the click
            // to the viewer.
            if (!HitEditable(point, out page, out name))
            {
              Deselect();
              return false;
            }

            // Pressing an unselected editable object selects it and starts moving it in the same
            // click.
            Select(viewer, page, name);
            kind = DragKind.Move;
          }

          BeginDrag(kind, point);
          return true;

        case WM_LBUTTONDBLCLK:
          if (hwnd != surface.Handle || selectedName == null)
            return false;

          // The double click must land on the selected object's frame or handles; it is consumed
          // for every kind, but only text notes raise an edit request.
          if (HitHandle(PointFromLParam(lParam)) == DragKind.None)
            return false;

          if (SelectedKind == AnnotationKind.Text)
          {
            // The arguments are built now, so the deferred handler names this note even if the
            // selection changes before it runs.
            AnnotationEventArgs args = new AnnotationEventArgs(viewer, selectedPage, selectedName);
            Defer(delegate
            {
              EventHandler<AnnotationEventArgs> requested = TextEditRequested;

              if (requested != null)
                requested(this, args);
            });
          }

          return true;

        case WM_LBUTTONUP:
          // The release is handled for any window while a drag is active, so the drag always ends.
          if (drag != DragKind.None)
          {
            EndDrag(true);
            return true;
          }

          return false;
      }

      return false;
    }

    private bool HandleKey(IntPtr hwnd, Keys key)
    {
      if (selectedName == null)
        return false;

      if (key != Keys.Delete && key != Keys.Escape)
        return false;

      // A text box (for instance the inline editor of a text note) keeps its own keys.
      Control control = Control.FromChildHandle(hwnd);

      // Control.FromChildHandle returns null for windows that are not Windows Forms controls, so
      // such focus windows leave keys alone; only the viewer itself or controls inside it qualify.
      if (control == null || (!object.ReferenceEquals(control, viewer) && !viewer.Contains(control))
        || control is TextBoxBase || control is DevExpress.XtraEditors.BaseEdit)
        return false;

      // Escape takes effect at once; Delete is deferred so the document changes after the key
      // message is done.
      if (key == Keys.Escape)
        Deselect();
      else
        Defer(DeleteSelected);

      return true;
    }

    private void DeleteSelected()
    {
      // The annotation is fetched before Deselect, which clears the name it is looked up by.
      PdfAnnotationFacade annotation = SelectedAnnotation;

      Deselect();

      if (annotation == null)
        return;

      annotation.Remove();
      viewer.Invalidate();
    }

    /// <summary>
    /// Runs an action later on the viewer's message loop, provided the same viewer is
    /// still attached by then.
    /// </summary>
    private void Defer(Action action)
    {
      // The viewer is captured now; if another viewer is attached, or none, by the time the call
      // runs, the action is dropped.
      PdfViewer target = viewer;

      if (target == null || target.IsDisposed || !target.IsHandleCreated)
        return;

      target.BeginInvoke(new Action(delegate
      {
        if (object.ReferenceEquals(viewer, target))
          action();
      }));
    }

    // Drag & resize

    private void BeginDrag(DragKind kind, Point pt)
    {
      // If the selection has vanished no drag starts, though the caller still reports the press as
      // handled.
      RectangleF? rect = SelectedSurfaceRect();

      if (rect == null)
        return;

      drag = kind;
      dragStart = pt;
      dragOrigin = rect.Value;
      dragRect = rect.Value;
      dragMoved = false;

      // Capture keeps moves and the release coming to the surface; losing it ends the drag in
      // Surface_MouseCaptureChanged.
      surface.Capture = true;
      SetCursor(CursorFor(kind));
    }

    private void UpdateDrag(Point pt)
    {
      // With a press at (100,100), a move to (102,101) is ignored and a move to (103,100) starts
      // the drag. After that the threshold no longer applies, even if the mouse returns to the
      // start.
      if (!dragMoved && Math.Abs(pt.X - dragStart.X) <= DragThreshold && Math.Abs(pt.Y - dragStart.Y) <= DragThreshold)
        return;

      dragMoved = true;

      RectangleF target;

      if (drag == DragKind.Move)
      {
        target = dragOrigin;
        // The offset is the total distance from the press point, not the last step, so the preview
        // cannot drift from the mouse.
        target.Offset(pt.X - dragStart.X, pt.Y - dragStart.Y);
      }
      else
      {
        target = ResizeFromCorner(pt, AnnotationKinds.KeepsAspectRatio(SelectedKind));
      }

      // Repainting the union of the old and new preview erases the old frame and draws the new
      // one.
      InvalidateSurface(RectangleF.Union(dragRect, target));
      dragRect = target;
    }

    private RectangleF ResizeFromCorner(Point pt, bool keepAspect)
    {
      // The corner opposite the grabbed handle is the anchor; each candidate size is the distance
      // from it to the pointer and turns negative when the pointer crosses the anchor.
      RectangleF rect = dragOrigin;
      PointF anchor;
      float candidateWidth;
      float candidateHeight;

      switch (drag)
      {
        case DragKind.TopLeft:
          anchor = new PointF(rect.Right, rect.Bottom);
          candidateWidth = anchor.X - pt.X;
          candidateHeight = anchor.Y - pt.Y;
          break;

        case DragKind.TopRight:
          anchor = new PointF(rect.Left, rect.Bottom);
          candidateWidth = pt.X - anchor.X;
          candidateHeight = anchor.Y - pt.Y;
          break;

        case DragKind.BottomRight:
          anchor = new PointF(rect.Left, rect.Top);
          candidateWidth = pt.X - anchor.X;
          candidateHeight = pt.Y - anchor.Y;
          break;

        // The remaining value, BottomLeft, anchors at the top right corner.
        default:
          anchor = new PointF(rect.Right, rect.Top);
          candidateWidth = anchor.X - pt.X;
          candidateHeight = pt.Y - anchor.Y;
          break;
      }

      // Keep the object large enough to grab again, and non-inverted.
      float minSize = (float)(MinShortSidePt * ViewerHitTest.PixelsPerPoint(viewer, selectedPage));

      // The result is never smaller than minSize on its short side and never inverted, whatever
      // the candidates.
      float width;
      float height;

      if (keepAspect)
      {
        // The larger ratio wins, so the box follows the axis pulled further. For a 100 by 50 box
        // and candidates 150 by 60, factor is max(1.5, 1.2) = 1.5, giving 150 by 75. The second
        // Max sets a floor: with minSize 12 the factor stays at least 12/50 = 0.24.
        float factor = Math.Max(candidateWidth / rect.Width, candidateHeight / rect.Height);
        factor = Math.Max(factor, minSize / Math.Min(rect.Width, rect.Height));

        width = rect.Width * factor;
        height = rect.Height * factor;
      }
      else
      {
        // Without aspect ratio each side is clamped on its own, so a negative candidate becomes
        // minSize.
        width = Math.Max(candidateWidth, minSize);
        height = Math.Max(candidateHeight, minSize);
      }

      // The rectangle is rebuilt from the anchor so that corner stays where it was.
      switch (drag)
      {
        case DragKind.TopLeft:
          return new RectangleF(anchor.X - width, anchor.Y - height, width, height);

        case DragKind.TopRight:
          return new RectangleF(anchor.X, anchor.Y - height, width, height);

        case DragKind.BottomRight:
          return new RectangleF(anchor.X, anchor.Y, width, height);

        default:
          return new RectangleF(anchor.X - width, anchor.Y, width, height);
      }
    }

    private void EndDrag(bool commit)
    {
      if (drag == DragKind.None)
        return;

      // The result is copied before the drag state is cleared; the deferred commit uses this copy.
      bool moved = dragMoved;
      RectangleF result = dragRect;

      drag = DragKind.None;

      // Releasing capture raises MouseCaptureChanged, but with drag already None that handler does
      // nothing.
      if (surface != null && surface.Capture)
        surface.Capture = false;

      // A press without movement only repaints and changes nothing in the document.
      if (commit && moved)
        Defer(delegate { Commit(result); });
      else
        InvalidateSurface();
    }

    private void CancelDrag()
    {
      if (drag != DragKind.None)
        EndDrag(false);
    }

    private void Commit(RectangleF surfaceRect)
    {
      // The annotation is looked up again because the commit runs later; if it is gone the
      // selection is dropped.
      PdfAnnotationFacade annotation = SelectedAnnotation;

      if (annotation == null)
      {
        Deselect();
        return;
      }

      // The surface rectangle is shifted into viewer client coordinates, mapped to page user space
      // and clamped to the page crop box.
      Point offset = SurfaceOffset();
      RectangleF viewerRect = surfaceRect;
      viewerRect.Offset(offset.X, offset.Y);

      PdfRectangle target = PdfGeometry.ClampToCrop(
        PageTransform.Create(viewer, selectedPage).ToUser(viewerRect),
        viewer.GetPageInfo(selectedPage).CropBox);

      AnnotationKind kind = AnnotationKinds.KindOf(annotation);

      // Ink strokes are rebuilt, text notes rebuild their appearance after the rectangle changes,
      // and stamps only take the new rectangle.
      if (kind == AnnotationKind.Ink)
        ResizeInk((PdfInkAnnotationFacade)annotation, target);
      else
      {
        annotation.Rectangle = target;

        if (kind == AnnotationKind.Text)
          ((PdfFreeTextAnnotationFacade)annotation).RebuildAppearance();
      }

      // The viewer repaints the changed content and the surface redraws the frame from the stored
      // position.
      viewer.Invalidate();
      InvalidateSurface();
    }

    /// <summary>Scales the strokes proportionally into the new bounding box.</summary>
    private void ResizeInk(PdfInkAnnotationFacade ink, PdfRectangle target)
    {
      PdfRectangle source = ink.Rectangle;

      // When both sizes change by less than 0.01, the edit counts as a plain move and only the
      // rectangle is set.
      if (Math.Abs(source.Width - target.Width) < 0.01 && Math.Abs(source.Height - target.Height) < 0.01)
      {
        ink.Rectangle = target;
        return;
      }

      // The 0.001 floor keeps a zero-sized source from dividing by zero.
      double sx = target.Width / Math.Max(source.Width, 0.001);
      double sy = target.Height / Math.Max(source.Height, 0.001);

      // Each point keeps its offset from the source's bottom-left corner, scaled. With source Left
      // 100, target Left 300 and sx 2, a point at X 110 lands at 300 + 10 * 2 = 320.
      List<IList<PdfPoint>> strokes = ink.Inks.Select(delegate(PdfPoint[] stroke)
      {
        return (IList<PdfPoint>)stroke
          .Select(p => new PdfPoint(target.Left + (p.X - source.Left) * sx,
                                    target.Bottom + (p.Y - source.Bottom) * sy)).ToList();
      }).ToList();

      // Style, name, subject and date are read before Remove; the new annotation gets the same
      // name, so the selection still finds it.
      InkStyle style = InkStyle.From(ink);
      string name = ink.Name;
      string subject = ink.Subject;
      DateTimeOffset? created = ink.CreationDate;
      int page = selectedPage;

      ink.Remove();

      // Page numbers are 1-based, the page list is 0-based.
      PdfInkAnnotationFacade replacement = viewer.GetDocumentFacade().Pages[page - 1].AddInkAnnotation(strokes);
      replacement.Name = name;
      replacement.Subject = subject;
      replacement.CreationDate = created;
      style.ApplyTo(replacement);
    }

    /// <summary>
    /// The document-space rectangle of the selection, mapped back into surface
    /// coordinates.  Returns null when the selected object is gone.
    /// </summary>
    private RectangleF? SelectedSurfaceRect()
    {
      if (selectedName == null)
        return null;

      PdfAnnotationFacade annotation = SelectedAnnotation;

      if (annotation == null)
      {
        // The stale selection is cleared in place and SelectionChanged is deferred, so handlers
        // run outside the paint or hit test that found it gone.
        selectedName = null;
        Defer(delegate
        {
          EventHandler handler = SelectionChanged;

          if (handler != null)
            handler(this, EventArgs.Empty);
        });
        return null;
      }

      // The page rectangle is mapped to viewer client pixels and then shifted into surface
      // coordinates.
      RectangleF viewerRect = PageTransform.Create(viewer, selectedPage).ToClient(annotation.Rectangle);
      Point offset = SurfaceOffset();
      viewerRect.Offset(-offset.X, -offset.Y);

      return viewerRect;
    }

    /// <summary>Offset of the viewer's client area in the coordinates of the surface control.</summary>
    private Point SurfaceOffset()
    {
      // Adding this offset turns a surface point into a viewer client point; subtracting it turns
      // one back.
      return viewer.PointToClient(surface.PointToScreen(Point.Empty));
    }

    private DragKind HitHandle(Point pt)
    {
      // During a drag the preview rectangle is hit-tested, not the stored position.
      RectangleF? rect = drag != DragKind.None ? dragRect : SelectedSurfaceRect();

      if (rect == null)
        return DragKind.None;

      RectangleF rc = rect.Value;

      // Corners are tested before the interior in this order, so on a tiny rectangle where several
      // corners are in reach the earlier one wins; handles also react slightly outside the
      // rectangle.
      if (Near(pt, rc.Left, rc.Top)) return DragKind.TopLeft;
      if (Near(pt, rc.Right, rc.Top)) return DragKind.TopRight;
      if (Near(pt, rc.Right, rc.Bottom)) return DragKind.BottomRight;
      if (Near(pt, rc.Left, rc.Bottom)) return DragKind.BottomLeft;
      if (rc.Contains(pt)) return DragKind.Move;

      return DragKind.None;
    }

    private static bool Near(Point pt, float x, float y)
    {
      return Math.Abs(pt.X - x) <= HandleHitRadius && Math.Abs(pt.Y - y) <= HandleHitRadius;
    }

    /// <summary>
    /// Finds the topmost editable annotation under a point of the surface.
    /// </summary>
    private bool HitEditable(Point pt, out int pageNumber, out string annotationName)
    {
      pageNumber = 0;
      annotationName = null;

      Point offset = SurfaceOffset();
      PdfDocumentPosition position = ViewerHitTest.GetPagePosition(viewer, new PointF(pt.X + offset.X, pt.Y + offset.Y));

      if (position == null)
        return false;

      // AnnotationKind.None asks for any editable kind.
      PdfAnnotationFacade annotation = HitTest(viewer, position, AnnotationKind.None);

      if (annotation == null)
        return false;

      pageNumber = position.PageNumber;
      annotationName = annotation.Name;

      return true;
    }

    /// <summary>
    /// Finds the topmost object of the wanted kind under a document position.  Later
    /// annotations draw on top, hence the last match wins.
    /// </summary>
    internal static PdfAnnotationFacade HitTest(PdfViewer viewer, PdfDocumentPosition position,
      AnnotationKind onlyKind = AnnotationKind.None)
    {
      // Page y grows upward, so a hit lies between Bottom and Top; all four edges count as inside.
      return viewer.GetDocumentFacade().Pages[position.PageNumber - 1].Annotations.LastOrDefault(annotation =>
      {
        bool wanted = onlyKind == AnnotationKind.None ? AnnotationKinds.IsEditable(annotation) : AnnotationKinds.KindOf(annotation) == onlyKind;

        if (!wanted)
          return false;

        return position.Point.X >= annotation.Rectangle.Left && position.Point.X <= annotation.Rectangle.Right
          && position.Point.Y >= annotation.Rectangle.Bottom && position.Point.Y <= annotation.Rectangle.Top;
      });
    }

    // Cursor & drawing

    private Cursor CursorAt(Point pt)
    {
      // The selected object's handles are checked first, so resize cursors take precedence over
      // the move cursor.
      if (selectedName != null)
      {
        DragKind handle = HitHandle(pt);

        if (handle != DragKind.None)
          return CursorFor(handle);
      }

      int page;
      string name;

      // Any editable object shows the move cursor, selected or not.
      if (HitEditable(pt, out page, out name))
        return Cursors.SizeAll;

      return null;
    }

    private static Cursor CursorFor(DragKind kind)
    {
      switch (kind)
      {
        case DragKind.TopLeft:
        case DragKind.BottomRight:
          return Cursors.SizeNWSE;

        case DragKind.TopRight:
        case DragKind.BottomLeft:
          return Cursors.SizeNESW;

        default:
          return Cursors.SizeAll;
      }
    }

    private void SetCursor(Cursor cursor)
    {
      // The surface's own cursor is saved only on the first override, so later calls do not save
      // an override cursor.
      if (!cursorOverridden)
      {
        surfaceCursor = surface.Cursor;
        cursorOverridden = true;
      }

      surface.Cursor = cursor;
      // Cursor.Current also changes the cursor shown right away.
      Cursor.Current = cursor;
    }

    private void RestoreCursor()
    {
      if (!cursorOverridden)
        return;

      if (surface != null && !surface.IsDisposed)
        surface.Cursor = surfaceCursor;

      cursorOverridden = false;
      surfaceCursor = null;
    }

    private static Point PointFromLParam(IntPtr lParam)
    {
      // Both 16-bit halves are read as signed values, so points left of or above the window come
      // out negative.
      return new Point(unchecked((short)(long)lParam), unchecked((short)((long)lParam >> 16)));
    }

    private void Surface_Paint(object sender, PaintEventArgs e)
    {
      if (surface == null || viewer == null || viewer.PageCount <= 0)
        return;

      // During a drag the preview is drawn in place of the stored position.
      RectangleF? rect = drag != DragKind.None ? dragRect : SelectedSurfaceRect();

      if (rect == null)
        return;

      Rectangle bounds = Rectangle.Round(rect.Value);

      using (Pen frame = new Pen(FrameColor, 1f) { DashStyle = DashStyle.Dash })
      using (Pen handle = new Pen(FrameColor, 1f))
      {
        e.Graphics.DrawRectangle(frame, bounds);

        // Handles are centred on the corners and reach 4 pixels outside the frame.
        int half = HandleSize / 2;
        Point[] corners = new Point[]
        {
          new Point(bounds.Left, bounds.Top),
          new Point(bounds.Right, bounds.Top),
          new Point(bounds.Right, bounds.Bottom),
          new Point(bounds.Left, bounds.Bottom)
        };

        foreach (Point corner in corners)
        {
          Rectangle square = new Rectangle(corner.X - half, corner.Y - half, HandleSize, HandleSize);

          e.Graphics.FillRectangle(Brushes.White, square);
          e.Graphics.DrawRectangle(handle, square);
        }
      }
    }

    private void InvalidateSurface()
    {
      if (surface != null && surface.IsHandleCreated)
        surface.Invalidate();
    }

    private void InvalidateSurface(RectangleF area)
    {
      if (surface != null && surface.IsHandleCreated)
        surface.Invalidate(Rectangle.Inflate(Rectangle.Round(area), 10, 10));
    }

    // PdfViewer events

    private void Viewer_ZoomChanged(object sender, PdfZoomChangedEventArgs e)
    {
      // A zoom changes the page-to-pixel mapping, so a running drag is cancelled; scrolling only
      // repaints.
      CancelDrag();

      if (selectedName != null)
        InvalidateSurface();
    }

    private void Viewer_ScrollPositionChanged(object sender, PdfScrollPositionChangedEventArgs e)
    {
      if (selectedName != null)
        InvalidateSurface();
    }

    private void Viewer_CurrentPageChanged(object sender, PdfCurrentPageChangedEventArgs e)
    {
      if (selectedName != null)
        InvalidateSurface();
    }

    private void Viewer_DocumentChanged(object sender, PdfDocumentChangedEventArgs e)
    {
      // A new document drops the selection, and the surface is looked up again in case the control
      // changed.
      Deselect();
      EnsureSurface();
    }

    private void Viewer_DocumentClosing(object sender, PdfDocumentClosingEventArgs e)
    {
      Deselect();
    }

    private void Viewer_Disposed(object sender, EventArgs e)
    {
      // Disposing the viewer detaches the controller from it.
      Detach();
    }
  }
}
