/*
 * Office theme choices, prefixed Office15 or Office16, with Undefined as zero.
 */
namespace ControlsLibrary.Helpers
{
    public enum OfficeThemesEnum
    {
        Undefined = 0,
        Office15_White = 1,
        Office15_LightGray = 2,
        Office15_DarkGray = 3,
        Office16_White = 4,
        Office16_Colorful = 5,
        Office16_DarkGray = 6,
        Office16_Black = 7,
    }
}
