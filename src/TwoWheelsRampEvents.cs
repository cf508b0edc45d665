/*
 * Runs the two-wheel stunt by steering the vehicle's rigidbody directly. OnRampEnter freezes
 * rotation, stops collisions with objects tagged Ground and starts the tilt toward a wanted 40
 * degrees; OnRampExit restarts the tilt timer off the ramp and shows prompts. While on two wheels,
 * FixedUpdate blends the roll angle from tilt input and alternating random noise, sets rotation
 * and height itself, and measures distance. EndTwoWheels ends it when the roll leaves 6 to 86
 * degrees or the race ends, restoring physics and sending OnEndTwoWheels.
 */
using UnityEngine;
using DALTETEC.Math;

public class TwoWheelsRampEvents : MonoBehaviour
{
    protected Rigidbody rb;
    protected VehiclePhysics vehiclePhysics;
	
	public bool twoWheelsOn = false;
	protected Vector3 twoWheelsStartPos = Vector3.zero;
	protected float twoWheelsDist = 0.0f;
	/// <summary>
	/// Time of the latest StartTwoWheels; it drives the 0.35 s grace period and the four-second
	/// input ramp-up.
	/// </summary>
	protected float twoWheelsStartTimer = -1.0f;
	protected float twoWheelsEndTime = -1.0f;
	public bool twoWheelsGood = false;
	public bool twoWheelsStarted = false;
	
	public bool rampDone = false;
	protected float wantedAngle = 0.0f;
	protected float actualAngle = 0.0f;
	protected float deltaAngle = 0.0f;
	
	protected string debugStr = string.Empty;

	protected bool onRamp = false;
	
	protected Vector3 eulerAngles;
	protected Quaternion vehicleRotation;

    protected bool initialized = false;
    protected float wheelRadius = 0f;
    protected float wheelPosX = 0f;
    protected GameObject[] grounds;

    protected float vehiclePosY = 0f;
    /// <summary>
    /// Height offset that sinks while airborne and climbs back, never above 0, on the ground.
    /// </summary>
    protected float vehiclePosYCorrector = 0f;
	
	protected float noiseInput = 0f;
	protected float noiseInputTime = 0.0f;
	protected bool noiseHigh = false;
	protected float prevInput = 0f;
	
	/// <summary>
	/// True only after the ramp has been left and before the stunt ends.
	/// </summary>
	public bool IsTwoWheelsOn()
	{
		return rampDone && twoWheelsOn;
	}
	
	public float GetTwoWheelsDist()
	{
		return twoWheelsDist;
	}

    /// <summary>
    /// Maps distance to a score in bands, linear inside each: 200 gives 0.6 + 50 × 0.1 / 150 ≈
    /// 0.633. Values jump at band edges, e.g. 0.1 at 25 then just over 0.2, and anything above 500
    /// gives 1.
    /// </summary>
    public float ControlEvaluation()
    {
        float p = 0.0f;
        if (twoWheelsDist > 500)
        {
            p = 1;
        }
        else if (twoWheelsDist > 300)
        {
            p = 0.8f + (twoWheelsDist - 300) * 0.1f / 200;
        }
        else if (twoWheelsDist > 150)
        {
            p = 0.6f + (twoWheelsDist - 150) * 0.1f / 150;
        }
        else if (twoWheelsDist > 50)
        {
            p = 0.4f + (twoWheelsDist - 50) * 0.1f / 100;
        }
        else if (twoWheelsDist > 25)
        {
            p = 0.2f + (twoWheelsDist - 25) * 0.1f / 25;
        }
        else
        {
            p = 0 + 0.1f * Mathf.Clamp01(twoWheelsDist / 25);
        }
        return p;
    }

