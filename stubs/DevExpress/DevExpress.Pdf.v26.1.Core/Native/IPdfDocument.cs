// Stand-in for DevExpress: the document members the program sets through a cast to this interface.
using System;

namespace DevExpress.Pdf.Native.Bridge
{
    public interface IPdfDocument
    {
        /// <summary>Replaces the document's XMP packet (the /Metadata stream) on the next save.</summary>
        byte[] XmpRawMetadata { get; set; }

        /// <summary>The Info dictionary's /CreationDate; null removes it.</summary>
        DateTimeOffset? CreationDate { get; set; }

        /// <summary>The Info dictionary's /ModDate; null removes it.</summary>
        DateTimeOffset? ModDate { get; set; }
    }
}
