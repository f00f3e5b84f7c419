namespace Outlook2016AddIn.Utils
{
    /// <summary>
    /// Negative values mean the mail is not secured, zero is undefined, and positive values mean
    /// secured or in progress.
    /// </summary>
    public enum SecureModeEnum
    {
        Locked = -3,
        Unprotected = -2,
        Undefined = 0,
        Secured = 1,
        Connecting = 2,
        Sending = 3,
        Encrypting = 4,
        Decrypting = 5
    }

    public static class SecureModeExt
    {
        /// <summary>
        /// The text of the mode, resource "SecureMode_" plus the mode name.
        /// </summary>
        public static string AsString(this SecureModeEnum mode)
        {
            return Helpers.MessageHelper.GetResource("SecureMode_" + mode);
        }
    }
}
