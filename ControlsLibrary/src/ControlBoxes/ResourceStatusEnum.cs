/*
 * Status of a sent resource: invalid, sent, delivered or seen.
 */
namespace ControlsLibrary.ControlBoxes
{
    internal enum ResourceStatusEnum
    {
        Invalid = 0,
        Sent = 1,
        Delivered = 2,
        Seen = 3,
    }
}
