/*
 * Script action that sets the enemy's antisurpass flag from the first argument and returns true.
 * bool.Parse accepts only "true" or "false" in any letter case, so text such as "1" throws.
 */
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	public class SetAntiSurpass : IFunction 
	{
		#region Constructors
		public SetAntiSurpass ()
		{
		
		}
		#endregion

		#region IFunction implementation
		public string Name
		{
			get
			{
				return "SetAntiSurpass";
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
			core.Enemy.antisurpass = bool.Parse (paras[0].ToString ());
			return true;
		}
		#endregion
	}
}
