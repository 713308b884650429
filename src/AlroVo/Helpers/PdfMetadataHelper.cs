/*
 * Holds a PDF's document information and writes it back into a file. PdfDocumentMetadata carries
 * the editable values and compares two snapshots, so a caller can tell whether anything changed.
 * SaveWithMetadata first saves the viewer's document to a temporary file and may convert it to
 * another standard. It then passes the file to Apply, which sets the info dictionary, header
 * version, dates and XMP and saves to the target path. Finally the result is reloaded in the
 * viewer with its zoom and page restored. Version strings map to file versions through
 * ToFileVersion, which accepts the same values listed in KnownVersions.
 */
using System;
using System.IO;
using System.Reflection;
using DevExpress.Pdf;
using DevExpress.Pdf.Native;
using DevExpress.Pdf.Native.Bridge;
using DevExpress.XtraPdfViewer;

namespace AlroVo.Helpers
{
    /// <summary>
    /// Reads and writes the information PDF Studio can show about a document.
    /// </summary>
    internal sealed class PdfDocumentMetadata
    {
        public string Title { get; set; }
        public string Author { get; set; }
        public string Subject { get; set; }
        public string Keywords { get; set; }
        public string Application { get; set; }
        public string Producer { get; set; }
        public DateTimeOffset? Created { get; set; }
        public DateTimeOffset? Modified { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Not filled by ReadFrom, so it keeps its default until a caller sets it. SaveWithMetadata
        /// compares it with the current standard to decide whether to convert.
        /// </summary>
        public PdfStandard Standard { get; set; }

        internal static PdfDocumentMetadata ReadFrom(PdfDocumentProperties properties)
        {
            // A null source gives an empty instance rather than null.
            if (properties == null) return new PdfDocumentMetadata();

            return new PdfDocumentMetadata
            {
                Title = properties.Title,
                Author = properties.Author,
                Subject = properties.Subject,
                Keywords = properties.Keywords,
                Application = properties.Application,
                Producer = properties.Producer,
                Created = properties.CreationDate,
                Modified = properties.ModificationDate,
                Version = properties.Version,
            };
        }

        /// <summary>
        /// A shallow copy is enough, because every member is a string, a nullable date or an enum
        /// value.
        /// </summary>
        internal PdfDocumentMetadata Clone() => (PdfDocumentMetadata)MemberwiseClone();

        /// <summary>
        /// True when the two hold the same information.
        /// </summary>
        internal bool SameAs(PdfDocumentMetadata other)
        {
            if (other == null) return false;

            // Null and empty strings count as equal, and text is compared ordinally.
            // DateTimeOffset values compare as instants, so the same moment written with different
            // offsets still matches.
            return Same(Title, other.Title)
                && Same(Author, other.Author)
                && Same(Subject, other.Subject)
                && Same(Keywords, other.Keywords)
                && Same(Application, other.Application)
                && Same(Producer, other.Producer)
                && Same(Version, other.Version)
                && Standard == other.Standard
                && Nullable.Equals(Created, other.Created)
                && Nullable.Equals(Modified, other.Modified);
        }

        private static bool Same(string left, string right)
        {
            return string.Equals(left ?? string.Empty, right ?? string.Empty, StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// Sets the dictionary and XMP metadata on a PDF, and the header version.
    /// </summary>
    internal static class PdfMetadataHelper
    {
        /// <summary>
        /// The versions PDF Studio will say it is writing.
        /// </summary>
        internal static readonly string[] KnownVersions =
        {
            "1.0", "1.1", "1.2", "1.3", "1.4", "1.5", "1.6", "1.7", "2.0",
        };

        /// <summary>
        /// Writes the information onto an existing document.
        /// </summary>
        internal static void Apply(string sourcePath, string destinationPath, PdfDocumentMetadata metadata,
            bool removePdfAMarking = false, bool needsOutputIntent = false)
        {
            if (metadata == null) throw new ArgumentNullException("metadata");

            using (PdfDocumentProcessor processor = new PdfDocumentProcessor())
            {
                using (FileStream stream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    processor.LoadDocument(stream, true);
                }

                PdfDocument document = processor.Document;
                // OrNull passes empty fields as null rather than as empty strings. Application is
                // written to the Creator entry.
                document.Title = OrNull(metadata.Title);
                document.Author = OrNull(metadata.Author);
                document.Subject = OrNull(metadata.Subject);
                document.Keywords = OrNull(metadata.Keywords);
                document.Creator = OrNull(metadata.Application);
                document.Producer = OrNull(metadata.Producer);

                // These three steps log and swallow their own failures, so the document is still
                // saved with whatever could be set.
                SetVersion(document, metadata.Version);
                SetDates(document, metadata);
                SetXmp(document, metadata, removePdfAMarking);

                if (needsOutputIntent) PdfStandardHelper.EnsureOutputIntent(document);

                // Turning off the automatic updates keeps the dates and XMP just written from
                // being replaced during the save.
                PdfSaveOptions options = new PdfSaveOptions();
                options.DisableCreationDateUpdate = true;
                options.DisableModDateUpdate = true;
                options.DisableMetadataUpdate = true;
                processor.SaveDocument(destinationPath, options);
            }
        }

        /// <summary>
        /// Saves the open document to a temporary file, rewrites its information,
        /// and reopens it in place, including any conversion to another standard
        /// made on the way.
        /// </summary>
        internal static PdfConversionOutcome SaveWithMetadata(PdfViewer viewer, string path,
            PdfDocumentMetadata metadata, PdfStandard currentStandard)
        {
            // metadata is read before the try block, so a null value throws here and no temporary
            // file is made.
            PdfStandard desired = metadata.Standard;
            PdfConversionOutcome standardOutcome = null;
            string converted = null;
            string saved = Path.Combine(Path.GetTempPath(), "PdfStudio-" + Guid.NewGuid().ToString("N") + ".pdf");

            try
            {
                // Page and zoom are captured before the document is closed, so they can be
                // restored after reloading.
                int page = viewer.CurrentPageNumber;
                PdfZoomMode zoomMode = viewer.ZoomMode;
                float zoom = viewer.ZoomFactor;

                viewer.SaveDocument(saved);
                viewer.CloseDocument();

                string sourcePath = saved;
                bool removePdfAMarking = false;
                // If the standard is unchanged, nothing is converted. Basic strips the PDF/A
                // marking from the XMP, and Other changes nothing. Any other target is converted
                // into a second temporary file, which is used only when the outcome reports
                // Converted; otherwise the saved copy is written as it is.
                if (desired != currentStandard)
                {
                    if (desired == PdfStandard.Basic)
                    {
                        removePdfAMarking = true;
                    }
                    else if (desired != PdfStandard.Other)
                    {
                        converted = Path.Combine(Path.GetTempPath(),
                            "PdfStudio-" + Guid.NewGuid().ToString("N") + ".pdf");
                        standardOutcome = PdfStandardHelper.Convert(saved, converted, desired);
                        if (standardOutcome.Converted) sourcePath = converted;
                    }
                }

                // An output intent is requested for every target except Basic and Other, even when
                // the standard is unchanged or the conversion did not succeed.
                bool needsOutputIntent = desired != PdfStandard.Basic && desired != PdfStandard.Other;
                Apply(sourcePath, path, metadata, removePdfAMarking, needsOutputIntent);

                viewer.LoadDocument(path);

                // A custom zoom is restored by its factor; any other mode is restored by the mode
                // itself.
                if (zoomMode == PdfZoomMode.Custom) viewer.ZoomFactor = zoom;
                else viewer.ZoomMode = zoomMode;

                RestorePage(viewer, page);
            }
            catch
            {
                // When the save fails after the viewer closed the document, the temporary copy
                // with the edits is shown again and kept, so the edits are not lost.
                if (!viewer.IsDocumentOpened && File.Exists(saved))
                {
                    viewer.LoadDocument(saved);
                    saved = null;
                }
                throw;
            }
            finally
            {
                // The finally block deletes the temporary files even when the save throws, except
                // the copy given back to the viewer; only IOException is ignored, so cleanup never
                // hides the original failure.
                foreach (string item in new[] { saved, converted })
                {
                    if (item == null) continue;
                    try
                    {
                        if (File.Exists(item)) File.Delete(item);
                    }
                    catch (IOException)
                    {
                    }
                }
            }

            // Null unless a conversion to another standard was attempted.
            return standardOutcome;
        }

        private static void RestorePage(PdfViewer viewer, int page)
        {
            // Page 1 or lower needs nothing. A page past the reloaded count is skipped, such as
            // page 12 when the file now has 10 pages.
            if (page <= 1 || page > viewer.PageCount) return;

            viewer.CurrentPageNumber = page;

            // BeginInvoke needs a window handle, so without one only the immediate assignment
            // above is made.
            if (!viewer.IsHandleCreated) return;

            // The page is set again once queued messages have run. Open state and page count are
            // checked again because they may have changed in between, and errors are only logged.
            viewer.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (viewer.IsDocumentOpened && page <= viewer.PageCount)
                        viewer.CurrentPageNumber = page;
                }
                catch (Exception ex)
                {
                    LogHelper.LogEvent("The page could not be restored after saving: " + ex.Message);
                }
            }));
        }

