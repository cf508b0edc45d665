namespace com.norronor
{
	/// <summary>
	/// The state machine of an IStateable.
	/// </summary>
	public class StateMachine
	{
	}
}
