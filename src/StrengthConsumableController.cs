/*
 * Tracks an energy value that opponent hits wear down, and swaps the struck side's part for its
 * broken version. Start must run before CollisionWithOpponent because it finds the parts and the
 * vehicle used there.
 */
using UnityEngine;
using static GameCore;

public class StrengthConsumableController : MonoBehaviour {
	
	public float energy = 0;
	public float hitCoeff;
	
	protected bool leftOn = false;
	protected GameObject leftGo = null;
	protected GameObject leftGoBroken = null;
	protected bool rightOn = false;
	protected GameObject rightGo = null;
	protected GameObject rightGoBroken = null;
	
	protected GameObject vehicle;
	
	
	public void CollisionWithOpponent(DamageMsg msg) {
		// Damage is scaled by hitCoeff and energy is clamped at 0: energy 3, damage 10 and coeff
		// 0.5 give -2, which is stored as 0.
		energy -= msg.damage * hitCoeff;
		if(energy < 0) {
			energy = 0;
		}		
		// A hit point with a positive local x counts as the right side, and each side breaks only
		// once.
		if(vehicle.transform.InverseTransformPoint(msg.pos).x > 0) {
			if(rightOn) {
				rightOn = false;
				rightGo.SetActiveRecursively(false);
				rightGoBroken.SetActiveRecursively(true);
			}
		}
		else if(leftOn){
			leftOn = false;
			leftGo.SetActiveRecursively(false);
			leftGoBroken.SetActiveRecursively(true);
		}
	}
	
	private void Start () {
		// get children
		int childs = gameObject.transform.GetChildCount();
		for(int i = 0; i < childs; i++) { 
			Transform chld = gameObject.transform.GetChild(i);
			// Children without "left" in their name are taken as right-side parts.
			if(chld.name.Contains("left")) {
				if(chld.name.Contains("broken")) {
					leftGoBroken = chld.gameObject;
				}
				else {
					leftGo = chld.gameObject;
				}
			}
			else {
				if(chld.name.Contains("broken")) {
					rightGoBroken = chld.gameObject;
				}
				else {
					rightGo = chld.gameObject;
				}				
			}			
		}
		// disable broken ones
		leftGoBroken.SetActiveRecursively(false);
		rightGoBroken.SetActiveRecursively(false);
		leftOn = true;
		rightOn = true;
		vehicle = gameObject.transform.parent.parent.GetComponentInChildren<VehiclePhysics>().gameObject;
	}
}
