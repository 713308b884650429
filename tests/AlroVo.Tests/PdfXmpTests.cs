/*
 * Exercises PdfXmpHelper.Update on hand-built XMP packets: Head and Tail wrap given
 * rdf:Description elements, Updated runs the update, checks that the xpacket wrapper survives and
 * parses the xmpmeta part for assertions. The tests cover moving properties into the first
 * description, dropping ones left empty, splitting keywords, removing the PDF/A identification on
 * request, refusing packets that cannot be read, and normalizing typed keyword text.
 */
using System.Linq;
using System.Text;
using System.Xml.Linq;
using AlroVo.Helpers;
using Xunit;

namespace AlroVo.Tests
{
    public class PdfXmpTests
    {
        static readonly XNamespace Rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";
        static readonly XNamespace Pdf = "http://ns.adobe.com/pdf/1.3/";
        static readonly XNamespace PdfAid = "http://www.aiim.org/pdfa/ns/id/";

        /// <summary>
        /// Tail leaves whitespace padding before the closing xpacket instruction, as real packets
        /// do, so the update must handle it.
        /// </summary>
        const string Head = "<?xpacket begin=\"\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>\n<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">";
        const string Tail = "</rdf:RDF></x:xmpmeta>\n   \n<?xpacket end=\"w\"?>";

        /// <summary>
        /// Returns the parsed xmpmeta element of the rebuilt packet after checking that the bytes
        /// still start and end with the xpacket instructions.
        /// </summary>
        static XDocument Updated(string descriptions, PdfDocumentMetadata metadata, bool removePdfAMarking = false)
        {
            byte[] packet = PdfXmpHelper.Update(Head + descriptions + Tail, metadata, removePdfAMarking);
            string text = Encoding.UTF8.GetString(packet);
            Assert.StartsWith("<?xpacket begin=", text);
            Assert.EndsWith("<?xpacket end=\"w\"?>", text);
            return XDocument.Parse(text.Substring(text.IndexOf("<x:xmpmeta"), text.IndexOf("<?xpacket end") - text.IndexOf("<x:xmpmeta")));
        }

        [Fact]
        public void RewritesPropertiesIntoTheFirstDescriptionAndDropsEmptiedOnes()
        {
            // Title and creator start in the second description and the producer in the first; the
            // metadata sets title, producer and keywords but no author.
            XDocument xmp = Updated(
                "<rdf:Description rdf:about=\"\" xmlns:pdf=\"http://ns.adobe.com/pdf/1.3/\"><pdf:Producer>Old producer</pdf:Producer></rdf:Description>" +
                "<rdf:Description rdf:about=\"\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:title><rdf:Alt><rdf:li xml:lang=\"x-default\">Old</rdf:li></rdf:Alt></dc:title>" +
                "<dc:creator><rdf:Seq><rdf:li>Someone</rdf:li></rdf:Seq></dc:creator><dc:format>application/pdf</dc:format></rdf:Description>",
                new PdfDocumentMetadata { Title = "New", Producer = "PDF Studio", Keywords = "alpha; beta,, gamma ," });

            XElement first = xmp.Descendants(Rdf + "Description").First();
            Assert.Equal("New", first.Element(Dc + "title").Value);
            Assert.Equal("PDF Studio", first.Element(Pdf + "Producer").Value);
            // Exactly one dc:title and one pdf:Producer remain, both in the first description, so
            // the old copies elsewhere were removed, not duplicated.
            Assert.Single(xmp.Descendants(Dc + "title"));
            Assert.Single(xmp.Descendants(Pdf + "Producer"));
            // No author is set, so the old dc:creator is dropped instead of being kept.
            Assert.Empty(xmp.Descendants(Dc + "creator"));
            // Properties the metadata does not cover, such as dc:format, stay untouched.
            Assert.Equal("application/pdf", xmp.Descendants(Dc + "format").Single().Value);
            // "alpha; beta,, gamma ," is split at semicolons and commas, trimmed, and empty pieces
            // dropped, giving three items, while pdf:Keywords keeps the raw text.
            Assert.Equal(new[] { "alpha", "beta", "gamma" }, first.Element(Dc + "subject").Descendants(Rdf + "li").Select(li => li.Value));
            Assert.Equal("alpha; beta,, gamma ,", first.Element(Pdf + "Keywords").Value);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StripsThePdfAMarkingWhenAsked(bool writtenAsAttributes)
        {
            // Both forms are common in PDF/A files; the document model reads either.
            string marking = writtenAsAttributes
                ? "<rdf:Description rdf:about=\"\" xmlns:pdfaid=\"http://www.aiim.org/pdfa/ns/id/\" pdfaid:part=\"2\" pdfaid:conformance=\"B\"/>"
                : "<rdf:Description rdf:about=\"\" xmlns:pdfaid=\"http://www.aiim.org/pdfa/ns/id/\"><pdfaid:part>2</pdfaid:part><pdfaid:conformance>B</pdfaid:conformance></rdf:Description>";
            PdfDocumentMetadata metadata = new PdfDocumentMetadata { Title = "T" };
            // Without the flag the marking survives the update in exactly one description.
            Assert.Single(Updated(marking, metadata).Descendants(Rdf + "Description"), d => Marks(d));

            XDocument stripped = Updated(marking, metadata, true);

            Assert.DoesNotContain(stripped.Descendants(Rdf + "Description"), d => Marks(d));
        }

        /// <summary>
        /// True when a description holds pdfaid:part as either a child element or an attribute.
        /// </summary>
        static bool Marks(XElement description)
        {
            return description.Element(PdfAid + "part") != null || description.Attribute(PdfAid + "part") != null;
        }

        /// <summary>
        /// Blank text, truncated XML and an xmpmeta with no rdf:RDF each make Update return null
        /// rather than build a new packet.
        /// </summary>
        [Theory]
        [InlineData("  \r\n ")]
        [InlineData("<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF")]
        [InlineData("<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><nothing/></x:xmpmeta>")]
        public void LeavesAPacketItCannotReadAlone(string packet)
        {
            Assert.Null(PdfXmpHelper.Update(packet, new PdfDocumentMetadata { Title = "T" }));
        }

        /// <summary>
        /// Line breaks and commas both separate entries; entries are trimmed, blanks dropped and
        /// the rest joined with ", ", so null or blank input gives an empty string.
        /// </summary>
        [Theory]
        [InlineData("a\r\n  b \n\nc", "a, b, c")]
        [InlineData("one, two\nthree", "one, two, three")]
        [InlineData(" \r\n ", "")]
        [InlineData(null, "")]
        public void NormalizesKeywordLinesIntoOneList(string typed, string normalized)
        {
            Assert.Equal(normalized, PdfXmpHelper.NormalizeKeywords(typed));
        }
    }
}
