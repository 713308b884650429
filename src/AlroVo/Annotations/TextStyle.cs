/*
 * Holds the Text tool's style, loads it from and saves it to the user settings, and copies it to
 * and from PDF free-text annotations. Load and From keep Color opaque and hold transparency in
 * OpacityPercent, from 10 to 100.
 */
using System;
using System.Drawing;
using DevExpress.Pdf;
using AlroVo.Properties;

namespace AlroVo.Annotations {
    // Shared style of the Text tool and its ribbon settings
    internal sealed class TextStyle {
        internal string FontName = "Arial";
        internal float FontSize = 16;
        internal Color Color = Color.Black;
        internal bool Bold;
        internal bool Italic;
        internal int OpacityPercent = 100;

        internal static TextStyle Load() {
            TextStyle style = new TextStyle();
            try {
                if(!string.IsNullOrWhiteSpace(Settings.Default.TextFontName))
                    style.FontName = Settings.Default.TextFontName;
                // Stored values are clamped to the popup editors' ranges: size 4 to 144 and
                // opacity 10 to 100.
                style.FontSize = Math.Max(4F, Math.Min(144F, Settings.Default.TextFontSize));
                style.Color = Color.FromArgb(255, Color.FromArgb(Settings.Default.TextColor));
                style.Bold = Settings.Default.TextBold;
                style.Italic = Settings.Default.TextItalic;
                style.OpacityPercent = Math.Max(10, Math.Min(100, Settings.Default.TextOpacity));
            }
            catch {
            }
            return style;
        }

        /// <summary>
        /// Only writes into Settings.Default; nothing here calls Save on the settings.
        /// </summary>
        internal void Save() {
            Settings.Default.TextFontName = FontName;
            Settings.Default.TextFontSize = FontSize;
            Settings.Default.TextColor = Color.ToArgb();
            Settings.Default.TextBold = Bold;
            Settings.Default.TextItalic = Italic;
            Settings.Default.TextOpacity = OpacityPercent;
        }

        // Preview draws over white, so the editor box shows the same colour the saved
        // text will have on a page.
        internal Color PreviewColor {
            // Mixes the colour with white by the opacity. For example, (211, 47, 47) at 50 % gives
            // 211 * 0.5 + 127.5 = 233 and 47 * 0.5 + 127.5 = 151, so (233, 151, 151).
            get { double strength = OpacityPercent / 100D; return Color.FromArgb((int)Math.Round(Color.R * strength + 255 * (1 - strength)), (int)Math.Round(Color.G * strength + 255 * (1 - strength)), (int)Math.Round(Color.B * strength + 255 * (1 - strength))); }
        }

        /// <summary>
        /// A shallow copy is enough because every field is a value type or an immutable string.
        /// </summary>
        internal TextStyle Clone() { return (TextStyle)MemberwiseClone(); }

        internal FontStyle FontStyle {
            get { return (Bold ? FontStyle.Bold : 0) | (Italic ? FontStyle.Italic : 0); }
        }

        /// <summary>
        /// Size is in pixels and at least 1. If the font name makes the Font constructor throw
        /// ArgumentException, the generic sans-serif family is used instead.
        /// </summary>
        internal Font CreateFont(float pixelSize) {
            try {
                return new Font(FontName, Math.Max(1, pixelSize), FontStyle, GraphicsUnit.Pixel);
            }
            catch(ArgumentException) {
                return new Font(FontFamily.GenericSansSerif, Math.Max(1, pixelSize), FontStyle, GraphicsUnit.Pixel);
            }
        }

        internal void ApplyTo(PdfFreeTextAnnotationFacade text) {
            text.FontName = FontName;
            text.FontSize = FontSize;
            text.FontColor = ToPdf(Color);
            text.FontBold = Bold;
            text.FontItalic = Italic;
            // No border and no fill colour. RebuildAppearance runs last so the annotation is
            // redrawn with all the values set above.
            text.BorderWidth = 0;
            text.Color = null;
            text.Opacity = OpacityPercent / 100D;
            text.RebuildAppearance();
        }

        internal static TextStyle From(PdfFreeTextAnnotationFacade text) {
            TextStyle style = new TextStyle {
                FontSize = (float)text.FontSize, Bold = text.FontBold, Italic = text.FontItalic,
                OpacityPercent = Math.Max(10, Math.Min(100, (int)Math.Round(text.Opacity * 100)))
            };
            string fontName = text.FontName ?? "Arial";
            // Cuts a suffix after the first comma, so "Arial,Bold" becomes "Arial"; a name that
            // starts with a comma is kept whole. A missing font colour leaves black.
            int comma = fontName.IndexOf(',');
            style.FontName = comma > 0 ? fontName.Substring(0, comma) : fontName;
            if(text.FontColor != null)
                style.Color = FromPdf(text.FontColor);
            return style;
        }

        internal static PdfRGBColor ToPdf(Color color) {
            // Channels map to 0 to 1, and alpha is dropped, so opacity has to travel separately.
            return new PdfRGBColor(color.R / 255D, color.G / 255D, color.B / 255D);
        }

        internal static Color FromPdf(PdfRGBColor color) {
            return Color.FromArgb((int)Math.Round(color.R * 255), (int)Math.Round(color.G * 255), (int)Math.Round(color.B * 255));
        }
    }
}
