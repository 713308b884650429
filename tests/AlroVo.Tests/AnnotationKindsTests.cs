/*
 * Checks how placed objects are classified as the program's own. The first test places a picture
 * through SignaturePlacementController with one click. It then checks the single annotation on the
 * page: its type, its kind, that it is editable, its name, its size and its position. The second
 * test names a stamp or a note with a given prefix. It checks that IsEditable, Find and
 * HasEditableObjects all give the same answer for that one object.
 */
using System.Drawing;
using System.Linq;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;
using AlroVo.Annotations;
using AlroVo.Signatures;
using Xunit;

namespace AlroVo.Tests
{
    public class AnnotationKindsTests
    {
        [Fact]
        public void APictureClickedOntoAPageIsAnEditableImageStamp()
        {
            PdfViewer viewer = TestPdf.OpenInViewer(TestPdf.Create(TestPdf.TempPath()));
            try
            {
                using (SignaturePlacementController placement = new SignaturePlacementController())
                {
                    string placed = null;
                    placement.Placed += (s, e) => placed = e.AnnotationName;
                    // 200 x 100 px is 150 x 75 pt, inside the 240 pt picture box, centred on the click.
                    placement.Start(viewer, new Bitmap(200, 100), AnnotationKind.Image);
                    AnnotationTestInput.Click(viewer, AnnotationTestInput.OnSurface(viewer, 1, 300, 400));

                    PdfAnnotationFacade stamp = viewer.GetDocumentFacade().Pages[0].Annotations.Single();
                    Assert.Equal(PdfAnnotationType.RubberStamp, stamp.Type);
                    Assert.Equal(AnnotationKind.Image, AnnotationKinds.KindOf(stamp));
                    Assert.True(AnnotationKinds.IsEditable(stamp));
                    Assert.Equal(stamp.Name, placed);
                    Assert.NotNull(AnnotationKinds.Find(viewer, 1, placed));
                    Assert.InRange(stamp.Rectangle.Width, 149, 151);
                    Assert.InRange(stamp.Rectangle.Left + stamp.Rectangle.Width / 2, 299, 301);
                    // One click completes the placement, so the controller is no longer active
                    // afterwards.
                    Assert.False(placement.IsActive);
                }
            }
            finally
            {
                viewer.FindForm().Dispose();
            }
        }

        /// <summary>Only the program's prefix on the matching annotation type makes an object editable.</summary>
        [Theory]
        [InlineData(AnnotationKinds.ImagePrefix, false, true)]
        [InlineData(AnnotationKinds.SignaturePrefix, false, true)]
        [InlineData(AnnotationKinds.TextPrefix, true, true)]
        [InlineData(AnnotationKinds.ImagePrefix, true, false)]   // a note renamed like a picture
        [InlineData("Foreign-", false, false)]
        public void KindNeedsPrefixAndType(string prefix, bool note, bool editable)
        {
            PdfViewer viewer = TestPdf.OpenInViewer(TestPdf.Create(TestPdf.TempPath()));
            try
            {
                PdfPageFacade page = viewer.GetDocumentFacade().Pages[0];
                PdfRectangle rectangle = new PdfRectangle(10, 10, 60, 60);
                PdfAnnotationFacade annotation = note ? (PdfAnnotationFacade)page.AddFreeTextAnnotation(rectangle, "x")
                    : page.AddRubberStampAnnotation(rectangle, new Bitmap(4, 4));
                annotation.Name = prefix + "1";

                // The page has no other annotation, so HasEditableObjects depends only on this
                // object. In the fourth row a note carrying the picture prefix is refused, because
                // the prefix and the annotation type do not match.
                Assert.Equal(editable, AnnotationKinds.IsEditable(annotation));
                Assert.Equal(editable, AnnotationKinds.Find(viewer, 1, prefix + "1") != null);
                Assert.Equal(editable, AnnotationKinds.HasEditableObjects(viewer));
            }
            finally
            {
                viewer.FindForm().Dispose();
            }
        }
    }
}
