/*
 * Places a chase camera behind a vehicle each time OnFollowVehicleBackExec runs. It builds a frame
 * from three wheel positions and, past a dead zone, turns that frame toward the track tangent.
 * Yaw, roll, distance, field of view and rotation are smoothed toward targets driven by speed. The
 * enter method must run first: it resets the smoothed values, the first-frame flag and the pose
 * that the first two seconds blend from. StartOffsetInterpolation, SetSourceOffsetPlus and
 * StartCamShake only store targets, which later exec calls consume, and InitializeCam supplies the
 * vehicle and its VehicleTrackData, without which exec returns early.
 */
using UnityEngine;
using System;
using DALTETEC.Math;
using DALTETEC.Core;
using DALTETEC.Racing;

// Camera that follows the vehicle from back

public class FollowVehicleBack : MonoBehaviour
{	
	public GameObject vehicle;
	public VehicleTrackData trackData;

	public Vector3 pivotOffset;
	public Vector3 sourceOffset;
	public Vector3 targetOffset;

	public Vector3 sourceOffsetPlus = new Vector3(0.0f, 0.0f, 0.0f);

	/// <summary>
	/// Captured in Awake and restored by OnRestart, so offsets changed by an interpolation revert
	/// on restart.
	/// </summary>
	public Vector3 sourceOffsetOrig;
	public Vector3 targetOffsetOrig;
	
	/// <summary>
	/// Dead zone for the heading correction, about 0.094 radians; only the part of a misalignment
	/// beyond it turns the frame.
	/// </summary>
	public float MaxAngle = DALTETECMath.PI * 0.03f;
	
	/// <summary>
	/// When positive, caps the camera's world z; zero or less disables the cap.
	/// </summary>
	public float maxPosZ;

	protected Vector3 sourceOffsetStartInt;
	protected Vector3 targetOffsetStartInt;
	protected Vector3 sourceOffsetTo;
	protected Vector3 targetOffsetTo;
	protected float offsetIntLength = -1.0f;
	/// <summary>
	/// A value of zero or less marks no interpolation in progress; exec treats only a positive
	/// start time as active.
	/// </summary>
	protected float offsetStartIntTime = -1.0f;
	protected bool linearOffsetInt;
	
	// Settings

	public bool keepCenterOfRoad = true;
	/// <summary>
	/// Scales the vehicle's transversal value before the track is sampled; exec moves it toward 0.2
	/// or 1.0 at 0.5 per second, depending on keepCenterOfRoad.
	/// </summary>
	public float keepCenterOfRoadCoeff = 1.0f;
	public float yawMultiplier = 0.1575f;
	public float latOffsetMult = 0.013499999f;
	public float rollMultiplier = 0.125f;
	public float offsetBase = 0.95f;
	public float offsetMultiplier = 0.00315f;
	public float offsetMaxSpeed = 205.0f * VehicleUtils.ToMetersPerSecs;
	public bool tokenOrientation = true;
	
	public float pitchValue = 0.5f;
	public float rollValue = 0.1f;

	protected float yawAngle;
	protected float rollAngle;
	protected float offset = 1.0f;
	protected float latOffset;
	
	protected DALTETECQuaternion prevRotation;
	protected bool firstFrame = true;
	
	protected DALTETECVector3 noise = new DALTETECVector3();
	/// <summary>
	/// Time at which the current shake ends; exec shakes while the time is at or before it.
	/// </summary>
	protected float noiseTimer = -1.0f;
	protected float noiseIntensity = 1.0f;
	protected float noiseDuration = 1.0f;
	protected bool noiseProgressive = false;

	/// <summary>
	/// Target that offsetMultiplier approaches at 5 per second in exec; enter resets it to the
	/// current offsetMultiplier.
	/// </summary>
	[NonSerialized] public float offsetMultiplierTo;

	protected DALTETECVector3 tokenTangent;

