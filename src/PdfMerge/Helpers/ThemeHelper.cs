/*
 * Applies a light or dark skin from the AppTheme setting and colours open forms to match. In
 * System mode it reads the Windows light-app preference from the registry, and it can poll that
 * preference every two seconds on a WinForms timer. ApplyEffective sets the first installed skin
 * from a preference list and records the mode in _lastEffectiveMode and _hasLastEffectiveMode. The
 * colour and title-bar helpers read those two fields, so they fall back to system colours until a
 * skin has been applied. After each skin change, every open form gets its back colour, title-bar
 * mode, label and group-box colours, and tab header options refreshed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using Microsoft.Win32;
using Properties = AlroVo.Properties;

namespace PdfMerge.Helpers
{
    internal static class ThemeHelper
    {
        /// <summary>
        /// Attribute id passed to DwmSetWindowAttribute for builds in the range that
        /// IsWindows10Build checks. All other qualifying builds use DWMWA_USE_IMMERSIVE_DARK_MODE.
        /// </summary>
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE_BEFORE_20H1 = 19;

        /// <summary>
        /// The values match the integer stored in the AppTheme setting, which is cast to this type
        /// in ApplyFromSettings.
        /// </summary>
        internal enum AppThemeMode
        {
            System = 0,
            Light = 1,
            Dark = 2
        }

        /// <summary>
        /// Listed in order of preference. FindFirstAvailableSkin returns the first one that is
        /// installed, comparing names without regard to case.
        /// </summary>
        private static readonly string[] LightSkins = new[]
        {
            "Office 2019 Colorful", "Office 2016 Colorful", "Office 2013", "DevExpress Style", "Visual Studio 2013 Blue"
        };

        private static readonly string[] DarkSkins = new[]
        {
            "Office 2019 Black", "Office 2016 Black", "DevExpress Dark Style", "Visual Studio 2013 Dark"
        };

        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        /// <summary>
        /// A System.Windows.Forms.Timer, so its Tick runs on the UI thread that owns the message
        /// loop. It is created once and then reused.
        /// </summary>
        private static Timer _systemThemeTimer;
        /// <summary>
        /// When this control has been disposed, the next tick stops the timer.
        /// </summary>
        private static Control _systemThemeTimerOwner;
        /// <summary>
        /// False until a skin has actually been applied. _lastEffectiveMode starts as System, which
        /// is never an effective mode.
        /// </summary>
        private static bool _hasLastEffectiveMode;
        private static AppThemeMode _lastEffectiveMode;

        internal static void ApplyFromSettings()
        {
            ApplySetting((AppThemeMode)Properties.Settings.Default.AppTheme);
        }

        /// <summary>
        /// Sets up the timer on the first call. Later calls reuse it and only replace the owner and
        /// Enabled. Enabled reflects the setting at the moment of the call, so this must be called
        /// again after AppTheme changes to start or stop polling.
        /// </summary>
        internal static void ConfigureSystemThemeMonitoring(Control owner)
        {
            try
            {
                if (_systemThemeTimer == null)
                {
                    _systemThemeTimer = new Timer();
                    // Polls the registry every 2000 ms, so a change in Windows appears within
                    // about two seconds.
                    _systemThemeTimer.Interval = 2000;
                    _systemThemeTimer.Tick += SystemThemeTimer_Tick;
                }

                _systemThemeTimerOwner = owner;
                _systemThemeTimer.Enabled = Properties.Settings.Default.AppTheme == (int)AppThemeMode.System;
            }
            catch { }
        }

        /// <summary>
        /// Resolves System to Light or Dark from the registry, then applies the result. Any
        /// exception is swallowed, leaving the current skin in place.
        /// </summary>
        internal static void ApplySetting(AppThemeMode settingMode)
        {
            try
            {
                AppThemeMode effective = settingMode == AppThemeMode.System ? GetSystemEffectiveMode() : settingMode;
                ApplyEffective(effective);
            }
            catch { }
        }

        internal static void UpdateSystemThemeIfNeeded()
        {
            try
            {
                // Does nothing unless the setting is System. A timer that keeps running after the
                // setting changes therefore has no effect.
                if (Properties.Settings.Default.AppTheme != (int)AppThemeMode.System)
                {
                    return;
                }

                AppThemeMode effective = GetSystemEffectiveMode();
                // The skin is reapplied only on the first call or when the Windows preference has
                // changed, not on every tick.
                if (!_hasLastEffectiveMode || _lastEffectiveMode != effective)
                {
                    ApplyEffective(effective);
                }
            }
            catch { }
        }

        /// <summary>
        /// Turns on the UseBackColor and UseForeColor options for the active tab header. No colours
        /// are assigned here.
        /// </summary>
        internal static void ApplyTabControlAppearance(DevExpress.XtraTab.XtraTabControl tabControl)
        {
            if (tabControl == null) return;

            try
            {
                tabControl.AppearancePage.HeaderActive.Options.UseBackColor = true;
                tabControl.AppearancePage.HeaderActive.Options.UseForeColor = true;
            }
            catch { }
        }

        /// <summary>
        /// Sets the form's back colour, then its title bar, then the colours of its child controls,
        /// all from the last applied mode.
        /// </summary>
        internal static void ApplyFormAppearance(Form form)
        {
            if (form == null) return;

            try
            {
                Color themeBackColor = GetThemeBackColor();
                Color themeForeColor = GetThemeForeColor();

                form.BackColor = themeBackColor;
                ApplyTitleBarTheme(form);
                ApplyControlColors(form, themeBackColor, themeForeColor);
            }
            catch { }
        }

        /// <summary>
        /// Walks the whole control tree. Group boxes get the fore colour and labels get the back
        /// colour. Other controls are not recoloured, but their children are still visited.
        /// </summary>
        private static void ApplyControlColors(Control parent, Color backColor, Color foreColor)
        {
            try
            {
                foreach (Control ctrl in parent.Controls)
                {
                    if (ctrl is GroupBox groupBox)
                    {
                        groupBox.ForeColor = foreColor;
                    }
                    else if (ctrl is Label label)
                    {
                        label.BackColor = backColor;
                    }

                    if (ctrl.HasChildren)
                    {
                        ApplyControlColors(ctrl, backColor, foreColor);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns (241, 241, 241) in Dark mode. Before any skin has been applied, or in Light
        /// mode, it returns the system control text colour.
        /// </summary>
        private static Color GetThemeForeColor()
        {
            try
            {
                if (!_hasLastEffectiveMode)
                    return SystemColors.ControlText;

                return _lastEffectiveMode == AppThemeMode.Dark
                    ? Color.FromArgb(241, 241, 241)
                    : SystemColors.ControlText;
            }
            catch
            {
                return SystemColors.ControlText;
            }
        }

        private static void ApplyTitleBarTheme(Form form)
        {
            // Reading Handle creates the window handle if it does not exist yet.
            if (form == null || form.Handle == IntPtr.Zero) return;

            try
            {
                if (!_hasLastEffectiveMode)
                    return;

                // Builds below 17763 are skipped, so their title bars are left unchanged.
                if (!IsWindows10OrGreater(17763))
                    return;

                int useDarkMode = _lastEffectiveMode == AppThemeMode.Dark ? 1 : 0;
                int attribute = DWMWA_USE_IMMERSIVE_DARK_MODE;
                // For example, build 18362 falls within [17763, 18985) and uses id 19, while build
                // 19041 uses id 20.
                if (IsWindows10Build(17763, 18985))
                {
                    attribute = DWMWA_USE_IMMERSIVE_DARK_MODE_BEFORE_20H1;
                }
                // The returned status is ignored, so a failed call leaves the title bar as it was.
                DwmSetWindowAttribute(form.Handle, attribute, ref useDarkMode, sizeof(int));
            }
            catch { }
        }

        /// <summary>
        /// Checks a half-open range: minBuild counts, maxBuild does not. The major version must be
        /// exactly 10.
        /// </summary>
        private static bool IsWindows10Build(int minBuild, int maxBuild)
        {
            try
            {
                OperatingSystem os = Environment.OSVersion;
                if (os.Version.Major != 10) return false;
                return os.Version.Build >= minBuild && os.Version.Build < maxBuild;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns (45, 45, 48) in Dark mode. Before any skin has been applied, or in Light mode,
        /// it returns SystemColors.Control.
        /// </summary>
        private static Color GetThemeBackColor()
        {
            try
            {
                if (!_hasLastEffectiveMode)
                    return SystemColors.Control;

                return _lastEffectiveMode == AppThemeMode.Dark
                    ? Color.FromArgb(45, 45, 48)
                    : SystemColors.Control;
            }
            catch
            {
                return SystemColors.Control;
            }
        }

        private static void SystemThemeTimer_Tick(object sender, EventArgs e)
        {
            // An owner of null keeps the timer polling. Only an owner that has been disposed stops
            // it.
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
            // Enables form skinning so that the skin is drawn on the form frame as well.
            SkinManager.EnableFormSkins();

            string targetSkin = effectiveMode == AppThemeMode.Dark
                ? FindFirstAvailableSkin(DarkSkins)
                : FindFirstAvailableSkin(LightSkins);

            // When no skin is found, the method returns before recording the mode. Colours and
            // title bars then stay as they were.
            if (string.IsNullOrEmpty(targetSkin)) return;

            UserLookAndFeel.Default.SetSkinStyle(targetSkin);
            LookAndFeelHelper.ForceDefaultLookAndFeelChanged();

            // The mode is recorded before the forms are refreshed below, because
            // ApplyFormAppearance reads it.
            _lastEffectiveMode = effectiveMode;
            _hasLastEffectiveMode = true;

            ApplyTabControlAppearanceToAllForms();
        }

        /// <summary>
        /// Besides the tab controls, this also calls ApplyFormAppearance on every open form. It
        /// visits all controls nested inside each form.
        /// </summary>
        private static void ApplyTabControlAppearanceToAllForms()
        {
            try
            {
                foreach (Form form in Application.OpenForms)
                {
                    ApplyFormAppearance(form);

                    foreach (Control ctrl in GetAllControls(form))
                    {
                        if (ctrl is DevExpress.XtraTab.XtraTabControl tabControl)
                        {
                            ApplyTabControlAppearance(tabControl);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds a flat list in depth-first order, with each parent before its children. The list
        /// is built fresh on every call.
        /// </summary>
        private static IEnumerable<Control> GetAllControls(Control container)
        {
            var controls = new List<Control>();
            foreach (Control c in container.Controls)
            {
                controls.Add(c);
                controls.AddRange(GetAllControls(c));
            }
            return controls;
        }

        /// <summary>
        /// Any answer other than "light" is treated as Dark.
        /// </summary>
        private static AppThemeMode GetSystemEffectiveMode()
        {
            return IsWindowsAppThemeLight() ? AppThemeMode.Light : AppThemeMode.Dark;
        }

        private static bool IsWindowsAppThemeLight()
        {
            // HKCU\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize\AppsUseLightTheme
            // 1 = light, 0 = dark
            try
            {
                // The default of 1 is returned when the value is absent. A missing key makes
                // GetValue return null, which is not an int, so the code reaches the final return
                // true. Both cases count as Light.
                object value = Registry.GetValue(
                    "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize",
                    "AppsUseLightTheme",
                    1);

                if (value is int intValue)
                {
                    return intValue != 0;
                }
            }
            catch { }

            return true;
        }

        /// <summary>
        /// A build of -1 skips the build check and only requires major version 10 or higher.
        /// </summary>
        private static bool IsWindows10OrGreater(int build = -1)
        {
            try
            {
                OperatingSystem os = Environment.OSVersion;
                if (os.Version.Major < 10) return false;
                if (build == -1) return true;
                return os.Version.Build >= build;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tries the preferred names in order against the installed skins. If none of them is
        /// installed, it takes the first installed skin with a name. It returns null when no skins
        /// are installed or when enumeration throws.
        /// </summary>
        private static string FindFirstAvailableSkin(IEnumerable<string> preferredSkins)
        {
            try
            {
                var availableSkins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (SkinContainer skin in SkinManager.Default.Skins)
                {
                    if (!string.IsNullOrEmpty(skin.SkinName))
                    {
                        availableSkins.Add(skin.SkinName);
                    }
                }

                foreach (string skin in preferredSkins)
                {
                    if (availableSkins.Contains(skin))
                    {
                        return skin;
                    }
                }

                foreach (SkinContainer skin in SkinManager.Default.Skins)
                {
                    if (!string.IsNullOrEmpty(skin.SkinName))
                    {
                        return skin.SkinName;
                    }
                }
            }
            catch { }

            return null;
        }
    }
}
