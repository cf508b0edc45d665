/*
 * Handles a vehicle's ramp jump. OnRampEnter records entry speed in km/h and blocks gear shifting.
 * OnRampExit judges the launch and marks the jump start. FixedUpdate then holds the car upright in
 * the air and records the landing. A launch counts as good only when the entry speed reaches
 * Gameplay's wanted speed, and OnRestart clears the flags for another attempt.
 */
using UnityEngine;
using DALTETEC.Math;

public class FireRampEvents : MonoBehaviour
{
	
    protected Rigidbody rb;
    protected VehiclePhysics vehiclePhysics;

    protected Vector3 jumpPos;

    protected bool rampDone;
    protected bool landed;
    protected float landedTime = -1f;
    protected float jumpDist;

    protected float velOnRampEnter;
    protected float velOnRampExit;

    protected Vector3 rotOnLand;

    protected float lastTorque;
	protected float lastTorqueTimer = -1f;
	
	protected bool goodRamp = true;
	
	public float LandedTime
	{
		get
		{
			return landedTime;
		}
	}

    public bool Landed
    {
        get
        {
            return landed;
        }
        set
        {
            landed = value;
        }
    }

	public bool GoodRamp
	{
		get
		{
			return goodRamp;
		}
	}
	
	
	public bool RampDone
	{
		get
		{
			return rampDone;
		}
	}
	
	
    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        vehiclePhysics = GetComponent<VehiclePhysics>();

        rampDone = false;
	}

    void FixedUpdate()
    {
        if (!rampDone)
        {
            return;
        }
		
		bool inFreeTorqueRegion = false;
        // Below this height the car counts as down. The landing is recorded once, with jump
        // distance measured along z only, and the stabilising torques stop.
        if (rb.position.y < 2.2f)
        {
            inFreeTorqueRegion = true;
            if (!landed)
            {
                landed = true;
                landedTime = TimeManager.Instance.MasterSource.TotalTime;
                Vector3 dist = rb.position - jumpPos;
                dist.x = 0f;
                dist.y = 0f;
                jumpDist = dist.magnitude;

                rotOnLand = transform.right;
				
				if (Gameplay.Instance.RallentyOn)
				{
					Gameplay.Instance.StartRallenty(1.0f, 0.25f);
				}
			}
		}

        if (!inFreeTorqueRegion)
        {
			float kP = 15f;
			float kD = 0.9f;
			float maxDevAngle = 40f;

			// Read once, so each damping step below uses the spin from before any torque in this
			// step.
			DALTETECVector3 angularVelocity = rigidbody.angularVelocity;
			DALTETECVector3 cp;
			float deviationAngle;
	
			{
	        	DALTETECVector3 forward = transform.forward;
		        forward.y = 0f;
	        	deviationAngle = Vector3.Angle(forward, DALTETECVector3.forward);
				cp = Vector3.Cross(forward, DALTETECVector3.forward);
				cp.Normalize();

				rb.AddTorque(kP*deviationAngle*cp, ForceMode.Force);
				// The first torque pushes back in proportion to the error in degrees. The second
				// cancels most of the spin about that axis, for example 0.1 raised to a 0.02 s
				// step is about 0.955 of it.
				rb.AddTorque(-DALTETECVector3.Dot(angularVelocity, cp)*DALTETECMath.Pow(1f-kD, Time.fixedDeltaTime)*cp, ForceMode.VelocityChange);
			}
			
			{
	        	DALTETECVector3 up = transform.up;
		        up.x = 0f;
				up.Normalize();
	        	deviationAngle = Vector3.Angle(up, DALTETECVector3.up);
				cp = Vector3.Cross(up, DALTETECVector3.up);
				cp.Normalize();

				rb.AddTorque(kP*deviationAngle*cp, ForceMode.Force);
				rb.AddTorque(-DALTETECVector3.Dot(angularVelocity, cp)*DALTETECMath.Pow(1f-kD, Time.fixedDeltaTime)*cp, ForceMode.VelocityChange);
			}
			
			{
				// Roll is left free within 40 degrees so the player can tilt, and is corrected
				// only past that.
				DALTETECVector3 right = transform.right;
		        right.z = 0f;
				deviationAngle = Vector3.Angle(right, DALTETECVector3.right);
				if (deviationAngle > maxDevAngle)
				{
					cp = Vector3.Cross(right, DALTETECVector3.right);
					cp.Normalize();

					rb.AddTorque(deviationAngle*kP*cp, ForceMode.Force);
					rb.AddTorque(-DALTETECVector3.Dot(angularVelocity, cp)*DALTETECMath.Pow(1f-kD, Time.fixedDeltaTime)*cp, ForceMode.VelocityChange);
				}
			}
			
			float rot = 0.0f;

			rot = -Input.acceleration.x;

			// Vector3.Angle is unsigned, so the cross product's z gives the roll direction. Tilt
			// input that would push roll further past 40 degrees is then dropped.
			DALTETECVector3 cp2 = Vector3.Cross((DALTETECVector3)transform.right, DALTETECVector3.right);
			if (cp2.z < 0)
			{
				deviationAngle = -deviationAngle;
			}
			
			if (rot > 0f && deviationAngle <= -maxDevAngle)
			{
				rot = 0f;
			}
			if (rot < 0f && deviationAngle >= maxDevAngle)
			{
				rot = 0f;
			}
				
			// cp is the roll axis only when the roll correction ran; otherwise it is still the
			// pitch axis. A spin of 1 along it gives 1.0, and no spin gives 0.75.
			float rotFactor = 0.75f + 0.25f * DALTETECVector3.Dot(angularVelocity, cp);
	
	        rb.AddTorque(DALTETECVector3.forward * rot * 650.0f * rotFactor, ForceMode.Force);
		}
     }

	
		
    public void OnRampEnter()
    {
        rampDone = false;
		
		velOnRampEnter = vehiclePhysics.Speed * VehicleUtils.ToKmh;
		
        // shifting block..
        gameObject.GetComponent<VehicleController>().ShiftEvaluationEnabled = false;
		
		HotRodInterface.Instance.OnRamp();
    }

    public void OnRampExit()
    {
        rampDone = true;

        landed = false;
        landedTime = -1f;
        jumpPos = rb.position;
		
		velOnRampExit = vehiclePhysics.Speed * VehicleUtils.ToKmh;
		
		float velDiff = Gameplay.Instance.fireRingWantedPlayerVel - velOnRampEnter;
		goodRamp = false;
		// velDiff is zero or below when entry speed reached the wanted speed. Only then does slow
		// motion start and the velocity get replaced by a fixed arc.
		if (velDiff <= 0f)
		{
			Gameplay.Instance.StartRallenty(0.4f, 1f);
			
			goodRamp = true;
			rigidbody.velocity = new Vector3(0f, 12.5f, 52f);
		}
        
		GameCamera.Instance.GetComponent<FollowVehicleBack>().StartOffsetInterpolation(new Vector3(0f, 2.85f, -7f), new Vector3(0f, 1.5f, 0.1f), 2f, true);
    }

	public void OnRestart()
    {
		rampDone = false;

        landed = false;
        landedTime = -1f;
		
		goodRamp = true;
	}
}