	protected Vector3 sourceOffsetPlusTo = new Vector3(0.0f, 0.0f, 0.0f);
	protected float sourceOffsetPlusInt = 5.0f;
	
	/// <summary>
	/// Together with _prevPos and _prevRot, drives the blend from the pose held at enter over the
	/// first two seconds.
	/// </summary>
	protected float _enterTimer;

	protected DALTETECVector3 _prevPos;
	protected DALTETECQuaternion _prevRot;

	protected float _fieldOfViewTo;

	protected float _changeGearTimer;
	/// <summary>
	/// Smoothed negative speed bias after a gear change, which shortens the follow distance for a
	/// moment.
	/// </summary>
	protected float moreOffset;
	protected int _prevGear;

	private void Awake()
	{
		sourceOffsetOrig = sourceOffset;
		targetOffsetOrig = targetOffset;
	}

	/// <summary>
	/// Records the current offsets as start values along with the master clock time, and exec then
	/// blends toward the targets over _timeLength. A start time of zero or less leaves the blend
	/// inactive.
	/// </summary>
	public void StartOffsetInterpolation(Vector3 _sourceOffsetTo, Vector3 _targetOffsetTo, float _timeLength, bool _linearOffsetInt = true)
	{
		sourceOffsetStartInt = sourceOffset;
		targetOffsetStartInt = targetOffset;
		sourceOffsetTo = _sourceOffsetTo;
		targetOffsetTo = _targetOffsetTo;
		offsetIntLength = _timeLength;
		offsetStartIntTime = TimeManager.Instance.MasterSource.TotalTime;
		linearOffsetInt = _linearOffsetInt;
	}

	/// <summary>
	/// Only sets the target and the per-second rate; exec lerps sourceOffsetPlus toward it on every
	/// call.
	/// </summary>
	public void SetSourceOffsetPlus(Vector3 _sourceOffsetPlus, float _int)
	{
		sourceOffsetPlusTo = _sourceOffsetPlus;
		sourceOffsetPlusInt = _int;
	}
	
	public void StartCamShake(GameCamera.ShakeData shakeData)
	{
		// A new shake is dropped only when the current one is still running at the new shake's
		// time and the new one is weaker; otherwise it replaces the current one outright.
		if(shakeData.time - noiseTimer < 0.0f && shakeData.intensity < noiseIntensity)
			return;
		
		noiseTimer = shakeData.time + shakeData.duration;
		noiseIntensity = shakeData.intensity;
		noiseProgressive = shakeData.progressive;
		noiseDuration = shakeData.duration;
	}

	/// <summary>
	/// Resets the smoothed state so the first exec starts from offsetBase and seeds prevRotation
	/// and tokenTangent, and stores the present pose and time for the two-second blend-in.
	/// </summary>
	void OnFollowVehicleBackEnter(float time)
	{
		yawAngle = 0.0f;
		rollAngle = 0.0f;
		offset = offsetBase;
		latOffset = 0.0f;
		firstFrame = true;
		
		_enterTimer = time;
		_prevPos = base.transform.position;
		_prevRot = base.transform.rotation;
		_fieldOfViewTo = gameObject.GetComponent<Camera>().fieldOfView;
		_changeGearTimer = -1.0f;
		_prevGear = 1;
		moreOffset = 0.0f;

		sourceOffsetPlus = new Vector3(0.0f, 0.0f, 0.0f);
		sourceOffsetPlusTo = new Vector3(0.0f, 0.0f, 0.0f);
		offsetStartIntTime = -1.0f;
		offsetMultiplierTo = offsetMultiplier;
	}
	
