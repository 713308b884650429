/*
 * Replaces the PDF viewer's Save As command so that objects the user added can be flattened and
 * edited document metadata can be written. Install swaps the viewer's command factory for one that
 * hands out AnnotationSaveAsCommand for SaveAsFile and passes every other command id to the
 * factory it replaced. The command asks about flattening only when editable objects exist, and it
 * falls back to the stock save when neither flattening nor metadata changes are involved.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Pdf;
using DevExpress.XtraEditors;
using DevExpress.XtraPdfViewer;
using DevExpress.XtraPdfViewer.Commands;
using AlroVo.Helpers;

namespace AlroVo.Annotations {
    // Save As dialog: objects the user placed can be flattened into the pages before saving
    internal sealed class AnnotationSaveAsCommand : PdfSaveAsFileCommand {
        readonly PdfViewer viewer;

        // Raised before the save starts
        internal static event Action<PdfViewer> BeforeSave;

        public AnnotationSaveAsCommand(PdfViewer viewer) : base(viewer) {
            this.viewer = viewer;
        }

        protected override void ExecuteInternal() {
            // Subscribers run before anything is checked, so the checks that follow see any
            // changes they make.
            BeforeSave?.Invoke(viewer);
            bool metadataChanged = DocumentMetadataStore.HasChanges(viewer);
            if(!AnnotationKinds.HasEditableObjects(viewer)) {
                // Changed metadata still needs the own save path
                if(metadataChanged)
                    SaveDocument(false);
                else
                    base.ExecuteInternal();
                return;
            }
            string message = LocalizationHelper.TranslateText("This document contains signatures, text, drawings or pictures added with PDF Studio. Do you want to flatten them into the pages before saving?") + Environment.NewLine + Environment.NewLine +
                LocalizationHelper.TranslateText("Yes: they become part of the page and can no longer be moved, resized or removed.") + Environment.NewLine + LocalizationHelper.TranslateText("No: they are saved and stay editable.");
            // Cancel, or closing the box, matches neither branch below, so nothing is saved.
            DialogResult choice = XtraMessageBox.Show(viewer.FindForm(), message, LocalizationHelper.TranslateText("Flatten"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if(choice == DialogResult.No) {
                if(metadataChanged)
                    SaveDocument(false);
                else
                    base.ExecuteInternal();
            }
            else if(choice == DialogResult.Yes)
                SaveDocument(true);
        }

        /// <summary>
        /// Asks for a destination and flattens if requested. It then writes with the viewer's own
        /// save, or through PdfMetadataHelper when metadata is stored for this viewer, and reports
        /// the conversion outcome.
        /// </summary>
        void SaveDocument(bool flatten) {
            string destination;
            using(SaveFileDialog dialog = new SaveFileDialog()) {
                dialog.Title = LocalizationHelper.TranslateText("Save as");
                dialog.Filter = LocalizationHelper.TranslateText("PDF files") + " (*.pdf)|*.pdf";
                dialog.DefaultExt = "pdf";
                dialog.AddExtension = true;
                dialog.OverwritePrompt = true;
                string sourcePath = viewer.DocumentFilePath;
                // When the document has a path, the dialog starts at that file's folder and name,
                // so the default is to overwrite it after the overwrite prompt.
                if(!string.IsNullOrEmpty(sourcePath)) {
                    dialog.InitialDirectory = System.IO.Path.GetDirectoryName(sourcePath);
                    dialog.FileName = System.IO.Path.GetFileName(sourcePath);
                }
                // This return comes before any flattening, so cancelling the dialog leaves the
                // editable objects untouched.
                if(dialog.ShowDialog(viewer.FindForm()) != DialogResult.OK)
                    return;
                destination = dialog.FileName;
            }
            try {
                if(flatten)
                    AnnotationKinds.FlattenEditableObjects(viewer);
                PdfDocumentMetadata metadata = DocumentMetadataStore.Get(viewer);
                if(metadata == null) {
                    viewer.SaveDocument(destination);
                }
                else {
                    PdfConversionOutcome outcome = PdfMetadataHelper.SaveWithMetadata(viewer, destination, metadata, DocumentMetadataStore.GetStandard(viewer));
                    ReportConversion(outcome, metadata.Standard);
                }
                // Stored metadata changes are cleared only after a save that completed without an
                // exception.
                DocumentMetadataStore.Clear(viewer);
            }
            catch(Exception exception) {
                // Any failure, including one during flattening, is shown as a message and not
                // rethrown, and the stored metadata is then kept.
                XtraMessageBox.Show(viewer.FindForm(), exception.Message, Application.ProductName + " - Error occurred (save)", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        void ReportConversion(PdfConversionOutcome outcome, PdfStandard standard) {
            // Nothing is shown when no outcome is returned or the conversion succeeded without
            // remarks.
            if(outcome == null || (outcome.Converted && outcome.Issues.Count == 0))
                return;
            string standardText = PdfStandardHelper.Describe(standard, PdfACompatibility.None);
            string message = outcome.Converted
                ? string.Format(LocalizationHelper.TranslateText("The document was saved as {0}, with remarks:"), standardText)
                : string.Format(LocalizationHelper.TranslateText("The document could not be saved as {0}. It was saved unchanged in that respect."), standardText);
            if(outcome.Issues.Count > 0)
                message += Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, outcome.Issues.Take(10).ToArray());
            XtraMessageBox.Show(viewer.FindForm(), message, LocalizationHelper.TranslateText("Document standard"), MessageBoxButtons.OK, outcome.Converted ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
        }
    }

    // Keeps the ribbon's Save button on the command above instead of the stock one
    internal sealed class AnnotationCommandFactoryService : DevExpress.XtraPdfViewer.IPdfViewerCommandFactoryService {
        readonly PdfViewer viewer;
        readonly DevExpress.XtraPdfViewer.IPdfViewerCommandFactoryService inner;

        AnnotationCommandFactoryService(PdfViewer viewer, DevExpress.XtraPdfViewer.IPdfViewerCommandFactoryService inner) {
            this.viewer = viewer;
            this.inner = inner;
        }

        /// <summary>
        /// Does nothing when the viewer has no factory or already has this one, so calling it again
        /// does not wrap the wrapper.
        /// </summary>
        internal static void Install(PdfViewer viewer) {
            DevExpress.XtraPdfViewer.IPdfViewerCommandFactoryService current = viewer.GetService<DevExpress.XtraPdfViewer.IPdfViewerCommandFactoryService>();
            if(current == null || current is AnnotationCommandFactoryService)
                return;
            viewer.RemoveService(typeof(DevExpress.XtraPdfViewer.IPdfViewerCommandFactoryService));
            viewer.AddService(typeof(DevExpress.XtraPdfViewer.IPdfViewerCommandFactoryService), new AnnotationCommandFactoryService(viewer, current));
        }

        public DevExpress.XtraPdfViewer.Commands.PdfViewerCommand CreateCommand(DevExpress.XtraPdfViewer.Commands.PdfViewerCommandId id) {
            if(id == DevExpress.XtraPdfViewer.Commands.PdfViewerCommandId.SaveAsFile)
                return new AnnotationSaveAsCommand(viewer);
            return inner.CreateCommand(id);
        }
    }
}
