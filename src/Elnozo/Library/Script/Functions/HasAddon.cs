/*
 * Script function that tests whether the selected showroom vehicle has reached a given upgrade
 * level for one named part. Its single argument is a part name followed directly by a level
 * number. The prefix chooses which level field of the vehicle is compared, and the rest of the
 * text is parsed as the required level.
 */
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	public class HasAddon : IFunction 
	{
		#region Constructors
		public HasAddon ()
		{
			
		}
		#endregion

		#region IFunction implementation
		public string Name
		{
			get
			{
				return "HasAddon";
			}
		}
		
		public System.Type ReturnType
		{
			get
			{
				return typeof(bool);
			}
		}
		
		public object Execute (params object[] paras)
		{
			// Upper-casing makes the part prefix case-insensitive, so "engine2" and "ENGINE2"
			// behave the same.
			string addon = paras[0].ToString ().ToUpper ();
			
			GameCore core = GameCore.Instance;
			string str_level = "0";
			bool ret = false;
			if (addon.StartsWith ("ENGINE"))
			{
				// Each Substring skips exactly the length of its prefix, here 6 for ENGINE.
				// "ENGINE3" yields "3" and returns true when _engineLevel is 3 or more. Nothing or
				// non-digits after the prefix makes int.Parse throw a FormatException.
				str_level = addon.Substring (6);
				ret = int.Parse (str_level) <= core.showRoom.selectedVehicle._engineLevel;
			}
			else if (addon.StartsWith ("GEARBOX"))
			{
				str_level = addon.Substring (7);
				ret = int.Parse (str_level) <= core.showRoom.selectedVehicle._gearboxLevel;
			}
			else if (addon.StartsWith ("SUSPENSION"))
			{
				str_level = addon.Substring (10);
				ret = int.Parse (str_level) <= core.showRoom.selectedVehicle._suspensionLevel;
			}
			else if (addon.StartsWith ("BUMPERS"))
			{
				str_level = addon.Substring (7);
				ret = int.Parse (str_level) <= core.showRoom.selectedVehicle._bumpersLevel;
			}
			else if (addon.StartsWith ("WHEELS"))
			{
				str_level = addon.Substring (6);
				ret = int.Parse (str_level) <= core.showRoom.selectedVehicle._wheelsLevel;
			}
			else if (addon.StartsWith ("AIRSCOOP"))
			{
				str_level = addon.Substring (8);
				ret = int.Parse (str_level) <= core.showRoom.selectedVehicle._airscoopLevel;
			}
			else if (addon.StartsWith ("WINGS"))
			{
				str_level = addon.Substring (5);
				ret = int.Parse (str_level) <= core.showRoom.selectedVehicle._wingsLevel;
			}
			else if (addon.StartsWith ("BODYWORK"))
			{
				str_level = addon.Substring (8);
				ret = int.Parse (str_level) <= core.showRoom.selectedVehicle._bodyWorkLevel;
			}
			else if (addon.StartsWith ("TYRES"))
			{
				str_level = addon.Substring (5);
				ret = int.Parse (str_level) <= core.showRoom.selectedVehicle._tyresLevel;
			}
			else if (addon.StartsWith ("NITRO"))
			{
				str_level = addon.Substring (5);
				ret = int.Parse (str_level) <= core.showRoom.selectedVehicle._nitroLevel;
			}
			else if (addon.StartsWith ("STRENGTH_CONSUMABLE"))
			{
				// The prefix STRENGTH_CONSUMABLE is 19 characters long, so "STRENGTH_CONSUMABLE2"
				// compares 2 with _strengthConsumableLevel.
				str_level = addon.Substring (19);
				ret = int.Parse (str_level) <= core.showRoom.selectedVehicle._strengthConsumableLevel;
			}
			else if (addon.StartsWith ("LIVERY"))
			{
				str_level = addon.Substring (6);
				ret = int.Parse (str_level) <= core.showRoom.selectedVehicle._liveryLevel;
			}
			else if (addon.StartsWith ("DECAL"))
			{
				str_level = addon.Substring (5);
				ret = int.Parse (str_level) <= core.showRoom.selectedVehicle._decalLevel;
			}
			else if (addon.StartsWith ("DASHBOARD"))
			{
				str_level = addon.Substring (9);
				ret = int.Parse (str_level) <= core.showRoom.selectedVehicle._dashBoardLevel;
			}
		
			// An argument that matches none of the prefixes leaves ret false, so an unknown part
			// name reports false rather than throwing.
			if (ret)
			{
				return true;
			}
			return false;
		}
		#endregion
	}
}
