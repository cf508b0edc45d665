/*
 * Builds the start page display. It spawns the selected showroom vehicle at the object tagged
 * "VehiclePlaceHolder" with its gameplay components disabled. It then spawns a second copy flipped
 * upside down and placed below y 0 as a mirror image. InstantiateVehicle records the first car's
 * chassis graphics and the chassis and wheel heights, and DuplicateVehicle and ResetWheels place
 * the copy's parts at the negated heights. Once the copy's chassis is found, Update keeps it at
 * the negative of the original chassis height every frame. OnStartPageStarted runs the spawning
 * and then initializes the game camera on the first car.
 */
using UnityEngine;
using DALTETEC.Core;

public class StartPageController : MonoBehaviour
{
	//############################################################################################################################################################################
	// PUBLIC
	// VARIABLES
	public Cubemap startPageEnv = null;
	public GameObject playerRef = null;

	//############################################################################################################################################################################
	/// PROTECTED
	// VARIABLES
	protected VehicleSetupController vehicleSetupController = null;
	protected bool initializated = false;

	//########################################	STATICS
	protected static StartPageController instance = null;
	public static StartPageController Instance
	{
	    get
	    {
		    return instance;
	    }
	}

	/// <summary>
	/// The original car's chassis graphics, which Update reads every frame.
	/// </summary>
	protected GameObject chassisGfx;
  	/// <summary>
  	/// This stays null until ResetWheels finds the copy's chassis, and Update does nothing before
  	/// then.
  	/// </summary>
  	protected GameObject duplicatedChassisGfx;
  	
	/// <summary>
	/// Spawns the display car, configures it and records heights for the mirrored copy. Unlike the
	/// copy, the car has all position axes frozen and only its Y rotation frozen.
	/// </summary>
	public void InstantiateVehicle()
	{
	    GameCore gameCore = GameCore.Instance;
        GameObject initialPosition = GameObject.FindGameObjectWithTag("VehiclePlaceHolder");
	    GameObject veh_pl = Resources.Load(gameCore.showRoom.selectedVehicle.vehicleConfigurator.vehicleSrcPath, typeof(GameObject)) as GameObject;
	    GameObject veh_pl_inst = Instantiate(veh_pl, initialPosition.transform.position, initialPosition.transform.rotation) as GameObject;
        veh_pl_inst.name = "veh_chassis_rb_PLAYER";
        veh_pl_inst.transform.parent = (LevelRoot.Instance).transform;
        playerRef = veh_pl_inst.GetComponentInChildren<VehiclePhysics>().gameObject;
        playerRef.GetComponent<VehicleTrackData>().enabled = false;
        playerRef.GetComponent<VehicleTracer>().enabled = false;
        playerRef.GetComponent<HotRodsVehicleSounds>().enabled = false;
        playerRef.GetComponent<VehicleCollisionHandler>().enabled = false;
        playerRef.GetComponent<VehiclePhysics>().cameraFSM = null;
        playerRef.GetComponent<VehiclePhysics>().AutoShiftEnabled = false;
        playerRef.GetComponent<VehiclePhysics>().rigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationY;
        vehicleSetupController = veh_pl_inst.GetComponent<VehicleSetupController>();

        GameCore.Instance.InitializePlayerVehicleSetupController(playerRef);

        HotRodInterface.Instance.State = HotRodInterface.StartPage;

        // Both heights stay 0 if no child with a matching name is found. wheelY ends up as the
        // world y of the last "wheel_" grandchild visited.
        float wheelY = 0;
        float chassisY = 0;

        for (int i = 0; i < veh_pl_inst.transform.childCount; ++i)
        {
        	Transform child = veh_pl_inst.transform.GetChild(i);
        	if(child.name.Equals("veh_chassis"))
        	{
        		chassisGfx = child.gameObject;
            	chassisY = child.transform.position.y;
       		}
    		else if(child.name.Contains("wheel_"))
    		{
    			for(int j = 0; j < child.childCount; ++j)
    			{
    				if(child.GetChild(j).name.Contains("wheel_"))
    				{
    					wheelY = child.GetChild(j).transform.position.y;
    				}
    			}
    		}
    	}

    	// DuplicateVehicle loads the selected vehicle's prefab path again.
    	DuplicateVehicle(chassisY, wheelY);
    }

