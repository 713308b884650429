/*
 * Shows the tip form and clicks Next through two full cycles of the tips read from TipResources,
 * checking that the first cycle holds each tip exactly once and that the second repeats it in the
 * same order. It then checks that the Close button writes the unchecked box into ShowTipAtStartup.
 * SettingsSnapshot puts that setting back when the test ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using AlroVo.Properties;
using Xunit;

namespace AlroVo.Tests
{
    public class TipFormTests
    {
        [Fact]
        public void EveryTipShowsOncePerCycleAndTheCycleRepeats()
        {
            using (new SettingsSnapshot("ShowTipAtStartup"))
            using (TipForm form = new TipForm())
            {
                form.Show();
                Label tip = (Label)form.Controls.Find("tipText", true).Single();
                Button next = (Button)form.Controls.Find("nextTipButton", true).Single();
                // Only resource entries whose key passes IsNumeric count as tips; the other
                // entries in the set are skipped.
                List<string> tips = TipResources.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true)
                    .Cast<DictionaryEntry>().Where(e => e.Key.ToString().IsNumeric()).Select(e => (string)e.Value).ToList();
                // With one tip, every order is the same, so the cycle checks below would prove
                // nothing.
                Assert.True(tips.Count > 1);

                List<string> first = new List<string> { tip.Text };
                // The shown tip plus tips.Count - 1 clicks gives exactly one cycle; with 3 tips,
                // that is the first tip and 2 clicks.
                for (int i = 1; i < tips.Count; i++) { next.PerformClick(); first.Add(tip.Text); }
                List<string> second = new List<string>();
                for (int i = 0; i < tips.Count; i++) { next.PerformClick(); second.Add(tip.Text); }

                // Comparing the sorted lists catches a tip that is missing or shown twice.
                Assert.Equal(tips.OrderBy(t => t), first.OrderBy(t => t));
                Assert.Equal(first, second);

                // Only the Close button records the check box.
                Settings.Default.ShowTipAtStartup = true;
                ((CheckBox)form.Controls.Find("showTipCheckbox", true).Single()).Checked = false;
                ((Button)form.Controls.Find("closeButton", true).Single()).PerformClick();
                Assert.False(Settings.Default.ShowTipAtStartup);
            }
        }
    }
}
