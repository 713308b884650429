/*
 * Checks that PdfFontHelper.GetFonts reports one entry per font face, with its type, encoding,
 * embedding, page count and a style taken from the base font name, for a three-page test PDF whose
 * pages all use the same Helvetica face.
 */
using System.Collections.Generic;
using AlroVo.Helpers;
using Xunit;

namespace AlroVo.Tests
{
    public class PdfFontTests
    {
        [Theory]
        [InlineData("Helvetica", "Regular")]
        [InlineData("Helvetica-Bold", "Bold")]
        [InlineData("Helvetica-Oblique", "Italic")]
        [InlineData("Helvetica-BoldOblique", "Bold Italic")]
        public void ListsTheFontsOfADocumentOncePerFace(string baseFont, string style)
        {
            // Each of the three pages gets its own font dictionary with the same base font, so the
            // single result shows that entries are grouped by face rather than by object.
            string path = TestPdf.Create(TestPdf.TempPath(), 3, "Fonts", baseFont);

            List<PdfFontInfo> fonts = PdfFontHelper.GetFonts(path);

            PdfFontInfo font = Assert.Single(fonts);
            Assert.Equal(baseFont, font.Name);
            Assert.Equal("Type 1", font.FontType);
            Assert.Equal("WinAnsi", font.Encoding);
            Assert.False(font.Embedded);
            // The one entry counts all three pages that use the face.
            Assert.Equal(3, font.PageCount);
            // The style comes from the name's suffix: "-Bold" gives Bold, "-Oblique" gives Italic,
            // "-BoldOblique" gives Bold Italic, and no suffix gives Regular.
            Assert.Equal(style, font.Style);
            Assert.Equal(baseFont, font.DisplayName);
        }
    }
}
