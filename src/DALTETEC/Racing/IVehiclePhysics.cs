using DALTETEC.Math;

namespace DALTETEC.Racing
{
	/// <summary>
	/// What the cameras need from any vehicle model.
	/// </summary>
	public interface IVehiclePhysics
	{
		DALTETECVector3 Velocity { get; }
	}
}
