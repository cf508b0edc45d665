/*
 * Script function that returns true when the game's money is at least the integer in the first
 * argument, for example 500 or more for "500".
 */
using System;
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	/// <summary>
	/// The function of HasMoney.
	/// </summary>
	public class HasMoney : IFunction 
	{
		#region Constructors

		public HasMoney ()
		{
		}

		#endregion

		#region IFunction Members

		public string Name 
        {
            get { return "HasMoney"; }
        }

        public Type ReturnType
        {
            get { return typeof(bool); }
        }

        public object Execute(params object[] paras)
        {
			// The limit is parsed from ToString, so a boxed int and a numeric string both work.
			// Other text throws before the comparison.
			int moneyLimit = int.Parse (paras[0].ToString ());
			if (GameCore.Instance.Money >= moneyLimit)
			{
				return true;
			}
			return false;
        }
        #endregion
    }
}
