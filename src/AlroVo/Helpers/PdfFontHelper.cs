/*
 * Lists the fonts a PDF uses, one entry per distinct face, together with the pages each face
 * appears on. GetFonts loads the file with the DevExpress processor and passes each page's content
 * commands to Collect. Collect records every set-font command and descends into painted form
 * XObjects, down to a fixed nesting depth. Add builds a PdfFontInfo from each font through the Get
 * helpers and merges it into a dictionary keyed on name, type, encoding and embedding, so a repeat
 * only adds its page and any new base-font variant. The merged entries are returned sorted by
 * name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AlroVo.Helpers;
using DevExpress.Pdf;
using DevExpress.Pdf.Native;

namespace AlroVo.Helpers
{
    /// <summary>
    /// A font used somewhere in a document.
    /// </summary>
    internal sealed class PdfFontInfo
    {
        /// <summary>
        /// Holds the distinct page numbers the face was seen on, so PageCount does not grow when
        /// one page sets the font many times.
        /// </summary>
        private readonly HashSet<int> pages = new HashSet<int>();
        /// <summary>
        /// Holds the distinct base font names merged into this entry, compared ordinally, so each
        /// differently prefixed subset copy counts once.
        /// </summary>
        private readonly HashSet<string> variants = new HashSet<string>(StringComparer.Ordinal);

        public string Name { get; set; }
        public string BaseFont { get; set; }
        public string FontType { get; set; }
        public string Encoding { get; set; }
        public bool Embedded { get; set; }
        public bool Subset { get; set; }
        /// <summary>
        /// Sum over distinct variants of each variant's largest font program size, grown only
        /// through AddVariant; 0 when nothing is embedded.
        /// </summary>
        public long EmbeddedSize { get; set; }
        public string Style { get; set; }
        public string FontFamily { get; set; }
        public int PageCount { get { return pages.Count; } }
        public int VariantCount { get { return variants.Count; } }

        internal void AddPage(int pageNumber) { pages.Add(pageNumber); }

        /// <summary>
        /// Adds the embedded size once for each distinct base font name.
        /// </summary>
        internal void AddVariant(string baseFont, long size)
        {
            // Null names count as the empty string. Example: if ABCDEF+Arial (40000 bytes) and
            // GHIJKL+Arial (35000 bytes) both reduce to the name Arial, the total is 75000 however
            // many pages repeat either one.
            if (variants.Add(baseFont ?? string.Empty)) EmbeddedSize += size;
        }

        public string DisplayName
        {
            get
            {
                // A font flagged as a subset but not embedded shows the bare name; only embedded
                // fonts get a translated suffix.
                if (Embedded && Subset)
                    return Name + " (" + LocalizationHelper.TranslateText("Embedded Subset") + ")";
                if (Embedded)
                    return Name + " (" + LocalizationHelper.TranslateText("Embedded") + ")";
                return Name;
            }
        }
    }

    internal static class PdfFontHelper
    {
        /// <summary>
        /// At this depth, fonts set directly are still recorded, but no further nested forms are
        /// entered.
        /// </summary>
        private const int MaxFormDepth = 8;

        internal static List<PdfFontInfo> GetFonts(string filePath)
        {
            Dictionary<string, PdfFontInfo> fonts = new Dictionary<string, PdfFontInfo>(StringComparer.Ordinal);

            // Returns null rather than an empty list for an empty path or a missing file, which
            // callers must tell apart from a PDF with no fonts.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) return null;

            using (PdfDocumentProcessor processor = new PdfDocumentProcessor())
            {
                // FileShare.ReadWrite allows reading a file another process holds open for
                // writing. The stream can be closed right after loading because true is passed as
                // LoadDocument's detachStream argument.
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    processor.LoadDocument(stream, true);
                }

                int pageNumber = 0;
                foreach (PdfPage page in processor.Document.Pages)
                {
                    pageNumber++;
                    // A fresh visited set per page means a form shared by several pages is walked
                    // on each of them, so its fonts get every page number. Within one page, each
                    // form is walked once, which also stops cycles.
                    Collect(page.Commands, fonts, new HashSet<PdfForm>(), 0, pageNumber);
                }
            }

            List<PdfFontInfo> result = new List<PdfFontInfo>(fonts.Values);
            // Sorts with current-culture, case-insensitive comparison; entries with equal names
            // have no guaranteed order.
            result.Sort(delegate(PdfFontInfo x, PdfFontInfo y)
            {
                return string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase);
            });

            return result;
        }

        private static void Collect(PdfCommandList commands, Dictionary<string, PdfFontInfo> fonts, HashSet<PdfForm> visited, int depth, int pageNumber)
        {
            if (commands == null) return;

            foreach (PdfCommand command in commands)
            {
                PdfSetTextFontCommand textFont = command as PdfSetTextFontCommand;
                if (textFont != null)
                {
                    // Handled before the depth check, so fonts at the deepest allowed level are
                    // still counted.
                    Add(textFont.Font, fonts, pageNumber);
                    continue;
                }

                if (depth >= MaxFormDepth) continue;

                PdfPaintXObjectCommand paint = command as PdfPaintXObjectCommand;
                if (paint != null)
                {
                    PdfForm form = null;
                    // Any exception while resolving the XObject is swallowed, and the command is
                    // treated as not being a form, so the walk continues.
                    try { form = paint.XObject as PdfForm; }
                    catch { }

                    if (form != null && visited.Add(form))
                        Collect(form.Commands, fonts, visited, depth + 1, pageNumber);
                }
            }
        }

        private static void Add(PdfFont font, Dictionary<string, PdfFontInfo> fonts, int pageNumber)
        {
            if (font == null) return;

            long size = GetEmbeddedSize(font);

            // An entry is built for every font command, but when the key already exists only its
            // key is used. The first occurrence's BaseFont, Style and FontFamily therefore stay on
            // the entry. Type 3 fonts count as embedded with size 0, because GetEmbeddedSize reads
            // no data for them.
            PdfFontInfo info = new PdfFontInfo
            {
                Name = GetName(font),
                BaseFont = font.BaseFont,
                FontType = GetFontType(font),
                Encoding = GetEncoding(font),
                Subset = !string.IsNullOrEmpty(font.SubsetName),
                Embedded = size > 0 || font is PdfType3Font,
                Style = GetStyle(font),
                FontFamily = font.FontDescriptor != null ? font.FontDescriptor.FontFamily : null,
            };

            // One entry per distinct face, so the same font on a hundred pages is
            // one row and the pages it appears on are kept against it.
            string key = string.Join("|", new[] { info.Name, info.FontType, info.Encoding, info.Subset.ToString(), info.Embedded.ToString() });

            PdfFontInfo existing;
            if (!fonts.TryGetValue(key, out existing))
            {
                fonts.Add(key, info);
                existing = info;
            }

            existing.AddPage(pageNumber);
            existing.AddVariant(font.BaseFont, size);
        }

        /// <summary>
        /// Removes the six letter subset prefix from the name so two pages whose
        /// copies differ only in that prefix are still recognised as one font.
        /// </summary>
        private static string GetName(PdfFont font)
        {
            // FontName is preferred and BaseFont is the fallback. With neither, a translated
            // placeholder is used, so nameless fonts sharing a type and encoding merge into one
            // entry.
            string name = font.FontName;
            if (string.IsNullOrEmpty(name)) name = font.BaseFont;
            if (string.IsNullOrEmpty(name)) return LocalizationHelper.TranslateText("Unnamed font");

            int plus = name.IndexOf('+');
            // Only the position of the plus sign is checked: ABCDEF+Arial becomes Arial, while
            // ABCDEF+ and AB+Arial are kept whole.
            if (plus == 6 && name.Length > 7) name = name.Substring(plus + 1);

            return name;
        }

        private static string GetFontType(PdfFont font)
        {
            // The first match wins. Because is also matches derived classes, a font whose class
            // derives from one tested later still gets the earlier label. Only the Unknown label
            // is translated.
            if (font is PdfUnknownFont) return LocalizationHelper.TranslateText("Unknown");
            if (font is PdfTrueTypeFont) return "TrueType";
            if (font is PdfType3Font) return "Type 3";
            if (font is PdfMMType1Font) return "Type 1 (Multiple Master)";
            if (font is PdfType1Font) return "Type 1";
            if (font is PdfCIDType2Font) return "TrueType (CID)";
            if (font is PdfCIDType0Font) return "Type 1 (CID)";
            if (font is PdfType0Font) return "Type 0";
            return LocalizationHelper.TranslateText("Unknown");
        }

        /// <summary>
        /// Returns the byte length of the largest font program. Type 3 and unlisted classes get 0,
        /// which Add reads as not embedded unless the font is Type 3.
        /// </summary>
        private static long GetEmbeddedSize(PdfFont font)
        {
            PdfTrueTypeFont trueType = font as PdfTrueTypeFont;
            if (trueType != null) return Largest(trueType.FontFileData, trueType.OpenTypeFontFileData);

            PdfType1Font type1 = font as PdfType1Font;
            if (type1 != null) return Largest(type1.FontFileData, type1.CompactFontFileData, type1.OpenTypeFontFileData);

            PdfCIDType2Font cidTrueType = font as PdfCIDType2Font;
            if (cidTrueType != null) return Largest(cidTrueType.FontFileData, cidTrueType.OpenTypeFontFileData);

            PdfCIDType0Font cidType0 = font as PdfCIDType0Font;
            if (cidType0 != null) return Largest(cidType0.FontFileData, cidType0.CompactFontFileData, cidType0.OpenTypeFontFileData);

            return 0;
        }

        private static long Largest(params byte[][] candidates)
        {
            long largest = 0;
            foreach (byte[] candidate in candidates)
                if (candidate != null && candidate.Length > largest) largest = candidate.Length;
            return largest;
        }

        private static string GetStyle(PdfFont font)
        {
            PdfFontDescriptor descriptor = font.FontDescriptor;
            string baseFont = font.BaseFont ?? string.Empty;

            // A weight of 600 or more, the ForceBold flag, or Bold anywhere in the base font name
            // each mark the font bold. The name tests work without a descriptor, so
            // Helvetica-BoldOblique gives Bold Italic.
            bool bold = (descriptor != null && (descriptor.FontWeight >= 600 || (descriptor.Flags & PdfFontFlags.ForceBold) != 0))
                || baseFont.IndexOf("Bold", StringComparison.OrdinalIgnoreCase) >= 0;

            bool italic = (descriptor != null && (descriptor.ItalicAngle != 0.0 || (descriptor.Flags & PdfFontFlags.Italic) != 0))
                || baseFont.IndexOf("Italic", StringComparison.OrdinalIgnoreCase) >= 0
                || baseFont.IndexOf("Oblique", StringComparison.OrdinalIgnoreCase) >= 0;

            if (bold && italic) return LocalizationHelper.TranslateText("Bold Italic");
            if (bold) return LocalizationHelper.TranslateText("Bold");
            if (italic) return LocalizationHelper.TranslateText("Italic");

            return LocalizationHelper.TranslateText("Regular");
        }

        private static string GetEncoding(PdfFont font)
        {
            PdfSimpleFont simple = font as PdfSimpleFont;
            if (simple != null)
            {
                PdfSimpleFontEncoding encoding = simple.Encoding;
                if (encoding == null) return LocalizationHelper.TranslateText("Built-in");

                // Any Differences entry makes the encoding Custom, whatever its base encoding.
                if (encoding.Differences != null && encoding.Differences.Count > 0) return LocalizationHelper.TranslateText("Custom");

                switch (encoding.BaseEncoding)
                {
                    case PdfBaseEncoding.WinAnsi: return "WinAnsi";
                    case PdfBaseEncoding.MacRoman: return "MacRoman";
                    case PdfBaseEncoding.Standard: return "Standard";
                    // Base encoding names are returned untranslated; any other base encoding is
                    // reported as Built-in.
                    default: return LocalizationHelper.TranslateText("Built-in");
                }
            }

            PdfType0Font composite = font as PdfType0Font;
            if (composite != null)
            {
                PdfCompositeFontEncoding encoding = composite.Encoding;
                if (encoding == null) return LocalizationHelper.TranslateText("Built-in");

                PdfPredefinedCompositeFontEncoding predefined = encoding as PdfPredefinedCompositeFontEncoding;
                // A predefined encoding reports its own name, and an identity encoding reports its
                // writing direction. Anything else is Custom.
                if (predefined != null && !string.IsNullOrEmpty(predefined.Name)) return predefined.Name;

                if (encoding is PdfIdentityEncoding)
                    return encoding.IsVertical ? "Identity-V" : "Identity-H";

                return LocalizationHelper.TranslateText("Custom");
            }

            // Fonts that are neither simple nor Type 0 report Built-in.
            return LocalizationHelper.TranslateText("Built-in");
        }
    }
}
