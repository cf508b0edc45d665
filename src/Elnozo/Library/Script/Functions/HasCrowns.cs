/*
 * Script function that returns true when the game's crown count is at least the integer in the
 * first argument. A limit of 5 passes with 5 or more crowns.
 */
using System;
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	/// <summary>
	/// The function of HasCrowns.
	/// </summary>
	public class HasCrowns : IFunction
	{
		#region Constructors

		public HasCrowns ()
		{
		}

		#endregion

		#region IFunction Members

		public string Name
		{
			get
			{
				return "HasCrowns";
			}
		}

		public Type ReturnType
		{
			get
			{
				return typeof (bool);
			}
		}

		public object Execute (params object[] paras)
		{
			// int.Parse reads the argument's string form and throws when that is not a whole
			// number. An empty argument list throws before any comparison.
			int crownsLimit = int.Parse (paras[0].ToString ());
			if (GameCore.Instance.Crowns >= crownsLimit)
			{
				return true;
			}
			return false;
		}
		#endregion
	}
}
