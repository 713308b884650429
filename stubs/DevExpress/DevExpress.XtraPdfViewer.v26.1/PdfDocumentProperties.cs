// Stand-in for DevExpress: the loaded file's facts and document information, as the PDF viewer shows them.
using System;
using System.IO;
using DevExpress.Pdf;

namespace DevExpress.XtraPdfViewer
{
    /// <summary>
    /// Read once, when the document is loaded or saved; later changes to the document do not show here.
    /// </summary>
    public class PdfDocumentProperties
    {
        internal PdfDocumentProperties(string filePath, PdfDocument document)
        {
            FilePath = filePath;
            FileName = Path.GetFileName(filePath);
            FileLocation = Path.GetDirectoryName(filePath);
            FileSize = new FileInfo(filePath).Length;
            Title = document.Title;
            Author = document.Author;
            Subject = document.Subject;
            Keywords = document.Keywords;
            Application = document.Creator;
            Producer = document.Producer;
            CreationDate = document.CreationDate;
            ModificationDate = document.ModDate;
            Version = VersionText(document.Version);
        }

        public string FilePath { get; }

        public string FileName { get; }

        /// <summary>The folder that holds the file.</summary>
        public string FileLocation { get; }

        /// <summary>In bytes.</summary>
        public long FileSize { get; }

        public string Title { get; }

        public string Author { get; }

        public string Subject { get; }

        public string Keywords { get; }

        /// <summary>The program that made the original document (the Creator entry).</summary>
        public string Application { get; }

        public string Producer { get; }

        public DateTimeOffset? CreationDate { get; }

        public DateTimeOffset? ModificationDate { get; }

        /// <summary>The PDF version, as "1.7"; empty when unknown.</summary>
        public string Version { get; }

        static string VersionText(PdfFileVersion version)
        {
            if (version == PdfFileVersion.Unknown)
            {
                return string.Empty;
            }
            return version == PdfFileVersion.Pdf_2_0 ? "2.0" : "1." + (version - PdfFileVersion.Pdf_1_0);
        }
    }
}
