// Files that import both ControlsLibrary and Outlook2016AddIn.Utils mean this SettingsManager;
// ControlsLibrary's own one is always named in full where the add-in uses it.
global using SettingsManager = Outlook2016AddIn.Utils.SettingsManager;

using System;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Helpers;
using Outlook2016AddIn.Properties;

namespace Outlook2016AddIn.Utils
{
    /// <summary>
    /// The add-in's settings (Properties.Settings, persisted per user) with the theme colours and
    /// fonts the panes draw with.
    /// </summary>
    public static class SettingsManager
    {
        /// <summary>
        /// Every property below reads or writes this settings object directly. A setter therefore
        /// changes only the in-memory value until a caller saves, and Reload throws such unsaved
        /// changes away.
        /// </summary>
        internal static Settings Default => Settings.Default;

        /// <summary>
        /// False when the user's settings file cannot be read, e.g. it was corrupted.
        /// </summary>
        internal static bool CheckConfig(ILogger logger)
        {
            try
            {
                // Opening the per-user configuration makes the configuration files be read and
                // parsed. The returned Configuration is not needed; only whether parsing throws
                // matters. Exceptions of any other type are not caught and reach the caller.
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                return true;
            }
            catch (ConfigurationErrorsException ex)
            {
                logger.Error(ex, "CheckConfig");
                return false;
            }
        }

        internal static void Reload(OfficeThemesEnum theme)
        {
            // Reload drops unsaved changes and rereads the stored values, including the stored
            // theme colours. UpdateThemeBackgrounds then overwrites those colours and
            // CurrentOfficeTheme from the argument, so the argument decides the palette, not the
            // saved theme.
            Default.Reload();
            UpdateThemeBackgrounds(theme);
        }

        internal static void Save(ILogger logger)
        {
            // UpdateThemeBackgrounds and the setters in this class never call this themselves.
            // Their changes stay in memory until a caller does.
            Default.Save(logger);
        }

        /// <summary>
        /// Stores the Office theme and sets the theme colours from it: the black Office theme gets
        /// the dark palette, every other one the light palette.
        /// </summary>
        internal static void UpdateThemeBackgrounds(OfficeThemesEnum theme)
        {
            // The theme must be stored first. CurrentTheme is computed from
            // Default.CurrentOfficeTheme, so reading it before this assignment would choose the
            // palette of the previous theme.
            Default.CurrentOfficeTheme = theme;
            // Example: Office16_Black gives dark, so Clr_Theme_Background becomes RGB 38,38,38 and
            // Clr_Theme_Text_Primary becomes 240,240,240. Any other theme gives a white background
            // with text 38,38,38, the same grey swapped between the two roles.
            var dark = CurrentTheme == ThemeEnum.Dark;
            // Each of the eight colours is set in both branches, so switching theme never leaves a
            // colour from the other palette. Background and mail header background get identical
            // values in both palettes.
            Default.Clr_Theme_Background = dark ? Color.FromArgb(38, 38, 38) : Color.White;
            Default.Clr_Theme_ControlBackground = dark ? Color.FromArgb(54, 54, 54) : Color.White;
            Default.Clr_Theme_MailHeader_Background = dark ? Color.FromArgb(38, 38, 38) : Color.White;
            Default.Clr_Theme_Text_Primary = dark ? Color.FromArgb(240, 240, 240) : Color.FromArgb(38, 38, 38);
            Default.Clr_Theme_Text_Header = dark ? Color.White : Color.FromArgb(68, 68, 68);
            Default.Clr_Theme_Text_Error = dark ? Color.FromArgb(255, 106, 106) : Color.FromArgb(197, 15, 31);
            Default.Clr_Theme_EnableBtn = dark ? Color.FromArgb(76, 162, 230) : Color.FromArgb(0, 120, 212);
            Default.Clr_Theme_EnableBtn_Background = dark ? Color.FromArgb(54, 54, 54) : Color.FromArgb(243, 243, 243);
        }

        #region User settings

        /// <summary>
        /// Null means Outlook's UI language.
        /// </summary>
        public static CultureInfo Localization
        {
            get { return CommonTypes.ParseCulture(Default.Localization); }
            // The culture's Name, such as "de-DE", is what gets stored, and null becomes an empty
            // string. The invariant culture's Name is also empty, so setting the invariant culture
            // stores exactly what null stores.
            set { Default.Localization = value?.Name ?? string.Empty; }
        }

        public static bool ShowContentInstantly { get { return Default.ShowContentInstantly; } set { Default.ShowContentInstantly = value; } }

        public static decimal IdleDurationForLockInMinutes { get { return Default.IdleDurationForLockInMinutes; } set { Default.IdleDurationForLockInMinutes = value; } }

        public static SecureModeEnum DefaultSecurityMode { get { return Default.DefaultSecurityMode; } set { Default.DefaultSecurityMode = value; } }

        /// <summary>
        /// Megabytes downloaded without asking: -1 always, 0 never.
        /// </summary>
        public static decimal LimitMb_Autodownload { get { return Default.LimitMb_Autodownload; } set { Default.LimitMb_Autodownload = value; } }

        /// <summary>
        /// Null means the default temporary folder.
        /// </summary>
        public static string TempPath
        {
            // Null and empty are folded together both ways: the setter writes null as an empty
            // string, and the getter turns an empty stored value back into null. Callers therefore
            // only ever see null or a non-empty path.
            get { return string.IsNullOrEmpty(Default.TempPath) ? null : Default.TempPath; }
            set { Default.TempPath = value ?? string.Empty; }
        }

