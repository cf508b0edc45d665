using UnityEngine;
using DALTETEC.Core;
using DALTETEC.Math;
using DALTETEC.Racing;

/// <summary>
/// A simplified vehicle model, not a tyre simulation. Each physics step it reads the car's VehicleInputs,
/// turns the engine RPM from wheel speed and gear (slipping the clutch above it, revving freely in
/// neutral), passes throttle torque through the gear ratio and final drive to the driven wheels, limits
/// that force by the tyres' longitudinal grip, adds brakes, handbrake, rolling resistance and air drag
/// (scaled by WingDragCoeff), removes sideways slip up to the tyres' lateral grip, steers by a yaw rate
/// from the steering angle, and writes the result into the car's Rigidbody velocity. The ground is the
/// flat plane at groundHeight, raised by any RampSurface under the car; the car's origin rides rideHeight
/// above it.
/// </summary>
public class VehiclePhysics : MonoBehaviour, IVehiclePhysics
{
	const float Gravity = 9.81f;
	const float RadPerSecToRPM = 60.0f / (2.0f * Mathf.PI);

	public Engine Engine = new Engine();
	public GearBox GearBox = new GearBox();
	/// <summary>0 front left, 1 front right, 2 rear left, 3 rear right.</summary>
	public Tyre[] Tyres = { new Tyre(), new Tyre(), new Tyre(), new Tyre() };
	/// <summary>By traction: 0 front, 1 rear, 2 all wheels.</summary>
	public Differential[] Differentials = { new Differential(), new Differential(), new Differential() };
	public Suspension[] Suspensions = { new Suspension(), new Suspension(), new Suspension(), new Suspension() };
	public VehicleUtils.Traction Traction = VehicleUtils.Traction.RearWheelDrive;

	public float mass = 1200.0f;
	/// <summary>Drag coefficient times frontal area, m².</summary>
	public float dragArea = 0.8f;
	public float rollingResistance = 0.015f;
	/// <summary>Deceleration at full brake, m/s², before the grip limit.</summary>
	public float brakeDeceleration = 9.0f;
	public float handbrakeDeceleration = 4.0f;
	public float maxSteerAngle = 30.0f;
	public float driveEfficiency = 0.9f;
	/// <summary>RPM per second: the clutch pulling the engine down to wheel speed, free revving, free fall.</summary>
	public float clutchRate = 2500.0f;
	public float revRate = 6000.0f;
	public float revDecay = 3000.0f;
	public float shiftTime = 0.25f;
	public float groundHeight = 0.0f;
	public float rideHeight = 0.5f;
	/// <summary>Wheel centres in the car's space, in Tyres order.</summary>
	public Vector3[] wheelPositions = { new Vector3(-0.8f, -0.17f, 1.35f), new Vector3(0.8f, -0.17f, 1.35f), new Vector3(-0.8f, -0.17f, -1.35f), new Vector3(0.8f, -0.17f, -1.35f) };

	/// <summary>Engine torque scale from the car's data and upgrades; applied by RefreshEngineTorqueCurve.</summary>
	public float XmlTorqueCoeff = 1.0f;
	public float Grip = 1.0f;
	public float WingDragCoeff = 1.0f;
	/// <summary>Extra share of engine torque while nitro burns.</summary>
	public float EngineNitroPower;
	public bool AutoShiftEnabled;
	public bool AutoShiftInNeuter;
	public bool AntispinEnabled;
	public bool enablePhysics = true;
	/// <summary>+1 asks for the next gear, -1 for the previous; acted on when it changes.</summary>
	public int inputGearChange;
	/// <summary>Camera state machine stepped after each physics step.</summary>
	public FiniteStateMachine cameraFSM;

	protected Transform[] wheelGraphics = new Transform[4];
	protected Bounds localBBox;
	protected VehicleInputs[] allInputs;
	protected int lastGearInput;
	protected float shiftTimer;
	protected float speed;
	protected float currentSpeed;
	protected bool onGround;
	protected bool initialized;

	/// <summary>Speed in m/s.</summary>
	public float Speed
	{
		get { return speed; }
	}

	/// <summary>Speed along the car's forward axis in m/s, negative backwards.</summary>
	public float CurrentSpeed
	{
		get { return currentSpeed; }
	}

