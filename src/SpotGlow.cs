/*
 * Shows this object and its children when a race starts or restarts, and hides them on a hit.
 */
using UnityEngine;

public class SpotGlow : MonoBehaviour
{
	public void OnStartRace ()
	{
		gameObject.SetActiveRecursively(true);
	}
	
	public void OnRestart ()
	{
		gameObject.SetActiveRecursively(true);
	}
	
	public void OnHit ( Collision collision )
	{
		gameObject.SetActiveRecursively(false);
	}
}
