using UnityEngine;


/// <summary>
/// An extension of the VehicleInputs defining the default behaviour of the throttle input, based on Unity Input System
/// </summary>
public class PlayerInputs : VehicleInputs 
{
	public override float Throttle 
	{
		get { return Input.GetAxis("Vertical"); }
	}
	
	/// <summary>
	/// Called by message; while AI drives, this component is disabled so player input is not read.
	/// </summary>
	private void SetAIEnabled(bool flag)
	{
		enabled = !flag;		
	}
}
