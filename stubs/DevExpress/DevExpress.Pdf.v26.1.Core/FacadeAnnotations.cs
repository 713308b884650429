// Stand-in for DevExpress: the annotation facades, written from the program's callers. Each one
// reads and writes its annotation dictionary directly (PDFsharp's object model), so every change is
// in the document at once and is written by the next save.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Sharp = PdfSharp.Pdf;

namespace DevExpress.Pdf
{
    public class PdfAnnotationFacade
    {
        internal readonly Sharp.PdfPage Page;
        internal readonly Sharp.PdfDictionary Dictionary;

        internal PdfAnnotationFacade(Sharp.PdfPage page, Sharp.PdfDictionary dictionary)
        {
            Page = page;
            Dictionary = dictionary;
        }

        internal static PdfAnnotationFacade Create(Sharp.PdfPage page, Sharp.PdfDictionary dictionary)
        {
            switch (dictionary.Elements.GetName("/Subtype"))
            {
                case "/FreeText":
                    return new PdfFreeTextAnnotationFacade(page, dictionary);
                case "/Ink":
                    return new PdfInkAnnotationFacade(page, dictionary);
                case "/Stamp":
                    return new PdfRubberStampAnnotationFacade(page, dictionary);
                default:
                    return new PdfAnnotationFacade(page, dictionary);
            }
        }

        /// <summary>The annotation's name (/NM).</summary>
        public string Name
        {
            get { return GetText("/NM"); }
            set { SetText("/NM", value); }
        }

        public PdfAnnotationType Type
        {
            get
            {
                string subtype = Dictionary.Elements.GetName("/Subtype");
                if (subtype == "/Stamp")
                    return PdfAnnotationType.RubberStamp;
                PdfAnnotationType type;
                if (subtype.Length > 1 && char.IsLetter(subtype[1]) && Enum.TryParse(subtype.Substring(1), false, out type) && type != PdfAnnotationType.RubberStamp)
                    return type;
                return PdfAnnotationType.Unknown;
            }
        }

        /// <summary>The annotation's /Rect in page space.</summary>
        public virtual PdfRectangle Rectangle
        {
            get
            {
                Sharp.PdfArray rect = Dictionary.Elements.GetArray("/Rect");
                if (rect == null || rect.Elements.Count < 4)
                    return new PdfRectangle(0, 0, 0, 0);
                return new PdfRectangle(rect.Elements.GetReal(0), rect.Elements.GetReal(1), rect.Elements.GetReal(2), rect.Elements.GetReal(3));
            }
            set { Dictionary.Elements["/Rect"] = FacadeAppearance.Array(Page.Owner, value.Left, value.Bottom, value.Right, value.Top); }
        }

        public string Contents
        {
            get { return GetText("/Contents"); }
            set { SetText("/Contents", value); }
        }

        public string Subject
        {
            get { return GetText("/Subj"); }
            set { SetText("/Subj", value); }
        }

        public DateTimeOffset? CreationDate
        {
            get { return SharpObjects.ParseDate(GetText("/CreationDate")); }
            set { SetText("/CreationDate", value.HasValue ? SharpObjects.FormatDate(value.Value) : null); }
        }

        /// <summary>The annotation's colour (/C): the fill behind a free text, the line of an ink; null when it has none.</summary>
        public PdfRGBColor Color
        {
            get
            {
                Sharp.PdfArray color = Dictionary.Elements.GetArray("/C");
                if (color == null)
                    return null;
                double[] c = new double[color.Elements.Count];
                for (int i = 0; i < c.Length; i++)
                    c[i] = color.Elements.GetReal(i);
                return FacadeAppearance.ToRgb(c);
            }
            set
            {
                if (value == null)
                    Dictionary.Elements.Remove("/C");
                else
                    Dictionary.Elements["/C"] = FacadeAppearance.Array(Page.Owner, value.R, value.G, value.B);
            }
        }