	public void OnFollowVehicleBackExec(float time)
	{
		// Early returns skip the whole update, and firstFrame stays set until a call completes.
		if (null == vehicle || !VehiclesManager.Instance.HasVehicle(vehicle))
			return;
		
		if (null == trackData)
			return;
		
		if (trackData.TokenTangent.sqrMagnitude <= DALTETECMath.SqrEpsilon)
			return;
		
		float deltaTime = Time.fixedDeltaTime;

		if (offsetStartIntTime > 0.0f)
		{
			// Linear mode lerps from the stored start values, so t of 0.5 lands halfway. The other
			// mode lerps from the current values on each call, which gives an ease-out that still
			// snaps to the target once t reaches 1.
			float t = (time - offsetStartIntTime) / offsetIntLength;
			
			if (t >= 1.0f)
			{
				offsetStartIntTime = -1.0f;
				sourceOffset = sourceOffsetTo;
				targetOffset = targetOffsetTo;
			}
			else
			{
				if (linearOffsetInt)
				{
					sourceOffset = Vector3.Lerp(sourceOffsetStartInt, sourceOffsetTo, t);
					targetOffset = Vector3.Lerp(targetOffsetStartInt, targetOffsetTo, t);
				}
				else
				{
					sourceOffset = Vector3.Lerp(sourceOffset, sourceOffsetTo, t);
					targetOffset = Vector3.Lerp(targetOffset, targetOffsetTo, t);
				}
			}
		}

		// Wheels 0, 2 and 3 give a forward edge (0 minus 2) and a lateral edge (3 minus 2), and
		// the camera frame is built from these.
		DALTETECVector3 frontLeft = VehiclesManager.Instance.GetWheelWorldPosition(vehicle, 0);
		DALTETECVector3 backLeft = VehiclesManager.Instance.GetWheelWorldPosition(vehicle, 2);
		DALTETECVector3 backRight = VehiclesManager.Instance.GetWheelWorldPosition(vehicle, 3);
		
		DALTETECVector3 dirLeft = frontLeft - backLeft;
		DALTETECVector3 dirRight = backRight - backLeft;
		
		dirLeft.Normalize();
		dirRight.Normalize();
		
		// Removes the vertical part of the lateral edge; if that edge was vertical, the horizontal
		// perpendicular of the forward edge is used instead.
		DALTETECVector3 right = dirRight - DALTETECVector3.Dot(dirRight, DALTETECVector3.up) * DALTETECVector3.up;
		
		if (right.sqrMagnitude < DALTETECMath.SqrEpsilon)
			right = DALTETECVector3.Cross(dirLeft, DALTETECVector3.up);
		
		right.Normalize();
		
		DALTETECVector3 vrxAxis = DALTETECVector3.Rotate(right, dirRight, rollValue);
		DALTETECVector3 vrzAxis = DALTETECVector3.Cross(vrxAxis, DALTETECVector3.up);
		
		vrzAxis.Normalize();
		
		DALTETECVector3 pivot = pivotOffset;
		
		if (null != trackData && tokenOrientation)
		{
			if(firstFrame || trackData.TokenTangent.sqrMagnitude > DALTETECMath.SqrEpsilon)
				tokenTangent = trackData.TokenTangent;
			
			// dotX and dotZ are the dot and cross products of the tangent and a car axis in the XZ
			// plane, so Atan2 gives their signed heading difference in radians.
			float dotX = tokenTangent.x * dirLeft.x + tokenTangent.z * dirLeft.z;
			float dotZ = tokenTangent.x * dirLeft.z - tokenTangent.z * dirLeft.x;
			
			float dotX2 = tokenTangent.x * vrzAxis.x + tokenTangent.z * vrzAxis.z;
			float dotZ2 = tokenTangent.x * vrzAxis.z - tokenTangent.z * vrzAxis.x;
			
			float angle = DALTETECMath.Atan2(dotZ, dotX);
			float angle2 = DALTETECMath.Atan2(dotZ2, dotX2);
			
			float angleVar = 0.0f;
			float angleSum = 0.0f;

			DALTETECQuaternion q = new DALTETECQuaternion(0.0f, 0.0f, 0.0f, 1.0f);
			DALTETECQuaternion q2 = new DALTETECQuaternion(0.0f, 0.0f, 0.0f, 1.0f);

			// Only the excess beyond MaxAngle turns the axis, halved for the quaternion's
			// half-angle. For example, an angle of 0.2 leaves an excess of 0.1058, so angleVar is
			// 0.1058/3.0474, about 0.035, and q turns by 0.1058 about world y. Within MaxAngle of
			// ±PI, the angle is first pushed out by the shortfall.
			if (angle > MaxAngle || angle < -MaxAngle)
			{
				angleVar = (DALTETECMath.Abs(angle) - MaxAngle) / (DALTETECMath.PI - MaxAngle);

				angleSum = DALTETECMath.PI - DALTETECMath.Abs(angle);

				if (angleSum < MaxAngle)
				{
					if (angle < 0.0f)
						angle -= (MaxAngle - angleSum);
					else
						angle += (MaxAngle - angleSum);
				}

				angle = angle < 0.0f ? angle + MaxAngle : angle - MaxAngle;
				angle *= 0.5f;
				
				q.y = DALTETECMath.Sin(angle);
				q.w = DALTETECMath.Cos(angle);	
				
				q.Normalize();
			}

			// Same correction for the horizontal forward axis; angleVar keeps the larger of the
			// two normalized excesses, which ranges from 0 to 1.
			if (angle2 > MaxAngle || angle2 < -MaxAngle)
			{
				angleVar = DALTETECMath.Max(angleVar, (DALTETECMath.Abs(angle2) - MaxAngle) / (DALTETECMath.PI - MaxAngle));
				
				angleSum = DALTETECMath.PI - DALTETECMath.Abs(angle2);
				
				if (angleSum < MaxAngle)
				{
					if (angle2 < 0.0f)
						angle2 -= (MaxAngle - angleSum);
					else
						angle2 += (MaxAngle - angleSum);
				}
				
				angle2 = angle2 < 0.0f ? angle2 + MaxAngle : angle2 - MaxAngle;
				angle2 *= 0.5f;
				
				q2.y = DALTETECMath.Sin(angle2);
				q2.w = DALTETECMath.Cos(angle2);	
				
				q2.Normalize();
			}

			// Pulls the pivot back by up to 1.25 units as the misalignment grows.
			pivot.z -= angleVar * 1.25f;

			q.Rotate(dirLeft, out dirLeft);
			q2.Rotate(vrzAxis, out vrzAxis);

			// The lateral axis turns by the halfway blend of both corrections.
			q = DALTETECQuaternion.Slerp(q, q2, 0.5f);

			q.Rotate(vrxAxis, out vrxAxis);
		}

		// vrDir becomes the camera's forward axis, shaped by pitchValue, and vrzAxis2 completes
		// the frame as its up axis.
		DALTETECVector3 vrDir = DALTETECVector3.Rotate(vrzAxis, dirLeft, pitchValue);
		DALTETECVector3 vrzAxis2 = DALTETECVector3.Cross(vrDir, vrxAxis);
		
		IVehiclePhysics vehiclePhysic = VehiclesManager.Instance.GetVehicleInterface(vehicle);
		DALTETECVector3 direction = vehiclePhysic.Velocity;
		
		// Velocity projected onto the frame: sideways speed drives yaw, roll and lateral offset,
		// and forward speed drives field of view and distance.
		float speedSide = DALTETECVector3.Dot(direction, vrxAxis);
		float speedFront = DALTETECVector3.Dot(direction, vrDir);

		VehiclePhysics vp = vehicle.GetComponent<VehiclePhysics>();

		float nitroInc = 0.0f;

		if (vp.EngineNitroPower > 0)
			nitroInc = 4.0f * Mathf.Clamp(speedFront * 0.01f, 0.0f, 1.0f);

		// The target is 60, plus up to 15 as forward speed reaches 300 times ToMetersPerSecs, plus
		// up to 4 with nitro; at half that speed without nitro it is 67.5. The camera approaches
		// it at rate 5.
		_fieldOfViewTo = 60.0f + Mathf.Clamp(speedFront / (300.0f * VehicleUtils.ToMetersPerSecs), 0.0f, 1.0f) * 15.0f + nitroInc;

		gameObject.GetComponent<Camera>().fieldOfView += (_fieldOfViewTo - gameObject.GetComponent<Camera>().fieldOfView) * deltaTime * 5.0f;

		// This local shadows the field. For one second after a gear change it rises from -10 to 0
		// (for example, -5 at 0.5 seconds), and the field follows it at rate 7.
		float moreOffset = 0.0f;

		int gear = vp.GearBox.CurrentGear;

		if (gear != _prevGear)
		{
			_prevGear = gear;
			_changeGearTimer = time;
		}

		if (time - _changeGearTimer < 1.0f)
		{
			moreOffset = -10.0f * (1.0f - (time - _changeGearTimer));
		}

		this.moreOffset += (moreOffset - this.moreOffset) * deltaTime * 7.0f;

		DALTETECMatrix4x4 veMatrix;
		
		veMatrix = new DALTETECMatrix4x4();
		veMatrix.xAxis = vrxAxis;
		veMatrix.yAxis = vrzAxis2;
		veMatrix.zAxis = vrDir;
		
		// The pivot is expressed in the frame and added to the midpoint of wheels 0 and 3.
		DALTETECVector3 targetPosition = veMatrix.MultiplyVector(pivot) + 0.5f * (frontLeft + backRight);
		
		if (keepCenterOfRoad)
			keepCenterOfRoadCoeff = Mathf.MoveTowards(keepCenterOfRoadCoeff, 0.2f, deltaTime * 0.5f);
		else
			keepCenterOfRoadCoeff = Mathf.MoveTowards(keepCenterOfRoadCoeff, 1.0f, deltaTime * 0.5f);
		
		// Only the x of the sampled track point replaces the target's x.
		trackData.ForceUpdate();
		
		DALTETECVector3 p, tang;
		
		RacingManager.Instance.track.EvaluateAt(trackData.TrackBranch, trackData.TrackPosition, trackData.Trasversal * keepCenterOfRoadCoeff, trackData.branchesMask, out p, out tang);
		
		targetPosition.x = p.x;

		veMatrix.position = targetPosition;
	
		DALTETECQuaternion totalRotationSlerped = veMatrix.rotation;
		
		// The first frame seeds prevRotation unsmoothed; later frames slerp by min(8 × deltaTime,
		// 1).
		if (firstFrame)
			prevRotation = totalRotationSlerped;
		else
		{
    		totalRotationSlerped = DALTETECQuaternion.Slerp(prevRotation, totalRotationSlerped, DALTETECMath.Min(deltaTime * 8.0f, 1.0f));
			prevRotation = totalRotationSlerped;

			veMatrix.rotation = totalRotationSlerped;
		}
		
		float yawTo = -speedSide * yawMultiplier;
		yawAngle += (yawTo - yawAngle) * DALTETECMath.Min(1.0f, deltaTime * 4.0f);
		
		float rollTo = speedSide * rollMultiplier;
		rollAngle += (rollTo - rollAngle) * DALTETECMath.Min(1.0f, deltaTime * 4.0f);
		
		offsetMultiplier = Mathf.MoveTowards(offsetMultiplier, offsetMultiplierTo, deltaTime * 5.0f);

		// With default settings at 50 m/s (below offsetMaxSpeed), this gives 0.95 + 50 × 0.00315 ≈
		// 1.108.
		float offsetTo = offsetBase + DALTETECMath.Abs(DALTETECMath.Min(speedFront + this.moreOffset, offsetMaxSpeed)) * offsetMultiplier;
		offset += (offsetTo - offset) * DALTETECMath.Min(1.0f, deltaTime * 8.0f);
		
		float latOffsetTo = -speedSide * latOffsetMult;
		latOffset += (latOffsetTo - latOffset) * DALTETECMath.Min(1.0f, deltaTime * 6.0f);
		
		// tot scales only the up part of targetOffset and the forward part of sourceOffset, so
		// those components end up multiplied by offset; at 1.108, the camera's forward offset
		// grows by about 10.8%.
		float tot = (offset - 1);
		
		DALTETECVector3 targetDistance = DALTETECVector3.up * (tot * DALTETECVector3.Dot(targetOffset, DALTETECVector3.up));
		
		targetDistance.IncrementBy(targetOffset);
		targetDistance = veMatrix * targetDistance;
		
		DALTETECVector3 sourceDistance = DALTETECVector3.forward * (tot * DALTETECVector3.Dot(sourceOffset, DALTETECVector3.forward));
		
		sourceDistance.IncrementBy(sourceOffset);
		
		sourceOffsetPlus = DALTETECVector3.Lerp(sourceOffsetPlus, sourceOffsetPlusTo, deltaTime * sourceOffsetPlusInt);
		sourceDistance.IncrementBy(sourceOffsetPlus);

		sourceDistance.x += latOffset;
		
		// The yaw about world up moves only the camera position; quat is then reused as the roll
		// around vrDir that gives LookAt its up vector.
		DALTETECQuaternion quat = DALTETECQuaternion.AngleAxis(yawAngle, DALTETECVector3.up) * totalRotationSlerped;
		DALTETECVector3 vwSourceDiff = targetPosition + quat * sourceDistance;
		
		quat.SetAngleAxis(rollAngle, vrDir);

		bool isShaking = false;

		// While the shake lasts, the noise chases a fresh random target on each call. In
		// progressive mode, the target shrinks with the fraction of the shake remaining, such as
		// 0.25 when a quarter is left. Afterwards, the noise decays at rate 5.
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

		if (maxPosZ > 0.0f && vwSourceDiff.z > maxPosZ)
		{
			vwSourceDiff.z = maxPosZ;
		}

		gameObject.transform.position = vwSourceDiff;
		gameObject.transform.LookAt((Vector3)(targetDistance + noise), (Vector3)(quat * DALTETECVector3.up));

		// For two seconds after enter, the stored pose moves toward the computed one by a factor
		// growing from 0 to 1 and overrides the transform; after that, the computed pose is used
		// directly.
		float fdtimer = (time - _enterTimer) * 0.5f;

		if (fdtimer <= 1.0f)
		{
			_prevPos = DALTETECVector3.Lerp(_prevPos, vwSourceDiff, fdtimer);
			_prevRot = DALTETECQuaternion.Slerp(_prevRot, (DALTETECQuaternion)gameObject.transform.rotation, fdtimer);

			gameObject.transform.position = _prevPos;
			gameObject.transform.rotation = _prevRot;
		}

		// Moving forward with nitro requests a new shake through GameCamera on every call, stamped
		// with the current time and carrying a value scaled by forward speed.
		if (speedFront > 0.0f)
		{
			if (vp.EngineNitroPower > 0)
			{
				GameCamera.Instance.StartShake(new GameCamera.ShakeData(time, 0.15f, speedFront * 0.0055f, false));
			}
		}
		
		firstFrame = false;
	}

	private void OnFollowVehicleBackExit(float time)
	{
	}

	/// <summary>
	/// Takes the vehicle and its track data from playerRef and cancels any offset interpolation.
	/// </summary>
	public void InitializeCam(GameCamera.InitializationData initializationData)
	{
		vehicle = initializationData.playerRef;
		trackData = initializationData.playerRef.GetComponent<VehicleTrackData>();

		keepCenterOfRoad = true;
		offsetStartIntTime = -1.0f;
	}

	public void OnRestart()
	{
		keepCenterOfRoad = true;
		offsetStartIntTime = -1.0f;
		sourceOffset = sourceOffsetOrig;
		targetOffset = targetOffsetOrig;
	}
}
