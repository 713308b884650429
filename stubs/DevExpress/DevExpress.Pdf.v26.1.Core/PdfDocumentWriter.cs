// Stand-in for DevExpress: writes a PdfDocument. PDFsharp writes the document; as PDFsharp always
// puts its own name into /Producer (and /Creator when absent) and its own XMP packet into
// /Metadata, the Info dictionary and the XMP packet as the program set them are then appended as
// an incremental update (a new revision of those two objects), and the header carries the version
// set through PdfDocument.Version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Sharp = PdfSharp.Pdf;

namespace DevExpress.Pdf
{
    internal static class PdfDocumentWriter
    {
        /// <summary>PDFsharp's DocumentState.Saved flag; PDFsharp saves a document once only.</summary>
        const int SavedState = 0x1000;

        static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        internal static byte[] Write(PdfDocument document, PdfSaveOptions options)
        {
            Sharp.PdfDocument sharp = document.SharpDocument;
            DateTimeOffset now = DateTimeOffset.Now;
            if (!options.DisableCreationDateUpdate)
                document.CreationDate = now;
            if (!options.DisableModDateUpdate)
                document.ModDate = now;
            WriteOutputIntents(document);
            WriteAttachments(document);
            if (document.VersionChanged)
                document.Catalog.Elements.Remove("/Version");

            List<KeyValuePair<string, Sharp.PdfItem>> info = new List<KeyValuePair<string, Sharp.PdfItem>>();
            foreach (KeyValuePair<string, Sharp.PdfItem> entry in document.Info.Elements)
                info.Add(entry);

            // Without a colour mode PDFsharp leaves the pages as they were, with no transparency
            // group of its own added (which PDF/A-1 forbids).
            sharp.Options.ColorMode = Sharp.PdfColorMode.Undefined;
            byte[] written;
            using (MemoryStream stream = new MemoryStream())
            {
                sharp.Save(stream, false);
                written = stream.ToArray();
            }
            AllowNextSave(sharp);

            // PDFsharp's changes to the Info dictionary are undone, so it holds what the program set.
            document.Info.Elements.Clear();
            foreach (KeyValuePair<string, Sharp.PdfItem> entry in info)
                document.Info.Elements[entry.Key] = entry.Value;

            List<Sharp.PdfObject> revised = new List<Sharp.PdfObject>();
            revised.Add(document.Info);
            Sharp.PdfDictionary metadata = SharpObjects.Dictionary(document.Catalog, "/Metadata");
            if (document.XmpRawMetadata != null && metadata != null)
            {
                metadata.Elements.Remove("/Filter");
                metadata.Elements.Remove("/DecodeParms");
                metadata.Stream.Value = document.XmpRawMetadata;
                metadata.Elements.SetInteger("/Length", document.XmpRawMetadata.Length);
                revised.Add(metadata);
            }
            else if (options.DisableMetadataUpdate)
            {
                // The document had no packet and none was to be made: the catalog loses PDFsharp's.
                document.Catalog.Elements.Remove("/Metadata");
                revised.Add(document.Catalog);
            }
            else if (metadata != null)
            {
                document.XmpRawMetadata = SharpObjects.StreamData(metadata);
            }

            written = AppendRevision(sharp, written, revised);
            if (document.VersionChanged)
                SetHeaderVersion(written, document.Version);
            return written;
        }

        static void WriteOutputIntents(PdfDocument document)
        {
            Sharp.PdfDocument sharp = document.SharpDocument;
            if (Same(document.OutputIntents, PdfOutputIntent.Read(document.Catalog), intent => intent.Source))
                return;
            if (document.OutputIntents.Count == 0)
            {
                document.Catalog.Elements.Remove("/OutputIntents");
                return;
            }
            Sharp.PdfArray array = new Sharp.PdfArray(sharp);
            foreach (PdfOutputIntent intent in document.OutputIntents)
            {
                Sharp.PdfDictionary dictionary = intent.Source ?? intent.Create(sharp);
                array.Elements.Add(Item(dictionary));
            }
            document.Catalog.Elements.SetValue("/OutputIntents", array);
        }

        /// <summary>True when each entry is the one read from the file at the same place.</summary>
        static bool Same<T>(IList<T> entries, IList<T> read, Func<T, Sharp.PdfDictionary> source)
        {
            if (entries.Count != read.Count)
                return false;
            for (int i = 0; i < entries.Count; i++)
                if (source(entries[i]) == null || source(entries[i]) != source(read[i]))
                    return false;
            return true;
        }

        /// <summary>A reference to the object when it is indirect, else the object itself.</summary>
        static Sharp.PdfItem Item(Sharp.PdfDictionary dictionary)
        {
            return dictionary.Reference != null ? (Sharp.PdfItem)dictionary.Reference : dictionary;
        }

