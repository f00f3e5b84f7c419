/*
 * Read view of one attachment on a mail being composed, with a method that removes it.
 */
namespace Outlook2016AddIn.Interfaces
{
    public interface IComposingAttachmentProxy
    {
        int Index { get; }
        string DisplayName { get; }
        string PathName { get; }
        decimal Size { get; }
        bool IsHidden { get; }
        bool IsBigFile { get; }
        void Delete();
    }
}
