// Stand-in for Outlook's NameSpace (the session), Accounts and Account (Microsoft.Office.Interop.Outlook).
// 006's embedded copy Microsoft/Office/Interop/Outlook/_NameSpace.cs stays out of the build: this declares the type.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _NameSpace
    {
        string CurrentProfileName { get; }
        Accounts Accounts { get; }
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        dynamic GetItemFromID(string EntryIDItem, [Optional] object EntryIDStore);
    }

    public interface NameSpace : _NameSpace
    {
    }

    public interface _Accounts : IEnumerable
    {
        int Count { get; }
        Account this[object Index] { get; }
    }

    public interface Accounts : _Accounts
    {
    }

    public interface _Account
    {
        string DisplayName { get; }
        string SmtpAddress { get; }
    }

    public interface Account : _Account
    {
    }
}
