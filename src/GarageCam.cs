/*
 * Drives an orbit camera around the selected vehicle in the garage, showroom and hot_rod scenes.
 * Start adds and configures a disabled CameraOrbit and creates a FakeTarget object. The vehicle
 * must be set (InitializeCam sets it) before the enter message arrives; that message points the
 * orbit at the vehicle, enables it and records its starting distance. ChangeAddon frames the
 * camera on an addon's stored distance and angles, and Fullscreen swaps the screen and drag areas
 * and restores a distance. ChangeVehicle and EndVehicleChanged park the orbit on FakeTarget and
 * later return it to the vehicle.
 */
using UnityEngine;
using System;

using Classes;

public class GarageCam : MonoBehaviour {
	public GameObject vehicle;
	
	/// <summary>
	/// Frame on which the last enter message arrived. ChangeAddon compares it with the current
	/// frame to snap rather than ease on that same frame.
	/// </summary>
	protected int firstInterpFrame;
	
	/// <summary>
	/// Orbit distance read just after entering; fullscreen mode in a garage scene snaps back to it.
	/// </summary>
	protected float baseDistance;
	
	/// <summary>
	/// Distance saved on entering fullscreen in a garage scene and restored on leaving it. It stays
	/// 0 until fullscreen is first entered.
	/// </summary>
	protected float distBeforeFullscreen = 0.0f;
	
	protected bool fullscreenMode = false;
	
	public CameraOrbit camOrbit;
	public Vector3 camPosBeforeChange;
	public Transform fakeTarget;
	public Vector3 camPrevPivotOffset = Vector3.zero;
	public Vector3 camPrevTargetOffset = Vector3.zero;
	public Vector3 camNextPivotOffset = Vector3.zero;
	public Vector3 camNextTargetOffset = Vector3.zero;
	
	void Start() {
		camOrbit = gameObject.AddComponent<CameraOrbit>();
		camOrbit.pivotOffset = new Vector3(0.000000f, 0.200000f, 0.150000f);
		camOrbit.targetOffset = new Vector3(0.000000f, 0.200000f, 0.150000f);
		camOrbit.sourceOffset = new Vector3(-3.850000f, 0.690000f, 1.680000f);
		camOrbit.minAngle = new Vector2 (-180f, -80f);
		camOrbit.maxAngle = new Vector2 (180f, 0f);
		camOrbit.minDistance = 1.0f;
		camOrbit.maxDistance = 10f;
		camOrbit.damping = 0.96f;
		camOrbit.dragScale = new Vector2 (0.2f, 0.2f);
		camOrbit.angularVelocityMultiplier = 0.3f;
		camOrbit.maxAngularVelocity = 90f;
		camOrbit.limits = CameraOrbit.Limits.LimitOnY;
		camOrbit.screenArea = new Rect(0f, 0f, Screen.width, Screen.height);
		camOrbit.dragArea = new Rect(0f, 0f, Screen.width, Screen.height);
		camOrbit.enabled = false;
		
		// A root object, not a child of the camera, so OnDestroy has to remove it explicitly.
		fakeTarget = (new GameObject("FakeTarget")).transform;
	}
	
	void OnDestroy() {
		if(fakeTarget!= null)
			Destroy(fakeTarget.gameObject);
	}
	
	public bool FullscreenMode {
		get {
			return fullscreenMode;
		}
		set {
			fullscreenMode = value;
		}
	}
	
	public void FixedShowEnded() {}

	
	void OnGarageCamEnter(float time) {
		firstInterpFrame = Time.frameCount;
		
		camOrbit.target = vehicle.transform;

				
		camOrbit.enabled = true;
		// Distance is read only after Awake runs, so baseDistance reflects the orbit as Awake
		// leaves it for the new target.
		camOrbit.Awake();
		baseDistance = camOrbit.Distance;
	}
	
	public void OnGarageCamExec(float time) {
	}
	
	void OnGarageCamExit(float time) {
		camOrbit.enabled = false;
	}
	
	public void InitializeCam(GameCamera.InitializationData initializationData) {
		vehicle = initializationData.playerRef;
				
		// In showroom the offsets are only recorded as previous and next values and are not
		// applied to camOrbit; other scenes apply them at once. Every branch requires the
		// vehicle's parent to carry a VehicleSetupController.
		if(Application.loadedLevelName == "showroom"){
			camPrevPivotOffset = camOrbit.pivotOffset;
			camPrevTargetOffset = camOrbit.targetOffset;
			camNextPivotOffset = vehicle.transform.parent.gameObject.GetComponent<VehicleSetupController>().camPivotOffset;
			camNextTargetOffset = vehicle.transform.parent.gameObject.GetComponent<VehicleSetupController>().camTargetOffset;
		}
		else
			if(Application.loadedLevelName == "hot_rod"){
			// hot_rod raises the pivot by 0.99, moves the target +0.7 on z, and narrows the angles
			// and the distance to 5.5–6.5. Its drag area starts 120 pixels from the left and 100
			// from the top, and is 300 pixels narrower and 200 shorter than the screen.
			camOrbit.pivotOffset = vehicle.transform.parent.gameObject.GetComponent<VehicleSetupController>().camPivotOffset + new Vector3(0f, 0.99f, 0f);
			camOrbit.targetOffset = vehicle.transform.parent.gameObject.GetComponent<VehicleSetupController>().camTargetOffset + new Vector3(0f, 0f, 0.7f);
			camOrbit.sourceOffset = new Vector3(1.8f, 0.19f, 1.68f);
			camOrbit.minAngle = new Vector2 (15f, -10f);
			camOrbit.maxAngle = new Vector2 (58f, 0f);
			camOrbit.minDistance = 5.5f;
			camOrbit.maxDistance = 6.5f;
			camOrbit.damping = 0.96f;
			camOrbit.dragScale = new Vector2 (0.2f, 0.2f);
			camOrbit.angularVelocityMultiplier = 0.3f;
			camOrbit.maxAngularVelocity = 90f;
			camOrbit.limits = CameraOrbit.Limits.LimitOnXY;
			camOrbit.screenArea = new Rect(0f, 0f, Screen.width, Screen.height);
			camOrbit.dragArea = new Rect(120f, 100f, Screen.width-300, Screen.height-200);
		}
		else{
			camOrbit.pivotOffset = vehicle.transform.parent.gameObject.GetComponent<VehicleSetupController>().camPivotOffset;
			camOrbit.targetOffset = vehicle.transform.parent.gameObject.GetComponent<VehicleSetupController>().camTargetOffset;
		}

	}
	
