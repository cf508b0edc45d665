namespace DALTETEC.Math
{
	/// <summary>
	/// Quadratic easing curves: t runs from 0 to d, the result from b to b + c.
	/// </summary>
	public static class DALTETECEasing
	{
		public static float EaseInQuad(float t, float b, float c, float d)
		{
			t /= d;
			return c * t * t + b;
		}

		public static float EaseOutQuad(float t, float b, float c, float d)
		{
			t /= d;
			return -c * t * (t - 2f) + b;
		}

		public static float EaseInOutQuad(float t, float b, float c, float d)
		{
			t /= d * 0.5f;
			if (t < 1f)
				return c * 0.5f * t * t + b;
			t -= 1f;
			return -c * 0.5f * (t * (t - 2f) - 1f) + b;
		}
	}
}
