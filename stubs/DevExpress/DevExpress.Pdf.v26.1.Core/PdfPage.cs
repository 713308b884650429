// Stand-in for DevExpress: one page of a PdfDocument, over its PDFsharp page.
using Sharp = PdfSharp.Pdf;

namespace DevExpress.Pdf
{
    public class PdfPage
    {
        readonly PdfDocument document;

        internal PdfPage(PdfDocument document, Sharp.PdfPage sharpPage)
        {
            this.document = document;
            SharpPage = sharpPage;
        }

        /// <summary>The PDFsharp page this stands for; the annotation facade works on it.</summary>
        internal Sharp.PdfPage SharpPage { get; }

        /// <summary>The /CropBox, or the /MediaBox when the page has none (US Letter when it lacks both).</summary>
        public PdfRectangle CropBox
        {
            get { return Box("/CropBox") ?? Box("/MediaBox") ?? new PdfRectangle(0, 0, 612, 792); }
        }

        /// <summary>The page's /Rotate as 0, 90, 180 or 270.</summary>
        public int Rotate
        {
            get
            {
                Sharp.PdfItem item = Inherited("/Rotate");
                int rotate = (int)SharpObjects.Number(item, 0) % 360;
                if (rotate < 0)
                    rotate += 360;
                return rotate / 90 * 90;
            }
        }

        /// <summary>The page's content read afresh, in order (see PdfCommandList).</summary>
        public PdfCommandList Commands
        {
            get
            {
                Sharp.PdfDictionary resources = SharpObjects.Resolve(Inherited("/Resources")) as Sharp.PdfDictionary;
                return PdfCommandList.Read(document, PdfSharp.Pdf.Content.ContentReader.ReadContent(SharpPage), resources);
            }
        }

        /// <summary>The entry from the page or the nearest page-tree node above it that has it.</summary>
        Sharp.PdfItem Inherited(string key)
        {
            Sharp.PdfDictionary node = SharpPage;
            for (int depth = 0; node != null && depth < 64; depth++)
            {
                if (node.Elements.ContainsKey(key))
                    return SharpObjects.Resolve(node.Elements[key]);
                node = SharpObjects.Dictionary(node, "/Parent");
            }
            return null;
        }

        PdfRectangle Box(string key)
        {
            Sharp.PdfItem item = Inherited(key);
            // PDFsharp turns the box arrays it reads into its own rectangle items.
            Sharp.PdfRectangle rectangle = item as Sharp.PdfRectangle;
            if (rectangle != null)
                return new PdfRectangle(rectangle.X1, rectangle.Y1, rectangle.X2, rectangle.Y2);
            Sharp.PdfArray array = item as Sharp.PdfArray;
            if (array == null || array.Elements.Count != 4)
                return null;
            return new PdfRectangle(SharpObjects.Number(array.Elements[0], 0), SharpObjects.Number(array.Elements[1], 0),
                SharpObjects.Number(array.Elements[2], 0), SharpObjects.Number(array.Elements[3], 0));
        }
    }
}
