/*
 * Holds throttle and steering as plain values set from outside; UpdateInputs does nothing, so only
 * the setters and Reset, which zeroes both, change them. Awake finds the physics and track data
 * and takes the enabled state from enableAtStart; SetEnabled and OnRestart change it later.
 */
using UnityEngine;
using DALTETEC.Racing;
using DALTETEC.Math;

public class BrakingInputs : VehicleInputs
{
    public bool			enableAtStart	= false;
    protected VehicleTrackData trackData;
    protected IVehiclePhysics vehiclePhysics;
	protected float throttle;
	protected float steering;
	
	#region Vehicle inputs
	public override float Throttle
	{
		get { return throttle; }
		set { throttle = value; }
	}
	
	public override float Steering
	{
		get { return steering; }
		set { steering = value; }
	}
	#endregion
	
	public void Reset()
	{
		throttle		= 0.0f;
		steering		= 0.0f;
	}


    public override void UpdateInputs()
	{
	}
	
	void Awake()
	{
        // Falls back to VehiclePhysicsSimple when no VehiclePhysics is on the object.
        vehiclePhysics = gameObject.GetComponent<VehiclePhysics>();
        if (vehiclePhysics == null)
        {
          vehiclePhysics = gameObject.GetComponent<VehiclePhysicsSimple>();
        }

        trackData = gameObject.GetComponent<VehicleTrackData>();
		enabled = enableAtStart;
	}
	
	public void SetEnabled(bool flag)
	{
		enabled = flag;
	}
	
	public void OnRestart()
	{
		enabled = false;
	}
}
