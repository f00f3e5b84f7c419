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
}
