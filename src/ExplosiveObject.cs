/*
 * Breaks an object on a hard vehicle hit. The hit slows the vehicle, the hit is announced,
 * particle templates play and the object hides shortly after. Start sorts children into templates
 * and graphics, OnCollisionEnter starts the timer, Update finishes it, and OnRestart brings the
 * object back.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExplosiveObject : MonoBehaviour
{
	protected GameObject gfx;
	protected bool exploded;
	
	public bool Exploded
	{
		get
		{
			return exploded;
		}
	}
	
	protected List<GameObject> particles = new List<GameObject>();
	
	void Start()
	{
		foreach (Transform child in transform)
		{
			// Children with this prefix become particle templates. Any other child is kept as gfx,
			// and the last one found wins.
			if (child.name.StartsWith("Particle"))
			{
				particles.Add(child.gameObject);
			}
			else
			{
				gfx = child.gameObject;
			}
		}
		
		exploded = false;
		explosionTimer = -1f;
	}
	
	protected float explosionTimer = -1f;
	
	void OnCollisionEnter(Collision collision)
    {
        // Impacts below 5 units per second of relative speed are ignored entirely.
        if (collision.relativeVelocity.magnitude < 5.0f)
        {
            return;
        }

		float time = TimeManager.Instance.MasterSource.TotalTime;
		if (!exploded)
        {
			// check if exploded by PLAYER
            if (collision.rigidbody != null)
            {
                VehiclePhysics playerComp = collision.rigidbody.gameObject.GetComponent<VehiclePhysics>();

                if (playerComp == null)
                {
                    return;
                }

                if (playerComp != null)
                {
                    VehicleTrackData vehicleTrackData = collision.rigidbody.gameObject.GetComponent<VehicleTrackData>();
                    // Removes 5% of the speed along the track tangent, so 20 along the tangent
                    // becomes 19.
                    Vector3 slowingImpulse = Vector3.Dot(playerComp.rigidbody.velocity, vehicleTrackData.TokenTangent) * vehicleTrackData.TokenTangent * 0.05f;

                    playerComp.rigidbody.velocity = playerComp.rigidbody.velocity - slowingImpulse;
                }
			
    			LevelRoot.Instance.BroadcastMessage("ExplosiveObjectHitted", gameObject, SendMessageOptions.DontRequireReceiver);
                
                gameObject.BroadcastMessage("OnHit", collision, SendMessageOptions.DontRequireReceiver);

                exploded = true;
    			explosionTimer = time;
            }
		}
		
		// Runs for every hit that passes the speed check, including later hits and hits without a
		// rigidbody. Only rigidbodies lacking VehiclePhysics returned above.
		foreach (GameObject part in particles)
        {

			ParticleSystem tmp = Instantiate(part.renderer.particleSystem, collision.contacts[0].point, Quaternion.identity) as ParticleSystem;
			tmp.Play();
			Destroy(tmp.gameObject, 4f);
		}
	}
	
	void Update()
    {
		if (explosionTimer != -1f)
		{
			float time = TimeManager.Instance.MasterSource.TotalTime;
			if (time - explosionTimer > 0.125f)
			{
				// Deactivating the object stops its own Update, so this burst at the object's
				// position plays once.
				gameObject.SetActiveRecursively(false);
				
				foreach (GameObject part in particles)
				{
					ParticleSystem tmp = Instantiate(part.renderer.particleSystem, transform.position, Quaternion.identity) as ParticleSystem;
					tmp.Play();
					Destroy(tmp.gameObject, 4f);
				}
			}
		}		
	}
	
	public void OnRestart()
    {
        exploded = false;
        explosionTimer = -1f;

        gameObject.SetActiveRecursively(true);
	}
	
}
