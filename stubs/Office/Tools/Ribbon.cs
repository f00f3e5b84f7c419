// Stand-in for the VSTO ribbon designer types (Microsoft.Office.Tools.Ribbon) that the add-in's LocalizationHelper walks.
// The add-in declares its ribbon in customUI XML, so no designer ribbon exists and these are never instantiated by the host.
using System.Collections.Generic;
using System.ComponentModel;

namespace Microsoft.Office.Tools.Ribbon
{
    public interface IRibbonExtension
    {
    }

    public interface RibbonControl
    {
        string Name { get; set; }
    }

    public interface RibbonGroup : RibbonControl
    {
        IList<RibbonControl> Items { get; }
    }

    public interface RibbonTab : RibbonControl
    {
        IList<RibbonGroup> Groups { get; }
    }

    public class RibbonBase : Component, IRibbonExtension
    {
        public IList<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }
}
