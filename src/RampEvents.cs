/*
 * Drives a vehicle through a ramp jump. OnRampEnter records the entry speed, and OnRampExit starts
 * the jump with an optional upward boost, lighter global gravity, a random spin and slow motion.
 * FixedUpdate then steers the airborne body until any wheel touches down: torques pull heading and
 * pitch back toward the world axes and limit roll, accelerometer tilt rolls the car, and roll
 * lowers a control score. Landing applies damage based on roll and restores normal gravity, and
 * OnRestart resets all jump state.
 */
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.Math;

/// <summary>
/// Handles the ramp jumps of the vehicle it is attached to
/// </summary>
public class RampEvents : MonoBehaviour 
{
	protected Rigidbody rb;
	
	protected VehiclePhysics vehiclePhysics;
	
	/// <summary>
	/// Stays at -1 until the first ramp exit.
	/// </summary>
	protected float rampDoneTime = -1.0f;
	
	protected float landedTime = -1.0f;
	
	// Jump
	protected Vector3 jumpPos;
	protected bool rampDone, landed;
	protected float jumpDist;
	
	protected Vector3 rotOnLand;
	
	/// <summary>
	/// Both speeds are in km/h.
	/// </summary>
	protected float velOnRampEnter;
	protected float velOnRampExit;
	protected float lastTorque;
	protected float lastTorqueTimer = -1.0f;
	
	protected bool rampGoodVel;
	
	/// <summary>
	/// Starts at 100 and loses roll degrees × seconds × controlEvaluationCoeff while airborne, so
	/// it can fall below zero.
	/// </summary>
	protected float controlEvaluation;
	protected float controlEvaluationCoeff;
	
	public float LandedTime
	{
		get { return landedTime; }
	}
	
	public bool Landed
	{
		get { return landed; }
		set { landed = value; }	
	}
	
	public bool RampDone
	{
		get { return rampDone; }	
	}
	
	public float RampDoneTime
	{
		get { return rampDoneTime; }
	}
	
	public bool RampGoodVel
	{
		get { return rampGoodVel; }
	}
	
	public float JumpDist
	{
		get { return jumpDist; }	
	}
	
	/// <summary>
	/// Maps the score piecewise-linearly to 0..1: above 92 gives 1, then 0.8–1 up to 92, 0.2 per
	/// 10-point band down to 50, and 0–0.2 below that. For example, 85 gives 0.8 + 0.2 × 5/12 ≈
	/// 0.883 and 40 gives 0.16; negative scores give negative results.
	/// </summary>
	public float ControlEvaluation()
	{
		float evaluation = 0.0f;
		
		if(controlEvaluation > 92.0f)
		{
			evaluation = 1.0f;
		}
		else if(controlEvaluation > 80.0f)
		{
			evaluation = 0.8f + 0.2f * (controlEvaluation - 80.0f) / 12.0f;
		}
		else if(controlEvaluation > 70.0f)
		{
			evaluation = 0.6f + 0.2f * (controlEvaluation - 70.0f) / 10.0f;
		}
		else if(controlEvaluation > 60.0f)
		{
			evaluation = 0.4f + 0.2f * (controlEvaluation - 60.0f) / 10.0f;
		}
		else if(controlEvaluation > 50.0f)
		{
			evaluation = 0.2f + 0.2f * (controlEvaluation - 50.0f) / 10.0f;
		}
		else
		{
			evaluation = 0.0f + 0.2f * controlEvaluation / 50.0f;
		}
		
		return evaluation;		
	}
	
