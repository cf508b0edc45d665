/*
 * Turns a non-trigger collider entering or leaving this ramp trigger into OnRampEnter and
 * OnRampExit messages to that object.
 */
using UnityEngine;

public class RampTrigger : MonoBehaviour 
{
	private void OnTriggerEnter(Collider other)
	{
		// Skips other triggers.
		if(other.isTrigger)
			return;
		
		other.gameObject.SendMessage("OnRampEnter", SendMessageOptions.DontRequireReceiver);
	}
	
	private void OnTriggerExit(Collider other)
	{
		if(other.isTrigger)
			return;
		
		other.gameObject.SendMessage("OnRampExit", SendMessageOptions.DontRequireReceiver);
	}
}
