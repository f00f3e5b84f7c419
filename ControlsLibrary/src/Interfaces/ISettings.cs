/*
 * Settings store indexed by property name, persisted through Save with a supplied ILogger.
 */
using ClientTypes;

namespace ControlsLibrary.Interfaces
{
    public interface ISettings
    {
        object this[string propertyName] { get; set; }
        void Save(ILogger looger);
    }
}
