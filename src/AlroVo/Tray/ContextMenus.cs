/*
 * Builds the tray menu of Open, Settings and Exit, with separators between them, and handles their
 * clicks. Open brings the running main form back from the tray, Settings shows a new options
 * dialog modally, and Exit ends the application.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using AlroVo.Helpers;
using AlroVo.Properties;

namespace AlroVo.Tray
{
    class ContextMenus
    {
        /// <summary>
        /// Each call builds a new strip with its own handlers.
        /// </summary>
        public ContextMenuStrip Create()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            ToolStripMenuItem menuItem = new ToolStripMenuItem();

            menuItem.Text = LocalizationHelper.TranslateText("Open");
            menuItem.Click += Launch_Click;
            menuItem.Image = Resources.PDF32;
            menu.Items.Add(menuItem);
            ToolStripSeparator sep = new ToolStripSeparator();
            menu.Items.Add(sep);

            menuItem = new ToolStripMenuItem();
            menuItem.Text = LocalizationHelper.TranslateText("Settings");
            menuItem.Click += Settings_Click;
            menuItem.Image = Resources.settings1;
            menu.Items.Add(menuItem);
            sep = new ToolStripSeparator();
            menu.Items.Add(sep);

            menuItem = new ToolStripMenuItem();
            menuItem.Text = LocalizationHelper.TranslateText("Exit");
            menuItem.Click += Exit_Click;
            menu.Items.Add(menuItem);

            return menu;
        }

        private void Launch_Click(object sender, EventArgs e)
        {
            // Uses the first open MainForm: it is restored to normal size, ShowInTray(false) is
            // called on it and it is made visible; if none is open, a warning is shown instead.
            var openForm = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
            if (openForm != null)
            {
                openForm.WindowState = FormWindowState.Normal;
                openForm.ShowInTray(false);
                openForm.Visible = true;
            }
            else
            {
                MessageBox.Show(LocalizationHelper.TranslateText("Could not find the open form"), Application.ProductName + " - " + LocalizationHelper.TranslateText("Launch"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void Settings_Click(object sender, EventArgs e)
        {
            // A new options form is created on every click and shown modally, so this handler
            // returns only after it closes.
            var formOptions = new OptionsForm();
            formOptions.ShowDialog();
        }

        private void Exit_Click(object sender, EventArgs e)
        {
            // Closes all forms and ends the application's message loops.
            Application.Exit();
        }
    }
}
