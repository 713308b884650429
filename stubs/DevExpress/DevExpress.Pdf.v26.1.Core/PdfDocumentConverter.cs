// Stand-in for DevExpress: a plain PDF/A "converter". It marks the document as the chosen level
// (pdfaid:part and pdfaid:conformance in the XMP packet, the header version the level needs) and
// reports what it finds in the document that the level forbids and that it does not mend. Its
// status is Fail only when the document cannot be written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Sharp = PdfSharp.Pdf;

namespace DevExpress.Pdf
{
    public enum PdfConversionIssueSeverity
    {
        Warning,
        Error,
    }

    public class PdfConversionIssue
    {
        internal PdfConversionIssue(PdfConversionIssueSeverity severity, string message)
        {
            Severity = severity;
            Message = message;
        }

        public PdfConversionIssueSeverity Severity { get; }

        public string Message { get; }
    }

    public class PdfConversionReport
    {
        internal PdfConversionReport(PdfConversionStatus status, IList<PdfConversionIssue> issues)
        {
            ConversionStatus = status;
            Issues = issues;
        }

        public PdfConversionStatus ConversionStatus { get; }

        public IList<PdfConversionIssue> Issues { get; }
    }

    public class PdfDocumentConverter : IDisposable
    {
        static readonly XNamespace Rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        static readonly XNamespace PdfAid = "http://www.aiim.org/pdfa/ns/id/";
        static readonly XNamespace Meta = "adobe:ns:meta/";

        readonly PdfDocumentProcessor processor = new PdfDocumentProcessor();

        public PdfDocumentConverter(string path, string password)
        {
            processor.LoadDocument(path, password);
        }

        /// <summary>Null until Convert has run.</summary>
        public PdfConversionReport ConversionReport { get; private set; }

        public bool Convert(PdfCompatibility compatibility)
        {
            PdfDocument document = processor.Document;
            List<PdfConversionIssue> issues = new List<PdfConversionIssue>();
            int part;
            switch (compatibility)
            {
                case PdfCompatibility.PdfA1b: part = 1; break;
                case PdfCompatibility.PdfA2b: part = 2; break;
                case PdfCompatibility.PdfA3b: part = 3; break;
                default:
                    ConversionReport = new PdfConversionReport(PdfConversionStatus.Fail, new[]
                    {
                        new PdfConversionIssue(PdfConversionIssueSeverity.Error, compatibility + " is not a PDF/A level."),
                    });
                    return false;
            }

            // DevExpress rewrites the document to meet the level, embedding fonts among other
            // steps; here only the XMP packet and the header version change, so whatever
            // FindIssues reports stays in the saved file.
            document.XmpRawMetadata = Mark(document, part);
            document.Version = part == 1 ? PdfFileVersion.Pdf_1_4 : PdfFileVersion.Pdf_1_7;
            FindIssues(document, part, issues);
            ConversionReport = new PdfConversionReport(issues.Count == 0 ? PdfConversionStatus.Success : PdfConversionStatus.Warning, issues);
            return true;
        }

        public void SaveDocument(string path)
        {
            processor.SaveDocument(path, new PdfSaveOptions { DisableCreationDateUpdate = true });
        }

        public void Dispose()
        {
            processor.Dispose();
        }

        /// <summary>The document's XMP packet with pdfaid:part and pdfaid:conformance="B" in place of any earlier ones.</summary>
        static byte[] Mark(PdfDocument document, int part)
        {
            XDocument xmp = null;
            if (document.Metadata != null)
            {
                try
                {
                    xmp = XDocument.Parse(document.Metadata.Data.Trim('\0', '\uFEFF', ' ', '\r', '\n', '\t'));
                }
                catch (System.Xml.XmlException)
                {
                    xmp = null;
                }
            }
            XElement rdf = xmp != null ? xmp.Descendants(Rdf + "RDF").FirstOrDefault() : null;
            if (rdf == null)
            {
                rdf = new XElement(Rdf + "RDF", new XAttribute(XNamespace.Xmlns + "rdf", Rdf.NamespaceName));
                xmp = new XDocument(new XElement(Meta + "xmpmeta", new XAttribute(XNamespace.Xmlns + "x", Meta.NamespaceName), rdf));
            }
            foreach (XElement description in rdf.Elements(Rdf + "Description").ToList())
            {
                description.Attributes().Where(a => a.Name.Namespace == PdfAid).Remove();
                description.Elements().Where(e => e.Name.Namespace == PdfAid).Remove();
                if (!description.HasElements && !description.Attributes().Any(a => !a.IsNamespaceDeclaration && a.Name != Rdf + "about"))
                    description.Remove();
            }
            rdf.Add(new XElement(Rdf + "Description",
                new XAttribute(Rdf + "about", string.Empty),
                new XAttribute(XNamespace.Xmlns + "pdfaid", PdfAid.NamespaceName),
                new XElement(PdfAid + "part", part),
                new XElement(PdfAid + "conformance", "B")));

            XElement root = xmp.Root;
            StringBuilder text = new StringBuilder();
            text.Append("<?xpacket begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>\n");
            text.Append(root.ToString());
            text.Append("\n<?xpacket end=\"w\"?>");
            return new UTF8Encoding(false).GetBytes(text.ToString());
        }

