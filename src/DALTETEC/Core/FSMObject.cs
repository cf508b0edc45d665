namespace DALTETEC.Core
{
	/// <summary>
	/// Integer-state machine owned by a FiniteStateMachine subclass; it starts in state -1.
	/// </summary>
	public class FSMObject : FSM.Object<FSMObject, int>
	{
		public FSMObject() : base(-1)
		{
		}
	}
}
