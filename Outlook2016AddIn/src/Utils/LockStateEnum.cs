/*
 * Lock states from enabled, through locking, to locked, plus turned off.
 */
namespace Outlook2016AddIn.Utils
{
    public enum LockStateEnum
    {
        lsEnabled,
        lsLocking,
        lsLocked,
        lsTurnOff
    }
}
