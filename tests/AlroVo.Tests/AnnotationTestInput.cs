using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;
using AlroVo.Annotations;

namespace AlroVo.Tests
{
    /// <summary>
    /// The real mouse on the test's X display (xdotool), so clicks and drags reach the program's
    /// message hook the way a user's do.
    /// </summary>
    static class AnnotationTestInput
    {
        /// <summary>A page point in the page surface's client pixels.</summary>
        public static Point OnSurface(PdfViewer viewer, int page, double x, double y)
        {
            Control surface = ViewerHitTest.FindPageSurface(viewer);
            PointF client = viewer.GetClientPoint(new PdfDocumentPosition(page, new PdfPoint(x, y)));
            return surface.PointToClient(viewer.PointToScreen(Point.Round(client)));
        }

        public static void Click(PdfViewer viewer, Point surfacePoint)
        {
            MoveTo(viewer, surfacePoint);
            Xdotool("click 1");
            // A press soon after at the same spot would be a double click.
            DialogAnswerer.PumpUntil(() => false, SystemInformation.DoubleClickTime + 100);
        }

        public static void Drag(PdfViewer viewer, Point from, Point to)
        {
            MoveTo(viewer, from);
            Xdotool("mousedown 1");
            MoveTo(viewer, new Point(from.X + (to.X - from.X) / 2, from.Y + (to.Y - from.Y) / 2));
            MoveTo(viewer, to);
            Xdotool("mouseup 1");
        }

        static void MoveTo(PdfViewer viewer, Point surfacePoint)
        {
            Point screen = ViewerHitTest.FindPageSurface(viewer).PointToScreen(surfacePoint);
            Xdotool("mousemove " + screen.X + " " + screen.Y);
        }

        static void Xdotool(string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
                process.WaitForExit();
            // Lets the X events arrive and the program's deferred work run.
            DialogAnswerer.PumpUntil(() => false, 150);
        }
    }
}
