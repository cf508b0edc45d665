/*
 * Places a camera beside a vehicle each time OnFollowVehicleLateralExec runs, using a frame built
 * from three wheel positions with no pitch, roll or track alignment. When ai is set, the source
 * offset swings about world y toward the ai. While Gameplay.Instance.RallentyOn is true, the field
 * of view narrows to 36, the pivot shifts by the ai's lead on track, and the swing is fixed. The
 * enter method resets the smoothed state and runs one exec immediately, and InitializeCam supplies
 * the vehicle, track data and ai.
 */
using UnityEngine;

using DALTETEC.Math;
using DALTETEC.Core;
using DALTETEC.Racing;

// Camera that follows the vehicle lateraly

public class FollowVehicleLateral : MonoBehaviour
{	
	public GameObject vehicle;
	public GameObject ai;
	public VehicleTrackData trackData;
	public Vector3 pivotOffset;
	public Vector3 sourceOffset;
	public Vector3 targetOffset;

	/// <summary>
	/// Smoothed swing angle, used directly as a quaternion half-angle.
	/// </summary>
	protected float additiveAngle;

	protected DALTETECVector3 noise = new DALTETECVector3();
	protected float noiseTimer = -1.0f;
	protected float noiseIntensity = 1.0f;
	protected float noiseDuration = 1.0f;
	protected bool noiseProgressive = false;

	/// <summary>
	/// Smoothed pivot shift, which is nonzero only after RallentyOn with an ai.
	/// </summary>
	protected DALTETECVector3 rallentyPivotPlus = new DALTETECVector3(0.0f, 0.0f, 0.0f);

	public void StartCamShake(GameCamera.ShakeData shakeData)
	{
		// A running shake is kept only when the new one starts before it ends and is weaker.
		if(shakeData.time - noiseTimer < 0.0f && shakeData.intensity < noiseIntensity)
			return;
		
		noiseTimer = shakeData.time + shakeData.duration;
		noiseIntensity = shakeData.intensity;
		noiseProgressive = shakeData.progressive;
		noiseDuration = shakeData.duration;
	}

	void OnFollowVehicleLateralEnter(float time)
	{
		gameObject.GetComponent<Camera>().fieldOfView = 60.0f;
		additiveAngle = 0.0f;
		rallentyPivotPlus = new DALTETECVector3(0.0f, 0.0f, 0.0f);
		// Running exec here positions the camera on the same call.
		OnFollowVehicleLateralExec(time);
	}
	
