/*
 * Picks a light or dark DevExpress skin from the stored AppTheme setting, or from the Windows app
 * theme when the setting is System, and then recolours every open form to match. ApplySetting
 * turns System into Light or Dark by reading the registry. ApplyEffective then applies the first
 * installed skin from a preference list, records the resulting mode, and walks all open forms to
 * set back colours, title bars, group box and label colours and tab page clients. The colour
 * getters and the title bar code read that recorded mode, and fall back to system colours until
 * one apply has succeeded. While the setting is System, a timer re-checks Windows every two
 * seconds, and most entry points swallow all exceptions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using AlroVo.Properties;
using Microsoft.Win32;

namespace AlroVo.Helpers
{
    internal static class ThemeHelper
    {
        /// <summary>
        /// Members take the implicit values 0, 1 and 2, which match the integer stored in
        /// Settings.Default.AppTheme. Any other stored integer is not System, so it is used as a
        /// fixed mode and gets the light skins and colours.
        /// </summary>
        internal enum AppThemeMode
        {
            System,
            Light,
            Dark
        }

        /// <summary>
        /// Listed in order of preference: FindFirstAvailableSkin returns the first name that is
        /// installed.
        /// </summary>
        private static readonly string[] LightSkins =
        {
            "Office 2019 Colorful",
            "Office 2016 Colorful",
            "Office 2013",
            "DevExpress Style",
            "Visual Studio 2013 Blue"
        };

        private static readonly string[] DarkSkins =
        {
            "Office 2019 Black",
            "Office 2016 Black",
            "DevExpress Dark Style",
            "Visual Studio 2013 Dark"
        };

        /// <summary>
        /// Attribute IDs for DwmSetWindowAttribute: 20 is tried first and 19 only if that call
        /// returns a non-zero HRESULT.
        /// </summary>
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE_BEFORE_20H1 = 19;
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

        /// <summary>
        /// Created on the first ConfigureSystemThemeMonitoring call and shared by all later calls.
        /// It is never disposed.
        /// </summary>
        private static Timer _systemThemeTimer;
        /// <summary>
        /// Used only so the tick handler can stop polling once this control is disposed.
        /// </summary>
        private static Control _systemThemeTimerOwner;
        /// <summary>
        /// Stays false until ApplyEffective has applied a skin. Until then the colour getters
        /// return system colours, the title bar is left alone, and UpdateSystemThemeIfNeeded
        /// applies whatever mode it finds.
        /// </summary>
        private static bool _hasLastEffectiveMode;
        private static AppThemeMode _lastEffectiveMode;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        internal static void ApplyFromSettings()
        {
            ApplySetting((AppThemeMode)Settings.Default.AppTheme);
        }

        /// <summary>
        /// Calling this again replaces the owner and re-evaluates whether polling runs, so call it
        /// after the setting changes to start or stop the timer.
        /// </summary>
        internal static void ConfigureSystemThemeMonitoring(Control owner)
        {
            try
            {
                if (_systemThemeTimer == null)
                {
                    _systemThemeTimer = new Timer();
                    _systemThemeTimer.Interval = 2000;
                    _systemThemeTimer.Tick += SystemThemeTimer_Tick;
                }

                _systemThemeTimerOwner = owner;
                _systemThemeTimer.Enabled = Settings.Default.AppTheme == (int)AppThemeMode.System;
            }
            catch
            {
            }
        }

        internal static void ApplySetting(AppThemeMode settingMode)
        {
            try
            {
                // For example, with the setting at System and AppsUseLightTheme set to 0, the
                // effective mode becomes Dark.
                AppThemeMode effectiveMode = settingMode == AppThemeMode.System ? GetSystemEffectiveMode() : settingMode;
                ApplyEffective(effectiveMode);
            }
            catch
            {
            }
        }

        internal static void UpdateSystemThemeIfNeeded()
        {
            try
            {
                if (Settings.Default.AppTheme != (int)AppThemeMode.System)
                {
                    return;
                }

                AppThemeMode effectiveMode = GetSystemEffectiveMode();
                // The skin is re-applied only when the Windows theme has changed or no apply has
                // succeeded yet, so an idle tick costs just one registry read.
                if (!_hasLastEffectiveMode || _lastEffectiveMode != effectiveMode)
                {
                    ApplyEffective(effectiveMode);
                }
            }
            catch
            {
            }
        }

        internal static void ApplyTabControlAppearance(XtraTabControl tabControl)
        {
            if (tabControl == null)
            {
                return;
            }

            try
            {
                // Only the page client area is coloured.
                Color textColor = GetThemeForeColor();

                // The colours come from the last applied mode, so this gives dark colours only
                // after ApplyEffective has recorded Dark.
                tabControl.AppearancePage.PageClient.BackColor = GetThemeBackColor();
                tabControl.AppearancePage.PageClient.ForeColor = textColor;
                tabControl.AppearancePage.PageClient.Options.UseBackColor = true;
                tabControl.AppearancePage.PageClient.Options.UseForeColor = true;

            }
            catch
            {
            }
        }

        internal static void ApplyFormAppearance(Form form)
        {
            if (form == null)
            {
                return;
            }

            try
            {
                Color backColor = GetThemeBackColor();
                Color foreColor = GetThemeForeColor();

                // Only the form's back colour is set here. ApplyControlColors handles group boxes
                // and labels, and all other controls are left to the skin.
                form.BackColor = backColor;

                ApplyTitleBarTheme(form);
                ApplyControlColors(form, backColor, foreColor);
            }
            catch
            {
            }
        }

        private static void ApplyControlColors(Control parent, Color backColor, Color foreColor)
        {
            try
            {
                foreach (Control ctrl in parent.Controls)
                {
                    // Group boxes get only the fore colour and labels only the back colour. The
                    // recursion below runs for every control with children, whatever its type.
                    if (ctrl is System.Windows.Forms.GroupBox gb)
                    {
                        gb.ForeColor = foreColor;
                    }
                    else if (ctrl is System.Windows.Forms.Label lbl)
                    {
                        lbl.BackColor = backColor;
                    }

                    if (ctrl.HasChildren)
                    {
                        ApplyControlColors(ctrl, backColor, foreColor);
                    }
                }
            }
            catch
            {
            }
        }

        private static Color GetThemeForeColor()
        {
            try
            {
                if (!_hasLastEffectiveMode)
                {
                    return SystemColors.ControlText;
                }

                // In dark mode, near-white text (241,241,241) is paired with the (45,45,48)
                // background from GetThemeBackColor.
                return _lastEffectiveMode == AppThemeMode.Dark ? Color.FromArgb(241, 241, 241) : SystemColors.ControlText;
            }
            catch
            {
                return SystemColors.ControlText;
            }
        }

        private static void ApplyTitleBarTheme(Form form)
        {
            // Reading Handle creates the window handle if it does not exist yet, so a form that
            // has not been shown gets one here.
            if (form == null || form.Handle == IntPtr.Zero)
            {
                return;
            }

            try
            {
                if (!_hasLastEffectiveMode)
                {
                    return;
                }

                // A value of 1 asks for a dark title bar and 0 for a light one.
                int value = _lastEffectiveMode == AppThemeMode.Dark ? 1 : 0;
                int result = DwmSetWindowAttribute(form.Handle, DWMWA_USE_IMMERSIVE_DARK_MODE, ref value, sizeof(int));
                // A non-zero HRESULT from attribute 20 triggers a retry with attribute 19. The
                // result of that retry is not checked.
                if (result != 0)
                {
                    DwmSetWindowAttribute(form.Handle, DWMWA_USE_IMMERSIVE_DARK_MODE_BEFORE_20H1, ref value, sizeof(int));
                }
            }
            catch
            {
            }
        }

        private static Color GetThemeBackColor()
        {
            try
            {
                if (!_hasLastEffectiveMode)
                {
                    return SystemColors.Control;
                }

                return _lastEffectiveMode == AppThemeMode.Dark ? Color.FromArgb(45, 45, 48) : SystemColors.Control;
            }
            catch
            {
                return SystemColors.Control;
            }
        }

        private static void SystemThemeTimer_Tick(object sender, EventArgs e)
        {
            // Once the owner is disposed, polling stops and the reference is dropped. A null owner
            // never stops the timer, and a later ConfigureSystemThemeMonitoring call can start it
            // again.
            if (_systemThemeTimerOwner != null && _systemThemeTimerOwner.IsDisposed)
            {
                _systemThemeTimer.Enabled = false;
                _systemThemeTimerOwner = null;
                return;
            }

            UpdateSystemThemeIfNeeded();
        }

        private static void ApplyEffective(AppThemeMode effectiveMode)
        {
            // Turns on DevExpress skinning of form frames, so the chosen skin also draws form
            // borders and title bars.
            SkinManager.EnableFormSkins();

            string skinToTry = effectiveMode == AppThemeMode.Dark
                ? FindFirstAvailableSkin(DarkSkins)
                : FindFirstAvailableSkin(LightSkins);

            // If no skin is found, the mode is not recorded. Colours stay as before, and the next
            // timer tick tries again.
            if (string.IsNullOrEmpty(skinToTry))
            {
                return;
            }

            UserLookAndFeel.Default.SetSkinStyle(skinToTry);
            LookAndFeelHelper.ForceDefaultLookAndFeelChanged();
            // The mode is stored before the forms are walked, because GetThemeBackColor,
            // GetThemeForeColor and ApplyTitleBarTheme read it.
            _lastEffectiveMode = effectiveMode;
            _hasLastEffectiveMode = true;
            ApplyTabControlAppearanceToAllForms();
        }

        private static void ApplyTabControlAppearanceToAllForms()
        {
            try
            {
                // Only forms that are open at this moment are updated. A form opened later needs
                // ApplyFormAppearance and ApplyTabControlAppearance called on it.
                foreach (Form form in Application.OpenForms)
                {
                    ApplyFormAppearance(form);

                    foreach (Control ctrl in GetAllControls(form))
                    {
                        if (ctrl is XtraTabControl tc)
                        {
                            ApplyTabControlAppearance(tc);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds an eager, depth-first list with each parent before its descendants, so nested tab
        /// controls inside panels or other tabs are found.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> GetAllControls(Control container)
        {
            var controls = new System.Collections.Generic.List<Control>();
            foreach (Control c in container.Controls)
            {
                controls.Add(c);
                controls.AddRange(GetAllControls(c));
            }
            return controls;
        }

        private static AppThemeMode GetSystemEffectiveMode()
        {
            if (!IsWindowsAppThemeLight())
            {
                return AppThemeMode.Dark;
            }
            return AppThemeMode.Light;
        }

        private static bool IsWindowsAppThemeLight()
        {
            try
            {
                object value = Registry.GetValue(
                    @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize",
                    "AppsUseLightTheme",
                    1);

                // A missing value returns the default 1 (light). A missing key returns null, which
                // is not an int, so it is also treated as light. Only a stored 0 means dark.
                if (value is int intValue)
                {
                    return intValue != 0;
                }
                return true;
            }
            catch
            {
                return true;
            }
        }

        private static string FindFirstAvailableSkin(System.Collections.Generic.IEnumerable<string> preferredSkins)
        {
            try
            {
                // Names are compared case-insensitively, so the preference lists need not match
                // the exact casing of the registered skins.
                var availableSkins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (SkinContainer container in SkinManager.Default.Skins)
                {
                    if (!string.IsNullOrEmpty(container.SkinName))
                    {
                        availableSkins.Add(container.SkinName);
                    }
                }

                foreach (string preferred in preferredSkins)
                {
                    if (availableSkins.Contains(preferred))
                    {
                        return preferred;
                    }
                }

                // If no preferred skin is installed, the first registered skin with a name is
                // used, even if it is not dark or light to match. The requested mode is still
                // recorded.
                foreach (SkinContainer container in SkinManager.Default.Skins)
                {
                    if (!string.IsNullOrEmpty(container.SkinName))
                    {
                        return container.SkinName;
                    }
                }

                // Null is returned only when no registered skin has a name, and ApplyEffective
                // then leaves everything unchanged.
                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
