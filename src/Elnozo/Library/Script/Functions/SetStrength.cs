/*
 * Script action that sets the enemy's strength to the first argument, parsed as a float in the
 * current culture, and returns true. A missing or non-numeric argument throws before the field
 * changes.
 */
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	public class SetStrength : IFunction 
	{
		#region Constructors
		public SetStrength ()
		{
		
		}
		#endregion

		#region IFunction implementation
		public string Name
		{
			get
			{
				return "SetStrength";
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
			core.Enemy.strength = float.Parse (paras[0].ToString ());
			return true;
		}
		#endregion
	}
}
