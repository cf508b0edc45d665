/*
 * Script function that reports whether the show room's selected vehicle id equals the first
 * argument, ignoring case through ToUpper on both sides. For example "gt1" matches the id "GT1",
 * and later arguments are ignored.
 */
using System;


namespace Elnozo.Library.Script.Functions {
    public class CurrentCar : IFunction
    {
        public CurrentCar()
        {
        }

        public string Name
        {
            get
            {
                return "CurrentCar";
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
         
            GameCore gc = GameCore.Instance;

            return gc.showRoom.selectedVehicle.id.ToUpper().Equals( paras[0].ToString().ToUpper());
            
        }
  }
}
