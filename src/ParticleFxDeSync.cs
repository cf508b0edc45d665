using UnityEngine;

/// <summary>
/// Delays the launch of a particle effect by a random amount compared to the launch time of game.
/// </summary>
public class ParticleFxDeSync : MonoBehaviour 
{
	public float delayRandom = 2.0f;
	
	protected float startTime;
	protected bool started;
	protected bool effectStarted;
	
	
	private void Awake () 
	{
		startTime = -1.0f;
		started = false;
		effectStarted = false;
	}
	
	
	private void OnGarageStarted()
	{
		// Start is randomized between 25% and 100% of delayRandom, so with 2.0 each effect begins
		// 0.5–2 s later and copies fall out of sync.
		startTime = TimeManager.Instance.MasterSource.TotalTime + Random.Range(delayRandom * 0.25f, delayRandom);
		started = true;		
	}

	
	private void OnStartPageEnter()
	{
		startTime = TimeManager.Instance.MasterSource.TotalTime + Random.Range(delayRandom * 0.25f, delayRandom);
		started = true;		
	}
	
	
	private void Update () 
	{
		// effectStarted makes Play run only once; a negative startTime means no trigger has
		// arrived yet.
		if(!effectStarted && startTime > 0.0f && TimeManager.Instance.MasterSource.TotalTime > startTime)
		{
			GetComponent<ParticleSystem>().Play();
			effectStarted = true;
		}
	}
}
