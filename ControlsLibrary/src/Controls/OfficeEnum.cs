/*
 * Office values O14, O15 and O16, with Unknown as zero.
 */
namespace ControlsLibrary.Controls
{
    public enum OfficeEnum
    {
        Unknown = 0,
        O14 = 1,
        O15 = 2,
        O16 = 3,
    }
}
