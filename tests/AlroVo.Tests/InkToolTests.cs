/*
 * Tests the ink tool's style and stroke handling. The style is written to an ink annotation and
 * read back through Find. InkTool.Simplify is run on flattened x, y pairs with a tolerance of 0.5.
 * InkStyle.Load is checked against out-of-range settings, and InkStyle.From against each border
 * style an ink annotation can carry in a file. Each viewer's form and each changed setting is
 * restored afterwards.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;
using AlroVo.Annotations;
using AlroVo.Properties;
using Xunit;

namespace AlroVo.Tests
{
    public class InkToolTests
    {
        [Fact]
        public void TheInkStyleIsWrittenAndReadBack()
        {
            PdfViewer viewer = TestPdf.OpenInViewer(TestPdf.Create(TestPdf.TempPath()));
            try
            {
                // Written the way InkTool.Rebuild writes a page's strokes.
                PdfInkAnnotationFacade ink = viewer.GetDocumentFacade().Pages[0].AddInkAnnotation(
                    new List<IList<PdfPoint>> { new List<PdfPoint> { new PdfPoint(50, 50), new PdfPoint(60, 70) } });
                ink.Name = AnnotationKinds.NewName(AnnotationKind.Ink);
                // Each value differs from a default, so reading it back proves that it was stored.
                InkStyle style = new InkStyle { Color = Color.FromArgb(10, 200, 30), Width = 3.5f, LineStyle = InkLineStyle.Dotted, OpacityPercent = 40 };
                style.ApplyTo(ink);

                // Reading through Find by name checks the stored annotation rather than the local
                // object.
                InkStyle back = InkStyle.From((PdfInkAnnotationFacade)AnnotationKinds.Find(viewer, 1, ink.Name));
                Assert.Equal(style.Color.ToArgb(), back.Color.ToArgb());
                Assert.Equal(3.5f, back.Width);
                Assert.Equal(InkLineStyle.Dotted, back.LineStyle);
                Assert.Equal(40, back.OpacityPercent);
            }
            finally
            {
                viewer.FindForm().Dispose();
            }
        }

        /// <summary>
        /// Each array holds x, y pairs; (5, 0.4) on the chord from (0, 0) to (10, 0) lies 0.4 &lt;
        /// 0.5 away, and (5, 0.6) lies 0.6 &gt; 0.5 away.
        /// </summary>
        public static IEnumerable<object[]> SimplifyCases()
        {
            // With only two points there is nothing to drop.
            yield return new object[] { new double[] { 1, 1, 5, 5 }, new double[] { 1, 1, 5, 5 } };
            // A middle point 0.4 off the chord goes, one 0.6 off stays.
            yield return new object[] { new double[] { 0, 0, 5, 0.4, 10, 0 }, new double[] { 0, 0, 10, 0 } };
            yield return new object[] { new double[] { 0, 0, 5, 0.6, 10, 0 }, new double[] { 0, 0, 5, 0.6, 10, 0 } };
            // A closed loop keeps its far point: the distance is to the start point.
            yield return new object[] { new double[] { 0, 0, 3, 4, 0.1, 0.1, 0, 0 }, new double[] { 0, 0, 3, 4, 0, 0 } };
            // Points past the end of the chord are measured to the end, not to the line.
            yield return new object[] { new double[] { 0, 0, 20, 0, 10, 0 }, new double[] { 0, 0, 20, 0, 10, 0 } };
        }

        [Theory]
        [MemberData(nameof(SimplifyCases))]
        public void SimplifyKeepsOnlyTheCorners(double[] input, double[] expected)
        {
            // Both sides are PdfPoint arrays, compared element by element.
            Assert.Equal(Points(expected), InkTool.Simplify(Points(input), 0.5));
        }

        static PdfPoint[] Points(double[] xy)
        {
            return Enumerable.Range(0, xy.Length / 2).Select(i => new PdfPoint(xy[2 * i], xy[2 * i + 1])).ToArray();
        }

        /// <summary>Stored values are clamped to width 0.5..40 and opacity 10..100; an unknown line style is solid.</summary>
        [Theory]
        [InlineData(0.1f, 7, 5, 0.5f, (int)InkLineStyle.Solid, 10)]
        [InlineData(55f, 3, 300, 40f, (int)InkLineStyle.DashDot, 100)]
        [InlineData(2.5f, 1, 60, 2.5f, (int)InkLineStyle.Dashed, 60)]
        public void LoadClampsTheStoredStyle(float width, int lineStyle, int opacity, float expectedWidth, int expectedLine, int expectedOpacity)
        {
            // The snapshot restores the four settings when the block ends.
            using (new SettingsSnapshot("InkColor", "InkWidth", "InkLineStyle", "InkOpacity"))
            {
                // Stored with alpha 0, the colour is expected back with alpha 255, so the loaded
                // colour is opaque.
                Settings.Default.InkColor = Color.FromArgb(0, 1, 2, 3).ToArgb();
                // Rows: 0.1 rises to 0.5 and 55 falls to 40; opacity 5 rises to 10 and 300 falls
                // to 100; line style 7 becomes solid, 3 is dash-dot and 1 is dashed.
                Settings.Default.InkWidth = width;
                Settings.Default.InkLineStyle = lineStyle;
                Settings.Default.InkOpacity = opacity;

                InkStyle style = InkStyle.Load();

                Assert.Equal(Color.FromArgb(255, 1, 2, 3).ToArgb(), style.Color.ToArgb());
                Assert.Equal(expectedWidth, style.Width);
                Assert.Equal((InkLineStyle)expectedLine, style.LineStyle);
                Assert.Equal(expectedOpacity, style.OpacityPercent);
            }
        }

        /// <summary>The dash of an ink annotation in a file maps onto the four line styles.</summary>
        [Theory]
        [InlineData(PdfBorderStyle.Solid, (int)InkLineStyle.Solid)]
        [InlineData(PdfBorderStyle.Dash, (int)InkLineStyle.Dashed)]
        [InlineData(PdfBorderStyle.Dot, (int)InkLineStyle.Dotted)]
        [InlineData(PdfBorderStyle.DashDot, (int)InkLineStyle.DashDot)]
        [InlineData(PdfBorderStyle.DashDotDot, (int)InkLineStyle.DashDot)]
        public void FromMapsTheBorderStyle(PdfBorderStyle border, int expected)
        {
            PdfViewer viewer = TestPdf.OpenInViewer(TestPdf.Create(TestPdf.TempPath()));
            try
            {
                PdfInkAnnotationFacade ink = viewer.GetDocumentFacade().Pages[0].AddInkAnnotation(
                    new List<IList<PdfPoint>> { new List<PdfPoint> { new PdfPoint(50, 50), new PdfPoint(60, 70) } });
                ink.BorderStyle = border;

                // DashDotDot has no line style of its own and is expected as DashDot.
                Assert.Equal((InkLineStyle)expected, InkStyle.From(viewer.GetDocumentFacade().Pages[0].Annotations.OfType<PdfInkAnnotationFacade>().Single()).LineStyle);
            }
            finally
            {
                viewer.FindForm().Dispose();
            }
        }
    }
}
