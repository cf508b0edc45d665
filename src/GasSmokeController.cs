/*
 * Spawns a smoke effect under each child whose name starts with "GasSmoke" and drives its emission
 * through the race start sequence. After Awake the smoke is silent; OnWaitForStart sets it to idle
 * at rate 2, and IsAccelerating(true) raises it to 8. OnStartRace silences it again, after which
 * IsAccelerating has no effect.
 */
using UnityEngine;
using System.Collections.Generic;



public class GasSmokeController : MonoBehaviour {

	public GameObject chassisRb; 
	public GameObject gasSmokePrefab;
	protected List<ParticleSystem> particleSystemList; 
	protected bool isEnabled;
	
	private void Awake() {
		particleSystemList = new List<ParticleSystem>();
		foreach(Transform child in gameObject.transform) {
			if(child.name.StartsWith("GasSmoke")) {
				GameObject nitroPos = child.gameObject; 
				GameObject part = Instantiate(gasSmokePrefab, nitroPos.transform.position, nitroPos.transform.rotation) as GameObject;
				part.transform.parent = nitroPos.transform;
				particleSystemList.Add(part.GetComponent<ParticleSystem>());
			}
		}		
		// The systems play at rate 0, so later calls only need to change the rate.
		foreach(var p in particleSystemList) {
			p.emissionRate = 0;
			p.Play();
		}
		isEnabled = false;
	}
	
	public void OnWaitForStart() {
		isEnabled = true;
		foreach(var p in particleSystemList) {
			p.emissionRate = 2;
		}
	}
	
	public void OnStartRace() {
		isEnabled = false;
		foreach(var p in particleSystemList) {
			p.emissionRate = 0;
		}
	}	
	
	public void IsAccelerating(bool value) {
		if(isEnabled) {
			foreach(var p in particleSystemList) {
				p.emissionRate = (value) ? 8 : 2;
			}
		}
	}
	
	

	

}
