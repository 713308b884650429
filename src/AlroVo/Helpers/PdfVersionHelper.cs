/*
 * Appends the publication year to a PDF version label, accepting either the bare number or one
 * prefixed with PDF.
 */
using System;
using System.Collections.Generic;

namespace AlroVo.Helpers
{
    /// <summary>
    /// Adds the year a PDF version was published to its label.
    /// </summary>
    internal static class PdfVersionHelper
    {
        private static readonly Dictionary<string, int> versionYears = new Dictionary<string, int>(StringComparer.Ordinal)
        {
            { "1.0", 1993 },
            { "1.1", 1996 },
            { "1.2", 1996 },
            { "1.3", 2000 },
            { "1.4", 2001 },
            { "1.5", 2003 },
            { "1.6", 2004 },
            { "1.7", 2006 },
            { "2.0", 2017 },
        };

        internal static string Describe(string version)
        {
            // Null or empty input is returned as given.
            if (string.IsNullOrEmpty(version)) return version;

            string number = version.Trim();
            // The caller's original text is kept in the result: "PDF 1.7" gives "PDF 1.7 (2006)".
            // "PDF-1.7" leaves "-1.7", which has no entry, so it is returned unchanged.
            if (number.StartsWith("PDF", StringComparison.OrdinalIgnoreCase))
                number = number.Substring(3).Trim();

            int year;
            return versionYears.TryGetValue(number, out year)
                ? string.Format("{0} ({1})", version, year)
                : version;
        }
    }
}
