// Stand-in for DevExpress: the drop-down panel of a bar button (DevExpress.XtraBars), written from the program's calls.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Skins;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;

namespace DevExpress.XtraBars
{
    /// <summary>
    /// A panel of controls that drops down under the button that owns it. It is shown at its own
    /// Size in a borderless form owned by the window of that button; the form keeps its size while
    /// open. A click elsewhere in that window, on the owning button, or Escape closes it.
    /// </summary>
    public class PopupControlContainer : PanelControl
    {
        PopupHost host;
        Control ownerButton;
        OutsideClickFilter filter;

        public PopupControlContainer()
        {
            Visible = false;
        }

        /// <summary>Raised before the pop-up shows, so its content can be prepared and sized.</summary>
        public event EventHandler BeforePopup;

        // The stand-in's pop-up opens only under its button, in that button's window, and has
        // neither a close button nor a size grip; these are kept for the caller only.
        public RibbonControl Ribbon { get; set; }
        public bool ShowCloseButton { get; set; }
        public bool ShowSizeGrip { get; set; }

        bool IsPopupOpen { get { return host != null && host.Visible; } }

        public void HidePopup()
        {
            if (filter != null)
            {
                Application.RemoveMessageFilter(filter);
                filter = null;
            }
            if (host == null || !host.Visible)
                return;
            Form owner = host.Owner;
            host.Hide();
            ownerButton = null;
            if (owner != null && owner.Visible)
            {
                owner.Activate();
                // Mono leaves the keyboard with no window when the pop-up hides; the owner's control
                // takes it back, as on Windows.
                if (owner.ActiveControl != null)
                    owner.ActiveControl.Focus();
            }
        }

        /// <summary>Shows the pop-up under the button (above it when there is no room below).</summary>
        internal void ShowUnder(Control button)
        {
            Point screenPoint = button.PointToScreen(new Point(0, button.Height));
            Form owner = button.FindForm();
            if (IsPopupOpen)
                HidePopup();
            BeforePopup?.Invoke(this, EventArgs.Empty);
            if (host == null || host.IsDisposed)
                host = new PopupHost(this);
            if (Parent != host)
            {
                if (Parent != null)
                    Parent.Controls.Remove(this);
                host.Controls.Add(this);
            }
            ownerButton = button;
            Location = new Point(1, 1);
            Visible = true;
            host.ClientSize = new Size(Width + 2, Height + 2);
            Rectangle area = Screen.FromPoint(screenPoint).WorkingArea;
            int x = Math.Max(area.Left, Math.Min(screenPoint.X, area.Right - host.Width));
            int y = screenPoint.Y;
            if (y + host.Height > area.Bottom)
                y = button.PointToScreen(Point.Empty).Y - host.Height;
            host.Location = new Point(x, Math.Max(area.Top, y));
            if (host.Owner != owner && owner != host)
                host.Owner = owner;
            host.Show();
            filter = new OutsideClickFilter(this);
            Application.AddMessageFilter(filter);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (filter != null)
                {
                    Application.RemoveMessageFilter(filter);
                    filter = null;
                }
                PopupHost h = host;
                host = null;
                if (h != null && !h.IsDisposed && !h.Disposing)
                {
                    h.Controls.Remove(this);
                    h.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>The borderless window the pop-up shows in (its 1 pixel margin is the frame).</summary>
        sealed class PopupHost : Form
        {
            readonly PopupControlContainer popup;

            internal PopupHost(PopupControlContainer popup)
            {
                this.popup = popup;
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                KeyPreview = true;
                Skinning.Attach(this, () => BackColor = Skinning.Current.Border);
            }

            protected override void OnKeyDown(KeyEventArgs e)
            {
                base.OnKeyDown(e);
                if (e.KeyCode == Keys.Escape && !e.Handled)
                {
                    e.Handled = true;
                    popup.HidePopup();
                }
            }

            protected override void OnFormClosing(FormClosingEventArgs e)
            {
                // Closing (Alt+F4, or the owner closing) only hides it; the popup disposes it.
                base.OnFormClosing(e);
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    popup.HidePopup();
                }
            }
        }

        /// <summary>Closes the pop-up on a mouse press outside it in a window that is not a modal dialog.</summary>
        sealed class OutsideClickFilter : IMessageFilter
        {
            const int WM_LBUTTONDOWN = 0x201, WM_RBUTTONDOWN = 0x204, WM_MBUTTONDOWN = 0x207, WM_NCLBUTTONDOWN = 0xA1, WM_NCRBUTTONDOWN = 0xA4;
            readonly PopupControlContainer popup;

            internal OutsideClickFilter(PopupControlContainer popup)
            {
                this.popup = popup;
            }

            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg != WM_LBUTTONDOWN && m.Msg != WM_RBUTTONDOWN && m.Msg != WM_MBUTTONDOWN && m.Msg != WM_NCLBUTTONDOWN && m.Msg != WM_NCRBUTTONDOWN)
                    return false;
                Control target = Control.FromChildHandle(m.HWnd);
                if (target == null || !popup.IsPopupOpen)
                    return false;
                if (target == popup.ownerButton)
                {
                    // A second click on the owning button only closes the pop-up.
                    popup.HidePopup();
                    return true;
                }
                Form form = target as Form ?? target.FindForm();
                // Clicks in the pop-up, in windows of its own (a combo box list) and in modal
                // dialogs opened from it (the colour dialog, a message box) leave it open.
                if (form == null || form == popup.host || form.Modal)
                    return false;
                popup.HidePopup();
                return false;
            }
        }
    }
}
