using System;
using System.Drawing;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;

namespace AlroVo.Annotations
{
    /// <summary>
    /// The affine map from one page's points to the viewer's client pixels at the current zoom and
    /// scroll position, and its inverse. It is read from the viewer at three page points, so any
    /// rotation of the page is covered; create a new one after the view changes.
    /// </summary>
    internal sealed class PageTransform
    {
        // client = (m11 * x + m21 * y + dx, m12 * x + m22 * y + dy)
        readonly double m11, m12, m21, m22, dx, dy;
        readonly double determinant;

        PageTransform(double m11, double m12, double m21, double m22, double dx, double dy)
        {
            this.m11 = m11;
            this.m12 = m12;
            this.m21 = m21;
            this.m22 = m22;
            this.dx = dx;
            this.dy = dy;
            determinant = m11 * m22 - m12 * m21;
        }

        internal static PageTransform Create(PdfViewer viewer, int pageNumber)
        {
            // Page points 100 apart keep the viewer's rounding small against the step.
            const double step = 100;
            PointF origin = viewer.GetClientPoint(new PdfDocumentPosition(pageNumber, new PdfPoint(0, 0)));
            PointF alongX = viewer.GetClientPoint(new PdfDocumentPosition(pageNumber, new PdfPoint(step, 0)));
            PointF alongY = viewer.GetClientPoint(new PdfDocumentPosition(pageNumber, new PdfPoint(0, step)));
            return new PageTransform(
                (alongX.X - origin.X) / step, (alongX.Y - origin.Y) / step,
                (alongY.X - origin.X) / step, (alongY.Y - origin.Y) / step,
                origin.X, origin.Y);
        }

        internal PointF ToClient(double x, double y)
        {
            return new PointF((float)(m11 * x + m21 * y + dx), (float)(m12 * x + m22 * y + dy));
        }

        /// <summary>The client rectangle that holds the page rectangle (its bounds when the page is turned).</summary>
        internal RectangleF ToClient(PdfRectangle rectangle)
        {
            PointF a = ToClient(rectangle.Left, rectangle.Bottom);
            PointF b = ToClient(rectangle.Right, rectangle.Bottom);
            PointF c = ToClient(rectangle.Right, rectangle.Top);
            PointF d = ToClient(rectangle.Left, rectangle.Top);
            float left = Math.Min(Math.Min(a.X, b.X), Math.Min(c.X, d.X));
            float top = Math.Min(Math.Min(a.Y, b.Y), Math.Min(c.Y, d.Y));
            float right = Math.Max(Math.Max(a.X, b.X), Math.Max(c.X, d.X));
            float bottom = Math.Max(Math.Max(a.Y, b.Y), Math.Max(c.Y, d.Y));
            return RectangleF.FromLTRB(left, top, right, bottom);
        }

        internal PdfPoint ToUser(PointF client)
        {
            // A page drawn at no size at all has no inverse; its origin is the only answer.
            if (Math.Abs(determinant) < 1e-12)
                return new PdfPoint(0, 0);
            double cx = client.X - dx, cy = client.Y - dy;
            return new PdfPoint((m22 * cx - m21 * cy) / determinant, (m11 * cy - m12 * cx) / determinant);
        }

        /// <summary>The page rectangle that holds the client rectangle.</summary>
        internal PdfRectangle ToUser(RectangleF client)
        {
            PdfPoint a = ToUser(new PointF(client.Left, client.Top));
            PdfPoint b = ToUser(new PointF(client.Right, client.Top));
            PdfPoint c = ToUser(new PointF(client.Right, client.Bottom));
            PdfPoint d = ToUser(new PointF(client.Left, client.Bottom));
            return new PdfRectangle(
                Math.Min(Math.Min(a.X, b.X), Math.Min(c.X, d.X)),
                Math.Min(Math.Min(a.Y, b.Y), Math.Min(c.Y, d.Y)),
                Math.Max(Math.Max(a.X, b.X), Math.Max(c.X, d.X)),
                Math.Max(Math.Max(a.Y, b.Y), Math.Max(c.Y, d.Y)));
        }
    }
}
