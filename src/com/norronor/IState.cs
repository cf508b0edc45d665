/*
 * Declares a state with an id and Enter, Update and Exit hooks.
 */
namespace com.norronor
{
    public interface IState
    {
        string Id { get; }

        void Enter();
        void Update();
        void Exit();

    }
}