        static void FindIssues(PdfDocument document, int part, List<PdfConversionIssue> issues)
        {
            HashSet<string> reported = new HashSet<string>(StringComparer.Ordinal);
            HashSet<PdfForm> visited = new HashSet<PdfForm>();
            bool transparency = false;
            for (int i = 0; i < document.Pages.Count; i++)
            {
                FindFonts(document.Pages[i].Commands, visited, reported, issues, 0);
                if (part == 1 && !transparency && HasTransparency(document.Pages[i].SharpPage))
                {
                    transparency = true;
                    issues.Add(new PdfConversionIssue(PdfConversionIssueSeverity.Error,
                        string.Format("Page {0} uses transparency, which PDF/A-1 forbids.", i + 1)));
                }
            }

            if (document.FileAttachments.Count > 0)
            {
                if (part == 1)
                {
                    issues.Add(new PdfConversionIssue(PdfConversionIssueSeverity.Error,
                        string.Format("The document holds {0} attached file(s); PDF/A-1 forbids embedded files.", document.FileAttachments.Count)));
                }
                else if (part == 2)
                {
                    foreach (PdfFileAttachment attachment in document.FileAttachments)
                        if (PdfDocument.ReadCompatibility(PdfAPacket(attachment.Data)) == PdfACompatibility.None)
                            issues.Add(new PdfConversionIssue(PdfConversionIssueSeverity.Error,
                                string.Format("The attached file \"{0}\" is not a PDF/A file; PDF/A-2 allows only PDF/A attachments.", attachment.FileName)));
                }
            }

            if (document.OutputIntents.Count == 0)
                issues.Add(new PdfConversionIssue(PdfConversionIssueSeverity.Warning,
                    "The document has no output intent; device-dependent colours need one under PDF/A."));
        }

        static void FindFonts(PdfCommandList commands, HashSet<PdfForm> visited, HashSet<string> reported, List<PdfConversionIssue> issues, int depth)
        {
            foreach (PdfCommand command in commands)
            {
                PdfSetTextFontCommand setFont = command as PdfSetTextFontCommand;
                if (setFont != null && setFont.Font != null && !IsEmbedded(setFont.Font) && reported.Add(setFont.Font.BaseFont ?? string.Empty))
                {
                    issues.Add(new PdfConversionIssue(PdfConversionIssueSeverity.Error,
                        string.Format("The font \"{0}\" is not embedded; PDF/A requires every font to be embedded.", setFont.Font.BaseFont)));
                }
                PdfPaintXObjectCommand paint = command as PdfPaintXObjectCommand;
                PdfForm form = paint != null && depth < 8 ? paint.XObject as PdfForm : null;
                if (form != null && visited.Add(form))
                    FindFonts(form.Commands, visited, reported, issues, depth + 1);
            }
        }

        static bool IsEmbedded(PdfFont font)
        {
            if (font is PdfType3Font)
                return true;
            PdfFontDescriptor descriptor = font.FontDescriptor;
            if (descriptor == null)
                return false;
            foreach (string key in new[] { "/FontFile", "/FontFile2", "/FontFile3" })
                if (descriptor.Dictionary.Elements.ContainsKey(key))
                    return true;
            return false;
        }

        /// <summary>True when the page's graphics states or annotations use constant alpha below 1 or a soft mask.</summary>
        static bool HasTransparency(Sharp.PdfPage page)
        {
            Sharp.PdfDictionary states = SharpObjects.Dictionary(SharpObjects.Dictionary(page, "/Resources"), "/ExtGState");
            if (states != null)
            {
                foreach (string key in states.Elements.Keys)
                {
                    Sharp.PdfDictionary state = SharpObjects.Dictionary(states, key);
                    if (state == null)
                        continue;
                    string mask = SharpObjects.Name(state, "/SMask");
                    if (SharpObjects.Number(state.Elements["/CA"], 1) < 1 || SharpObjects.Number(state.Elements["/ca"], 1) < 1
                        || (state.Elements.ContainsKey("/SMask") && mask != "None"))
                        return true;
                }
            }
            Sharp.PdfArray annotations = SharpObjects.Array(page, "/Annots");
            if (annotations != null)
            {
                foreach (Sharp.PdfItem item in annotations.Elements)
                {
                    Sharp.PdfDictionary annotation = SharpObjects.Resolve(item) as Sharp.PdfDictionary;
                    if (annotation != null && SharpObjects.Number(annotation.Elements["/CA"], 1) < 1)
                        return true;
                }
            }
            return false;
        }

        /// <summary>The XMP packet of an attached PDF file, or null when it is not a PDF or has none.</summary>
        static byte[] PdfAPacket(byte[] data)
        {
            if (data == null || data.Length < 5 || Encoding.ASCII.GetString(data, 0, 5) != "%PDF-")
                return null;
            try
            {
                return PdfDocument.Load(data).XmpRawMetadata;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
