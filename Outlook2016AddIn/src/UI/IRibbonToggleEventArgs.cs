/*
 * Adds the new pressed state to a ribbon click for toggle buttons.
 */
namespace Outlook2016AddIn.UI
{
    public interface IRibbonToggleEventArgs : IRibbonButtonEventArgs
    {
        bool IsPressed { get; }
    }
}
