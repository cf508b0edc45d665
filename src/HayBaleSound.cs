/*
 * Plays a clip when the object is hit, with volume scaled by impact speed. Start adds a silent,
 * non-looping AudioSource with linear falloff out to 50 units, and each collision sets its volume
 * and hands it to SoundsManager.
 */
using UnityEngine;

public class HayBaleSound : MonoBehaviour 
{
	public AudioClip sndClip;
	protected AudioSource sndSource;
	public float volumeCoeff = 1f;
	
	protected float lastCollisionTime = -1000f;
	
	void Start () 
	{
		sndSource = gameObject.AddComponent<AudioSource>();
		sndSource.playOnAwake = false;
		sndSource.clip = sndClip;
		sndSource.loop = false;
		sndSource.volume = 0f;
		sndSource.rolloffMode = AudioRolloffMode.Linear;
		sndSource.minDistance = 0f;
		sndSource.maxDistance = 50f;
		sndSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
	}
	
	void OnCollisionEnter(Collision collision) 
    {
		sndSource.clip = sndClip;
		// Volume grows linearly with impact speed; for example, a 20 unit/s hit with volumeCoeff 1
		// gives 20 × 0.01 = 0.2.
		sndSource.volume = collision.relativeVelocity.magnitude * 0.01f * volumeCoeff;
				
		SoundsManager.Instance.PlaySource(sndSource);
		
		lastCollisionTime = TimeManager.Instance.MasterSource.TotalTime;
	}	
}
