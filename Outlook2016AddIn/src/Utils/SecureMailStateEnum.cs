namespace Outlook2016AddIn.Utils
{
    /// <summary>
    /// smsUndefined is the default value, zero.
    /// </summary>
    public enum SecureMailStateEnum
    {
        smsUndefined,
        smsInitializing,
        smsNotSupported,
        smsBlocked,
        smsRecalled,

        /// <summary>
        /// These states block the content from being shown or show it as in progress.
        /// </summary>
        smsAccessDenied,
        smsUnregistered,
        smsDisconnected,
        smsConnecting,
        smsNotLoaded,
        smsDownloading,
        smsHidden,
        smsInfo,
        smsDisconnecting
    }

    public static class SecureMailStateExt
    {
        /// <summary>
        /// The text of the state, resource named as the state, with the account as {0} and the
        /// action as {1}.
        /// </summary>
        public static string ToDescription(this SecureMailStateEnum state, string account, string action)
        {
            return Helpers.MessageHelper.GetResource(state.ToString(), account, action);
        }
    }
}
