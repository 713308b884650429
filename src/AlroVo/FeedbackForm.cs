/*
 * Collects a star rating, a free-text comment and an optional email address, and submits them when
 * Send is clicked. The Send handler validates in a fixed order: a rating must be set, a comment is
 * required for low ratings, and a non-blank email must parse. It then stores the values in
 * application settings, calls UpdateHelper.PostUserData and closes the form. Pressing Escape
 * anywhere on the form closes it without sending.
 */
using System;
using System.Windows.Forms;

using DevExpress.XtraEditors.Repository;

using AlroVo.Helpers;
using AlroVo.Properties;
using System.Drawing;

namespace AlroVo {
	/// <summary>
	/// Allow the user to write a personal comment to an online backend
	/// and giving a rating
	/// </summary>
	public class FeedbackForm : Form {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Panel topPanel;
        private System.Windows.Forms.PictureBox feedbackLogoPicture;
        private DevExpress.XtraEditors.RatingControl ratingControl;
        private System.Windows.Forms.Label overallRatingLabel;
        private System.Windows.Forms.Label commentLabel;
        private System.Windows.Forms.TextBox feedbackTextbox;
        private System.Windows.Forms.TextBox emailTextbox;
        private System.Windows.Forms.Label emailLabel;
        private Button sendButton;

        /// <summary>
		/// Default constructor
		/// </summary>
		public FeedbackForm() {		
			// InitializeComponent runs first so the controls exist before the form is passed to
			// LocalizationHelper.Localize.
			InitializeComponent();
            LocalizationHelper.Localize(this);
		}

        private void ratingControl_ItemClick(object sender, ItemEventArgs e) {
            // do nothing
        }

