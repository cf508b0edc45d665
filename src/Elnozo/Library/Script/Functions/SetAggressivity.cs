/*
 * Script action that sets the enemy's aggressiveCoeff to the first argument and returns true.
 * float.Parse uses the current culture, and a non-numeric argument throws before the field
 * changes.
 */
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	public class SetAggressivity : IFunction 
	{
		#region Constructors
		public SetAggressivity ()
		{
		
		}
		#endregion

		#region IFunction implementation
		public string Name
		{
			get
			{
				return "SetAggressivity";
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
			core.Enemy.aggressiveCoeff = float.Parse (paras[0].ToString ());
			return true;
		}
		#endregion
	}
}
