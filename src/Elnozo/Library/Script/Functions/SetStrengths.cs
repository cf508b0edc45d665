/*
 * Script function registered under the name SetStrengths. Its Execute returns true without reading
 * its arguments or changing any game state.
 */
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	public class SetStrengths : IFunction 
	{
		#region Constructors
		public SetStrengths ()
		{
		
		}
		#endregion

		#region IFunction implementation
		public string Name
		{
			get
			{
				return "SetStrengths";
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
