/*
 * A flat button in accent colours, with theme colours for hover and press. Enabling or disabling
 * swaps the back and border colours between the accent and disabled theme colours; the text colour
 * stays as set.
 */
#region

using System;
using System.Windows.Forms;

#endregion

namespace ControlsLibrary.Controls
{
    public class SwpAccentButton : SwpRegularButton
    {
        public SwpAccentButton()
        {
            ForeColor = SettingsManager.Clr_Text_Btn_Accent;
            BackColor = SettingsManager.Clr_Background_Btn_Accent;
            FlatAppearance.BorderColor = SettingsManager.Clr_Background_Btn_Accent;
            FlatAppearance.MouseDownBackColor = SettingsManager.ClrButton_AccentDownBackground;
            FlatAppearance.MouseOverBackColor = SettingsManager.ClrButton_AccentHoverBackground;
        }
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            // Back and border colours change together, so the border always matches the fill.
            if (Enabled)
            {
                BackColor = SettingsManager.Clr_Background_Btn_Accent;
                FlatAppearance.BorderColor = SettingsManager.Clr_Background_Btn_Accent;
            }
            else
            {
                BackColor = SettingsManager.Clr_Background_Btn_Disabled;
                FlatAppearance.BorderColor = SettingsManager.Clr_Background_Btn_Disabled;
            }
        }
    }
}
