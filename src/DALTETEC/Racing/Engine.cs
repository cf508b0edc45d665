using UnityEngine;

namespace DALTETEC.Racing
{
	/// <summary>
	/// Engine of the simplified vehicle model: an RPM between RPMStart (idle) and RPMLimit (cut-off) and a
	/// torque curve that rises from idle to its peak at 70% of RPMLimit and falls off after it.
	/// </summary>
	public class Engine
	{
		public float RPMStart = 1000.0f;
		public float RPMRedline = 7000.0f;
		public float RPMLimit = 8000.0f;
		/// <summary>Peak torque in Nm before TorqueCoeff.</summary>
		public float MaxTorque = 450.0f;
		/// <summary>Scales the whole curve (the vehicle's power upgrades).</summary>
		public float TorqueCoeff = 1.0f;
		/// <summary>Pedal as read in the last physics step: 0..1 throttle, below 0 brake.</summary>
		public float Throttle;

		protected float rpm;

		public float RPM
		{
			get { return rpm; }
		}

		public void SetRPM(float value)
		{
			rpm = Mathf.Clamp(value, 0.0f, RPMLimit);
		}

		/// <summary>
		/// Full-throttle torque in Nm at the given RPM; nothing at or past the cut-off.
		/// </summary>
		public float GetTorque(float atRpm)
		{
			if (atRpm >= RPMLimit)
				return 0.0f;
			float t = atRpm / RPMLimit;
			float curve = t < 0.7f ? Mathf.Lerp(0.55f, 1.0f, t / 0.7f) : Mathf.Lerp(1.0f, 0.8f, (t - 0.7f) / 0.3f);
			return MaxTorque * TorqueCoeff * curve;
		}
	}
}
