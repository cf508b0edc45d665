namespace Elnozo.Library.Script
{
	/// <summary>
	/// Define the level of priority that a expression has.
	/// </summary>
	public enum ExpressionPriority : int
	{
		Comment=0,
		Command=1,
		Block=2,
		Normal=3,
		OperatorLow=4,
		OperatorIntermediate=5,
		OperatorHigh=6,
		AtomLow=7,
		AtomHigh=8
	}
}