        /// <summary>The border (or ink line) width in points: /BS /W, else the third number of /Border, else 1.</summary>
        public double BorderWidth
        {
            get
            {
                Sharp.PdfDictionary bs = Dictionary.Elements.GetDictionary("/BS");
                if (bs != null && bs.Elements.ContainsKey("/W"))
                    return bs.Elements.GetReal("/W");
                Sharp.PdfArray border = Dictionary.Elements.GetArray("/Border");
                if (border != null && border.Elements.Count >= 3)
                    return border.Elements.GetReal(2);
                return 1;
            }
            set
            {
                BorderStyleDictionary().Elements["/W"] = new Sharp.PdfReal(value);
                Dictionary.Elements.Remove("/Border");
            }
        }

        /// <summary>The constant opacity (/CA), 0..1; 1 when absent.</summary>
        public double Opacity
        {
            get { return Dictionary.Elements.ContainsKey("/CA") ? Dictionary.Elements.GetReal("/CA") : 1; }
            set { Dictionary.Elements["/CA"] = new Sharp.PdfReal(Math.Max(0, Math.Min(1, value))); }
        }

        /// <summary>Takes the annotation (and its pop-up, if any) off its page.</summary>
        public void Remove()
        {
            Sharp.PdfArray annots = Page.Elements.GetArray("/Annots");
            if (annots == null)
                return;
            Sharp.PdfDictionary popup = Dictionary.Elements.GetDictionary("/Popup");
            for (int i = annots.Elements.Count - 1; i >= 0; i--)
            {
                Sharp.PdfDictionary annotation = annots.Elements.GetDictionary(i);
                if (ReferenceEquals(annotation, Dictionary) || (popup != null && ReferenceEquals(annotation, popup)))
                    annots.Elements.RemoveAt(i);
            }
            if (annots.Elements.Count == 0)
                Page.Elements.Remove("/Annots");
        }

        /// <summary>
        /// Writes the normal appearance (/AP /N) from the annotation's current properties. Kinds this
        /// facade does not draw keep the appearance they have.
        /// </summary>
        public virtual void RebuildAppearance()
        {
        }

        /// <summary>The form XObject of the normal appearance, or null when there is none.</summary>
        internal Sharp.PdfDictionary NormalAppearance()
        {
            Sharp.PdfDictionary ap = Dictionary.Elements.GetDictionary("/AP");
            Sharp.PdfDictionary normal = ap == null ? null : ap.Elements.GetDictionary("/N");
            // Without a stream /N holds one appearance per state, and /AS names the current one.
            if (normal != null && normal.Stream == null)
                normal = Dictionary.Elements.ContainsKey("/AS") ? normal.Elements.GetDictionary(Dictionary.Elements.GetName("/AS")) : null;
            return normal != null && normal.Stream != null ? normal : null;
        }

        internal Sharp.PdfDictionary BorderStyleDictionary()
        {
            Sharp.PdfDictionary bs = Dictionary.Elements.GetDictionary("/BS");
            if (bs == null)
            {
                bs = new Sharp.PdfDictionary(Page.Owner);
                bs.Elements.SetName("/Type", "/Border");
                Dictionary.Elements["/BS"] = bs;
            }
            return bs;
        }

        /// <summary>
        /// The page's /Rotate (0, 90, 180 or 270). Text and pictures are drawn turned back by it, so
        /// they stand upright as the page is shown; their box is then the rectangle as seen.
        /// </summary>
        internal int PageRotation
        {
            get { return (Page.Rotate % 360 + 360) % 360 / 90 * 90; }
        }

        /// <summary>The rectangle's width and height as the rotated page shows them.</summary>
        internal double[] UprightSize()
        {
            PdfRectangle rectangle = Rectangle;
            return PageRotation % 180 == 0 ? new[] { rectangle.Width, rectangle.Height } : new[] { rectangle.Height, rectangle.Width };
        }

