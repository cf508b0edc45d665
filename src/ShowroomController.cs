/*
 * Runs a showroom scene as a state machine. OnStart registers the four states, chooses a starting
 * vehicle id, spawns that vehicle with LoadPlayer and enters INIT, which switches to SHOWROOM on
 * its first exec tick. ChangeVehicle moves a wrapping index through the available-vehicle list and
 * enters CHANGEVEHICLE. That state slides the current car sideways, destroys it, loads the next
 * car on the opposite side and slides it back while the garage camera is interpolated. LoadPlayer
 * places a non-driving display car with its bounding box resting at y 0 and stores that spot in
 * finalPos, and SHOWROOM rewrites the car's position to it on every tick.
 */
using System.Collections.Generic;

using UnityEngine;

using DALTETEC.Core;
using DALTETEC.Core.FSM;
using DALTETEC.Math;
using DALTETEC.Racing;

using Classes;

public class ShowroomController : FiniteStateMachine
{
	//############################################################################################################################################################################
	/// STATES

	public enum States
	{
		/// <summary>
		/// These values are cast to int for the base class State property and for the
		/// fsmObject.AddState registrations in OnStart.
		/// </summary>
		VOID = -1,
		INIT = 0,
		SHOWROOM = 2,
		CHANGEVEHICLE = 3
	}

	//############################################################################################################################################################################
	// PUBLIC
	// VARIABLES
	public Cubemap showroomEnv = null;
	public GameObject playerRef = null;
	
	// METHODS
	public string CurrentVehicle
	{
	    get
	    {
		    // This needs vehiclesList, which OnStart fills, so reading it before OnStart has run
		    // fails.
		    return vehiclesList[currentVehicleId].id;
	    }
	}
	
	//############################################################################################################################################################################
	/// PUBLIC METHODS

	public void ChangeVehicle(int versus)
	{
		// A single step past either end wraps around. For example, with 5 vehicles, index 4 plus 1
		// becomes 0, and index 0 minus 1 becomes 4.
		currentVehicleId += versus;
		if(currentVehicleId > vehiclesList.Count -1)
			currentVehicleId = 0;
		if(currentVehicleId < 0)
			currentVehicleId = vehiclesList.Count - 1;

		// The sign is kept as the slide direction for OnChangeVehicleExec, so +1 and -1 animate in
		// opposite directions.
		changeVehicleVersus = versus;
		State = (int)States.CHANGEVEHICLE;
	}
	
	//############################################################################################################################################################################
	/// PROTECTED
	
	// VARIABLES
	protected VehicleSetupController vehicleSetupController = null;
	protected bool initializated = false;
	protected List<VehicleInfo> vehiclesList;
	protected int currentVehicleId;
	protected int changeVehicleVersus; // +1, -1
	protected GarageCam garageCam;
	/// <summary>
	/// These flags mark the end of the slide-out and slide-in phases of a vehicle change, and
	/// OnChangeVehicleEnter resets both of them.
	/// </summary>
	protected bool shiftedOut;
	protected bool shiftedIn;
	/// <summary>
	/// This is the resting position computed by LoadPlayer or reached at the end of a change.
	/// OnShowroomExec pins the car to it.
	/// </summary>
	protected Vector3 finalPos;

	//########################################	STATICS
	protected static ShowroomController instance = null;
	public static ShowroomController Instance
	{
	    get
	    {
		    return instance;
	    }
	}

	//########################################	MONOBEHAVIOUR
	void Awake()
	{
		// The assert allows only one controller at a time. OnDestroy clears the slot so a later
		// scene can register again.
		DALTETEC.Core.Asserts.Assert( null == instance );
		instance = this;
	}
    
