using System;
using ClientTypes;

namespace ControlsLibrary.ControlBoxes
{
    /// <summary>
    /// Delivery state of one sent resource (the email or an attachment) for one recipient.
    /// </summary>
    internal struct Resource
    {
        internal static readonly Resource Empty = new Resource();

        internal long Index;
        internal StealthLink Link;
        internal ResourceTypeEnum Type;
        internal string Name;
        internal ResourceStatusEnum Status;
        internal DateTime Date;
    }
}
