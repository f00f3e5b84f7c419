/*
 * Internal contract for controls that report preferred sizes keyed by integer and compute a
 * minimum size.
 */
using System.Collections.Generic;
using System.Drawing;

namespace ControlsLibrary.Interfaces
{
    internal interface IAutoResizable
    {
        string Name { get; }

        Size MaximumSize { get; }

        SortedList<int, Size> PreferredSizes { get; }

        Size CalcMinimumSize(float maxWidth = float.NaN);
    }
}