    public void LoadPlayer(string id, Vector3 pos)
    {
	    // Spawns the vehicle for id as a frozen display object, then sets playerRef,
	    // vehicleSetupController and finalPos and initializes the game camera on it.
	    GameCore gameCore = GameCore.Instance;
	    VehicleInfo vehicleInfo = gameCore.showRoom.GetVehicleInfo(id);
        VehicleInfo vehicleInfoFake;
        string src = vehicleInfo.vehicleConfigurator.vehicleSrcPath;

        // A locked vehicle is drawn with the "vehicle_locked" prefab. The real vehicle's base, max
        // and fake stats are copied onto that entry's info, and InitializeMaxValues runs on the
        // real info before its max values are read.
        if (vehicleInfo.locked)
        {
            vehicleInfoFake = gameCore.showRoom.GetVehicleInfo("vehicle_locked");
            src = vehicleInfoFake.vehicleConfigurator.vehicleSrcPath;
            vehicleInfoFake.powerBase = vehicleInfo.powerBase;
            vehicleInfoFake.strengthBase = vehicleInfo.strengthBase;
            vehicleInfoFake.gripBase = vehicleInfo.gripBase;
            vehicleInfoFake.handlingBase = vehicleInfo.handlingBase;
            vehicleInfoFake.gearBase = vehicleInfo.gearBase;
            vehicleInfo.InitializeMaxValues();
            vehicleInfoFake.powerMax = vehicleInfo.powerMax;
            vehicleInfoFake.strengthMax = vehicleInfo.strengthMax;
            vehicleInfoFake.handlingMax = vehicleInfo.handlingMax;
            vehicleInfoFake.gearMax = vehicleInfo.gearMax;
            vehicleInfoFake.gripMax = vehicleInfo.gripMax;
            vehicleInfoFake.fakeGearBase = vehicleInfo.fakeGearBase;
            vehicleInfoFake.fakeGripBase = vehicleInfo.fakeGripBase;
            vehicleInfoFake.fakeHandlingBase = vehicleInfo.fakeHandlingBase;
            vehicleInfoFake.fakePowerBase = vehicleInfo.fakePowerBase;
            vehicleInfoFake.fakeStrengthBase = vehicleInfo.fakeStrengthBase;
        }

	    GameObject veh_pl = Resources.Load(src, typeof(GameObject)) as GameObject;
	    GameObject veh_pl_inst = Instantiate(veh_pl, pos, Quaternion.identity) as GameObject;
	    veh_pl_inst.name = "veh_chassis_rb_PLAYER";
	    veh_pl_inst.transform.parent = (LevelRoot.Instance).transform;

	    // playerRef is the object that carries VehiclePhysics. Later code treats its parent as the
	    // spawned root: the change animation destroys that parent, and OnShowroomEnter reads its
	    // setup controller from it.
	    playerRef = veh_pl_inst.GetComponentInChildren<VehiclePhysics>().gameObject;
	    // Track data, tracer, sounds and collision handling are switched off because this car is
	    // only displayed.
	    playerRef.GetComponent<VehicleTrackData>().enabled = false;
	    playerRef.GetComponent<VehicleTracer>().enabled = false;
	    playerRef.GetComponent<HotRodsVehicleSounds>().enabled = false;
	    playerRef.GetComponent<VehicleCollisionHandler>().enabled = false;
	    VehiclePhysics vp = playerRef.GetComponent<VehiclePhysics>();
	    // With physics off, all position and rotation axes frozen and no gravity, the car moves
	    // only when code writes rigidbody.position.
	    vp.enablePhysics = false;
	    vp.rigidbody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
	    vp.rigidbody.useGravity = false;
	    vp.cameraFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
	    vehicleSetupController = veh_pl_inst.GetComponent<VehicleSetupController>();

	    GameCore.Instance.InitializePlayerVehicleSetupController(playerRef);

	    vp.ForceUpdateGraphics();
	    
	    // Each suspension is set to the rest displacement. Graphics are refreshed before the
	    // bounding box is measured, so the box follows the posed model.
	    foreach(Suspension susp in vp.Suspensions)
	    {
		    susp.DisplacementPerc = vehicleSetupController.displacementAtRest;
	    }

	    vp.ForceUpdateGraphics();
	    
	    vp.UpdateLocalBoundingBox();
	    
	    Vector3 veh_pos = playerRef.rigidbody.position;
	    // This puts the bottom of the local box at y 0. For example, if the center y is 0.4 and
	    // the extent y is 0.6, y becomes 0.2, and the box bottom is 0.2 + 0.4 - 0.6 = 0. Only the
	    // x and z of pos survive.
	    veh_pos.y = -vp.LocalBBox.center.y + vp.LocalBBox.extents.y;
	    playerRef.rigidbody.position = veh_pos;
	    
	    finalPos = playerRef.rigidbody.position;
	    
	    vp.ForceUpdateGraphics();

        GameCamera.InitializationData cam_params = new GameCamera.InitializationData();
        cam_params.playerRef = playerRef;
        // With DontRequireReceiver, the message gives no error when nothing on the camera handles
        // InitializeCam.
        GameCamera.Instance.SendMessage("InitializeCam", cam_params, SendMessageOptions.DontRequireReceiver);
    }

