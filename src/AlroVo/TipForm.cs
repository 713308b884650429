/*
 * Shows a tip-of-the-day dialog whose tips are the numerically keyed strings of a resource set. On
 * load the numeric keys give the lowest and highest tip number, that range is shuffled once, and
 * each tip request steps a cursor through the shuffled list, wrapping at the end. The Close button
 * stores the checkbox state in user settings; Escape closes without storing it.
 */
using AlroVo.Helpers;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Windows.Forms;

namespace AlroVo
{
    public class TipForm : Form
    {
        private List<int> tipRange;
        /// <summary>
        /// Starts high so the first numeric key found replaces it; upper starts at zero for the
        /// same reason.
        /// </summary>
        private int lower = 999999;
        private int upper;
        private int tipIndex;

        private ResourceSet resourceSet =
            TipResources.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);

        public TipForm()
        {
            InitializeComponent();
            LocalizationHelper.Localize(this);
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.ShowTipAtStartup = showTipCheckbox.Checked;
            this.Close();
        }

        private void TipForm_Load(object sender, EventArgs e)
        {
            foreach (DictionaryEntry resourceEntry in resourceSet)
            {
                if (resourceEntry.Key.ToString().IsNumeric())
                {
                    var tipNumber = Convert.ToInt16(resourceEntry.Key.ToString());
                    if (tipNumber < lower)
                        lower = tipNumber;
                    if (tipNumber > upper)
                        upper = tipNumber;
                }
            }

            // One below lower so the first GetNextTip call lands on lower: with tips 1 to 3,
            // tipIndex starts at 0 and calls give 1, 2, 3, then wrap to 1.
            tipIndex = lower - 1;

            // ToList runs the lazy shuffle once, fixing the order while the form is open.
            tipRange = UniqueRandom(lower, upper).ToList();

            tipText.Text = GetNextTip();
        }

        private void nextTipButton_Click(object sender, EventArgs e)
        {
            tipText.Text = GetNextTip();
        }

        private string GetNextTip()
        {
            tipIndex += 1;

            if (tipIndex > upper)
                tipIndex = lower;

            // Subtracts one to turn the cursor into a list position; with lower at 1 positions run
            // 0 to upper - 1, and the shuffled number there is the resource key looked up.
            return resourceSet.GetString(tipRange[tipIndex - 1].ToString());
        }

        /// <summary>
        /// Yields every integer from minInclusive to maxInclusive once, in random order, by picking
        /// and removing a random remaining candidate; yields nothing when min exceeds max.
        /// </summary>
        private IEnumerable<int> UniqueRandom(int minInclusive, int maxInclusive)
        {
            var candidates = new List<int>();
            for (var i = minInclusive; i <= maxInclusive; i++)
            {
                candidates.Add(i);
            }

            var rnd = new Random();
            while (candidates.Count > 0)
            {
                var index = rnd.Next(candidates.Count);
                yield return candidates[index];
                candidates.RemoveAt(index);
            }
        }

