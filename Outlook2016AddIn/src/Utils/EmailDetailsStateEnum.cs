/*
 * Names the state a details pane is in and the sections it can show.
 */
namespace Outlook2016AddIn.Utils
{
    public enum EmailDetailsStateEnum
    {
        None,
        CreateNew,
        CreateResponce,
        ViewReciever,
        ViewSender    
    }

    public enum EmailDetailsEnum
    {
        /// <summary>
        /// Starts at 1, so default(EmailDetailsEnum) is 0 and matches no member.
        /// </summary>
        edeServices = 1,
        edeAttachments,
        edeTracking,
        edeRestrictions,
        edeRecall,
        edeScheduledRecall,
        edeExternalUsers
    }
}
