using System;
using ClientTypes;

namespace ControlsLibrary.ControlBoxes
{
    /// <summary>
    /// One delivery event of a recipient's timeline: which resource, what happened, when, where and
    /// on which device.
    /// </summary>
    internal struct TimelineInfo
    {
        internal static readonly TimelineInfo Empty = new TimelineInfo();

        internal long Index;
        internal ResourceTypeEnum Type;
        internal StealthLink ResourceLink;
        internal string ResourceName;
        internal EmailAddress Account;
        internal DeliveryStatusEnum Status;
        internal DateTime Date;
        internal string Location;
        internal string Device;
        internal AppTypeEnum AppType;
    }
}
