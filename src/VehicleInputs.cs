using UnityEngine;

/// <summary>
/// Driver commands read by VehiclePhysics each physics step: Throttle in -1..1 (below 0 brakes), Steering
/// in -1..1 (positive turns right) and Handbrake. The base keeps what is set from outside (the race
/// logic and GameVehicleAI); subclasses may read a device in UpdateInputs, which runs only while enabled.
/// </summary>
public class VehicleInputs : MonoBehaviour
{
	protected float inputThrottle;
	protected float inputSteering;

	public bool Handbrake;

	public virtual float Throttle
	{
		get { return inputThrottle; }
		set { inputThrottle = value; }
	}

	public virtual float Steering
	{
		get { return inputSteering; }
		set { inputSteering = value; }
	}

	public virtual void UpdateInputs()
	{
	}
}
