using UnityEngine;
using DALTETEC.Math;
using DALTETEC.Racing;

/// <summary>
/// Finds the vehicle model on a car's game object, for the cameras.
/// </summary>
public class VehiclesManager
{
	protected static VehiclesManager instance;

	public static VehiclesManager Instance
	{
		get
		{
			if (instance == null)
				instance = new VehiclesManager();
			return instance;
		}
	}

	public bool HasVehicle(GameObject vehicle)
	{
		return vehicle != null && GetVehicleInterface(vehicle) != null;
	}

	public IVehiclePhysics GetVehicleInterface(GameObject vehicle)
	{
		VehiclePhysics physics = vehicle.GetComponent<VehiclePhysics>();
		if (physics != null)
			return physics;
		VehiclePhysicsSimple simple = vehicle.GetComponent<VehiclePhysicsSimple>();
		return simple != null ? simple : null;
	}

	/// <summary>
	/// World position of a wheel (0 front left, 1 front right, 2 rear left, 3 rear right); the car's
	/// own position for a car without VehiclePhysics.
	/// </summary>
	public DALTETECVector3 GetWheelWorldPosition(GameObject vehicle, int wheel)
	{
		VehiclePhysics physics = vehicle.GetComponent<VehiclePhysics>();
		return physics != null ? physics.GetWheelPosition(wheel) : vehicle.transform.position;
	}
}
