// Stand-in for DevExpress: text alignment and the appearance objects (DevExpress.Utils), written from the program's calls.
using System;
using System.Drawing;

namespace DevExpress.Utils
{
    public enum HorzAlignment
    {
        Default,
        Near,
        Center,
        Far
    }

    public enum VertAlignment
    {
        Default,
        Top,
        Center,
        Bottom
    }

    public enum Trimming
    {
        Default,
        None,
        Character,
        Word,
        EllipsisCharacter,
        EllipsisWord,
        EllipsisPath
    }

    /// <summary>Which of an appearance's values replace the control's (and skin's) own.</summary>
    public class AppearanceOptions
    {
        bool useBackColor;
        bool useForeColor;
        bool useFont;

        internal event EventHandler Changed;

        public bool UseBackColor
        {
            get { return useBackColor; }
            set { useBackColor = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public bool UseForeColor
        {
            get { return useForeColor; }
            set { useForeColor = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public bool UseFont
        {
            get { return useFont; }
            set { useFont = value; Changed?.Invoke(this, EventArgs.Empty); }
        }
    }

    public class TextOptions
    {
        HorzAlignment hAlignment;
        VertAlignment vAlignment;
        Trimming trimming;

        internal event EventHandler Changed;

        public HorzAlignment HAlignment
        {
            get { return hAlignment; }
            set { hAlignment = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public VertAlignment VAlignment
        {
            get { return vAlignment; }
            set { vAlignment = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public Trimming Trimming
        {
            get { return trimming; }
            set { trimming = value; Changed?.Invoke(this, EventArgs.Empty); }
        }
    }

    /// <summary>Colours, font and text options of a control or part; assigning a value also sets its Use flag.</summary>
    public class AppearanceObject
    {
        Color backColor;
        Color foreColor;
        Font font;

        public AppearanceObject()
        {
            Options = new AppearanceOptions();
            TextOptions = new TextOptions();
            Options.Changed += (s, e) => OnChanged();
            TextOptions.Changed += (s, e) => OnChanged();
        }

        public event EventHandler Changed;

        public AppearanceOptions Options { get; }
        public TextOptions TextOptions { get; }

        public Color BackColor
        {
            get { return backColor; }
            set { backColor = value; Options.UseBackColor = !value.IsEmpty; }
        }

        public Color ForeColor
        {
            get { return foreColor; }
            set { foreColor = value; Options.UseForeColor = !value.IsEmpty; }
        }

        public Font Font
        {
            get { return font; }
            set { font = value; Options.UseFont = value != null; }
        }

        internal Color GetBackColor(Color fallback)
        {
            return Options.UseBackColor && !backColor.IsEmpty ? backColor : fallback;
        }

        internal Color GetForeColor(Color fallback)
        {
            return Options.UseForeColor && !foreColor.IsEmpty ? foreColor : fallback;
        }

        internal Font GetFont(Font fallback)
        {
            return Options.UseFont && font != null ? font : fallback;
        }

        void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Draws a control's text the way its TextOptions ask.</summary>
    internal static class TextPainter
    {
        internal static void Draw(Graphics g, string text, Font font, Color color, Rectangle bounds, TextOptions options, HorzAlignment defaultH, VertAlignment defaultV)
        {
            if (string.IsNullOrEmpty(text) || bounds.Width <= 0 || bounds.Height <= 0)
                return;
            HorzAlignment h = options == null || options.HAlignment == HorzAlignment.Default ? defaultH : options.HAlignment;
            VertAlignment v = options == null || options.VAlignment == VertAlignment.Default ? defaultV : options.VAlignment;
            Trimming trimming = options == null || options.Trimming == Trimming.Default ? Trimming.EllipsisCharacter : options.Trimming;
            using (var format = new StringFormat(StringFormatFlags.NoWrap))
            using (var brush = new SolidBrush(color))
            {
                format.Alignment = h == HorzAlignment.Center ? StringAlignment.Center : h == HorzAlignment.Far ? StringAlignment.Far : StringAlignment.Near;
                format.LineAlignment = v == VertAlignment.Top ? StringAlignment.Near : v == VertAlignment.Bottom ? StringAlignment.Far : StringAlignment.Center;
                switch (trimming)
                {
                    case Trimming.None: format.Trimming = StringTrimming.None; break;
                    case Trimming.Character: format.Trimming = StringTrimming.Character; break;
                    case Trimming.Word: format.Trimming = StringTrimming.Word; break;
                    case Trimming.EllipsisWord: format.Trimming = StringTrimming.EllipsisWord; break;
                    case Trimming.EllipsisPath:
                        // Cut from the middle so the start and the file name stay readable.
                        text = ShortenPath(g, text, font, bounds.Width);
                        format.Trimming = StringTrimming.None;
                        break;
                    default: format.Trimming = StringTrimming.EllipsisCharacter; break;
                }
                g.DrawString(text, font, brush, bounds, format);
            }
        }

        internal static Size Measure(string text, Font font)
        {
            if (string.IsNullOrEmpty(text))
                return new Size(0, font.Height);
            Size size = System.Windows.Forms.TextRenderer.MeasureText(text, font);
            return new Size(size.Width, Math.Max(size.Height, font.Height));
        }

        static string ShortenPath(Graphics g, string text, Font font, int width)
        {
            if (g.MeasureString(text, font).Width <= width)
                return text;
            int cut = text.LastIndexOfAny(new[] { '\\', '/' });
            string tail = cut >= 0 ? text.Substring(cut) : text;
            for (int keep = Math.Max(0, text.Length - tail.Length - 1); keep >= 0; keep--)
            {
                string candidate = text.Substring(0, keep) + "..." + tail;
                if (g.MeasureString(candidate, font).Width <= width)
                    return candidate;
            }
            return "..." + tail;
        }
    }
}
