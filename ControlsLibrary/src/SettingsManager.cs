using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using ControlsLibrary.Interfaces;

namespace ControlsLibrary
{
    /// <summary>
    /// Colours, fonts, limits and texts the controls draw with. The add-in hands in its settings,
    /// resources and culture through InitSettings and its name through InitName; until then, and
    /// for a name the settings do not hold, the fallback value given here is used.
    /// </summary>
    public static class SettingsManager
    {
        private static ISettings settings;
        private static ResourceManager resourceManager;
        private static CultureInfo culture;

        #region Initialization

        public static string ProductName { get; private set; }

        public static void InitName(string productName)
        {
            ProductName = productName;
        }

        /// <summary>
        /// Called again on every change of the culture; a null culture means the thread's UI culture.
        /// </summary>
        public static void InitSettings(ISettings settings, ResourceManager resourceManager, CultureInfo culture)
        {
            SettingsManager.settings = settings;
            SettingsManager.resourceManager = resourceManager;
            SettingsManager.culture = culture;
        }

        #endregion

        #region Access by name

        /// <summary>
        /// The setting of that name when it holds a T, otherwise defaultValue.
        /// </summary>
        public static T GetProperty<T>(string propertyName, T defaultValue)
        {
            try
            {
                return settings?[propertyName] is T value ? value : defaultValue;
            }
            catch (SettingsPropertyNotFoundException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Null for a name the resources do not hold.
        /// </summary>
        public static string GetResourceString(string name)
        {
            return resourceManager?.GetString(name, culture);
        }

        #endregion

        #region Colours

        public static Color Clr_Theme_Background => GetProperty(nameof(Clr_Theme_Background), Color.White);
        public static Color Clr_Theme_Text_Primary => GetProperty(nameof(Clr_Theme_Text_Primary), Color.FromArgb(38, 38, 38));
        public static Color Clr_Text_Primary => GetProperty(nameof(Clr_Text_Primary), Color.FromArgb(38, 38, 38));
        public static Color Clr_Text_Secondary => GetProperty(nameof(Clr_Text_Secondary), Color.FromArgb(102, 102, 102));
        public static Color Clr_Text_Disabled => GetProperty(nameof(Clr_Text_Disabled), Color.FromArgb(160, 160, 160));
        public static Color Clr_Text_Btn_Accent => GetProperty(nameof(Clr_Text_Btn_Accent), Color.White);
        public static Color Clr_Frame_Btn_Enabled => GetProperty(nameof(Clr_Frame_Btn_Enabled), Color.FromArgb(171, 171, 171));
        public static Color Clr_Background_Input_Enabled => GetProperty(nameof(Clr_Background_Input_Enabled), Color.White);
        public static Color Clr_Background_Input_Disabled => GetProperty(nameof(Clr_Background_Input_Disabled), Color.FromArgb(243, 243, 243));
        public static Color Clr_Background_Btn_Enabled => GetProperty(nameof(Clr_Background_Btn_Enabled), Color.White);
        public static Color Clr_Background_Btn_Disabled => GetProperty(nameof(Clr_Background_Btn_Disabled), Color.FromArgb(225, 225, 225));
        public static Color Clr_Background_Btn_Accent => GetProperty(nameof(Clr_Background_Btn_Accent), Color.FromArgb(0, 120, 212));
        public static Color ClrButton_RegularHoverBackground => GetProperty(nameof(ClrButton_RegularHoverBackground), Color.FromArgb(235, 235, 235));
        public static Color ClrButton_RegularDownBackground => GetProperty(nameof(ClrButton_RegularDownBackground), Color.FromArgb(214, 214, 214));
        public static Color ClrButton_AccentHoverBackground => GetProperty(nameof(ClrButton_AccentHoverBackground), Color.FromArgb(16, 110, 190));
        public static Color ClrButton_AccentDownBackground => GetProperty(nameof(ClrButton_AccentDownBackground), Color.FromArgb(0, 90, 158));

        #endregion

        #region Fonts

        public static Font Font_Base => GetProperty(nameof(Font_Base), Control.DefaultFont);
        public static Font Font_BaseBold => GetProperty(nameof(Font_BaseBold), Control.DefaultFont);
        public static Font Font_H2Bold => GetProperty(nameof(Font_H2Bold), Control.DefaultFont);
        public static Font Font_H2Semibold => GetProperty(nameof(Font_H2Semibold), Control.DefaultFont);

        #endregion

        #region Limits and paths

        public static int LimitKb_ForPicturePreview => GetProperty(nameof(LimitKb_ForPicturePreview), 1024);

        /// <summary>
        /// Null or a missing folder means the system temporary folder.
        /// </summary>
        public static string TempPath => GetProperty<string>(nameof(TempPath), null);

        #endregion
    }
}
