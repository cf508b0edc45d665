namespace DALTETEC.Math
{
	/// <summary>
	/// Float maths in one place, so the game code does not mix double and float calls.
	/// </summary>
	public static class DALTETECMath
	{
		public const float PI = 3.14159265f;
		public const float Epsilon = 1e-5f;
		public const float SqrEpsilon = Epsilon * Epsilon;

		public static float Min(float a, float b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static float Abs(float a) { return a < 0f ? -a : a; }
		public static float Pow(float a, float b) { return (float)System.Math.Pow(a, b); }
		public static float Floor(float a) { return (float)System.Math.Floor(a); }
		public static float Sin(float a) { return (float)System.Math.Sin(a); }
		public static float Cos(float a) { return (float)System.Math.Cos(a); }
		public static float Atan2(float y, float x) { return (float)System.Math.Atan2(y, x); }
		public static float Sqrt(float a) { return (float)System.Math.Sqrt(a); }

		/// <summary>
		/// Fractional part, always in [0, 1): Frac(-0.25) is 0.75.
		/// </summary>
		public static float Frac(float a) { return a - Floor(a); }
	}
}
