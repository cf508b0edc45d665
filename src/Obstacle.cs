/*
 * Remembers an obstacle's starting pose and tells a VehicleController when one of its colliders
 * enters or leaves the obstacle's trigger. Initialize switches any trigger SphereCollider off and
 * OnStartRace switches it back on, so triggers only count during a race. OnRestart returns the
 * obstacle to its Start pose and stops it, but only when it has a Rigidbody.
 */
using UnityEngine;

public class Obstacle : MonoBehaviour {
    public Vector3 centerOfMass = new Vector3(0.0f, 0.0f, 0.0f);

	protected Vector3 pos;
	protected Quaternion rot;
	
	protected Rigidbody	rb;
	
	private void Start () 
    {
		rb = GetComponent<Rigidbody>();
		
		// This pose, captured once, is what OnRestart restores.
		pos = transform.position;
		rot = transform.rotation;
	}
	
	private void OnTriggerEnter(Collider other)
	{
		// The controller is looked up on the parent of the entering collider, so only colliders
		// that are direct children of the vehicle object register.
		VehicleController vehicleFitted = other.transform.parent.GetComponent<VehicleController>();
		
		if(null == vehicleFitted)
		{
			return;
		}
		
		vehicleFitted.AddObstacle(this.gameObject);		
	}
	
	private void OnTriggerExit(Collider other)
	{
		VehicleController vehicleFitted = other.transform.parent.GetComponent<VehicleController>();
		
		if(null == vehicleFitted)
		{
			return;
		}
		
		vehicleFitted.RemoveObstacle(this.gameObject);
	}
	
	public void Initialize () 
	{
		gameObject.SetActiveRecursively(true);
		
		SphereCollider collider = gameObject.GetComponent<SphereCollider>();
		
		if(collider != null && collider.isTrigger)
		{
			collider.enabled = false;
		}
	}
	
	public void OnStartRace()
	{
		SphereCollider collider = gameObject.GetComponent<SphereCollider>();
		
		if(collider != null && collider.isTrigger)
		{
			collider.enabled = true;
		}
	}
	
	public void OnRestart()
	{
		if(rb != null)
		{
			transform.position = pos;
			transform.rotation = rot;
			rb.velocity = new Vector3(0.0f, 0.0f, 0.0f);
			rb.angularVelocity = new Vector3(0.0f, 0.0f, 0.0f);
		}
	}
}
