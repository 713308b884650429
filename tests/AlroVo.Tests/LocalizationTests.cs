/*
 * Sets UILanguage, opens an OptionsForm and checks the language the program then uses. The checks
 * cover the window title, the culture of the test thread, and the lookups through
 * LocalizationHelper. Language codes match in either case. An empty or unknown code gives English
 * with the en-US culture.
 */
using System.Globalization;
using System.Threading;
using AlroVo.Helpers;
using AlroVo.Properties;
using Xunit;

namespace AlroVo.Tests
{
    public class LocalizationTests
    {
        /// <summary>A window opened after the language is chosen speaks it, in the language's culture.</summary>
        [Theory]
        [InlineData("DE", "Öffnen", "Optionen", "de-DE")]
        [InlineData("de", "Öffnen", "Optionen", "de-DE")]
        [InlineData("DK", "Åbn", "Indstillinger", "da-DK")]
        [InlineData("", "Open", "Options", "en-US")]
        [InlineData("XX", "Open", "Options", "en-US")]
        public void TheChosenLanguageIsUsed(string language, string open, string optionsTitle, string culture)
        {
            // Both cultures are saved, because choosing the language changes them on the test
            // thread; they are restored in finally.
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture, formatCulture = Thread.CurrentThread.CurrentCulture;
            try
            {
                using (new SettingsSnapshot("UILanguage"))
                {
                    Settings.Default.UILanguage = language;
                    // The form is created after the setting changes, so its title shows the chosen
                    // language.
                    using (OptionsForm form = new OptionsForm())
                        Assert.Equal(optionsTitle, form.Text);

                    Assert.Equal(culture, Thread.CurrentThread.CurrentUICulture.Name);
                    Assert.Equal(culture, Thread.CurrentThread.CurrentCulture.Name);
                    Assert.Equal(open, LocalizationHelper.GetString("Main_Open", "Open"));
                    // In English, TranslateText returns the key "Main_Open" unchanged, while
                    // GetString returns the given default "Open".
                    Assert.Equal(open == "Open" ? "Main_Open" : open, LocalizationHelper.TranslateText("Main_Open"));
                    // A text with no entry is its own translation.
                    Assert.Equal("Home", LocalizationHelper.TranslateText("Home"));
                    // A key in lower case finds no entry in any language and falls back to the
                    // default.
                    Assert.Equal("Open", LocalizationHelper.GetString("main_open", "Open"));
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
