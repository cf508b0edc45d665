/*
 * Spawns short-lived sparkle particle effects on a vehicle: one at each collision contact it is
 * told about, and two along one side when a two-wheel run ends badly. Each spawned system is
 * parented to the vehicle and destroyed after one second.
 */
using UnityEngine;



public class VehicleSparkles : MonoBehaviour {
	
	public	ParticleSystem		sparkleParticleSystem;
	
	protected	float 			sizeX;
	protected	float 			sizeZ;
	protected	GameObject		go;
	
	// Use this for initialization
	void Awake () {
		// Half the box collider's extents, used as local offsets for the side sparkles.
		sizeX = gameObject.GetComponent<BoxCollider>().size.x*0.5f;
		sizeZ = gameObject.GetComponent<BoxCollider>().size.z*0.5f;
	}
	
	public void Collision( ContactPoint contact ){
		ParticleSystem ps=GameObject.Instantiate( sparkleParticleSystem, contact.point, Quaternion.identity ) as ParticleSystem;
		ps.gameObject.transform.parent = gameObject.transform;
		GameObject.Destroy( ps.gameObject , 1 );
	}

   	public void OnEndTwoWheels(bool good){
		if(good == false){
			// Local points on the negative-X side, one at the +Z half-length and one at the
			// middle, each with start size 10.
			ParticleSystem ps1=GameObject.Instantiate( sparkleParticleSystem, transform.TransformPoint( new Vector3( -sizeX, 0, sizeZ) ), Quaternion.identity ) as ParticleSystem;
			ps1.gameObject.transform.particleSystem.startSize  = 10;
			ps1.gameObject.transform.parent = gameObject.transform;
			GameObject.Destroy( ps1.gameObject , 1 );

			ParticleSystem ps2=GameObject.Instantiate( sparkleParticleSystem, transform.TransformPoint( new Vector3( -sizeX, 0, 0) ), Quaternion.identity ) as ParticleSystem;
			ps2.gameObject.transform.particleSystem.startSize  = 10;
			ps2.gameObject.transform.parent = gameObject.transform;
			GameObject.Destroy( ps2.gameObject , 1 );
		}
	}

}
