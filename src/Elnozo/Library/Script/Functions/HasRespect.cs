/*
 * Script function that returns true when the game's respect value is at least the integer in the
 * first argument, for example 20 or more for "20".
 */
using System;
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	/// <summary>
	/// The function of HasRespect.
	/// </summary>
	public class HasRespect : IFunction 
	{
		#region Constructors

		public HasRespect ()
		{
		}

		#endregion

		#region IFunction Members

		public string Name 
        {
            get { return "HasRespect"; }
        }

        public Type ReturnType
        {
            get { return typeof(bool); }
        }

        public object Execute(params object[] paras)
        {
			// The limit is parsed from ToString, so an int or a numeric string both work. A
			// missing argument throws an index exception.
			int respectLimit = int.Parse (paras[0].ToString ());
			if (GameCore.Instance.Respect >= respectLimit)
			{
				return true;
			}
			return false;
        }
        #endregion

    }
}
