using UnityEngine;

namespace DALTETEC.Racing
{
	/// <summary>
	/// Gear ratios by gear number: 0 is neutral, 1..ForwardGears drive forward.
	/// </summary>
	public class GearBox
	{
		public float[] Ratios = { 0.0f, 3.0f, 2.0f, 1.5f, 1.2f, 1.0f };

		protected int currentGear;

		public int CurrentGear
		{
			get { return currentGear; }
		}

		public int ForwardGears
		{
			get { return Ratios.Length - 1; }
		}

		public void ChangeGear(int gear)
		{
			currentGear = Mathf.Clamp(gear, 0, ForwardGears);
		}

		public float GetGearRatio(int gear)
		{
			return gear > 0 && gear < Ratios.Length ? Ratios[gear] : 0.0f;
		}
	}
}
