/*
 * Owns a notification-area icon whose right-click menu comes from ContextMenus and whose left
 * click restores the main form the same way the menu's Open item does. Display and Hide switch its
 * visibility, and Dispose releases it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using AlroVo.Properties;

namespace AlroVo.Tray
{
    class TrayIcon : IDisposable
    {
        private readonly NotifyIcon notifyIcon;
        public TrayIcon()
        {
            notifyIcon = new NotifyIcon();
            notifyIcon.MouseClick += NotifyIcon_MouseClick;
            notifyIcon.Icon = Resources.pdf32ico;
            notifyIcon.Text = "AlroVo Studio";
            // The NotifyIcon shows this strip on a right click.
            notifyIcon.ContextMenuStrip = new ContextMenus().Create();
        }

        public void Display()
        {
            notifyIcon.Visible = true;
        }

        public void Hide()
        {
            notifyIcon.Visible = false;
        }

        public void Dispose()
        {
            // Disposing the NotifyIcon removes the icon from the notification area.
            notifyIcon.Dispose();
        }

        private void NotifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            // Only left clicks are handled here; right clicks are left to the context menu.
            if (e.Button == MouseButtons.Left)
            {
                // find the open form
                var openForm = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
                if (openForm != null)
                {
                    openForm.WindowState = FormWindowState.Normal;
                    openForm.ShowInTray(false);
                    openForm.Visible = true;
                }
                else
                {
                    MessageBox.Show("Could not find the open form", Application.ProductName + " - Launch Click", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }
    }
}
