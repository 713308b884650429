using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;

namespace AlroVo.Helpers
{
    /// <summary>
    /// Attachments of the document the viewer holds, under the PDF/A rules: PDF/A-1 takes no
    /// attachments, PDF/A-2 takes only files that are PDF/A themselves, PDF/A-3 and a normal PDF
    /// take any file. A standard this program does not set (Other) takes none, because its rules
    /// are not known here.
    /// </summary>
    internal static class PdfAttachmentHelper
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// The document the viewer holds, null when none. The viewer keeps it in its document
        /// state, which is reached by name like the Attachments pane in AttachmentPaneButtons.
        /// </summary>
        internal static PdfDocument LiveDocument(PdfViewer viewer)
        {
            if (viewer == null || !viewer.IsDocumentOpened)
            {
                return null;
            }
            var stateProp = typeof(PdfViewer).GetProperty("DocumentState", Any);
            var state = stateProp != null ? stateProp.GetValue(viewer, null) : null;
            var documentProp = state != null ? state.GetType().GetProperty("Document", Any) : null;
            return documentProp != null ? documentProp.GetValue(state, null) as PdfDocument : null;
        }

        /// <summary>
        /// The names of the held document's attachments, and whether each of them is itself a
        /// PDF/A file (true when there are none).
        /// </summary>
        internal static List<string> ReadLive(PdfViewer viewer, out bool allArePdfA)
        {
            allArePdfA = true;
            var names = new List<string>();
            var document = LiveDocument(viewer);
            if (document == null || document.FileAttachments == null)
            {
                return names;
            }
            foreach (PdfFileAttachment attachment in document.FileAttachments)
            {
                names.Add(attachment.FileName);
                if (!IsPdfA(attachment.Data))
                {
                    allArePdfA = false;
                }
            }
            return names;
        }

        /// <summary>
        /// Whether a document of the standard may take the file at path; with a null path, whether
        /// it may take any file at all. The reason is null when allowed.
        /// </summary>
        internal static bool Allows(PdfStandard standard, string path, out string reason)
        {
            reason = null;
            switch (standard)
            {
                case PdfStandard.PdfA1b:
                    reason = LocalizationHelper.TranslateText("A PDF/A-1 document cannot contain attachments.");
                    return false;
                case PdfStandard.PdfA2b:
                    if (path == null || IsPdfA(File.ReadAllBytes(path)))
                    {
                        return true;
                    }
                    reason = LocalizationHelper.TranslateText("A PDF/A-2 document can only contain attachments that are PDF/A files themselves.");
                    return false;
                case PdfStandard.Other:
                    reason = LocalizationHelper.TranslateText("This document follows a PDF/A level that this program does not set, so no files can be attached to it.");
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Whether the document's present attachments may stay when it takes the standard. Other
        /// keeps the document as it is, so it is always allowed. The blocker is null when allowed.
        /// </summary>
        internal static bool AllowsExisting(PdfStandard standard, ICollection<string> names, bool allArePdfA, out string blocker)
        {
            blocker = null;
            if (names == null || names.Count == 0)
            {
                return true;
            }
            if (standard == PdfStandard.PdfA1b)
            {
                blocker = LocalizationHelper.TranslateText("A PDF/A-1 document cannot contain attachments.");
                return false;
            }
            if (standard == PdfStandard.PdfA2b && !allArePdfA)
            {
                blocker = LocalizationHelper.TranslateText("A PDF/A-2 document can only contain attachments that are PDF/A files themselves.");
                return false;
            }
            return true;
        }

        /// <summary>The text shown after files were attached under the standard, or null.</summary>
        internal static string CaveatFor(PdfStandard standard)
        {
            if (standard != PdfStandard.PdfA3b)
            {
                return null;
            }
            return LocalizationHelper.TranslateText("In a PDF/A-3 document every attachment is an associated file. The files were attached with the relationship \"Unspecified\"; an archive that asks for a more exact relationship needs it set with another program.");
        }

        /// <summary>Attaches the files, each under its own name, as the document's last attachments.</summary>
        internal static void Add(PdfDocument document, IEnumerable<string> paths)
        {
            foreach (string path in paths)
            {
                document.FileAttachments.Add(new PdfFileAttachment
                {
                    FileName = Path.GetFileName(path),
                    Data = File.ReadAllBytes(path),
                    MimeType = MimeTypeOf(path),
                    CreationDate = File.GetCreationTime(path),
                    ModificationDate = File.GetLastWriteTime(path),
                    Relationship = PdfAssociatedFileRelationship.Unspecified
                });
            }
        }

        internal static void Delete(PdfDocument document, PdfFileAttachment attachment)
        {
            document.FileAttachments.Remove(attachment);
        }

        /// <summary>
        /// A PDF file whose current XMP metadata names a PDF/A level; anything that cannot be read
        /// as a PDF is not.
        /// </summary>
        static bool IsPdfA(byte[] data)
        {
            try
            {
                using (PdfDocumentProcessor processor = new PdfDocumentProcessor())
                {
                    processor.LoadDocument(new MemoryStream(data), true);
                    return processor.Document.PdfACompatibility != PdfACompatibility.None;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The MIME type of the common kinds of file; any other is application/octet-stream.</summary>
        static string MimeTypeOf(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".pdf": return "application/pdf";
                case ".xml": return "text/xml";
                case ".txt": return "text/plain";
                case ".csv": return "text/csv";
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                default: return "application/octet-stream";
            }
        }
    }
}
