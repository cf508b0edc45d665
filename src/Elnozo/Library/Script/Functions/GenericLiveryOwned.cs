/*
 * Reports, as a bool script function, whether the selected showroom vehicle owns any livery slot
 * other than index 0. Its arguments are ignored.
 */
using System;
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	/// <summary>
    /// 判断是否拥有任一非默认涂装
    /// </summary>
	public class GenericLiveryOwned : IFunction 
	{
		#region Constructors

		public GenericLiveryOwned ()
		{
		}

        #endregion

        #region IFunction Members

        public string Name 
        {
            get { return "GenericLiveryOwned"; }
        }

        public Type ReturnType
        {
            get { return typeof(bool); }
        }

        public object Execute(params object[] paras)
        {
            GameCore core = GameCore.Instance;
            bool ret = false;
            // Index 0 is skipped and the bound is exclusive, so a _liveryLevelMax of 4 checks
            // slots 1 to 3. A max of 1 or less returns false without reading the array.
            for (int i = 1; i < core.showRoom.selectedVehicle._liveryLevelMax; i++)
            {
                if (core.showRoom.selectedVehicle._liveryEquipments[i].owned)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        #endregion
    }
}