        /// <summary>Makes the content the normal appearance; an upright one is turned back by the page's rotation.</summary>
        internal void SetAppearance(string content, Sharp.PdfDictionary resources, bool upright)
        {
            PdfRectangle rectangle = Rectangle;
            double[] size = upright ? UprightSize() : new[] { rectangle.Width, rectangle.Height };
            Sharp.PdfDictionary form = FacadeAppearance.CreateForm(Page.Owner, size[0], size[1], upright ? PageRotation : 0, content, resources);
            Sharp.PdfDictionary ap = new Sharp.PdfDictionary(Page.Owner);
            ap.Elements.SetReference("/N", form);
            Dictionary.Elements["/AP"] = ap;
            Dictionary.Elements.Remove("/AS");
        }

        internal string GetText(string key)
        {
            return SharpObjects.Text(Dictionary, key);
        }

        void SetText(string key, string value)
        {
            if (value == null)
            {
                Dictionary.Elements.Remove(key);
                return;
            }
            bool ascii = true;
            foreach (char c in value)
                ascii &= c < 127;
            // Text beyond ASCII is written as UTF-16 so any language survives.
            Dictionary.Elements[key] = ascii ? new Sharp.PdfString(value) : new Sharp.PdfString(value, Sharp.PdfStringEncoding.Unicode);
        }
    }

    /// <summary>
    /// A /FreeText note. The font size and colour are kept in /DA (as a reader expects them), the
    /// font family, weight and slant also in /DS.
    /// </summary>
    public class PdfFreeTextAnnotationFacade : PdfAnnotationFacade
    {
        internal PdfFreeTextAnnotationFacade(Sharp.PdfPage page, Sharp.PdfDictionary dictionary)
            : base(page, dictionary)
        {
        }

        public string FontName
        {
            get { return GetStyle().FontName; }
            set { ChangeStyle(style => style.FontName = value); }
        }

        public double FontSize
        {
            get { return GetStyle().FontSize; }
            set { ChangeStyle(style => style.FontSize = value); }
        }

        public PdfRGBColor FontColor
        {
            get { return GetStyle().FontColor; }
            set { ChangeStyle(style => style.FontColor = value); }
        }

        public bool FontBold
        {
            get { return GetStyle().FontBold; }
            set { ChangeStyle(style => style.FontBold = value); }
        }

        public bool FontItalic
        {
            get { return GetStyle().FontItalic; }
            set { ChangeStyle(style => style.FontItalic = value); }
        }

        /// <summary>
        /// The text in Helvetica (bold and oblique as chosen) at the font size and colour, wrapped at the
        /// rectangle's width, over the fill colour and inside the border when those are set.
        /// </summary>
        public override void RebuildAppearance()
        {
            double[] size = UprightSize();
            FacadeTextStyle style = GetStyle();
            SetAppearance(FacadeAppearance.TextContent(size[0], size[1], Contents ?? "", style, Color, BorderWidth, Opacity),
                FacadeAppearance.TextResources(Page.Owner, style, Opacity), true);
        }

        internal FacadeTextStyle GetStyle()
        {
            return FacadeTextStyle.Parse(GetText("/DA"), GetText("/DS"));
        }

        void ChangeStyle(Action<FacadeTextStyle> change)
        {
            FacadeTextStyle style = GetStyle();
            change(style);
            SetStyle(style);
        }

        internal void SetStyle(FacadeTextStyle style)
        {
            Dictionary.Elements["/DA"] = new Sharp.PdfString(style.ToDefaultAppearance());
            Dictionary.Elements["/DS"] = new Sharp.PdfString(style.ToDefaultStyle());
        }
    }

    /// <summary>An /Ink drawing: its strokes are the /InkList, drawn with the colour, width, dash and opacity.</summary>
    public class PdfInkAnnotationFacade : PdfAnnotationFacade
    {
        internal PdfInkAnnotationFacade(Sharp.PdfPage page, Sharp.PdfDictionary dictionary)
            : base(page, dictionary)
        {
        }

        /// <summary>The strokes, in page space. Adding or clearing (what the program does) writes /InkList at once.</summary>
        public IList<PdfPoint[]> Inks
        {
            get { return new InkList(this); }
        }