	public bool IsOnGround
	{
		get { return onGround; }
	}

	public bool Initialized
	{
		get { return initialized; }
	}

	public Bounds LocalBBox
	{
		get { return localBBox; }
	}

	public DALTETECVector3 Velocity
	{
		get { return rigidbody.velocity; }
	}

	/// <summary>
	/// The inputs this car drives by: the last enabled VehicleInputs on it, else the first one.
	/// </summary>
	internal VehicleInputs Inputs
	{
		get
		{
			if (allInputs == null || allInputs.Length == 0)
				RefreshInputs();
			for (int i = allInputs.Length - 1; i >= 0; --i)
			{
				if (allInputs[i] != null && allInputs[i].enabled)
					return allInputs[i];
			}
			return allInputs.Length > 0 ? allInputs[0] : null;
		}
	}

	public bool wheelOnGround(int wheel)
	{
		return onGround;
	}

	public void RefreshInputs()
	{
		allInputs = GetComponents<VehicleInputs>();
	}

	public void ResetInputs()
	{
		VehicleInputs i = Inputs;
		if (i != null)
		{
			i.Throttle = 0.0f;
			i.Steering = 0.0f;
			i.Handbrake = false;
		}
		inputGearChange = 0;
		lastGearInput = 0;
		Engine.Throttle = 0.0f;
	}

	public void RefreshEngineTorqueCurve()
	{
		Engine.TorqueCoeff = XmlTorqueCoeff;
	}

	/// <summary>
	/// Stores a tyre's coefficient sets; the model takes peak grip from the longitudinal and lateral ones.
	/// </summary>
	public void RefreshTyreParams(int tyre, float[] longitudinal, float[] lateral, float[] align)
	{
		Tyres[tyre].longitudinalParams = longitudinal;
		Tyres[tyre].lateralParams = lateral;
		Tyres[tyre].alignParams = align;
	}

	/// <summary>
	/// Puts the gearbox in a gear; unless immediate, the drive is cut for shiftTime.
	/// </summary>
	public void ShiftGears(int gear, bool immediate)
	{
		GearBox.ChangeGear(gear);
		shiftTimer = immediate ? 0.0f : shiftTime;
	}

	/// <summary>
	/// RPM in a gear below which the gear under it would run at 80% of the redline.
	/// </summary>
	public int DownshiftPoint(int gear)
	{
		float lower = GearBox.GetGearRatio(gear - 1);
		if (lower <= 0.0f)
			return 0;
		return (int)(Engine.RPMRedline * 0.8f * GearBox.GetGearRatio(gear) / lower);
	}

	/// <summary>
	/// Ends any pitch up: the car is levelled about its heading.
	/// </summary>
	public void StopRearing()
	{
		Vector3 w = rigidbody.angularVelocity;
		rigidbody.angularVelocity = new Vector3(0.0f, w.y, 0.0f);
		rigidbody.rotation = Quaternion.Euler(0.0f, rigidbody.rotation.eulerAngles.y, 0.0f);
	}

	public void resetWheels()
	{
		foreach (Suspension s in Suspensions)
			s.DisplacementPerc = 0.5f;
		shiftTimer = 0.0f;
		ForceUpdateGraphics();
	}

	public Transform GetWheelGraphics(int wheel)
	{
		return wheelGraphics[wheel];
	}

	public void SetWheelGraphics(int wheel, Transform graphics)
	{
		wheelGraphics[wheel] = graphics;
	}

	public Vector3 GetWheelPosition(int wheel)
	{
		return transform.TransformPoint(wheelPositions[wheel] + SuspensionOffset(wheel));
	}

	/// <summary>
	/// Moves the wheel graphics to their wheel centres.
	/// </summary>
	public void ForceUpdateGraphics()
	{
		for (int i = 0; i < wheelGraphics.Length; ++i)
		{
			if (wheelGraphics[i] != null)
				wheelGraphics[i].position = GetWheelPosition(i);
		}
	}

