// Stand-in for DevExpress: the appearance streams of the annotation facade, written by hand as PDF
// content streams and PDFsharp dictionaries (no drawing library, so no font resolver is needed).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using Sharp = PdfSharp.Pdf;

namespace DevExpress.Pdf
{
    internal static class FacadeAppearance
    {
        /// <summary>Glyph widths (1/1000 em) of Helvetica for the characters 32 to 126; Oblique shares them.</summary>
        static readonly int[] HelveticaWidths =
        {
            278, 278, 355, 556, 556, 889, 667, 191, 333, 333, 389, 584, 278, 333, 278, 278, 556, 556, 556, 556,
            556, 556, 556, 556, 556, 556, 278, 278, 584, 584, 584, 556, 1015, 667, 667, 722, 722, 667, 611, 778,
            722, 278, 500, 667, 556, 833, 722, 778, 667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 278,
            278, 278, 469, 556, 333, 556, 556, 500, 556, 556, 278, 556, 556, 222, 222, 500, 222, 833, 556, 556,
            556, 556, 333, 500, 278, 556, 500, 722, 500, 500, 500, 334, 260, 334, 584
        };

        /// <summary>Glyph widths of Helvetica-Bold for the characters 32 to 126; BoldOblique shares them.</summary>
        static readonly int[] HelveticaBoldWidths =
        {
            278, 333, 474, 556, 556, 889, 722, 238, 333, 333, 389, 584, 278, 333, 278, 278, 556, 556, 556, 556,
            556, 556, 556, 556, 556, 556, 333, 333, 584, 584, 584, 611, 975, 722, 722, 722, 722, 667, 611, 778,
            722, 278, 556, 722, 611, 833, 722, 778, 667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 333,
            278, 333, 584, 556, 333, 556, 611, 556, 611, 556, 333, 611, 611, 278, 278, 556, 278, 889, 611, 611,
            611, 611, 389, 556, 333, 611, 556, 778, 556, 556, 500, 389, 280, 389, 584
        };

        /// <summary>The characters WinAnsiEncoding places at 0x80 to 0x9F (a blank where it places none).</summary>
        const string WinAnsiHigh = "\u20AC \u201A\u0192\u201E\u2026\u2020\u2021\u02C6\u2030\u0160\u2039\u0152 \u017D  \u2018\u2019\u201C\u201D\u2022\u2013\u2014\u02DC\u2122\u0161\u203A\u0153 \u017E\u0178";

        // Helvetica's ascent and the line spacing, in em, as a text box lays out its lines.
        const double Ascent = 0.905;
        const double LineSpacing = 1.15;
        const double TextPadding = 2;

        internal static string Number(double value)
        {
            string text = Math.Round(value, 4).ToString("0.####", CultureInfo.InvariantCulture);
            return text == "-0" ? "0" : text;
        }

        internal static Sharp.PdfArray Array(Sharp.PdfDocument owner, params double[] values)
        {
            Sharp.PdfArray array = new Sharp.PdfArray(owner);
            foreach (double value in values)
                array.Elements.Add(new Sharp.PdfReal(Math.Round(value, 4)));
            return array;
        }

        internal static PdfRGBColor ToRgb(double[] c)
        {
            switch (c.Length)
            {
                case 1:
                    return new PdfRGBColor(c[0], c[0], c[0]);
                case 3:
                    return new PdfRGBColor(c[0], c[1], c[2]);
                case 4:
                    return new PdfRGBColor((1 - c[0]) * (1 - c[3]), (1 - c[1]) * (1 - c[3]), (1 - c[2]) * (1 - c[3]));
                default:
                    return null;
            }
        }

        static string ColorOperands(PdfRGBColor color)
        {
            if (color == null)
                return "0 0 0";
            return Number(color.R) + " " + Number(color.G) + " " + Number(color.B);
        }

        /// <summary>A form XObject of the given box, turned counter-clockwise by the rotation (0, 90, 180 or 270).</summary>
        internal static Sharp.PdfDictionary CreateForm(Sharp.PdfDocument owner, double width, double height, int rotation, string content, Sharp.PdfDictionary resources)
        {
            Sharp.PdfDictionary form = new Sharp.PdfDictionary(owner);
            form.Elements.SetName("/Type", "/XObject");
            form.Elements.SetName("/Subtype", "/Form");
            form.Elements["/BBox"] = Array(owner, 0, 0, width, height);
            if (rotation == 90)
                form.Elements["/Matrix"] = Array(owner, 0, 1, -1, 0, 0, 0);
            else if (rotation == 180)
                form.Elements["/Matrix"] = Array(owner, -1, 0, 0, -1, 0, 0);
            else if (rotation == 270)
                form.Elements["/Matrix"] = Array(owner, 0, -1, 1, 0, 0, 0);
            form.Elements["/Resources"] = resources;
            form.CreateStream(Encoding.ASCII.GetBytes(content));
            owner.Internals.AddObject(form);
            return form;
        }

