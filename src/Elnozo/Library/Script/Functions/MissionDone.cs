/*
 * Script function that returns true only when the proposal manager reports every mission id passed
 * as an argument as done. With no arguments it returns true.
 */
using System;
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	/// <summary>
	/// The function of MissionDone.
	/// </summary>
	public class MissionDone : IFunction 
	{
		#region Constructors

		public MissionDone ()
		{
		}

		#endregion

		#region IFunction Members

		public string Name 
        {
            get { return "MissionDone"; }
        }

        public Type ReturnType
        {
            get { return typeof(bool); }
        }

        public object Execute(params object[] paras)
        {
			GameCore core = GameCore.Instance;
            bool ret = true;
            // The loop does not stop at the first unfinished mission, so MissionDone is queried
            // for every id. Each id is passed through ToString.
            for (int i = 0; i < paras.Length; i++)
            {
				if (!core.proposalManager.MissionDone (paras[i].ToString ()))
				{
					ret = false;
				}
            }
            return ret;
        }
        #endregion
    }
}
