// Stand-in for DevExpress: the arguments of the PDF viewer's events.
using System;

namespace DevExpress.XtraPdfViewer
{
    public class PdfZoomChangedEventArgs : EventArgs
    {
    }

    public class PdfScrollPositionChangedEventArgs : EventArgs
    {
    }

    public class PdfCurrentPageChangedEventArgs : EventArgs
    {
    }

    public class PdfDocumentChangedEventArgs : EventArgs
    {
    }

    public class PdfDocumentClosingEventArgs : EventArgs
    {
    }
}
