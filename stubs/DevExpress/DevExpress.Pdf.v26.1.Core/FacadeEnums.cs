// Stand-in for DevExpress: the annotation kinds and border styles of the annotation facade,
// written from the program's callers.
namespace DevExpress.Pdf
{
    /// <summary>The annotation's /Subtype; a subtype not listed here reads as Unknown.</summary>
    public enum PdfAnnotationType
    {
        Unknown,
        Text,
        Link,
        FreeText,
        Line,
        Square,
        Circle,
        Polygon,
        PolyLine,
        Highlight,
        Underline,
        Squiggly,
        StrikeOut,
        RubberStamp,
        Caret,
        Ink,
        Popup,
        FileAttachment,
        Sound,
        Movie,
        Widget,
        Screen,
        PrinterMark,
        TrapNet,
        Watermark,
        Redact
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
