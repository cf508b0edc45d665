/*
 * Keeps the camera near where it was on state entry, sliding it by fixedPosPlus over
 * fixedPosIntTime seconds. It turns the camera to face the vehicle and eases the field of view
 * toward 25°.
 */
using UnityEngine;

public class FixedCam : MonoBehaviour 
{
	public GameObject vehicle;
	
    protected UnityEngine.Vector3 fixedPos;
    protected float stateEnterTime;
    protected UnityEngine.Vector3 fixedPosPlus = new UnityEngine.Vector3();
    protected float fixedPosIntTime = 1.0f;

    public void SetFixedMovement(UnityEngine.Vector3 _fixedPosPlus, float _fixedPosIntTime ) 
	{
        this.fixedPosPlus = _fixedPosPlus;
        this.fixedPosIntTime = _fixedPosIntTime;
    }
	
	private void OnFixedCamEnter (float time)
	{
        this.fixedPos = transform.position;
        this.stateEnterTime = time;
	}
	
	private void OnFixedCamExec(float time)
	{
        // Progress is time since entry over fixedPosIntTime, held to 0..1. With 2 s, one second
        // after entry the camera is halfway.
        transform.position = UnityEngine.Vector3.Lerp(this.fixedPos, this.fixedPos+this.fixedPosPlus, UnityEngine.Mathf.Clamp((time - this.stateEnterTime) / this.fixedPosIntTime, 0.0f, 1.0f));
		
		transform.LookAt(vehicle.transform.position);
		
		float deltaT = UnityEngine.Time.fixedDeltaTime;
		
		float targetFOV = 25.0f;
		// Each call closes deltaT·5 of the gap to 25°, so 10% at a 0.02 s step.
		GetComponent<Camera>().fieldOfView = GetComponent<Camera>().fieldOfView + (targetFOV-GetComponent<Camera>().fieldOfView)*deltaT*5;
	}
	
	private void OnFixedCamExit(float time)
	{
        Gameplay.Instance.ResetRallenty();
	}
	
	public void InitializeCam(GameCamera.InitializationData initializationData)
	{
		vehicle = initializationData.playerRef;
	}
}
