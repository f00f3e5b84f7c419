/*
 * Describes a ribbon click: which control fired and the window it fired in, with the ids of
 * buttons and groups listed in RibbonControlEnum.
 */
namespace Outlook2016AddIn.UI
{
    public interface IRibbonButtonEventArgs
    {
        RibbonControlEnum Id { get; }
        object ContextWindow { get; }
    }

    /// <summary>
    /// Values are numbered from 0 by position, so inserting a member renumbers every later one, and
    /// the btn, gr and group entries share one range.
    /// </summary>
    public enum RibbonControlEnum
    {
        btnAbout,
        btnAccounts,
        btnFilter,
        btnSupport,
        btnHelp,
        btnHomeFilter,
        btnHomeSettings,
        btnSettings,
        btnSecureBar,
        btnDetails,
        btnSearchFilter,

        grSearch,
        grManagement,
        grSupport,

        GroupIncludeMainTab,                //Include in Mail
        GroupClipboard,                     //Clipboard
        GroupBasicText,                     //Basic Text
        GroupInclude,                       //Include
        GroupInsertIllustrations,           //Insert Illustrations
        GroupQuickSteps,                    //Quick Steps
        RespondActionsMenu,
        ForwardAsAttachment

    }
}