        /// <summary>The resources of an appearance: an ExtGState /GS0 with the opacity when it is below 1.</summary>
        internal static Sharp.PdfDictionary OpacityResources(Sharp.PdfDocument owner, double opacity)
        {
            Sharp.PdfDictionary resources = new Sharp.PdfDictionary(owner);
            if (opacity < 1)
            {
                Sharp.PdfDictionary state = new Sharp.PdfDictionary(owner);
                state.Elements.SetName("/Type", "/ExtGState");
                state.Elements["/CA"] = new Sharp.PdfReal(Math.Round(opacity, 4));
                state.Elements["/ca"] = new Sharp.PdfReal(Math.Round(opacity, 4));
                Sharp.PdfDictionary states = new Sharp.PdfDictionary(owner);
                states.Elements["/GS0"] = state;
                resources.Elements["/ExtGState"] = states;
            }
            return resources;
        }

        internal static string OpacityOperator(double opacity)
        {
            return opacity < 1 ? "/GS0 gs\n" : "";
        }

        internal static Sharp.PdfDictionary TextResources(Sharp.PdfDocument owner, FacadeTextStyle style, double opacity)
        {
            Sharp.PdfDictionary resources = OpacityResources(owner, opacity);
            Sharp.PdfDictionary font = new Sharp.PdfDictionary(owner);
            font.Elements.SetName("/Type", "/Font");
            font.Elements.SetName("/Subtype", "/Type1");
            font.Elements.SetName("/BaseFont", "/" + style.BaseFont);
            font.Elements.SetName("/Encoding", "/WinAnsiEncoding");
            owner.Internals.AddObject(font);
            Sharp.PdfDictionary fonts = new Sharp.PdfDictionary(owner);
            fonts.Elements["/" + style.ResourceName] = font.Reference;
            resources.Elements["/Font"] = fonts;
            return resources;
        }

        internal static string TextContent(double width, double height, string text, FacadeTextStyle style, PdfRGBColor fill, double borderWidth, double opacity)
        {
            StringBuilder content = new StringBuilder(OpacityOperator(opacity));
            if (fill != null)
                content.Append(ColorOperands(fill)).Append(" rg 0 0 ").Append(Number(width)).Append(' ').Append(Number(height)).Append(" re f\n");
            if (borderWidth > 0)
            {
                content.Append(ColorOperands(style.FontColor)).Append(" RG ").Append(Number(borderWidth)).Append(" w ")
                    .Append(Number(borderWidth / 2)).Append(' ').Append(Number(borderWidth / 2)).Append(' ')
                    .Append(Number(width - borderWidth)).Append(' ').Append(Number(height - borderWidth)).Append(" re S\n");
            }

            double size = style.FontSize;
            double padding = TextPadding + Math.Max(borderWidth, 0);
            content.Append("q 0 0 ").Append(Number(width)).Append(' ').Append(Number(height)).Append(" re W n\n");
            content.Append("BT /").Append(style.ResourceName).Append(' ').Append(Number(size)).Append(" Tf ")
                .Append(ColorOperands(style.FontColor)).Append(" rg\n");
            bool first = true;
            foreach (string line in Wrap(text, (width - 2 * padding) * 1000 / size, style.FontBold))
            {
                if (first)
                    content.Append(Number(padding)).Append(' ').Append(Number(height - padding - Ascent * size)).Append(" Td ");
                else
                    content.Append("0 ").Append(Number(-LineSpacing * size)).Append(" Td ");
                content.Append(Literal(line)).Append(" Tj\n");
                first = false;
            }
            content.Append("ET Q\n");
            return content.ToString();
        }