	public void OnFollowVehicleLateralExec(float time)
	{
		if (null == vehicle || !VehiclesManager.Instance.HasVehicle(vehicle))
			return;
		
		float deltaTime = Time.fixedDeltaTime;
		
		DALTETECVector3 frontLeft = VehiclesManager.Instance.GetWheelWorldPosition(vehicle, 0);
		DALTETECVector3 backLeft = VehiclesManager.Instance.GetWheelWorldPosition(vehicle, 2);
		DALTETECVector3 backRight = VehiclesManager.Instance.GetWheelWorldPosition(vehicle, 3);
		
		DALTETECVector3 dirLeft = frontLeft - backLeft;
		DALTETECVector3 dirRight = backRight - backLeft;
		DALTETECVector3 targetPivot = 0.5f * (frontLeft + backRight);
		
		dirLeft.Normalize();
		dirRight.Normalize();
		
		DALTETECVector3 right = dirRight - DALTETECVector3.Dot(dirRight, DALTETECVector3.up) * DALTETECVector3.up;
		
		if (right.sqrMagnitude < DALTETECMath.SqrEpsilon)
			right = DALTETECVector3.Cross(dirLeft, DALTETECVector3.up);
		
		right.Normalize();
		
		// Unlike the back camera, the lateral axis is used without tilt.
		DALTETECVector3 vrxAxis = right;
		DALTETECVector3 vrzAxis = DALTETECVector3.Cross(vrxAxis, DALTETECVector3.up);
		
		vrzAxis.Normalize();
		
		DALTETECVector3 pivot = (DALTETECVector3)pivotOffset;

		DALTETECVector3 rallentyPivot = new DALTETECVector3(0f,0f,0f); 
		if(Gameplay.Instance.RallentyOn && ai != null)
		{
			// The ai's track position minus the player's, clamped to 0 through 6, then approached
			// at 0.6 per second along the frame's z.
			rallentyPivot = new DALTETECVector3(0f, 0f, Mathf.Clamp(ai.GetComponent<VehicleTrackData>().TrackPosition - trackData.TrackPosition, 0f, 6f));
		}
		rallentyPivotPlus = DALTETECVector3.Lerp(rallentyPivotPlus, rallentyPivot, deltaTime * 0.6f);
		pivot.IncrementBy(rallentyPivotPlus);

		float fovTo = 60f;
		if(Gameplay.Instance.RallentyOn)
		{
			fovTo = 36f;
		}
		// Field of view moves toward 60, or 36 during RallentyOn, at rate 1.5.
		gameObject.GetComponent<Camera>().fieldOfView += (fovTo - gameObject.GetComponent<Camera>().fieldOfView) * deltaTime * 1.5f;
		
		DALTETECVector3 vw = vrzAxis;
		DALTETECVector3 vu = DALTETECVector3.Cross(vw, vrxAxis);
		
		DALTETECMatrix4x4 veMatrix;
		
		veMatrix = new DALTETECMatrix4x4();
		veMatrix.xAxis = vrxAxis;
		veMatrix.yAxis = vu;
		veMatrix.zAxis = vw;
		
		DALTETECVector3 targetPosition = veMatrix.MultiplyVector(pivot) + targetPivot;
		
		veMatrix.position = targetPosition;
		
		Vector3 sourceOffset2 = new Vector3();
		sourceOffset2.x = sourceOffset.x;
		sourceOffset2.y = sourceOffset.y;
		sourceOffset2.z = sourceOffset.z;
		
		if(ai != null)
		{
			Vector3 aiPosition = ai.transform.position;
			
			Vector3 target = -vrxAxis;
			
			// The swing is measured from the unswung camera point, flattened to the horizontal
			// plane; the y of the cross product gives the sign of the angle.
			Vector3 source = veMatrix * sourceOffset;
			
			Vector3 dir = aiPosition - source;
			
			dir.y = 0.0f;
			
			dir.Normalize();
			
			float angle = Vector3.Angle(target, dir);
			
			if (Vector3.Cross(target, dir).y < 0.0f)
				angle = - angle;

			if(Gameplay.Instance.RallentyOn)
			{
				angle = -15f;
			}

			// Degrees become radians scaled by 0.45, and as a half-angle this rotates by 0.9 of
			// the input. For example, 30 degrees gives 0.236 here and a 27-degree swing.
			angle = 0.45f * DALTETECMath.PI * angle / 180.0f;
			
			additiveAngle += (angle - additiveAngle) * deltaTime * 1.5f;
			
			DALTETECQuaternion q = new DALTETECQuaternion(0.0f, 0.0f, 0.0f, 1.0f);
			
			q.y = DALTETECMath.Sin(additiveAngle);
			q.w = DALTETECMath.Cos(additiveAngle);
			
			q.Normalize();
			
			DALTETECVector3 tmp = new DALTETECVector3();
			tmp.x = sourceOffset.x;
			tmp.y = sourceOffset.y;
			tmp.z = sourceOffset.z;
			
			q.Rotate(tmp, out tmp);
			
			sourceOffset2.x = tmp.x;
			sourceOffset2.y = tmp.y;
			sourceOffset2.z = tmp.z;
		}
		
		// Without an ai, sourceOffset2 is the unswung copy of sourceOffset.
		DALTETECVector3 vwSourceDiff = veMatrix * sourceOffset2;

		DALTETECVector3 v3Targetdiff = targetOffset;
		
		DALTETECVector3 vwTargetDiff = veMatrix * (DALTETECVector3)v3Targetdiff;
		
		// Apply some shaking
		
		bool isShaking = false;

		// Same shake model as the back camera: random targets while the shake runs, then a decay
		// at rate 5.
		if (time - noiseTimer <= 0.0f)
			isShaking = true;
		
		if (isShaking)
		{
			float duration = 1.0f;
			
			if (noiseProgressive)
				duration = (noiseTimer - time) / noiseDuration;

			DALTETECVector3 noiseTo = new DALTETECVector3();
			noiseTo.x = UnityEngine.Random.Range(-noiseIntensity, noiseIntensity);
			noiseTo.y = UnityEngine.Random.Range(-noiseIntensity, noiseIntensity);
			noiseTo.z = UnityEngine.Random.Range(-noiseIntensity, noiseIntensity);
			noiseTo *= duration;
			
			noise = DALTETECVector3.Lerp(noise, noiseTo, DALTETECMath.Min(deltaTime * 3.5f, 1.0f));
		}
		else
			noise = DALTETECVector3.Lerp(noise, new DALTETECVector3(), DALTETECMath.Min(deltaTime * 5.0f, 1.0f));
		
		gameObject.transform.position = vwSourceDiff;
		// LookAt uses world up, so this camera does not roll.
		gameObject.transform.LookAt((Vector3)(vwTargetDiff + noise), (Vector3)DALTETECVector3.up);
	}

	private void OnFollowVehicleLateralExit(float time)
	{
	}

	public void InitializeCam(GameCamera.InitializationData initializationData)
	{
		vehicle = initializationData.playerRef;
		trackData = initializationData.playerRef.GetComponent<VehicleTrackData>();
		ai = initializationData.aiRef;
	}
}
