using System.Collections.Generic;

namespace com.norronor
{
	/// <summary>
	/// Runs one IState at a time, chosen by id: changing state exits the current one and
	/// enters the new one; Update updates the current one.
	/// </summary>
	public class StateMachine
	{
		readonly Dictionary<string, IState> states = new Dictionary<string, IState>();

		public IState Current { get; private set; }

		public void Add(IState state)
		{
			states[state.Id] = state;
		}

		public void ChangeState(string id)
		{
			if (Current != null)
				Current.Exit();
			IState next;
			Current = states.TryGetValue(id, out next) ? next : null;
			if (Current != null)
				Current.Enter();
		}

		public void Update()
		{
			if (Current != null)
				Current.Update();
		}
	}
}
