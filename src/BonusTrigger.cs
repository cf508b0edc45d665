/*
 * Lets a vehicle collect the pickup once: a non-trigger VehiclePhysics collider sends OnBonus to
 * both objects and disables the sphere collider until OnRestart.
 */
using UnityEngine;

public class BonusTrigger : MonoBehaviour 
{		

	void OnTriggerEnter(Collider other) 
	{
		if (other.isTrigger)
			return;
		VehiclePhysics physics = other.gameObject.GetComponent<VehiclePhysics>();
		if (physics != null) 
		{
			other.gameObject.SendMessage("OnBonus", SendMessageOptions.DontRequireReceiver);
			gameObject.SendMessage("OnBonus");
			OnBonus();
		}
	}
	
	void OnBonus() 
	{
		gameObject.GetComponent<SphereCollider>().enabled = false;
	}
	
	public void OnRestart() 
	{
		gameObject.GetComponent<SphereCollider>().enabled = true;
	}
}
