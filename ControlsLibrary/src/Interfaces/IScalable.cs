/*
 * Contract for controls that carry a scale factor and list the child controls it covers.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace ControlsLibrary.Interfaces
{
    public interface IScalable
    {
        float ScaleFactor { get; set;}
        IEnumerable<Control> GetScalableChilds();
    }
}