        /// <summary>The lines of the text: its own line breaks, and breaks between words where a line would pass the width (in 1/1000 em).</summary>
        static List<string> Wrap(string text, double maxWidth, bool bold)
        {
            List<string> lines = new List<string>();
            foreach (string paragraph in text.Replace("\r\n", "\n").Replace('\r', '\n').Replace('\t', ' ').Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length == 0 || Width(candidate, bold) <= maxWidth)
                    {
                        line = candidate;
                        continue;
                    }
                    lines.Add(line);
                    line = word;
                }
                lines.Add(line);
            }
            return lines;
        }

        static double Width(string text, bool bold)
        {
            int[] widths = bold ? HelveticaBoldWidths : HelveticaWidths;
            double width = 0;
            foreach (char c in text)
            {
                // An accented letter is as wide as its base letter.
                char basic = c < 32 || c > 126 ? c.ToString().Normalize(NormalizationForm.FormD)[0] : c;
                width += basic >= 32 && basic <= 126 ? widths[basic - 32] : 556;
            }
            return width;
        }

        /// <summary>The text as a PDF string literal in WinAnsiEncoding; characters it lacks become '?'.</summary>
        static string Literal(string text)
        {
            StringBuilder literal = new StringBuilder("(");
            foreach (char c in text)
            {
                int code = c;
                if (c >= 0x80 && c < 0xA0 || c > 0xFF)
                {
                    int index = WinAnsiHigh.IndexOf(c);
                    code = index >= 0 && c != ' ' ? 0x80 + index : '?';
                }
                else if (c < 32)
                    code = '?';
                if (code == '(' || code == ')' || code == '\\')
                    literal.Append('\\').Append((char)code);
                else if (code > 126)
                    literal.Append('\\').Append(Convert.ToString(code, 8));
                else
                    literal.Append((char)code);
            }
            return literal.Append(')').ToString();
        }

        /// <summary>Dash pattern for a line style, in multiples of the line width as a screen pen draws it; null for solid.</summary>
        internal static double[] DashPattern(PdfBorderStyle style, double width)
        {
            double w = Math.Max(width, 0.5);
            switch (style)
            {
                case PdfBorderStyle.Dash:
                    return new[] { 3 * w, w };
                case PdfBorderStyle.Dot:
                    return new[] { w, w };
                case PdfBorderStyle.DashDot:
                    return new[] { 3 * w, w, w, w };
                case PdfBorderStyle.DashDotDot:
                    return new[] { 3 * w, w, w, w, w, w };
                default:
                    return null;
            }
        }

        internal static string InkContent(PdfRectangle bounds, List<PdfPoint[]> strokes, PdfRGBColor color, double width, PdfBorderStyle style, double opacity)
        {
            StringBuilder content = new StringBuilder(OpacityOperator(opacity));
            double[] dash = DashPattern(style, width);
            content.Append(ColorOperands(color)).Append(" RG ").Append(Number(width)).Append(" w ")
                .Append(dash == null ? "1 J" : "0 J").Append(" 1 j [");
            if (dash != null)
            {
                foreach (double part in dash)
                    content.Append(Number(part)).Append(' ');
            }
            content.Append("] 0 d\n");
            foreach (PdfPoint[] stroke in strokes)
            {
                for (int i = 0; i < stroke.Length; i++)
                {
                    content.Append(Number(stroke[i].X - bounds.Left)).Append(' ').Append(Number(stroke[i].Y - bounds.Bottom))
                        .Append(i == 0 ? " m\n" : " l\n");
                }
                // A stroke of one point is drawn as a dot.
                if (stroke.Length == 1)
                    content.Append(Number(stroke[0].X - bounds.Left)).Append(' ').Append(Number(stroke[0].Y - bounds.Bottom)).Append(" l\n");
                if (stroke.Length > 0)
                    content.Append("S\n");
            }
            return content.ToString();
        }

        /// <summary>The picture as an RGB image XObject, its alpha (when not all opaque) as a grey /SMask.</summary>
        internal static Sharp.PdfDictionary CreateImage(Sharp.PdfDocument owner, Image image)
        {
            int width = Math.Max(1, image.Width), height = Math.Max(1, image.Height);
            byte[] rgb = new byte[width * height * 3];
            byte[] alpha = new byte[width * height];
            bool translucent = false;
            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.CompositingMode = CompositingMode.SourceCopy;
                    g.InterpolationMode = InterpolationMode.NearestNeighbor;
                    g.DrawImage(image, 0, 0, width, height);
                }
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    byte[] row = new byte[width * 4];
                    for (int y = 0; y < height; y++)
                    {
                        Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), row, 0, row.Length);
                        for (int x = 0; x < width; x++)
                        {
                            int pixel = y * width + x;
                            // Memory order is blue, green, red, alpha.
                            rgb[pixel * 3] = row[x * 4 + 2];
                            rgb[pixel * 3 + 1] = row[x * 4 + 1];
                            rgb[pixel * 3 + 2] = row[x * 4];
                            alpha[pixel] = row[x * 4 + 3];
                            translucent |= alpha[pixel] != 255;
                        }
                    }
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
            }

            Sharp.PdfDictionary picture = ImageXObject(owner, width, height, "/DeviceRGB", rgb);
            if (translucent)
                picture.Elements.SetReference("/SMask", ImageXObject(owner, width, height, "/DeviceGray", alpha));
            return picture;
        }

        static Sharp.PdfDictionary ImageXObject(Sharp.PdfDocument owner, int width, int height, string colorSpace, byte[] samples)
        {
            Sharp.PdfDictionary image = new Sharp.PdfDictionary(owner);
            image.Elements.SetName("/Type", "/XObject");
            image.Elements.SetName("/Subtype", "/Image");
            image.Elements.SetInteger("/Width", width);
            image.Elements.SetInteger("/Height", height);
            image.Elements.SetName("/ColorSpace", colorSpace);
            image.Elements.SetInteger("/BitsPerComponent", 8);
            image.CreateStream(samples);
            image.Stream.Zip();
            owner.Internals.AddObject(image);
            return image;
        }

        /// <summary>
        /// Adds the form to the page's XObjects and returns the content that paints it onto the
        /// rectangle: the form's box, after its own /Matrix, is scaled and moved onto the rectangle.
        /// </summary>
        internal static string PlaceForm(Sharp.PdfPage page, Sharp.PdfDictionary form, PdfRectangle rectangle)
        {
            form.Elements.SetName("/Type", "/XObject");
            form.Elements.SetName("/Subtype", "/Form");
            double[] box = Numbers(form.Elements.GetArray("/BBox"), new double[] { 0, 0, rectangle.Width, rectangle.Height });
            double[] m = Numbers(form.Elements.GetArray("/Matrix"), new double[] { 1, 0, 0, 1, 0, 0 });
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (double[] corner in new[] { new[] { box[0], box[1] }, new[] { box[2], box[1] }, new[] { box[0], box[3] }, new[] { box[2], box[3] } })
            {
                double x = m[0] * corner[0] + m[2] * corner[1] + m[4];
                double y = m[1] * corner[0] + m[3] * corner[1] + m[5];
                minX = Math.Min(minX, x);
                maxX = Math.Max(maxX, x);
                minY = Math.Min(minY, y);
                maxY = Math.Max(maxY, y);
            }
            double a = maxX - minX > 0 ? rectangle.Width / (maxX - minX) : 1;
            double d = maxY - minY > 0 ? rectangle.Height / (maxY - minY) : 1;

            Sharp.PdfDictionary resources = page.Resources;
            Sharp.PdfDictionary xobjects = resources.Elements.GetDictionary("/XObject");
            if (xobjects == null)
            {
                xobjects = new Sharp.PdfDictionary(page.Owner);
                resources.Elements["/XObject"] = xobjects;
            }
            int number = 1;
            while (xobjects.Elements.ContainsKey("/Annot" + number))
                number++;
            string name = "/Annot" + number;
            xobjects.Elements.SetReference(name, form);

            return "q " + Number(a) + " 0 0 " + Number(d) + " " + Number(rectangle.Left - a * minX) + " " + Number(rectangle.Bottom - d * minY)
                + " cm " + name + " Do Q\n";
        }

        static double[] Numbers(Sharp.PdfArray array, double[] absent)
        {
            if (array == null || array.Elements.Count != absent.Length)
                return absent;
            double[] numbers = new double[absent.Length];
            for (int i = 0; i < numbers.Length; i++)
                numbers[i] = array.Elements.GetReal(i);
            return numbers;
        }
    }

    /// <summary>
    /// A free text's font: /DA holds the size and colour with the standard font's resource name,
    /// /DS (a CSS style) the family name as chosen, the weight and the slant.
    /// </summary>
    internal sealed class FacadeTextStyle
    {
        internal string FontName;
        internal double FontSize = 12;
        internal PdfRGBColor FontColor;
        internal bool FontBold;
        internal bool FontItalic;

        internal string BaseFont
        {
            get { return FontBold ? (FontItalic ? "Helvetica-BoldOblique" : "Helvetica-Bold") : (FontItalic ? "Helvetica-Oblique" : "Helvetica"); }
        }

        internal string ResourceName
        {
            get { return FontBold ? (FontItalic ? "HeBO" : "HeBo") : (FontItalic ? "HeOb" : "Helv"); }
        }

        internal string ToDefaultAppearance()
        {
            string da = "/" + ResourceName + " " + FacadeAppearance.Number(FontSize) + " Tf";
            if (FontColor != null)
                da += " " + FacadeAppearance.Number(FontColor.R) + " " + FacadeAppearance.Number(FontColor.G) + " " + FacadeAppearance.Number(FontColor.B) + " rg";
            return da;
        }

        internal string ToDefaultStyle()
        {
            StringBuilder ds = new StringBuilder();
            if (!string.IsNullOrEmpty(FontName))
                ds.Append("font-family:").Append(FontName).Append(';');
            ds.Append("font-size:").Append(FacadeAppearance.Number(FontSize)).Append("pt;");
            ds.Append("font-weight:").Append(FontBold ? "bold" : "normal").Append(';');
            ds.Append("font-style:").Append(FontItalic ? "italic" : "normal");
            if (FontColor != null)
            {
                ds.Append(";color:#").Append(Channel(FontColor.R)).Append(Channel(FontColor.G)).Append(Channel(FontColor.B));
            }
            return ds.ToString();
        }

        static string Channel(double value)
        {
            return ((int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255)).ToString("X2", CultureInfo.InvariantCulture);
        }

        internal static FacadeTextStyle Parse(string da, string ds)
        {
            FacadeTextStyle style = new FacadeTextStyle();
            bool hasSize = false;
            string resource = null;
            string[] tokens = (da ?? "").Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < tokens.Length; i++)
            {
                double[] operands = Operands(tokens, i);
                switch (tokens[i])
                {
                    case "Tf":
                        if (i >= 2 && operands.Length >= 1)
                        {
                            style.FontSize = operands[operands.Length - 1];
                            resource = tokens[i - 2].TrimStart('/');
                            hasSize = true;
                        }
                        break;
                    case "g":
                    case "rg":
                    case "k":
                        int count = tokens[i] == "g" ? 1 : tokens[i] == "rg" ? 3 : 4;
                        if (operands.Length >= count)
                            style.FontColor = FacadeAppearance.ToRgb(Last(operands, count));
                        break;
                }
            }

            foreach (string declaration in (ds ?? "").Split(';'))
            {
                int colon = declaration.IndexOf(':');
                if (colon <= 0)
                    continue;
                string property = declaration.Substring(0, colon).Trim().ToLowerInvariant();
                string value = declaration.Substring(colon + 1).Trim();
                switch (property)
                {
                    case "font-family":
                        style.FontName = value.Split(',')[0].Trim().Trim('\'', '"');
                        break;
                    case "font-weight":
                        int weight;
                        style.FontBold = value.ToLowerInvariant().StartsWith("bold") || (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out weight) && weight >= 600);
                        break;
                    case "font-style":
                        style.FontItalic = value.ToLowerInvariant() == "italic" || value.ToLowerInvariant() == "oblique";
                        break;
                    case "font-size":
                        double size;
                        if (!hasSize && double.TryParse(value.Replace("pt", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out size))
                            style.FontSize = size;
                        break;
                    case "color":
                        int rgb;
                        if (style.FontColor == null && value.StartsWith("#") && value.Length == 7 && int.TryParse(value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb))
                            style.FontColor = new PdfRGBColor((rgb >> 16 & 255) / 255D, (rgb >> 8 & 255) / 255D, (rgb & 255) / 255D);
                        break;
                }
            }
            if (style.FontName == null && resource != null)
                style.FontName = resource == "Helv" || resource == "HeBo" || resource == "HeOb" || resource == "HeBO" ? "Helvetica" : resource;
            return style;
        }

        /// <summary>The numbers just before token i.</summary>
        static double[] Operands(string[] tokens, int i)
        {
            List<double> numbers = new List<double>();
            double number;
            for (int j = i - 1; j >= 0 && double.TryParse(tokens[j], NumberStyles.Float, CultureInfo.InvariantCulture, out number); j--)
                numbers.Insert(0, number);
            return numbers.ToArray();
        }

        static double[] Last(double[] values, int count)
        {
            double[] last = new double[count];
            System.Array.Copy(values, values.Length - count, last, 0, count);
            return last;
        }
    }
}
