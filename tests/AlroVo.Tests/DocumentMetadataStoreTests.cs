/*
 * Walks one viewer's pending metadata through its life: no changes at first, then a snapshot on
 * the first MarkChanged, then the same object on a later mark, then a standard set and cleared
 * twice. Changed is counted throughout. It reaches 2 after the two marks and 3 at the end. So
 * SetStandard and the two Clear calls together raise it once.
 */
using System;
using AlroVo.Helpers;
using DevExpress.XtraPdfViewer;
using Xunit;

namespace AlroVo.Tests
{
    public class DocumentMetadataStoreTests
    {
        [Fact]
        public void SnapshotsTheDocumentOnTheFirstChangeAndForgetsItOnClear()
        {
            PdfViewer viewer = TestPdf.OpenInViewer(TestPdf.Create(TestPdf.TempPath()));
            int changes = 0;
            Action counted = () => changes++;
            // Changed is static, so the handler is removed in finally; otherwise later tests would
            // keep incrementing this closure.
            DocumentMetadataStore.Changed += counted;
            try
            {
                Assert.False(DocumentMetadataStore.HasChanges(viewer));
                DocumentMetadataStore.MarkChanged(viewer, viewer.DocumentProperties);
                PdfDocumentMetadata pending = DocumentMetadataStore.Get(viewer);
                Assert.True(DocumentMetadataStore.HasChanges(viewer));
                Assert.Equal(PdfStandard.Other, pending.Standard);
                Assert.Equal(viewer.DocumentProperties.Version, pending.Version);
                Assert.Equal(viewer.DocumentProperties.Producer, pending.Producer);

                // A later change keeps the first snapshot and the edits made to it.
                pending.Title = "Edited";
                // Passing null is accepted here because the snapshot already exists, and the Title
                // edit on it survives.
                DocumentMetadataStore.MarkChanged(viewer, null);
                Assert.Same(pending, DocumentMetadataStore.Get(viewer));
                Assert.Equal(2, changes);

                DocumentMetadataStore.SetStandard(viewer, PdfStandard.PdfA2b);
                Assert.Equal(PdfStandard.PdfA2b, DocumentMetadataStore.GetStandard(viewer));
                DocumentMetadataStore.Clear(viewer);
                // A second Clear with nothing pending must not throw.
                DocumentMetadataStore.Clear(viewer);

                Assert.False(DocumentMetadataStore.HasChanges(viewer));
                Assert.Equal(PdfStandard.Normal, DocumentMetadataStore.GetStandard(viewer));
                Assert.Equal(3, changes);
            }
            finally
            {
                DocumentMetadataStore.Changed -= counted;
                viewer.FindForm().Dispose();
            }
        }
    }
}