        /// <summary>
        /// Send the feedback to the online backend
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sendButton_Click(object sender, EventArgs e) {
            // check if the user set a rating
            if (ratingControl.Rating == 0) {
                // A rating of 0 is the initial EditValue and means no star was chosen; returning
                // here keeps the form open and stores nothing.
                MessageBox.Show(LocalizationHelper.TranslateText("Remember to set your overall Rating giving one to five stars."),
                   Application.ProductName + " - " + LocalizationHelper.TranslateText("Overall Rating"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            // check if the comment is empty for low ratings
            if (ratingControl.Rating < 3 && string.IsNullOrWhiteSpace(feedbackTextbox.Text)) {
                // For example, a rating of 2 with a blank or whitespace-only comment is rejected,
                // while a rating of 3 with no comment passes.
                MessageBox.Show(LocalizationHelper.TranslateText("To help us improve our product, please add your comments about our product and reason for your rating."),
                   Application.ProductName + " - " + LocalizationHelper.TranslateText("Rating How can we improve?"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            // check the mail, in case it's not empty
            if (!string.IsNullOrWhiteSpace(emailTextbox.Text) && !IsValidEmail(emailTextbox.Text)) {
                // An empty email field is allowed; only a non-blank address goes through
                // IsValidEmail.
                MessageBox.Show(LocalizationHelper.TranslateText("The email address is not valid. Please enter a valid email address and try again."),
                   Application.ProductName + " - " + LocalizationHelper.TranslateText("Email address validation"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                emailTextbox.Focus();
                return;
            }
            // The values go into Settings.Default before PostUserData is called, which receives
            // only the action and a flag, not the values.
            Settings.Default.FeedbackRating = ratingControl.Rating;
            Settings.Default.FeedbackComments = feedbackTextbox.Text.Trim();
            Settings.Default.EmailAddress = emailTextbox.Text.Trim();
            UpdateHelper.PostUserData(UpdateHelper.Action.Feedback, false);

            // This point is reached only after every check passes, so a failed check leaves the
            // form open with its input intact.
            Close();
        }

        /// <summary>
        /// Close the form on escape press
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FeedbackForm_KeyDown(object sender, KeyEventArgs e) {
            // This fires even when a child control has focus, because KeyPreview is set to true in
            // InitializeComponent.
            if (e.KeyCode == Keys.Escape) {
                Close();
            }
        }

        /// <summary>
        /// Check, if the format of the mail address is valid
        /// </summary>
        /// <param name="email">Mail address</param>
        /// <returns>true, if valid</returns>
        private bool IsValidEmail(string email) {
            try {
                // The MailAddress constructor throws on malformed input, and the catch-all maps
                // any exception to false.
                new System.Net.Mail.MailAddress(email);
                return true;
            } catch {
                return false;
            }
        }

        protected override void Dispose(bool disposing) {
            // The null check is needed because InitializeComponent never assigns components.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while controls are configured and resumed at the end; ratingControl
        /// starts at EditValue 0, which sendButton_Click treats as unrated.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeedbackForm));
            this.titleLabel = new System.Windows.Forms.Label();
            this.topPanel = new System.Windows.Forms.Panel();
            this.feedbackLogoPicture = new System.Windows.Forms.PictureBox();
            this.ratingControl = new DevExpress.XtraEditors.RatingControl();
            this.overallRatingLabel = new System.Windows.Forms.Label();
            this.commentLabel = new System.Windows.Forms.Label();
            this.feedbackTextbox = new System.Windows.Forms.TextBox();
            this.emailTextbox = new System.Windows.Forms.TextBox();
            this.emailLabel = new System.Windows.Forms.Label();
            this.sendButton = new System.Windows.Forms.Button();
            this.topPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.feedbackLogoPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ratingControl.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.AutoSize = true;
            this.titleLabel.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.Location = new System.Drawing.Point(13, 17);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(305, 32);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "Your opinion is appreciated";
            // 
            // topPanel
            // 
            this.topPanel.BackColor = System.Drawing.Color.White;
            this.topPanel.Controls.Add(this.feedbackLogoPicture);
            this.topPanel.Controls.Add(this.titleLabel);
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPanel.Location = new System.Drawing.Point(0, 0);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(502, 67);
            this.topPanel.TabIndex = 1;
            // 
            // feedbackLogoPicture
            // 
            this.feedbackLogoPicture.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.feedbackLogoPicture.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.feedbackLogoPicture.Image = global::AlroVo.Properties.Resources.Comment_add48;
            this.feedbackLogoPicture.Location = new System.Drawing.Point(435, 9);
            this.feedbackLogoPicture.Name = "feedbackLogoPicture";
            this.feedbackLogoPicture.Size = new System.Drawing.Size(60, 50);
            this.feedbackLogoPicture.TabIndex = 1;
            this.feedbackLogoPicture.TabStop = false;
            // 
            // ratingControl
            // 
            this.ratingControl.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.ratingControl.Location = new System.Drawing.Point(190, 93);
            this.ratingControl.Name = "ratingControl";
            this.ratingControl.Size = new System.Drawing.Size(92, 16);
            this.ratingControl.TabIndex = 2;
            this.ratingControl.Text = "Your Rating";
            this.ratingControl.ItemClick += new DevExpress.XtraEditors.Repository.ItemEventHandler(this.ratingControl_ItemClick);
            // 
            // overallRatingLabel
            // 
            this.overallRatingLabel.AutoSize = true;
            this.overallRatingLabel.Location = new System.Drawing.Point(16, 93);
            this.overallRatingLabel.Name = "overallRatingLabel";
            this.overallRatingLabel.Size = new System.Drawing.Size(95, 13);
            this.overallRatingLabel.TabIndex = 3;
            this.overallRatingLabel.Text = "Your overall rating:";
            // 
            // commentLabel
            // 
            this.commentLabel.AutoSize = true;
            this.commentLabel.Location = new System.Drawing.Point(16, 157);
            this.commentLabel.Name = "commentLabel";
            this.commentLabel.Size = new System.Drawing.Size(177, 13);
            this.commentLabel.TabIndex = 4;
            this.commentLabel.Text = "Any advice, questions or comments:";
            // 
            // feedbackTextbox
            // 
            this.feedbackTextbox.Location = new System.Drawing.Point(19, 182);
            this.feedbackTextbox.Multiline = true;
            this.feedbackTextbox.Name = "feedbackTextbox";
            this.feedbackTextbox.Size = new System.Drawing.Size(462, 116);
            this.feedbackTextbox.TabIndex = 5;
            // 
            // emailTextbox
            // 
            this.emailTextbox.Location = new System.Drawing.Point(19, 344);
            this.emailTextbox.Name = "emailTextbox";
            this.emailTextbox.Size = new System.Drawing.Size(462, 20);
            this.emailTextbox.TabIndex = 6;
            // 
            // emailLabel
            // 
            this.emailLabel.AutoSize = true;
            this.emailLabel.Location = new System.Drawing.Point(16, 321);
            this.emailLabel.Name = "emailLabel";
            this.emailLabel.Size = new System.Drawing.Size(222, 13);
            this.emailLabel.TabIndex = 7;
            this.emailLabel.Text = "Email Address (optional, in case of questions):";
            // 
            // sendButton
            // 
            this.sendButton.Location = new System.Drawing.Point(185, 396);
            this.sendButton.Name = "sendButton";
            this.sendButton.Size = new System.Drawing.Size(106, 43);
            this.sendButton.TabIndex = 8;
            this.sendButton.Text = "Send";
            this.sendButton.UseVisualStyleBackColor = true;
            this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
            // 
            // FeedbackForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(502, 451);
            this.Controls.Add(this.sendButton);
            this.Controls.Add(this.emailLabel);
            this.Controls.Add(this.emailTextbox);
            this.Controls.Add(this.feedbackTextbox);
            this.Controls.Add(this.commentLabel);
            this.Controls.Add(this.overallRatingLabel);
            this.Controls.Add(this.ratingControl);
            this.Controls.Add(this.topPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FeedbackForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Your opinion";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FeedbackForm_KeyDown);
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.feedbackLogoPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ratingControl.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
