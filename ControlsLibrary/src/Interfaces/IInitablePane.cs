/*
 * Init contracts for panes: a parameterless Init plus generic variants taking one, two or three
 * typed arguments. Each variant also inherits the parameterless Init.
 */
namespace ControlsLibrary.Interfaces
{
    public interface IInitablePane
    {
        void Init();
    }

    public interface IInitablePane<A> : IInitablePane
    {
        void Init(A args);
    }

    public interface IInitablePane<A1, A2> : IInitablePane
    {
        void Init(A1 arg1, A2 arg2);
    }

    public interface IInitablePane<A1, A2, A3> : IInitablePane
    {
        void Init(A1 arg1, A2 arg2, A3 arg3);
    }
}
