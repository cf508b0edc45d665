/*
 * Sends OnFireRingEnter to any non-trigger collider entering this trigger.
 */
using UnityEngine;

public class FireRingTrigger : MonoBehaviour
{
	void OnTriggerEnter(Collider other)
	{
		if (other.isTrigger) return;
		
		other.gameObject.SendMessage("OnFireRingEnter", SendMessageOptions.DontRequireReceiver);
	}
}
