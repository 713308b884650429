// Stand-in for DevExpress: the fonts of a document, read from their font dictionaries. The class
// is chosen by /Subtype (and, for Type0, by the descendant font's /Subtype).
using System;
using System.Collections.Generic;
using Sharp = PdfSharp.Pdf;

namespace DevExpress.Pdf
{
    public abstract class PdfFont
    {
        internal PdfFont(Sharp.PdfDictionary dictionary)
        {
            Dictionary = dictionary;
            BaseFont = SharpObjects.Name(dictionary, "/BaseFont");
            string name = BaseFont ?? string.Empty;
            int plus = name.IndexOf('+');
            SubsetName = plus == 6 && IsTag(name.Substring(0, 6)) ? name.Substring(0, 6) : string.Empty;
            FontName = SubsetName.Length > 0 ? name.Substring(7) : BaseFont;
        }

        internal Sharp.PdfDictionary Dictionary { get; }

        /// <summary>/BaseFont as written, subset tag included.</summary>
        public string BaseFont { get; }

        /// <summary>/BaseFont without the subset tag.</summary>
        public string FontName { get; }

        /// <summary>The six-letter subset tag, empty when there is none.</summary>
        public string SubsetName { get; }

        public virtual PdfFontDescriptor FontDescriptor
        {
            get { return PdfFontDescriptor.Read(SharpObjects.Dictionary(Dictionary, "/FontDescriptor")); }
        }

        internal static PdfFont Create(Sharp.PdfDictionary dictionary)
        {
            switch (SharpObjects.Name(dictionary, "/Subtype"))
            {
                case "Type1": return new PdfType1Font(dictionary);
                case "MMType1": return new PdfMMType1Font(dictionary);
                case "TrueType": return new PdfTrueTypeFont(dictionary);
                case "Type3": return new PdfType3Font(dictionary);
                case "Type0":
                    Sharp.PdfArray descendants = SharpObjects.Array(dictionary, "/DescendantFonts");
                    Sharp.PdfDictionary descendant = descendants != null && descendants.Elements.Count > 0
                        ? SharpObjects.Resolve(descendants.Elements[0]) as Sharp.PdfDictionary : null;
                    switch (SharpObjects.Name(descendant, "/Subtype"))
                    {
                        case "CIDFontType0": return new PdfCIDType0Font(dictionary, descendant);
                        case "CIDFontType2": return new PdfCIDType2Font(dictionary, descendant);
                        default: return new PdfType0Font(dictionary, descendant);
                    }
                default: return new PdfUnknownFont(dictionary);
            }
        }

        /// <summary>The font file of the descriptor's key; for /FontFile3, only when its /Subtype is one of the given.</summary>
        internal static byte[] FontFile(PdfFontDescriptor descriptor, string key, params string[] subtypes)
        {
            Sharp.PdfDictionary file = descriptor != null ? SharpObjects.Dictionary(descriptor.Dictionary, key) : null;
            if (file == null)
                return null;
            if (subtypes.Length > 0 && Array.IndexOf(subtypes, SharpObjects.Name(file, "/Subtype")) < 0)
                return null;
            return SharpObjects.StreamData(file);
        }

        static bool IsTag(string text)
        {
            foreach (char c in text)
                if (c < 'A' || c > 'Z')
                    return false;
            return true;
        }
    }

    public class PdfUnknownFont : PdfFont
    {
        internal PdfUnknownFont(Sharp.PdfDictionary dictionary)
            : base(dictionary)
        {
        }
    }

    public abstract class PdfSimpleFont : PdfFont
    {
        internal PdfSimpleFont(Sharp.PdfDictionary dictionary)
            : base(dictionary)
        {
        }

        /// <summary>The /Encoding, or null when the font uses its built-in one.</summary>
        public PdfSimpleFontEncoding Encoding
        {
            get { return PdfSimpleFontEncoding.Read(Dictionary); }
        }
    }

    public class PdfType1Font : PdfSimpleFont
    {
        internal PdfType1Font(Sharp.PdfDictionary dictionary)
            : base(dictionary)
        {
        }

        public byte[] FontFileData
        {
            get { return FontFile(FontDescriptor, "/FontFile"); }
        }

        public byte[] CompactFontFileData
        {
            get { return FontFile(FontDescriptor, "/FontFile3", "Type1C"); }
        }