        /// <summary>Rewrites /EmbeddedFiles (one flat, sorted /Names array) and /AF when the list differs from the file's.</summary>
        static void WriteAttachments(PdfDocument document)
        {
            Sharp.PdfDocument sharp = document.SharpDocument;
            if (Same(document.FileAttachments, PdfFileAttachment.Read(document.Catalog), attachment => attachment.Source))
                return;

            Sharp.PdfDictionary names = SharpObjects.Dictionary(document.Catalog, "/Names");
            if (document.FileAttachments.Count == 0)
            {
                if (names != null)
                {
                    names.Elements.Remove("/EmbeddedFiles");
                    if (names.Elements.Count == 0)
                        document.Catalog.Elements.Remove("/Names");
                }
                document.Catalog.Elements.Remove("/AF");
                return;
            }

            SortedDictionary<string, Sharp.PdfDictionary> entries = new SortedDictionary<string, Sharp.PdfDictionary>(StringComparer.Ordinal);
            Sharp.PdfArray associated = new Sharp.PdfArray(sharp);
            foreach (PdfFileAttachment attachment in document.FileAttachments)
            {
                Sharp.PdfDictionary spec = attachment.Source ?? attachment.Create(sharp);
                string key = attachment.FileName ?? string.Empty;
                for (int n = 2; entries.ContainsKey(key); n++)
                    key = (attachment.FileName ?? string.Empty) + " (" + n + ")";
                entries.Add(key, spec);
                associated.Elements.Add(Item(spec));
            }
            Sharp.PdfArray array = new Sharp.PdfArray(sharp);
            foreach (KeyValuePair<string, Sharp.PdfDictionary> entry in entries)
            {
                array.Elements.Add(new Sharp.PdfString(entry.Key));
                array.Elements.Add(Item(entry.Value));
            }
            Sharp.PdfDictionary tree = new Sharp.PdfDictionary(sharp);
            tree.Elements.SetValue("/Names", array);
            if (names == null)
            {
                names = new Sharp.PdfDictionary(sharp);
                document.Catalog.Elements.SetValue("/Names", names);
            }
            names.Elements.SetValue("/EmbeddedFiles", tree);
            document.Catalog.Elements.SetValue("/AF", associated);
        }

        /// <summary>Clears PDFsharp's saved flag so the same document can be saved again.</summary>
        static void AllowNextSave(Sharp.PdfDocument sharp)
        {
            FieldInfo state = typeof(Sharp.PdfDocument).GetField("_state", BindingFlags.Instance | BindingFlags.NonPublic);
            if (state == null)
                return;
            int value = Convert.ToInt32(state.GetValue(sharp));
            state.SetValue(sharp, Enum.ToObject(state.FieldType, value & ~SavedState));
        }

        /// <summary>Appends the objects as a new revision: the objects, an xref section and a trailer pointing back to PDFsharp's.</summary>
        static byte[] AppendRevision(Sharp.PdfDocument sharp, byte[] written, List<Sharp.PdfObject> objects)
        {
            string text = Latin1.GetString(written);
            int trailerAt = text.LastIndexOf("trailer", StringComparison.Ordinal);
            int startAt = text.LastIndexOf("startxref", StringComparison.Ordinal);
            if (trailerAt < 0 || startAt < trailerAt)
                throw new InvalidOperationException("PDFsharp wrote no trailer to revise.");
            string trailer = text.Substring(trailerAt + 7, startAt - trailerAt - 7);
            // What follows the dictionary (PDFsharp writes a comment there) is left out.
            trailer = trailer.Substring(0, trailer.LastIndexOf(">>", StringComparison.Ordinal) + 2).Trim();
            Match previous = Regex.Match(text.Substring(startAt + 9), @"\d+");
            if (!trailer.StartsWith("<<", StringComparison.Ordinal) || !previous.Success)
                throw new InvalidOperationException("PDFsharp wrote a trailer that cannot be revised.");

            using (MemoryStream output = new MemoryStream())
            {
                output.Write(written, 0, written.Length);
                WriteText(output, "\n");
                SortedDictionary<int, long> offsets = new SortedDictionary<int, long>();
                foreach (Sharp.PdfObject item in objects)
                {
                    if (item.Reference == null || offsets.ContainsKey(item.Reference.ObjectNumber))
                        continue;
                    using (MemoryStream part = new MemoryStream())
                    {
                        sharp.Internals.WriteObject(part, item);
                        byte[] bytes = part.ToArray();
                        Match header = Regex.Match(Latin1.GetString(bytes), @"\d+\s+\d+\s+obj");
                        offsets.Add(item.Reference.ObjectNumber, output.Position + (header.Success ? header.Index : 0));
                        output.Write(bytes, 0, bytes.Length);
                        WriteText(output, "\n");
                    }
                }
                long xref = output.Position;
                StringBuilder section = new StringBuilder("xref\n0 1\n0000000000 65535 f\r\n");
                foreach (KeyValuePair<int, long> entry in offsets)
                    section.AppendFormat("{0} 1\n{1:0000000000} 00000 n\r\n", entry.Key, entry.Value);
                section.Append("trailer\n<< /Prev ").Append(previous.Value).Append(' ').Append(trailer.Substring(2).TrimStart());
                section.Append("\nstartxref\n").Append(xref).Append("\n%%EOF\n");
                WriteText(output, section.ToString());
                return output.ToArray();
            }
        }

        static void SetHeaderVersion(byte[] written, PdfFileVersion version)
        {
            int number = PdfDocument.ToNumber(version);
            byte[] header = Latin1.GetBytes(string.Format("%PDF-{0}.{1}", number / 10, number % 10));
            if (written.Length >= header.Length && Latin1.GetString(written, 0, 5) == "%PDF-")
                Buffer.BlockCopy(header, 0, written, 0, header.Length);
        }

        static void WriteText(Stream stream, string text)
        {
            byte[] bytes = Latin1.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