	/// <summary>
	/// Box around the wheels in the car's space, from the lowest tyre point to 1.3 m above the wheel centres.
	/// </summary>
	public void UpdateLocalBoundingBox()
	{
		Vector3 min = wheelPositions[0], max = wheelPositions[0];
		for (int i = 0; i < wheelPositions.Length; ++i)
		{
			Vector3 p = wheelPositions[i] + SuspensionOffset(i);
			float r = Tyres[i].Radius;
			min = Vector3.Min(min, p - new Vector3(0.1f, r, r));
			max = Vector3.Max(max, p + new Vector3(0.1f, 1.3f, r));
		}
		localBBox = new Bounds((min + max) * 0.5f, max - min);
	}

	protected Vector3 SuspensionOffset(int wheel)
	{
		Suspension s = Suspensions[wheel];
		return Vector3.up * ((0.5f - s.DisplacementPerc) * s.Travel);
	}

	protected float FinalDrive
	{
		get { return Differentials[(int)Traction].FinalDrive; }
	}

	void Start()
	{
		RefreshEngineTorqueCurve();
		UpdateLocalBoundingBox();
		initialized = true;
	}

	void FixedUpdate()
	{
		if (enablePhysics)
			Step(Time.fixedDeltaTime);
		if (cameraFSM != null)
			cameraFSM.ForceUpdate();
	}

