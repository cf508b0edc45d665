/*
 * Script action that sets the enemy's boostForReach flag from the first argument and returns true.
 * bool.Parse takes "true" or "false" in any case, and any other text throws a FormatException.
 */
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	public class SetBoostForReach : IFunction 
	{
		#region Constructors
		public SetBoostForReach ()
		{
		
		}
		#endregion

		#region IFunction implementation
		public string Name
		{
			get
			{
				return "SetBoostForReach";
			}
		}
		
		public System.Type ReturnType
		{
			get
			{
				return typeof(bool);
			}
		}
		
		public object Execute (params object[] paras)
		{
			GameCore core = GameCore.Instance;
			core.Enemy.boostForReach = bool.Parse (paras[0].ToString ());
			return true;
		}
		#endregion
	}
}