	private float UpdateInputs()
	{
		debugStr = string.Empty;
		
		// get steering input
		float inputRot = 0.0f;
		inputRot = -UnityEngine.Input.acceleration.x; 

		float deadZone = 0.35f;
		// Shifts by the dead zone and rescales, so 0.675 maps to 0.5, then 1.5 after the ×3; the
		// result spans -3 to 3.
		inputRot = Mathf.Clamp((inputRot - deadZone) / (1 - deadZone), -1.0f, 1.0f); 
		
		inputRot *= 3;
		
		debugStr = "inputRot " + inputRot;
		
		return inputRot;
	}
	
	
	private void Awake()
	{
		rb = GetComponent<Rigidbody>();
		vehiclePhysics = GetComponent<VehiclePhysics>();
		twoWheelsOn = false;
		twoWheelsDist = 0.0f;
		twoWheelsGood = false;
		twoWheelsStarted = false;
		twoWheelsEndTime = -1.0f;
		rampDone = false;
		onRamp = false;
        grounds = GameObject.FindGameObjectsWithTag("Ground");
        initialized = false;
	}
	
	
	private void Update()
	{
        // Caches wheel geometry once, the first frame the physics reports itself initialized;
        // FixedUpdate's height formula uses these values.
        if (!initialized && vehiclePhysics.Initialized)
        {
            initialized = true;
            wheelRadius = vehiclePhysics.Tyres[0].Radius;
            wheelPosX = rb.transform.InverseTransformPoint(vehiclePhysics.GetWheelPosition(3)).x;
        }
	}
	
	
	private void FixedUpdate()
	{
		if (!twoWheelsOn)
		{
			// After the stunt, once more than 1 s has passed since it ended, an airborne vehicle
			// gets an extra downward force each step.
			if (twoWheelsStarted)
			{
				if (TimeManager.Instance.MasterSource.TotalTime - twoWheelsEndTime > 1.0f)
				{
                    if (!vehiclePhysics.IsOnGround)
                    {
                        rb.AddForce(-Vector3.up * Time.fixedDeltaTime * 1000.0f);
                    }
				}
			}
			return;
		}

        float dt = Time.fixedDeltaTime;
        // Above 2.2 units the step is skipped, leaving rotation and height untouched.
        if (rb.position.y > 2.2f)
        {
            return;
        }

		if (twoWheelsStarted)
		{
			// Beyond 0.3 from x = 0 the vehicle is pushed back with a force growing with the
			// offset, and its sideways speed is cut by 1 − 0.2^dt each step, about 3% at dt 0.02.
			if (Mathf.Abs(rb.position.x) > 0.3f)
			{
				Vector3 sideDir = Vector3.right * Mathf.Sign(-rb.position.x);
                Vector3 v = Mathf.Abs(rb.position.x) * 300000.0f * dt * sideDir;
				rb.AddForce(v);
                rb.AddForce(-DALTETECVector3.Dot((DALTETECVector3)rb.velocity, (DALTETECVector3)sideDir) * (1 - DALTETECMath.Pow(0.19999999f, Time.fixedDeltaTime)) * sideDir, ForceMode.VelocityChange);
			}

			if (!onRamp)
			{
				// Distance is a straight line from the last start position, which OnRampExit
				// resets, so ramp travel never counts.
				twoWheelsDist = (twoWheelsStartPos - rb.position).magnitude;
			}
		}

		float inputRot = UpdateInputs();

		if (onRamp)
		{
			inputRot = 0.0f;
		}
		
		// Rate of input change per second; changes of 10 or more per second suppress the noise
		// below.
		float inputDif = Mathf.Abs(inputRot - prevInput) / dt;
		prevInput = inputRot;

		Vector3 forward = transform.right;
		forward.y = 0.0f;
		forward.Normalize();
		// Roll is the angle between the local right axis and its flattened copy, 0 when level and
		// 90 when standing on its side.
		actualAngle = Vector3.Angle(forward, transform.right);

        float vel = TimeManager.Instance.MasterSource.TotalTime;
        // The end checks and noise are skipped for 0.35 s after each start and while on the ramp.
        if (vel - twoWheelsStartTimer > 0.35f && !onRamp)
		{
			if (actualAngle < 6 || actualAngle > 86)
			{
				EndTwoWheels(rb.position);
				if (actualAngle > 86)
				{
                    // Rolling past 86 degrees also broadcasts 10 damage through the parent's
                    // hierarchy.
                    var msg = new GameCore.DamageMsg(10.0f);
					gameObject.transform.parent.BroadcastMessage("ApplyDamage", msg);
				}
				return;
			}
            else if (vel > noiseInputTime)
			{
				// Noise pushes away from 45 degrees: below it the wanted angle is nudged down,
				// above it up.
				if (actualAngle < 45)
				{
					noiseInput = UnityEngine.Random.Range(-0.6f, -0.3f);
				}
				else
				{
					noiseInput = UnityEngine.Random.Range(0.3f, 0.6f);
				}
                // Alternates a doubled pulse held 0.25 s with a normal one held 0.75 s.
                if (noiseHigh) 
				{
                    noiseInputTime = vel + 0.25f;
					noiseInput *= 2;
				} 
				else 
				{
                    noiseInputTime = vel + 0.75f;
				}
				noiseHigh = !noiseHigh;
				if (onRamp)
				{
					noiseInput = 0.0f;
				}
			}
		}

        // Scales input from 0 at the start to full strength after 4 s.
        float p = (vel - twoWheelsStartTimer) * 0.25f;
		if (p > 1) p = 1;

		float dinput = 0;
		if (inputDif < 10)
		{
            dinput = noiseInput * dt * 50;
		}

        // With p 1, inputRot 1.5 and dt 0.02 the wanted angle gains 2.25 degrees before noise,
        // then is clamped to 0 to 90.
        wantedAngle = Mathf.Clamp(wantedAngle + p * (inputRot * dt * 75 + dinput), 0.0f, 90.0f);
		
		float deltaA = wantedAngle - actualAngle;
        // The correction toward the wanted angle changes by at most 225 degrees per second.
        deltaAngle = Mathf.MoveTowards(deltaAngle, deltaA, dt * 225);

		float finalA = actualAngle + deltaAngle;
		
		// On the ramp the wanted angle, 40 from StartTwoWheels, is used directly.
		if (onRamp)
		{
			deltaAngle = 0;
			finalA = wantedAngle;
		}

		Quaternion r = Quaternion.AngleAxis(finalA, Vector3.forward);

        // Rolls about the world forward axis, eased in at slerp rate 8 per second, and replaces
        // the rigidbody's rotation.
        vehicleRotation = Quaternion.Slerp(vehicleRotation, r, dt * 8);

        rb.rotation = vehicleRotation;

        // Target height is wheel radius plus 0.125, plus 0.7 × the wheel's side offset × sine of
        // the roll, plus the airborne correction.
        float wantedVehiclePosY = vehiclePosYCorrector + wheelRadius + 0.125f + 0.7f * wheelPosX * Mathf.Sin(Mathf.PI * vehicleRotation.eulerAngles.z / 180);

        if (!vehiclePhysics.IsOnGround)
        {
            vehiclePosYCorrector -= 0.35f * dt;
        }
        else
        {
            vehiclePosYCorrector += 0.35f * dt;
            if (vehiclePosYCorrector > 0)
            {
                vehiclePosYCorrector = 0;
            }
        }

        // Height moves toward the target by at most 2 units per second.
        vehiclePosY = Mathf.MoveTowards(vehiclePosY, wantedVehiclePosY, dt * 2);
        rb.position = new Vector3(rb.position.x, vehiclePosY, rb.position.z);
	}
	
	
	/// <summary>
	/// Called on both ramp entry and exit, so the exit restarts the grace period, the input ramp-up
	/// and the distance origin.
	/// </summary>
	protected void StartTwoWheels(float time, Vector3 pos)
	{
		twoWheelsOn = true;
		twoWheelsStartTimer = time;
		wantedAngle = 40.0f;
		twoWheelsStartPos = pos;
		actualAngle = 0.0f;
		twoWheelsStarted = true;
		
		deltaAngle = 0.0f;
		noiseInput = 0;
		noiseInputTime = time;
		prevInput = 0;
	}
	
	
	protected void EndTwoWheels(Vector3 pos, bool finished = false)
	{
		twoWheelsOn = false;
		// Lifts the body 0.35 and hands rotation and ground collisions back to the physics.
		rb.position = new Vector3(rb.position.x, rb.position.y + 0.35f, rb.position.z);
        rb.angularVelocity = Vector3.zero;
        vehiclePhysics.resetWheels();
        rb.constraints = RigidbodyConstraints.None;

        foreach (var go in this.grounds)
        {
            Physics.IgnoreCollision(rb.collider, go.GetComponent<BoxCollider>(), false);
        }

		Vector3 forward = transform.right;
		forward.y = 0.0f;
		forward.Normalize();
		
		// Horizontal axis perpendicular to the flattened right axis, used for the righting torque.
		Vector3 rightDir = Vector3.Cross(Vector3.up, forward);
		
		bool sendFinished = true;
		// A roll under 45 degrees, or an end forced by the race, counts as good and gets the
		// smaller torque; otherwise a larger torque, a camera shake and OnEndTwoWheels with false
		// unless finished.
		if (actualAngle < 45 || finished)
		{
			rb.AddTorque(5000 * rightDir);
			twoWheelsGood = true;
		}
		else
		{
			twoWheelsGood = false;

            rb.AddTorque(20000 * rightDir);
			GameCamera.Instance.StartShake(new GameCamera.ShakeData(
                TimeManager.Instance.MasterSource.TotalTime, 
                0.5f, 
                10,
				true));
			
            sendFinished = finished;
		}
		
		gameObject.SendMessage("OnEndTwoWheels", sendFinished, SendMessageOptions.DontRequireReceiver);

        // Starts the 1 s delay before FixedUpdate's downward push.
        twoWheelsEndTime = TimeManager.Instance.MasterSource.TotalTime;
	}
	
	
	public void OnRampEnter()
	{
		HotRodInterface.Instance.OnRamp();
		
		onRamp = true;
        // Captures rotation here, and height below, so the slerp and MoveTowards in FixedUpdate
        // start from the vehicle's current pose.
        vehicleRotation = rb.rotation;
        rb.constraints = RigidbodyConstraints.FreezeRotation;

        foreach (var go in this.grounds)
        {
            Physics.IgnoreCollision(rb.collider, go.GetComponent<BoxCollider>(), true);
        }

        vehiclePosY = rb.position.y;
        vehiclePosYCorrector = 0;
		
        StartTwoWheels(TimeManager.Instance.MasterSource.TotalTime, rb.position);
	}
	
	
	public void OnRampExit()
	{
		onRamp = false;
		// Setting rampDone lets IsTwoWheelsOn report true from here on.
		rampDone = true;
		StartTwoWheels(TimeManager.Instance.MasterSource.TotalTime, rb.position);
		
		gameObject.SendMessage("OnTwoWheel", SendMessageOptions.DontRequireReceiver);
		
        if (GameCore.Instance._tutorialSpecialTwoWheels)
        {
            HotRodInterface.Instance.TutorialSpecialTwoWheels();
        }
        else
        {
			bool flag = true;
			if (flag) {
    			HotRodInterface.Instance.CreateFlyier(new HotRodInterface.Flyier(
    				HotRodInterface.Flyier.FlyierType.Big, 
    				Localizations.Instance.getString("tilt_to_balance"),
    				HotRodInterface.Flyier.FlyerColors.White, 
    				HotRodInterface.Flyier.FlyerPosition.High));
			}
			
    		Gameplay.Instance.StartRallenty(0.25f, 0);
    		Gameplay.Instance.StartRallenty(1.0f, 1.0f);
        }
	}
	
	
	public void OnRestart()
	{
		twoWheelsOn = false;
		twoWheelsDist = 0.0f;
        twoWheelsEndTime = -1.0f;
		twoWheelsGood = false;
		twoWheelsStarted = false;
		rampDone = false;
		onRamp = false;
	}

	
	public void OnEndRace()
	{
		// Ends an active stunt as finished, which always takes the good branch.
		if (twoWheelsOn)
		{
			EndTwoWheels(rb.position, true);
		}
	}
}
