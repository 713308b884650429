using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraPdfViewer;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;

namespace AlroVo.Tests
{
    /// <summary>
    /// Small input PDFs for the tests, written with PDFsharp's object model (no font resolver
    /// needed): each page shows one Helvetica line, "text" followed by the page number.
    /// </summary>
    static class TestPdf
    {
        /// <summary>A fresh file path in a folder of its own under the temp folder.</summary>
        public static string TempPath(string fileName = "in.pdf")
        {
            string folder = Path.Combine(Path.GetTempPath(), "alrovo-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName);
        }

        /// <summary>Writes a PDF of letter-sized pages, each with the line "text N" in the standard font (Helvetica) at 12 pt.</summary>
        public static string Create(string path, int pages = 1, string text = "Hello", string baseFont = "Helvetica")
        {
            using (PdfDocument document = new PdfDocument())
            {
                for (int i = 1; i <= pages; i++)
                {
                    PdfPage page = document.AddPage();
                    page.Width = PdfSharp.Drawing.XUnit.FromPoint(612);
                    page.Height = PdfSharp.Drawing.XUnit.FromPoint(792);

                    PdfDictionary font = new PdfDictionary(document);
                    font.Elements.SetName("/Type", "/Font");
                    font.Elements.SetName("/Subtype", "/Type1");
                    font.Elements.SetName("/BaseFont", "/" + baseFont);
                    font.Elements.SetName("/Encoding", "/WinAnsiEncoding");
                    document.Internals.AddObject(font);
                    PdfDictionary fonts = new PdfDictionary(document);
                    fonts.Elements.SetReference("/F1", font);
                    page.Resources.Elements["/Font"] = fonts;

                    string line = text + " " + i;
                    PdfDictionary content = new PdfDictionary(document);
                    content.CreateStream(Encoding.ASCII.GetBytes("BT /F1 12 Tf 72 720 Td (" + line + ") Tj ET"));
                    document.Internals.AddObject(content);
                    page.Elements.SetReference("/Contents", content);
                }
                document.Save(path);
            }
            return path;
        }

        /// <summary>
        /// The viewer as the main window holds it: docked in a shown form, the file loaded.
        /// Dispose the viewer's FindForm() (or the viewer) when done.
        /// </summary>
        public static PdfViewer OpenInViewer(string path)
        {
            Form form = new Form { Width = 800, Height = 600, ShowInTaskbar = false };
            PdfViewer viewer = new PdfViewer { Dock = DockStyle.Fill };
            form.Controls.Add(viewer);
            form.Show();
            viewer.LoadDocument(path);
            Application.DoEvents();
            return viewer;
        }

        /// <summary>Reads a saved file back with PDFsharp, for checks independent of the program.</summary>
        public static PdfDocument Read(string path)
        {
            return PdfReader.Open(path, PdfDocumentOpenMode.Import);
        }

        /// <summary>
        /// What a page (1-based) draws: its decoded content streams, then those of the form
        /// XObjects in its resources (where flattened annotations go), joined.
        /// </summary>
        public static string PageContent(PdfDocument document, int pageNumber)
        {
            PdfPage page = document.Pages[pageNumber - 1];
            StringBuilder text = new StringBuilder();
            foreach (PdfItem item in page.Contents.Elements)
            {
                Append(text, (item is PdfReference reference ? reference.Value : item) as PdfDictionary);
            }
            PdfDictionary xObjects = page.Resources.Elements.GetDictionary("/XObject");
            foreach (string key in xObjects?.Elements.Keys ?? new string[0])
            {
                PdfDictionary form = xObjects.Elements.GetDictionary(key);
                if (form?.Elements.GetName("/Subtype") == "/Form")
                {
                    Append(text, form);
                }
            }
            return text.ToString();
        }

        static void Append(StringBuilder text, PdfDictionary stream)
        {
            if (stream?.Stream != null)
            {
                text.Append(Encoding.GetEncoding(1252).GetString(stream.Stream.UnfilteredValue)).Append('\n');
            }
        }
    }
}
