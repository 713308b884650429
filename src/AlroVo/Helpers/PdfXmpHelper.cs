/*
 * Rewrites the XMP packet of a PDF so it matches a PdfDocumentMetadata. Update strips the xpacket
 * wrapper, parses the XML, then picks or creates one rdf:Description. It replaces each Dublin
 * Core, XMP and PDF property there, can remove the PDF/A identification, and returns the rewrapped
 * packet as UTF-8 bytes, or null for a blank or unparsable packet or one without an RDF element.
 * Create builds an empty skeleton and passes it through Update, so new and existing packets are
 * filled by the same code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace AlroVo.Helpers
{
    internal static class PdfXmpHelper
    {
        private static readonly XNamespace Rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        private static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";
        private static readonly XNamespace Xmp = "http://ns.adobe.com/xap/1.0/";
        private static readonly XNamespace Pdf = "http://ns.adobe.com/pdf/1.3/";
        private static readonly XNamespace Meta = "adobe:ns:meta/";
        private static readonly XNamespace PdfAid = "http://www.aiim.org/pdfa/ns/id/";

        internal static byte[] Update(string packet, PdfDocumentMetadata metadata, bool removePdfAMarking = false)
        {
            if (string.IsNullOrWhiteSpace(packet))
                return null;

            XDocument document;
            try
            {
                document = XDocument.Parse(StripPacketWrapper(packet));
            }
            catch (Exception ex)
            {
                LogHelper.LogEvent("The XMP metadata could not be read: " + ex.Message);
                return null;
            }

            XElement description = FindDescription(document);
            if (description == null)
                return null;

            // Each Set first removes every element or attribute of that name anywhere in the document, then
            // adds the new one to the first Description. Properties spread over several
            // Description elements end up in one, and an empty value deletes the property.
            Set(document, description, Dc + "title", Alt(metadata.Title));
            // The whole Author string becomes a single rdf:Seq item and is not split into several
            // creators.
            Set(document, description, Dc + "creator", Seq(metadata.Author));
            Set(document, description, Dc + "description", Alt(metadata.Subject));
            // Keywords are written twice: split on commas and semicolons into dc:subject items,
            // and as the unchanged string in pdf:Keywords.
            Set(document, description, Dc + "subject", Bag(SplitKeywords(metadata.Keywords)));
            Set(document, description, Pdf + "Keywords", Text(metadata.Keywords));
            Set(document, description, Xmp + "CreatorTool", Text(metadata.Application));
            Set(document, description, Pdf + "Producer", Text(metadata.Producer));
            Set(document, description, Xmp + "CreateDate", Text(Format(metadata.Created)));
            Set(document, description, Xmp + "ModifyDate", Text(Format(metadata.Modified)));
            // MetadataDate is always set to the current local time, even when no other field
            // changed.
            Set(document, description, Xmp + "MetadataDate", Text(Format(DateTimeOffset.Now)));

            if (removePdfAMarking)
            {
                Set(document, description, PdfAid + "part", null);
                Set(document, description, PdfAid + "conformance", null);
                Set(document, description, PdfAid + "rev", null);
            }

            // Encoding.UTF8.GetBytes adds no byte order mark, so the only one is the U+FEFF
            // character inside the begin attribute.
            return Encoding.UTF8.GetBytes(Wrap(document));
        }

        internal static string NormalizeKeywords(string keywords)
        {
            // Turns one keyword per line into a comma list: "a\r\n b \n\nc" becomes "a, b, c".
            // Null or empty input gives an empty string.
            if (string.IsNullOrEmpty(keywords))
                return string.Empty;
            return string.Join(", ", keywords.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Trim())
                .Where(part => part.Length > 0).ToArray());
        }

        private static IEnumerable<string> SplitKeywords(string keywords)
        {
            if (string.IsNullOrEmpty(keywords))
                return new string[0];
            // "x; y,,z" yields x, y and z, and empty or blank pieces are dropped.
            return keywords.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Trim())
                .Where(part => part.Length > 0);
        }

        private static XElement FindDescription(XDocument document)
        {
            XElement description = document.Descendants(Rdf + "Description").FirstOrDefault();
            if (description != null)
                return description;
            // If there is no Description but there is an RDF element, an empty Description with an
            // empty rdf:about is appended. Without RDF the update is abandoned.
            XElement rdf = document.Descendants(Rdf + "RDF").FirstOrDefault();
            if (rdf == null)
                return null;
            description = new XElement(Rdf + "Description", new XAttribute(Rdf + "about", string.Empty));
            rdf.Add(description);
            return description;
        }

        private static void Set(XDocument document, XElement description, XName name, XElement content)
        {
            // ToList takes a snapshot first, since removing nodes while Descendants is still being
            // enumerated would disturb the iteration.
            foreach (XElement existing in document.Descendants(name).ToList())
                existing.Remove();
            // Properties written in attribute shorthand on any element are removed as well, so no
            // stale value remains beside the new element.
            foreach (XAttribute existing in document.Descendants().Attributes(name).ToList())
                existing.Remove();
            if (content == null)
                return;
            // The builders create a placeholder element named value, and it takes the property
            // name here.
            content.Name = name;
            description.Add(content);
        }

        private static XElement Text(string value)
        {
            // Text, Alt, Seq and Bag return null for an empty value, which makes Set delete the
            // property.
            return string.IsNullOrEmpty(value) ? null : new XElement("value", value);
        }

        private static XElement Alt(string value)
        {
            return string.IsNullOrEmpty(value) ? null : new XElement("value",
                new XElement(Rdf + "Alt",
                    new XElement(Rdf + "li", new XAttribute(XNamespace.Xml + "lang", "x-default"), value)));
        }

        private static XElement Seq(string value)
        {
            return string.IsNullOrEmpty(value) ? null : new XElement("value",
                new XElement(Rdf + "Seq", new XElement(Rdf + "li", value)));
        }

        private static XElement Bag(IEnumerable<string> values)
        {
            List<string> items = values.ToList();
            return items.Count == 0 ? null : new XElement("value",
                new XElement(Rdf + "Bag", items.Select(item => new XElement(Rdf + "li", item))));
        }

        private static string Format(DateTimeOffset? value)
        {
            // The time is written to the second with a colon offset such as +01:00, in the
            // invariant culture. Null stays null, so Set removes the date.
            return value.HasValue ? value.Value.ToString("yyyy-MM-dd'T'HH:mm:sszzz",
                CultureInfo.InvariantCulture) : null;
        }

        private static string StripPacketWrapper(string packet)
        {
            // The wrapper is cut on literal prefixes. The kept text runs from the first x:xmpmeta
            // start tag, or failing that rdf:RDF, to the last matching close tag.
            int start = packet.IndexOf("<x:xmpmeta", StringComparison.Ordinal);
            if (start < 0)
                start = packet.IndexOf("<rdf:RDF", StringComparison.Ordinal);
            if (start < 0)
                return packet;

            int end = packet.LastIndexOf("</x:xmpmeta>", StringComparison.Ordinal);
            if (end >= 0)
                end += "</x:xmpmeta>".Length;
            else
            {
                end = packet.LastIndexOf("</rdf:RDF>", StringComparison.Ordinal);
                // If no close tag is found, the text runs to the end of the packet. If no start
                // tag is found, the packet is parsed whole.
                end = end >= 0 ? end + "</rdf:RDF>".Length : packet.Length;
            }
            return packet.Substring(start, end - start);
        }

        private static string Wrap(XDocument document)
        {
            var builder = new StringBuilder();
            // These are fixed xpacket processing instructions, and end="w" marks the packet as
            // writable.
            builder.Append("<?xpacket begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>");
            builder.Append(document.ToString(SaveOptions.DisableFormatting));
            builder.Append("<?xpacket end=\"w\"?>");
            return builder.ToString();
        }

        internal static byte[] Create(PdfDocumentMetadata metadata)
        {
            // The skeleton declares the x, rdf, dc, xmp and pdf prefixes and has an empty
            // Description for Update to fill. No pdfaid entries are written here.
            XDocument document = new XDocument(
                new XElement(Meta + "xmpmeta",
                    new XAttribute(XNamespace.Xmlns + "x", Meta.NamespaceName),
                    new XElement(Rdf + "RDF",
                        new XAttribute(XNamespace.Xmlns + "rdf", Rdf.NamespaceName),
                        new XElement(Rdf + "Description",
                            new XAttribute(Rdf + "about", string.Empty),
                            new XAttribute(XNamespace.Xmlns + "dc", Dc.NamespaceName),
                            new XAttribute(XNamespace.Xmlns + "xmp", Xmp.NamespaceName),
                            new XAttribute(XNamespace.Xmlns + "pdf", Pdf.NamespaceName)))));
            return Update(Wrap(document), metadata);
        }
    }
}
