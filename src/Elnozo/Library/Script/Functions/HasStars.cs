/*
 * Script function that returns true when the game's star count is at least the integer in the
 * first argument, for example 3 or more for "3".
 */
using System;
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	/// <summary>
	/// The function of HasStars.
	/// </summary>
	public class HasStars : IFunction 
	{
		#region Constructors

		public HasStars ()
		{
		}

		#endregion

		#region IFunction Members

		public string Name
		{
			get { return "HasStars"; }
        }

        public Type ReturnType
        {
            get { return typeof(bool); }
        }

        public object Execute(params object[] paras)
        {
			// A non-integer argument such as "2.5" makes int.Parse throw a FormatException.
			int starLimit = int.Parse (paras[0].ToString ());
			if (GameCore.Instance.Stars >= starLimit)
			{
				return true;
			}
			return false;
        }
        #endregion
        
    }
}
