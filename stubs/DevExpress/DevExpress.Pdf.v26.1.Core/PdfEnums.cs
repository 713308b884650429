// Stand-in for DevExpress: the enums of the document model that the program names.
namespace DevExpress.Pdf
{
    public enum PdfFileVersion
    {
        Unknown,
        Pdf_1_0,
        Pdf_1_1,
        Pdf_1_2,
        Pdf_1_3,
        Pdf_1_4,
        Pdf_1_5,
        Pdf_1_6,
        Pdf_1_7,
        Pdf_2_0,
    }

    /// <summary>The PDF/A levels an XMP pdfaid entry can name.</summary>
    public enum PdfACompatibility
    {
        None,
        PdfA1a,
        PdfA1b,
        PdfA2a,
        PdfA2b,
        PdfA2u,
        PdfA3a,
        PdfA3b,
        PdfA3u,
    }

    public enum PdfCompatibility
    {
        PdfA1b,
        PdfA2b,
        PdfA3b,
    }

    public enum PdfConversionStatus
    {
        Success,
        Warning,
        Fail,
    }
}
