// Stand-in for DevExpress: a file embedded in the document (an entry of the /EmbeddedFiles name tree).
using System;
using System.Collections.Generic;
using System.Text;
using Sharp = PdfSharp.Pdf;

namespace DevExpress.Pdf
{
    /// <summary>The /AFRelationship of an embedded file; the program attaches files as Unspecified.</summary>
    public enum PdfAssociatedFileRelationship
    {
        /// <summary>
        /// Only Unspecified is defined in this stub, unlike DevExpress, whose enum also names the
        /// other relationships, such as Source, Data, Alternative and Supplement; Create writes the
        /// member's name as the /AFRelationship name, so any member added here must match a PDF
        /// name.
        /// </summary>
        Unspecified,
    }

    public class PdfFileAttachment
    {
        string fileName;
        byte[] data;
        string description;
        string mimeType;
        DateTimeOffset? creationDate;
        DateTimeOffset? modificationDate;
        PdfAssociatedFileRelationship relationship;

        public PdfFileAttachment()
        {
        }

        /// <summary>The file specification read from the file; cleared when a property changes, so a save writes a new one.</summary>
        internal Sharp.PdfDictionary Source { get; private set; }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; Source = null; }
        }

        public byte[] Data
        {
            get { return data; }
            set { data = value; Source = null; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; Source = null; }
        }

        public string MimeType
        {
            get { return mimeType; }
            set { mimeType = value; Source = null; }
        }

        public DateTimeOffset? CreationDate
        {
            get { return creationDate; }
            set { creationDate = value; Source = null; }
        }

        public DateTimeOffset? ModificationDate
        {
            get { return modificationDate; }
            set { modificationDate = value; Source = null; }
        }

        public PdfAssociatedFileRelationship Relationship
        {
            get { return relationship; }
            set { relationship = value; Source = null; }
        }

        internal static List<PdfFileAttachment> Read(Sharp.Advanced.PdfCatalog catalog)
        {
            List<PdfFileAttachment> attachments = new List<PdfFileAttachment>();
            Sharp.PdfDictionary tree = SharpObjects.Dictionary(SharpObjects.Dictionary(catalog, "/Names"), "/EmbeddedFiles");
            ReadNode(tree, attachments, 0);
            return attachments;
        }

        static void ReadNode(Sharp.PdfDictionary node, List<PdfFileAttachment> attachments, int depth)
        {
            if (node == null || depth > 32)
                return;
            Sharp.PdfArray names = SharpObjects.Array(node, "/Names");
            if (names != null)
            {
                for (int i = 1; i < names.Elements.Count; i += 2)
                {
                    Sharp.PdfDictionary spec = SharpObjects.Resolve(names.Elements[i]) as Sharp.PdfDictionary;
                    if (spec != null)
                        attachments.Add(FromSpec(spec, names.Elements[i - 1]));
                }
            }
            Sharp.PdfArray kids = SharpObjects.Array(node, "/Kids");
            if (kids != null)
                foreach (Sharp.PdfItem kid in kids.Elements)
                    ReadNode(SharpObjects.Resolve(kid) as Sharp.PdfDictionary, attachments, depth + 1);
        }

        static PdfFileAttachment FromSpec(Sharp.PdfDictionary spec, Sharp.PdfItem key)
        {
            PdfFileAttachment attachment = new PdfFileAttachment();
            attachment.fileName = SharpObjects.Text(spec, "/UF") ?? SharpObjects.Text(spec, "/F");
            if (attachment.fileName == null)
            {
                Sharp.PdfString name = SharpObjects.Resolve(key) as Sharp.PdfString;
                attachment.fileName = name != null ? name.Value : null;
            }
            attachment.description = SharpObjects.Text(spec, "/Desc");
            Sharp.PdfDictionary files = SharpObjects.Dictionary(spec, "/EF");
            Sharp.PdfDictionary file = SharpObjects.Dictionary(files, "/UF") ?? SharpObjects.Dictionary(files, "/F");
            if (file != null)
            {
                attachment.data = SharpObjects.StreamData(file);
                string subtype = SharpObjects.Name(file, "/Subtype");
                attachment.mimeType = subtype != null ? DecodeName(subtype) : null;
                Sharp.PdfDictionary parameters = SharpObjects.Dictionary(file, "/Params");
                attachment.creationDate = SharpObjects.ParseDate(SharpObjects.Text(parameters, "/CreationDate"));
                attachment.modificationDate = SharpObjects.ParseDate(SharpObjects.Text(parameters, "/ModDate"));
            }
            attachment.Source = spec;
            return attachment;
        }

        /// <summary>A new file specification with its embedded file stream.</summary>
        internal Sharp.PdfDictionary Create(Sharp.PdfDocument document)
        {
            Sharp.PdfDictionary file = SharpObjects.CompressedStream(document, data ?? new byte[0]);
            file.Elements.SetName("/Type", "/EmbeddedFile");
            if (!string.IsNullOrEmpty(mimeType))
                file.Elements.SetName("/Subtype", "/" + mimeType);
            Sharp.PdfDictionary parameters = new Sharp.PdfDictionary(document);
            parameters.Elements.SetInteger("/Size", data != null ? data.Length : 0);
            if (creationDate.HasValue)
                parameters.Elements.SetString("/CreationDate", SharpObjects.FormatDate(creationDate.Value));
            if (modificationDate.HasValue)
                parameters.Elements.SetString("/ModDate", SharpObjects.FormatDate(modificationDate.Value));
            file.Elements.SetValue("/Params", parameters);

            Sharp.PdfDictionary spec = new Sharp.PdfDictionary(document);
            spec.Elements.SetName("/Type", "/Filespec");
            spec.Elements.SetString("/F", fileName ?? string.Empty);
            spec.Elements.SetString("/UF", fileName ?? string.Empty);
            if (description != null)
                spec.Elements.SetString("/Desc", description);
            spec.Elements.SetName("/AFRelationship", "/" + relationship);
            Sharp.PdfDictionary files = new Sharp.PdfDictionary(document);
            files.Elements.SetReference("/F", file);
            files.Elements.SetReference("/UF", file);
            spec.Elements.SetValue("/EF", files);
            document.Internals.AddObject(spec);
            return spec;
        }

        /// <summary>Undoes #xx escapes of a name ("application#2Fpdf" is "application/pdf").</summary>
        static string DecodeName(string name)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (name[i] == '#' && i + 2 < name.Length
                    && Uri.IsHexDigit(name[i + 1]) && Uri.IsHexDigit(name[i + 2]))
                {
                    text.Append((char)Convert.ToInt32(name.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    text.Append(name[i]);
                }
            }
            return text.ToString();
        }
    }
}
