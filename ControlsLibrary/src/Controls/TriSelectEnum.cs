/*
 * Three-state selection, from Unselected through Preselected to Selected.
 */
namespace ControlsLibrary.Controls
{
    public enum TriSelectEnum
    {
        Unselected = 0,
        Preselected = 1,
        Selected = 2,
    }
}
