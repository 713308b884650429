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
            HeaderActive = new AppearanceObject();
            PageClient = new AppearanceObject();
        }

        public AppearanceObject HeaderActive { get; }
        public AppearanceObject PageClient { get; }
    }

    /// <summary>
    /// A Windows Forms tab control drawn in the skin's colours; AppearancePage colours whose Use
    /// flags are set replace them (PageClient on the pages, HeaderActive on the selected tab).
    /// </summary>
    public class XtraTabControl : TabControl
    {
        public XtraTabControl()
        {
            DrawMode = TabDrawMode.OwnerDrawFixed;
            AppearancePage = new PageAppearance();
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
            bool active = e.Index == SelectedIndex;
            AppearanceObject appearance = AppearancePage.HeaderActive;
            Color back = active ? appearance.GetBackColor(skin.Window) : skin.Header;
            Color fore = active ? appearance.GetForeColor(skin.WindowText) : skin.WindowText;
            using (var brush = new SolidBrush(back))
                e.Graphics.FillRectangle(brush, e.Bounds);
            TextRenderer.DrawText(e.Graphics, TabPages[e.Index].Text, active ? appearance.GetFont(Font) : Font, e.Bounds, fore,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }
}
