/*
 * Two independent flags, owned and equipped, both false after construction.
 */
using UnityEngine;

namespace Classes {
	public class Equipment {
		public bool owned;

		public bool equipped;
		
		public Equipment() {}
	}
}
