using System;
using System.Linq;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;

namespace AlroVo.Annotations
{
  /// <summary>
  /// Identifies the editable objects this program placed on a page.  The kind marker always
  /// ends up in the annotation name: a signature is a stamp (RubberStamp), an image is a stamp
  /// as well, text is a free-text callout (FreeText) and ink is an Ink annotation.
  /// </summary>
  internal static class AnnotationKinds
  {
    /// <summary>
    /// Annotation names start with these prefixes; changing one makes objects in existing documents
    /// uneditable.
    /// </summary>
    internal const string SignaturePrefix = "BullzipSignature-";
    internal const string ImagePrefix = "BullzipImage-";
    internal const string TextPrefix = "BullzipText-";
    internal const string InkPrefix = "BullzipInk-";

    internal static string NewName(AnnotationKind kind)
    {
      // The GUID keeps names unique, which Find relies on to resolve the selection by name.
      return PrefixOf(kind) + Guid.NewGuid().ToString("N");
    }

    internal static string PrefixOf(AnnotationKind kind)
    {
      switch (kind)
      {
        case AnnotationKind.Signature:
          return SignaturePrefix;

        case AnnotationKind.Image:
          return ImagePrefix;

        case AnnotationKind.Text:
          return TextPrefix;

        case AnnotationKind.Ink:
          return InkPrefix;
      }

      throw new ArgumentOutOfRangeException("kind");
    }

    internal static AnnotationKind KindOf(PdfAnnotationFacade annotation)
    {
      string name = annotation == null ? null : annotation.Name;

      if (name == null)
        return AnnotationKind.None;

      // Prefix and annotation type must both match, so a renamed foreign annotation of another
      // type is not treated as editable.
      if (name.StartsWith(SignaturePrefix, StringComparison.Ordinal) && annotation.Type == PdfAnnotationType.RubberStamp)
        return AnnotationKind.Signature;

      if (name.StartsWith(ImagePrefix, StringComparison.Ordinal) && annotation.Type == PdfAnnotationType.RubberStamp)
        return AnnotationKind.Image;

      if (name.StartsWith(TextPrefix, StringComparison.Ordinal) && annotation.Type == PdfAnnotationType.FreeText)
        return AnnotationKind.Text;

      if (name.StartsWith(InkPrefix, StringComparison.Ordinal) && annotation.Type == PdfAnnotationType.Ink)
        return AnnotationKind.Ink;

      return AnnotationKind.None;
    }

    internal static bool IsEditable(PdfAnnotationFacade annotation)
    {
      return KindOf(annotation) != AnnotationKind.None;
    }

    /// <summary>
    /// Corner drags resize proportionally for every kind except text notes, which may be
    /// stretched in any direction.
    /// </summary>
    internal static bool KeepsAspectRatio(AnnotationKind kind)
    {
      return kind != AnnotationKind.Text;
    }

    internal static bool HasEditableObjects(PdfViewer viewer)
    {
      if (viewer == null || viewer.IsDisposed || viewer.PageCount <= 0)
        return false;

      return viewer.GetDocumentFacade().Pages.Any(page => page.Annotations.Any(IsEditable));
    }

    /// <summary>
    /// Looks the annotation up again by its page and name.
    /// </summary>
    internal static PdfAnnotationFacade Find(PdfViewer viewer, int pageNumber, string annotationName)
    {
      if (viewer == null || viewer.IsDisposed || pageNumber < 1 || pageNumber > viewer.PageCount || annotationName == null)
        return null;

      // The first match is taken; names made by NewName are unique, so duplicates only come from
      // outside.
      return viewer.GetDocumentFacade().Pages[pageNumber - 1].Annotations
        .FirstOrDefault(a => a.Name == annotationName && IsEditable(a));
    }

    /// <summary>
    /// Burns every editable object into page content and removes the annotations.
    /// </summary>
    internal static void FlattenEditableObjects(PdfViewer viewer)
    {
      // Only objects recognised by their prefix are burned in; all other annotations stay as they
      // are.
      viewer.GetDocumentFacade().FlattenAnnotations(a => IsEditable(a));
      viewer.Invalidate();
    }
  }
}
