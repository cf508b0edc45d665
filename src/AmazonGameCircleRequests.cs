using UnityEngine;

/// <summary>
/// Switches its whole object off as soon as it wakes.
/// </summary>
public class AmazonGameCircleRequests : MonoBehaviour
{

	// Use this for initialization
	void Awake () 
	{
		gameObject.SetActiveRecursively(false);
	}
}
