/*
 * Drives the options dialog as a user would: picks Deutsch in its only combo box, presses the
 * accept button, answers the restart question with No, and checks that the choice is stored as
 * "DE". The thread's UI and format cultures are saved first and restored in finally, in case the
 * language change alters them.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AlroVo.Properties;
using Xunit;

namespace AlroVo.Tests
{
    public class OptionsTests
    {
        /// <summary>Choosing Deutsch saves DE and asks, in German, whether to restart (answered No).</summary>
        [Fact]
        public void AChangedLanguageIsSavedAndARestartOffered()
        {
            // Both cultures are captured before the dialog runs so that later tests start with the
            // same cultures whatever the dialog changed.
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture, formatCulture = Thread.CurrentThread.CurrentCulture;
            try
            {
                using (new TempAppData())
                using (new SettingsSnapshot("UILanguage"))
                {
                    // An empty stored language as the starting point, so choosing Deutsch is a
                    // real change that triggers the restart question.
                    Settings.Default.UILanguage = "";
                    using (OptionsForm form = new OptionsForm())
                    using (DialogAnswerer dialogs = new DialogAnswerer("No"))
                    {
                        form.Show();
                        // Single throws if the form ever holds more or fewer than one combo box at
                        // top level, so this also pins the form's layout.
                        ComboBox language = form.Controls.OfType<ComboBox>().Single();
                        language.SelectedItem = language.Items.Cast<object>().Single(item => item.ToString() == "Deutsch");
                        ((Button)form.AcceptButton).PerformClick();

                        // The restart question's caption is already German, so the text is
                        // translated into the newly chosen language before the restart.
                        Assert.Equal(new[] { "Neustart erforderlich" }, dialogs.Captions);
                        // Answering No to the restart still closes the dialog with OK and keeps
                        // the new setting.
                        Assert.Equal(DialogResult.OK, form.DialogResult);
                    }
                    Assert.Equal("DE", Settings.Default.UILanguage);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                Thread.CurrentThread.CurrentCulture = formatCulture;
            }
        }
    }
}
