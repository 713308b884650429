/*
 * Checks that a placed picture stamp or note can be moved and resized with the real mouse. Each
 * case opens a one-page test PDF in a viewer and places a 100 x 50 pt object at (100, 500). It
 * attaches an AnnotationEditController, clicks the object to select it, drags it, and then finds
 * the object again by its generated name to compare its edges. Corner row traced: grab (200, 500),
 * drop (250, 480) gives 150 x 70. A picture keeps its 2:1 ratio, so it becomes 150 x 75 and the
 * bottom is 550 - 75 = 475. A note keeps 70, so its bottom is 480.
 */
using System.Drawing;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;
using AlroVo.Annotations;
using Xunit;

namespace AlroVo.Tests
{
    public class AnnotationEditTests
    {
        /// <summary>An object 100 x 50 pt at (100, 500) is clicked, then dragged by its body or lower right corner.</summary>
        [Theory]
        [InlineData(false, 150, 525, 190, 495, 140, 470, 240, 520)] // moved 40 right, 30 down
        [InlineData(false, 200, 500, 250, 480, 100, 475, 250, 550)] // corner: 150 x 70 keeps 2:1, so 150 x 75
        [InlineData(true,  200, 500, 250, 480, 100, 480, 250, 550)]  // a note stretches freely
        public void APlacedObjectIsMovedAndResizedWithTheMouse(bool note, double grabX, double grabY, double dropX, double dropY,
            double left, double bottom, double right, double top)
        {
            PdfViewer viewer = TestPdf.OpenInViewer(TestPdf.Create(TestPdf.TempPath()));
            try
            {
                PdfPageFacade page = viewer.GetDocumentFacade().Pages[0];
                PdfRectangle placed = new PdfRectangle(100, 500, 200, 550);
                PdfAnnotationFacade annotation;
                if (note)
                {
                    PdfFreeTextAnnotationFacade text = page.AddFreeTextAnnotation(placed, "Note");
                    // Styles the note with a default TextStyle, as a note placed by the program
                    // would be.
                    new TextStyle().ApplyTo(text);
                    annotation = text;
                }
                else
                {
                    annotation = page.AddRubberStampAnnotation(placed, new Bitmap(40, 20));
                }
                annotation.Name = AnnotationKinds.NewName(note ? AnnotationKind.Text : AnnotationKind.Image);
                string name = annotation.Name;

                using (AnnotationEditController controller = new AnnotationEditController())
                {
                    controller.Attach(viewer);
                    // A single click at the centre of the placed rectangle must select the object
                    // before the drag; otherwise the drag would not edit it.
                    AnnotationTestInput.Click(viewer, AnnotationTestInput.OnSurface(viewer, 1, 150, 525));
                    Assert.True(controller.HasSelection);

                    AnnotationTestInput.Drag(viewer, AnnotationTestInput.OnSurface(viewer, 1, grabX, grabY),
                        AnnotationTestInput.OnSurface(viewer, 1, dropX, dropY));

                    PdfRectangle result = AnnotationKinds.Find(viewer, 1, name).Rectangle;
                    // One screen pixel is 0.75 pt at 100 %.
                    Assert.InRange(result.Left, left - 1.5, left + 1.5);
                    // The 1.5 pt range is two screen pixels at 100 %, which covers rounding of
                    // both the grab point and the drop point.
                    Assert.InRange(result.Bottom, bottom - 1.5, bottom + 1.5);
                    Assert.InRange(result.Right, right - 1.5, right + 1.5);
                    Assert.InRange(result.Top, top - 1.5, top + 1.5);
                }
            }
            finally
            {
                // Disposing the form that hosts the viewer runs even when an assertion fails, so
                // no window is left open for the next test.
                viewer.FindForm().Dispose();
            }
        }
    }
}
