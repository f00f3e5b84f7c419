// Stand-in for Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute (VSTO runtime): marks the add-in's entry class.
using System;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int number)
        {
            Number = number;
        }

        public int Number { get; }
    }
}
