namespace DALTETEC.Core
{
	/// <summary>
	/// Closed range [min, max].
	/// </summary>
	public struct Interval<T>
	{
		public T min;
		public T max;

		public static Interval<T> Create(T min, T max)
		{
			Interval<T> i;
			i.min = min;
			i.max = max;
			return i;
		}
	}
}
