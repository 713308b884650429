/*
 * Builds a small fixed-size dialog in code with one drop-down of languages and Save and Cancel
 * buttons, and preselects the saved UILanguage. Save writes the chosen code to Settings only when
 * it differs from the value loaded when the dialog opened, then offers to restart the program so
 * the new language is used. Cancel and Escape close the dialog without touching the settings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AlroVo.Helpers;
using AlroVo.Properties;

namespace AlroVo
{
    /// <summary>
    /// The interface language. A changed language is saved at once and takes effect after a
    /// restart, which is offered.
    /// </summary>
    public class OptionsForm : Form
    {
        /// <summary>
        /// English plus the languages LocalizationHelper has tables for, as UILanguage codes.
        /// </summary>
        private static readonly LanguageChoice[] Languages =
        {
            new LanguageChoice("EN", "English"),
            new LanguageChoice("DE", "Deutsch"),
            new LanguageChoice("ES", "Español"),
            new LanguageChoice("FR", "Français"),
            new LanguageChoice("DK", "Dansk")
        };

        private readonly ComboBox languageCombo;
        /// <summary>
        /// The trimmed value as it was when the dialog opened; SaveButton_Click compares against
        /// this copy instead of rereading Settings.
        /// </summary>
        private readonly string savedLanguage;

        public OptionsForm()
        {
            LocalizationHelper.Localize(this);

            Text = LocalizationHelper.GetString("Options_Title", "Options");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(340, 110);

            Label languageLabel = new Label
            {
                Text = LocalizationHelper.GetString("Options_LanguageLabel", "Language:"),
                AutoSize = true,
                Location = new Point(12, 19)
            };
            // DropDownList allows no typed text, so once the constructor has set an index,
            // SelectedItem is always one of the Languages entries.
            languageCombo = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(120, 15),
                Width = 208
            };
            // The items are the LanguageChoice objects themselves, and with no DisplayMember set
            // the combo shows their ToString, the native Name.
            languageCombo.Items.AddRange(Languages);

            Button saveButton = new Button
            {
                Text = LocalizationHelper.GetString("Options_Save", "Save"),
                Location = new Point(172, 72),
                Size = new Size(75, 26)
            };
            saveButton.Click += SaveButton_Click;
            Button cancelButton = new Button
            {
                Text = LocalizationHelper.GetString("Options_Cancel", "Cancel"),
                DialogResult = DialogResult.Cancel,
                Location = new Point(253, 72),
                Size = new Size(75, 26)
            };

            Controls.Add(languageLabel);
            Controls.Add(languageCombo);
            Controls.Add(saveButton);
            Controls.Add(cancelButton);
            // Enter presses Save, which runs SaveButton_Click; Escape presses Cancel, whose own
            // DialogResult closes the dialog without that handler.
            AcceptButton = saveButton;
            CancelButton = cancelButton;

            // An empty or unknown saved language is English, as LocalizationHelper treats it.
            savedLanguage = (Settings.Default.UILanguage ?? string.Empty).Trim();
            // FindIndex returns -1 for an empty or unknown code, and Math.Max turns that into 0,
            // the English entry; a saved "fr" still selects FR because case is ignored.
            languageCombo.SelectedIndex = Math.Max(0, Array.FindIndex(Languages, x => string.Equals(x.Code, savedLanguage, StringComparison.OrdinalIgnoreCase)));
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            LanguageChoice choice = (LanguageChoice)languageCombo.SelectedItem;
            // This is set before the early return, so the dialog reports OK even when nothing
            // changed; on a form shown modally it also closes the form once the handler ends.
            DialogResult = DialogResult.OK;
            // Picking English while the saved value is empty counts as no change, so an empty
            // setting is not rewritten as EN and no restart is offered.
            if (string.Equals(choice.Code, savedLanguage, StringComparison.OrdinalIgnoreCase)
                || (choice.Code == "EN" && savedLanguage.Length == 0))
            {
                return;
            }

            // The choice is saved before the question, so it is kept even when the user answers No
            // and restarts later by hand.
            Settings.Default.UILanguage = choice.Code;
            Settings.Default.Save();
            // The prompt is asked in the language chosen, which is now the saved one.
            if (MessageBox.Show(this,
                    LocalizationHelper.GetString("Options_LanguageRestartPrompt", "The language change takes effect after a restart.\nRestart now?"),
                    LocalizationHelper.GetString("Options_LanguageRestartTitle", "Restart required"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Application.Restart();
            }
        }

        /// <summary>
        /// An unchanging pair of the code stored in UILanguage and the name shown in the list.
        /// </summary>
        private sealed class LanguageChoice
        {
            internal LanguageChoice(string code, string name)
            {
                Code = code;
                Name = name;
            }

            internal string Code { get; private set; }
            internal string Name { get; private set; }

            public override string ToString() => Name;
        }
    }
}