	private void Awake()
	{
		rb = GetComponent<Rigidbody>();
		
		vehiclePhysics = GetComponent<VehiclePhysics>();
		
		rampDone = false;
		rampGoodVel = false;
		
		jumpDist = 0.0f;
		
		rotOnLand = new Vector3();
		
		controlEvaluation = 100.0f;
		controlEvaluationCoeff = 1.0f;
	}
	
	
	private void FixedUpdate()
	{
		// Idle until OnRampExit sets rampDone, and again after landing.
		if(!rampDone)
		{
			return;
		}
		
		bool wheelsOnGround = false;
		
		if(rampDone)
		{
			for(int i = 0; i < 4; ++i)
			{
				if(vehiclePhysics.wheelOnGround(i))
				{
					wheelsOnGround = true;
					break;
				}
			}
		}
		
		
		float torqueForce = 40.0f;
		float damping = 0.15f;
		
		float correctionTheta = 30.0f;
		
		if(!landed)
		{
			// Zeroing x and y makes the jump distance the travel along world Z only.
			Vector3 jumpDiff = rb.position - jumpPos;
			
			jumpDiff.x = 0.0f;
			jumpDiff.y = 0.0f;
			
			jumpDist = jumpDiff.magnitude;
			
			// The first step with any of the four wheels grounded ends the jump.
			if(wheelsOnGround)
			{
				landed = true;
				landedTime = TimeManager.Instance.MasterSource.TotalTime;;
				
				rotOnLand = transform.right;
				DALTETECVector3 rgtOnLand = rotOnLand;
				rgtOnLand.y = 0.0f; rgtOnLand.Normalize();
				
				// This is the angle between the right axis and its horizontal projection, i.e. the
				// roll at touchdown. Damage is 0 up to 10°, rises linearly to 10 at 30°, and 20°
				// gives 5.
				float landTheta = Vector3.Angle(rgtOnLand, transform.right);
				
				float damage = 10.0f * Mathf.Clamp01((landTheta - 10.0f)/(correctionTheta - 10.0f));

				GameCore.DamageMsg damageMsg = new GameCore.DamageMsg(damage);
				gameObject.transform.parent.BroadcastMessage ("ApplyDamage", damageMsg);			
				
				// Undoes the lighter global gravity that OnRampExit may have set.
				Physics.gravity = new Vector3(0.0f, -9.81f, 0.0f);
				rb.angularVelocity = new Vector3();
			}
		}
		
		
		
		
		if(landed)
		{
			return;
		}
		
		
		// Sampled once, before this step's torques, and reused by every damping term below.
		DALTETECVector3 angularVelocity = rigidbody.angularVelocity;
		
		// Yaw correction: forward is flattened onto the horizontal plane, then a torque
		// proportional to its angle from world forward is applied about the cross-product axis.
		DALTETECVector3 fw = transform.forward; fw.y = 0.0f; fw.Normalize();
		
		float theta = Vector3.Angle(fw, DALTETECVector3.forward);
		
		DALTETECVector3 targetTorque;
		
		targetTorque = Vector3.Cross(fw, DALTETECVector3.forward);
		targetTorque.Normalize();
		
		rb.AddTorque(theta * torqueForce * targetTorque, ForceMode.Force);
		// Removes the angular velocity along that axis, scaled by 0.85^dt; at dt = 0.02 that
		// factor is about 0.997, so nearly all of it is removed.
		rb.AddTorque(-DALTETECVector3.Dot(angularVelocity, targetTorque) * DALTETECMath.Pow(1.0f - damping, Time.fixedDeltaTime) * targetTorque, ForceMode.VelocityChange);
		
		// Pitch correction uses the same scheme, with up projected onto the YZ plane.
		DALTETECVector3 up = transform.up; up.x = 0.0f; up.Normalize();
		
		theta = Vector3.Angle(up, DALTETECVector3.up);
		
		targetTorque = Vector3.Cross(up, DALTETECVector3.up);
		
		targetTorque.Normalize();
		
		rb.AddTorque(theta * torqueForce * targetTorque, ForceMode.Force);
		rb.AddTorque(-DALTETECVector3.Dot(angularVelocity, targetTorque) * DALTETECMath.Pow(1.0f - damping, Time.fixedDeltaTime) * targetTorque, ForceMode.VelocityChange);


		// Right is projected onto the XY plane, and the roll correction only acts beyond 30°.
		DALTETECVector3 rgt = transform.right; rgt.z = 0.0f; rgt.Normalize();
		
		theta = Vector3.Angle(rgt, DALTETECVector3.right);
		
		if(theta > correctionTheta)
		{
			targetTorque = Vector3.Cross(rgt, DALTETECVector3.right);
			targetTorque.Normalize();
			
			rb.AddTorque(theta * torqueForce * targetTorque, ForceMode.Force);
			rb.AddTorque(-DALTETECVector3.Dot(angularVelocity, targetTorque) * DALTETECMath.Pow(1.0f - damping, Time.fixedDeltaTime) * targetTorque, ForceMode.VelocityChange);
		}
		
		float inputDir = 0.0f;

		// Accelerometer tilt, inverted and doubled, drives the roll.
		inputDir = -Input.acceleration.x;
		
		inputDir *= 2.0f;
		
		// Signs the roll angle so that the limits below know which side the car leans to. Holding
		// 20° for one second costs 20 control points.
		if(Vector3.Cross(rgt, DALTETECVector3.right).z < 0.0f)
		{
			theta = -theta;
		}
		
		
		// calcolo il controlEvaluation
		controlEvaluation -= Mathf.Abs(theta) * Time.fixedDeltaTime * controlEvaluationCoeff;

		// blocco il movimento se raggiungo la rotazione massima
		if(inputDir > 0.0f && theta <= -correctionTheta)
		{
			inputDir = 0.0f;
		}

		// Input is cut when it would push the roll further past ±30°.
		if(inputDir < 0.0f && theta >= correctionTheta)
		{
			inputDir = 0.0f;
		}
		
		
		// targetTorque here is the roll axis when the roll correction ran this step, and otherwise
		// the pitch axis from above.
		float dirMod = 0.75f + 0.25f * DALTETECVector3.Dot(angularVelocity, targetTorque);
		
		rb.AddTorque(DALTETECVector3.forward * inputDir * 500.0f * dirMod, ForceMode.Force);
		
		if(Vector3.Dot(rb.velocity, Vector3.forward) > 0.0f)
		{
			// Braking scales with |roll| / 30° and exceeds full strength past 30°; at 15° it
			// pushes back with 2500.
			float slowDown = Mathf.Abs(theta / correctionTheta);
			rb.AddForce(slowDown * -Vector3.forward * 5000.0f, ForceMode.Force);
		}
	}
	
	
	public void OnRampEnter()
	{
		rampDone = false;
		
		// Recorded in km/h.
		velOnRampEnter = vehiclePhysics.Speed * VehicleUtils.ToKmh;
		
		gameObject.GetComponent<VehicleController>().ShiftEvaluationEnabled = false;

		
		HotRodInterface.Instance.OnRamp();
	}
	
