// Stand-in for DevExpress: the annotation facade of a document and of its pages, written from the
// program's callers over PDFsharp's object model (the page's /Annots array, read afresh each time).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Sharp = PdfSharp.Pdf;

namespace DevExpress.Pdf
{
    public class PdfDocumentFacade
    {
        readonly PdfDocument document;

        internal PdfDocumentFacade(PdfDocument document)
        {
            this.document = document;
        }

        /// <summary>One facade per page, 0-based.</summary>
        public IReadOnlyList<PdfPageFacade> Pages
        {
            get
            {
                List<PdfPageFacade> pages = new List<PdfPageFacade>();
                foreach (PdfPage page in document.Pages)
                    pages.Add(new PdfPageFacade(page.SharpPage));
                return pages;
            }
        }

        /// <summary>
        /// Draws the normal appearance of every annotation the predicate chooses into its page's
        /// content, as a form XObject placed on the annotation's rectangle, and removes the annotation.
        /// </summary>
        public void FlattenAnnotations(Predicate<PdfAnnotationFacade> predicate)
        {
            foreach (PdfPageFacade page in Pages)
                page.Flatten(predicate);
        }
    }

    public class PdfPageFacade
    {
        readonly Sharp.PdfPage page;

        internal PdfPageFacade(Sharp.PdfPage page)
        {
            this.page = page;
        }

        /// <summary>Every annotation of the page, read from its /Annots array on each call.</summary>
        public IReadOnlyList<PdfAnnotationFacade> Annotations
        {
            get
            {
                List<PdfAnnotationFacade> annotations = new List<PdfAnnotationFacade>();
                Sharp.PdfArray annots = page.Elements.GetArray("/Annots");
                if (annots == null)
                    return annotations;
                for (int i = 0; i < annots.Elements.Count; i++)
                {
                    Sharp.PdfDictionary annotation = annots.Elements.GetDictionary(i);
                    if (annotation != null)
                        annotations.Add(PdfAnnotationFacade.Create(page, annotation));
                }
                return annotations;
            }
        }

        public PdfFreeTextAnnotationFacade AddFreeTextAnnotation(PdfRectangle rectangle, string text)
        {
            PdfFreeTextAnnotationFacade annotation = new PdfFreeTextAnnotationFacade(page, NewAnnotation("/FreeText", rectangle));
            annotation.Contents = text;
            annotation.SetStyle(new FacadeTextStyle { FontName = "Helvetica", FontSize = 12, FontColor = new PdfRGBColor(0, 0, 0) });
            annotation.RebuildAppearance();
            return annotation;
        }

        public PdfInkAnnotationFacade AddInkAnnotation(IList<IList<PdfPoint>> inks)
        {
            PdfInkAnnotationFacade annotation = new PdfInkAnnotationFacade(page, NewAnnotation("/Ink", new PdfRectangle(0, 0, 0, 0)));
            foreach (IList<PdfPoint> stroke in inks)
                annotation.Inks.Add(new List<PdfPoint>(stroke).ToArray());
            annotation.Color = new PdfRGBColor(0, 0, 0);
            annotation.BorderWidth = 1;
            annotation.RebuildAppearance();
            return annotation;
        }

        /// <summary>A /Stamp whose appearance shows the picture, its alpha kept as a soft mask.</summary>
        public PdfRubberStampAnnotationFacade AddRubberStampAnnotation(PdfRectangle rectangle, Image image)
        {
            PdfRubberStampAnnotationFacade annotation = new PdfRubberStampAnnotationFacade(page, NewAnnotation("/Stamp", rectangle));
            annotation.SetImage(FacadeAppearance.CreateImage(page.Owner, image));
            annotation.RebuildAppearance();
            return annotation;
        }

        Sharp.PdfDictionary NewAnnotation(string subtype, PdfRectangle rectangle)
        {
            Sharp.PdfDocument owner = page.Owner;
            Sharp.PdfDictionary annotation = new Sharp.PdfDictionary(owner);
            annotation.Elements.SetName("/Type", "/Annot");
            annotation.Elements.SetName("/Subtype", subtype);
            annotation.Elements["/Rect"] = FacadeAppearance.Array(owner, rectangle.Left, rectangle.Bottom, rectangle.Right, rectangle.Top);
            // Printed, like the page it sits on.
            annotation.Elements.SetInteger("/F", 4);
            annotation.Elements["/M"] = new Sharp.PdfString(SharpObjects.FormatDate(DateTimeOffset.Now));
            owner.Internals.AddObject(annotation);
            annotation.Elements.SetReference("/P", page);

            Sharp.PdfArray annots = page.Elements.GetArray("/Annots");
            if (annots == null)
            {
                annots = new Sharp.PdfArray(owner);
                page.Elements["/Annots"] = annots;
            }
            annots.Elements.Add(annotation.Reference);
            return annotation;
        }

        internal void Flatten(Predicate<PdfAnnotationFacade> predicate)
        {
            StringBuilder content = new StringBuilder();
            foreach (PdfAnnotationFacade annotation in Annotations)
            {
                if (!predicate(annotation))
                    continue;
                Sharp.PdfDictionary form = annotation.NormalAppearance();
                if (form == null)
                {
                    annotation.RebuildAppearance();
                    form = annotation.NormalAppearance();
                }
                // Hidden annotations (flag bit 2) leave nothing on the page.
                bool hidden = (annotation.Dictionary.Elements.GetInteger("/F") & 2) != 0;
                if (form != null && !hidden)
                    content.Append(FacadeAppearance.PlaceForm(page, form, annotation.Rectangle));
                annotation.Remove();
            }
            if (content.Length == 0)
                return;

            // The page's own content is wrapped in q/Q so a state it leaves behind cannot move or
            // recolour what is drawn after it.
            SetContent(page.Contents.PrependContent(), "q\n");
            SetContent(page.Contents.AppendContent(), "Q\n" + content);
        }

        static void SetContent(Sharp.PdfDictionary content, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            if (content.Stream == null)
                content.CreateStream(bytes);
            else
                content.Stream.Value = bytes;
        }
    }
}
