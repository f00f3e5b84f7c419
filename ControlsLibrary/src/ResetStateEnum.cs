/*
 * Declares a three-value reset state: new, pending and granted.
 */
namespace ControlsLibrary
{
    public enum ResetStateEnum
    {
        rsNew = 0,
        rsPending = 1,
        rsGranted = 2
    }
}
