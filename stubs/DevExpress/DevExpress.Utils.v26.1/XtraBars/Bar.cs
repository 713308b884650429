// Stand-in for DevExpress: a tool bar of small item buttons (DevExpress.XtraBars), written from the program's calls.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Skins;

namespace DevExpress.XtraBars
{
    /// <summary>A strip docked at the top of its parent that shows its item links as small buttons, left to right.</summary>
    public class Bar : Control
    {
        /// <summary>The manager is not needed by the stand-in's bar.</summary>
        public Bar(BarManager manager)
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
            ItemLinks = new BarItemLinkCollection();
            ItemLinks.Changed += (s, e) => ForceUpdateLayout();
            Dock = DockStyle.Top;
            Height = BarItemButton.SmallSize + 4;
            Skinning.Attach(this, () => { BackColor = Skinning.Current.Header; Invalidate(true); });
        }

        public BarItemLinkCollection ItemLinks { get; }

        /// <summary>Shows the item at the end of the bar.</summary>
        public void AddItem(BarButtonItem item)
        {
            ItemLinks.Add(item);
        }

        /// <summary>Creates the buttons of new links and lays them out now, so each link's Bounds is current.</summary>
        public void ForceUpdateLayout()
        {
            foreach (BarItemLink link in ItemLinks)
                if (link.Button == null)
                    Controls.Add(new BarItemButton(link, false, 0));
            PerformLayout();
            Invalidate(true);
        }

        public void LayoutChanged()
        {
            ForceUpdateLayout();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            int x = 2;
            foreach (BarItemLink link in ItemLinks)
            {
                if (link.Button == null)
                    continue;
                Size size = link.Button.PreferredButtonSize();
                link.Button.SetBounds(x, (Height - size.Height) / 2, size.Width, size.Height);
                x += size.Width + 1;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var pen = new Pen(Skinning.Current.Border))
                e.Graphics.DrawLine(pen, 0, Height - 1, Width, Height - 1);
        }
    }
}