        public static bool DumpChecker_IsEnabled { get { return Default.DumpChecker_IsEnabled; } set { Default.DumpChecker_IsEnabled = value; } }

        public static bool DumpChecker_RequireUserConfirmation { get { return Default.DumpChecker_RequireUserConfirmation; } set { Default.DumpChecker_RequireUserConfirmation = value; } }

        public static string RegisteredAccountsXmlSerialized { get { return Default.RegisteredAccountsXmlSerialized; } set { Default.RegisteredAccountsXmlSerialized = value; } }

        public static int CurrentAccountsHashCode { get { return Default.CurrentAccountsHashCode; } set { Default.CurrentAccountsHashCode = value; } }

        /// <summary>
        /// Read-only here; UpdateThemeBackgrounds is the only member of this class that changes it.
        /// </summary>
        public static OfficeThemesEnum CurrentOfficeTheme => Default.CurrentOfficeTheme;

        /// <summary>
        /// Only Office16_Black maps to Dark; every other value of the enum falls into Light.
        /// </summary>
        public static ThemeEnum CurrentTheme => CurrentOfficeTheme == OfficeThemesEnum.Office16_Black ? ThemeEnum.Dark : ThemeEnum.Light;

        #endregion

        #region Colours and fonts

        /// <summary>
        /// These are getters with no setters. The eight Clr_Theme_ colours change whenever
        /// UpdateThemeBackgrounds runs. The colours from Clr_Text_Primary onward are never written
        /// by this class and keep whatever the settings hold.
        /// </summary>
        public static Color Clr_Theme_Background => Default.Clr_Theme_Background;
        public static Color Clr_Theme_ControlBackground => Default.Clr_Theme_ControlBackground;
        public static Color Clr_Theme_MailHeader_Background => Default.Clr_Theme_MailHeader_Background;
        public static Color Clr_Theme_Text_Primary => Default.Clr_Theme_Text_Primary;
        public static Color Clr_Theme_Text_Header => Default.Clr_Theme_Text_Header;
        public static Color Clr_Theme_Text_Error => Default.Clr_Theme_Text_Error;
        public static Color Clr_Theme_EnableBtn => Default.Clr_Theme_EnableBtn;
        public static Color Clr_Theme_EnableBtn_Background => Default.Clr_Theme_EnableBtn_Background;
        public static Color Clr_Text_Primary => Default.Clr_Text_Primary;
        public static Color Clr_Text_Secondary => Default.Clr_Text_Secondary;
        public static Color Clr_Text_Disabled => Default.Clr_Text_Disabled;
        public static Color Clr_Text_Error => Default.Clr_Text_Error;
        public static Color Clr_Secured_Background => Default.Clr_Secured_Background;
        public static Color ClrBackground_LightGray => Default.ClrBackground_LightGray;
        public static Color Clr_Frame_Btn_Enabled => Default.Clr_Frame_Btn_Enabled;
        public static Color Clr_Button_Border => Default.Clr_Button_Border;
        public static Color Clr_Background_Input_Enabled => Default.Clr_Background_Input_Enabled;
        public static Color Clr_Background_Btn_Enabled => Default.Clr_Background_Btn_Enabled;
        public static Color Clr_Background_Btn_Hover => Default.Clr_Background_Btn_Hover;
        public static Color Clr_Background_Btn_Accent => Default.Clr_Background_Btn_Accent;
        public static Color Clr_Text_Btn_Accent => Default.Clr_Text_Btn_Accent;

        public static Font Font_Base => Default.Font_Base;
        public static Font Font_BaseBold => Default.Font_BaseBold;
        public static Font Font_H2 => Default.Font_H2;
        public static Font Font_H2Bold => Default.Font_H2Bold;
        public static Font Font_H2Semibold => Default.Font_H2Semibold;
        public static Font Font_H3 => Default.Font_H3;
        public static Font Font_H3Semibold => Default.Font_H3Semibold;
        public static Font Font_H4 => Default.Font_H4;
        public static Font Font_HtmlPlainText => Default.Font_HtmlPlainText;

        #endregion

        #region Limits and timings

        /// <summary>
        /// Read-only here. The unit is in each name: Kb for kilobytes, Mb for megabytes, Ms for
        /// milliseconds. The megabyte limits are decimal and can hold fractions such as 0.5, while
        /// the kilobyte limits are whole numbers.
        /// </summary>
        public static ContentInclusionEnum ContentInclusion => Default.ContentInclusion;
        public static int LimitKb_ForContent => Default.LimitKb_ForContent;
        public static int LimitKb_ForAttach => Default.LimitKb_ForAttach;
        public static int LimitKb_ForPicturePreview => Default.LimitKb_ForPicturePreview;
        public static int LimitKb_ForEmbedBase64 => Default.LimitKb_ForEmbedBase64;
        public static decimal LimitMb_TransferAsFile => Default.LimitMb_TransferAsFile;
        public static int LimitAttachmentsCount => Default.LimitAttachmentsCount;
        public static int DurationMs_DelayedInit => Default.DurationMs_DelayedInit;
        public static bool ReconcileCountriesWithServer => Default.ReconcileCountriesWithServer;
        public static int DeliveryInfoPageSize => Default.DeliveryInfoPageSize;
        public static bool CreateTrackingHandles => Default.CreateTrackingHandles;
        public static bool ShowTrackingTimeline => Default.ShowTrackingTimeline;
        public static int TrackingTimelinePageSize => Default.TrackingTimelinePageSize;

        #endregion
    }
}