	public void Fullscreen(bool mode) {
		fullscreenMode = mode;
		
		if(fullscreenMode) {
			camOrbit.screenArea = new Rect(0f, 0f, Screen.width, Screen.height);
			camOrbit.dragArea = new Rect(0f, 0f, Screen.width, Screen.height);
		
			// Only garage scenes change distance here: entering fullscreen saves the current
			// distance and snaps to baseDistance while keeping the current angles.
			if(Application.loadedLevelName.StartsWith("garage")) {
				distBeforeFullscreen = camOrbit.Distance;
				camOrbit.InterpolateImmediateTo(baseDistance, camOrbit.Alpha, camOrbit.Beta, 1f);
			}
		}
		else {
			if(Application.loadedLevelName.StartsWith("garage")) {
				// Leaving fullscreen in a garage confines the view to the right part of the
				// screen. On a 1200x800 screen, the screen area starts at x 504 and spans 699.6 by
				// 700.
				Vector2 pos= new Vector2(0.420f * Screen.width, 0.000f * Screen.height);
				Vector2 size= new Vector2(0.583f * Screen.width, 0.875f * Screen.height);
				camOrbit.screenArea = new Rect(pos.x, pos.y, size.x, size.y);
				
				pos= new Vector2(0.5667f * Screen.width, 0.000f * Screen.height);
				size= new Vector2(0.5000f * Screen.width, 0.750f * Screen.height);
				camOrbit.dragArea = new Rect(pos.x, pos.y, size.x, size.y);
				
				// Returns to the distance saved on entering fullscreen, keeping the current
				// angles.
				camOrbit.InterpolateImmediateTo(distBeforeFullscreen, camOrbit.Alpha, camOrbit.Beta, 1f);
			}
			else {
				camOrbit.screenArea = new Rect(0f, 0f, Screen.width, Screen.height);
				camOrbit.dragArea = new Rect(0f, 0f, Screen.width, Screen.height);
			}
		}
	}
	
	public void ChangeAddon(GameCore.AddonMsg changeAddonMsg) {
		GameCore gameCore= GameCore.Instance;
		
		AddonDescription curAddon= gameCore.showRoom.selectedVehicle.vehicleConfigurator.GetAddonDescription(changeAddonMsg.confsetType, changeAddonMsg.value);
		// An addon with no description falls back to the default view.
		if(curAddon== null) {
			CameraDef();
			return;
		}					
		// On the frame the camera entered, the move is immediate; on later frames it is
		// interpolated. In both cases, a cameraDistance of zero or less uses the default view
		// instead.
		if(firstInterpFrame == Time.frameCount) {
			if(curAddon.cameraDistance > 0f) {
				camOrbit.InterpolateImmediateTo(curAddon.cameraDistance, curAddon.cameraRotX, curAddon.cameraRotY, 1.0f);}
			else {
				CameraDef();
			}
		}
		else {
			if(curAddon.cameraDistance > 0f) {
				camOrbit.InterpolateTo(curAddon.cameraDistance, curAddon.cameraRotX, curAddon.cameraRotY, 1.0f);}
			else {
				CameraDef();
			}
		}
	}
	
	/// <summary>
	/// Default framing is distance 3.5 with angles -26 and 5.4, and it is reached by interpolation,
	/// not by a snap.
	/// </summary>
	public void CameraDef() {
		camOrbit.InterpolateTo(3.5f, -26f, 5.4f, 1.0f);
	}
	
	public void RestoreAddons() {
	}
	
	/// <summary>
	/// Copies the current target's position and rotation to fakeTarget and orbits that instead. The
	/// camera holds a fixed copy of the old pose until EndVehicleChanged switches back to
	/// vehicle.transform and calls Awake again.
	/// </summary>
	public void ChangeVehicle(){
		camOrbit.ResetDragging();
		
		camPosBeforeChange = camOrbit.target.position;
		
		fakeTarget.transform.position = camPosBeforeChange;
		fakeTarget.transform.rotation = camOrbit.target.rotation;
		camOrbit.target = fakeTarget;
	}
	
	public void StartVehicleChanged(){
		
	}
	
	public void EndVehicleChanged(){
		camOrbit.target = vehicle.transform;
		camOrbit.Awake();
	}
}
