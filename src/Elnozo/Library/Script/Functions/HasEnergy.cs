/*
 * Script function that returns true when the energy of the vehicle selected in the showroom is at
 * least the integer in the first argument.
 */
using System;
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	/// <summary>
	/// The function of HasEnergy.
	/// </summary>
	public class HasEnergy : IFunction 
	{
		#region Constructors

		public HasEnergy ()
		{
		}

		#endregion

		#region IFunction Members

		public string Name 
        {
            get { return "HasEnergy"; }
        }

        public Type ReturnType
        {
            get { return typeof(bool); }
        }

        public object Execute(params object[] paras)
        {
			int energyLimit = int.Parse (paras[0].ToString ());
			
			GameCore core = GameCore.Instance;
			
			// The comparison is inclusive, so a limit of 10 passes with exactly 10 energy.
			if (core.showRoom.selectedVehicle._energy >= energyLimit)
			{
				return true;
			}
			return false;
        }
        #endregion

    }
}