        /// <summary>/BS /S with its /D dash pattern (in units of the line width, as drawn on screen).</summary>
        public PdfBorderStyle BorderStyle
        {
            get
            {
                Sharp.PdfDictionary bs = Dictionary.Elements.GetDictionary("/BS");
                if (bs == null || bs.Elements.GetName("/S") != "/D")
                    return PdfBorderStyle.Solid;
                Sharp.PdfArray dash = bs.Elements.GetArray("/D");
                int count = dash == null ? 0 : dash.Elements.Count;
                if (count >= 6)
                    return PdfBorderStyle.DashDotDot;
                if (count >= 4)
                    return PdfBorderStyle.DashDot;
                // Equal on and off parts make dots; a longer on part is a dash.
                if (count == 2 && dash.Elements.GetReal(0) <= dash.Elements.GetReal(1) * 1.5)
                    return PdfBorderStyle.Dot;
                return PdfBorderStyle.Dash;
            }
            set
            {
                Sharp.PdfDictionary bs = BorderStyleDictionary();
                double[] pattern = FacadeAppearance.DashPattern(value, BorderWidth);
                if (pattern == null)
                {
                    bs.Elements.SetName("/S", "/S");
                    bs.Elements.Remove("/D");
                }
                else
                {
                    bs.Elements.SetName("/S", "/D");
                    bs.Elements["/D"] = FacadeAppearance.Array(Page.Owner, pattern);
                }
            }
        }

        /// <summary>Moving or sizing the rectangle carries the strokes along with it.</summary>
        public override PdfRectangle Rectangle
        {
            get { return base.Rectangle; }
            set
            {
                PdfRectangle old = base.Rectangle;
                base.Rectangle = value;
                double sx = old.Width > 0 ? value.Width / old.Width : 1;
                double sy = old.Height > 0 ? value.Height / old.Height : 1;
                List<PdfPoint[]> strokes = ReadInks();
                foreach (PdfPoint[] stroke in strokes)
                {
                    for (int i = 0; i < stroke.Length; i++)
                        stroke[i] = new PdfPoint(value.Left + (stroke[i].X - old.Left) * sx, value.Bottom + (stroke[i].Y - old.Bottom) * sy);
                }
                WriteInks(strokes);
            }
        }

        /// <summary>
        /// Sets the rectangle to the strokes' bounds widened by the line width, and draws the strokes
        /// with round joins (and round caps when solid).
        /// </summary>
        public override void RebuildAppearance()
        {
            List<PdfPoint[]> strokes = ReadInks();
            double width = BorderWidth;
            double left = double.MaxValue, bottom = double.MaxValue, right = double.MinValue, top = double.MinValue;
            foreach (PdfPoint[] stroke in strokes)
            {
                foreach (PdfPoint point in stroke)
                {
                    left = Math.Min(left, point.X);
                    bottom = Math.Min(bottom, point.Y);
                    right = Math.Max(right, point.X);
                    top = Math.Max(top, point.Y);
                }
            }
            if (left > right)
            {
                PdfRectangle current = Rectangle;
                left = right = current.Left;
                bottom = top = current.Bottom;
            }
            double margin = Math.Max(width, 1) / 2 + 1;
            PdfRectangle bounds = new PdfRectangle(left - margin, bottom - margin, right + margin, top + margin);
            base.Rectangle = bounds;
            SetAppearance(FacadeAppearance.InkContent(bounds, strokes, Color, width, BorderStyle, Opacity),
                FacadeAppearance.OpacityResources(Page.Owner, Opacity), false);
        }

        internal List<PdfPoint[]> ReadInks()
        {
            List<PdfPoint[]> strokes = new List<PdfPoint[]>();
            Sharp.PdfArray inkList = Dictionary.Elements.GetArray("/InkList");
            if (inkList == null)
                return strokes;
            for (int i = 0; i < inkList.Elements.Count; i++)
            {
                Sharp.PdfArray path = inkList.Elements.GetArray(i);
                if (path == null)
                    continue;
                PdfPoint[] stroke = new PdfPoint[path.Elements.Count / 2];
                for (int j = 0; j < stroke.Length; j++)
                    stroke[j] = new PdfPoint(path.Elements.GetReal(2 * j), path.Elements.GetReal(2 * j + 1));
                strokes.Add(stroke);
            }
            return strokes;
        }

