/*
 * Runs a burnout minigame on the vehicle's rigidbody in fixed steps while burnOutOn is set.
 * Holding gas raises an input meter that must track Gameplay's target value. A sustained miss
 * weakens the spinning torque and, if large for long enough, ends the burnout. StartBurnOut resets
 * the state and broadcasts OnStartBurnOut, and the end broadcasts OnEndBurnOut.
 */
using UnityEngine;
using DALTETEC.Math;

public class BurnOutController : MonoBehaviour 
{
	Rigidbody rb;
	VehiclePhysics vehiclePhysics;
	float burnOutStartTimer;
	public bool burnOutOn;
	public int firstFrame;
	Rigidbody connectedRb;
	int burnOutSign;
	float burnOutInput;
	public float BurnOutInput
	{
		get { return burnOutInput; }
	}
	
	float burnOutInputErrorTimer = -1.0f;
	float forceEndBurnOutTimer = -1.0f;
	
	string debugStr;
	
	// Use this for initialization
	void Awake () 
	{
		rb = GetComponent<Rigidbody>();
		vehiclePhysics = GetComponent<VehiclePhysics>();
		burnOutOn = false;
	}
	
	void FixedUpdate () 
	{
		if (burnOutOn)
		{
			float time = TimeManager.Instance.MasterSource.TotalTime;
			float fixedDT = Time.fixedDeltaTime;			
			
			bool gas = HotRodInterface.Instance.gas;			
		
			
			// Gas fills the meter at 45 per second and release drains it at 35 per second, kept
			// within 0 to 100.
			if (gas)
				burnOutInput = burnOutInput + fixedDT * 15.0f * 3.0f;
			else
				burnOutInput = burnOutInput - fixedDT * 35.0f;			
			
			
			burnOutInput = Mathf.Clamp(burnOutInput, 0.0f, 100.0f);
			
			bool endBurnOut = false;
			float burnOutStatus = 0.0f;			
			
			float diff =  burnOutInput - Gameplay.Instance.burnOutTargetValue;
				
			float absDiff = System.Math.Abs(diff);
			// A miss over 10 counts only after half a second; beyond 30 it saturates to 100, which
			// removes all torque below.
			if (absDiff > 10.0f) 
			{
				if (burnOutInputErrorTimer < 0.0f)
					burnOutInputErrorTimer = time;
				else {
					if (time - burnOutInputErrorTimer > 0.5f) {
						burnOutStatus = absDiff;
						if (burnOutStatus > 30.0f)
							burnOutStatus = 100.0f;					
					}
				}
			}
			else
				burnOutInputErrorTimer = -1.0f;	
			
			
			debugStr = string.Empty;					
				
			// The grace allowed a saturated miss before the run ends shrinks from 5 s at start to
			// 3 s after ten seconds.
			float forceEndTime = 5.0f - 2.0f * Mathf.Clamp((time-burnOutStartTimer)*0.1f, 0.0f, 1.0f);
			if (burnOutStatus == 100.0f) 
			{
				debugStr = "BAD";
				if (forceEndBurnOutTimer < 0.0f)
					forceEndBurnOutTimer = time;
				else 
				{
					if (time - forceEndBurnOutTimer > forceEndTime)
						endBurnOut = true;
				}
			}
			else
				forceEndBurnOutTimer = -1.0f;			

			
			// The timers above still advance while airborne; only the forces are skipped.
			if (!vehiclePhysics.IsOnGround)
				return;
			
			
			DALTETECVector3 avel = (DALTETECVector3)base.rigidbody.angularVelocity;
			Vector3 v = Vector3.up;		
			
			// For the first three seconds the yaw direction is recorded; after that, reversing or
			// stopping the spin ends the run.
			if (time - burnOutStartTimer > 3.0f) 
			{			
				endBurnOut = endBurnOut || (System.Math.Sign(avel.y) != burnOutSign); 	
				if (endBurnOut) 
				{			
					float targetValue = 100.0f;
					if (diff >= targetValue)
						rb.AddForce(transform.forward * 100000.0f);
					EndBurnOut();
					return;				
				}	
			}
			else 
			{			
				burnOutSign = System.Math.Sign(avel.y);			
			}
			
			float speedMultiplier = 1.0f;
			// Torque shrinks with the miss, so status 20 gives 1600, and the first three steps use
			// a large kick to start the spin.
			float force = 2000 * (1.0f - burnOutStatus * 0.01f) * speedMultiplier;
			float filterCoeff = 0.05f;
			
			if (firstFrame < 3){
				firstFrame ++;
				force = 150000;
			}
			
			
			Vector3 t = v * force * ((float)burnOutSign);
			
			rb.AddTorque(t, ForceMode.Force);
			// Removes a small share of the yaw rate each step as damping, about 0.1 percent at
			// 0.02 s steps.
			rb.AddTorque(-DALTETECVector3.Dot(avel, (DALTETECVector3)v) * (1.0f - DALTETECMath.Pow(1.0f - filterCoeff, Time.fixedDeltaTime)) * v, ForceMode.VelocityChange);
			
			GameVehicleAI gameVehicleAI = GetComponent<GameVehicleAI>();			
			float zMax = gameVehicleAI.targetPosition.z + burnOutStatus * 0.01f * 5.0f;
			float zMin = gameVehicleAI.targetPosition.z - burnOutStatus * 0.01f * 5.0f;
			float xMax = gameVehicleAI.targetPosition.x + 0.5f;
			float xMin = gameVehicleAI.targetPosition.x - 0.5f;
			
			// Outward drift is slowed beyond 0.5 units sideways, or along z beyond a band that
			// widens with the miss up to 5 units.
			if ((rb.position.x > xMax && rb.velocity.x > 0) || (rb.position.x < xMin && rb.velocity.x < 0))
				rb.velocity = new Vector3(rb.velocity.x * 0.95f, rb.velocity.y, rb.velocity.z);
			if ((rb.position.z > zMax && rb.velocity.z > 0) || (rb.position.z < zMin && rb.velocity.z < 0))
				rb.velocity = new Vector3(rb.velocity.x, rb.velocity.y, rb.velocity.z * 0.985f);
		}
	}
	
	void OnGUI()
	{
	}
	
	public void StartBurnOut(float time)
	{	
		burnOutOn = true;
		burnOutStartTimer = time;		
		firstFrame = 0;
		
		burnOutInput = 0.0f;
		burnOutInputErrorTimer = -1.0f;
		forceEndBurnOutTimer = -1.0f;
		
		LevelRoot.Instance.BroadcastMessage("OnStartBurnOut");
	}
	
	void EndBurnOut()
	{
		burnOutOn = false;
		LevelRoot.Instance.BroadcastMessage("OnEndBurnOut");
	}
	
	public void OnRestart()
	{
		burnOutOn = false;
	}
	
	public void OnStartRace()
	{
		burnOutOn = false;
	}
}
