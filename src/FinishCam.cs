/*
 * Frames the player vehicle at the finish. On entry the camera goes to a track point at
 * finishTrackPos with lateral offset finishTrasversal, is raised by offsetY, aims at the vehicle
 * and sets a 48° field of view. Each exec aims at the vehicle plus a shake noise vector, then
 * eases the actual rotation toward that aim through prevRotation. StartCamShake sets the shake
 * window that exec reads.
 */
using UnityEngine;

public class FinishCam : MonoBehaviour 
{
	public GameObject vehicle;
    protected DALTETEC.Math.DALTETECQuaternion prevRotation;
	
	protected float noiseTimer = -1.0f;
	protected float noiseIntensity = 1.0f;
	protected float noiseDuration = 1.0f;
	protected bool noiseProgressive = false;
	protected DALTETEC.Math.DALTETECVector3 noise = new DALTETEC.Math.DALTETECVector3();

	protected float finishTrackPos;
    protected float offsetY = 2.5f;
    protected float finishTrasversal = 1.4f; // This value should be too big for the track, but the rawTrack+trasversal<x return the rawTrack value
	protected DALTETEC.Math.DALTETECVector3 tokenTangent;
	
	public void StartCamShake (GameCamera.ShakeData shakeData) 
	{
		// A request is ignored while the current shake is still running and is weaker. Example:
		// with a shake ending at 5.0 at intensity 1, a request at 4.0 with 0.5 is dropped, but one
		// with 2 replaces it. The initial timer of -1 accepts the first request.
		if ((shakeData.time-noiseTimer)<0 && shakeData.intensity<noiseIntensity)
			return;
	
		// noiseTimer holds the end time of the shake, not a countdown.
		noiseTimer = shakeData.time + shakeData.duration;
		noiseIntensity = shakeData.intensity;
		noiseProgressive = shakeData.progressive;
		noiseDuration = shakeData.duration;
	}
	
	private void OnFinishCamEnter (float time)
	{		
		this.prevRotation = this.transform.rotation;
        VehicleTrackData vehicleData = vehicle.GetComponent<VehicleTrackData>();
		DALTETEC.Math.DALTETECVector3 cameraFinishPos = new DALTETEC.Math.DALTETECVector3(), tan = new DALTETEC.Math.DALTETECVector3();
        RacingManager.Instance.track.EvaluateAt(vehicleData.TrackBranch, this.finishTrackPos, this.finishTrasversal, vehicleData.branchesMask, out cameraFinishPos, out tan);
		DALTETEC.Math.DALTETECVector3 vehiclePos = vehicle.transform.position;
		this.transform.position = cameraFinishPos+new DALTETEC.Math.DALTETECVector3( 0, this.offsetY, 0 );
		this.transform.LookAt(vehiclePos);
		// Seeding prevRotation with the new aim keeps the first exec from easing in from the old
		// rotation.
		this.prevRotation = this.transform.rotation;
		this.GetComponent<Camera>().fieldOfView = 48.0f;
	}
	
	public void OnFinishCamExec (float time)
	{
		// Smoothing uses the fixed timestep regardless of the time argument.
		float deltaT = Time.fixedDeltaTime;
		
		bool hasNoise = false;

		if ((time-noiseTimer)<=0)
			hasNoise = true;
		
        if (hasNoise)
		{
			float noiseAdditions = 1.0f;
			if (noiseProgressive)
				noiseAdditions = (noiseTimer-time)/noiseDuration;
			DALTETEC.Math.DALTETECVector3 targetNoise = new DALTETEC.Math.DALTETECVector3();
			targetNoise.x = UnityEngine.Random.Range(-noiseIntensity,noiseIntensity);
			targetNoise.y = UnityEngine.Random.Range(-noiseIntensity,noiseIntensity);
			targetNoise.z = UnityEngine.Random.Range(-noiseIntensity,noiseIntensity);
			targetNoise *= noiseAdditions;
			// Noise moves toward a new random target each call by deltaT·3.5, capped at 1; with
			// fixedDeltaTime 0.02 that is 7%. After the shake it returns to zero at 10% per call.
			noise = DALTETEC.Math.DALTETECVector3.Lerp(noise, targetNoise, DALTETEC.Math.DALTETECMath.Min(deltaT*3.5f, 1.0f));
        }
		else
		{
			noise = DALTETEC.Math.DALTETECVector3.Lerp(noise, new DALTETEC.Math.DALTETECVector3(), DALTETEC.Math.DALTETECMath.Min(deltaT*5.0f, 1.0f));
		}

        DALTETEC.Math.DALTETECVector3 vehiclePos = vehicle.transform.position;
		gameObject.transform.LookAt(vehiclePos+noise, DALTETEC.Math.DALTETECVector3.up);

        // The noisy aim only steers prevRotation, which lags it, so the shake reaches the camera
        // smoothed.
        this.prevRotation = Quaternion.Lerp(this.prevRotation, gameObject.transform.rotation, DALTETEC.Math.DALTETECMath.Min(deltaT * 5.0f,1.0f));
        gameObject.transform.rotation = this.prevRotation;
	}
	
	private void OnFinishCamExit(float time)
	{
	}
	
	public void InitializeCam(GameCamera.InitializationData initializationData)
	{
		vehicle = initializationData.playerRef;
	}
	
	public void SetFinishCamTrackPos(float value)
	{
		this.finishTrackPos = value;
	}

    public void SetOffsetY(float value)
    {
        this.offsetY = value;
    }

    public void SetFinishTrasversal(float value)
    {
        this.finishTrasversal = value;
    }
}
