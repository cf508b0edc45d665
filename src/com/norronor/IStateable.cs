/*
 * Declares read access to the StateMachine of an implementing object.
 */
namespace com.norronor
{
    public interface IStateable
    {
        StateMachine StateMachine { get; }

    }
}
