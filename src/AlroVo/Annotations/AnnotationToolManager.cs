/*
 * Coordinates the annotation tools on a PdfViewer so that starting signature placement, text entry
 * or ink drawing stops the other two and clears the edit selection first. Each Start method, every
 * tool's Ended event and the edit controller's text-edit request all raise ActiveToolChanged. A
 * newly placed item becomes the selection through the Placed handler. The static BeforeSave hook
 * commits pending text before a save. Dispose must run to unhook it, since a static event keeps
 * its subscriber alive. The style getters and setters act on the selected annotation when its kind
 * matches, else on the tool's own style.
 */
using System;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;

namespace AlroVo.Annotations {
    internal sealed class AnnotationToolManager : IDisposable {
        internal event EventHandler ActiveToolChanged;

        internal readonly Signatures.SignaturePlacementController Placement = new Signatures.SignaturePlacementController();
        internal readonly AnnotationEditController Edit = new AnnotationEditController();
        internal readonly TextTool Text = new TextTool();
        internal readonly InkTool Ink = new InkTool();

        internal AnnotationToolManager() {
            // After a placement finishes, the new annotation is selected by its viewer, page and
            // name.
            Placement.Placed += delegate(object sender, AnnotationEventArgs e) { Edit.Select(e.Viewer, e.PageNumber, e.AnnotationName); };
            Placement.Ended += RaiseChanged;
            Text.Ended += RaiseChanged;
            Ink.Ended += RaiseChanged;
            // Editing an existing text annotation stops the other tools and drops the selection
            // before the text tool takes the annotation over.
            Edit.TextEditRequested += delegate(object sender, AnnotationEventArgs e) {
                Placement.Cancel();
                Ink.Stop();
                Edit.Deselect();
                Text.EditExisting(e.Viewer, e.PageNumber, e.AnnotationName);
                RaiseChanged(this, EventArgs.Empty);
            };
            AnnotationSaveAsCommand.BeforeSave += CommitPending;
        }

        internal AnnotationTool ActiveTool {
            get {
                // The tools are checked in a fixed order, so if more than one reported active,
                // Placement would win over Text, and Text over Ink.
                if (Placement.IsActive) return AnnotationTool.Placement;
                if (Text.IsActive) return AnnotationTool.Text;
                if (Ink.IsActive) return AnnotationTool.Ink;
                return AnnotationTool.None;
            }
        }

        internal void Attach(PdfViewer viewer) {
            // Moving to a different viewer cancels every tool because they may still hold the
            // previous one; re-attaching the same viewer leaves a running tool alone.
            if (!ReferenceEquals(Edit.Viewer, viewer)) CancelAll();
            Edit.Attach(viewer);
        }

        internal void Detach() {
            CancelAll();
            Edit.Detach();
        }

        internal void CancelAll() {
            Placement.Cancel();
            Text.Stop();
            Ink.Stop();
        }

        internal void CommitPending(PdfViewer viewer) {
            // The viewer being saved is matched by reference, so saving one document does not
            // commit text typed in another viewer.
            if (ReferenceEquals(Text.Viewer, viewer)) Text.CommitPending();
        }

        internal void StartPlacement(PdfViewer viewer, System.Drawing.Image image, AnnotationKind kind) {
            Text.Stop();
            Ink.Stop();
            Edit.Deselect();
            Placement.Start(viewer, image, kind);
            RaiseChanged(this, EventArgs.Empty);
        }

        internal void StartText(PdfViewer viewer) {
            Placement.Cancel();
            Ink.Stop();
            Edit.Deselect();
            Text.Start(viewer);
            RaiseChanged(this, EventArgs.Empty);
        }

        internal void StartInk(PdfViewer viewer) {
            Placement.Cancel();
            Text.Stop();
            Edit.Deselect();
            Ink.Start(viewer);
            RaiseChanged(this, EventArgs.Empty);
        }

        /// <summary>The text style for the ribbon: the selected comment's, else the tool's.</summary>
        internal TextStyle CurrentTextStyle {
            get {
                PdfFreeTextAnnotationFacade text = Edit.SelectedAnnotation as PdfFreeTextAnnotationFacade;
                // The selection's style is used only when it is a free-text facade and also marked
                // as the Text kind. Otherwise a clone is returned, so edits in the ribbon do not
                // change the tool's style until SetTextStyle is called.
                return text != null && Edit.SelectedKind == AnnotationKind.Text ? TextStyle.From(text) : Text.Style.Clone();
            }
        }

        /// <summary>The ink style for the ribbon: the selected highlight's, else the tool's.</summary>
        internal InkStyle CurrentInkStyle {
            get {
                PdfInkAnnotationFacade ink = Edit.SelectedAnnotation as PdfInkAnnotationFacade;
                return ink != null && Edit.SelectedKind == AnnotationKind.Ink ? InkStyle.From(ink) : Ink.Style.Clone();
            }
        }

        /// <summary>
        /// Sets the tool's style and writes it into the user settings. If a text annotation is
        /// selected, it is restyled too and redrawn at once.
        /// </summary>
        internal void SetTextStyle(TextStyle style) {
            Text.SetStyle(style);
            style.Save();
            PdfFreeTextAnnotationFacade text = Edit.SelectedAnnotation as PdfFreeTextAnnotationFacade;
            if (text != null && Edit.SelectedKind == AnnotationKind.Text) {
                style.ApplyTo(text);
                Edit.Viewer.Invalidate();
                Edit.Refresh();
            }
        }

        internal void SetInkStyle(InkStyle style) {
            // Mirrors SetTextStyle for ink: the tool, the settings, then the selected ink
            // annotation if its kind is Ink.
            Ink.SetStyle(style);
            style.Save();
            PdfInkAnnotationFacade ink = Edit.SelectedAnnotation as PdfInkAnnotationFacade;
            if (ink != null && Edit.SelectedKind == AnnotationKind.Ink) {
                style.ApplyTo(ink);
                Edit.Viewer.Invalidate();
                Edit.Refresh();
            }
        }

        public void Dispose() {
            // The static event is unhooked first so a save during or after disposal no longer
            // reaches this instance.
            AnnotationSaveAsCommand.BeforeSave -= CommitPending;
            Placement.Dispose();
            Text.Dispose();
            Ink.Dispose();
            Edit.Dispose();
        }

        private void RaiseChanged(object sender, EventArgs e) {
            EventHandler handler = ActiveToolChanged;
            // The manager is always passed as sender, whichever tool raised the event. The
            // EventHandler signature lets the method subscribe directly to the tools' Ended
            // events.
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
