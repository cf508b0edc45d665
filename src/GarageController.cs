/*
 * Drives the garage scene as a small state machine. When the OnGarageStarted message arrives, it
 * registers the VOID, INIT and GARAGE handlers and spawns the vehicle selected in the show room.
 * It turns off that vehicle's track, tracer, sound and collision components, wires it to the game
 * camera and switches to INIT. INIT's exec step pins the car in place and moves on to GARAGE, and
 * leaving INIT sets the camera state machine to state 0. Entering GARAGE applies the vehicle's
 * config sets and opens the garage page. Update steps the state machine every frame.
 */
using UnityEngine;
using DALTETEC.Core;


public class GarageController : FiniteStateMachine
{
	/// <summary>
	/// Only one controller may exist at a time. Awake asserts the slot is empty and OnDestroy
	/// asserts it holds this object before clearing it.
	/// </summary>
	static protected GarageController instance = null;
	static public GarageController Instance
	{
		get { return instance; }
	}
	
	public enum States
	{
		VOID = -1,
		INIT = 0,
		GARAGE = 2,
	}
	
	public Cubemap garageEnv;
	
	public GameObject playerRef;
	protected VehicleSetupController vehicleSetupController;
	
	protected bool initializated;
	
	protected float _stateEnterTimer = -1f;
	
	void Awake()
	{
		Asserts.Assert(null == instance);
		instance = this;
	}
	
	
	// Use this for initialization
	void OnStart()
	{
		GameCore gameCoreRef = GameCore.Instance;
		
		fsmObject.AddState((int)States.VOID, OnVoidEnter, OnVoidExec, OnVoidExit);
		fsmObject.AddState((int)States.INIT, OnInitEnter, OnInitExec, OnInitExit);
		fsmObject.AddState((int)States.GARAGE, OnGarageEnter, OnGarageExec, OnGarageExit);
					
		// The prefab path comes from the vehicle currently selected in the show room, so that
		// selection must be set before the garage starts.
		GameObject vehiclePrefab = Resources.Load(gameCoreRef.showRoom.selectedVehicle.vehicleConfigurator.vehicleSrcPath, typeof(GameObject)) as GameObject;
		
		GameObject chassisCopy = Instantiate(vehiclePrefab, new Vector3(0f, 0.1f, 0f), Quaternion.identity) as GameObject;
		chassisCopy.name = "veh_chassis_rb_PLAYER";
		
		chassisCopy.transform.parent = LevelRoot.Instance.transform;
		// playerRef is the child that carries VehiclePhysics, not the spawned root. OnGarageEnter
		// depends on this when it reads the setup controller from playerRef's parent.
		playerRef = chassisCopy.GetComponentInChildren<VehiclePhysics>().gameObject;
		playerRef.GetComponent<VehicleTrackData>().enabled = false;
		playerRef.GetComponent<VehicleTracer>().enabled = false;
		playerRef.GetComponent<HotRodsVehicleSounds>().enabled = false;
		playerRef.GetComponent<VehicleCollisionHandler>().enabled = false;
		
		playerRef.GetComponent<VehiclePhysics>().cameraFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		
		vehicleSetupController = chassisCopy.GetComponent<VehicleSetupController>();
		
		GameCore.Instance.InitializePlayerVehicleSetupController(playerRef);
				
		//Initializing camera
		GameCamera.InitializationData camInitData = new GameCamera.InitializationData();
		camInitData.playerRef = playerRef;
		GameCamera.Instance.SendMessage("InitializeCam", camInitData, SendMessageOptions.DontRequireReceiver);
		
		// The state is set only after playerRef and the camera are ready, because the INIT
		// handlers use both.
		State = (int)States.INIT;
	}
	
	void OnInitEnter(FSMObject self, float time)
	{
		initializated = false;
		_stateEnterTimer = TimeManager.Instance.MasterSource.TotalTime;
	}
	
	void OnInitExec(FSMObject self, float time)
	{
		initializated = true;
		playerRef.GetComponent<VehiclePhysics>().AutoShiftEnabled = false;
		// Freezing X and Z position plus Y rotation lets the car only move vertically and tilt
		// while it is displayed.
		playerRef.GetComponent<VehiclePhysics>().rigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationY;
		State = (int)States.GARAGE;
	}
	
	void OnInitExit(FSMObject self, float time)
	{
		FiniteStateMachine cameraFsm = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		// This runs as INIT hands over to GARAGE, so the camera state machine changes state
		// together with the controller.
		cameraFsm.State = 0;
	}
	
	void OnGarageEnter(FSMObject self, float time)
	{
		_stateEnterTimer = TimeManager.Instance.MasterSource.TotalTime;
		
		VehicleSetupController player2VehSetup = playerRef.transform.parent.GetComponent<VehicleSetupController>();
		player2VehSetup.SetupConfsets();
		
	    bool mustStartPGOSequence = true;
	
		if(mustStartPGOSequence)
		{
			HotRodInterface.Instance.State = HotRodInterface.GaragePage;
       		HotRodInterface.Instance.FillGarageData();
		}
		else
		{
			HotRodInterface.Instance.State = HotRodInterface.EmptyPage;
		}
	}
	
	void OnGarageExec(FSMObject self, float time)
	{
	}
	
	void OnGarageExit(FSMObject self, float time)
	{
	}
	
	public void OnFixedShowEnd()
	{
		// Every object under LevelRoot receives the message, and the spawned vehicle is parented
		// there.
		LevelRoot.Instance.BroadcastMessage("RestoreAddons");
	}
	
	void OnVoidEnter(FSMObject self, float time)
	{
		
	}
	
	void OnVoidExec(FSMObject self, float time)
	{
		
	}
	
	void OnVoidExit(FSMObject self, float time)
	{
		
	}
	
	void Update()
	{
		fsmObject.Update();
	}
	
	void OnDestroy()
	{
		Asserts.Assert(this == instance);
		instance = null;
	
	}
	
	/// <summary>
	/// This is the entry point for the garage. Nothing is registered or spawned until this message
	/// arrives and calls OnStart.
	/// </summary>
	void OnGarageStarted()
	{
		OnStart();
	}
}
