/*
 * Describes a provider by its service id and an internal flag.
 */
namespace ControlsLibrary.Interfaces
{
    public interface IProviderInfo
    {
        string ServiceId { get; }

        bool Internal { get; }
    }
}
