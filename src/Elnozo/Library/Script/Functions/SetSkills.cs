/*
 * Script function registered under the name SetSkills. Its Execute returns true without reading
 * its arguments or changing game state.
 */
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	public class SetSkills : IFunction 
	{
		#region Constructors
		public SetSkills ()
		{
		
		}
		#endregion

		#region IFunction implementation
		public string Name
		{
			get
			{
				return "SetSkills";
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
