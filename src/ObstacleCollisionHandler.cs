using UnityEngine;


/// <summary>
/// Manages the collision of an obstacle with a vehicle: slows the obstacle's horizontal motion
/// and notifies the vehicle. Further hits are ignored until the handler is restarted.
/// </summary>
public class ObstacleCollisionHandler : MonoBehaviour 
{
	protected float lastHitTimer;
	protected Rigidbody rb;
	
	// Use this for initialization
	private void Start () 
	{
		// A negative value means not hit yet; any hit time stored later is positive and blocks
		// further hits until OnRestart.
		lastHitTimer = -1.0f;
		
		rb = GetComponent<Rigidbody>();
	}
	
	
	/// <summary>
	/// On hitting a vehicle, sends it an object collision event
	/// </summary>
	/// <param name='collision'>
	/// If the hit object has a VehiclePhysics component then the event is fired
	/// </param>
	void OnCollisionEnter(Collision collision)
	{
		VehiclePhysics vehHit = collision.transform.gameObject.GetComponent<VehiclePhysics>();
		
		bool hitting = vehHit != null;

		if(!hitting)
			return;

		if(lastHitTimer > 0.0f)
			return;


		lastHitTimer = TimeManager.Instance.MasterSource.TotalTime;;

		// Horizontal x speed becomes 35% of the total speed, keeping its direction. For example, a
		// speed magnitude of 10 gives an x of ±3.5, while y and z are kept.
		rb.velocity = new Vector3(Mathf.Sign(rb.velocity.x) * rb.velocity.magnitude * 0.35f, rb.velocity.y, rb.velocity.z);
		
		collision.transform.gameObject.SendMessage("OnObjectCollision", new ObjectCollisionEvents.ObjectCollisionData(collision, this.gameObject));
	}

	
	public void OnRestart()
	{
		// Re-arms the handler so the next vehicle hit is processed again.
		lastHitTimer = -1.0f;
	}
}
