/*
 * Destroys its own GameObject as soon as it wakes.
 */
using UnityEngine;

public class AmazonOrientationCorrection : MonoBehaviour 
{
	void Awake()
	{
		Destroy(gameObject);
	}
}
