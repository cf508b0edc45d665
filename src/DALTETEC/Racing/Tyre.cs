using UnityEngine;

namespace DALTETEC.Racing
{
	/// <summary>
	/// A tyre: radius and three coefficient sets laid out like the magic formula's (index 0 shape, 1 load
	/// sensitivity, 2 peak factor). The simplified model reads only the peak friction from them.
	/// </summary>
	public class Tyre
	{
		public float Radius = 0.33f;
		public float[] longitudinalParams = { 1.65f, 0.0f, 1688.0f, 0.0f, 229.0f, 0.0f, 0.0f, 0.0f, -10.0f, 0.0f, 0.0f, 0.0f, 0.0f };
		public float[] lateralParams = { 1.8f, 0.0f, 1688.0f, 4140.0f, 6.03f, 0.0f, -0.36f, 1.0f, 0.0f, -0.006f, -0.032f, 0.0f, 0.0f, 0.0f, 0.0f };
		public float[] alignParams = { 2.07f, -6.49f, -21.85f, 0.42f, -5.64f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f };

		/// <summary>Peak longitudinal friction coefficient under a load in kN.</summary>
		public float LongitudinalGrip(float loadKN)
		{
			return Peak(longitudinalParams, loadKN);
		}

		/// <summary>Peak lateral friction coefficient under a load in kN.</summary>
		public float LateralGrip(float loadKN)
		{
			return Peak(lateralParams, loadKN);
		}

		static float Peak(float[] p, float loadKN)
		{
			if (p == null || p.Length < 3)
				return 1.0f;
			return Mathf.Max(0.0f, (p[1] * loadKN + p[2]) * 0.001f);
		}
	}
}
