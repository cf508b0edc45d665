/*
 * A tree node with a name, a ConfsetType, a frame id and a value that starts at zero. Its child
 * list starts empty and grows through AddSubItem.
 */
using System.Collections.Generic;

namespace Classes {
	public class GarageCategory {
		public string name;
		public VehicleInfo.ConfsetType type;
		public int frameid;
		public List<GarageCategory> subItems;
		public int value;
		
		public GarageCategory(string _name, VehicleInfo.ConfsetType _type, int _frameid) {
			name = _name;
			type = _type;
			frameid = _frameid;
					
			subItems = new List<GarageCategory>();
			
			value = 0;
		}
		
		public void AddSubItem(GarageCategory subItem) {
			subItems.Add(subItem);
		}
	}
}
