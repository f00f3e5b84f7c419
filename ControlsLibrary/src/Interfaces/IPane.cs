/*
 * Base pane contract whose only member is CustomDesigner.
 */
namespace ControlsLibrary.Interfaces
{
    public interface IPane
    {
        void CustomDesigner();
    }
}
