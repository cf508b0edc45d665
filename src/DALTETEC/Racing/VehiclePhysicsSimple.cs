using UnityEngine;
using DALTETEC.Math;

namespace DALTETEC.Racing
{
	/// <summary>
	/// Fallback vehicle model for cars without VehiclePhysics: constant acceleration along the car's
	/// forward axis up to maxSpeed, and a turn rate proportional to steering.
	/// </summary>
	public class VehiclePhysicsSimple : MonoBehaviour, IVehiclePhysics
	{
		public float acceleration = 6.0f;
		public float maxSpeed = 60.0f;
		public float turnRate = 60.0f;

		public DALTETECVector3 Velocity
		{
			get { return rigidbody.velocity; }
		}

		void FixedUpdate()
		{
			VehicleInputs inputs = GetComponent<VehicleInputs>();
			if (inputs == null)
				return;
			float dt = Time.fixedDeltaTime;
			Vector3 v = rigidbody.velocity;
			float speed = Mathf.Clamp(Vector3.Dot(v, transform.forward) + inputs.Throttle * acceleration * dt, 0.0f, maxSpeed);
			rigidbody.velocity = transform.forward * speed + Vector3.up * v.y;
			rigidbody.MoveRotation(rigidbody.rotation * Quaternion.Euler(0.0f, inputs.Steering * turnRate * dt * Mathf.Clamp01(speed), 0.0f));
		}
	}
}
