// Stand-in for DevExpress: a loaded PDF document, kept as a PDFsharp document that is read and
// changed in place; PdfDocumentWriter writes it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using DevExpress.Pdf.Native.Bridge;
using Sharp = PdfSharp.Pdf;
using SharpIO = PdfSharp.Pdf.IO;

namespace DevExpress.Pdf
{
    public class PdfDocument : IPdfDocument
    {
        readonly List<PdfPage> pages = new List<PdfPage>();
        readonly Dictionary<Sharp.PdfDictionary, PdfForm> forms = new Dictionary<Sharp.PdfDictionary, PdfForm>();
        readonly Dictionary<Sharp.PdfDictionary, PdfFont> fonts = new Dictionary<Sharp.PdfDictionary, PdfFont>();
        readonly List<PdfOutputIntent> outputIntents;
        readonly List<PdfFileAttachment> fileAttachments;
        PdfFileVersion version;
        byte[] xmp;

        PdfDocument(Sharp.PdfDocument sharpDocument, string originalModDate)
        {
            SharpDocument = sharpDocument;
            // PDFsharp stamps the time of opening as the modification date; the file's own date
            // (or its absence) is put back.
            if (originalModDate == null)
                Info.Elements.Remove("/ModDate");
            else
                Info.Elements.SetString("/ModDate", originalModDate);

            for (int i = 0; i < sharpDocument.Pages.Count; i++)
                pages.Add(new PdfPage(this, sharpDocument.Pages[i]));
            // The catalog's /Version overrides the header when it names a later version.
            int number = sharpDocument.Version;
            double catalogVersion;
            if (double.TryParse(Catalog.Elements.GetName("/Version").TrimStart('/'), NumberStyles.Float, CultureInfo.InvariantCulture, out catalogVersion))
                number = Math.Max(number, (int)Math.Round(catalogVersion * 10));
            version = ToFileVersion(number);
            Sharp.PdfDictionary metadata = Catalog.Elements.GetDictionary("/Metadata");
            xmp = metadata != null ? SharpObjects.StreamData(metadata) : null;
            outputIntents = PdfOutputIntent.Read(Catalog);
            fileAttachments = PdfFileAttachment.Read(Catalog);
        }

        internal static PdfDocument Load(byte[] data, string password = null)
        {
            string modDate;
            using (Sharp.PdfDocument information = SharpIO.PdfReader.Open(new MemoryStream(data), password, SharpIO.PdfDocumentOpenMode.InformationOnly))
                modDate = information.Info.Elements.ContainsKey("/ModDate") ? information.Info.Elements.GetString("/ModDate") : null;
            Sharp.PdfDocument document = SharpIO.PdfReader.Open(new MemoryStream(data), password, SharpIO.PdfDocumentOpenMode.Modify);
            return new PdfDocument(document, modDate);
        }

        /// <summary>The PDFsharp document this stands for; the annotation facade works on it.</summary>
        internal Sharp.PdfDocument SharpDocument { get; }

        internal Sharp.Advanced.PdfCatalog Catalog
        {
            get { return SharpDocument.Internals.Catalog; }
        }

        internal Sharp.PdfDocumentInformation Info
        {
            get { return SharpDocument.Info; }
        }

        /// <summary>The version set through the setter, written into the file header on save.</summary>
        internal bool VersionChanged { get; private set; }

        public IList<PdfPage> Pages
        {
            get { return pages; }
        }

        public string Title
        {
            get { return GetText("/Title"); }
            set { SetText("/Title", value); }
        }

        public string Author
        {
            get { return GetText("/Author"); }
            set { SetText("/Author", value); }
        }

        public string Subject
        {
            get { return GetText("/Subject"); }
            set { SetText("/Subject", value); }
        }

        public string Keywords
        {
            get { return GetText("/Keywords"); }
            set { SetText("/Keywords", value); }
        }

        public string Creator
        {
            get { return GetText("/Creator"); }
            set { SetText("/Creator", value); }
        }

        public string Producer
        {
            get { return GetText("/Producer"); }
            set { SetText("/Producer", value); }
        }

        public DateTimeOffset? CreationDate
        {
            get { return SharpObjects.ParseDate(GetText("/CreationDate")); }
            set { SetText("/CreationDate", value.HasValue ? SharpObjects.FormatDate(value.Value) : null); }
        }

