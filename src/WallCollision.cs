/*
 * Forwards a collision to the struck object through OnWallCollision, but only when it carries
 * WallCollisionEvents.
 */
using UnityEngine;

public class WallCollision : MonoBehaviour {
	
	void OnCollisionEnter(Collision collision) {
		if( collision.gameObject.GetComponent<WallCollisionEvents>() == null )
			return;
			
		collision.gameObject.SendMessage( "OnWallCollision" , collision , SendMessageOptions.DontRequireReceiver );
	}
}
