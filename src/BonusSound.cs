/*
 * Builds a non-looping AudioSource at Start that is audible up to 50 units with linear falloff,
 * and plays the clip through SoundsManager on each OnBonus.
 */
using UnityEngine;

public class BonusSound : MonoBehaviour 
{
	public AudioClip sndClip;
	protected AudioSource sndSource;
	
	// Use this for initialization
	void Start () 
	{
		sndSource = (AudioSource)gameObject.AddComponent<AudioSource>();
		sndSource.playOnAwake = false;
		sndSource.clip = sndClip;
		sndSource.loop = false;
		sndSource.volume = 1.0f;
		sndSource.rolloffMode = AudioRolloffMode.Linear;
		sndSource.minDistance = 0.0f;
		sndSource.maxDistance = 50.0f;
		sndSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
	}
	
	public void OnBonus() {
		sndSource.clip = sndClip;
		SoundsManager.Instance.PlaySource(sndSource);
	}
}
