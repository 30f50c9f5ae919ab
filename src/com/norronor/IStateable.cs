/*
 * Gives access to an object's StateMachine.
 */
namespace com.norronor {
    public interface IStateable
    {
        StateMachine StateMachine { get; }
    }
}
