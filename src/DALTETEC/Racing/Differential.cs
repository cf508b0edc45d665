namespace DALTETEC.Racing
{
	/// <summary>
	/// Final drive between the gearbox and the driven axle.
	/// </summary>
	public class Differential
	{
		public float FinalDrive = 3.9f;
	}
}
