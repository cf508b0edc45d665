/*
 * Script function that ignores its arguments and is true when the selected vehicle owns any decal
 * equipment from index 1 through _decalLevelMax - 1.
 */
using System;


namespace Elnozo.Library.Script.Functions {
    public class GenericDecalOwned : IFunction
    {
        public GenericDecalOwned()
        {
        }

        public string Name
        {
            get
            {
                return "GenericDecalOwned";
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

			bool res = false;
			
            // Index 0 is skipped, and the loop stops at the first owned entry. With _decalLevelMax
            // of 3 only entries 1 and 2 are checked, and 1 or less checks none and returns false.
            for( int i=1; i< gc.showRoom.selectedVehicle._decalLevelMax; ++i)
			{
                if (gc.showRoom.selectedVehicle._decalEquipments[i].owned)
				{
					res = true;
                    break;
				}
			}
					
            return res;
 
		}
        
  }
}