        internal void WriteInks(IEnumerable<PdfPoint[]> strokes)
        {
            Sharp.PdfArray inkList = new Sharp.PdfArray(Page.Owner);
            foreach (PdfPoint[] stroke in strokes)
            {
                double[] numbers = new double[stroke.Length * 2];
                for (int i = 0; i < stroke.Length; i++)
                {
                    numbers[2 * i] = stroke[i].X;
                    numbers[2 * i + 1] = stroke[i].Y;
                }
                inkList.Elements.Add(FacadeAppearance.Array(Page.Owner, numbers));
            }
            Dictionary.Elements["/InkList"] = inkList;
        }

        /// <summary>The strokes as a list that writes itself back to /InkList when a stroke is added or the list cleared.</summary>
        sealed class InkList : Collection<PdfPoint[]>
        {
            readonly PdfInkAnnotationFacade owner;

            internal InkList(PdfInkAnnotationFacade owner)
            {
                this.owner = owner;
                foreach (PdfPoint[] stroke in owner.ReadInks())
                    Items.Add(stroke);
            }

            protected override void InsertItem(int index, PdfPoint[] item)
            {
                base.InsertItem(index, item);
                owner.WriteInks(this);
            }

            protected override void ClearItems()
            {
                base.ClearItems();
                owner.WriteInks(this);
            }
        }
    }

    /// <summary>A /Stamp showing a picture (an image XObject, its alpha as a soft mask) over its rectangle.</summary>
    public class PdfRubberStampAnnotationFacade : PdfAnnotationFacade
    {
        const string ImageName = "/Im0";
        Sharp.PdfDictionary image;

        internal PdfRubberStampAnnotationFacade(Sharp.PdfPage page, Sharp.PdfDictionary dictionary)
            : base(page, dictionary)
        {
        }

        /// <summary>
        /// Draws the picture over the whole rectangle at the annotation's opacity. The picture is the
        /// one its current appearance shows; a stamp without one keeps its appearance.
        /// </summary>
        public override void RebuildAppearance()
        {
            Sharp.PdfDictionary picture = image ?? CurrentImage();
            if (picture == null)
                return;
            double[] size = UprightSize();
            Sharp.PdfDictionary resources = FacadeAppearance.OpacityResources(Page.Owner, Opacity);
            Sharp.PdfDictionary xobjects = new Sharp.PdfDictionary(Page.Owner);
            xobjects.Elements.SetReference(ImageName, picture);
            resources.Elements["/XObject"] = xobjects;
            string content = string.Format(CultureInfo.InvariantCulture, "{0}q {1} 0 0 {2} 0 0 cm {3} Do Q\n",
                FacadeAppearance.OpacityOperator(Opacity), FacadeAppearance.Number(size[0]), FacadeAppearance.Number(size[1]), ImageName);
            SetAppearance(content, resources, true);
        }

        internal void SetImage(Sharp.PdfDictionary picture)
        {
            image = picture;
        }

        Sharp.PdfDictionary CurrentImage()
        {
            Sharp.PdfDictionary form = NormalAppearance();
            Sharp.PdfDictionary resources = form == null ? null : form.Elements.GetDictionary("/Resources");
            Sharp.PdfDictionary xobjects = resources == null ? null : resources.Elements.GetDictionary("/XObject");
            if (xobjects == null)
                return null;
            foreach (string key in xobjects.Elements.Keys)
            {
                Sharp.PdfDictionary xobject = xobjects.Elements.GetDictionary(key);
                if (xobject != null && xobject.Elements.GetName("/Subtype") == "/Image")
                    return xobject;
            }
            return null;
        }
    }
}
