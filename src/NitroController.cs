/*
 * Builds nitro flame effects on the vehicle's exhaust points and switches between a normal and a
 * super variant. Awake places a small and a large prefab at each entry of nitroPositions and two
 * flash effects at each entry of nitroFxPositions, and starts every system playing at zero
 * emission. OnWaitForStart silences everything and disables boosting. OnStartRace enables boosting
 * and picks the variant from the vehicle's nitro level, after which IsBoosting turns on the
 * matching set.
 */
using UnityEngine;
using System.Collections.Generic;

public class NitroController : MonoBehaviour {
	public GameObject chassisRb; 
	public GameObject nitroSmallPrefab;
	public GameObject nitroPrefab;
	public Transform[] nitroPositions;
	public Transform[] nitroFxPositions;
	public GameObject nitroFxPrefab;
	public GameObject nitroColorFxPrefab;
	/// <summary>
	/// These two fields are reassigned for each entry of nitroFxPositions, so after Awake they
	/// point to the systems made for the last entry, and they stay null if that array is empty.
	/// </summary>
	protected ParticleSystem nitroFxParticles;
	protected ParticleSystem nitroColorFxParticles;
	
	protected List<ParticleSystem> smallParticleSystemList; 
	protected List<ParticleSystem> particleSystemList; 
	
	
	protected bool isEnabled;
	
	protected bool isSuperNitro = false;
	
	// Use this for initialization
	private void Awake() {
		particleSystemList = new List<ParticleSystem>();		
		smallParticleSystemList = new List<ParticleSystem>();	
		
		foreach(Transform child in nitroPositions) {
			GameObject nitroPos = child.gameObject; 
			GameObject part = Instantiate(nitroSmallPrefab, nitroPos.transform.position, nitroPos.transform.rotation) as GameObject;
			part.transform.parent = nitroPos.transform;
			// Collects every ParticleSystem in the instance, nested ones included, so that rate
			// changes reach all of them.
			ParticleSystem[] particleSystems = part.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem p in particleSystems) {
				smallParticleSystemList.Add (p);
			}					
			part = Instantiate(nitroPrefab, nitroPos.transform.position, nitroPos.transform.rotation) as GameObject;
			part.transform.parent = nitroPos.transform;
			particleSystems = part.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem p in particleSystems) {
				particleSystemList.Add (p);
			}		
		}	
		
		foreach(Transform child in nitroFxPositions) {
			GameObject nitroPos = child.gameObject; 
			GameObject go = Instantiate(nitroFxPrefab, nitroPos.transform.position, nitroPos.transform.rotation) as GameObject;
			go.transform.parent = nitroPos.transform; 			
			nitroFxParticles = go.GetComponent<ParticleSystem>();	
			nitroFxParticles.emissionRate = 0;
			nitroFxParticles.Play();				
			
			go = Instantiate(nitroColorFxPrefab, nitroPos.transform.position, nitroPos.transform.rotation) as GameObject;
			go.transform.parent = nitroPos.transform; 						
			nitroColorFxParticles = go.GetComponent<ParticleSystem>();	
			nitroColorFxParticles.emissionRate = 0;
			nitroColorFxParticles.Play();								
			
		}		
		
		foreach(var p in smallParticleSystemList) {
			p.emissionRate = 0;
			p.Play();
		}
		
	
		foreach(var p in particleSystemList) {
			p.emissionRate = 0;
			p.Play();
		}		

		isEnabled = false;
		isSuperNitro = false;

	}
	
	public void OnWaitForStart() {
		isEnabled = false;
		foreach(var p in smallParticleSystemList) {
			p.emissionRate = 0;
		}
		foreach(var p in particleSystemList) {
			p.emissionRate = 0;
		}		
		if(nitroColorFxParticles != null) {
			nitroColorFxParticles.emissionRate = 0;
		}
		if(nitroFxParticles != null) {
			nitroFxParticles.emissionRate = 0;		
		}
	}
	
	public void OnStartRace() {
		isEnabled = true;	
		// Any nitro level above 0 selects the super variant. The level is read from the
		// VehicleSetupController on the parent transform, so this object must sit directly under
		// it.
		isSuperNitro = ((VehicleSetupController)transform.parent.GetComponent<VehicleSetupController>()).vehicleInfo._nitroLevel > 0;
		
		foreach(var p in smallParticleSystemList) {
			p.emissionRate = 0;
		}
		foreach(var p in particleSystemList) {
			p.emissionRate = 0;
		}		
	}

	
	/// <summary>
	/// With value true, the chosen set emits at 8 and its flash at 100, and false drops both to 0.
	/// Calls are ignored before OnStartRace or after OnWaitForStart.
	/// </summary>
	public void IsBoosting(bool value) {
		if(isEnabled) {
		if(isSuperNitro) {
			foreach(var p in particleSystemList) {
				p.emissionRate = (value) ? 8 : 0;
			}	
			if(nitroColorFxParticles != null) {
				nitroColorFxParticles.emissionRate = (value) ? 100 : 0;
			}				
			
		}	else {
			foreach(var p in smallParticleSystemList) {
				p.emissionRate = (value) ? 8 : 0;
			}			
			if(nitroFxParticles != null) {
				nitroFxParticles.emissionRate = (value) ? 100 : 0;			
			}
		}
		}		
	}		
	

}
