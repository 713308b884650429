/*
 * Tests attachment handling in three parts. The first adds and deletes files on the document that
 * the viewer holds, saving after each step and then reading the saved files back with PdfSharp.
 * The other parts check which files, and which existing attachments, each PdfStandard accepts, and
 * that only PDF/A-3b gets a caveat. Each check also requires that the reason or blocker is null
 * exactly when the answer is yes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlroVo.Helpers;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;
using Xunit;

namespace AlroVo.Tests
{
    public class AttachmentTests
    {
        /// <summary>The file names in a saved document's EmbeddedFiles name tree (a flat one).</summary>
        static List<string> SavedAttachmentNames(string path)
        {
            // The EmbeddedFiles /Names array alternates a name and a file spec, so pair i's name
            // is at index 2i. Four elements yield the names at 0 and 2. A missing /Names or
            // /EmbeddedFiles entry gives an empty list.
            using (PdfSharp.Pdf.PdfDocument saved = TestPdf.Read(path))
            {
                PdfSharp.Pdf.PdfDictionary names = saved.Internals.Catalog.Elements.GetDictionary("/Names");
                PdfSharp.Pdf.PdfArray files = names?.Elements.GetDictionary("/EmbeddedFiles")?.Elements.GetArray("/Names");
                return files == null ? new List<string>()
                    : Enumerable.Range(0, files.Elements.Count / 2).Select(i => files.Elements.GetString(2 * i)).ToList();
            }
        }

        [Fact]
        public void AddsAndDeletesAttachmentsOfTheOpenDocument()
        {
            string input = TestPdf.Create(TestPdf.TempPath());
            string folder = Path.GetDirectoryName(input);
            string notes = Path.Combine(folder, "notes.txt");
            File.WriteAllText(notes, "attached text");
            // A one-page PDF next to the text file, so one attachment is a PDF and the other is
            // not.
            string report = TestPdf.Create(Path.Combine(folder, "report.pdf"), 1, "Inner");
            PdfViewer viewer = TestPdf.OpenInViewer(input);
            try
            {
                // Adding and deleting act on the document the viewer holds, and
                // viewer.SaveDocument writes whatever they changed.
                PdfDocument document = PdfAttachmentHelper.LiveDocument(viewer);
                PdfAttachmentHelper.Add(document, new[] { notes, report });
                bool allArePdfA;
                Assert.Equal(new[] { "notes.txt", "report.pdf" }, PdfAttachmentHelper.ReadLive(viewer, out allArePdfA));
                // False, since notes.txt is not a PDF and report.pdf is a plain one.
                Assert.False(allArePdfA);
                Assert.Equal("text/plain", document.FileAttachments[0].MimeType);
                // Saving before the delete gives a file to compare with the one saved after it.
                viewer.SaveDocument(Path.Combine(folder, "two.pdf"));

                // Deletes notes.txt, the first attachment, so one.pdf should keep only report.pdf.
                PdfAttachmentHelper.Delete(document, document.FileAttachments[0]);
                viewer.SaveDocument(Path.Combine(folder, "one.pdf"));
            }
            finally
            {
                viewer.FindForm().Dispose();
            }

            // The saved files are read only after the viewer's form is disposed.
            Assert.Equal(new[] { "notes.txt", "report.pdf" }, SavedAttachmentNames(Path.Combine(folder, "two.pdf")));
            Assert.Equal(new[] { "report.pdf" }, SavedAttachmentNames(Path.Combine(folder, "one.pdf")));
        }

        /// <summary>
        /// Per the rows, Normal and PDF/A-3b accept a text file. PDF/A-2b accepts only a PDF/A file
        /// or no path at all, and refuses text or a plain PDF. PDF/A-1b and Other refuse even a
        /// null path.
        /// </summary>
        [Theory]
        [InlineData((int)PdfStandard.Normal, "text", true)]
        [InlineData((int)PdfStandard.PdfA1b, null, false)]
        [InlineData((int)PdfStandard.PdfA2b, null, true)]
        [InlineData((int)PdfStandard.PdfA2b, "text", false)]
        [InlineData((int)PdfStandard.PdfA2b, "plain pdf", false)]
        [InlineData((int)PdfStandard.PdfA2b, "pdf/a", true)]
        [InlineData((int)PdfStandard.PdfA3b, "text", true)]
        [InlineData((int)PdfStandard.Other, null, false)]
        public void AllowsAFileByTheDocumentsStandard(int standard, string file, bool allowed)
        {
            string path = null;
            if (file == "text")
            {
                path = TestPdf.TempPath("a.txt");
                // The text begins like a PDF header, yet the PDF/A-2b row still expects the file
                // to be refused.
                File.WriteAllText(path, "%PDF-1.4 is not a header here");
            }
            else if (file != null)
            {
                path = TestPdf.Create(TestPdf.TempPath("a.pdf"));
                if (file == "pdf/a")
                {
                    string plain = path;
                    path = Path.Combine(Path.GetDirectoryName(plain), "a2b.pdf");
                    // Converted must be true, or the "pdf/a" row would not be testing a real
                    // PDF/A-2b file.
                    Assert.True(PdfStandardHelper.Convert(plain, path, PdfStandard.PdfA2b).Converted);
                }
            }

            string reason;
            Assert.Equal(allowed, PdfAttachmentHelper.Allows((PdfStandard)standard, path, out reason));
            Assert.Equal(allowed, reason == null);
        }

        [Theory]
        [InlineData((int)PdfStandard.PdfA1b, 0, true, true)]
        [InlineData((int)PdfStandard.PdfA1b, 1, true, false)]
        [InlineData((int)PdfStandard.PdfA2b, 1, true, true)]
        [InlineData((int)PdfStandard.PdfA2b, 1, false, false)]
        [InlineData((int)PdfStandard.PdfA3b, 1, false, true)]
        [InlineData((int)PdfStandard.Other, 1, false, true)]
        public void KeepsExistingAttachmentsOnlyWhereTheStandardAllowsThem(int standard, int count, bool allArePdfA, bool allowed)
        {
            // Only the number of names matters here, so the same name is repeated.
            string[] names = Enumerable.Repeat("file.bin", count).ToArray();

            string blocker;
            // Per the rows, PDF/A-1b keeps no attachments, PDF/A-2b keeps them only when all are
            // PDF/A, and PDF/A-3b and Other keep them regardless.
            Assert.Equal(allowed, PdfAttachmentHelper.AllowsExisting((PdfStandard)standard, names, allArePdfA, out blocker));
            Assert.Equal(allowed, blocker == null);
        }

        [Theory]
        [InlineData((int)PdfStandard.Normal, false)]
        [InlineData((int)PdfStandard.PdfA3b, true)]
        public void WarnsAboutTheRelationshipOnlyForPdfA3(int standard, bool caveat)
        {
            // Only PDF/A-3b yields a caveat text; Normal yields null.
            Assert.Equal(caveat, PdfAttachmentHelper.CaveatFor((PdfStandard)standard) != null);
        }
    }
}
