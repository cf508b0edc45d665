/*
 * Moves a camera through the finish-braking view in stages timed from entry. Over the first 1.2
 * seconds it swings from its entry pose to a side view 6.5 units off the vehicle's own frame. Over
 * the next two seconds it eases toward a fixed point above the finish while its aim shifts from
 * the car to that point. Later, while the car has not yet reached the finish, it turns back to
 * face the car. Enter must run before Exec, because it sets the start pose, target and timer.
 */
using UnityEngine;
using DALTETEC.Math;

public class BrakeFinishCam : MonoBehaviour 
{
	public GameObject vehicle;
	DALTETECQuaternion prevRotation;
	Vector3 prevPosition;
	
	DALTETECVector3 tokenTangent;
	DALTETECVector3 targetPos;
	DALTETECVector3 lookAtPos;
	float lookAtCoeff;
	float stateEnterTimer;
	
	
	void OnBrakeFinishCamEnter(float time)
	{
		prevRotation = (DALTETECQuaternion)transform.rotation;
		prevPosition = transform.position;
		
		VehicleTrackData data = vehicle.GetComponent<VehicleTrackData>();
		DALTETECVector3 dummyTangent;	
		RacingManager.Instance.track.EvaluateAt(data.TrackBranch, 
				Gameplay.Instance.FinishTrackPos, 0.85f, data.branchesMask, out targetPos, out dummyTangent);
		// The aim point sits one unit back along z from the finish spot, with x forced to 0; the
		// camera goes 4 up and 5 along z.
		lookAtPos = targetPos + new DALTETECVector3(0f, 0f, -1f);
		lookAtPos.x = 0.0f;
		
		targetPos = targetPos + new DALTETECVector3(0f, 4f, 5f);
		
		lookAtCoeff = 0.0f;		
		
		stateEnterTimer = time;
		
		positionedOnLat = false;
	}
	
	bool positionedOnLat;
	
	public void OnBrakeFinishCamExec(float time)
	{		
		float dt = Time.fixedDeltaTime;
		Quaternion prevRot = gameObject.transform.rotation;
		Vector3 prevpos = gameObject.transform.position;
		
		DALTETECVector3 wheel1pos = VehiclesManager.Instance.GetWheelWorldPosition(vehicle, 0);
		DALTETECVector3 wheel3pos = VehiclesManager.Instance.GetWheelWorldPosition(vehicle, 2);
		DALTETECVector3 wheel4pos = VehiclesManager.Instance.GetWheelWorldPosition(vehicle, 3);
		
		// Wheel 2 is the origin: the vectors to wheels 0 and 3 give the car's length and width
		// directions.
		DALTETECVector3 backVecZ = wheel1pos - wheel3pos;
		DALTETECVector3 backVecX = wheel4pos - wheel3pos;
		
		backVecZ.Normalize();
		backVecX.Normalize();
		// Flattening the width axis onto the ground plane keeps the view level on slopes; if that
		// axis is near vertical, it falls back to a cross product.
		DALTETECVector3 backVecXUp = backVecX - ( DALTETECVector3.Dot(backVecX, DALTETECVector3.up) ) * DALTETECVector3.up;
		if (backVecXUp.sqrMagnitude < DALTETECMath.SqrEpsilon)
			backVecXUp = DALTETECVector3.Cross(backVecZ, DALTETECVector3.up);
		
		backVecXUp.Normalize();
		DALTETECVector3 orthoX = backVecXUp;
		DALTETECVector3 orthoZ = DALTETECVector3.Cross(orthoX, DALTETECVector3.up);
		orthoZ.Normalize();
		DALTETECVector3 orthoY = DALTETECVector3.Cross(orthoZ, orthoX);
			
		DALTETECMatrix4x4 mat = new DALTETECMatrix4x4();
		mat.xAxis = orthoX;
		mat.yAxis = orthoY;
		mat.zAxis = orthoZ;		
		mat.position = (DALTETECVector3)vehicle.transform.position;
		
		if (!positionedOnLat)
		{
			float k = Mathf.Clamp01((time - stateEnterTimer)/1.2f);
			gameObject.transform.position = (Vector3)(mat * (DALTETECVector3)new Vector3(6.5f, 2.0f, 0.0f));		
			gameObject.transform.LookAt((Vector3)mat.position, Vector3.up);				
			gameObject.transform.rotation = Quaternion.Lerp((Quaternion)prevRotation, gameObject.transform.rotation, k);
			gameObject.transform.position = Vector3.Lerp(prevPosition, gameObject.transform.position, k);
			// Until the swing completes, the later stages are skipped; at k = 1 the current pose
			// becomes the start for the next blend.
			if (k == 1.0f)
			{
				positionedOnLat = true;
				prevRotation = (DALTETECQuaternion)gameObject.transform.rotation;
				prevPosition = gameObject.transform.position;
			}
			else
				return;
		}
		
		gameObject.transform.position = (Vector3)targetPos;
		
		Vector3 pp = (Vector3)mat.position;	
		Vector3 ll = (Vector3)lookAtPos;
		ll.x = 0;
		
			ll += (pp - ll) * (1-lookAtCoeff);
			gameObject.transform.LookAt(ll, (Vector3)DALTETECVector3.up);
		
		gameObject.transform.rotation = Quaternion.Lerp((Quaternion)prevRotation, gameObject.transform.rotation, lookAtCoeff);
		// Squaring eases the move in: at 2.2 s after entry the coefficient is 0.5, so rotation is
		// half blended and position a quarter; the coefficient is updated after use, so it lags
		// one step.
		gameObject.transform.position = Vector3.Lerp(prevPosition, gameObject.transform.position, lookAtCoeff * lookAtCoeff);
			
		lookAtCoeff = Mathf.Clamp01((time - stateEnterTimer - 1.2f)/2.0f);
		
		if (lookAtCoeff >= 0.85f && vehicle.GetComponent<VehicleTrackData>().TrackPosition < Gameplay.Instance.FinishTrackPos)
		{
			// t stays 0 until 3.2 s after entry and reaches 1 at 5.7 s.
			float t = Mathf.Clamp01((time - stateEnterTimer - 1.2f - 2f)/(2.5f));
			Quaternion beforeRot = gameObject.transform.rotation;
			gameObject.transform.LookAt(pp);
			gameObject.transform.rotation = Quaternion.Lerp(beforeRot, gameObject.transform.rotation, t);
		}
		
		//FOV
		float newValue = 48.0f;
		gameObject.GetComponent<Camera>().fieldOfView += (newValue - gameObject.GetComponent<Camera>().fieldOfView) * dt * 0.25f;
		
		gameObject.transform.rotation = Quaternion.Lerp(prevRot, gameObject.transform.rotation, 0.1f);
		gameObject.transform.position = Vector3.Lerp(prevpos, gameObject.transform.position, 0.1f);
	}
	
	void OnBrakeFinishCamExit(float time)
	{}
	
	public void InitializeCam(GameCamera.InitializationData initializationData)
	{
		vehicle = initializationData.playerRef;
	}
}
