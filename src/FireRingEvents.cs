/*
 * When the car reaches the fire ring, its position is moved onto the ring's plane. Inside the ring
 * it is pushed toward the centre; outside it is pushed away and its velocity is halved.
 */
using UnityEngine;

public class FireRingEvents : MonoBehaviour
{
    protected Rigidbody rb;
    protected VehiclePhysics vehiclePhysics;
	
	protected GameObject fireRingGO;
	
    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        vehiclePhysics = GetComponent<VehiclePhysics>();
	}
	
	void Start()
	{
		fireRingGO = LevelRoot.Instance.transform.FindChild("FIRERAMP").GetChild(0).gameObject;
	}

    public void OnFireRingEnter()
    {
		Vector3 rbPos = rb.transform.position;
		rbPos.z = fireRingGO.transform.position.z;
		if (Gameplay.Instance.IsPosInsideRing(rbPos))
		{
        	rb.AddForce(-(rbPos-fireRingGO.transform.position).normalized*100000f, ForceMode.Force);
		}
		else
		{
	        rb.AddForce((rbPos-fireRingGO.transform.position).normalized*250000f, ForceMode.Force);
			rb.velocity = new Vector3(rb.velocity.x*0.5f, rb.velocity.y*0.5f, rb.velocity.z*0.5f);
		}
	}
}
