/*
 * Light or dark theme, with Light as the zero default.
 */
namespace ControlsLibrary.Controls
{
    public enum ThemeEnum
    {
        Light = 0,
        Dark = 1,
    }
}
