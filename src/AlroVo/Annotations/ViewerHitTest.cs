using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;

namespace AlroVo.Annotations
{
    /// <summary>
    /// Maps between the viewer's windows and its pages: which child draws the pages, which page point lies
    /// under a pixel, and how many pixels a page point spans at the current zoom.
    /// </summary>
    internal static class ViewerHitTest
    {
        /// <summary>The viewer's child that draws the pages and receives the mouse; null when there is none.</summary>
        internal static Control FindPageSurface(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                Control found = child is PdfPageSurface ? child : FindPageSurface(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>The page and page point under a point of the viewer's client area; null off the pages.</summary>
        internal static PdfDocumentPosition GetPagePosition(PdfViewer viewer, PointF clientPoint)
        {
            if (viewer == null || viewer.IsDisposed || viewer.PageCount <= 0)
                return null;
            return viewer.GetDocumentPosition(clientPoint, true);
        }

        /// <summary>
        /// The point of a mouse message sent to <paramref name="hwnd"/> in the viewer's client area; the
        /// lParam holds x and y as signed 16-bit values in that window's client coordinates.
        /// </summary>
        internal static PointF ToViewerClient(PdfViewer viewer, IntPtr hwnd, IntPtr lParam)
        {
            Point p = new Point(unchecked((short)(long)lParam), unchecked((short)((long)lParam >> 16)));
            Control window = Control.FromHandle(hwnd);
            if (window == null || ReferenceEquals(window, viewer))
                return p;
            return viewer.PointToClient(window.PointToScreen(p));
        }

        /// <summary>Screen pixels per page point at the viewer's current zoom, whatever the page's rotation.</summary>
        internal static double PixelsPerPoint(PdfViewer viewer, int pageNumber)
        {
            if (viewer == null || viewer.IsDisposed || pageNumber < 1 || pageNumber > viewer.PageCount)
                return 1;
            // 100 points apart, so rounding in the viewer hardly shows; the distance does not
            // depend on the direction the page is turned.
            PointF a = viewer.GetClientPoint(new PdfDocumentPosition(pageNumber, new PdfPoint(0, 0)));
            PointF b = viewer.GetClientPoint(new PdfDocumentPosition(pageNumber, new PdfPoint(100, 0)));
            double distance = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
            return distance > 0 ? distance / 100 : 1;
        }
    }
}
