/*
 * Maps between the app's PdfStandard choices and DevExpress PDF/A compatibility values, builds
 * display labels, and converts files to PDF/A-1b, 2b or 3b. Convert collects the converter's
 * status and issues in a PdfConversionOutcome and writes the destination unless the report says
 * Fail. EnsureOutputIntent adds an sRGB output intent, read from the Windows color folder, to a
 * document that has none, reaching DevExpress constructors by reflection. Failures in conversion
 * and intent creation are logged rather than thrown.
 */
using DevExpress.Pdf;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AlroVo.Helpers
{
    /// <summary>
    /// Converted is set only after the file was saved, and Failed on a Fail report or any
    /// exception. Issues holds "Severity: Message" lines or the exception message.
    /// </summary>
    internal sealed class PdfConversionOutcome
    {
        public bool Converted { get; set; }
        public bool Failed { get; set; }
        public string Status { get; set; }
        public System.Collections.Generic.List<string> Issues { get; } = new System.Collections.Generic.List<string>();
    }

    internal static class PdfStandardHelper
    {
        /// <summary>
        /// Other is not listed here: FromCompatibility returns it for levels outside these, and
        /// DocumentMetadataStore.MarkChanged assigns it to edited snapshots.
        /// </summary>
        internal static readonly PdfStandard[] Choices = { PdfStandard.Normal, PdfStandard.PdfA1b,
            PdfStandard.PdfA2b, PdfStandard.PdfA3b };

        internal static string Describe(PdfStandard standard, PdfACompatibility actual)
        {
            switch (standard)
            {
                case PdfStandard.PdfA1b: return "PDF/A-1b";
                case PdfStandard.PdfA2b: return "PDF/A-2b";
                case PdfStandard.PdfA3b: return "PDF/A-3b";
                // Other has no fixed label, so the label comes from the document's actual
                // compatibility value.
                case PdfStandard.Other: return DescribeCompatibility(actual);
                default: return LocalizationHelper.TranslateText("Normal PDF");
            }
        }

        internal static string DescribeCompatibility(PdfACompatibility compatibility)
        {
            string code = compatibility.ToString();
            // A value that is not PdfA followed by at least one more character, such as None,
            // reads as normal PDF.
            if (!code.StartsWith("PdfA", StringComparison.Ordinal) || code.Length < 5)
                return LocalizationHelper.TranslateText("Normal PDF");
            // The rest is split into leading digits and a suffix: PdfA2b gives number 2 and
            // variant b, so the label is PDF/A-2b.
            string level = code.Substring(4);
            string number = new string(level.TakeWhile(char.IsDigit).ToArray());
            string variant = level.Substring(number.Length);
            return string.IsNullOrEmpty(variant) ? "PDF/A-" + number : "PDF/A-" + number + variant.ToLowerInvariant();
        }

        internal static PdfStandard FromCompatibility(PdfACompatibility compatibility)
        {
            switch (compatibility)
            {
                case PdfACompatibility.None: return PdfStandard.Normal;
                case PdfACompatibility.PdfA1b: return PdfStandard.PdfA1b;
                case PdfACompatibility.PdfA2b: return PdfStandard.PdfA2b;
                case PdfACompatibility.PdfA3b: return PdfStandard.PdfA3b;
                default: return PdfStandard.Other;
            }
        }

        internal static string RequiredVersion(PdfStandard standard)
        {
            switch (standard)
            {
                case PdfStandard.PdfA1b: return "1.4";
                case PdfStandard.PdfA2b:
                case PdfStandard.PdfA3b: return "1.7";
                default: return null;
            }
        }

        private static PdfCompatibility ToCompatibility(PdfStandard standard)
        {
            switch (standard)
            {
                case PdfStandard.PdfA1b: return PdfCompatibility.PdfA1b;
                case PdfStandard.PdfA2b: return PdfCompatibility.PdfA2b;
                case PdfStandard.PdfA3b: return PdfCompatibility.PdfA3b;
                // Normal and Other have no target compatibility. When this is reached from
                // Convert, the exception is caught and reported as a failed outcome.
                default: throw new ArgumentOutOfRangeException(nameof(standard));
            }
        }

        internal static void EnsureOutputIntent(PdfDocument document)
        {
            try
            {
                // An existing output intent is kept as it is, and nothing is added.
                if (document.OutputIntents != null && document.OutputIntents.Count > 0)
                    return;
                byte[] profile = ReadSrgbProfile();
                if (profile == null)
                    return;

                // The constructors are looked up by signature, public or not, so that if they are
                // absent the method stops with a log entry instead of failing.
                BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                ConstructorInfo colorSpaceConstructor = typeof(PdfICCBasedColorSpace)
                    .GetConstructor(any, null, new[] { typeof(int), typeof(byte[]) }, null);
                ConstructorInfo intentConstructor = typeof(PdfOutputIntent)
                    .GetConstructor(any, null, new[] { typeof(string), typeof(PdfICCBasedColorSpace) }, null);
                if (colorSpaceConstructor == null || intentConstructor == null)
                {
                    LogHelper.LogEvent("No output intent was added: DevExpress no longer offers those constructors");
                    return;
                }

                object colorSpace = colorSpaceConstructor.Invoke(new object[] { 3, profile });
                object intent = intentConstructor.Invoke(new object[] { SrgbConditionIdentifier, colorSpace });
                // The intent is added through the non-generic IList interface. If OutputIntents
                // does not implement it, nothing is added.
                System.Collections.IList intents = document.OutputIntents as System.Collections.IList;
                if (intents == null)
                {
                    LogHelper.LogEvent("No output intent was added: the document does not take one");
                    return;
                }
                intents.Add(intent);
            }
            catch (Exception ex)
            {
                LogHelper.LogEvent("No output intent was added: " + ex.Message);
            }
        }

        private static byte[] ReadSrgbProfile()
        {
            // The profile is read from the color directory under the Windows system folder. When
            // the file is missing or unreadable, null is returned after logging.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System),
                @"spool\drivers\color\sRGB Color Space Profile.icm");
            try
            {
                if (File.Exists(path))
                    return File.ReadAllBytes(path);
                LogHelper.LogEvent("No output intent was added: " + path + " is missing");
            }
            catch (Exception ex)
            {
                LogHelper.LogEvent("The sRGB profile could not be read: " + ex.Message);
            }
            return null;
        }

        internal static PdfACompatibility ReadCompatibility(string filePath)
        {
            using (PdfDocumentProcessor processor = new PdfDocumentProcessor())
            {
                // FileShare.ReadWrite lets the file be read while another process has it open for
                // writing. The stream is closed as soon as loading ends, before the compatibility
                // is read.
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    processor.LoadDocument(stream, true);
                return processor.Document.PdfACompatibility;
            }
        }

        private const string SrgbConditionIdentifier = "sRGB IEC61966-2.1";

        internal static PdfConversionOutcome Convert(string sourcePath, string destinationPath, PdfStandard standard)
        {
            var outcome = new PdfConversionOutcome();
            try
            {
                using (var converter = new PdfDocumentConverter(sourcePath, null))
                {
                    // A standard outside the three PDF/A choices throws here and ends in the catch
                    // below.
                    converter.Convert(ToCompatibility(standard));
                    var report = converter.ConversionReport;
                    if (report != null)
                    {
                        outcome.Status = report.ConversionStatus.ToString();
                        // Only a Fail status blocks saving. Any other status saves the file and
                        // keeps its issues in the outcome, and with no report at all the file is
                        // saved too.
                        outcome.Failed = report.ConversionStatus == PdfConversionStatus.Fail;
                        if (report.Issues != null)
                            foreach (var issue in report.Issues)
                                outcome.Issues.Add(string.Format("{0}: {1}", issue.Severity, issue.Message));
                    }
                    if (!outcome.Failed)
                    {
                        converter.SaveDocument(destinationPath);
                        outcome.Converted = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one raised while saving, leaves Converted false and
                // becomes an issue line.
                outcome.Failed = true;
                outcome.Issues.Add(ex.Message);
                LogHelper.LogEvent("The document could not be converted: " + ex);
            }
            return outcome;
        }
    }
}
