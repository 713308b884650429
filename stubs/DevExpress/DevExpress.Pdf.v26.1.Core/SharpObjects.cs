// Stand-in for DevExpress: small readers of PDFsharp objects shared by the document model.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Sharp = PdfSharp.Pdf;

namespace DevExpress.Pdf
{
    internal static class SharpObjects
    {
        /// <summary>The item, with an indirect reference followed.</summary>
        internal static Sharp.PdfItem Resolve(Sharp.PdfItem item)
        {
            Sharp.Advanced.PdfReference reference = item as Sharp.Advanced.PdfReference;
            return reference != null ? reference.Value : item;
        }

        internal static Sharp.PdfDictionary Dictionary(Sharp.PdfDictionary owner, string key)
        {
            return owner == null ? null : Resolve(owner.Elements[key]) as Sharp.PdfDictionary;
        }

        internal static Sharp.PdfArray Array(Sharp.PdfDictionary owner, string key)
        {
            return owner == null ? null : Resolve(owner.Elements[key]) as Sharp.PdfArray;
        }

        /// <summary>A text string entry, or null.</summary>
        internal static string Text(Sharp.PdfDictionary owner, string key)
        {
            return owner != null && Resolve(owner.Elements[key]) is Sharp.PdfString ? owner.Elements.GetString(key) : null;
        }

        /// <summary>A name entry without its slash, or null.</summary>
        internal static string Name(Sharp.PdfDictionary owner, string key)
        {
            Sharp.PdfName name = owner == null ? null : Resolve(owner.Elements[key]) as Sharp.PdfName;
            return name != null ? name.Value.TrimStart('/') : null;
        }

        internal static double Number(Sharp.PdfItem item, double fallback)
        {
            item = Resolve(item);
            if (item is Sharp.PdfInteger)
                return ((Sharp.PdfInteger)item).Value;
            if (item is Sharp.PdfReal)
                return ((Sharp.PdfReal)item).Value;
            if (item is Sharp.PdfLongInteger)
                return ((Sharp.PdfLongInteger)item).Value;
            return fallback;
        }

        /// <summary>The decoded data of a stream dictionary, or null.</summary>
        internal static byte[] StreamData(Sharp.PdfDictionary dictionary)
        {
            if (dictionary == null || dictionary.Stream == null)
                return null;
            try
            {
                return dictionary.Stream.UnfilteredValue;
            }
            catch (Exception)
            {
                return dictionary.Stream.Value;
            }
        }

        /// <summary>A new indirect stream dictionary holding the data Flate-compressed.</summary>
        internal static Sharp.PdfDictionary CompressedStream(Sharp.PdfDocument document, byte[] data)
        {
            Sharp.PdfDictionary dictionary = new Sharp.PdfDictionary(document);
            byte[] packed = new PdfSharp.Pdf.Filters.FlateDecode().Encode(data, Sharp.PdfFlateEncodeMode.Default);
            dictionary.CreateStream(packed);
            dictionary.Elements.SetName("/Filter", "/FlateDecode");
            document.Internals.AddObject(dictionary);
            return dictionary;
        }

        /// <summary>Parses a PDF date (D:YYYYMMDDHHmmSSOHH'mm'), or null.</summary>
        internal static DateTimeOffset? ParseDate(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            Match m = Regex.Match(text.Trim(), @"^(?:D:)?(\d{4})(\d{2})?(\d{2})?(\d{2})?(\d{2})?(\d{2})?(?:([Zz+\-])(\d{2})?'?(\d{2})?'?)?");
            if (!m.Success)
                return null;
            try
            {
                int year = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                int month = Part(m.Groups[2], 1), day = Part(m.Groups[3], 1);
                int hour = Part(m.Groups[4], 0), minute = Part(m.Groups[5], 0), second = Part(m.Groups[6], 0);
                TimeSpan offset = TimeSpan.Zero;
                if (m.Groups[7].Success && m.Groups[7].Value != "Z" && m.Groups[7].Value != "z")
                {
                    offset = new TimeSpan(Part(m.Groups[8], 0), Part(m.Groups[9], 0), 0);
                    if (m.Groups[7].Value == "-")
                        offset = offset.Negate();
                }
                else if (!m.Groups[7].Success)
                {
                    offset = TimeZoneInfo.Local.GetUtcOffset(new DateTime(year, month, day, hour, minute, second));
                }
                return new DateTimeOffset(year, month, day, hour, minute, second, offset);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        internal static string FormatDate(DateTimeOffset value)
        {
            string date = value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            TimeSpan offset = value.Offset;
            if (offset == TimeSpan.Zero)
                return "D:" + date + "Z";
            string sign = offset < TimeSpan.Zero ? "-" : "+";
            offset = offset.Duration();
            return string.Format(CultureInfo.InvariantCulture, "D:{0}{1}{2:00}'{3:00}'", date, sign, offset.Hours, offset.Minutes);
        }

        static int Part(Group group, int fallback)
        {
            return group.Success && group.Value.Length > 0 ? int.Parse(group.Value, CultureInfo.InvariantCulture) : fallback;
        }
    }
}
