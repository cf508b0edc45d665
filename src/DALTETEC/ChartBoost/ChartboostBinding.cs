/*
 * A static showInterstitial with an empty body, so every call does nothing.
 */
using UnityEngine;

namespace DALTETEC.ChartBoost {
	public class ChartboostBinding {
		public static void showInterstitial() {
		
		}
	}
}