    public void DuplicateVehicle(float chassisY, float wheelY)
    {
    	GameCore gameCore = GameCore.Instance;
        GameObject initialPosition = GameObject.FindGameObjectWithTag("VehiclePlaceHolder");
	    GameObject veh_pl = Resources.Load(gameCore.showRoom.selectedVehicle.vehicleConfigurator.vehicleSrcPath, typeof(GameObject)) as GameObject;
	    // The spawn y is the placeholder y minus twice itself, which mirrors it about y 0. For
	    // example, 0.3 becomes 0.3 - 0.6 = -0.3.
	    GameObject veh_pl_inst = Instantiate(veh_pl, initialPosition.transform.position +new Vector3(0, -initialPosition.transform.position.y*2, 0), initialPosition.transform.rotation) as GameObject;
        veh_pl_inst.name = "veh_chassis_rb_PLAYER_Duplicate";
        veh_pl_inst.transform.parent = (LevelRoot.Instance).transform;
        // The negative y scale flips the copy upside down.
        veh_pl_inst.transform.localScale = new Vector3 (1, -1, 1);
        GameObject duplicatePlayerRef = veh_pl_inst.GetComponentInChildren<VehiclePhysics>().gameObject;
        duplicatePlayerRef.GetComponent<VehicleTrackData>().enabled = false;
        duplicatePlayerRef.GetComponent<VehicleTracer>().enabled = false;
        duplicatePlayerRef.GetComponent<HotRodsVehicleSounds>().enabled = false;
        duplicatePlayerRef.GetComponent<VehicleCollisionHandler>().enabled = false;
        duplicatePlayerRef.GetComponent<VehiclePhysics>().cameraFSM = null;
        duplicatePlayerRef.GetComponent<VehiclePhysics>().AutoShiftEnabled = false;
        // The copy's Y position is left free with gravity off, while X, Z and Y rotation are
        // frozen.
        duplicatePlayerRef.GetComponent<VehiclePhysics>().rigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationY;
        duplicatePlayerRef.GetComponent<Rigidbody>().useGravity = false;

        GameCore.Instance.InitializePlayerVehicleSetupController(duplicatePlayerRef);

        ResetWheels(duplicatePlayerRef, chassisY, wheelY);

    }

    private void ResetWheels(GameObject duplicatePlayerRef, float chassisY, float wheelY)
	{
		// VehiclePhysics is disabled on the copy before its chassis and wheels are moved by hand.
		duplicatePlayerRef.GetComponent<VehiclePhysics>().enabled = false;
    	
    	// The search runs over the children of duplicatePlayerRef's parent, using the same name
    	// tests as InstantiateVehicle.
    	for (int i = 0; i < duplicatePlayerRef.transform.parent.childCount; ++i)
        {
        	Transform child = duplicatePlayerRef.transform.parent.GetChild(i);
        	if(child.name.Equals("veh_chassis"))
        	{
        		duplicatedChassisGfx = child.gameObject;
            	// The chassis is set to the negated original height. For example, a chassis at y
            	// 0.5 goes to -0.5.
            	child.transform.position = new Vector3(child.transform.position.x, -chassisY, child.transform.position.z);
       		}
    		else if(child.name.Contains("wheel_"))
    		{
    			for(int j = 0; j < child.childCount; ++j)
    			{
    				if(child.GetChild(j).name.Contains("wheel_"))
    				{
    					// Every "wheel_" grandchild gets the same negated wheel height, taken from
    					// one wheel of the original car.
    					child.GetChild(j).transform.position = new Vector3(child.GetChild(j).transform.position.x, -wheelY, child.GetChild(j).transform.position.z);
    				}
    			}
    		}
    	}
	}
	
	//########################################	MONOBEHAVIOUR
	void Awake()
	{
		// The assert allows one start page controller at a time, and OnDestroy clears the slot
		// again.
		DALTETEC.Core.Asserts.Assert( null == instance );
		instance = this;
	}

	
	void OnDestroy()
	{
		DALTETEC.Core.Asserts.Assert( this == instance );
		instance = null;
	}

	void Update()
	{
		if(duplicatedChassisGfx != null)
		{
			// The copy's chassis follows the negative of the original chassis height, so vertical
			// motion of the original appears mirrored below y 0.
			duplicatedChassisGfx.transform.position = new Vector3(duplicatedChassisGfx.transform.position.x, -chassisGfx.transform.position.y, duplicatedChassisGfx.transform.position.z);
		}
	}
	
	
  	private void OnStartPageStarted()
  	{
  		// InstantiateVehicle must run first so that playerRef refers to the new car when the
  		// camera data is built.
  		InstantiateVehicle();

        GameCamera.InitializationData cam_params = new GameCamera.InitializationData();
        cam_params.playerRef = playerRef;
        GameCamera.Instance.SendMessage("InitializeCam", cam_params, SendMessageOptions.DontRequireReceiver);
    	// The camera's state machine is set to state 0 after the InitializeCam message has been
    	// sent.
    	GameCamera.Instance.GetComponent<FiniteStateMachine>().State = 0;
	}
}
