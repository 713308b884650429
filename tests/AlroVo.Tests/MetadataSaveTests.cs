/*
 * Tests the save-with-metadata path end to end: a PDF is built with the test helper, loaded into a
 * viewer on a form, saved through PdfMetadataHelper.SaveWithMetadata with edited document
 * information and a target standard, then read back. The checks use the viewer's own state, the
 * file's header bytes, PdfStandardHelper.ReadCompatibility and an independent PDFsharp read of the
 * Info dictionary and the XMP packet. A second test locks the destination file to make the save
 * fail and checks that the unsaved edit survives. A third starts from a PDF/A-2b copy and saves as
 * plain PDF.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using AlroVo.Helpers;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;
using Xunit;

namespace AlroVo.Tests
{
    public class MetadataSaveTests
    {
        /// <summary>
        /// XML namespaces used to find the RDF list items, Dublin Core title and subject, and the
        /// XMP create date in the parsed packet.
        /// </summary>
        static readonly XNamespace Rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";
        static readonly XNamespace Xmp = "http://ns.adobe.com/xap/1.0/";

        /// <summary>
        /// Builds one set of edited fields shared by all tests; only the target standard and header
        /// version vary, so each test can assert against these same literals.
        /// </summary>
        static PdfDocumentMetadata Edited(PdfStandard standard, string version)
        {
            return new PdfDocumentMetadata
            {
                Title = "Quarterly report",
                Author = "Ana Ruiz",
                Subject = "Figures",
                Keywords = "sales, 2026",
                Application = "Writer",
                Producer = "PDF Studio",
                Created = new DateTimeOffset(2026, 3, 1, 9, 30, 0, TimeSpan.FromHours(1)),
                Modified = new DateTimeOffset(2026, 3, 2, 10, 0, 0, TimeSpan.FromHours(1)),
                Version = version,
                Standard = standard,
            };
        }

        /// <summary>
        /// Each case pairs a PDF/A target with the header version it needs and the compatibility
        /// the saved file must report when read back.
        /// </summary>
        [Theory]
        [InlineData((int)PdfStandard.PdfA1b, "1.4", PdfACompatibility.PdfA1b)]
        [InlineData((int)PdfStandard.PdfA2b, "1.7", PdfACompatibility.PdfA2b)]
        [InlineData((int)PdfStandard.PdfA3b, "1.7", PdfACompatibility.PdfA3b)]
        public void WritesTheInformationAndStandardAndReopensTheFile(int standard, string version, PdfACompatibility compatibility)
        {
            string input = TestPdf.Create(TestPdf.TempPath(), 3, "Report");
            // The output goes into the input's own fresh temp folder, so runs cannot collide.
            string output = Path.Combine(Path.GetDirectoryName(input), "out.pdf");
            PdfViewer viewer = TestPdf.OpenInViewer(input);
            try
            {
                // Moves off the first page so the test can see that the viewer keeps the reader's
                // place after reloading the saved file.
                viewer.CurrentPageNumber = 2;
                PdfConversionOutcome outcome = PdfMetadataHelper.SaveWithMetadata(viewer, output, Edited((PdfStandard)standard, version), PdfStandard.Normal);

                // The joined issue list becomes the failure message, so a failed conversion shows
                // why.
                Assert.True(outcome.Converted, string.Join("; ", outcome.Issues));
                // After a successful save the viewer shows the output file, with its new title and
                // modification time and the same page.
                Assert.Equal(output, viewer.DocumentFilePath);
                Assert.Equal(2, viewer.CurrentPageNumber);
                Assert.Equal("Quarterly report", viewer.DocumentProperties.Title);
                Assert.Equal(new DateTimeOffset(2026, 3, 2, 10, 0, 0, TimeSpan.FromHours(1)), viewer.DocumentProperties.ModificationDate);
            }
            finally
            {
                // Disposing the form made by OpenInViewer also disposes the docked viewer and
                // releases the file before it is read below.
                viewer.FindForm().Dispose();
            }

            // "%PDF-1.7" is exactly eight ASCII characters, so the first eight bytes hold the
            // whole header line and StartsWith checks the version the target asked for.
            Assert.StartsWith("%PDF-" + version, Encoding.ASCII.GetString(File.ReadAllBytes(output), 0, 8));
            Assert.Equal(compatibility, PdfStandardHelper.ReadCompatibility(output));
            using (PdfSharp.Pdf.PdfDocument saved = TestPdf.Read(output))
            {
                Assert.Equal(3, saved.PageCount);
                Assert.Equal("Ana Ruiz", saved.Info.Author);
                Assert.Equal("Figures", saved.Info.Subject);
                Assert.Equal("sales, 2026", saved.Info.Keywords);
                Assert.Equal("Writer", saved.Info.Creator);
                Assert.Equal("PDF Studio", saved.Info.Elements.GetString("/Producer"));
                // The XMP packet is the /Metadata stream of the document catalog; UnfilteredValue
                // gives its bytes after any decompression.
                string xmp = Encoding.UTF8.GetString(saved.Internals.Catalog.Elements.GetDictionary("/Metadata").Stream.UnfilteredValue);
                // Only the x:xmpmeta element, up to the closing xpacket instruction, is parsed, so
                // the packet wrapper and its padding stay out of the XML document.
                XDocument packet = XDocument.Parse(xmp.Substring(xmp.IndexOf("<x:xmpmeta", StringComparison.Ordinal), xmp.IndexOf("<?xpacket end", StringComparison.Ordinal) - xmp.IndexOf("<x:xmpmeta", StringComparison.Ordinal)));
                Assert.Equal("Quarterly report", packet.Descendants(Dc + "title").Single().Value);
                // The keywords text "sales, 2026" must be written as two separate dc:subject list
                // items, split at the comma and trimmed.
                Assert.Equal(new[] { "sales", "2026" }, packet.Descendants(Dc + "subject").Single().Descendants(Rdf + "li").Select(li => li.Value));
                // The creation time must keep its own +01:00 offset in ISO 8601 form rather than
                // be shifted to UTC.
                Assert.Equal("2026-03-01T09:30:00+01:00", packet.Descendants(Xmp + "CreateDate").Single().Value);
            }
        }

        [Fact]
        public void AFailedSaveLeavesTheEditedDocumentInTheViewer()
        {
            string input = TestPdf.Create(TestPdf.TempPath(), 2, "Report");
            string output = Path.Combine(Path.GetDirectoryName(input), "out.pdf");
            PdfViewer viewer = TestPdf.OpenInViewer(input);
            try
            {
                // An annotation added in memory only; it exists nowhere on disk, so losing the
                // document after a failed save would lose it.
                viewer.GetDocumentFacade().Pages[1].AddFreeTextAnnotation(new PdfRectangle(100, 500, 300, 540), "Unsaved note");

                // Another program holds the destination open, so it cannot be written.
                using (new FileStream(output, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    // The open stream with FileShare.None makes the write fail; ThrowsAny accepts
                    // IOException or any subclass that the save lets escape.
                    Assert.ThrowsAny<IOException>(() => PdfMetadataHelper.SaveWithMetadata(viewer, output, Edited(PdfStandard.Normal, "1.7"), PdfStandard.Normal));
                }

                // The viewer must still hold a document, and that document must still carry the
                // unsaved note.
                Assert.True(viewer.IsDocumentOpened);
                Assert.Equal("Unsaved note", viewer.GetDocumentFacade().Pages[1].Annotations.Single().Contents);
                // The copy given back to the viewer is kept by the program; the test removes it.
                File.Delete(viewer.DocumentFilePath);
            }
            finally
            {
                viewer.FindForm().Dispose();
            }
        }

        [Fact]
        public void GoingBackToNormalPdfRemovesThePdfAMarking()
        {
            string input = TestPdf.Create(TestPdf.TempPath(), 1, "Archive");
            string archived = Path.Combine(Path.GetDirectoryName(input), "a2b.pdf");
            string output = Path.Combine(Path.GetDirectoryName(input), "out.pdf");
            // A PDF/A-2b source is made first so there is a marking to remove.
            Assert.True(PdfStandardHelper.Convert(input, archived, PdfStandard.PdfA2b).Converted);
            PdfViewer viewer = TestPdf.OpenInViewer(archived);
            try
            {
                // The file's current standard is passed as PDF/A-2b and the target is Basic.
                PdfConversionOutcome outcome = PdfMetadataHelper.SaveWithMetadata(viewer, output, Edited(PdfStandard.Basic, "1.7"), PdfStandard.PdfA2b);

                // For this target no conversion outcome is returned, yet the file is still
                // written, as the checks after the form closes show.
                Assert.Null(outcome);
            }
            finally
            {
                viewer.FindForm().Dispose();
            }

            // The source stays PDF/A-2b; only the new output loses the marking and keeps the
            // edited title.
            Assert.Equal(PdfACompatibility.PdfA2b, PdfStandardHelper.ReadCompatibility(archived));
            Assert.Equal(PdfACompatibility.None, PdfStandardHelper.ReadCompatibility(output));
            using (PdfSharp.Pdf.PdfDocument saved = TestPdf.Read(output))
            {
                Assert.Equal("Quarterly report", saved.Info.Title);
            }
        }
    }
}
