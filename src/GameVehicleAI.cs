using UnityEngine;
using DALTETEC.Math;

/// <summary>
/// Drives a car toward targetPosition at targetSpeed by writing its VehicleInputs each physics step:
/// steering toward the target, full throttle below the target speed (times skill), braking above it or
/// while forceBrake is set. A negative target speed sets no limit: full throttle times skill. With a
/// target speed of 0 it brakes to a stop and then leaves the throttle to others, so a standing car can be
/// revved. IsStuck is raised when the car stays still under throttle.
/// </summary>
public class GameVehicleAI : MonoBehaviour
{
	public float targetSpeed;
	public DALTETECVector3 targetPosition;
	public bool forceBrake;
	public bool stuckControlEnabled;
	public bool IsStuck;
	/// <summary>Share of full throttle the driver uses, 1 for full.</summary>
	public float skill = 1.0f;
	/// <summary>Heading error, in degrees, that gives full steering.</summary>
	public float steeringRange = 30.0f;
	public float stuckTime = 3.0f;

	protected float steering;
	protected float stuckTimer;
	protected VehiclePhysics physics;

	public float Steering
	{
		get { return steering; }
		set { steering = value; }
	}

	void FixedUpdate()
	{
		if (physics == null)
			physics = GetComponent<VehiclePhysics>();
		if (physics == null || physics.Inputs == null)
			return;
		VehicleInputs inputs = physics.Inputs;

		Vector3 toTarget = (Vector3)targetPosition - transform.position;
		Vector3 forward = transform.forward;
		toTarget.y = 0.0f;
		forward.y = 0.0f;
		if (toTarget.sqrMagnitude > 0.01f && forward.sqrMagnitude > 0.0f)
		{
			float angle = Vector3.Angle(forward, toTarget);
			if (Vector3.Cross(forward, toTarget).y < 0.0f)
				angle = -angle;
			steering = Mathf.Clamp(angle / steeringRange, -1.0f, 1.0f);
		}
		inputs.Steering = steering;

		float speed = physics.CurrentSpeed;
		if (forceBrake)
			inputs.Throttle = -1.0f;
		else if (targetSpeed < 0.0f)
			inputs.Throttle = Mathf.Clamp01(skill);
		else if (targetSpeed > 0.0f)
			inputs.Throttle = speed < targetSpeed ? Mathf.Clamp01((targetSpeed - speed) * 0.5f) * Mathf.Clamp01(skill) : -Mathf.Clamp01((speed - targetSpeed) * 0.2f);
		else if (Mathf.Abs(speed) > 0.5f)
			inputs.Throttle = -1.0f;

		if (stuckControlEnabled && inputs.Throttle > 0.5f && Mathf.Abs(speed) < 0.5f)
			stuckTimer += Time.fixedDeltaTime;
		else
			stuckTimer = 0.0f;
		if (stuckTimer > stuckTime)
			IsStuck = true;
	}
}
