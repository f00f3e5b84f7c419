/*
 * Declares the add-in's settings as typed properties over the ApplicationSettingsBase store, and
 * shares one instance through Default. Every property reads, and where it has a setter writes, the
 * base indexer under its own name. The string in DefaultSettingValue is converted to the
 * property's type whenever no stored value exists. User-scoped values reach disk only when Save
 * runs, while application-scoped ones expose only getters. Save(ILogger) wraps the base Save so
 * that a failed write is logged rather than thrown.
 */
using System.Configuration;
using System.Drawing;
using ClientTypes;
using ControlsLibrary.Helpers;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.Utils;

namespace Outlook2016AddIn.Properties
{
    /// <summary>
    /// The add-in's settings. User-scoped values are persisted per user by Save; application-scoped
    /// ones are fixed defaults. Read through Utils.SettingsManager; the same object is handed to
    /// ControlsLibrary.SettingsManager, which reads values by name through the indexer.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase, ISettings
    {
        /// <summary>
        /// The whole add-in uses this one instance. Synchronized marks it so the base indexer locks
        /// around each access, which lets other threads read values. The cast works because
        /// Synchronized hands back the same object it was given.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Writes the user-scoped values. Any exception from the base Save is caught and logged, so
        /// the caller cannot tell a failed write from a good one. With a null logger the failure
        /// passes without trace.
        /// </summary>
        public void Save(ILogger logger)
        {
            try
            {
                Save();
            }
            catch (System.Exception ex)
            {
                logger?.Error(ex, "Settings.Save");
            }
        }

        #region User settings

        /// <summary>
        /// The indexer key is the property name taken from nameof. Renaming a property therefore
        /// orphans the value stored under the old name, and the default comes back. This holds for
        /// every user-scoped property below.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string Localization { get => (string)this[nameof(Localization)]; set => this[nameof(Localization)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowContentInstantly { get => (bool)this[nameof(ShowContentInstantly)]; set => this[nameof(ShowContentInstantly)] = value; }

        /// <summary>
        /// The default string is parsed as a decimal. The setter also accepts fractional values
        /// such as 1.5, not only whole numbers.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("30")]
        public decimal IdleDurationForLockInMinutes { get => (decimal)this[nameof(IdleDurationForLockInMinutes)]; set => this[nameof(IdleDurationForLockInMinutes)] = value; }

        /// <summary>
        /// The default string must match a member name of SecureModeEnum. The enum converter turns
        /// it into that member whenever no stored value exists.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Secured")]
        public SecureModeEnum DefaultSecurityMode { get => (SecureModeEnum)this[nameof(DefaultSecurityMode)]; set => this[nameof(DefaultSecurityMode)] = value; }

        [UserScopedSetting, DefaultSettingValue("20")]
        public decimal LimitMb_Autodownload { get => (decimal)this[nameof(LimitMb_Autodownload)]; set => this[nameof(LimitMb_Autodownload)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TempPath { get => (string)this[nameof(TempPath)]; set => this[nameof(TempPath)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DumpChecker_IsEnabled { get => (bool)this[nameof(DumpChecker_IsEnabled)]; set => this[nameof(DumpChecker_IsEnabled)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DumpChecker_RequireUserConfirmation { get => (bool)this[nameof(DumpChecker_RequireUserConfirmation)]; set => this[nameof(DumpChecker_RequireUserConfirmation)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string RegisteredAccountsXmlSerialized { get => (string)this[nameof(RegisteredAccountsXmlSerialized)]; set => this[nameof(RegisteredAccountsXmlSerialized)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int CurrentAccountsHashCode { get => (int)this[nameof(CurrentAccountsHashCode)]; set => this[nameof(CurrentAccountsHashCode)] = value; }

        /// <summary>
        /// Likewise "Undefined" must be a member of OfficeThemesEnum. It stays the value until a
        /// theme is stored and saved.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Undefined")]
        public OfficeThemesEnum CurrentOfficeTheme { get => (OfficeThemesEnum)this[nameof(CurrentOfficeTheme)]; set => this[nameof(CurrentOfficeTheme)] = value; }

        #endregion

        #region Theme colours (set from the Office theme by SettingsManager.UpdateThemeBackgrounds)

        /// <summary>
        /// Some themed colours start from the fixed colours below. Clr_Theme_Text_Primary and
        /// Clr_Theme_Text_Error begin equal to Clr_Text_Primary and Clr_Text_Error.
        /// Clr_Theme_EnableBtn and its background begin equal to Clr_Background_Btn_Accent and
        /// ClrBackground_LightGray. Until a theme value is stored, each of these pairs looks the
        /// same.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("White")]
        public Color Clr_Theme_Background { get => (Color)this[nameof(Clr_Theme_Background)]; set => this[nameof(Clr_Theme_Background)] = value; }

        [UserScopedSetting, DefaultSettingValue("White")]
        public Color Clr_Theme_ControlBackground { get => (Color)this[nameof(Clr_Theme_ControlBackground)]; set => this[nameof(Clr_Theme_ControlBackground)] = value; }

        [UserScopedSetting, DefaultSettingValue("White")]
        public Color Clr_Theme_MailHeader_Background { get => (Color)this[nameof(Clr_Theme_MailHeader_Background)]; set => this[nameof(Clr_Theme_MailHeader_Background)] = value; }

        /// <summary>
        /// The Color converter parses a colour default in one of two forms. It reads a name such as
        /// White, or three comma-separated numbers as red, green and blue, here 38 each.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("38, 38, 38")]
        public Color Clr_Theme_Text_Primary { get => (Color)this[nameof(Clr_Theme_Text_Primary)]; set => this[nameof(Clr_Theme_Text_Primary)] = value; }

        [UserScopedSetting, DefaultSettingValue("68, 68, 68")]
        public Color Clr_Theme_Text_Header { get => (Color)this[nameof(Clr_Theme_Text_Header)]; set => this[nameof(Clr_Theme_Text_Header)] = value; }

        [UserScopedSetting, DefaultSettingValue("197, 15, 31")]
        public Color Clr_Theme_Text_Error { get => (Color)this[nameof(Clr_Theme_Text_Error)]; set => this[nameof(Clr_Theme_Text_Error)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 120, 212")]
        public Color Clr_Theme_EnableBtn { get => (Color)this[nameof(Clr_Theme_EnableBtn)]; set => this[nameof(Clr_Theme_EnableBtn)] = value; }

        [UserScopedSetting, DefaultSettingValue("243, 243, 243")]
        public Color Clr_Theme_EnableBtn_Background { get => (Color)this[nameof(Clr_Theme_EnableBtn_Background)]; set => this[nameof(Clr_Theme_EnableBtn_Background)] = value; }

        #endregion

        #region Colours

        /// <summary>
        /// Application-scoped values have no setter and Save does not write them. Each is the
        /// parsed default unless the application's configuration file supplies another value under
        /// the same name.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("38, 38, 38")]
        public Color Clr_Text_Primary => (Color)this[nameof(Clr_Text_Primary)];

        [ApplicationScopedSetting, DefaultSettingValue("102, 102, 102")]
        public Color Clr_Text_Secondary => (Color)this[nameof(Clr_Text_Secondary)];

        [ApplicationScopedSetting, DefaultSettingValue("166, 166, 166")]
        public Color Clr_Text_Disabled => (Color)this[nameof(Clr_Text_Disabled)];

        [ApplicationScopedSetting, DefaultSettingValue("197, 15, 31")]
        public Color Clr_Text_Error => (Color)this[nameof(Clr_Text_Error)];

        [ApplicationScopedSetting, DefaultSettingValue("16, 124, 16")]
        public Color Clr_Secured_Background => (Color)this[nameof(Clr_Secured_Background)];

        [ApplicationScopedSetting, DefaultSettingValue("243, 243, 243")]
        public Color ClrBackground_LightGray => (Color)this[nameof(ClrBackground_LightGray)];

        [ApplicationScopedSetting, DefaultSettingValue("171, 171, 171")]
        public Color Clr_Frame_Btn_Enabled => (Color)this[nameof(Clr_Frame_Btn_Enabled)];

        [ApplicationScopedSetting, DefaultSettingValue("198, 198, 198")]
        public Color Clr_Button_Border => (Color)this[nameof(Clr_Button_Border)];

        [ApplicationScopedSetting, DefaultSettingValue("White")]
        public Color Clr_Background_Input_Enabled => (Color)this[nameof(Clr_Background_Input_Enabled)];

        [ApplicationScopedSetting, DefaultSettingValue("253, 253, 253")]
        public Color Clr_Background_Btn_Enabled => (Color)this[nameof(Clr_Background_Btn_Enabled)];

        [ApplicationScopedSetting, DefaultSettingValue("230, 242, 250")]
        public Color Clr_Background_Btn_Hover => (Color)this[nameof(Clr_Background_Btn_Hover)];

        [ApplicationScopedSetting, DefaultSettingValue("0, 120, 212")]
        public Color Clr_Background_Btn_Accent => (Color)this[nameof(Clr_Background_Btn_Accent)];

        [ApplicationScopedSetting, DefaultSettingValue("White")]
        public Color Clr_Text_Btn_Accent => (Color)this[nameof(Clr_Text_Btn_Accent)];

        [ApplicationScopedSetting, DefaultSettingValue("102, 102, 102")]
        public Color Clr_DarkBorder => (Color)this[nameof(Clr_DarkBorder)];

        #endregion

        #region Fonts

        /// <summary>
        /// The Font converter parses these defaults into a family, a size and an optional style.
        /// For example, "Segoe UI, 9pt, style=Bold" gives a 9-point bold Segoe UI.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("Segoe UI, 9pt")]
        public Font Font_Base => (Font)this[nameof(Font_Base)];

        [ApplicationScopedSetting, DefaultSettingValue("Segoe UI, 9pt, style=Bold")]
        public Font Font_BaseBold => (Font)this[nameof(Font_BaseBold)];

        [ApplicationScopedSetting, DefaultSettingValue("Segoe UI, 12pt")]
        public Font Font_H2 => (Font)this[nameof(Font_H2)];

        [ApplicationScopedSetting, DefaultSettingValue("Segoe UI, 12pt, style=Bold")]
        public Font Font_H2Bold => (Font)this[nameof(Font_H2Bold)];

        [ApplicationScopedSetting, DefaultSettingValue("Segoe UI Semibold, 12pt")]
        public Font Font_H2Semibold => (Font)this[nameof(Font_H2Semibold)];

        [ApplicationScopedSetting, DefaultSettingValue("Segoe UI, 11pt")]
        public Font Font_H3 => (Font)this[nameof(Font_H3)];

        [ApplicationScopedSetting, DefaultSettingValue("Segoe UI Semibold, 11pt")]
        public Font Font_H3Semibold => (Font)this[nameof(Font_H3Semibold)];

        [ApplicationScopedSetting, DefaultSettingValue("Segoe UI, 10pt")]
        public Font Font_H4 => (Font)this[nameof(Font_H4)];

        [ApplicationScopedSetting, DefaultSettingValue("Calibri, 11pt")]
        public Font Font_HtmlPlainText => (Font)this[nameof(Font_HtmlPlainText)];

        #endregion

        #region Limits and timings

        [ApplicationScopedSetting, DefaultSettingValue("BodyIncludedInStructure")]
        public ContentInclusionEnum ContentInclusion => (ContentInclusionEnum)this[nameof(ContentInclusion)];

        /// <summary>
        /// The suffix names the unit. Read as kilobytes, 1024 is one megabyte, and the attachment
        /// limit of 10240 is ten megabytes.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("1024")]
        public int LimitKb_ForContent => (int)this[nameof(LimitKb_ForContent)];

        [ApplicationScopedSetting, DefaultSettingValue("10240")]
        public int LimitKb_ForAttach => (int)this[nameof(LimitKb_ForAttach)];

        [ApplicationScopedSetting, DefaultSettingValue("512")]
        public int LimitKb_ForPicturePreview => (int)this[nameof(LimitKb_ForPicturePreview)];

        [ApplicationScopedSetting, DefaultSettingValue("256")]
        public int LimitKb_ForEmbedBase64 => (int)this[nameof(LimitKb_ForEmbedBase64)];

        /// <summary>
        /// Unlike the int kilobyte limits above, this one is a decimal counted in megabytes. So 5
        /// here equals 5120 on the Kb scale.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("5")]
        public decimal LimitMb_TransferAsFile => (decimal)this[nameof(LimitMb_TransferAsFile)];

        [ApplicationScopedSetting, DefaultSettingValue("50")]
        public int LimitAttachmentsCount => (int)this[nameof(LimitAttachmentsCount)];

        /// <summary>
        /// 2000 milliseconds, which is two seconds.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("2000")]
        public int DurationMs_DelayedInit => (int)this[nameof(DurationMs_DelayedInit)];

        [ApplicationScopedSetting, DefaultSettingValue("True")]
        public bool ReconcileCountriesWithServer => (bool)this[nameof(ReconcileCountriesWithServer)];

        /// <summary>
        /// These page sizes count entries, not bytes: 50 per page here and 10 for the tracking
        /// timeline.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("50")]
        public int DeliveryInfoPageSize => (int)this[nameof(DeliveryInfoPageSize)];

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool CreateTrackingHandles => (bool)this[nameof(CreateTrackingHandles)];

        [ApplicationScopedSetting, DefaultSettingValue("True")]
        public bool ShowTrackingTimeline => (bool)this[nameof(ShowTrackingTimeline)];

        [ApplicationScopedSetting, DefaultSettingValue("10")]
        public int TrackingTimelinePageSize => (int)this[nameof(TrackingTimelinePageSize)];

        #endregion
    }
}
