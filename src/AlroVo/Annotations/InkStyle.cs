/*
 * Holds the highlighter stroke style and converts it between user settings, ink annotation facades
 * and GDI+ pens. Load reads clamped values from settings and Save writes them back. From reads a
 * style off an existing annotation, and ApplyTo writes one onto it and rebuilds its appearance.
 * CreatePen builds the screen pen for drawing. Every field is a value type, so Clone's memberwise
 * copy is fully independent.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using DevExpress.Pdf;
using AlroVo.Properties;

namespace AlroVo.Annotations {
    /// <summary>The style applied to drawn highlighter strokes.</summary>
    internal sealed class InkStyle {
        internal Color Color = Color.FromArgb(0, 90, 200);
        /// <summary>PDF point width.</summary>
        internal float Width = 2f;
        /// <summary>
        /// Left at the enum's zero value by default. PdfBorderStyle and CreatePen treat anything
        /// other than Dashed, Dotted or DashDot as solid.
        /// </summary>
        internal InkLineStyle LineStyle;
        /// <summary>0-100.</summary>
        internal int OpacityPercent = 100;

        internal static InkStyle Load() {
            InkStyle style = new InkStyle();
            try {
                // Alpha is forced to 255 because transparency is kept apart in OpacityPercent.
                style.Color = Color.FromArgb(255, Color.FromArgb(Settings.Default.InkColor));
                // Width is clamped to 0.5–40, so a stored 100 loads as 40.
                style.Width = Math.Max(0.5f, Math.Min(40f, Settings.Default.InkWidth));
                // An integer that no InkLineStyle member defines falls back to Solid.
                style.LineStyle = Enum.IsDefined(typeof(InkLineStyle), Settings.Default.InkLineStyle) ? (InkLineStyle)Settings.Default.InkLineStyle : InkLineStyle.Solid;
                // Opacity is clamped to 10–100, so a stored 0 loads as 10.
                style.OpacityPercent = Math.Max(10, Math.Min(100, Settings.Default.InkOpacity));
            } catch {
                // Invalid user settings should degrade to the defaults.
            }
            return style;
        }

        /// <summary>
        /// Only assigns Settings.Default properties; it does not call Settings.Save.
        /// </summary>
        internal void Save() {
            Settings.Default.InkColor = Color.ToArgb();
            Settings.Default.InkWidth = Width;
            Settings.Default.InkLineStyle = (int)LineStyle;
            Settings.Default.InkOpacity = OpacityPercent;
        }

        internal InkStyle Clone() {
            return (InkStyle)this.MemberwiseClone();
        }

        internal PdfBorderStyle PdfBorderStyle {
            get {
                switch (LineStyle) {
                    case InkLineStyle.Dashed:
                        return PdfBorderStyle.Dash;
                    case InkLineStyle.Dotted:
                        return PdfBorderStyle.Dot;
                    case InkLineStyle.DashDot:
                        return PdfBorderStyle.DashDot;
                    default:
                        return PdfBorderStyle.Solid;
                }
            }
        }

        internal void ApplyTo(PdfInkAnnotationFacade ink) {
            ink.Color = TextStyle.ToPdf(Color);
            ink.BorderWidth = Width;
            ink.BorderStyle = PdfBorderStyle;
            // The percent becomes a 0–1 fraction, so 75 is stored as 0.75.
            ink.Opacity = OpacityPercent / 100.0;
            // The strokes are copied into an array before Clear, so they survive being removed and
            // re-added unchanged. RebuildAppearance then redraws them with the new colour, width
            // and border style.
            PdfPoint[][] inks = System.Linq.Enumerable.ToArray(ink.Inks);
            ink.Inks.Clear();
            foreach (PdfPoint[] stroke in inks) ink.Inks.Add(stroke);
            ink.RebuildAppearance();
        }

        internal static InkStyle From(PdfInkAnnotationFacade ink) {
            // Opacity is scaled back to a percent, so 0.5 gives 50. Width is taken without
            // clamping, and a null colour keeps the default blue.
            InkStyle style = new InkStyle { Width = (float)ink.BorderWidth, OpacityPercent = (int)Math.Round(ink.Opacity * 100.0) };
            if (ink.Color != null) style.Color = TextStyle.FromPdf(ink.Color);
            switch (ink.BorderStyle) {
                case PdfBorderStyle.Dash:
                    style.LineStyle = InkLineStyle.Dashed;
                    break;
                case PdfBorderStyle.Dot:
                    style.LineStyle = InkLineStyle.Dotted;
                    break;
                case PdfBorderStyle.DashDot:
                // DashDotDot has no InkLineStyle of its own and maps to DashDot; any other border
                // style keeps the default LineStyle.
                case PdfBorderStyle.DashDotDot:
                    style.LineStyle = InkLineStyle.DashDot;
                    break;
            }
            return style;
        }

        internal Pen CreatePen(float pixelWidth) {
            // Alpha is derived from OpacityPercent, so 50 gives Math.Round(127.5) = 128. The width
            // is at least one pixel. The caller owns the returned pen and must dispose it.
            Pen pen = new Pen(Color.FromArgb((int)Math.Round(255.0 * OpacityPercent / 100.0), Color), Math.Max(1f, pixelWidth));
            pen.LineJoin = LineJoin.Round;
            switch (LineStyle) {
                case InkLineStyle.Dashed:
                    pen.DashStyle = DashStyle.Dash;
                    // Dashes get flat caps, while solid strokes get round start and end caps to
                    // match their round joins.
                    pen.DashCap = DashCap.Flat;
                    break;
                case InkLineStyle.Dotted:
                    pen.DashStyle = DashStyle.Dot;
                    break;
                case InkLineStyle.DashDot:
                    pen.DashStyle = DashStyle.DashDot;
                    break;
                default:
                    pen.StartCap = LineCap.Round;
                    pen.EndCap = LineCap.Round;
                    break;
            }
            return pen;
        }
    }
}
