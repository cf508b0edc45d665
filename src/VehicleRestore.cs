using UnityEngine;
using DALTETEC.Math;

/// <summary>
/// Puts a car back on the track, upright and at rest, when it has been overturned, far off the track
/// (trasversal beyond 1) or stuck for restoreDelay seconds. Cars whose track data is off (garage,
/// showroom) are left alone.
/// </summary>
public class VehicleRestore : MonoBehaviour
{
	public float restoreDelay = 2.0f;
	public float height = 0.7f;

	protected float badTime;

	void FixedUpdate()
	{
		VehicleTrackData trackData = GetComponent<VehicleTrackData>();
		GameVehicleAI ai = GetComponent<GameVehicleAI>();
		if (trackData == null || !trackData.enabled)
			return;
		bool bad = transform.up.y < 0.3f || Mathf.Abs(trackData.Trasversal) > 1.0f || (ai != null && ai.IsStuck);
		badTime = bad ? badTime + Time.fixedDeltaTime : 0.0f;
		if (badTime < restoreDelay)
			return;
		badTime = 0.0f;
		DALTETECVector3 pos, tangent;
		RacingManager.Instance.track.EvaluateAt(trackData.TrackBranch, trackData.TrackPosition, Mathf.Clamp(trackData.Trasversal, -0.3f, 0.3f), trackData.branchesMask, out pos, out tangent);
		rigidbody.position = (Vector3)pos + Vector3.up * height;
		rigidbody.rotation = Quaternion.LookRotation(tangent);
		rigidbody.velocity = Vector3.zero;
		rigidbody.angularVelocity = Vector3.zero;
		if (ai != null)
			ai.IsStuck = false;
		trackData.ForceUpdate();
	}
}