        public DateTimeOffset? ModDate
        {
            get { return SharpObjects.ParseDate(GetText("/ModDate")); }
            set { SetText("/ModDate", value.HasValue ? SharpObjects.FormatDate(value.Value) : null); }
        }

        /// <summary>The header version; the setter (reached by the program through reflection) changes the version written.</summary>
        public PdfFileVersion Version
        {
            get
            {
                return version;
            }
            internal set
            {
                if (value == PdfFileVersion.Unknown)
                    throw new ArgumentOutOfRangeException(nameof(value));
                version = value;
                VersionChanged = true;
                int number = ToNumber(value);
                // PDFsharp takes 1.2 to 2.0; the header is written from this property either way.
                if (number >= 12)
                    SharpDocument.Version = number;
            }
        }

        /// <summary>The XMP packet, or null when the document has none.</summary>
        public PdfMetadata Metadata
        {
            get { return xmp == null ? null : new PdfMetadata(xmp); }
        }

        /// <summary>The XMP packet as bytes; setting it replaces the document's /Metadata stream.</summary>
        public byte[] XmpRawMetadata
        {
            get { return xmp; }
            set { xmp = value; }
        }

        public IList<PdfOutputIntent> OutputIntents
        {
            get { return outputIntents; }
        }

        /// <summary>The PDF/A level named by the XMP pdfaid:part and pdfaid:conformance entries.</summary>
        public PdfACompatibility PdfACompatibility
        {
            get { return ReadCompatibility(xmp); }
        }

        /// <summary>The embedded files of the /EmbeddedFiles name tree; a save writes the list as it then stands.</summary>
        public IList<PdfFileAttachment> FileAttachments
        {
            get { return fileAttachments; }
        }

        internal PdfForm GetForm(Sharp.PdfDictionary dictionary)
        {
            PdfForm form;
            if (!forms.TryGetValue(dictionary, out form))
            {
                form = new PdfForm(this, dictionary);
                forms.Add(dictionary, form);
            }
            return form;
        }

        internal PdfFont GetFont(Sharp.PdfDictionary dictionary)
        {
            PdfFont font;
            if (!fonts.TryGetValue(dictionary, out font))
            {
                font = PdfFont.Create(dictionary);
                fonts.Add(dictionary, font);
            }
            return font;
        }

        internal static PdfACompatibility ReadCompatibility(byte[] packet)
        {
            if (packet == null)
                return PdfACompatibility.None;
            string text = Encoding.UTF8.GetString(packet);
            string part = XmpValue(text, "part");
            string conformance = XmpValue(text, "conformance");
            if (string.IsNullOrEmpty(part))
                return PdfACompatibility.None;
            PdfACompatibility result;
            string name = "PdfA" + part + (conformance ?? string.Empty).ToLowerInvariant();
            if (Enum.TryParse(name, false, out result) && result != PdfACompatibility.None)
                return result;
            return PdfACompatibility.None;
        }

        /// <summary>Reads pdfaid:name written either as an attribute or as an element.</summary>
        static string XmpValue(string text, string name)
        {
            Match match = Regex.Match(text, @"pdfaid:" + name + @"\s*=\s*[""']([^""']*)[""']");
            if (!match.Success)
                match = Regex.Match(text, @"<pdfaid:" + name + @">\s*([^<]*?)\s*</pdfaid:" + name + ">");
            return match.Success ? match.Groups[1].Value.Trim() : null;
        }

        internal static int ToNumber(PdfFileVersion value)
        {
            return value == PdfFileVersion.Pdf_2_0 ? 20 : 10 + (int)value - (int)PdfFileVersion.Pdf_1_0;
        }

        static PdfFileVersion ToFileVersion(int number)
        {
            if (number == 20)
                return PdfFileVersion.Pdf_2_0;
            if (number >= 10 && number <= 17)
                return PdfFileVersion.Pdf_1_0 + (number - 10);
            return PdfFileVersion.Unknown;
        }

        string GetText(string key)
        {
            return SharpObjects.Text(Info, key);
        }

        void SetText(string key, string value)
        {
            if (value == null)
                Info.Elements.Remove(key);
            else
                Info.Elements.SetString(key, value);
        }
    }

    /// <summary>The document's XMP packet.</summary>
    public class PdfMetadata
    {
        internal PdfMetadata(byte[] packet)
        {
            Data = Encoding.UTF8.GetString(packet);
        }

        /// <summary>The packet's text.</summary>
        public string Data { get; }
    }
}
