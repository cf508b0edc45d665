using System;
using System.Collections.Generic;
using UnityEngine;

namespace DALTETEC.Core
{
	/// <summary>
	/// State machine component, in one of two modes.
	/// A subclass registers its states on fsmObject, ticks it from its own Update, and State
	/// reads and writes fsmObject's state.
	/// Used as it is, the machine drives the other scripts on its object by message: changing
	/// State sends On&lt;Old&gt;Exit and then On&lt;New&gt;Enter, and each tick (in the loop
	/// phase named by updateFunction, or on ForceUpdate) sends On&lt;Current&gt;Exec, all with the
	/// game clock's time. State -1 is named Void; the others take their names from stateNames
	/// (index = state) or, when it is empty, from the nested State enum of a script on the object.
	/// </summary>
	public class FiniteStateMachine : MonoBehaviour
	{
		public enum UpdateFunction
		{
			Update,
			LateUpdate,
			FixedUpdate,
			None,
		}

		public UpdateFunction updateFunction = UpdateFunction.Update;
		public string[] stateNames;

		protected FSMObject fsmObject = new FSMObject();

		int messageState = -1;
		Dictionary<int, string> names;

		bool MessageMode { get { return GetType() == typeof(FiniteStateMachine); } }

		public int State
		{
			get { return MessageMode ? messageState : fsmObject.State; }
			set
			{
				if (!MessageMode)
				{
					fsmObject.State = value;
					return;
				}
				Send(messageState, "Exit");
				messageState = value;
				Send(value, "Enter");
			}
		}

		/// <summary>
		/// Runs the current state's exec now, whatever updateFunction says.
		/// </summary>
		public void ForceUpdate()
		{
			if (MessageMode)
				Send(messageState, "Exec");
			else
				fsmObject.Update();
		}

		void Update()
		{
			if (MessageMode && updateFunction == UpdateFunction.Update)
				ForceUpdate();
		}

		void LateUpdate()
		{
			if (MessageMode && updateFunction == UpdateFunction.LateUpdate)
				ForceUpdate();
		}

		void FixedUpdate()
		{
			if (MessageMode && updateFunction == UpdateFunction.FixedUpdate)
				ForceUpdate();
		}

		void Send(int state, string phase)
		{
			string name = StateName(state);
			if (name != null)
				gameObject.SendMessage("On" + name + phase, TimeManager.Instance.MasterSource.TotalTime, SendMessageOptions.DontRequireReceiver);
		}

		string StateName(int state)
		{
			if (state == -1)
				return "Void";
			if (stateNames != null && stateNames.Length > 0)
				return state >= 0 && state < stateNames.Length ? stateNames[state] : null;
			if (names == null)
			{
				names = new Dictionary<int, string>();
				foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
				{
					Type e = b.GetType().GetNestedType("State");
					if (e == null || !e.IsEnum)
						continue;
					foreach (object v in Enum.GetValues(e))
						names[Convert.ToInt32(v)] = v.ToString();
					break;
				}
			}
			string n;
			return names.TryGetValue(state, out n) ? n : null;
		}
	}
}
