/*
 * Receives reports of hits by objects outside the vehicle, such as those sent by
 * ObstacleCollisionHandler. Each report becomes a fixed crash damage broadcast to the vehicle's
 * parent hierarchy, and slalom pin hits are also passed to Gameplay.
 */
using UnityEngine;

/// <summary>
/// Used to manage collisions with objects that are not part of the vehicle
/// </summary>
public class ObjectCollisionEvents : MonoBehaviour 
{
	public class ObjectCollisionData
	{
		public Collision 	collision;
		public GameObject 	objectHitted;
		
		public ObjectCollisionData(Collision _collision, GameObject _objectHitted)
		{
			collision = _collision;
			objectHitted = _objectHitted;
		}
	}
	
	
	/// <summary>
	/// Holds the latest report; each call overwrites it.
	/// </summary>
	public ObjectCollisionData objectCollisionData; 
	

	public void OnObjectCollision(ObjectCollisionData _objectCollisionData)
	{
		objectCollisionData = _objectCollisionData;

		float damage = GameCore.Instance.crashDamageValue;

		if(Gameplay.Instance.gameplayType == Gameplay.GameplayType.SLALOM && objectCollisionData.objectHitted.name.StartsWith("Pin"))
		{
			Gameplay.Instance.SendMessage("OnPinHitted", _objectCollisionData);
		}

		GameCore.DamageMsg damageMsg = new GameCore.DamageMsg(damage);
		// Damage is broadcast for pin hits too.
		gameObject.transform.parent.BroadcastMessage ("ApplyDamage", damageMsg);
	}
	
}
