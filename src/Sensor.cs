/*
 * Caches the VehicleController found on the parent object when the sensor starts.
 */
using UnityEngine;


public class Sensor : MonoBehaviour {
	
	protected VehicleController vehicleController = null;
	
	private void Start() {
		vehicleController = (VehicleController)gameObject.transform.parent.GetComponent<VehicleController>();
	}
	
}
