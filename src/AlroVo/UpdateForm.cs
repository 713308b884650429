/*
 * Presents an available update described by versionHistory and lets the user install, cancel or
 * skip it. The caller must set versionHistory before the form loads, since the load handler builds
 * the version string and change list from it. Install starts ProgramUpdater.exe from the program
 * folder with that version, the download URL and extra arguments, then ends this process; skipping
 * stores the version in user settings.
 */
using AlroVo.Helpers;

using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AlroVo
{
    public class UpdateForm : Form
    {
        private string versionString { get; set; }
        public Models.VersionHistory versionHistory { get; set; }

        public UpdateForm()
        {
            InitializeComponent();
            LocalizationHelper.Localize(this);
        }

        private void UpdateForm_Load(object sender, EventArgs e)
        {
            versionString =
                $"{versionHistory.Version.Major}.{versionHistory.Version.Minor}.{versionHistory.Revision.Major}.{versionHistory.Revision.Minor}";

            // The label text is itself the format string with placeholders {0} to {3}, so
            // localized text must keep them.
            newVersionLabel.Text = string.Format(newVersionLabel.Text, versionHistory.Version.Major,
                versionHistory.Version.Minor, versionHistory.Revision.Major, versionHistory.Revision.Minor);

            foreach (Models.Entities.VersionHistoryDetail item in versionHistory.VersionHistoryDetails)
            {
                newInVersionTextbox.Text +=
                    $"{item.RevisionType}: {item.Description}" + Environment.NewLine;
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.FileName = System.IO.Path.Combine(ProgramHelper.GetProgramPath(), "ProgramUpdater.exe");
                // The URL and extra arguments are each quoted after escaping, so spaces in them
                // stay within one argument.
                startInfo.Arguments = $"{versionString} \"{EscapeArgument(versionHistory.Url)}\" \"{EscapeArgument(versionHistory.Arguments)}\"";
                process.StartInfo = startInfo;
                process.Start();
                // Reached only if Start did not throw; on failure the warning is shown and the
                // form stays open.
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    LocalizationHelper.TranslateText("Launching the Program Updater failed with the following message:") + Environment.NewLine +
                    ex.Message, Application.ProductName + @" - " + LocalizationHelper.TranslateText("Error occurred"), MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Escapes a value for use inside double quotes on a Windows command line: backslashes
        /// before a quote are doubled and the quote gets a backslash, so a\"b becomes a\\\"b;
        /// trailing backslashes are doubled so they don't escape the closing quote, so C:\dir\
        /// becomes C:\dir\\.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void skipThisVersionButton_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.SkipThisVersion = $"{versionHistory.Version.Major}.{versionHistory.Version.Minor}.{versionHistory.Revision.Major}.{versionHistory.Revision.Minor}";
            Close();
        }

        private void UpdateForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so Escape closes the form whichever control has focus.
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.updateInfoPanel = new Panel();
            this.newInVersionTextbox = new TextBox();
            this.newInVersionLabel = new Label();
            this.newVersionLabel = new Label();
            this.titleLabel = new Label();
            this.logoPicture = new PictureBox();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.skipThisVersionButton = new Button();
            this.updateInfoPanel.SuspendLayout();
            ((ISupportInitialize)(this.logoPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // updateInfoPanel
            // 
            this.updateInfoPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.updateInfoPanel.BackColor = Color.Gainsboro;
            this.updateInfoPanel.BorderStyle = BorderStyle.FixedSingle;
            this.updateInfoPanel.Controls.Add(this.newInVersionTextbox);
            this.updateInfoPanel.Controls.Add(this.newInVersionLabel);
            this.updateInfoPanel.Controls.Add(this.newVersionLabel);
            this.updateInfoPanel.Location = new Point(30, 50);
            this.updateInfoPanel.Name = "updateInfoPanel";
            this.updateInfoPanel.Size = new Size(486, 234);
            this.updateInfoPanel.TabIndex = 0;
            // 
            // newInVersionTextbox
            // 
            this.newInVersionTextbox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.newInVersionTextbox.BackColor = SystemColors.Control;
            this.newInVersionTextbox.ForeColor = Color.DarkSlateGray;
            this.newInVersionTextbox.Location = new Point(14, 56);
            this.newInVersionTextbox.Multiline = true;
            this.newInVersionTextbox.Name = "newInVersionTextbox";
            this.newInVersionTextbox.ReadOnly = true;
            this.newInVersionTextbox.ScrollBars = ScrollBars.Vertical;
            this.newInVersionTextbox.Size = new Size(457, 160);
            this.newInVersionTextbox.TabIndex = 6;
            this.newInVersionTextbox.TabStop = false;
            // 
            // newInVersionLabel
            // 
            this.newInVersionLabel.AutoSize = true;
            this.newInVersionLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.newInVersionLabel.ForeColor = Color.DarkSlateGray;
            this.newInVersionLabel.Location = new Point(11, 40);
            this.newInVersionLabel.Name = "newInVersionLabel";
            this.newInVersionLabel.Size = new Size(99, 13);
            this.newInVersionLabel.TabIndex = 5;
            this.newInVersionLabel.Text = "New in this version:";
            // 
            // newVersionLabel
            // 
            this.newVersionLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.newVersionLabel.AutoSize = true;
            this.newVersionLabel.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.newVersionLabel.ForeColor = Color.SeaGreen;
            this.newVersionLabel.Location = new Point(11, 12);
            this.newVersionLabel.Name = "newVersionLabel";
            this.newVersionLabel.Size = new Size(432, 17);
            this.newVersionLabel.TabIndex = 0;
            this.newVersionLabel.Text = "A new version {0}.{1}.{2}.{3} is available. Do you want to get it now?";
            // 
            // titleLabel
            // 
            this.titleLabel.AutoSize = true;
            this.titleLabel.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.titleLabel.ForeColor = Color.DarkSlateGray;
            this.titleLabel.Location = new Point(25, 16);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new Size(228, 24);
            this.titleLabel.TabIndex = 1;
            this.titleLabel.Text = "Program Update Available";
            // 
            // logoPicture
            // 
            this.logoPicture.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.logoPicture.Image = Properties.Resources.bullzip;
            this.logoPicture.Location = new Point(482, 7);
            this.logoPicture.Name = "logoPicture";
            this.logoPicture.Size = new Size(34, 37);
            this.logoPicture.SizeMode = PictureBoxSizeMode.StretchImage;
            this.logoPicture.TabIndex = 2;
            this.logoPicture.TabStop = false;
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.Location = new Point(355, 302);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "Install Now";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelButton.Location = new Point(441, 302);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // skipThisVersionButton
            // 
            this.skipThisVersionButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.skipThisVersionButton.Location = new Point(29, 302);
            this.skipThisVersionButton.Name = "skipThisVersionButton";
            this.skipThisVersionButton.Size = new Size(104, 23);
            this.skipThisVersionButton.TabIndex = 5;
            this.skipThisVersionButton.Text = "Skip this version";
            this.skipThisVersionButton.UseVisualStyleBackColor = true;
            this.skipThisVersionButton.Click += new EventHandler(this.skipThisVersionButton_Click);
            // 
            // UpdateForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(548, 341);
            this.Controls.Add(this.skipThisVersionButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.logoPicture);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.updateInfoPanel);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Program Update";
            this.Load += new EventHandler(this.UpdateForm_Load);
            this.KeyDown += new KeyEventHandler(this.UpdateForm_KeyDown);
            this.updateInfoPanel.ResumeLayout(false);
            this.updateInfoPanel.PerformLayout();
            ((ISupportInitialize)(this.logoPicture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Panel updateInfoPanel;
        private TextBox newInVersionTextbox;
        private Label newInVersionLabel;
        private Label newVersionLabel;
        private Label titleLabel;
        private PictureBox logoPicture;
        private Button okButton;
        private Button cancelButton;
        private Button skipThisVersionButton;
    }
}
