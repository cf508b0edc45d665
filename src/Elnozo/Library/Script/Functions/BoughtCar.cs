/*
 * Script function that returns true only when every argument, taken as text, is the id of a show
 * room vehicle the player owns.
 */
using System;


namespace Elnozo.Library.Script.Functions {
    /// <summary>
    ///   Has player bought a specified car?
    /// </summary>
    public class BoughtCar : IFunction
    {
        public BoughtCar()
        {
        }

        public string Name
        {
            get
            {
                return "BoughtCar";
            }
        }

        public Type ReturnType
        {
            get
            {
                return typeof(bool);
            }
        }

        public object Execute(params object[] paras)
        {
         
            bool res = true;

            // Every id is checked with no early exit, and an empty argument list returns true. An
            // id that GetVehicleInfo cannot resolve, or one not owned, makes the result false:
            // ("A","B") with B unowned gives false.
            for (int i = 0; i < paras.Length; ++i)
            {
                string id = paras[i].ToString();
                GameCore gc = GameCore.Instance;
                Classes.VehicleInfo info = gc.showRoom.GetVehicleInfo(id);
                if (info == null)
                {
                    res = false;
                }
                else if( !info.owned) { 
                   res = false;
                }
            }
            return res;
        }
  }
}
