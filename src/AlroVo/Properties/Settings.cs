/*
 * Declares each stored option as a typed property over the ApplicationSettingsBase indexer. That
 * indexer loads the values from the config files on first access and, when nothing is stored,
 * converts the DefaultSettingValue string to the property's type. Callers go through the single
 * Default instance, so a value set in one place is seen everywhere, but it reaches disk only when
 * Save() is called, as Program.Start and OptionsForm do after a change. The indexer key in each
 * accessor must equal the property name, because the settings base builds its list of settings
 * from the properties and looks values up by that name.
 */
using System.Configuration;

namespace AlroVo.Properties
{
    /// <summary>
    /// The program's settings, written by hand in the shape of a designer Settings class. User
    /// settings are saved per user by Save(); UpdateUrl and the upload account are application-scoped,
    /// so they are read only and can be changed in the applicationSettings section of AlroVo.exe.config.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access from different threads goes through one
        /// lock; the wrapper is built once, when the class is first used.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Holds a code such as DE. OptionsForm trims it and ignores case, so a stored " de "
        /// selects the DE entry, and an empty value stays empty when English is picked.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UILanguage
        {
            get { return (string)this["UILanguage"]; }
            set { this["UILanguage"] = value; }
        }

        /// <summary>0 System, 1 Light, 2 Dark (ThemeHelper.AppThemeMode).</summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int AppTheme
        {
            get { return (int)this["AppTheme"]; }
            set { this["AppTheme"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowTipAtStartup
        {
            get { return (bool)this["ShowTipAtStartup"]; }
            set { this["ShowTipAtStartup"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SkipThisVersion
        {
            get { return (string)this["SkipThisVersion"]; }
            set { this["SkipThisVersion"] = value; }
        }

        /// <summary>Guid.Empty until the first start assigns one.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid UniqueId
        {
            get { return (global::System.Guid)this["UniqueId"]; }
            set { this["UniqueId"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ProgramStartCount
        {
            get { return (int)this["ProgramStartCount"]; }
            set { this["ProgramStartCount"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsSetAsDefaultViewer
        {
            get { return (bool)this["IsSetAsDefaultViewer"]; }
            set { this["IsSetAsDefaultViewer"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string EmailAddress
        {
            get { return (string)this["EmailAddress"]; }
            set { this["EmailAddress"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LicenseKey
        {
            get { return (string)this["LicenseKey"]; }
            set { this["LicenseKey"] = value; }
        }

        /// <summary>The type of RatingControl.Rating.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public decimal FeedbackRating
        {
            get { return (decimal)this["FeedbackRating"]; }
            set { this["FeedbackRating"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FeedbackComments
        {
            get { return (string)this["FeedbackComments"]; }
            set { this["FeedbackComments"] = value; }
        }

        /// <summary>The text and ink defaults equal the field defaults of TextStyle and InkStyle.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("Arial")]
        public string TextFontName
        {
            get { return (string)this["TextFontName"]; }
            set { this["TextFontName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("16")]
        public float TextFontSize
        {
            get { return (float)this["TextFontSize"]; }
            set { this["TextFontSize"] = value; }
        }

        /// <summary>Color.Black.ToArgb().</summary>
        [UserScopedSetting]
        [DefaultSettingValue("-16777216")]
        public int TextColor
        {
            get { return (int)this["TextColor"]; }
            set { this["TextColor"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TextBold
        {
            get { return (bool)this["TextBold"]; }
            set { this["TextBold"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TextItalic
        {
            get { return (bool)this["TextItalic"]; }
            set { this["TextItalic"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public int TextOpacity
        {
            get { return (int)this["TextOpacity"]; }
            set { this["TextOpacity"] = value; }
        }

        /// <summary>Color.FromArgb(0, 90, 200).ToArgb().</summary>
        [UserScopedSetting]
        [DefaultSettingValue("-16753976")]
        public int InkColor
        {
            get { return (int)this["InkColor"]; }
            set { this["InkColor"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public float InkWidth
        {
            get { return (float)this["InkWidth"]; }
            set { this["InkWidth"] = value; }
        }

        /// <summary>InkLineStyle.Solid.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int InkLineStyle
        {
            get { return (int)this["InkLineStyle"]; }
            set { this["InkLineStyle"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public int InkOpacity
        {
            get { return (int)this["InkOpacity"]; }
            set { this["InkOpacity"] = value; }
        }

        /// <summary>The main window's place and size; a zero size means none was saved yet.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("0, 0")]
        public global::System.Drawing.Point WindowLocation
        {
            get { return (global::System.Drawing.Point)this["WindowLocation"]; }
            set { this["WindowLocation"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0, 0")]
        public global::System.Drawing.Size WindowSize
        {
            get { return (global::System.Drawing.Size)this["WindowSize"]; }
            set { this["WindowSize"] = value; }
        }

        /// <summary>The account UpdateHelper.PostClientData uploads with; set in AlroVo.exe.config.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string UploadUserName
        {
            get { return (string)this["UploadUserName"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string UploadPassword
        {
            get { return (string)this["UploadPassword"]; }
        }

        /// <summary>The update server's address (UpdateHelper).</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://update.vendor.example/")]
        public string UpdateUrl
        {
            get { return (string)this["UpdateUrl"]; }
        }
    }
}
