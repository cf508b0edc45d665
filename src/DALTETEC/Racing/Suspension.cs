namespace DALTETEC.Racing
{
	/// <summary>
	/// Suspension of one wheel: DisplacementPerc 0 is fully extended, 1 fully compressed, over Travel metres.
	/// </summary>
	public class Suspension
	{
		public float DisplacementPerc = 0.5f;
		public float Travel = 0.2f;
	}
}