	//########################################	EVENTS
	
	public void OnStart()
	{
		// The states are registered before any State assignment, including the final switch to
		// INIT.
		GameCore gameCore = GameCore.Instance;

		fsmObject.AddState((int)States.VOID, OnVoidEnter, OnVoidExec, OnVoidExit);
		fsmObject.AddState((int)States.INIT, OnInitEnter, OnInitExec, OnInitExit);
		fsmObject.AddState((int)States.SHOWROOM, OnShowroomEnter, OnShowroomExec, OnShowroomExit);
		fsmObject.AddState((int)States.CHANGEVEHICLE, OnChangeVehicleEnter, OnChangeVehicleExec, OnChangeVehicleExit);
		
		// Priority of the vehicle id: a pending buy-car id replaces an unlocked-vehicle id because
		// it is assigned later. The delivery-ready id is used only if neither was set, then the
		// visible selected vehicle, then "jaguar". Each pending field is set to null after it is
		// read, so it is used once.
		string vehicle_id = "";
		HotRodInterface hotRodInterface = HotRodInterface.Instance;
        if (hotRodInterface != null)
        {
            if (hotRodInterface.unlockedVehicleInfo != null)
            {
                vehicle_id = hotRodInterface.unlockedVehicleInfo.id;
                hotRodInterface.unlockedVehicleInfo = null;
            }

            if (hotRodInterface.buyCarVehicleInfo != null)
            {
                vehicle_id = hotRodInterface.buyCarVehicleInfo.id;
                hotRodInterface.buyCarVehicleInfo = null;
            }

            if (vehicle_id.Length <= 0 && hotRodInterface.deliveryReadyVehicleInfo != null)
            {
                vehicle_id = hotRodInterface.deliveryReadyVehicleInfo.id;
                hotRodInterface.deliveryReadyVehicleInfo = null;
            }
        }
		if ( vehicle_id.Length <= 0 && gameCore.showRoom.selectedVehicle.visible )
		{
			vehicle_id = gameCore.showRoom.selectedVehicle.id;
		}
		if ( vehicle_id.Length <= 0 )
		{
			vehicle_id = "jaguar";
		}

		LoadPlayer(vehicle_id, new Vector3(0, 0.1f, 0));

		// If vehicle_id is not in this list, the index stays 0. If it appears more than once, the
		// last match wins.
		vehiclesList = gameCore.showRoom.GetAvailableVehiclesForShowRoom();
		currentVehicleId = 0;
		for(int i = 0; i < vehiclesList.Count; ++i)
		{
			if(vehiclesList[i].id == vehicle_id)
			{
				currentVehicleId = i;
			}
		}

		State = (int)States.INIT;
	}
	
	void OnInitEnter( FSMObject self, float time )
	{
		initializated = false;
		// INIT records its entry time on the same master clock that the other states use.
		_stateEnterTimer = (float)TimeManager.Instance.MasterSource.TotalTime;
	}

	void OnInitExec( FSMObject self, float time )
	{
		// INIT lasts a single exec tick. It shows the showroom page, turns off auto shifting and
		// moves straight to SHOWROOM.
		initializated = true;
		HotRodInterface.Instance.State = HotRodInterface.ShowroomPage;
		playerRef.GetComponent<VehiclePhysics>().AutoShiftEnabled = false;
		State = (int)States.SHOWROOM;
	}

	void OnInitExit( FSMObject self, float time )
	{
		FiniteStateMachine fsm_cam = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		// Leaving INIT puts the game camera's state machine into state 0.
		fsm_cam.State = 0;
	}
	
	/// <summary>
	/// This holds the master-clock time at which the current state was entered. CHANGEVEHICLE
	/// measures its animation progress as the exec time minus this value.
	/// </summary>
	protected float _stateEnterTimer = -1.0f;
	void OnChangeVehicleEnter( FSMObject self, float time )
	{
        // The GarageCam is looked up on the main camera at the start of every change, and the
        // OnChangeVehicleExec animation drives it.
        garageCam = Camera.main.gameObject.GetComponent<GarageCam>();
		_stateEnterTimer = (float)TimeManager.Instance.MasterSource.TotalTime;
		shiftedOut = false;
		shiftedIn = false;
		garageCam.StartVehicleChanged();
		HotRodInterface.Instance.OnChangeVehicleEnter();
	}
	