        public byte[] OpenTypeFontFileData
        {
            get { return FontFile(FontDescriptor, "/FontFile3", "OpenType"); }
        }
    }

    public class PdfMMType1Font : PdfType1Font
    {
        internal PdfMMType1Font(Sharp.PdfDictionary dictionary)
            : base(dictionary)
        {
        }
    }

    public class PdfTrueTypeFont : PdfSimpleFont
    {
        internal PdfTrueTypeFont(Sharp.PdfDictionary dictionary)
            : base(dictionary)
        {
        }

        public byte[] FontFileData
        {
            get { return FontFile(FontDescriptor, "/FontFile2"); }
        }

        public byte[] OpenTypeFontFileData
        {
            get { return FontFile(FontDescriptor, "/FontFile3", "OpenType"); }
        }
    }

    public class PdfType3Font : PdfSimpleFont
    {
        internal PdfType3Font(Sharp.PdfDictionary dictionary)
            : base(dictionary)
        {
        }
    }

    /// <summary>A composite font; its descriptor is the descendant font's.</summary>
    public class PdfType0Font : PdfFont
    {
        internal PdfType0Font(Sharp.PdfDictionary dictionary, Sharp.PdfDictionary descendant)
            : base(dictionary)
        {
            Descendant = descendant;
        }

        internal Sharp.PdfDictionary Descendant { get; }

        public override PdfFontDescriptor FontDescriptor
        {
            get { return PdfFontDescriptor.Read(SharpObjects.Dictionary(Descendant, "/FontDescriptor")); }
        }

        public PdfCompositeFontEncoding Encoding
        {
            get { return PdfCompositeFontEncoding.Read(Dictionary); }
        }
    }

    public class PdfCIDType0Font : PdfType0Font
    {
        internal PdfCIDType0Font(Sharp.PdfDictionary dictionary, Sharp.PdfDictionary descendant)
            : base(dictionary, descendant)
        {
        }

        public byte[] FontFileData
        {
            get { return FontFile(FontDescriptor, "/FontFile"); }
        }

        public byte[] CompactFontFileData
        {
            get { return FontFile(FontDescriptor, "/FontFile3", "CIDFontType0C"); }
        }

        public byte[] OpenTypeFontFileData
        {
            get { return FontFile(FontDescriptor, "/FontFile3", "OpenType"); }
        }
    }

    public class PdfCIDType2Font : PdfType0Font
    {
        internal PdfCIDType2Font(Sharp.PdfDictionary dictionary, Sharp.PdfDictionary descendant)
            : base(dictionary, descendant)
        {
        }

        public byte[] FontFileData
        {
            get { return FontFile(FontDescriptor, "/FontFile2"); }
        }

        public byte[] OpenTypeFontFileData
        {
            get { return FontFile(FontDescriptor, "/FontFile3", "OpenType"); }
        }
    }

    /// <summary>
    /// This stub names only the Italic and ForceBold bits, unlike DevExpress, whose enum also names
    /// the other font flags PDF defines, such as FixedPitch, Serif, Symbolic and Nonsymbolic.
    /// PdfFontDescriptor casts the whole /Flags integer, so the unnamed bits are still kept in the
    /// value, for example 32 | 64 gives Flags 96.
    /// </summary>
    [Flags]
    public enum PdfFontFlags
    {
        Italic = 1 << 6,
        ForceBold = 1 << 18,
    }

    public class PdfFontDescriptor
    {
        PdfFontDescriptor(Sharp.PdfDictionary dictionary)
        {
            Dictionary = dictionary;
            FontFamily = SharpObjects.Text(dictionary, "/FontFamily");
            FontWeight = (int)SharpObjects.Number(dictionary.Elements["/FontWeight"], 400);
            Flags = (PdfFontFlags)(int)SharpObjects.Number(dictionary.Elements["/Flags"], 0);
            ItalicAngle = SharpObjects.Number(dictionary.Elements["/ItalicAngle"], 0);
        }

        internal Sharp.PdfDictionary Dictionary { get; }

        /// <summary>/FontFamily, or null when absent.</summary>
        public string FontFamily { get; }

        /// <summary>/FontWeight, 400 when absent.</summary>
        public int FontWeight { get; }

