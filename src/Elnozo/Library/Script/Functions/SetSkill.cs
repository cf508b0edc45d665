/*
 * Script action that sets the enemy's skill to the float in the first argument and returns true.
 */
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	public class SetSkill : IFunction 
	{
		#region Constructors
		public SetSkill ()
		{
		
		}
		#endregion

		#region IFunction implementation
		public string Name
		{
			get
			{
				return "SetSkill";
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
			float coeff = 1;
			// A second argument of any value flips the sign. ("3") sets 3 and ("3", "x") sets -3;
			// the second argument's content is never read.
			if (paras.Length > 1)
			{
				coeff = -1;
			}
			core.Enemy.skill = coeff * float.Parse (paras[0].ToString ());
			return true;
		}
		#endregion
	}
}
