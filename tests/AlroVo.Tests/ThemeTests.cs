/*
 * Checks that ThemeHelper.ApplySetting recolours a form that is already open, including a label
 * nested in a panel, and switches the DevExpress default skin. The opposite theme is applied first
 * so the second call is always a real change, and the stored setting is applied again in finally.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using AlroVo.Helpers;
using Xunit;

namespace AlroVo.Tests
{
    public class ThemeTests
    {
        /// <summary>Switching the theme recolours an open window and its labels, nested ones too.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheThemeRecoloursAnOpenForm(bool dark)
        {
            // The label sits inside a panel, so the recolouring must reach nested controls and not
            // just the form's direct children.
            using (Form form = new Form { ShowInTaskbar = false })
            {
                Panel panel = new Panel();
                Label label = new Label { Text = "x" };
                panel.Controls.Add(label);
                form.Controls.Add(panel);
                form.Show();
                try
                {
                    // Applying the opposite theme first means the checks cannot pass just because
                    // the theme was already in place.
                    ThemeHelper.ApplySetting(dark ? ThemeHelper.AppThemeMode.Light : ThemeHelper.AppThemeMode.Dark);
                    ThemeHelper.ApplySetting(dark ? ThemeHelper.AppThemeMode.Dark : ThemeHelper.AppThemeMode.Light);

                    // Dark is expected as RGB 45, 45, 48; light as the system control colour.
                    Color expected = dark ? Color.FromArgb(45, 45, 48) : SystemColors.Control;
                    Assert.Equal(expected.ToArgb(), form.BackColor.ToArgb());
                    Assert.Equal(expected.ToArgb(), label.BackColor.ToArgb());
                    Assert.Equal(dark ? "Office 2019 Black" : "Office 2019 Colorful", UserLookAndFeel.Default.SkinName);
                }
                finally
                {
                    // Applies the stored theme again so later tests see the theme from settings
                    // rather than the one this test left.
                    ThemeHelper.ApplyFromSettings();
                }
            }
        }
    }
}
