// Stand-in for DevExpress: loads a PDF into a PdfDocument and saves it, handing the PDF work on to
// PDFsharp (see PdfDocumentWriter for what a save writes).
using System;
using System.IO;

namespace DevExpress.Pdf
{
    public class PdfDocumentProcessor : IDisposable
    {
        PdfDocument document;
        PdfDocumentFacade facade;

        public PdfDocument Document
        {
            get { return document; }
        }

        /// <summary>The annotation facade over Document, the same object until another document is loaded.</summary>
        public PdfDocumentFacade DocumentFacade
        {
            get { return document == null ? null : facade ?? (facade = new PdfDocumentFacade(document)); }
        }

        /// <summary>Reads the whole document from the stream, so the stream may be closed right after.</summary>
        public void LoadDocument(Stream stream, bool detachStreamAfterLoadComplete)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                Open(copy.ToArray(), null);
            }
        }

        internal void LoadDocument(string path, string password)
        {
            Open(File.ReadAllBytes(path), password);
        }

        public void SaveDocument(string path, PdfSaveOptions options)
        {
            if (document == null)
                throw new InvalidOperationException("No document is loaded.");
            File.WriteAllBytes(path, PdfDocumentWriter.Write(document, options));
        }

        public void Dispose()
        {
            document = null;
            facade = null;
        }

        void Open(byte[] data, string password)
        {
            document = PdfDocument.Load(data, password);
            facade = null;
        }
    }
}
