/*
 * Caches a vehicle's components, rounds tuning values to hundredths, and records the time and
 * amount of the last damage received; race start and restart reset its button flags.
 */
using UnityEngine;

public class VehicleTracer : MonoBehaviour {
	
	public bool		isOn;
	public float	startX;
	public float	startY;
	
	protected	VehiclePhysics	vehPhysics;
	protected	GameVehicleAI	vehAiBase;
	protected	VehicleSetupController	vehicleSetupController;
	protected	VehicleController		vehicleController;
	protected	VehicleSkills			vehicleSkills;
	
	protected	bool			aiBtnsOn;
	
	protected	bool			confsetsBtnsOn;
	
	/// <summary>
	/// -1 means no damage has been recorded yet.
	/// </summary>
	protected	float			lastDamageTime = -1;
	protected	float			damage = -1;
	
	void Awake() {
		vehPhysics 				= GetComponent<VehiclePhysics>();
		vehAiBase 				= GetComponent<GameVehicleAI>();
		vehicleSetupController 	= transform.parent.gameObject.GetComponent< VehicleSetupController >();
		vehicleController		= GetComponent< VehicleController>();

	}
	
	int	GetIntFromFloat(float v){
		int r = (int)v;
		// Rounds positive values to the nearest integer with .5 going down: 2.7 gives 3 and 2.5
		// gives 2. For negative values the test never passes, so they truncate toward zero.
		if(r < v - 0.5f){
			++r;
		}
		return r;
	}
	
	float GetNewValue( float value, float step ){
		// Works in hundredths so float error is rounded away: 0.95 plus 0.1 comes out as 1.05.
		float v = value*100 + step*100;
		int v2 = GetIntFromFloat(v);
		return v2 * 0.01f;
	}
	
	public	void	OnStartRace(){
		confsetsBtnsOn	= false;
		aiBtnsOn		= false;
	}
	
	public	void	OnRestart(){
		isOn	= true;	
		aiBtnsOn	= false;
		confsetsBtnsOn	= false;
	}
	
	public	void	ApplyDamage( GameCore.DamageMsg msg ){
		lastDamageTime 	= TimeManager.Instance.MasterSource.TotalTime;
		damage			= msg.damage;
	}
}
