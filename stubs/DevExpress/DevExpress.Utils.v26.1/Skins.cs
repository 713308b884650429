// Stand-in for DevExpress: the registered skins (DevExpress.Skins), written from the program's calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.Skins
{
    /// <summary>A registered skin: its name and the colours the stand-in controls paint with.</summary>
    public class SkinContainer
    {
        internal SkinContainer(string skinName, bool dark, Color window, Color windowText, Color editor, Color button, Color border, Color accent)
        {
            SkinName = skinName;
            IsDark = dark;
            Window = window;
            WindowText = windowText;
            Editor = editor;
            Button = button;
            Border = border;
            Accent = accent;
        }

        public string SkinName { get; }

        internal bool IsDark { get; }
        /// <summary>Form, panel and pop-up background.</summary>
        internal Color Window { get; }
        internal Color WindowText { get; }
        /// <summary>Background of the text boxes and lists of the editors.</summary>
        internal Color Editor { get; }
        internal Color Button { get; }
        internal Color Border { get; }
        /// <summary>Checked buttons, stars, the selected ribbon page.</summary>
        internal Color Accent { get; }

        internal Color ButtonHot { get { return Blend(Button, Accent, 0.25); } }
        internal Color ButtonPressed { get { return Blend(Button, Accent, 0.45); } }
        internal Color DisabledText { get { return Blend(WindowText, Window, 0.55); } }
        /// <summary>The ribbon's page strip and the bar background.</summary>
        internal Color Header { get { return Blend(Window, IsDark ? Color.Black : Color.White, 0.35); } }

        internal static Color Blend(Color from, Color to, double amount)
        {
            return Color.FromArgb(
                (int)Math.Round(from.R + (to.R - from.R) * amount),
                (int)Math.Round(from.G + (to.G - from.G) * amount),
                (int)Math.Round(from.B + (to.B - from.B) * amount));
        }
    }

    public sealed class SkinManager
    {
        static readonly SkinManager defaultManager = new SkinManager();
        readonly List<SkinContainer> skins = new List<SkinContainer>();

        SkinManager()
        {
            // The first one is the skin in use until another is chosen.
            skins.Add(new SkinContainer("DevExpress Style", false, Color.FromArgb(240, 240, 240), Color.FromArgb(32, 32, 32), Color.White, Color.FromArgb(225, 225, 225), Color.FromArgb(172, 172, 172), Color.FromArgb(90, 130, 200)));
            skins.Add(new SkinContainer("Office 2019 Colorful", false, Color.FromArgb(243, 243, 243), Color.FromArgb(38, 38, 38), Color.White, Color.FromArgb(230, 230, 230), Color.FromArgb(198, 198, 198), Color.FromArgb(43, 87, 154)));
            skins.Add(new SkinContainer("Office 2019 Black", true, Color.FromArgb(50, 50, 50), Color.FromArgb(241, 241, 241), Color.FromArgb(38, 38, 38), Color.FromArgb(68, 68, 68), Color.FromArgb(96, 96, 96), Color.FromArgb(110, 150, 215)));
            skins.Add(new SkinContainer("Visual Studio 2013 Dark", true, Color.FromArgb(45, 45, 48), Color.FromArgb(241, 241, 241), Color.FromArgb(30, 30, 30), Color.FromArgb(63, 63, 70), Color.FromArgb(85, 85, 90), Color.FromArgb(0, 122, 204)));
        }

        public static SkinManager Default { get { return defaultManager; } }

        public IEnumerable<SkinContainer> Skins { get { return skins; } }

        /// <summary>The stand-in draws no title bars, and its forms take the skin's colours either way: nothing to do.</summary>
        public static void EnableFormSkins()
        {
        }

        /// <summary>The registered skin of that name (case ignored), or null.</summary>
        internal SkinContainer Find(string skinName)
        {
            return skins.Find(s => string.Equals(s.SkinName, skinName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>The active skin, and the notice that makes the stand-in's controls repaint in it.</summary>
    internal static class Skinning
    {
        static SkinContainer current;

        internal static event EventHandler Changed;

        /// <summary>The skin last chosen, else the first registered one.</summary>
        internal static SkinContainer Current
        {
            get { return current ?? SkinManager.Default.Skins.First(); }
            set { current = value; }
        }

        internal static void RaiseChanged()
        {
            Changed?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Calls apply now and whenever the active skin changes while the control has a window
        /// handle (so a disposed control is never kept alive by the static event).
        /// </summary>
        internal static void Attach(Control control, Action apply)
        {
            EventHandler changed = (s, e) => apply();
            control.HandleCreated += (s, e) => { Changed -= changed; Changed += changed; apply(); };
            control.HandleDestroyed += (s, e) => Changed -= changed;
            apply();
        }
    }
}
