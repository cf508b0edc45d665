/*
 * Script function that ignores its arguments and is true when the show room's selected vehicle has
 * a _decalLevel above zero. A level of 0 gives false and 2 gives true.
 */
using System;


namespace Elnozo.Library.Script.Functions {
    public class GenericDecalEquipped : IFunction
    {
        public GenericDecalEquipped()
        {
        }

        public string Name
        {
            get
            {
                return "GenericDecalEquipped";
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

            bool res = gc.showRoom.selectedVehicle._decalLevel > 0;

            return res;
 
		}
        
  }
}
