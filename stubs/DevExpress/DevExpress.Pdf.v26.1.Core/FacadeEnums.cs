// Stand-in for DevExpress: the annotation kinds and border styles of the annotation facade,
// written from the program's callers.
namespace DevExpress.Pdf
{
    /// <summary>The annotation's /Subtype; a subtype the program does not compare with reads as Unknown.</summary>
    public enum PdfAnnotationType
    {
        Unknown,
        FreeText,
        RubberStamp,
        Ink
    }

    /// <summary>The line style of an annotation's border (/BS /S and its /D dash pattern).</summary>
    public enum PdfBorderStyle
    {
        Solid,
        Dash,
        Dot,
        DashDot,
        DashDotDot
    }
}
