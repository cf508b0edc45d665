/*
 * Reports each wall collision to the Gameplay singleton, ignoring the collision details.
 */
using UnityEngine;

public class WallCollisionEvents : MonoBehaviour {

	public	void	OnWallCollision( Collision collision ){
		Gameplay.Instance.OnWallCollision();
	}
}
