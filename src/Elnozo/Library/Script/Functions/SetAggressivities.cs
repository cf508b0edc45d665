/*
 * Script function registered under the name SetAggressivities. Its Execute returns true without
 * reading its arguments or changing any game state.
 */
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	public class SetAggressivities : IFunction 
	{
		#region Constructors
		public SetAggressivities ()
		{
		
		}
		#endregion

		#region IFunction implementation
		public string Name
		{
			get
			{
				return "SetAggressivities";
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
			return true;
		}
		#endregion
	}
}