        private void TipForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void closeButton_KeyDown(object sender, KeyEventArgs e)
        {
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Returning true marks an unmodified Escape as handled; other keys go to the base
            // handling.
            if (ModifierKeys == 0 && keyData == Keys.Escape)
            {
                this.Close();
                return true;
            }
            return base.ProcessDialogKey(keyData);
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
            this.nextTipButton = new Button();
            this.closeButton = new Button();
            this.showTipCheckbox = new CheckBox();
            this.containerPanel = new Panel();
            this.tipText = new Label();
            this.headingRulePanel = new Panel();
            this.headingLabel = new Label();
            this.leftPanel = new Panel();
            this.tipLogo = new PictureBox();
            this.containerPanel.SuspendLayout();
            this.leftPanel.SuspendLayout();
            ((ISupportInitialize)(this.tipLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // nextTipButton
            // 
            this.nextTipButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.nextTipButton.Location = new Point(355, 287);
            this.nextTipButton.Margin = new Padding(2, 3, 2, 3);
            this.nextTipButton.Name = "nextTipButton";
            this.nextTipButton.Size = new Size(100, 28);
            this.nextTipButton.TabIndex = 0;
            this.nextTipButton.Text = "Next Tip";
            this.nextTipButton.UseVisualStyleBackColor = true;
            this.nextTipButton.Click += new EventHandler(this.nextTipButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.closeButton.Location = new Point(459, 287);
            this.closeButton.Margin = new Padding(2, 3, 2, 3);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(100, 28);
            this.closeButton.TabIndex = 1;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new EventHandler(this.closeButton_Click);
            this.closeButton.KeyDown += new KeyEventHandler(this.closeButton_KeyDown);
            // 
            // showTipCheckbox
            // 
            this.showTipCheckbox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.showTipCheckbox.AutoSize = true;
            this.showTipCheckbox.Checked = true;
            this.showTipCheckbox.CheckState = CheckState.Checked;
            this.showTipCheckbox.Location = new Point(12, 295);
            this.showTipCheckbox.Margin = new Padding(2, 3, 2, 3);
            this.showTipCheckbox.Name = "showTipCheckbox";
            this.showTipCheckbox.Size = new Size(117, 17);
            this.showTipCheckbox.TabIndex = 2;
            this.showTipCheckbox.Text = "Show tip of the day";
            this.showTipCheckbox.UseVisualStyleBackColor = true;
            // 
            // containerPanel
            // 
            this.containerPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.containerPanel.BorderStyle = BorderStyle.Fixed3D;
            this.containerPanel.Controls.Add(this.tipText);
            this.containerPanel.Controls.Add(this.headingRulePanel);
            this.containerPanel.Controls.Add(this.headingLabel);
            this.containerPanel.Controls.Add(this.leftPanel);
            this.containerPanel.Location = new Point(12, 12);
            this.containerPanel.Margin = new Padding(2, 3, 2, 3);
            this.containerPanel.Name = "containerPanel";
            this.containerPanel.Size = new Size(546, 268);
            this.containerPanel.TabIndex = 3;
            // 
            // tipText
            // 
            this.tipText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tipText.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.tipText.Location = new Point(126, 66);
            this.tipText.Name = "tipText";
            this.tipText.Size = new Size(402, 198);
            this.tipText.TabIndex = 3;
            this.tipText.Text = "Tip text...";
            // 
            // headingRulePanel
            // 
            this.headingRulePanel.BackColor = Color.SteelBlue;
            this.headingRulePanel.Location = new Point(122, 39);
            this.headingRulePanel.Name = "headingRulePanel";
            this.headingRulePanel.Size = new Size(413, 8);
            this.headingRulePanel.TabIndex = 2;
            // 
            // headingLabel
            // 
            this.headingLabel.AutoSize = true;
            this.headingLabel.Font = new Font("Microsoft Sans Serif", 20F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.headingLabel.Location = new Point(121, 4);
            this.headingLabel.Margin = new Padding(2, 0, 2, 0);
            this.headingLabel.Name = "headingLabel";
            this.headingLabel.Size = new Size(201, 31);
            this.headingLabel.TabIndex = 1;
            this.headingLabel.Text = "Did you know...";
            // 
            // leftPanel
            // 
            this.leftPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.leftPanel.BackColor = Color.SteelBlue;
            this.leftPanel.Controls.Add(this.tipLogo);
            this.leftPanel.Location = new Point(-2, -1);
            this.leftPanel.Margin = new Padding(2, 3, 2, 3);
            this.leftPanel.Name = "leftPanel";
            this.leftPanel.Size = new Size(116, 266);
            this.leftPanel.TabIndex = 0;
            // 
            // tipLogo
            // 
            this.tipLogo.BackgroundImageLayout = ImageLayout.None;
            this.tipLogo.Image = Properties.Resources.examples128;
            this.tipLogo.Location = new Point(-4, 7);
            this.tipLogo.Name = "tipLogo";
            this.tipLogo.Size = new Size(116, 145);
            this.tipLogo.TabIndex = 0;
            this.tipLogo.TabStop = false;
            // 
            // TipForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(570, 326);
            this.Controls.Add(this.containerPanel);
            this.Controls.Add(this.showTipCheckbox);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.nextTipButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new Padding(2, 3, 2, 3);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TipForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Tip of the day";
            this.FormClosing += new FormClosingEventHandler(this.TipForm_FormClosing);
            this.Load += new EventHandler(this.TipForm_Load);
            this.containerPanel.ResumeLayout(false);
            this.containerPanel.PerformLayout();
            this.leftPanel.ResumeLayout(false);
            ((ISupportInitialize)(this.tipLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Button nextTipButton;
        private Button closeButton;
        private CheckBox showTipCheckbox;
        private Panel containerPanel;
        private Panel leftPanel;
        private Label tipText;
        private Panel headingRulePanel;
        private Label headingLabel;
        private PictureBox tipLogo;
    }

    public static class StringExt
    {
        /// <summary>
        /// True for any text double.TryParse accepts under the current culture.
        /// </summary>
        public static bool IsNumeric(this string text)
        {
            double number;
            return double.TryParse(text, out number);
        }
    }
}
