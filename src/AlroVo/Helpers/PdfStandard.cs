namespace AlroVo.Helpers
{
    /// <summary>
    /// The standard a document follows. None and Basic are other names of Normal, the plain PDF
    /// standard, so that a document with no standard reads as Normal wherever it is compared.
    /// </summary>
    internal enum PdfStandard
    {
        Normal = 0,
        None = Normal,
        Basic = Normal,
        PdfA1b,
        PdfA2b,
        PdfA3b,
        /// <summary>A standard that is none of the above, kept as it is.</summary>
        Other
    }
}
