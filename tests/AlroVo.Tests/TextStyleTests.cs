/*
 * Tests TextStyle together with free-text annotations in a live viewer: a style is applied to a
 * note, read back with TextStyle.From after finding the note by name through AnnotationKinds,
 * changed, and the note removed. Other tests show that TextStyle.Load clamps stored settings and
 * drops the colour's alpha, and that From reads the font family, clamped opacity and 0..1 colour
 * channels of a note.
 */
using System.Drawing;
using System.Linq;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;
using AlroVo.Annotations;
using AlroVo.Properties;
using Xunit;

namespace AlroVo.Tests
{
    public class TextStyleTests
    {
        [Fact]
        public void ATextNoteIsPlacedRestyledAndRemoved()
        {
            PdfViewer viewer = TestPdf.OpenInViewer(TestPdf.Create(TestPdf.TempPath()));
            try
            {
                // Placed the way TextTool.Apply places it.
                PdfFreeTextAnnotationFacade note = viewer.GetDocumentFacade().Pages[0].AddFreeTextAnnotation(new PdfRectangle(72, 600, 272, 640), "Hello note");
                // A name from AnnotationKinds lets Find locate this note again later.
                note.Name = AnnotationKinds.NewName(AnnotationKind.Text);
                TextStyle first = new TextStyle { FontName = "Arial", FontSize = 18, Color = Color.FromArgb(200, 30, 40), Bold = true, OpacityPercent = 80 };
                first.ApplyTo(note);

                // Find takes a 1-based page number, so page index 0 is page 1 here.
                PdfFreeTextAnnotationFacade found = (PdfFreeTextAnnotationFacade)AnnotationKinds.Find(viewer, 1, note.Name);
                Assert.Equal("Hello note", found.Contents);
                AssertSameStyle(first, TextStyle.From(found));

                TextStyle second = new TextStyle { FontName = "Times New Roman", FontSize = 9, Color = Color.FromArgb(0, 128, 255), Italic = true, OpacityPercent = 35 };
                // The second style changes every property of the first, so each field is checked
                // for a real change.
                second.ApplyTo(found);
                PdfFreeTextAnnotationFacade restyled = (PdfFreeTextAnnotationFacade)AnnotationKinds.Find(viewer, 1, note.Name);
                AssertSameStyle(second, TextStyle.From(restyled));
                // After restyling, the note has no border and no fill colour.
                Assert.Equal(0, restyled.BorderWidth);
                Assert.Null(restyled.Color);

                restyled.Remove();
                Assert.Null(AnnotationKinds.Find(viewer, 1, note.Name));
                // With the only note removed, the viewer reports no editable objects.
                Assert.False(AnnotationKinds.HasEditableObjects(viewer));
            }
            finally
            {
                viewer.FindForm().Dispose();
            }
        }

        /// <summary>
        /// Colours are compared by ARGB value because Color equality also compares names, so equal
        /// colours could otherwise fail.
        /// </summary>
        static void AssertSameStyle(TextStyle expected, TextStyle actual)
        {
            Assert.Equal(expected.FontName, actual.FontName);
            Assert.Equal(expected.FontSize, actual.FontSize);
            Assert.Equal(expected.Color.ToArgb(), actual.Color.ToArgb());
            Assert.Equal(expected.Bold, actual.Bold);
            Assert.Equal(expected.Italic, actual.Italic);
            Assert.Equal(expected.OpacityPercent, actual.OpacityPercent);
        }

        /// <summary>Stored values are clamped to size 4..144 and opacity 10..100; the colour's alpha is dropped.</summary>
        [Theory]
        [InlineData(2f, 5, 4f, 10)]
        [InlineData(300f, 250, 144f, 100)]
        [InlineData(12f, 50, 12f, 50)]
        public void LoadClampsTheStoredStyle(float size, int opacity, float expectedSize, int expectedOpacity)
        {
            // Only these four settings are changed, inside the snapshot's scope.
            using (new SettingsSnapshot("TextFontName", "TextFontSize", "TextColor", "TextOpacity"))
            {
                // A blank font name falls back to Arial.
                Settings.Default.TextFontName = " ";
                Settings.Default.TextFontSize = size;
                Settings.Default.TextOpacity = opacity;
                // A stored alpha of 40 is dropped, so the loaded colour is fully opaque with the
                // same red, green and blue.
                Settings.Default.TextColor = Color.FromArgb(40, 10, 20, 30).ToArgb();

                TextStyle style = TextStyle.Load();

                Assert.Equal("Arial", style.FontName);
                Assert.Equal(expectedSize, style.FontSize);
                Assert.Equal(expectedOpacity, style.OpacityPercent);
                Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), style.Color.ToArgb());
            }
        }

        /// <summary>A note's font family, opacity (clamped) and 0..1 colour are read back into a style.</summary>
        [Theory]
        [InlineData("Arial,Bold", 0.05, 0.5, "Arial", 10, 128)]
        [InlineData("Verdana,BoldItalic", 1.0, 1.0, "Verdana", 100, 255)]
        [InlineData("Courier", 0.5, 0.0, "Courier", 50, 0)]
        public void FromReadsTheNoteInTheFile(string fontName, double opacity, double red, string expectedFont, int expectedOpacity, int expectedRed)
        {
            PdfViewer viewer = TestPdf.OpenInViewer(TestPdf.Create(TestPdf.TempPath()));
            try
            {
                PdfFreeTextAnnotationFacade note = viewer.GetDocumentFacade().Pages[0].AddFreeTextAnnotation(new PdfRectangle(72, 600, 272, 640), "x");
                note.FontName = fontName;
                note.Opacity = opacity;
                note.FontColor = new PdfRGBColor(red, 0, 1);

                // The note is read back through the document facade, so the values come from the
                // document rather than from the object that set them.
                TextStyle style = TextStyle.From(viewer.GetDocumentFacade().Pages[0].Annotations.OfType<PdfFreeTextAnnotationFacade>().Single());

                Assert.Equal(expectedFont, style.FontName);
                Assert.Equal(expectedOpacity, style.OpacityPercent);
                Assert.Equal(Color.FromArgb(expectedRed, 0, 255).ToArgb(), style.Color.ToArgb());
            }
            finally
            {
                viewer.FindForm().Dispose();
            }
        }
    }
}
