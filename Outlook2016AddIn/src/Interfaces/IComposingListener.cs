/*
 * Receives notice when the composing mode changes between viewer, unprotected and secured.
 */
using Outlook2016AddIn.Utils;
namespace Outlook2016AddIn.Interfaces
{
    interface IComposingListener
    {
        void ModeChanged(SecureEmailComposingMode mode);
    }
}