	void OnChangeVehicleExec( FSMObject self, float time )
	{
        Vector3 desp = garageCam.transform.right;
		if(!shiftedOut)
		{
			// Progress runs three times faster than elapsed time, so the slide-out phase reaches 1
			// after about 0.33 s. The car's x and z are replaced by an eased offset along the
			// camera's right axis, and its y is kept.
			float prog = (time - _stateEnterTimer) * 3.0f;
			if(prog >= 1.0f)
			{
				prog = 1.0f;
				shiftedOut = true;
			}
			
			// The offset is negated and multiplied by changeVehicleVersus, so with versus +1 the
			// car leaves toward the camera's left.
			playerRef.rigidbody.position = 
				-DALTETECEasing.EaseInQuad( prog, 0.0f, 9.5f, 1.0f ) * changeVehicleVersus * desp
				+ Vector3.up * playerRef.rigidbody.position.y;
				
			if(shiftedOut)
			{
			    // Once the slide-out finishes, the whole spawned root is destroyed. The next car
			    // is loaded at 9.5 units times versus along the camera's right axis (prog is 1
			    // here), which is the side opposite to where the old car left.
			    DestroyImmediate(playerRef.transform.parent.gameObject);
				LoadPlayer(vehiclesList[currentVehicleId].id, prog * 9.5f * changeVehicleVersus * desp);
			}
		}
		else if(!shiftedIn)
		{
			// Slide-in progress is measured from 0.5 s after entry, so it reaches 1 at about 0.83
			// s after entry.
			float prog = (time - _stateEnterTimer - 0.5f) * 3.0f;
			if(prog >= 1.0f)
			{
				prog = 1.0f;
				shiftedIn = true;
			}
			
			playerRef.rigidbody.position = 
				DALTETECEasing.EaseOutQuad( prog, 9.5f, -9.5f, 1.0f ) * changeVehicleVersus * desp
				+ Vector3.up * playerRef.rigidbody.position.y;
			
			// The camera target, pivot offset and target offset use the same prog as the car, so
			// the car and the camera settle together.
			garageCam.fakeTarget.position = Vector3.Lerp
			(
				garageCam.camPosBeforeChange, 
				Vector3.up *  playerRef.rigidbody.position.y,
				prog
			);
			
			garageCam.camOrbit.pivotOffset = Vector3.Lerp
			(
				garageCam.camPrevPivotOffset, 
				garageCam.camNextPivotOffset, 
				prog
			);
			
			garageCam.camOrbit.targetOffset = Vector3.Lerp
			(
				garageCam.camPrevTargetOffset, 
				garageCam.camNextTargetOffset, 
				prog
			);
		}
		
		if(shiftedOut && shiftedIn)
		{
			// The landed position becomes the point that SHOWROOM holds the car at.
			finalPos = playerRef.rigidbody.position;
		
			State = (int)States.SHOWROOM;
		}
	}

	void OnChangeVehicleExit( FSMObject self, float time )
	{
		// The garage camera and the interface are told that the change has ended before the next
		// state's enter handler runs.
		garageCam.EndVehicleChanged();
		HotRodInterface.Instance.OnChangeVehicleExit();
	}

	void OnShowroomEnter( FSMObject self, float time )
	{
		_stateEnterTimer = (float)TimeManager.Instance.MasterSource.TotalTime;
		// The setup controller is read from playerRef's parent, which is the spawned root that
		// LoadPlayer instantiated.
		var setupController = playerRef.transform.parent.GetComponent<VehicleSetupController>();
		setupController.SetupConfsets();
		HotRodInterface.Instance.FillShowroomData();
	}
	
	void OnShowroomExec( FSMObject self, float time )
	{
		// Writing the position on every tick keeps the car at finalPos for as long as the showroom
		// state lasts.
		playerRef.rigidbody.position = finalPos;
	}
	
	void OnShowroomExit( FSMObject self, float time )
	{
	}
	
	void OnVoidEnter( FSMObject self, float time )
	{
	}

	void OnVoidExec( FSMObject self, float time )
	{
	}

	void OnVoidExit( FSMObject self, float time )
	{
	}
	
	//########################################	MONOBEHAVIOUR
	void Update()
	{
		fsmObject.Update();
	}
	
	void OnDestroy()
	{
		// The assert requires that the object being destroyed is the one registered in Awake
		// before the static slot is cleared.
		DALTETEC.Core.Asserts.Assert( this == instance );
		instance = null;
	}
}
