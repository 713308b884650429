// Stand-in for DevExpress: what a save may leave as the program set it.
namespace DevExpress.Pdf
{
    public class PdfSaveOptions
    {
        /// <summary>When false, a save sets the creation date to the time of saving.</summary>
        public bool DisableCreationDateUpdate { get; set; }

        /// <summary>When false, a save sets the modification date to the time of saving.</summary>
        public bool DisableModDateUpdate { get; set; }

        /// <summary>When false and the document has no XMP packet, the packet PDFsharp builds from the Info dictionary is kept.</summary>
        public bool DisableMetadataUpdate { get; set; }
    }
}
