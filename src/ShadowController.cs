/*
 * Spawns optional shadow, light cone and neon models under the vehicle and keeps them lying flat
 * on the ground. Start instantiates only the prefabs that are set. Each physics step, FixedUpdate
 * places every model at the vehicle's x and z at a fixed height and keeps only the vehicle's yaw.
 * It also shrinks the shadow as the vehicle rolls or pitches.
 */
using UnityEngine;

public class ShadowController : MonoBehaviour {

	public GameObject shadowPrefab = null;
	public GameObject lightsConePrefab = null;
	public GameObject rallyNeonPrefab = null;
	
	protected GameObject vehicleRef = null;
	
	protected GameObject shadowModel = null;
	protected GameObject lightsConeModel = null;
	protected GameObject rallyNeonModel = null;
	
	public Vector3 lightScale = new Vector3(0.8f, 0.8f, 0.9f);
	
	// Use this for initialization
	private void Start () {
		vehicleRef = gameObject;
		if(shadowPrefab != null) {
			shadowModel = GameObject.Instantiate(shadowPrefab, vehicleRef.transform.position, vehicleRef.transform.rotation) as GameObject;
			shadowModel.transform.parent = vehicleRef.transform;
		}
		if(lightsConePrefab != null) {
			lightsConeModel = GameObject.Instantiate(lightsConePrefab, vehicleRef.transform.position, vehicleRef.transform.rotation) as GameObject;
			lightsConeModel.transform.parent = vehicleRef.transform;
			lightsConeModel.transform.localScale = lightScale;
		}
		if(rallyNeonPrefab != null) {
			rallyNeonModel = GameObject.Instantiate(rallyNeonPrefab, vehicleRef.transform.position, vehicleRef.transform.rotation) as GameObject;
			rallyNeonModel.transform.parent = vehicleRef.transform;
		}		
	}
	
	private void FixedUpdate () {
		Vector3 vehicleEuler = vehicleRef.transform.rotation.eulerAngles;
		float degY = vehicleEuler.z;
		float degX = vehicleEuler.x;
	
		
		vehicleEuler.x = 0;
		vehicleEuler.z = 0;
		
		// Dropping pitch and roll leaves only the heading for the ground models.
		Quaternion newRot = Quaternion.Euler( vehicleEuler );
		
		
		// Folds the roll angle into -180..180, so that 350 becomes -10 and counts as a 10 degree
		// tilt.
		if(degY > 180) {
			degY -= 360;
		} else if (degY < -180) {
			degY += 360;
		}
		
		if(degX > 180) {
			degX -= 360;
		}
		else if (degX < -180) {
			degX += 360;
		}		
		
		float shadowScaleV = 1;
		float degYA = Mathf.Abs (degY);
		// A level or upside-down vehicle gives 1 and one on its side gives 0. A roll of 45 or 135
		// gives 0.5, which the next mapping turns into 0.55 within 0.1..1, so the shadow never
		// fully vanishes.
		if(degYA <= 90) {
			shadowScaleV = 1 - (degYA / 90);
		}
		else {
			shadowScaleV = (degYA - 90) / 90;
		}
		shadowScaleV = 0.1f + (shadowScaleV * 0.9f);
	
		
		
		float shadowScaleH = 1;
		float degXA = Mathf.Abs (degX);
		if(degXA <= 90) {
			shadowScaleH = 1 - (degXA / 90);
		}
		else {
			shadowScaleH = (degXA - 90) / 90;
		}
		shadowScaleH = 0.1f + (shadowScaleH * 0.9f);
		
		
		
		if(shadowPrefab != null) {
			shadowModel.transform.position = new Vector3(vehicleRef.transform.position.x, 0.05f, vehicleRef.transform.position.z); 		
			shadowModel.transform.rotation = newRot;
			
			// Roll scales the shadow's x axis and pitch scales its z axis, while y stays 1.
			shadowModel.transform.localScale = new Vector3(shadowScaleV, 1, shadowScaleH);			
		}
		
		if(lightsConePrefab != null) {
			lightsConeModel.transform.position = new Vector3(vehicleRef.transform.position.x, 0.05f, vehicleRef.transform.position.z); 		
			lightsConeModel.transform.rotation = newRot;
		}
		
		if(rallyNeonPrefab != null) {
			rallyNeonModel.transform.position = new Vector3(vehicleRef.transform.position.x, 0.05f, vehicleRef.transform.position.z); 		
			rallyNeonModel.transform.rotation = newRot;
		}
		
		
	}
}
