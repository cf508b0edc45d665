/*
 * Scales a vehicle's setup by driver skill values during a race. ConfsetsSetted applies the base
 * skill and enables Update; Update then sets power and grip from the start skill while the car is
 * less than 60 track units past the start, and once it leaves that zone applies skill to grip and
 * power and the velocity skill to gear a single time, until OnRestart arms it again.
 */
using UnityEngine;

public class VehicleSkills : MonoBehaviour {
	
	protected 	bool				initialized;
	
	protected 	VehicleTrackData 	vehicleTrackData;
	protected 	VehicleSetupController 	vehicleSetupController;
	protected	VehiclePhysics		physics;
	
	protected 	bool				isOnStartZone;
	
	public		float				skill =1.0f;
		
	public		float				skillStart = 1.0f;
	public		float				skillAcc=1.0f;
	public		float				skillGrip=1.0f;
	public		float				skillVel=1.0f;

	
	public	float	SkillStartWeigh(){ return skillStart*skill; }
	public	float	SkillVelWeigh(){ return skillVel*skill; }
	
	// Use this for initialization
	void Start () {
		physics				= gameObject.GetComponent<VehiclePhysics>();
		vehicleTrackData	= gameObject.GetComponent<VehicleTrackData>();
		// The setup controller is read from the parent object, so the vehicle must have a parent.
		vehicleSetupController	= gameObject.transform.parent.gameObject.GetComponent<VehicleSetupController>();
		
		isOnStartZone = true;
	}
	
	// Update is called once per frame
	void Update () {
		if( !initialized )
			return;
		
		Gameplay gp = Gameplay.Instance;
		if( gp!=null && gp.State==(int)Gameplay.States.RACE ){
			
			float dist = vehicleTrackData.TrackPosition - gp.StartTrackPos;
			
			bool isOnStartZone2 = dist<60;
			
			// Example: skill 0.9 and skillStart 1.2 give power and grip of 1.08 in the zone; a
			// skillStart of 1 goes straight to the else branch on the first race frame.
			if( isOnStartZone2 && Mathf.Abs(skillStart-1)>float.Epsilon ){
				vehicleSetupController.Power = SkillStartWeigh();
				vehicleSetupController.Grip  = SkillStartWeigh();
				vehicleSetupController.UpdateVehicleConfsets();
			}else if( isOnStartZone  ){
				vehicleSetupController.Grip = skill;
				vehicleSetupController.Power  = skill;
				vehicleSetupController.Gear = SkillVelWeigh();
				vehicleSetupController.UpdateVehicleConfsets();
				isOnStartZone = false;
			}
		}

	}
	
	public	void	OnRestart(){
		isOnStartZone = true;
	}

	public	void	ConfsetsSetted(){
		initialized = true;
		vehicleSetupController.Power	= skill;
		vehicleSetupController.Grip		= skill;
		vehicleSetupController.Gear		= skill;
		vehicleSetupController.Handling	= 1;
		vehicleSetupController.UpdateVehicleConfsets();
	}
	
}
