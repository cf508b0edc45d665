using UnityEngine;
using DALTETEC.Math;

/// <summary>
/// Camera state FollowVehicleClassic: trails the vehicle along the track direction, distance behind and
/// height above it, easing into place, looking just over the car.
/// </summary>
public class FollowVehicleClassic : MonoBehaviour
{
	public GameObject vehicle;
	public VehicleTrackData trackData;
	public float distance = 6.0f;
	public float height = 2.2f;
	public float lookHeight = 0.8f;
	public float smoothing = 5.0f;

	protected bool firstFrame;

	void OnFollowVehicleClassicEnter(float time)
	{
		firstFrame = true;
	}

	void OnFollowVehicleClassicExec(float time)
	{
		if (vehicle == null)
			return;
		Vector3 target = vehicle.transform.position;
		Vector3 dir = trackData != null ? (Vector3)trackData.TokenTangent : vehicle.transform.forward;
		if (dir.sqrMagnitude <= DALTETECMath.SqrEpsilon)
			dir = vehicle.transform.forward;
		Vector3 wanted = target - dir.normalized * distance + Vector3.up * height;
		transform.position = firstFrame ? wanted : Vector3.Lerp(transform.position, wanted, Mathf.Clamp01(Time.fixedDeltaTime * smoothing));
		transform.LookAt(target + Vector3.up * lookHeight);
		firstFrame = false;
	}

	void OnFollowVehicleClassicExit(float time)
	{
	}
}
