/*
 * Script function named IF that returns true for any arguments. It reads none of them and touches
 * no game state, so used as a condition it always passes.
 */
using System;
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	/// <summary>
	/// The function of IF.
	/// </summary>
	public class IF : IFunction 
	{
		#region Constructors

		public IF ()
		{
		}

		#endregion

		#region IFunction Members

		public string Name 
        {
            get { return "IF"; }
        }

        public Type ReturnType
        {
            get { return typeof(bool); }
        }

        public object Execute(params object[] paras)
        {
            return true;
        }

        #endregion
    }
}
