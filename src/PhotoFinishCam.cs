/*
 * Runs a finish-line camera for a race between the player's vehicle and one AI vehicle, with a
 * rallenty effect. On entering, it is placed 2 units above the track point evaluated at offset
 * 1.25 from the finish for whichever car is further along, and aimed at the point at offset 0.
 * Entering also plays the rallenty sound and mutes both engines, saving their volume coefficients.
 * Each exec step derives a rallenty value from the leader's distance to the finish, passes it to
 * Gameplay, and eases the field of view. Exiting resets rallenty and restores the saved volumes.
 */
using UnityEngine;
using DALTETEC.Math;

public class PhotoFinishCam : MonoBehaviour {
	
	public GameObject vehicle;
	public GameObject aiRef;
	
	protected float rallentyZeroTimer = 0f;
	
	private HotRodsVehicleSounds vehicleAISounds;
	
	private HotRodsVehicleSounds vehiclePlayerSounds;
	
	protected float playerEngineVol = 0f;
	
	protected float opponentEngineVol = 0f;
	
	protected float rallentyValue = 1.0f;
	
	void OnPhotoFinishCamEnter(float time) {
		GameObject vehicleClosest;
		VehicleTrackData trackDataClosest;
		
		VehicleTrackData trackDataPlayer= vehicle.GetComponent<VehicleTrackData>();
		VehicleTrackData trackDataAI= aiRef.GetComponent<VehicleTrackData>();
		
		// Ties go to the AI vehicle, because the player is chosen only when strictly ahead.
		if(trackDataPlayer.TrackPosition > trackDataAI.TrackPosition) {
			trackDataClosest= trackDataPlayer;
			vehicleClosest= vehicle;
		}
		else {
			trackDataClosest= trackDataAI;
			vehicleClosest= aiRef;
		}
	
		DALTETECVector3 startPoint= default(DALTETECVector3), trackDir= default(DALTETECVector3);
		RacingManager.Instance.track.EvaluateAt(trackDataClosest.TrackBranch, Gameplay.Instance.FinishTrackPos, 1.25f, trackDataClosest.branchesMask, out startPoint, out trackDir);
		// This initial value is overwritten by the following EvaluateAt call, which writes the
		// offset-0 track point into lookAtPoint.
		DALTETECVector3 lookAtPoint= (DALTETECVector3)vehicleClosest.transform.position;
		RacingManager.Instance.track.EvaluateAt(trackDataClosest.TrackBranch, Gameplay.Instance.FinishTrackPos, 0.0f, trackDataClosest.branchesMask, out lookAtPoint, out trackDir);

		transform.position = (Vector3)(startPoint + new DALTETECVector3(0f, 2f, 0f));
		transform.LookAt((Vector3)lookAtPoint);
		
		
		gameObject.GetComponent<Camera>().fieldOfView = 50f;
		rallentyValue = 1f;
		// -1 marks that the near-finish timer has not started.
		rallentyZeroTimer = -1f;
		
		GameSounds.Instance.PlayRallentySound();
		
		vehiclePlayerSounds= vehicle.GetComponent<HotRodsVehicleSounds>();
		vehicleAISounds= aiRef.GetComponent<HotRodsVehicleSounds>();
		
		playerEngineVol= vehiclePlayerSounds.volumeCoeff;
		opponentEngineVol= vehicleAISounds.volumeCoeff;
				
		vehiclePlayerSounds.volumeCoeff= 0f;
		vehicleAISounds.volumeCoeff= 0f;
	}
	
	public void OnPhotoFinishCamExec(float time) {
		VehicleTrackData trackDataClosest;
		
		VehicleTrackData trackDataPlayer= vehicle.GetComponent<VehicleTrackData>();
		VehicleTrackData trackDataAI= aiRef.GetComponent<VehicleTrackData>();
		
		if(trackDataPlayer.TrackPosition > trackDataAI.TrackPosition) {
			trackDataClosest= trackDataPlayer;
		}
		else {
			trackDataClosest= trackDataAI;
		}
		
		// The leader's distance to the finish, scaled so that 8 units or more gives 1; for
		// example, 4 units gives 0.5. Once the leader is past the finish, the target is forced to
		// 1.
		float distToFinish= Gameplay.Instance.FinishTrackPos - trackDataClosest.TrackPosition;
		
		float val= Mathf.Clamp(distToFinish / 8f, 0.0f, 1f);
		
		float newVal= val;
		
		if(distToFinish < 0f) {
			newVal = 1f;
		}
		
		// Within 1.2 units of the finish (0.15 of 8), the target drops to 0. After 1.25 seconds at
		// that point it rises to 0.15, but the timer only counts when its recorded start time is
		// above 0.
		if(newVal < 0.15f) {
			if(rallentyZeroTimer < 0f) {
				rallentyZeroTimer = time;
			}
			newVal = 0f;
						
			if(rallentyZeroTimer > 0f) {
				float rallentyZeroTime= time- rallentyZeroTimer;
				if(rallentyZeroTime > 1.25f) {
					newVal= 0.15f;
				}
			}
		}
		
		// Moves 75% of the way toward the target each step: starting at 1 with a target of 0, it
		// goes to 0.25, then 0.0625.
		rallentyValue = Mathf.Lerp(rallentyValue, newVal, 0.75f);
		
		// Adding 0.01 keeps the value passed to StartRallenty at 0.01 or more, since rallentyValue
		// stays between 0 and 1.
		Gameplay.Instance.StartRallenty(0.01f + rallentyValue, 0.0f);
		
		// The field-of-view target narrows from 50 at a rallenty value of 1 to 35 at 0.
		float startFov = 50.0f- (1f- rallentyValue)*15f;
		
		float deltaTime= Time.fixedDeltaTime;
		
		// More than 2 units past the finish, the camera turns to the player and widens the field
		// of view with the player's speed. It runs from 64 at rest up to 79 at a speed of 300
		// times VehicleUtils.ToMetersPerSecs or more.
		if(distToFinish < -2f) {
			float distFromFinish= vehicle.rigidbody.velocity.magnitude;
			float velFactor= Mathf.Clamp(distFromFinish / (300f * VehicleUtils.ToMetersPerSecs), 0.0f, 1f);
			startFov = 64f + velFactor * (79f- 64f);
			transform.LookAt(vehicle.transform.position);
		}
		
		// Eases the field of view toward startFov by 5 times fixedDeltaTime per step; with a step
		// of 0.02, that closes 10% of the gap.
		gameObject.GetComponent<Camera>().fieldOfView = gameObject.GetComponent<Camera>().fieldOfView + (startFov - gameObject.GetComponent<Camera>().fieldOfView)*deltaTime*5f;
	}
	
	void OnPhotoFinishCamExit(float time) {
		Gameplay.Instance.ResetRallenty();
		
		// Puts back the engine volume coefficients saved on entering.
		vehicleAISounds.volumeCoeff= opponentEngineVol;
		vehiclePlayerSounds.volumeCoeff= playerEngineVol;
	}
	
	public void InitializeCam(GameCamera.InitializationData initializationData) {
		vehicle = initializationData.playerRef;
		aiRef = initializationData.aiRef;
	}
}
