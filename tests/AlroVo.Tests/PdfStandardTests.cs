/*
 * Checks how PdfStandardHelper.Describe names a standard: a chosen PDF/A target is named as such,
 * Normal is always "Normal PDF", and Other falls back to the file's own PDF/A compatibility.
 */
using AlroVo.Helpers;
using DevExpress.Pdf;
using Xunit;

namespace AlroVo.Tests
{
    public class PdfStandardTests
    {
        /// <summary>
        /// The chosen standard wins over the file's own (A-2b chosen on an A-3b file reads
        /// "PDF/A-2b"); only Other uses the file's value, and with none it reads as normal PDF.
        /// </summary>
        [Theory]
        [InlineData((int)PdfStandard.PdfA1b, PdfACompatibility.None, "PDF/A-1b")]
        [InlineData((int)PdfStandard.PdfA2b, PdfACompatibility.PdfA3b, "PDF/A-2b")]
        [InlineData((int)PdfStandard.PdfA3b, PdfACompatibility.None, "PDF/A-3b")]
        [InlineData((int)PdfStandard.Normal, PdfACompatibility.PdfA2b, null)]
        [InlineData((int)PdfStandard.Other, PdfACompatibility.PdfA1a, "PDF/A-1a")]
        [InlineData((int)PdfStandard.Other, PdfACompatibility.None, null)]
        public void DescribesTheChosenStandardOrTheFilesOwn(int standard, PdfACompatibility actual, string described)
        {
            // null: the translated "Normal PDF".
            Assert.Equal(described ?? LocalizationHelper.TranslateText("Normal PDF"), PdfStandardHelper.Describe((PdfStandard)standard, actual));
        }
    }
}
