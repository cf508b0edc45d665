/*
 * Plays a pin's collision sound through an AudioSource that it adds to itself at Start, with
 * loudness taken from the impact speed.
 */
using UnityEngine;

/// <summary>
/// Manages the sound of the pin after a collision
/// </summary>
public class PinSound : MonoBehaviour 
{
	public AudioClip sndClip;

	protected AudioSource sndSource;
	public float volumeCoeff = 1.0f;
	
	protected float lastCollisionTime = -1000f;



	private void Start()
	{
		sndSource = gameObject.AddComponent<AudioSource>();
		sndSource.playOnAwake = false;
		sndSource.clip = sndClip;
		sndSource.loop = false;
		sndSource.volume = 1.0f;
		
		// Linear rolloff with maxDistance 100 makes the sound fade to silence 100 units from the
		// listener.
		sndSource.rolloffMode = AudioRolloffMode.Linear;
		sndSource.minDistance = 0.0f;
		sndSource.maxDistance = 100f;
		
		sndSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;

	}


	private void OnCollisionEnter(Collision collision)
	{
		sndSource.clip = sndClip;
		// Volume is relative speed × 0.01 × volumeCoeff; for example, 40 units/s with a
		// coefficient of 1 gives 0.4.
		sndSource.volume = collision.relativeVelocity.magnitude * 0.01f * volumeCoeff;
		SoundsManager.Instance.PlaySource(sndSource);
		lastCollisionTime = TimeManager.Instance.MasterSource.TotalTime;	
	}

}