        private static void SetXmp(PdfDocument document, PdfDocumentMetadata metadata, bool removePdfAMarking)
        {
            try
            {
                // The existing XMP bytes, or null when there are none, are updated with the
                // values. A null result leaves the document's XMP as it was.
                byte[] xmp = PdfXmpHelper.Update(document.Metadata != null ? document.Metadata.Data : null,
                    metadata, removePdfAMarking);

                if (xmp != null) ((IPdfDocument)document).XmpRawMetadata = xmp;
            }
            catch (Exception ex)
            {
                LogHelper.LogEvent("The XMP metadata could not be written: " + ex.Message);
            }
        }

        private static string OrNull(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// Applies the version to the header.
        /// </summary>
        private static void SetVersion(PdfDocument document, string version)
        {
            PdfFileVersion target = ToFileVersion(version);
            // Unknown or unchanged versions are left alone: "1.7" on a document that is already
            // 1.7 does nothing.
            if (target == PdfFileVersion.Unknown || target == document.Version) return;

            try
            {
                // The setter is looked up by reflection, including a non-public one. If there is
                // none, that is logged rather than thrown.
                PropertyInfo property = typeof(PdfDocument).GetProperty("Version");
                MethodInfo setter = property != null ? property.GetSetMethod(true) : null;

                if (setter != null) setter.Invoke(document, new object[] { target });
                else LogHelper.LogEvent("The PDF version could not be written: no setter on PdfDocument.Version");
            }
            catch (Exception ex)
            {
                LogHelper.LogEvent("The PDF version could not be written: " + ex.Message);
            }
        }

        private static void SetDates(PdfDocument document, PdfDocumentMetadata metadata)
        {
            try
            {
                ((IPdfDocument)document).CreationDate = metadata.Created;
                ((IPdfDocument)document).ModDate = metadata.Modified;
            }
            catch (Exception ex)
            {
                LogHelper.LogEvent("The document dates could not be written: " + ex.Message);
            }
        }

        internal static PdfFileVersion ToFileVersion(string version)
        {
            if (string.IsNullOrEmpty(version)) return PdfFileVersion.Unknown;

            // Only exact numbers match after trimming: " 1.4 " gives Pdf_1_4, while "1.4.0" or
            // "PDF-1.4" give Unknown.
            switch (version.Trim())
            {
                case "1.0": return PdfFileVersion.Pdf_1_0;
                case "1.1": return PdfFileVersion.Pdf_1_1;
                case "1.2": return PdfFileVersion.Pdf_1_2;
                case "1.3": return PdfFileVersion.Pdf_1_3;
                case "1.4": return PdfFileVersion.Pdf_1_4;
                case "1.5": return PdfFileVersion.Pdf_1_5;
                case "1.6": return PdfFileVersion.Pdf_1_6;
                case "1.7": return PdfFileVersion.Pdf_1_7;
                case "2.0": return PdfFileVersion.Pdf_2_0;
                default: return PdfFileVersion.Unknown;
            }
        }
    }
}
