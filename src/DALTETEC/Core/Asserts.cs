using UnityEngine;

namespace DALTETEC.Core
{
	/// <summary>
	/// Debug checks: a failed assert is logged as an error and the caller carries on.
	/// </summary>
	public static class Asserts
	{
		public static void Assert(bool condition)
		{
			Assert(condition, "Assertion failed");
		}

		public static void Assert(bool condition, string message)
		{
			if (!condition)
				Debug.LogError(message);
		}
	}
}
