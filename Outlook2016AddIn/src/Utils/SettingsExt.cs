/*
 * Applies the current theme from SettingsManager to individual controls: an account box, radio
 * buttons, check boxes and combo boxes. Each overload sets that control's theme and colors. The
 * account box instead is told its state changed, through its IClientEventsListener interface.
 */
using Outlook2016AddIn.Controls;
using ControlsLibrary.Helpers;

namespace Outlook2016AddIn.Utils
{
    public static class SettingsExt
    {
        public static bool UpdateResources(this ScAccountBox accountBox)
        {
            (accountBox as ControlsLibrary.Interfaces.IClientEventsListener).StateChanged();

            return true;
        }


        /// <summary>
        /// Both branches set the theme, back color, fore color and description color, and the
        /// method always returns true. Only the control-theme branch changes the border color.
        /// </summary>
        public static bool UpdateResources(this ControlsLibrary.Interfaces.IRadioButton radioButton, bool useControlTheme = false)
        {
            radioButton.Theme = SettingsManager.CurrentTheme;

            if (useControlTheme)
            {
                // On the Office Black theme the border takes the control background color, so it
                // blends into the control; otherwise it uses the enabled-button frame color.
                radioButton.BorderColor = SettingsManager.CurrentOfficeTheme == OfficeThemesEnum.Office16_Black 
                    ? SettingsManager.Clr_Theme_ControlBackground 
                    : SettingsManager.Clr_Frame_Btn_Enabled;

                radioButton.BackColor = SettingsManager.Clr_Theme_ControlBackground;
            }
            else
            {
                radioButton.BackColor = SettingsManager.Clr_Theme_Background;
            }

            radioButton.ForeColor = useControlTheme ? SettingsManager.Clr_Text_Secondary : SettingsManager.Clr_Theme_Text_Primary;
            radioButton.DescriptionColor = SettingsManager.Clr_Theme_Text_Primary;

            return true;
        }


        public static void UpdateResources(this ControlsLibrary.Controls.SwcCheckBox chekBox)
        {
            chekBox.Theme = SettingsManager.CurrentTheme;
            chekBox.BackColor = SettingsManager.Clr_Theme_Background;
            chekBox.ForeColor = SettingsManager.Clr_Theme_Text_Primary;
        }
    
    
        public static void UpdateResources(this ControlsLibrary.Controls.SwpComboBox comboBox)
        {
            comboBox.BackColor = SettingsManager.Clr_Background_Input_Enabled;
            comboBox.BorderColor = SettingsManager.Clr_Frame_Btn_Enabled;
            comboBox.ForeColor = SettingsManager.Clr_Text_Primary;
        }
    }
}
