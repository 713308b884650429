// Stand-in for DevExpress: text alignment, the appearance objects and the helpers the stand-in's controls share (DevExpress.Utils), written from the program's calls.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum HorzAlignment
    {
        Default,
        Near,
        Center,
        Far
    }

    /// <summary>
    /// This stub's VertAlignment has only Default, Top and Center. DevExpress's VertAlignment also
    /// has Bottom, so code built on this stub cannot ask for text at the bottom.
    /// </summary>
    public enum VertAlignment
    {
        Default,
        Top,
        Center
    }

    /// <summary>
    /// This stub keeps three Trimming values, while DevExpress also offers None, Character, Word
    /// and EllipsisWord. TextPainter draws Default and EllipsisCharacter both with character
    /// ellipsis, and treats only EllipsisPath differently.
    /// </summary>
    public enum Trimming
    {
        Default,
        EllipsisCharacter,
        EllipsisPath
    }

    /// <summary>Which of an appearance's values replace the control's (and skin's) own.</summary>
    public class AppearanceOptions
    {
        /// <summary>
        /// This stub has only three Use flags. DevExpress's AppearanceOptions also has
        /// UseTextOptions, UseBorderColor and UseImage. TextPainter here applies TextOptions
        /// without any such flag.
        /// </summary>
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

    /// <summary>
    /// This stub has no WordWrap, unlike DevExpress's TextOptions. TextPainter always draws text on
    /// a single line (NoWrap), whatever the options say.
    /// </summary>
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
            Trimming trimming = options == null ? Trimming.Default : options.Trimming;
            using (var format = new StringFormat(StringFormatFlags.NoWrap))
            using (var brush = new SolidBrush(color))
            {
                format.Alignment = h == HorzAlignment.Center ? StringAlignment.Center : h == HorzAlignment.Far ? StringAlignment.Far : StringAlignment.Near;
                format.LineAlignment = v == VertAlignment.Top ? StringAlignment.Near : StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;
                if (trimming == Trimming.EllipsisPath)
                {
                    // Cut from the middle so the start and the file name stay readable.
                    text = ShortenPath(g, text, font, bounds.Width);
                    format.Trimming = StringTrimming.None;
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

    /// <summary>
    /// The mouse state of a control the stand-in paints itself: whether the mouse is over it (and
    /// over which of its parts), and whether the left button was pressed on it (which also gives it
    /// the focus when it can take it). The control repaints when that changes, and when its focus,
    /// enabled state or text changes.
    /// </summary>
    internal sealed class PaintState
    {
        readonly Control control;

        /// <param name="partAt">The part at a point, or null when the control has no parts.</param>
        internal PaintState(Control control, Func<Point, int> partAt)
        {
            this.control = control;
            HotPart = -1;
            EventHandler repaint = (s, e) => control.Invalidate();
            control.GotFocus += repaint;
            control.LostFocus += repaint;
            control.EnabledChanged += repaint;
            control.TextChanged += repaint;
            control.MouseEnter += (s, e) => Set(true, Pressed, HotPart);
            control.MouseMove += (s, e) => Set(true, Pressed, partAt == null ? -1 : partAt(e.Location));
            control.MouseLeave += (s, e) => Set(false, false, -1);
            control.MouseUp += (s, e) => Set(Hot, false, HotPart);
            control.MouseDown += (s, e) =>
            {
                if (e.Button != MouseButtons.Left)
                    return;
                if (control.CanSelect)
                    control.Focus();
                Set(Hot, true, HotPart);
            };
        }

        internal bool Hot { get; private set; }
        internal bool Pressed { get; private set; }
        /// <summary>The part under the mouse, or -1.</summary>
        internal int HotPart { get; private set; }

        void Set(bool hot, bool pressed, int hotPart)
        {
            if (hot == Hot && pressed == Pressed && hotPart == HotPart)
                return;
            Hot = hot;
            Pressed = pressed;
            HotPart = hotPart;
            control.Invalidate();
        }
    }

    /// <summary>A list that tells its owner when items come, go or change (Hook passes on an item's own change notice).</summary>
    public class NotifyingCollection<T> : Collection<T> where T : class
    {
        internal event EventHandler Changed;

        protected virtual void Hook(T item, EventHandler changed)
        {
        }

        protected virtual void Unhook(T item, EventHandler changed)
        {
        }

        void OnChanged(object sender, EventArgs e)
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void InsertItem(int index, T item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            base.InsertItem(index, item);
            Hook(item, OnChanged);
            OnChanged(this, EventArgs.Empty);
        }

        protected override void SetItem(int index, T item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            Unhook(this[index], OnChanged);
            base.SetItem(index, item);
            Hook(item, OnChanged);
            OnChanged(this, EventArgs.Empty);
        }

        protected override void RemoveItem(int index)
        {
            Unhook(this[index], OnChanged);
            base.RemoveItem(index);
            OnChanged(this, EventArgs.Empty);
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
                Unhook(item, OnChanged);
            base.ClearItems();
            OnChanged(this, EventArgs.Empty);
        }
    }
}