        public PdfFontFlags Flags { get; }

        public double ItalicAngle { get; }

        internal static PdfFontDescriptor Read(Sharp.PdfDictionary dictionary)
        {
            return dictionary == null ? null : new PdfFontDescriptor(dictionary);
        }
    }

    /// <summary>The base encoding a simple font's /Encoding names; None means the font's built-in one (or one not listed).</summary>
    public enum PdfBaseEncoding
    {
        None,
        Standard,
        WinAnsi,
        MacRoman,
    }

    public class PdfSimpleFontEncoding
    {
        PdfSimpleFontEncoding(PdfBaseEncoding baseEncoding, IDictionary<int, string> differences)
        {
            BaseEncoding = baseEncoding;
            Differences = differences;
        }

        public PdfBaseEncoding BaseEncoding { get; }

        /// <summary>The /Differences array as code to glyph name.</summary>
        public IDictionary<int, string> Differences { get; }

        internal static PdfSimpleFontEncoding Read(Sharp.PdfDictionary font)
        {
            Sharp.PdfItem item = SharpObjects.Resolve(font.Elements["/Encoding"]);
            if (item is Sharp.PdfName)
                return new PdfSimpleFontEncoding(ToBase(((Sharp.PdfName)item).Value), new Dictionary<int, string>());
            Sharp.PdfDictionary dictionary = item as Sharp.PdfDictionary;
            if (dictionary == null)
                return null;
            Dictionary<int, string> differences = new Dictionary<int, string>();
            Sharp.PdfArray array = SharpObjects.Array(dictionary, "/Differences");
            if (array != null)
            {
                int code = 0;
                foreach (Sharp.PdfItem entry in array.Elements)
                {
                    Sharp.PdfItem value = SharpObjects.Resolve(entry);
                    if (value is Sharp.PdfName)
                        differences[code++] = ((Sharp.PdfName)value).Value.TrimStart('/');
                    else
                        code = (int)SharpObjects.Number(value, code);
                }
            }
            string baseName = SharpObjects.Name(dictionary, "/BaseEncoding");
            return new PdfSimpleFontEncoding(baseName != null ? ToBase(baseName) : PdfBaseEncoding.None, differences);
        }

        static PdfBaseEncoding ToBase(string name)
        {
            switch (name.TrimStart('/'))
            {
                case "WinAnsiEncoding": return PdfBaseEncoding.WinAnsi;
                case "MacRomanEncoding": return PdfBaseEncoding.MacRoman;
                case "StandardEncoding": return PdfBaseEncoding.Standard;
                default: return PdfBaseEncoding.None;
            }
        }
    }

    /// <summary>A composite font's CMap; an embedded CMap stream is read as this base class.</summary>
    public class PdfCompositeFontEncoding
    {
        internal PdfCompositeFontEncoding(bool isVertical)
        {
            IsVertical = isVertical;
        }

        public bool IsVertical { get; }

        internal static PdfCompositeFontEncoding Read(Sharp.PdfDictionary font)
        {
            Sharp.PdfItem item = SharpObjects.Resolve(font.Elements["/Encoding"]);
            Sharp.PdfName name = item as Sharp.PdfName;
            if (name != null)
            {
                string text = name.Value.TrimStart('/');
                if (text == "Identity-H" || text == "Identity-V")
                    return new PdfIdentityEncoding(text == "Identity-V");
                return new PdfPredefinedCompositeFontEncoding(text);
            }
            Sharp.PdfDictionary cmap = item as Sharp.PdfDictionary;
            if (cmap == null)
                return null;
            return new PdfCompositeFontEncoding(SharpObjects.Number(cmap.Elements["/WMode"], 0) == 1);
        }
    }

    /// <summary>A predefined CMap named by /Encoding, such as UniJIS-UCS2-H.</summary>
    public class PdfPredefinedCompositeFontEncoding : PdfCompositeFontEncoding
    {
        internal PdfPredefinedCompositeFontEncoding(string name)
            : base(name.EndsWith("-V", StringComparison.Ordinal))
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>Identity-H or Identity-V.</summary>
    public class PdfIdentityEncoding : PdfCompositeFontEncoding
    {
        internal PdfIdentityEncoding(bool isVertical)
            : base(isVertical)
        {
        }
    }
}
