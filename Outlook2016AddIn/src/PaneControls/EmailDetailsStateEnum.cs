/*
 * Names the details-pane states: new or reply composing, recipient or sender viewing.
 */
namespace Outlook2016AddIn.PaneControls
{
    public enum EmailDetailsStateEnum
    {
        CreateNew = 0,
        CreateResponce = 1,
        ViewReciever = 2,
        ViewSender = 3,
    }
}
