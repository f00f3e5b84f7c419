/*
 * Composing modes, whose zero default is Viewer.
 */
namespace Outlook2016AddIn.Utils
{
    public enum SecureEmailComposingMode
    {
        Viewer,
        Unprotected,
        Secured
    }
}
