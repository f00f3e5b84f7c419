// Stand-in for the Outlook object model's enumerations (Microsoft.Office.Interop.Outlook), with Outlook's values.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }

    /// <summary>
    /// Holds only the mail folders, unlike Outlook's enumeration, which also names the calendar,
    /// contacts, tasks and other default folders.
    /// </summary>
    public enum OlDefaultFolders { olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6, olFolderDrafts = 16 }

    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }

    public enum OlAttachmentType { olByValue = 1, olByReference = 4, olEmbeddeditem = 5, olOLE = 6 }

    public enum OlInspectorClose { olSave = 0, olDiscard = 1, olPromptForSave = 2 }

    public enum OlSaveAsType { olTXT = 0, olRTF = 1, olTemplate = 2, olMSG = 3, olDoc = 4, olHTML = 5, olVCard = 6, olVCal = 7, olICal = 8, olMSGUnicode = 9 }

    public enum OlWindowState { olMaximized = 0, olMinimized = 1, olNormalWindow = 2 }

    public enum OlFormRegionMode { olFormRegionRead = 0, olFormRegionCompose = 1, olFormRegionPreview = 2 }

    public enum OlFormRegionSize { olFormRegionTypeSeparate = 0, olFormRegionTypeAdjoining = 1 }

    public enum OlObjectClass { olApplication = 0, olNamespace = 1, olFolder = 2, olExplorer = 34, olInspector = 35, olMail = 43 }
}
