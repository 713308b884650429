/*
 * Checks two version helpers: PdfVersionHelper.Describe, which appends a year to known version
 * strings, and PdfMetadataHelper.ToFileVersion, which maps exact version numbers to the library's
 * enum.
 */
using AlroVo.Helpers;
using DevExpress.Pdf;
using Xunit;

namespace AlroVo.Tests
{
    public class PdfVersionTests
    {
        /// <summary>
        /// "PDF 1.4" keeps its prefix and gains the year; an unknown "1.8" is returned unchanged
        /// and null stays null.
        /// </summary>
        [Theory]
        [InlineData("1.7", "1.7 (2006)")]
        [InlineData("PDF 1.4", "PDF 1.4 (2001)")]
        [InlineData("1.8", "1.8")]
        [InlineData(null, null)]
        public void AddsTheYearToAKnownVersion(string version, string described)
        {
            Assert.Equal(described, PdfVersionHelper.Describe(version));
        }

        /// <summary>
        /// Surrounding spaces are trimmed, but a "PDF " prefix or an extra digit as in "1.70" gives
        /// Unknown.
        /// </summary>
        [Theory]
        [InlineData(" 1.7 ", PdfFileVersion.Pdf_1_7)]
        [InlineData("1.0", PdfFileVersion.Pdf_1_0)]
        [InlineData("PDF 1.7", PdfFileVersion.Unknown)]
        [InlineData("1.70", PdfFileVersion.Unknown)]
        [InlineData(null, PdfFileVersion.Unknown)]
        public void ReadsOnlyExactVersionNumbers(string version, PdfFileVersion expected)
        {
            Assert.Equal(expected, PdfMetadataHelper.ToFileVersion(version));
        }
    }
}
