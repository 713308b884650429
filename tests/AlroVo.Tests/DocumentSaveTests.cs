/*
 * Runs Save As exactly as the ribbon does and checks the written file with PdfSharp. A plain
 * document is saved in one dialog without changes. A document holding a program-placed note asks
 * first whether to flatten it. Yes draws its text into the page content and leaves no annotation.
 * No keeps it as one annotation that stays editable in the viewer.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlroVo.Annotations;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;
using DevExpress.XtraPdfViewer.Commands;
using Xunit;

namespace AlroVo.Tests
{
    public class DocumentSaveTests
    {
        /// <summary>Save as the ribbon runs it: the command from the factory MainForm installs.</summary>
        static List<string> SaveAs(PdfViewer viewer, params string[] answers)
        {
            AnnotationCommandFactoryService.Install(viewer);
            PdfViewerCommand command = viewer.GetService<IPdfViewerCommandFactoryService>().CreateCommand(PdfViewerCommandId.SaveAsFile);
            Assert.IsType<AnnotationSaveAsCommand>(command);
            // The answers are given in dialog order, and the captions of every dialog shown are
            // returned for counting.
            using (DialogAnswerer dialogs = new DialogAnswerer(answers))
            {
                command.Execute();
                return dialogs.Captions;
            }
        }

        [Fact]
        public void SavesAnOpenedDocumentAsItIs()
        {
            string input = TestPdf.Create(TestPdf.TempPath(), 2, "Plain");
            string output = Path.Combine(Path.GetDirectoryName(input), "out.pdf");
            PdfViewer viewer = TestPdf.OpenInViewer(input);
            try
            {
                List<string> dialogs = SaveAs(viewer, output);

                // With no placed notes there is no flatten question, only the file dialog answered
                // with the output path.
                Assert.Single(dialogs);
                // After saving, the viewer points at the new file.
                Assert.Equal(output, viewer.DocumentFilePath);
                using (PdfSharp.Pdf.PdfDocument saved = TestPdf.Read(output))
                {
                    Assert.Equal(2, saved.PageCount);
                    // The text operator written for page 2 shows that the page content was kept as
                    // it was.
                    Assert.Contains("(Plain 2) Tj", TestPdf.PageContent(saved, 2));
                }
            }
            finally
            {
                viewer.FindForm().Dispose();
            }
        }

        [Theory]
        [InlineData("Yes", true)]
        [InlineData("No", false)]
        public void AsksWhetherToFlattenPlacedNotesIntoThePage(string answer, bool flattened)
        {
            string input = TestPdf.Create(TestPdf.TempPath(), 1, "Page");
            string output = Path.Combine(Path.GetDirectoryName(input), "out.pdf");
            PdfViewer viewer = TestPdf.OpenInViewer(input);
            try
            {
                // Placed as TextTool places a note.
                PdfFreeTextAnnotationFacade note = viewer.GetDocumentFacade().Pages[0]
                    .AddFreeTextAnnotation(new PdfRectangle(100, 500, 300, 540), "Signed here");
                note.Name = AnnotationKinds.NewName(AnnotationKind.Text);
                new TextStyle().ApplyTo(note);

                // The answer to the flatten question comes first and the output path second, hence
                // two dialogs.
                List<string> dialogs = SaveAs(viewer, answer, output);

                Assert.Equal(2, dialogs.Count);
                using (PdfSharp.Pdf.PdfDocument saved = TestPdf.Read(output))
                {
                    PdfSharp.Pdf.PdfArray annots = saved.Pages[0].Elements.GetArray("/Annots");
                    string content = TestPdf.PageContent(saved, 1);
                    Assert.Contains("(Page 1) Tj", content);
                    // Unflattened, the page keeps exactly one annotation in /Annots and the note's
                    // text is not in the content stream; flattened, the reverse holds.
                    Assert.Equal(!flattened, annots != null && annots.Elements.Count == 1);
                    Assert.Equal(flattened, content.Contains("Signed here"));
                }
                // The viewer's own document follows the choice as well.
                Assert.Equal(!flattened, AnnotationKinds.HasEditableObjects(viewer));
            }
            finally
            {
                viewer.FindForm().Dispose();
            }
        }
    }
}