	public void OnRampExit()
	{
		// Arms FixedUpdate for a new jump and stores the take-off point used for jumpDist.
		rampDone = true;
		landed = false;
		landedTime = -1.0f;
		jumpPos = rb.position;
		
		velOnRampExit = vehiclePhysics.Speed * VehicleUtils.ToKmh;
		
		// The boost requires more than 35% of MaxSpeedReachable; with 200, exit speed must exceed
		// 70.
		if(velOnRampExit > gameObject.GetComponent<VehicleController>().MaxSpeedReachable * 0.35f)
		{
			rb.velocity = new Vector3(rb.velocity.x, rb.velocity.y + 8.0f, rb.velocity.z);
			
			rampGoodVel = true;
			
			// Physics.gravity is global, so every rigidbody falls slower until landing or
			// OnRestart.
			Physics.gravity = new Vector3(0.0f, -8.35f, 0.0f);
		}
		
		
			
		// Random roll and yaw kicks, each in one of two directions with even odds.
		float zAngForwardSign = -1.0f;
		if(Random.Range(0.0f, 100.0f) > 50.0f)
		{
			zAngForwardSign = 1.0f;
		}
		rb.AddTorque(2000.0f * DALTETECVector3.forward * zAngForwardSign, ForceMode.Force);

		float yAngForwardSign = -1.0f;
		if(Random.Range(0.0f, 100.0f) > 50.0f)
		{
			yAngForwardSign = 1.0f;
		}
		rb.AddTorque(500.0f * DALTETECVector3.up * yAngForwardSign, ForceMode.Force);
		
		rampDoneTime = TimeManager.Instance.MasterSource.TotalTime;;

		if(GameCore.Instance._tutorialSpecialRamp)
		{
			HotRodInterface.Instance.TutorialSpecialRamp();
		}
		else
		{
			Gameplay.Instance.StartRallenty(0.25f, 0.0f);
			Gameplay.Instance.StartRallenty(1.0f, 1.0f);

			bool showFlyier = true;

			if(showFlyier)
			{
				HotRodInterface.Instance.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Big, Localizations.Instance.getString("tilt_to_balance"), HotRodInterface.Flyier.FlyerColors.White,HotRodInterface.Flyier.FlyerPosition.High));
			}	
		}
	}
	
	public void OnRestart()
	{
		rampDone = false;
		rampGoodVel = false;
		landed = false;
		landedTime = -1.0f;
		
		rotOnLand = new Vector3();
		
		jumpDist = 0.0f;
		
		controlEvaluation = 100.0f;
		
		// Needed because OnRampExit may have left the global gravity lowered.
		Physics.gravity = new Vector3(0.0f, -9.81f, 0.0f);
	}
}
