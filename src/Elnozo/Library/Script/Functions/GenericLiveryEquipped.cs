/*
 * Script function that ignores its arguments and is true when the show room's selected vehicle has
 * a _liveryLevel above zero. A level of 0 gives false and 1 gives true.
 */
using System;


namespace Elnozo.Library.Script.Functions {
    public class GenericLiveryEquipped : IFunction
    {
        public GenericLiveryEquipped()
        {
        }

        public string Name
        {
            get
            {
                return "GenericLiveryEquipped";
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

            bool res = gc.showRoom.selectedVehicle._liveryLevel > 0;

            return res;
 
		}
        
  }
}
