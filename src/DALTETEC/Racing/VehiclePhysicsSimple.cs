using UnityEngine;
using DALTETEC.Math;

namespace DALTETEC.Racing
{
	/// <summary>
	/// The simple vehicle model that VehiclesManager and BrakingInputs look for on a car without
	/// VehiclePhysics; no car here carries one.
	/// </summary>
	public class VehiclePhysicsSimple : MonoBehaviour, IVehiclePhysics
	{
		public DALTETECVector3 Velocity
		{
			get { return rigidbody.velocity; }
		}
	}
}