	protected void Step(float dt)
	{
		Rigidbody rb = rigidbody;
		float throttle = 0.0f, steering = 0.0f;
		bool handbrake = false;
		VehicleInputs i = Inputs;
		if (i != null)
		{
			if (i.enabled)
				i.UpdateInputs();
			throttle = Mathf.Clamp(i.Throttle, -1.0f, 1.0f);
			steering = Mathf.Clamp(i.Steering, -1.0f, 1.0f);
			handbrake = i.Handbrake;
		}
		Engine.Throttle = throttle;

		// Ground contact with the flat ground plane, or a ramp's top over it, which lifts a car running up it.
		Vector3 v = rb.velocity;
		Vector3 pos = rb.position;
		float ground = RampSurface.GroundAt(pos, groundHeight);
		float rest = ground + rideHeight;
		if (pos.y < rest && (rb.constraints & RigidbodyConstraints.FreezePositionY) == 0)
		{
			pos.y = rest;
			rb.position = pos;
			if (v.y < 0.0f)
				v.y = 0.0f;
		}
		onGround = pos.y <= rest + 0.3f;
		float climb = (RampSurface.GroundAt(pos + v * dt, groundHeight) - ground) / dt;
		if (onGround && climb > v.y)
			v.y = climb;

		Vector3 fwd = transform.forward;
		Vector3 right = transform.right;
		float vFwd = Vector3.Dot(v, fwd);

		UpdateGears(throttle, dt);

		// Engine RPM: held up to wheel speed in gear, the clutch slipping while the engine runs faster.
		int gear = GearBox.CurrentGear;
		float ratio = GearBox.GetGearRatio(gear) * FinalDrive;
		int firstDriven = Traction == VehicleUtils.Traction.FrontWheelDrive ? 0 : 2;
		int lastDriven = Traction == VehicleUtils.Traction.RearWheelDrive ? 3 : (Traction == VehicleUtils.Traction.FrontWheelDrive ? 1 : 3);
		float radius = Tyres[firstDriven].Radius;
		float rpm = Engine.RPM;
		if (gear > 0 && onGround)
		{
			float wheelRPM = Mathf.Abs(vFwd) / radius * ratio * RadPerSecToRPM;
			rpm = wheelRPM >= rpm ? wheelRPM : Mathf.MoveTowards(rpm, wheelRPM, clutchRate * dt);
		}
		else
			rpm += (throttle > 0.0f ? throttle * revRate : -revDecay) * dt;
		if (rpm >= Engine.RPMLimit)
			rpm = Engine.RPMLimit - (gear > 0 && onGround ? 0.0f : 300.0f);
		Engine.SetRPM(Mathf.Max(rpm, Engine.RPMStart));

		if (onGround)
		{
			float load = mass * Gravity * 0.25f * 0.001f;
			float muX = 0.0f, muY = 0.0f;
			for (int w = 0; w < 4; ++w)
			{
				muY += Tyres[w].LateralGrip(load) * 0.25f;
				if (w >= firstDriven && w <= lastDriven)
					muX += Tyres[w].LongitudinalGrip(load) / (lastDriven - firstDriven + 1);
			}
			float driveShare = Traction == VehicleUtils.Traction.All4x4 ? 1.0f : 0.5f;

			// Drive, limited by the driven tyres' grip; past it the wheels spin and pull less.
			float drive = 0.0f;
			if (throttle > 0.0f && gear > 0 && shiftTimer <= 0.0f)
			{
				float torque = throttle * Engine.GetTorque(Engine.RPM) * (1.0f + EngineNitroPower);
				drive = torque * ratio * driveEfficiency / radius / mass;
				float maxDrive = muX * Grip * Gravity * driveShare;
				if (drive > maxDrive)
					drive = AntispinEnabled ? maxDrive : maxDrive * 0.85f;
			}

			// Brakes and rolling resistance oppose the motion and never reverse it.
			float resist = rollingResistance * Gravity;
			if (throttle < 0.0f)
				resist += -throttle * Mathf.Min(brakeDeceleration, muY * Grip * Gravity);
			if (handbrake)
				resist += handbrakeDeceleration * Grip;
			float vNew = vFwd + drive * dt;
			vNew = vNew > 0.0f ? Mathf.Max(0.0f, vNew - resist * dt) : Mathf.Min(0.0f, vNew + resist * dt);
			v += fwd * (vNew - vFwd);

			// Sideways slip is taken away up to the lateral grip; the handbrake halves it.
			float vLat = Vector3.Dot(v, right);
			float latMax = muY * Grip * Gravity * dt * (handbrake ? 0.5f : 1.0f);
			v -= right * Mathf.Clamp(vLat, -latMax, latMax);

			// Yaw rate of a car rolling through its steering angle, within the lateral grip.
			float wheelBase = Mathf.Max(0.5f, wheelPositions[0].z - wheelPositions[2].z);
			float steer = steering * maxSteerAngle * Mathf.Deg2Rad / (1.0f + Mathf.Abs(vNew) * 0.05f);
			float yawTo = vNew * Mathf.Tan(steer) / wheelBase;
			float yawMax = muY * Grip * Gravity / Mathf.Max(Mathf.Abs(vNew), 1.0f);
			yawTo = Mathf.Clamp(yawTo, -yawMax, yawMax);
			Vector3 av = rb.angularVelocity;
			float keep = 1.0f - Mathf.Clamp01(10.0f * dt);
			av.x *= keep;
			av.z *= keep;
			av.y += (yawTo - av.y) * Mathf.Clamp01(8.0f * Grip * dt);
			rb.angularVelocity = av;
			Quaternion level = Quaternion.Euler(0.0f, rb.rotation.eulerAngles.y, 0.0f);
			rb.rotation = Quaternion.Slerp(rb.rotation, level, Mathf.Clamp01(5.0f * dt));
		}

		// Air drag, lowered in an opponent's wake through WingDragCoeff.
		float vv = v.magnitude;
		if (vv > 0.0f)
			v -= v * Mathf.Min(1.0f, 0.5f * 1.2f * dragArea * WingDragCoeff * vv / mass * dt);

		rb.velocity = v;
		speed = v.magnitude;
		currentSpeed = Vector3.Dot(v, fwd);
	}

	protected void UpdateGears(float throttle, float dt)
	{
		if (shiftTimer > 0.0f)
			shiftTimer -= dt;
		if (inputGearChange != lastGearInput && inputGearChange != 0)
			ShiftGears(GearBox.CurrentGear + inputGearChange, false);
		lastGearInput = inputGearChange;

		int gear = GearBox.CurrentGear;
		if (gear == 0)
		{
			if (AutoShiftInNeuter && throttle > 0.1f)
				ShiftGears(1, true);
		}
		else if (AutoShiftEnabled && shiftTimer <= 0.0f && onGround)
		{
			if (gear < GearBox.ForwardGears && Engine.RPM >= Engine.RPMRedline)
				ShiftGears(gear + 1, false);
			else if (gear > 1 && Engine.RPM < DownshiftPoint(gear))
				ShiftGears(gear - 1, false);
		}
	}
}
