/*
 * Keeps per-viewer document state in two static dictionaries keyed by the PdfViewer instance:
 * metadata edits waiting to be saved, and the PDF standard chosen for the document. Set,
 * MarkChanged and Clear raise Changed so listeners can refresh, but SetStandard raises nothing. A
 * viewer counts as changed while it has a pending entry, until Set with null or Clear removes that
 * entry.
 */
using DevExpress.XtraPdfViewer;
using System;
using System.Collections.Generic;

namespace AlroVo.Helpers
{
    internal static class DocumentMetadataStore
    {
        private static readonly Dictionary<PdfViewer, PdfDocumentMetadata> pending =
            new Dictionary<PdfViewer, PdfDocumentMetadata>();

        private static readonly Dictionary<PdfViewer, PdfStandard> standards =
            new Dictionary<PdfViewer, PdfStandard>();

        internal static event Action Changed;

        /// <summary>
        /// A null metadata discards the pending edit, and Changed fires either way, even when
        /// nothing was stored.
        /// </summary>
        internal static void Set(PdfViewer viewer, PdfDocumentMetadata metadata)
        {
            if (viewer == null)
                return;
            if (metadata == null)
                pending.Remove(viewer);
            else
                pending[viewer] = metadata;
            Changed?.Invoke();
        }

        internal static void SetStandard(PdfViewer viewer, PdfStandard standard)
        {
            if (viewer != null)
                standards[viewer] = standard;
        }

        internal static PdfStandard GetStandard(PdfViewer viewer)
        {
            // A viewer that was never given a standard, and a null viewer, both read as Normal.
            return viewer != null && standards.TryGetValue(viewer, out PdfStandard standard)
                ? standard : PdfStandard.Normal;
        }

        internal static PdfDocumentMetadata Get(PdfViewer viewer)
        {
            return viewer != null && pending.TryGetValue(viewer, out PdfDocumentMetadata pendingMetadata)
                ? pendingMetadata : null;
        }

        internal static bool HasChanges(PdfViewer viewer)
        {
            return Get(viewer) != null;
        }

        internal static void MarkChanged(PdfViewer viewer, DevExpress.XtraPdfViewer.PdfDocumentProperties properties)
        {
            if (viewer == null)
                return;
            // Only the first call snapshots the current properties, so later calls keep any
            // earlier edits. The snapshot's Standard becomes Other.
            if (Get(viewer) == null)
            {
                PdfDocumentMetadata current = PdfDocumentMetadata.ReadFrom(properties);
                current.Standard = PdfStandard.Other;
                pending[viewer] = current;
            }
            Changed?.Invoke();
        }

        internal static void Clear(PdfViewer viewer)
        {
            if (viewer != null)
                standards.Remove(viewer);
            if (viewer != null && pending.Remove(viewer))
                Changed?.Invoke();
        }
    }
}
