// Stand-in for DevExpress: the tab control (DevExpress.XtraTab), written from the program's calls.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Skins;
using DevExpress.Utils;

namespace DevExpress.XtraTab
{
    /// <summary>The appearances of the tab control's parts.</summary>
    public class PageAppearance
    {
        public PageAppearance()
        {
            Header = new AppearanceObject();
            HeaderActive = new AppearanceObject();
            PageClient = new AppearanceObject();
        }

        public AppearanceObject Header { get; }
        public AppearanceObject HeaderActive { get; }
        public AppearanceObject PageClient { get; }
    }

    /// <summary>
    /// A Windows Forms tab control drawn in the skin's colours; AppearancePage colours whose Use
    /// flags are set replace them (PageClient on the pages, Header and HeaderActive on the tabs).
    /// </summary>
    public class XtraTabControl : TabControl
    {
        public XtraTabControl()
        {
            DrawMode = TabDrawMode.OwnerDrawFixed;
            AppearancePage = new PageAppearance();
            AppearancePage.Header.Changed += (s, e) => Invalidate();
            AppearancePage.HeaderActive.Changed += (s, e) => Invalidate();
            AppearancePage.PageClient.Changed += (s, e) => ApplyPageColors();
            Skinning.Attach(this, ApplyPageColors);
        }

        public PageAppearance AppearancePage { get; }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            ApplyPageColors();
        }

        void ApplyPageColors()
        {
            SkinContainer skin = Skinning.Current;
            foreach (TabPage page in TabPages)
            {
                page.BackColor = AppearancePage.PageClient.GetBackColor(skin.Window);
                page.ForeColor = AppearancePage.PageClient.GetForeColor(skin.WindowText);
            }
            Invalidate(true);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            if (e.Index < 0 || e.Index >= TabPages.Count)
                return;
            SkinContainer skin = Skinning.Current;
            AppearanceObject appearance = e.Index == SelectedIndex ? AppearancePage.HeaderActive : AppearancePage.Header;
            Color back = appearance.GetBackColor(e.Index == SelectedIndex ? skin.Window : skin.Header);
            Color fore = appearance.GetForeColor(skin.WindowText);
            using (var brush = new SolidBrush(back))
                e.Graphics.FillRectangle(brush, e.Bounds);
            TextRenderer.DrawText(e.Graphics, TabPages[e.Index].Text, appearance.GetFont(Font), e.Bounds, fore,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }
}
