// Stand-in for the Office core library (Microsoft.Office.Core): ribbon extensibility, language settings, task pane dock position.
using System.Globalization;

namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
        void InvalidateControlMso(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
    }

    public enum MsoAppLanguageID { msoLanguageIDInstall = 1, msoLanguageIDUI = 2, msoLanguageIDHelp = 3 }

    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionLeft = 0,
        msoCTPDockPositionTop = 1,
        msoCTPDockPositionRight = 2,
        msoCTPDockPositionBottom = 3,
        msoCTPDockPositionFloating = 4
    }

    /// <summary>Office's LanguageSettings; C# reads the COM indexed property LanguageID[id] through this indexer type.</summary>
    public interface LanguageSettings
    {
        LanguageIDs LanguageID { get; }
    }

    public sealed class LanguageIDs
    {
        /// <summary>The host's UI culture; English (1033) when that is the invariant culture.</summary>
        public int this[MsoAppLanguageID id] => CultureInfo.CurrentUICulture.LCID == CultureInfo.InvariantCulture.LCID ? 1033 : CultureInfo.CurrentUICulture.LCID;
    }
}
