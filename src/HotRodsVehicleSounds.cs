using UnityEngine;
using DALTETEC.Racing;

/// <summary>
/// Engine sound: a looping AudioSource whose pitch follows the engine RPM and whose volume follows the
/// throttle, scaled by volumeCoeff (volumeCoeffOrig keeps the car's own level).
/// </summary>
public class HotRodsVehicleSounds : MonoBehaviour
{
	public AudioClip engineClip;
	public float volumeCoeff = 1.0f;
	public float volumeCoeffOrig = 1.0f;
	public float minPitch = 0.5f;
	public float maxPitch = 2.0f;

	protected AudioSource engineSource;
	protected VehiclePhysics physics;

	/// <summary>
	/// Starts the engine loop.
	/// </summary>
	public void Init()
	{
		physics = GetComponent<VehiclePhysics>();
		if (engineSource == null)
		{
			engineSource = gameObject.AddComponent<AudioSource>();
			engineSource.playOnAwake = false;
			engineSource.loop = true;
		}
		engineSource.clip = engineClip;
		ResetSounds();
		if (SoundsManager.Instance != null)
			SoundsManager.Instance.PlaySource(engineSource);
		else
			engineSource.Play();
	}

	/// <summary>
	/// Back to the idle sound.
	/// </summary>
	public void ResetSounds()
	{
		if (engineSource == null)
			return;
		engineSource.pitch = minPitch;
		engineSource.volume = volumeCoeff * 0.5f;
	}

	void Update()
	{
		if (engineSource == null || physics == null)
			return;
		Engine engine = physics.Engine;
		float rev = Mathf.Clamp01((engine.RPM - engine.RPMStart) / (engine.RPMLimit - engine.RPMStart));
		engineSource.pitch = Mathf.Lerp(minPitch, maxPitch, rev);
		engineSource.volume = volumeCoeff * (0.5f + 0.5f * Mathf.Clamp01(engine.Throttle));
	}

	void OnDisable()
	{
		if (engineSource != null)
			engineSource.Stop();
	}
}
