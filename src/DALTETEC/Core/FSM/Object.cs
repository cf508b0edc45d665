using System.Collections.Generic;

namespace DALTETEC.Core.FSM
{
	/// <summary>
	/// Finite state machine over states of type TState. Each state has an enter, an exec and an
	/// exit function; they get the machine itself and the game clock's time in seconds.
	/// Setting State runs the current state's exit and then the new state's enter, even when the
	/// new state is the same one. Update runs the current state's exec. States without
	/// functions are allowed and do nothing.
	/// </summary>
	public class Object<TSelf, TState> where TSelf : Object<TSelf, TState>
	{
		public delegate void Function(TSelf self, float time);

		readonly Dictionary<TState, Function[]> states = new Dictionary<TState, Function[]>();
		TState state;

		public Object(TState initialState)
		{
			state = initialState;
		}

		public TState State
		{
			get { return state; }
			set
			{
				float time = Now;
				Run(state, 2, time);
				state = value;
				Run(value, 0, time);
			}
		}

		public void AddState(TState id, Function enter, Function exec, Function exit)
		{
			states[id] = new Function[] { enter, exec, exit };
		}

		public void Update()
		{
			Run(state, 1, Now);
		}

		static float Now { get { return TimeManager.Instance.MasterSource.TotalTime; } }

		void Run(TState id, int which, float time)
		{
			Function[] f;
			if (states.TryGetValue(id, out f) && f[which] != null)
				f[which]((TSelf)this, time);
		}
	}
}
