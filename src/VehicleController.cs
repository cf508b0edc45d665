/*
 * Runs one vehicle through the race minigames. Public On... messages set the FiniteStateMachine to
 * a State value, and per-state Enter/Exec/Exit handlers steer by passing GameVehicleAI a target
 * speed and a look-ahead target point on the track. Lateral placement is held in trasversal: tilt
 * input, obstacle dodging and opponent-aware AI logic move it, and DriveOnTrack turns it into the
 * next target position. The player race state also grades gear shifts against the redline and
 * drives HotRodInterface LEDs and flyers, while some modes score how far the car strays from
 * control lines. Every handler relies on the sibling components cached in Awake, and ResetVehicle
 * leaves fsm.State at -1 until a caller sets a state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using DALTETEC.Core;
using DALTETEC.Math;


public class VehicleController : MonoBehaviour
{
	/// <summary>
	/// When false, OnRaceExec zeroes accelerometer tilt of the matching sign: Sx drops negative x
	/// readings and Dx drops positive ones. Initializing sets both per gameplay mode.
	/// </summary>
	public bool enableTiltSx = true;
	public bool enableTiltDx = true;
	/// <summary>
	/// Kept within 0..100, because ApplyDamage subtracts each message's damage and then clamps.
	/// </summary>
	public float energy = 100.0f;
	
	/// <summary>
	/// The other car in the race. UpdateWake returns early when it is null. UpdateAiDrive and the
	/// AI wait-for-start handlers read its track data, speed and debugAutomaticGuide flag directly.
	/// </summary>
	public VehicleController opponent;
	/// <summary>
	/// Selects the AiWaitForStart and AiRace states instead of the player ones, fixes the
	/// look-ahead factor in UpdateTiltAndDrive, and makes IsBoosting return without effect.
	/// </summary>
	public bool isAiControlled = false;
	/// <summary>
	/// Resting lateral offset on the track. Initializing sets it to 0.16 in RACE and 0 otherwise,
	/// OnInitRace builds the ±0.15 band trasvMin/trasvMax around it, and the final braking phase
	/// overwrites it with 1.
	/// </summary>
	public float roadTrasversal=0;
	/// <summary>
	/// When set, DriveOnTrack and OnBurnOutExec move this transform onto the current target point.
	/// OnRaceEnter and OnBurnOutEnter clear it.
	/// </summary>
	public Transform targetPosDebugTr=null;
	/// <summary>
	/// Only skillStart is read, in UpdateAiDrive, and only during the first 60 track units after
	/// the start.
	/// </summary>
	public VehicleSkills vehicleSkills = null;
	/// <summary>
	/// When set on this car, the Race state hands control to the AI race handlers with automatic
	/// shifting. When set on the opponent, the AI wait-for-start handlers run the player versions
	/// instead.
	/// </summary>
	public bool debugAutomaticGuide = false;
	
	/// <summary>
	/// Time at which the current lateral change began, or -1 when none is running.
	/// UpdateChangeTrasv ends the change after 4 s.
	/// </summary>
	private float changeTrasvTimer=-1;
	private float lastchangeGearTimer=-1;
	/// <summary>
	/// Minimum number of seconds after the last gear change before a new manual request is
	/// accepted.
	/// </summary>
	private float waitchangeGearTime=0.35f;
	/// <summary>
	/// Time at which the low-RPM downshift condition started, or -1 when it is not holding.
	/// </summary>
	private float automaticChangeGearTimer=-1;
	/// <summary>
	/// In AI wait-for-start, throttle resumes once more than one second has passed since this time.
	/// </summary>
	private float lastchangeGearOnStartlineTimer=-1;
	
	/// <summary>
	/// Public mirror that only OnQuitToParlor writes, setting it to Void. The running state is kept
	/// in fsm.State.
	/// </summary>
	public State state = State.Void;
	/// <summary>
	/// Time handed to the latest Enter handler. Exec handlers measure elapsed state time from it.
	/// </summary>
	protected float stateEnterTimer=-1;
	/// <summary>
	/// Extra look-ahead added to the base 10 in DriveOnTrack. At the default 15, the target point
	/// is 25 track units ahead of the car.
	/// </summary>
	private float lookAheadPlus = 15f;
	private float lookAheadPlusTo = 15f;
	/// <summary>
	/// Easing rate toward lookAheadPlusTo. Each step closes deltaTime*0.5 of the gap, which is one
	/// percent per step at a 0.02 s step.
	/// </summary>
	private float lookAheadPlusSmooth = 0.5f;
	
	/// <summary>
	/// The four fields below are cached in Awake from this object and its parent. Most handlers
	/// assume they are present.
	/// </summary>
	protected GameVehicleAI vehicleAi = null;
	protected VehicleTrackData trackData;
	protected VehiclePhysics vehiclePhysics;
	protected VehicleSetupController vehicleSetupController;
	/// <summary>
	/// Lateral target that DriveOnTrack passes to the track evaluation. It is moved each step by
	/// tilt, obstacle or AI logic and reset to roadTrasversal by ResetVehicle and the race exits.
	/// </summary>
	protected float trasversal;
	/// <summary>
	/// When true, DriveOnTrack uses trasversal directly instead of limiting it to within 0.15 of
	/// the car's current offset. Only the final braking phase sets it.
	/// </summary>
	protected bool targetLatWithoutLimit;
	protected Vector3 startPos;
	protected bool outOfTrack;
	protected bool changeGearUpRequest;
	protected bool changeGearDownRequest;
	/// <summary>
	/// Gear seen on the previous step. A difference restarts the shift cooldown and clears pending
	/// requests.
	/// </summary>
	protected int previousGear=1;
	/// <summary>
	/// After a gear change or a rejected request, new requests wait until both gear buttons have
	/// been released.
	/// </summary>
	protected bool attendInputRelease;
	protected float rpmOnStart=0;
	/// <summary>
	/// Value given to lookAheadPlusTo during a lateral change. It is -5 when heading to a band
	/// edge, which makes the total look-ahead 5, and 5 when returning to the road line.
	/// </summary>
	protected float lookAheadFast = 0;
	protected FiniteStateMachine fsm;
	
	public string debugStr="";

	//Tilt
	protected float tilting=0;
	/// <summary>
	/// Sign of the requested lateral change: positive heads for trasvMax, negative for trasvMin,
	/// and zero means no change. Tilting keeps the last request until the car is back within 0.01
	/// of roadTrasversal.
	/// </summary>
	protected float tilt=0;
	protected bool changeTrasversalDone = false;
	/// <summary>
	/// Set when a lateral change finishes without being held. OnAiRaceEnter offsets it by a random
	/// 0 to 2 s.
	/// </summary>
	protected float lastChangeTrasvTimer = -1;
	protected bool inputChangeTrasvEnabled = true;
	
	/// <summary>
	/// Band around roadTrasversal (±0.15, set in OnInitRace) that StartChangeTrasv aims for.
	/// </summary>
	protected float trasvMin=0;
	protected float trasvMax=0;
	/// <summary>
	/// Lateral destination of the current change. UpdateTiltAndDrive recomputes it from tilt on
	/// every player step.
	/// </summary>
	protected float wantedTrasversal=0;
	
	/// <summary>
	/// Accelerometer x from the previous step, used to compute how fast the tilt is changing.
	/// </summary>
	protected float prevInputInclination=0;
	/// <summary>
	/// Absolute tilt change per second. UpdateTiltAndDrive damps it and uses it to shorten the
	/// look-ahead while steering hard.
	/// </summary>
	protected float inputInclinationVel=0;
	protected float inputInclination = 0;
		
	/*
	 * Aggressivita' AI
	 */
	protected bool aiAvoiding = false;
	/// <summary>
	/// UpdateAiDrive sets at most one of these two flags at a time. Avoiding moves away from a
	/// closing opponent, and attacking moves into its line.
	/// </summary>
	protected bool aiAttacking = false;
	/// <summary>
	/// Lateral goals for the avoid and attack moves. The advise offset is the first move of an
	/// attack, held for 0.175 s.
	/// </summary>
	protected float aiAvoidTrasversal=0;
	protected float aiAttackTrasversal=0;
	protected float aiAttackAdviseTrasversal=0;
	protected float aiStartAttackTimer=-1;
	/// <summary>
	/// Earliest time another avoid may start, set to time + 10 - 8*avoidAttackCoeff. A coefficient
	/// of 1 gives a 2 s wait and 0 gives 10 s.
	/// </summary>
	protected float lastAvoidAttackTimer=-1;
	protected float lastAttackTimer=-1;
	/// <summary>
	/// Stamped on contact with any object carrying VehiclePhysics. For one second afterwards,
	/// control evaluation pauses and AI avoid and attack moves end.
	/// </summary>
	protected float lastHitOpponentTime = -1;
	/// <summary>
	/// Zero disables AI attacks. The attack cooldown is 2+(1-c)*5 seconds, so 0.5 waits 4.5 s.
	/// </summary>
	public float aggressiveCoeff=0.0f;
	/// <summary>
	/// Zero disables AI avoid moves. Larger values shorten the wait between them.
	/// </summary>
	public float avoidAttackCoeff=0.0f;
	/// <summary>
	/// Base AI skill. UpdateAiDrive scales it by the gap to the opponent before handing it to
	/// GameVehicleAI.
	/// </summary>
	protected float origSkill = 1;
	
	/// <summary>
	/// Straight control line from pointA to pointB, with a unit direction. The direction must be
	/// recomputed whenever a point changes, as OnSlalomSideChosen does.
	/// </summary>
	public class Segment
	{
		public Vector3 pointA = Vector3.zero;
		public Vector3 pointB = Vector3.zero;
		public Vector3 dir = Vector3.zero;
		
		public Segment(Vector3 _pointA, Vector3 _pointB)
		{
			this.pointA = _pointA;
			this.pointB = _pointB;
			// If both points coincide, Unity's Normalize leaves dir as the zero vector, so
			// projections onto that segment collapse to pointA.
			this.dir = this.pointB-this.pointA;
			this.dir.Normalize();
		}
	}
	
	protected bool startPosReached = false;
	/// <summary>
	/// Must be created by ResetVehicle or OnAiRaceEnter before AddObstacle or RemoveObstacle run.
	/// Both replace the list, which drops earlier entries.
	/// </summary>
	protected List<GameObject> obstacles = null;
	/// <summary>
	/// Optional AI styles read in UpdateAiDrive: block the opponent's line, add skill while behind
	/// mid-race, keep to the centre when far apart, and stay back instead of overtaking.
	/// </summary>
	public bool aiBehaviourAntiSurpass = false;
	public bool aiBehaviourBoostForReach = false;
	public bool aiBehaviourCenterOfRoad = false;
	public bool aiBehaviourRearEnd = false;
	/// <summary>
	/// Taken from vehiclePhysics in DRIFT mode so that this component's FixedUpdate drives it
	/// instead.
	/// </summary>
	protected FiniteStateMachine camFsm = null;
	/// <summary>
	/// Makes UpdateAiDrive copy the opponent's setup each step and apply a tighter skill scaling.
	/// </summary>
	public bool skillBalanceExtreme = false;

	/// <summary>
	/// Time at which RPM first went past redline+650, or -1 while it is below.
	/// </summary>
	protected float rpmOverRedLineTime=0;
	/// <summary>
	/// Previous step's RPM and redline. OnRaceExec grades against these before overwriting them
	/// with current values.
	/// </summary>
	protected float rpmRedline=0;
	protected float rpm=0;
	protected bool prepareToShiftShowed=false;
	protected float prepareToShiftTime=-1;
	protected HotRodInterface.Flyier prepareToShiftFlyier=null;
	protected bool changeShiftShowed = false;
	protected HotRodInterface.Flyier changeShiftFlyier = null;
	protected HotRodInterface.Flyier evaluationShiftFlyier = null;
		
	/// <summary>
	/// Starts at 100 in OnRaceEnter and only decreases, through mistimed shifts and time spent over
	/// the red zone.
	/// </summary>
	protected float shiftEvaluation = 0;
	/// <summary>
	/// Points lost per second once RPM has stayed past the red zone for 0.5 s. Two seconds over
	/// costs 1.5*1.15, about 1.7 points.
	/// </summary>
	protected float rpmOverRedLineEvalCoeff = 1.15f;
	/// <summary>
	/// Points lost per RPM of shift error beyond the 350 window. A shift 1000 RPM off costs
	/// (1000-350)*0.0225, about 14.6 points.
	/// </summary>
	protected float rpmErrorEvalCoeff = 0.0225f;
	protected bool shiftEvaluationEnabled = false;
	/// <summary>
	/// Set on the step an up-shift request is accepted. The next step grades that shift and clears
	/// it.
	/// </summary>
	protected bool shiftDone = false;
	
	/// <summary>
	/// How far the launch RPM fraction lay from 0.75, beyond a 0.05 tolerance. Zero is the best
	/// launch.
	/// </summary>
	protected float startEvaluation = 0;
	/// <summary>
	/// Points lost per unit of distance from the control line per second. InitControlEvaluation
	/// sets it per mode.
	/// </summary>
	protected float controlEvaluationCoeff = 0.0f;
	public float ShiftEvaluation
	{
		get { return this.shiftEvaluation; }
	}
	
	public bool ShiftEvaluationEnabled
	{
		get { return this.shiftEvaluationEnabled; }
		set { this.shiftEvaluationEnabled = value; }
	}
	
	public float StartEvaluation
	{
		get { return this.startEvaluation; }
	}
	
	protected float maxSpeedReached = 0;
	protected float maxSpeedReachable = 300;
	protected float controlEvaluation = 100;
	protected bool controlEvaluationEnabled=false;
	protected List<Segment> controlLines;
	
	/// <summary>
	/// Subtracts 5 points from controlEvaluation for each missed pin, hay bale or bonus, then maps
	/// the score onto 0..1 in bands. For example, 75 falls in the 70-80 band and gives 0.6+0.1*5/10
	/// = 0.65, and anything above 92 gives 1. Each band starts 0.1 above the previous band's top,
	/// so the result steps up at 50, 60, 70, 80 and 92.
	/// </summary>
	public float ControlEvaluation()
	{
		
		if (Gameplay.Instance.gameplayType == Gameplay.GameplayType.SLALOM)
		{
			controlEvaluation -= (Gameplay.Instance.PinTotCount - Gameplay.Instance.PinOkCount)*5;
		}
		else if (Gameplay.Instance.gameplayType == Gameplay.GameplayType.HAYBALE)
		{
			controlEvaluation -= (Gameplay.Instance.HayBalesCount-Gameplay.Instance.HayBalesTaken)*5;
		}
		else if (Gameplay.Instance.gameplayType == Gameplay.GameplayType.BONUS)
		{
			controlEvaluation -= (Gameplay.Instance.BonusCount-Gameplay.Instance.BonusTaken)*5;
		}
		
		float finalControlEval = 0;
		if (controlEvaluation > 92)
		{
			finalControlEval = 1;
		}
		else if (controlEvaluation > 80)
		{
			finalControlEval = 0.8f + 0.1f*(controlEvaluation-80)/12;
		}
		else if (controlEvaluation > 70)
		{
			finalControlEval = 0.6f + 0.1f*(controlEvaluation-70)/10;
		}
		else if (controlEvaluation > 60)
		{
			finalControlEval = 0.4f + 0.1f*(controlEvaluation-60)/10;
		}
		else if (controlEvaluation > 50)
		{
			finalControlEval = 0.2f + 0.1f*(controlEvaluation-50)/10;
		}
		else
		{
			finalControlEval = 0.0f + 0.1f*controlEvaluation/50;
		}	
		
		return finalControlEval;
	}
	
	public float MaxSpeedReached
	{
		get { return this.maxSpeedReached; }
	}
	
	public float MaxSpeedReachable
	{
		get { return this.maxSpeedReachable; }
	}
	
	public float Tilt
	{
		get { return this.tilt; }
	}
	
	public float Tilting
	{
		get { return this.tilting; }
	}
	
	public float ChangeTrasvTimer
	{
		get { return this.changeTrasvTimer; }
		set { this.changeTrasvTimer = value; }
	}

	public float OrigSkill
	{
		get { return this.origSkill; }
		set { this.origSkill = value; }
	}
	
	/// <summary>
	/// Raw state integer. It is -1 after ResetVehicle or OnOffgame.
	/// </summary>
	public int FSMState()
	{
		return fsm.State;
	}
	
	public Vector3 StartPos
	{
		get { return this.startPos; }
		set { this.startPos = value; }
	}
	
	/// <summary>
	/// Freezes all rigidbody motion so the car stays put while the game leaves the race.
	/// </summary>
	private void OnQuitToParlor()
	{
		this.state = State.Void;
		this.rigidbody.constraints = RigidbodyConstraints.FreezeAll;
	}
	
	/*
	 * Actions to do when a collision is triggered
	 */
	public void StartCollisionDamage()
	{
		// Grip stays at a quarter until EndCollisionDamage restores 1. UpdateCollisionDamage sends
		// that message 0.5 s after damageTimer, but only while a race or braking Exec handler is
		// running.
		this.vehiclePhysics.Grip = 0.25f;
	}
	
	public void EndCollisionDamage()
	{
		this.vehiclePhysics.Grip = 1f;
	}
	
	public void OnOffgame()
	{
		// Disables the physics component and puts the state machine at -1, so no State handler is
		// current.
		VehiclePhysics vhp = (VehiclePhysics) this.GetComponent<VehiclePhysics>();
		vhp.enabled = false;
		fsm.State = -1;
	}
	
	/// <summary>
	/// Clamps energy, stamps damageTimer for UpdateCollisionDamage, drops grip and cuts throttle at
	/// once.
	/// </summary>
	public void ApplyDamage(GameCore.DamageMsg msg)
	{
		this.energy = Mathf.Clamp(this.energy - msg.damage, 0, 100);
		this.damageTimer = TimeManager.Instance.MasterSource.TotalTime;
		this.StartCollisionDamage();
		VehicleInputs vhInputs = (VehicleInputs) this.gameObject.GetComponent<VehicleInputs>();
		vhInputs.Throttle = 0;
	}
	/// <summary>
	/// Time of the last damage, or -1 when no grip recovery is pending.
	/// </summary>
	public float damageTimer=-1;
	
	/// <summary>
	/// Resets the per-race flags and then adds the event components for the mode. Only RACE enables
	/// the child Sensor. DRIFT also switches the state machine to FixedUpdate and takes over the
	/// camera state machine.
	/// </summary>
	public void Initializing(Gameplay.GameplayType gameplayType)
	{
		vehiclePhysics.AutoShiftInNeuter = false;
		camFsm = null;
		damageTimer = -1;
		roadTrasversal = 0;
		
		enableTiltDx = true;
		enableTiltSx = true;
		// The Sensor starts disabled in every mode, and only the RACE case turns it back on.
		gameObject.GetComponentInChildren<Sensor>().enabled = false;
		
		switch (gameplayType)
		{
			case Gameplay.GameplayType.BONUS:
			
				enableTiltDx = true;
				enableTiltSx = true;
				gameObject.AddComponent<BonusEvents>();
				break;
				
			case Gameplay.GameplayType.RAMP:
				enableTiltDx = false;
				enableTiltSx = false;
				gameObject.AddComponent<RampEvents>();
				gameObject.GetComponent<VehicleRestore>().enabled = false;
				break;
				
			case Gameplay.GameplayType.DRIFT:
				enableTiltDx = false;
				enableTiltSx = false;
				gameObject.AddComponent<WallCollisionEvents>();
				gameObject.AddComponent<BrakingInputs>();
				vehiclePhysics.RefreshInputs();
				// In DRIFT the state machine is stepped from FixedUpdate, and the camera state
				// machine is detached from vehiclePhysics so that this component's FixedUpdate
				// forces its updates.
				fsm.updateFunction = FiniteStateMachine.UpdateFunction.FixedUpdate;
				camFsm = vehiclePhysics.cameraFSM;
				vehiclePhysics.cameraFSM = null;
				break;
			
			case Gameplay.GameplayType.TWOWHEELS:
				enableTiltDx = false;
				enableTiltSx = false;
				gameObject.AddComponent<TwoWheelsRampEvents>();
				gameObject.GetComponent<VehicleRestore>().enabled = false;
				break;
				
			case Gameplay.GameplayType.RACE:
				enableTiltDx = true;
				enableTiltSx = true;
				roadTrasversal = 0.16f;
				GetComponentInChildren<Sensor>().enabled = true;
				gameObject.AddComponent<ObjectCollisionEvents>();
				break;
				
			case Gameplay.GameplayType.SLALOM:
				enableTiltDx = true;
				enableTiltSx = true;
				roadTrasversal = 0;
				gameObject.AddComponent<ObjectCollisionEvents>();
				break;
			
			case Gameplay.GameplayType.BURNOUT:
				enableTiltDx = false;
				enableTiltSx = false;
				gameObject.AddComponent<BurnOutController>();
				break;
				
			case Gameplay.GameplayType.FIRERAMP:
				enableTiltDx = false;
				enableTiltSx = false;
				gameObject.AddComponent<FireRampEvents>();
				gameObject.AddComponent<FireRingEvents>();
				gameObject.GetComponent<VehicleRestore>().enabled = false;
				break;
				
			case Gameplay.GameplayType.TIMEATTACK:
				enableTiltDx = true;
				enableTiltSx = true;
				break;
				
			case Gameplay.GameplayType.HAYBALE:
				enableTiltDx = true;
				enableTiltSx = true;
				gameObject.AddComponent<ObjectCollisionEvents>();
				break;
		}
		
		// During the tilt tutorial, proposals B1 and B2 disable tilt on both sides regardless of
		// the mode chosen above.
		bool debugTiltMissingChoiceInTutorial=true;
		GameCore core = GameCore.Instance;
		if (core._tutorialTilt)
		{
			string proposalId = core.proposalManager.GetProposalById(core.proposalManager.GetProposalId()).id;
			if (proposalId.Equals("B1") || proposalId.Equals("B2") && debugTiltMissingChoiceInTutorial)
			{
				enableTiltDx = false;
				enableTiltSx = false;
			}
		}
	}

	public void OnWaitForStart()
	{
		// The player and the AI wait in different states. AI cars rev their engine on the line,
		// while player cars only hold position.
		if (isAiControlled == false)
			fsm.State = (int)State.WaitForStart;
		else
			fsm.State = (int)State.AiWaitForStart;
	}
	
	public void OnStartRace()
	{
		// Clears pending collision damage, restores grip, turns smokes on and releases the
		// rigidbody before the race state starts.
		this.damageTimer = -1;
		this.vehiclePhysics.Grip = 1f;
		this.transform.parent.BroadcastMessage("EnableSmokes");
		this.vehiclePhysics.rigidbody.constraints = RigidbodyConstraints.None;
		checkSkidEnabled = true;
			
		// BURNOUT uses its own state for both player and AI cars.
		if (Gameplay.Instance.gameplayType == Gameplay.GameplayType.BURNOUT)
		{
			fsm.State = (int)State.BurnOut;
		}
		else
		{
			if (isAiControlled == false)
				fsm.State = (int)State.Race;
			else
				fsm.State = (int)State.AiRace;
		}
	}
	
	public void OnEndRace()
	{
		// Assigns EndRace only when another state is current.
		if (fsm.State != (int)State.EndRace)
			fsm.State = (int)State.EndRace;
	}
	
	public void OnRestart()
	{
		// Unlimited lateral targeting from the braking phase is switched off before the vehicle is
		// reset.
		this.targetLatWithoutLimit = false;
		this.ResetVehicle();
		outOfTrack = false;
	}
	
	public void OnTwoWheel()
	{
		checkSkidEnabled = false;
	}
	public void OnInitRace()
	{
		// Places the car at roadTrasversal with a ±0.15 band, selects Init, then calls
		// ResetVehicle last. ResetVehicle sets fsm.State to -1.
		this.GetComponent<HotRodsVehicleSounds>().Init();
		this.trasversal = this.roadTrasversal;
		this.trasvMin = this.roadTrasversal - 0.15f;
		this.trasvMax = this.roadTrasversal + 0.15f;
		this.wantedTrasversal = 0;
		this.fsm.State = (int)State.Init;
		
		this.ResetVehicle();
	}
	
	void ExplosiveObjectHitted(GameObject _go)
	{
		// Removes an exploded object so obstacle avoidance stops steering around it.
		this.RemoveObstacle(_go);
	}
	
	public void AddObstacle(GameObject _go)
	{
		this.obstacles.Add(_go);
	}
	
	public void RemoveObstacle(GameObject _go)
	{
		this.obstacles.Remove(_go);
	}
	
	/// <summary>
	/// Zeroes velocities, RPM and inputs, selects gear 0 with manual shifting, resets wheels,
	/// sounds and effects, and recentres the look-ahead. It leaves fsm.State at -1 and starts an
	/// empty obstacle list.
	/// </summary>
	private void ResetVehicle()
	{
		vehiclePhysics.rigidbody.velocity = new Vector3(0, 0, 0);
		vehiclePhysics.rigidbody.angularVelocity = new Vector3(0, 0, 0);
		vehiclePhysics.StopRearing();
		vehiclePhysics.ResetInputs();
		vehiclePhysics.Engine.SetRPM(0);
		vehiclePhysics.ShiftGears(0, true);
		vehiclePhysics.AutoShiftEnabled = false;
		vehiclePhysics.resetWheels();
		vehiclePhysics.Grip = 1f;
		vehiclePhysics.GetComponent<HotRodsVehicleSounds>().ResetSounds();
		vehiclePhysics.gameObject.transform.parent.BroadcastMessage("ResetEffects");
		vehiclePhysics.gameObject.transform.parent.BroadcastMessage("DisableSmokes");
		
		vehiclePhysics.AntispinEnabled = false;
		vehicleAi.forceBrake = false;
		
		trasversal = roadTrasversal;
		lookAheadPlus = 15f;
		lookAheadPlusTo = lookAheadPlus;

		fsm.State = -1;
		this.obstacles = new List<GameObject>();
	}
	
	private void Awake()
	{
		vehicleAi = (GameVehicleAI) this.GetComponent<GameVehicleAI>();
		trackData = (VehicleTrackData) this.GetComponent<VehicleTrackData>();
		// Track evaluation uses a branch mask of 3, with bits 0 and 1 set. DriveOnTrack passes it
		// to EvaluateAt.
		trackData.branchesMask = (ushort) (1 | 2);
		vehiclePhysics = (VehiclePhysics) this.GetComponent<VehiclePhysics>();
		// The setup controller sits on the parent object, not on this one.
		vehicleSetupController = (VehicleSetupController) this.transform.parent.gameObject.GetComponent<VehicleSetupController>();
		fsm = this.GetComponent<FiniteStateMachine>();
		changeGearUpRequest = false;
		changeGearDownRequest = false;
		previousGear = 1;
		lastchangeGearTimer = -1;
	}
	
	private void FixedUpdate()
	{
		// camFsm is non-null only after Initializing ran for DRIFT.
		if (camFsm != null)
			camFsm.ForceUpdate();
	}
	
	/// <summary>
	/// Cleared by OnTwoWheel and set again by OnStartRace.
	/// </summary>
	bool checkSkidEnabled = true;
	void CheckSkid()
	{
		if (checkSkidEnabled == false)
			return;
		// Also pushes targetSpeed to the AI every time it runs, so targetSpeed changes reach the
		// AI through this call.
		vehicleAi.targetSpeed = this.targetSpeed;
		/*
		 * Check if is skidding
		 */
		float tangentDot = Vector3.Dot(this.gameObject.transform.forward, this.trackData.TokenTangent);
		// Acts only when the car's forward points well away from the track tangent (dot below
		// 0.75) at a speed above 15.
		if (tangentDot < 0.75f && vehiclePhysics.Speed > 15f)
		{
			float angle = Vector3.Angle(this.gameObject.transform.forward, this.trackData.TokenTangent);
			// The angle is positive when the track tangent lies to the car's right, as shown by
			// the cross product's y.
			Vector3 angleStr = Vector3.Cross(this.gameObject.transform.forward, this.trackData.TokenTangent);
			if (angleStr.y < 0)
				angle = -angle;
			
			// For a car facing +z, dotting this cross product with forward gives minus the yaw
			// rate, so the sign follows the turning direction.
			Vector3 velocityAngularDir = Vector3.Cross(this.rigidbody.angularVelocity, this.transform.right);
			
			float isSkidding = Vector3.Dot(this.gameObject.transform.forward, velocityAngularDir);
			// When the yaw is turning the car further away from the track direction, its yaw rate
			// is cut to 10%. Pitch and roll are left alone.
			if ((Mathf.Sign(angle) > 0 && Mathf.Sign(isSkidding) > 0) || (Mathf.Sign(angle) < 0 && Mathf.Sign(isSkidding) < 0))
			{
				this.rigidbody.angularVelocity = new Vector3(this.rigidbody.angularVelocity.x, this.rigidbody.angularVelocity.y * 0.1f, this.rigidbody.angularVelocity.z);
			}
		}
	}
	
	/// <summary>
	/// Sets the AI target to a point lookAheadDynamic track units ahead of the car at lateral
	/// offset clampedTrasv. It returns without a new target when track data is missing or the
	/// tangent is near zero.
	/// </summary>
	private void DriveOnTrack()
	{
		if (trackData == null)
			return;
		
		if	(trackData.TokenTangent.sqrMagnitude <= DALTETECMath.SqrEpsilon)
		{
			return;
		}
		
		DALTETECVector3 pos = new DALTETECVector3();
		DALTETECVector3 dir = new DALTETECVector3();
	
		float inclinationMod = 0;
		float deltaTime = Time.fixedDeltaTime;
		
		// Drivemode ONTRACK
		lookAheadPlus = lookAheadPlus + (lookAheadPlusTo-lookAheadPlus)*deltaTime* lookAheadPlusSmooth;
		
		float lookAheadDynamic = 10f + lookAheadPlus + inclinationMod;

		// Limits the lateral target to within 0.15 of the car's current offset. With the car at
		// 0.1 and trasversal at 0.4, the target becomes 0.25, which keeps the steering gradual.
		float clampedTrasv = trackData.Trasversal + Mathf.Clamp(trasversal - trackData.Trasversal, -0.15f, 0.15f);
		if (targetLatWithoutLimit)
			clampedTrasv = trasversal;

		RacingManager.Instance.track.EvaluateAt(trackData.TrackBranch, trackData.TrackPosition + lookAheadDynamic, clampedTrasv, trackData.branchesMask, out pos, out dir);
		vehicleAi.targetPosition = pos;
		
	
		if (targetPosDebugTr != null)
		{
			targetPosDebugTr.position = pos;
		}
	}
	
	
	/// <summary>
	/// Starts a lateral change. A positive tilt targets trasvMax and a negative one trasvMin, both
	/// with a short look-ahead for a sharp move. A zero tilt heads back to roadTrasversal with
	/// look-ahead 5.
	/// </summary>
	private void StartChangeTrasv(float _time, float _tilt)
	{
		changeTrasvTimer = _time;
		tilt = _tilt;
		tilting = tilt;
		
		float tiltSign = 0;
		if (Mathf.Abs(_tilt) > float.Epsilon)
		{
			tiltSign = Mathf.Sign(tilt);
		}
		
		if (tiltSign > 0)
		{
			this.wantedTrasversal = this.trasvMax;
			lookAheadFast = -5f;
		}
		else if (tiltSign < 0)
		{
			this.wantedTrasversal = this.trasvMin;
			lookAheadFast = -5f;
		}
		else
		{
			this.wantedTrasversal = this.roadTrasversal;
			lookAheadFast = 5;
		}
		this.changeTrasversalDone = false;
	}
	
	/// <summary>
	/// Cancels any lateral change immediately and restores the default look-ahead of 15 without
	/// easing.
	/// </summary>
	public void ResetChangeTrasv()
	{
		changeTrasvTimer = -1;
		lookAheadPlusTo = 15f;
		lookAheadPlus = lookAheadPlusTo;
		tilt = 0;
		changeTrasversalDone = true;
	}
	
	
	/// <summary>
	/// Advances a lateral change and returns true while one is active. trasversal moves 2.95 per
	/// second toward wantedTrasversal, which is about 0.059 per 0.02 s step. The change ends after
	/// 4 s or once the car is within 0.025 of the goal. With keepTrasversal set, the timer and tilt
	/// survive so the car holds that offset. With no change active, trasversal eases back toward
	/// roadTrasversal by 3.5*deltaTime of the gap each step.
	/// </summary>
	private bool UpdateChangeTrasv(float time, bool keepTrasversal)
	{
		float deltaTime = Time.fixedDeltaTime;
		
		if (changeTrasvTimer > 0)
		{
			if (!changeTrasversalDone)
				lookAheadPlusTo = lookAheadFast;
			if (time - changeTrasvTimer > 4 || Mathf.Abs(trackData.Trasversal - wantedTrasversal) < 0.025f)
			{
				changeTrasversalDone = true;
				if (keepTrasversal == false)
				{
					changeTrasvTimer = -1;
					lastChangeTrasvTimer = time;
					tilt = 0;
				}
				lookAheadPlusTo = 15f;
			}
			else
			{
				lookAheadPlus = lookAheadPlusTo;
				float tiltSign = Mathf.Sign(tilt);
				float trasvSpeed = 2.95f;
				
				if (tiltSign > 0)
				{
					trasversal = trasversal + (deltaTime * trasvSpeed); 
					if (trasversal > wantedTrasversal)
						trasversal = wantedTrasversal;
				}
				else if (tiltSign < 0)
				{
					trasversal = trasversal - (deltaTime * trasvSpeed); 
					if (trasversal < wantedTrasversal)
						trasversal = wantedTrasversal;
				}
			}
		}
		else
		{
			trasversal = trasversal + (roadTrasversal-trasversal)*(deltaTime*3.5f);
		}
		
		// Tilting is cleared only after the request has ended and the car is actually back on the
		// road line.
		if (tilting != 0 && tilt == 0 && Mathf.Abs(trackData.Trasversal-roadTrasversal) < 0.01f)
		{
			tilting = 0;
		}
		
		return changeTrasvTimer != -1;
	}
	
	/// <summary>
	/// Reduces this car's drag while it trails the opponent closely in the same lane (more than 2
	/// units behind, within 0.16 laterally). At 10 units behind the coefficient is 1-0.9*0.6 =
	/// 0.46. Just behind it approaches 0.1, and from 25 units back it is 1 again.
	/// </summary>
	void UpdateWake()
	{
		if (opponent == null)
			return;
		
		vehiclePhysics.WingDragCoeff = 1;
		//Sensori aggiuntivi per determinare la distanza dall'opponente
		float dist = (trackData.TrackPosition - opponent.trackData.TrackPosition);
		if (dist < -2 && (Mathf.Abs(opponent.trackData.Trasversal - trackData.Trasversal)) < (0.16f))
		{
			vehiclePhysics.WingDragCoeff = 1-0.9f*Mathf.Clamp((25+dist)/25, 0, 1);
		}
	}
	
	/// <summary>
	/// Target speed that CheckSkid copies to the AI. OnRaceEnter sets it to 500 scaled by
	/// VehicleUtils.ToMetersPerSecs.
	/// </summary>
	public float targetSpeed = -1;
	/// <summary>
	/// Beyond a lateral offset of 0.6, throttle is capped at 0.75 on every step. The OutOfTrack
	/// broadcast fires only when the state changes, with true on leaving the track and false on
	/// returning.
	/// </summary>
	void CheckOutOfTrack()
	{
		bool ootNow = false;
		
		if (Mathf.Abs(trackData.Trasversal) > 0.6f)
		{
			ootNow = true;
		}
		
		if (ootNow)
		{
			VehicleInputs vhInputs = (VehicleInputs) this.gameObject.GetComponent<VehicleInputs>();
			vhInputs.Throttle = Mathf.Min(vhInputs.Throttle, 0.75f);
			if (outOfTrack == false)
			{
				this.transform.parent.BroadcastMessage("OutOfTrack", true, SendMessageOptions.DontRequireReceiver);
				outOfTrack = true;
			}
		}
		else if (outOfTrack)
		{
			this.transform.parent.BroadcastMessage("OutOfTrack", false, SendMessageOptions.DontRequireReceiver);
			outOfTrack = false;
		}
	}
	
	/// <summary>
	/// Maps the tilt read on the previous step to a lateral goal, where a tilt of 0.3 gives the
	/// full ±0.32 swing. With roadTrasversal 0.16, a tilt of -0.15 gives 0.16-0.16 = 0. The goal is
	/// clamped to ±0.32 and approached at 2.95 per second. Fast tilting, damped by Handling,
	/// shortens the look-ahead by up to 19 for AI cars or 16+1.85*Handling for players, and the
	/// shortening applies at once when the damped value reaches 1.
	/// </summary>
	private void UpdateTiltAndDrive()
	{
		wantedTrasversal = Mathf.Clamp(roadTrasversal + Mathf.Clamp(inputInclination/0.3f, -1, 1)*0.32f, -0.32f, +0.32f);
		
		trasversal = Mathf.MoveTowards(trasversal, wantedTrasversal, Time.fixedDeltaTime * 2.95f);
		
		inputInclinationVel *= 0.25f + vehicleSetupController.Handling*0.25f;
		
		float curve = Mathf.Clamp(inputInclinationVel, 0, 1);
		
		float mod = 0;
		if (isAiControlled)
			mod = curve * 19;
		else
			mod = curve * (16+1.85f*vehicleSetupController.Handling);
		
		lookAheadPlusTo = 15 - mod;
		if (curve >= 1)
			lookAheadPlus = lookAheadPlusTo;
	}
	
	#region init
	
	private void OnInitEnter(float time)
	{
		// While waiting, the AI holds speed 0 and keeps steering along the track through
		// DriveOnTrack.
		this.vehicleAi.targetSpeed = 0;
		this.vehicleAi.forceBrake = false;
		stateEnterTimer = time;
	}
	
	private void OnInitExec(float time)
	{
		this.DriveOnTrack();
	}
	
	private void OnInitExit(float time)
	{
	}
	
	#endregion
	#region waitForStart
	
	private void OnWaitForStartEnter(float time)
	{
		this.vehicleAi.targetSpeed = 0;
		this.vehicleAi.forceBrake = false;
		stateEnterTimer = time;
		// The top-speed estimate used for scoring is computed here, before any race state begins.
		this.InitializeMaxSpeedReachable();
	}
	
	private void OnWaitForStartExec(float time)
	{
		this.DriveOnTrack();
	}
	
	private void OnWaitForStartExit(float time)
	{
	}
	
	#endregion
	#region ai waitForStart
	
	private void OnAiWaitForStartEnter(float time)
	{
		// Reads the opponent's debugAutomaticGuide flag, so a human car under automatic guidance
		// makes this AI wait like a player.
		if (opponent.GetComponent<VehicleController>().debugAutomaticGuide)
		{
			this.OnWaitForStartEnter(time);
			return;
		}
		vehicleAi.targetSpeed = 0;
		vehicleAi.forceBrake = false;
		
		this.DriveOnTrack();
		
		// Starts the revving cycle timer, so throttle begins one second after entering.
		lastchangeGearOnStartlineTimer = time;
		
		stateEnterTimer = time;
	}
	
	private void OnAiWaitForStartExec(float time)
	{
		if (opponent.GetComponent<VehicleController>().debugAutomaticGuide)
		{
			this.OnWaitForStartExec(time);
			return;
		}
		// Throttle is zeroed on every step and raised to full only while the revving window is
		// open and RPM is below 7500.
		float currentTime = time;
		float rpm = vehiclePhysics.Engine.RPM;
		float nextRpm = 7500.0f;
		
		VehicleInputs vhInputs = (VehicleInputs) this.gameObject.GetComponent<VehicleInputs>();
		vhInputs.Throttle = 0;
		
		if (currentTime - lastchangeGearOnStartlineTimer > 1f)
		{
			if (rpm < nextRpm)
			{
				vhInputs.Throttle = 1.0f;
			}
			else
			{
				// Once 7500 RPM is reached, the next burst is delayed by a random -1.5 to 1.5 s on
				// top of the 1 s threshold. Throttle therefore resumes between at once and 2.5 s
				// later.
				lastchangeGearOnStartlineTimer = currentTime+UnityEngine.Random.Range(-1.5f, 1.5f);
			}
		}
	}
	
	private void OnAiWaitForStartExit(float time)
	{
	}
	
	#endregion
	
	/// <summary>
	/// Uses SendMessage on this object, so EndCollisionDamage here and any same-named method on
	/// sibling components run.
	/// </summary>
	private void UpdateCollisionDamage(float time)
	{
		if (this.damageTimer > 0 && time - this.damageTimer > 0.5f)
		{
			this.gameObject.SendMessage("EndCollisionDamage", SendMessageOptions.DontRequireReceiver);
			this.damageTimer = -1;
		}
	}
	
	/// <summary>
	/// For player cars, boosting raises the setup Gear value by 0.2 and ending it lowers it again.
	/// Calls must come in pairs, or the offset accumulates.
	/// </summary>
	public void IsBoosting(bool value)
	{
		if (isAiControlled)
		{
			return;
		}
		if (value)
		{
			vehicleSetupController.Gear += 0.2f;
		}
		else
		{
			vehicleSetupController.Gear -= 0.2f;
		}
		vehicleSetupController.UpdateVehicleConfsets();
	}
	
	
	/// <summary>
	/// Builds control lines in the xz plane, starting level with the car's x at the start object
	/// and ending a track length further along +z. RACE and TIMEATTACK use one straight line.
	/// SLALOM zigzags 3 units to alternating sides of each pin and stays disabled until a side is
	/// chosen. HAYBALE and BONUS pass through each child of their root, ordered by z.
	/// </summary>
	private void InitControlEvaluation()
	{
		this.controlEvaluation = 100;
		this.controlLines = new List<Segment>();
		
		Vector3 startTransformPos;
		Vector3 startPos;
		Vector3 endPos;

		startTransformPos = Gameplay.Instance.start.gameObject.transform.position;
		startPos = startTransformPos;
		startPos.x = this.transform.position.x;
		startPos.y = 0;
		
		// Assumes the track runs along world +z from the start object.
		endPos = startPos + Gameplay.Instance.TrackLenght()*Vector3.forward;

		if (Gameplay.Instance.gameplayType == Gameplay.GameplayType.RACE ||
			Gameplay.Instance.gameplayType == Gameplay.GameplayType.TIMEATTACK)
		{
			this.controlLines.Add(new Segment(startPos,endPos));
			this.controlEvaluationCoeff = 1.15f;
			if (Gameplay.Instance.gameplayType == Gameplay.GameplayType.TIMEATTACK)
			{
				this.controlEvaluationCoeff = 1.5f;
			}
			this.controlEvaluationEnabled = true;
		}
		else if (Gameplay.Instance.gameplayType == Gameplay.GameplayType.SLALOM)
		{
			Vector3 lastPinPos = startPos;
			float side = 1;
			foreach (GameObject pin in Gameplay.Instance.Pins)
			{
				// The first pin's point is 3 units right, the second 3 left, and so on, because
				// side flips after each pin.
				Vector3 nextPinPos = pin.transform.position + Vector3.right*side*3;
				nextPinPos.y = 0;
				controlLines.Add(new Segment(lastPinPos,nextPinPos));
				
				lastPinPos = nextPinPos;
				side = -side;
			}
			this.controlLines.Add(new Segment(lastPinPos,endPos));
			this.controlEvaluationCoeff = 0.4f;
			this.controlEvaluationEnabled = false;
		}
		else if (Gameplay.Instance.gameplayType == Gameplay.GameplayType.HAYBALE)
		{
			Vector3 lastPinPos = startPos;
			
			List<GameObject> pins = new List<GameObject>();
			// Uses the child named HAYBALES under the level root. A missing child makes this call
			// fail.
			GameObject pinsRoot = LevelRoot.Instance.transform.FindChild("HAYBALES").gameObject;
			for (int i=0; i<pinsRoot.transform.childCount; ++i)
			{
				pins.Add(pinsRoot.transform.GetChild(i).gameObject);
			}
			
			// Sorted by z so the segments run forward, as UpdateControlEvaluation requires
			// pointA.z ≤ pointB.z.
			pins.Sort(SortObjByZ);
			
			foreach (GameObject pin in pins)
			{
				Vector3 nextPinPos = pin.transform.position;
				nextPinPos.y = 0;
				controlLines.Add(new Segment(lastPinPos,nextPinPos));
				lastPinPos = nextPinPos;
			}
			this.controlLines.Add(new Segment(lastPinPos,endPos));
			this.controlEvaluationCoeff = 0.55f;
			this.controlEvaluationEnabled = true;
		}
		else if (Gameplay.Instance.gameplayType == Gameplay.GameplayType.BONUS)
		{
			Vector3 lastPinPos = startPos;
			
			List<GameObject> pins = new List<GameObject>();
			GameObject pinsRoot = LevelRoot.Instance.transform.FindChild("BONUSES").gameObject;
			for (int i=0; i<pinsRoot.transform.childCount; ++i)
			{
				pins.Add(pinsRoot.transform.GetChild(i).gameObject);
			}
			
			pins.Sort(SortObjByZ);
			
			foreach (GameObject pin in pins)
			{
				Vector3 nextPinPos = pin.transform.position;
				nextPinPos.y = 0;
				controlLines.Add(new Segment(lastPinPos,nextPinPos));
				lastPinPos = nextPinPos;
			}
			this.controlLines.Add(new Segment(lastPinPos,endPos));
			this.controlEvaluationCoeff = 0.55f;
			this.controlEvaluationEnabled = true;
		}
	}
	
	/// <summary>
	/// Finds the first segment whose z span contains the car and measures the perpendicular
	/// distance to its line. Distances under 0.25 count as zero. Being 1 unit off for one second
	/// with coefficient 0.55 costs 0.55 points. No deduction happens when no segment covers the
	/// car's z or within a second of hitting the opponent.
	/// </summary>
	private void UpdateControlEvaluation(float time)
	{
		if ((time-lastHitOpponentTime) < 1.0f)
			return;
		if (this.controlLines.Count > 0 && controlEvaluationEnabled == true)
		{
			Vector3 pos = this.transform.position;
			pos.y = 0;
			Segment validSegment = null;
			
			foreach (Segment seg in this.controlLines)
			{
				if (seg.pointA.z <= pos.z && seg.pointB.z >= pos.z)
				{
					validSegment = seg;
					break;
				}
			}
			
			if (validSegment != null)
			{
				Vector3 distFromLine = (pos - validSegment.pointA);
				Vector3 proj = validSegment.pointA + Vector3.Dot(distFromLine, validSegment.dir)*validSegment.dir;
				float dist = (pos - proj).magnitude;
				if (dist < 0.25f)
					dist = 0;
				
				controlEvaluation -= dist * Time.fixedDeltaTime * controlEvaluationCoeff;
			}
		}
	}
	
	/// <summary>
	/// Turns scoring on. A positive side mirrors every segment about world x = 0 and recomputes its
	/// direction, which moves the slalom zigzag to the other side.
	/// </summary>
	private void OnSlalomSideChosen(int side)
	{
		this.controlEvaluationEnabled = true;
		if (side > 0)
		{
			foreach (Segment seg in this.controlLines)
			{
				seg.pointA.x = -seg.pointA.x;
				seg.pointB.x = -seg.pointB.x;
				seg.dir = seg.pointB-seg.pointA;
				seg.dir.Normalize();
			}
		}
	}

	private void EvaluateShift()
	{
		
	}
	
	/// <summary>
	/// Orders objects by z position for List.Sort.
	/// </summary>
	private int SortObjByZ(GameObject a, GameObject b)
	{
		return (int) (a.transform.position.z-b.transform.position.z);
	}
	
	#region Race
	
	/// <summary>
	/// Estimates top speed in fifth gear. RPMLimit is turned into rad/s with 2π/60, divided by the
	/// gear-5 ratio times the final drive, multiplied by the radius of tyre 0, and scaled by 3.6.
	/// For example, 6000 RPM is 628.3 rad/s, which becomes 209.4 with a ratio product of 3, 62.8
	/// with a radius of 0.3, and 226 after the scaling.
	/// </summary>
	private void InitializeMaxSpeedReachable()
	{
		float maxEngineRPS = (vehiclePhysics.Engine.RPMLimit * 2.0f * Mathf.PI) / (60.0f);
		float maxWheelRPS = maxEngineRPS / (vehiclePhysics.GearBox.GetGearRatio(5) * this.vehicleSetupController.GetFinalDrive());
		float maxWheelVel = vehiclePhysics.Tyres[0].Radius * maxWheelRPS;
		float maxWheelVelKM = maxWheelVel * 3.6f;
		
		this.maxSpeedReachable = maxWheelVelKM;
	}
	
	private void OnRaceEnter(float time)
	{
		// Resets shift grading, HUD prompts and top-speed tracking for this run.
		this.shiftEvaluation = 100;
		this.shiftEvaluationEnabled = true;
		this.rpmOverRedLineTime = -1;
		this.rpm = 0;
		this.rpmRedline = 0;
		this.prepareToShiftShowed = false;
		this.prepareToShiftTime = -1;
		this.changeShiftShowed = false;
		this.changeShiftFlyier = null;
		this.prepareToShiftFlyier = null;
		this.evaluationShiftFlyier = null;
		this.shiftDone = false;
		maxSpeedReached = 0;
		
		// A debug-guided player car is treated as an AI racer with automatic shifting from here
		// on.
		if (debugAutomaticGuide)
		{
			vehiclePhysics.AutoShiftEnabled = true;
			OnAiRaceEnter(time);
			return;
		}
		
		this.targetSpeed = 500f* VehicleUtils.ToMetersPerSecs;
		vehicleAi.targetSpeed = targetSpeed;
		vehicleAi.forceBrake = false;
		this.changeGearUpRequest = false;
		this.changeGearDownRequest = false;
		this.previousGear = 1;
		this.lastchangeGearTimer = time;
		
		// The HUD RPM value is a fraction between RPMStart and RPMLimit. The launch RPM is graded
		// by its distance from 0.75 of that span, with 0.05 of tolerance.
		this.rpmOnStart = HotRodInterface.Instance.Rpm()*(vehiclePhysics.Engine.RPMLimit-vehiclePhysics.Engine.RPMStart)+vehiclePhysics.Engine.RPMStart;
		float vv  = Mathf.Clamp((this.rpmOnStart - vehiclePhysics.Engine.RPMStart) / (vehiclePhysics.Engine.RPMLimit-vehiclePhysics.Engine.RPMStart), 0, 1);
		
		float target = 0.75f;
		float perc = Mathf.Abs(vv-target);
		float rangeExtra = 0.05f;
		
		perc = perc - rangeExtra;
		if (perc < 0)
			perc = 0;
		
		// With RPMStart 1000, RPMLimit 8000 and a HUD value of 0.9, perc is 0.15-0.05 = 0.10, so
		// the engine starts at 1000+(0.75-0.2)*7000 = 4850 RPM. A value between 0.70 and 0.80
		// keeps the full 0.75, which is 6250 RPM.
		this.rpmOnStart = Mathf.Clamp(vehiclePhysics.Engine.RPMStart + (target-perc*2) * (vehiclePhysics.Engine.RPMLimit-vehiclePhysics.Engine.RPMStart), vehiclePhysics.Engine.RPMStart, vehiclePhysics.Engine.RPMLimit);
		this.startEvaluation = perc;
		
		
		HotRodInterface.Instance.HideLedRed();
		HotRodInterface.Instance.HideLedGreen();
	
		vehiclePhysics.Engine.SetRPM(this.rpmOnStart);
		vehiclePhysics.ShiftGears(1, true);
		vehiclePhysics.AutoShiftEnabled = false;
		vehicleAi.IsStuck = false;
		vehicleAi.stuckControlEnabled = true;
		stateEnterTimer = time;
		this.automaticChangeGearTimer = -1;
		attendInputRelease = true;
		
		this.tilt = 0;
		tilting = 0;
		changeTrasvTimer = -1;
		lastChangeTrasvTimer = -1;
		// The value -100 means no tilt sample yet, so the first step measures zero tilt speed.
		prevInputInclination = -100;
		inputInclinationVel = 0;
		inputInclination = 0;
		inputChangeTrasvEnabled = true;
		
		this.debugStr = "";
		this.targetPosDebugTr = null;
	
		// RACE only resets the score. Other modes rebuild their control lines through
		// InitControlEvaluation.
		if (Gameplay.Instance.gameplayType == Gameplay.GameplayType.RACE)
		{
			this.controlEvaluation = 100;
		}
		else
		{
			this.InitControlEvaluation();
		}
	}
	
	/// <summary>
	/// Player race step, in order: optional control scoring, top speed, track steering, skid check,
	/// damage timer, shift grading with LED and flyer feedback, gear requests, tilt steering,
	/// slipstream, tilt input, automatic downshift, nitro and out-of-track handling.
	/// </summary>
	private void OnRaceExec(float time)
	{
		if (debugAutomaticGuide)
		{
			OnAiRaceExec(time);
			return;
		}

		if (Gameplay.Instance.gameplayType != Gameplay.GameplayType.RACE)
		{
			UpdateControlEvaluation(time);
		}
		
		if (this.vehiclePhysics.Speed > this.maxSpeedReached)
		{
			this.maxSpeedReached = this.vehiclePhysics.Speed;
		}
		this.DriveOnTrack();
		CheckSkid();
		this.UpdateCollisionDamage(time);
		float currentTime = time;
		int currentGear = this.vehiclePhysics.GearBox.CurrentGear;
		vehiclePhysics.inputGearChange = 0;
		
		// Controllo shift
		float rpm = HotRodInterface.Instance.Rpm()*(vehiclePhysics.Engine.RPMLimit-vehiclePhysics.Engine.RPMStart)+vehiclePhysics.Engine.RPMStart;
		
		HotRodInterface hri = HotRodInterface.Instance;
		hri.HideLedRed();
		hri.HideLedGreen();
		
		// A shift within 350 RPM of the redline counts as perfect, and the next 300 RPM as good.
		float okShiftRpm = 350;
		float rangeShiftRpm = 300;
		// Grades the up-shift accepted on the previous step using the RPM stored then. With a
		// redline of 7000, shifting at 7500 leaves 150 RPM past the window, which is good and
		// costs 3.4 points. Shifting at 6000 leaves 650 RPM, which is early and costs about 14.6
		// points.
		if (this.shiftDone == true)
		{
			this.shiftDone = false;
			float diff = Mathf.Abs(this.rpm - this.rpmRedline);
			diff = diff-okShiftRpm;
			if (diff < 0)
				diff = 0;
			if (this.shiftEvaluationEnabled == true)
			{
				this.shiftEvaluation -= diff*rpmErrorEvalCoeff;
				hri.HideFlyier(this.changeShiftFlyier);
				hri.HideFlyier(this.prepareToShiftFlyier);
				hri.HideFlyier(this.evaluationShiftFlyier);
				if (diff <= 0)
				{
					this.evaluationShiftFlyier = hri.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Generic, Localizations.Instance.getString("perfect_shift"), HotRodInterface.Flyier.FlyerColors.Green, HotRodInterface.Flyier.FlyerPosition.Low));
				}
				else if (diff <= rangeShiftRpm)
				{
					this.evaluationShiftFlyier = hri.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Generic, Localizations.Instance.getString("good_shift"), HotRodInterface.Flyier.FlyerColors.Green, HotRodInterface.Flyier.FlyerPosition.Low));
				}
				else if (this.rpm > this.rpmRedline)
				{
					this.evaluationShiftFlyier = hri.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Generic, Localizations.Instance.getString("late_shift"), HotRodInterface.Flyier.FlyerColors.Red, HotRodInterface.Flyier.FlyerPosition.Low));
				}
				else
				{
					this.evaluationShiftFlyier = hri.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Generic, Localizations.Instance.getString("early_shift"), HotRodInterface.Flyier.FlyerColors.Red, HotRodInterface.Flyier.FlyerPosition.Low));
				}
				this.prepareToShiftShowed = false;
				this.prepareToShiftTime = -1;
				this.changeShiftShowed = false;
			}
			this.rpmOverRedLineTime = -1;
		}
		else
		{
			// Prompts and penalties apply only below gear 5.
			if (currentGear < 5)
			{
				// Red-line
				if (this.rpm > (this.rpmRedline+okShiftRpm+rangeShiftRpm))
				{
					if (this.rpmOverRedLineTime < 0)
					{
						this.rpmOverRedLineTime = time;
					}
					else if (time - this.rpmOverRedLineTime > 0.5f)
					{
						if (this.shiftEvaluationEnabled == true)
						{
							this.shiftEvaluation -= Time.fixedDeltaTime * rpmOverRedLineEvalCoeff;
						}
						if (!this.changeShiftShowed && time - this.rpmOverRedLineTime > 2)
						{
							this.changeShiftShowed = true;
							this.changeShiftFlyier = hri.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Generic, Localizations.Instance.getString("change_shift"), HotRodInterface.Flyier.FlyerColors.White, HotRodInterface.Flyier.FlyerPosition.Low));
							hri.HideFlyier(this.prepareToShiftFlyier);
							hri.HideFlyier(this.evaluationShiftFlyier);
						}
						
					}
					hri.ShowLedRed((this.rpm-(rpmRedline+(okShiftRpm+rangeShiftRpm))) / (vehiclePhysics.Engine.RPMLimit-(rpmRedline+(okShiftRpm+rangeShiftRpm))));
				}
				else
				{
					this.rpmOverRedLineTime = -1;
					// Comparing against the previous step's RPM lights the green LED only while
					// RPM is not falling.
					float nextGearRpm = rpm;
					if (nextGearRpm >= this.rpm)
					{
						float led = 0;
						if (this.rpm <= rpmRedline)
						{
							// The LED is 1 at the redline and fades to 0 at 650 RPM either side.
							// For example, 6675 RPM against a 7000 redline gives 1-325/650 = 0.5.
							led = 1-((rpmRedline-this.rpm)/(okShiftRpm+rangeShiftRpm));
						}
						else
						{
							led = 1-(this.rpm-rpmRedline)/(okShiftRpm+rangeShiftRpm);
						}
						led = Mathf.Clamp01(led);
						hri.ShowLedGreen(led);
						
						// The prepare_to_shift flyer appears once RPM has stayed within 1200 below
						// the redline for 0.25 s. It shows once per shift.
						if (!this.prepareToShiftShowed && this.rpm > (this.rpmRedline-1200))
						{
							if (this.prepareToShiftTime < 0)
							{
								this.prepareToShiftTime = time;
							}
							else if (time - this.prepareToShiftTime > 0.25f)
							{
								this.prepareToShiftShowed = true;
								this.prepareToShiftFlyier = hri.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Generic, Localizations.Instance.getString("prepare_to_shift"), HotRodInterface.Flyier.FlyerColors.White, HotRodInterface.Flyier.FlyerPosition.Low));
								hri.HideFlyier(this.changeShiftFlyier);
								hri.HideFlyier(this.evaluationShiftFlyier);
							}
						}
					}
				}
			}
		}
		
		this.rpm = rpm;
		this.rpmRedline = vehiclePhysics.Engine.RPMRedline;
		
		// An actual gear change clears pending requests, waits for button release and restarts the
		// shift cooldown.
		if (currentGear != this.previousGear)
		{
			this.changeGearUpRequest = false;
			this.changeGearDownRequest = false;
			this.attendInputRelease = true;
			this.previousGear = currentGear;
			this.lastchangeGearTimer = currentTime;
		}
		
		// A pending request keeps sending ±1 on every step until the gear changes. A down request
		// wins when both are set.
		if (changeGearUpRequest == true || changeGearDownRequest == true)
		{
			vehiclePhysics.inputGearChange = 1;
			if (changeGearDownRequest == true)
				vehiclePhysics.inputGearChange = -1;
		}
		else if (attendInputRelease == true)
		{
			attendInputRelease = hri.gearUp || hri.gearDown;
		}
		else
		{
			changeGearUpRequest = hri.gearUp;
			changeGearDownRequest = hri.gearDown;
			
			// The gear-change and nitro tutorials block up-shifts but still allow down-shifts.
			if (GameCore.Instance._tutorialChangeGear || GameCore.Instance._tutorialNitroJustShowed)
				changeGearUpRequest = false;
			
			if (changeGearUpRequest == true)
			{
				// Requests are rejected within 0.35 s of the last change or at the gear limit, and
				// then need a button release.
				if ((currentTime - lastchangeGearTimer) < waitchangeGearTime || currentGear >= vehiclePhysics.GearBox.ForwardGears)
				{
					changeGearUpRequest = false;
					attendInputRelease = true;
				}
			}
			if (changeGearDownRequest == true)
			{
				if ((currentTime - lastchangeGearTimer) < waitchangeGearTime  || currentGear <= 1)
				{
					changeGearDownRequest = false;
					attendInputRelease = true;
				}
			}
			
			// Marks the shift so the next step grades it against this step's RPM.
			if (changeGearUpRequest == true)
			{
				shiftDone = true;
			}
		}
		
		// Tilt
		UpdateTiltAndDrive();
		
		// Controllo distanza dall'opponente
		UpdateWake();
		
		// Input Tilt
		float inputTilt = 0.0f;
		
		inputTilt = Input.acceleration.x;
		
		if (enableTiltSx == false && inputTilt < 0) inputTilt = 0;
		if (enableTiltDx == false && inputTilt > 0) inputTilt = 0;
		
		inputInclination = inputTilt;
		// prevInputInclination starts at −100 as a "no sample yet" marker, so the first frame
		// reports zero speed.
		if (prevInputInclination <= -100)
		{
			inputInclinationVel = 0;
			
		}
		else
		{
			// Tilt speed in units per second, which feeds the next UpdateTiltAndDrive call.
			inputInclinationVel = Mathf.Abs(inputInclination-prevInputInclination) / Time.fixedDeltaTime;
		}
		
		prevInputInclination = inputInclination;
		
		// Cambio marcia automatico
		if ((currentTime - lastchangeGearTimer) > 1)
		{
			// After more than 1 s since the last change, an engine RPM 1000 below the downshift
			// point held for more than 1 s requests a downshift.
			if (currentGear > 1 && vehiclePhysics.Engine.RPM < (vehiclePhysics.DownshiftPoint(currentGear) - 1000))
			{
				//Piccolo delay per evitare la marcia in folle
				if (automaticChangeGearTimer == -1)
				{
					automaticChangeGearTimer = currentTime;
				}
				else if (currentTime - automaticChangeGearTimer > 1)
				{
					changeGearDownRequest = true;
				}
				
				
			}
			else
			{
				automaticChangeGearTimer = -1;
			}
		}
		else
		{
			automaticChangeGearTimer = -1;
		}
		
		// Boost
		hri.shiftBtn();
		float nitroPower = 0;
		// Nitro power is 0.55 with a nitro upgrade and 0.30 without, and applies only while the
		// button is held and NitroValue remains.
		if (hri.nitro && hri.NitroValue > 0)
		{
			nitroPower = (this.vehicleSetupController.vehicleInfo._nitroLevel > 0 ? 0.55f : 0.30f);
		}
		vehiclePhysics.EngineNitroPower = nitroPower;
		
		CheckOutOfTrack();
	}
	
	private void OnRaceExit(float time)
	{
		// Restores the default lateral line, look-ahead, gear input, nitro and drag for whatever
		// state follows.
		vehicleAi.stuckControlEnabled = false;
		
		trasversal = roadTrasversal;
		lookAheadPlus = 15f;
		lookAheadPlusTo = lookAheadPlus;
		vehiclePhysics.inputGearChange = 0;
		vehiclePhysics.EngineNitroPower = 0;
		vehiclePhysics.WingDragCoeff = 1f;
		
		this.EvaluateShift();
	}
	
	#endregion
	#region Braking
	
	public void OnPrepareBrakingGameplay()
	{
		// Fixed tyre coefficient arrays applied to all four tyres through
		// VehiclePhysics.RefreshTyreParams, whose meaning is defined there.
		float[] alignParams = {		1.6f, 
									-60f,
									100,
									23.3f,
									350f,
									0.05f,
									0,
									0.055f,
									-0.024f,
									0.014f,
									0.26f,
									0,
									0
									};
	
		float[] longitudinalParams = {	1.44f,
										30,
										1250,
										320,
										6.5f,
										-0.8f,
										-0.24f,
										1,
										-0.03f,
										-0.0013f,
										0.12f,
										-8.5f,
										-0.29f,
										17.8f,
										-2.4f
										};
									
		float[] lateralParams = {	2.2f,
									-2.7f,
									-1.6f,
									-0.66f,
									-7.6f,
									0.025f,
									0,
									0.044f,
									-0.58f,
									0.18f,
									0.043f,
									0.048f,
									-0.0035f,
									-0.18f,
									0.14f,
									-1.029f,
									0.27f,
									-1.1f
									};
		
	  	vehiclePhysics.RefreshTyreParams(0,alignParams,longitudinalParams,lateralParams);
	  	vehiclePhysics.RefreshTyreParams(1,alignParams,longitudinalParams,lateralParams);
	  	vehiclePhysics.RefreshTyreParams(2,alignParams,longitudinalParams,lateralParams);
		vehiclePhysics.RefreshTyreParams(3,alignParams,longitudinalParams,lateralParams);
	
		HotRodInterface.Instance.kmhSmoothed = true;
		// Forces a forward speed of 32 along world z while keeping the other velocity components.
		this.rigidbody.velocity = new Vector3(this.rigidbody.velocity.x, this.rigidbody.velocity.y, 32f);

		// Stops shift grading for the braking minigame.
		this.ShiftEvaluationEnabled = false;
	}

	public void OnStartBrakingGameplay()
	{
		// Cancels any lateral change and disables tilt before entering the braking state.
		ResetChangeTrasv();
		this.enableTiltSx = false;
		this.enableTiltDx = false;
		fsm.State = (int)State.Braking;
	}
	
	/// <summary>
	/// Braking tyre set applied once alignment finishes. Front tyres 0 and 1 receive
	/// longitudinalParams and rear tyres 2 and 3 receive longitudinalParams2, which differ only in
	/// their third entry.
	/// </summary>
	public void SetupBrakingConfsets()
	{
		float[] alignParams = {		1.6f, 
									-60f,
									1560.0001f,
									23.3f,
									350f,
									0.05f,
									0,
									0.055f,
									-0.024f,
									0.014f,
									0.26f,
									0,
									0
									};
	
		float[] longitudinalParams = {	1.44f,
										30,
										3060,
										320,
										6.5f,
										-0.8f,
										-0.24f,
										1,
										-0.03f,
										-0.0013f,
										0.12f,
										-8.5f,
										-0.29f,
										17.8f,
										-2.4f
										};
		float[] longitudinalParams2 = {	1.44f,
										30,
										1360,
										320,
										6.5f,
										-0.8f,
										-0.24f,
										1,
										-0.03f,
										-0.0013f,
										0.12f,
										-8.5f,
										-0.29f,
										17.8f,
										-2.4f
										};
										
		float[] lateralParams = {	2.2f,
									-2.7f,
									-1.6f,
									-0.66f,
									-7.6f,
									0.025f,
									0,
									0.044f,
									-0.58f,
									0.18f,
									0.043f,
									0.048f,
									-0.0035f,
									-0.18f,
									0.14f,
									-1.029f,
									0.27f,
									-1.1f
									};
		
	  	vehiclePhysics.RefreshTyreParams(0,alignParams,longitudinalParams,lateralParams);
	  	vehiclePhysics.RefreshTyreParams(1,alignParams,longitudinalParams,lateralParams);
	  	vehiclePhysics.RefreshTyreParams(2,alignParams,longitudinalParams2,lateralParams);
		vehiclePhysics.RefreshTyreParams(3,alignParams,longitudinalParams2,lateralParams);
	
	}

	#region braking fsm
	
	/// <summary>
	/// Values are cast to int for fsm.State. Void matches the -1 that ResetVehicle and OnOffgame
	/// assign.
	/// </summary>
	public enum State
	{
		Void=-1,
		Init=0,
		WaitForStart=1,
		AiWaitForStart=2,
		Race=3,
		AiRace=4,
		EndRace=5,
		BurnOut=6,
		
		Braking=7,
	}
	
	void OnCollisionEnter(Collision collision)
	{
		// Any colliding object carrying VehiclePhysics counts as the opponent.
		var hit = collision.transform.gameObject.GetComponent<VehiclePhysics>();
		bool hittingOpponent = hit!=null;
		if (hittingOpponent)
		{
			lastHitOpponentTime = TimeManager.Instance.MasterSource.TotalTime;
		}
	}
	
	Quaternion handBrakeQ = Quaternion.identity;
	bool handBrakeDone = false;
	bool alignmentDone = false;
	float steering = 0;
		
	/// <summary>
	/// Hands steering to BrakingInputs, selects gear 3 and keeps the tyre arrays of tyres 0 and 2
	/// for OnBrakingExit. It also freezes pitch and roll so later MoveRotation calls only yaw the
	/// car.
	/// </summary>
	void OnBrakingEnter(float time)
	{
		stateEnterTimer = time;
		handBrakeDone = false;
		alignmentDone = false;
		vehiclePhysics.ResetInputs();
		this.GetComponent<GameVehicleAI>().enabled = false;
		this.GetComponent<BrakingInputs>().SetEnabled(true);
		
		vehiclePhysics.GearBox.ChangeGear(3);
		steering = 0;
		
		HotRodInterface.Instance.gas = false;
		
		Gameplay.Instance.brakeControlling = true;
		
		alignParamsFront = vehiclePhysics.Tyres[0].alignParams;
		longitudinalParamsFront = vehiclePhysics.Tyres[0].longitudinalParams;
		lateralParamsFront = vehiclePhysics.Tyres[0].lateralParams;
			
		alignParamsBack = vehiclePhysics.Tyres[2].alignParams;
		longitudinalParamsBack = vehiclePhysics.Tyres[2].longitudinalParams;
		lateralParamsBack = vehiclePhysics.Tyres[2].lateralParams;
		
		handBrakeQ = new Quaternion();
		firstRallentyDone = false;
		
		this.vehiclePhysics.rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
	}
	
	protected float[] alignParamsFront;
	protected float[] longitudinalParamsFront;
	protected float[] lateralParamsFront;
		
	protected float[] alignParamsBack;
	protected float[] longitudinalParamsBack;
	protected float[] lateralParamsBack;
	
	
	
	/// <summary>
	/// Ensures the first StartRallenty call happens only once per braking entry.
	/// </summary>
	bool firstRallentyDone = false;
	/// <summary>
	/// Runs three phases measured against Gameplay.WallGOTrackPos. In the handbrake turn, yaw is
	/// forced toward 40° as the car closes from 30 to 10 units before the wall. In alignment, the
	/// held rotation is blended again toward 40° between 10 and 6 units before the wall. The final
	/// phase is controlled with torques and forces. Pressing gas before alignment finishes ends
	/// alignment early.
	/// </summary>
	void OnBrakingExec(float time)
	{
		BrakingInputs vhInputs = (BrakingInputs) this.gameObject.GetComponent<BrakingInputs>();
		
		bool enableControl = HotRodInterface.Instance.gas;
		if (alignmentDone)
		{
			vhInputs.Throttle = (enableControl? 1f : 0.25f);
			this.vehiclePhysics.Grip = (enableControl? 1.85f : 0.8f);
			// The StartRallenty factor falls with forward speed. It is 1.0 when stopped,
			// 0.55+0.45*0.4 = 0.73 at speed 10, and 0.55 from about 16.7 upward.
			Gameplay.Instance.StartRallenty(0.55f + 0.45f*(1f - Mathf.Clamp01(Vector3.Dot(this.rigidbody.velocity, Vector3.forward)*0.06f)), 0);
		}
		
		// Controllo la percentuale di avvicinamento al muro
		float handBrakePercent = Mathf.Clamp01((this.trackData.TrackPosition - (Gameplay.Instance.WallGOTrackPos-30))/20);
		float alignPercent = Mathf.Clamp01((this.trackData.TrackPosition - (Gameplay.Instance.WallGOTrackPos-10))/4);
		if (!alignmentDone)
		{
			if (!firstRallentyDone)
			{
				Gameplay.Instance.StartRallenty(0.55f, 1.35f);
				firstRallentyDone = true;
			}
			if (enableControl)
			{
				alignmentDone = true;
			}
		}
		
		if (!handBrakeDone)
		{
			Vector3 fw = this.vehiclePhysics.rigidbody.transform.forward;
			fw.y = 0;
			fw.Normalize();
			Quaternion dr = Quaternion.AngleAxis(40, Vector3.up);
			Vector3 dir = dr*Vector3.forward;
			dir.y = 0;
			dir.Normalize();
			Quaternion t = Quaternion.identity;
			Quaternion tt = dr;
			// Blends from identity toward a 40° yaw by approach progress and zeroes spin, so
			// physics cannot fight the scripted turn.
			t = Quaternion.Lerp(t, tt, handBrakePercent);
			this.vehiclePhysics.rigidbody.MoveRotation(t);
			this.vehiclePhysics.rigidbody.angularVelocity = new Vector3(0, 0f, 0);
			
			// The turn ends once forward no longer lies clearly on the far side of the 40°
			// direction, and that rotation is kept as the start of alignment.
			if (Vector3.Cross(fw, dir).y <= 0.05f)
			{
				handBrakeDone = true;
				handBrakeQ = this.vehiclePhysics.rigidbody.rotation;
			}
		
			// Pulses the handbrake only between 0.2 and 0.3 s after entering.
			vhInputs.Handbrake = (time - stateEnterTimer) > 0.2f && (time - stateEnterTimer) < 0.3f;
			steering = 2;
			vhInputs.Throttle = 1f;
			vehiclePhysics.Grip = 0.0f;
		}
		else if (!alignmentDone)
		{
			vhInputs.Handbrake = false;
			this.DriveOnTrack();
			steering = this.vehicleAi.Steering;
			
			Quaternion t = handBrakeQ;
			Quaternion tt = Quaternion.AngleAxis(40, Vector3.up);
			t = Quaternion.Lerp(t, tt, alignPercent);
			this.vehiclePhysics.rigidbody.MoveRotation(t);
			this.vehiclePhysics.rigidbody.angularVelocity = new Vector3(0, 0, 0);
	
			// Alignment completes at alignPercent 1. The AI is handed steering again, yaw spin is
			// zeroed and the braking tyre set is applied.
			if (1-alignPercent < float.Epsilon)
			{
				alignmentDone = true;
				this.GetComponent<GameVehicleAI>().enabled = true;
				this.GetComponent<BrakingInputs>().SetEnabled(false);
				this.vehiclePhysics.rigidbody.angularVelocity = new Vector3(this.vehiclePhysics.rigidbody.angularVelocity.x, this.vehiclePhysics.rigidbody.angularVelocity.y * 0, this.vehiclePhysics.rigidbody.angularVelocity.z);
				SetupBrakingConfsets();
				
			}
			vehiclePhysics.Grip = 0.0f;
		}
		else
		{
			// The final phase steers toward lateral offset 1 with a 60-unit look-ahead and no
			// lateral limit.
			lookAheadPlus = 50;
			lookAheadPlusTo = lookAheadPlus;
			targetLatWithoutLimit = true;
			trasversal = 1;
			roadTrasversal = trasversal;
			this.DriveOnTrack();
			steering = this.vehicleAi.Steering;
			
			// Signed angle from world +z to forward. It is negative when the cross product's y is
			// positive.
			float an = Vector3.Angle(this.transform.forward, Vector3.forward);
			Vector3 cross = Vector3.Cross(this.transform.forward, Vector3.forward);
			if (cross.y > 0)
				an = -an;
			
			if (enableControl)
			{
				// With gas held, the turning torque is scaled from full at 0° to none at 120°.
				// Most of the yaw rate is then cancelled, because 0.8^0.02 is about 0.9955 of it,
				// and the car is pushed forward.
				float wakeMultiplier = Mathf.Clamp01(1-an/120);
				if (an <= 120)
					this.rigidbody.AddTorque(DALTETECVector3.up*500000*wakeMultiplier, ForceMode.Force);
				
				this.rigidbody.AddTorque(-DALTETECVector3.Dot(this.rigidbody.angularVelocity, Vector3.up)*
										(DALTETECMath.Pow(0.8f, Time.fixedDeltaTime))*
										Vector3.up, ForceMode.VelocityChange);
				this.rigidbody.AddForce(transform.rigidbody.transform.forward*18000, ForceMode.Force);
			}
			else
			{
				// Without gas, a counter-torque is applied only past 50°, along with the same yaw
				// damping.
				if (an >= 50)
					this.rigidbody.AddTorque(-DALTETECVector3.up*40000, ForceMode.Force);
	
				this.rigidbody.AddTorque(-DALTETECVector3.Dot(this.rigidbody.angularVelocity, Vector3.up)*
										(DALTETECMath.Pow(0.8f, Time.fixedDeltaTime))*
										Vector3.up, ForceMode.VelocityChange);
			}
		}
		// Steering moves at most 9 units per second toward the phase's value, and the AI is given
		// the same value.
		vhInputs.Steering = Mathf.MoveTowards(vhInputs.Steering, steering, Time.fixedDeltaTime*9f);
		vehicleAi.Steering = vhInputs.Steering;
		
		// Wheel controllers on the parent's children are stepped explicitly on every braking step.
		DriftWheelController[] wheels = (DriftWheelController[]) this.transform.parent.GetComponentsInChildren<DriftWheelController>();
		foreach (DriftWheelController w in wheels)
		{
			w.ControlWheel();
		}
	}
	
	void OnBrakingExit(float time)
	{
		// Gameplay may already be gone during teardown, hence the check.
		if (Gameplay.Instance != null)
			Gameplay.Instance.ResetRallenty();
		this.vehiclePhysics.rigidbody.constraints = RigidbodyConstraints.None;
		
		VehicleInputs vhInputs = (VehicleInputs) this.gameObject.GetComponent<VehicleInputs>();
		vhInputs.Handbrake = false;
		
		vehiclePhysics.ResetInputs();
		this.GetComponent<GameVehicleAI>().enabled = true;
		this.GetComponent<BrakingInputs>().SetEnabled(false);
				
		// Passes the arrays kept by OnBrakingEnter back to RefreshTyreParams, with front arrays
		// for tyres 0 and 1 and rear arrays for tyres 2 and 3.
		vehiclePhysics.RefreshTyreParams(0,longitudinalParamsFront, lateralParamsFront,alignParamsFront);
	  	vehiclePhysics.RefreshTyreParams(1,longitudinalParamsFront, lateralParamsFront,alignParamsFront);
	  	vehiclePhysics.RefreshTyreParams(2,longitudinalParamsBack, lateralParamsBack,alignParamsBack);
		vehiclePhysics.RefreshTyreParams(3,longitudinalParamsBack, lateralParamsBack,alignParamsBack);
		
		vehiclePhysics.Grip = 1.0f;
		this.targetLatWithoutLimit = false;
	}
	
	#endregion
	
	#endregion
	#region Ai race
	
	/// <summary>
	/// Scans active obstacles ahead within 10+0.6*speed track units (28 at speed 30). Those within
	/// 0.3 of roadTrasversal count as in the lane and the rest as left or right of the car. While
	/// anything is in the lane, a lateral change restarts on every step and is held by
	/// UpdateChangeTrasv. Returns whether the lane is blocked.
	/// </summary>
	private bool UpdateObstacles(float time)
	{
		float lookAheadDistance = 10f + vehiclePhysics.Speed*0.6f;
		bool obstacleInFront = false;
		float minDis = -1;
		bool obstacleLeftInFront = false;
		float minLeftDis = -1;
		bool obstacleRightInFront = false;
		float minRightDis = -1;
		float rightObTrasv = 0;
		foreach (GameObject go in obstacles)
		{
			if (go.active == false) continue;
			
			VehicleTrackData obstacleTrackData = (VehicleTrackData) go.GetComponent<VehicleTrackData>();
			float dist = obstacleTrackData.TrackPosition - trackData.TrackPosition;
			if (dist > 0 && dist < lookAheadDistance)
			{
				if (Mathf.Abs(obstacleTrackData.Trasversal - roadTrasversal) < 0.3f)
				{
					obstacleInFront = true;
					if (minDis == -1 || minDis > dist)
					{
						minDis = dist;
						rightObTrasv = obstacleTrackData.Trasversal;
					}
				}
				else if (obstacleTrackData.Trasversal > trackData.Trasversal)
				{
					obstacleRightInFront = true;
					if (minRightDis == -1 || minRightDis > dist)
					{
						minRightDis = dist;
					}
				}
				else
				{
					obstacleLeftInFront = true;
					if (minLeftDis == -1 || minLeftDis > dist)
					{
						minLeftDis = dist;
					}
				}
			}
		}
		
		if (obstacleInFront)
		{
			// By default the car dodges to the side away from the nearest lane obstacle. An
			// obstacle at 0.2 with the road at 0.16 gives -1, heading for trasvMin.
			float changeLaneSide = -Mathf.Sign(rightObTrasv - roadTrasversal);
			// A nearer side obstacle overrides the default and sends the car to the opposite side,
			// unless the other side is nearer still.
			if (obstacleRightInFront == true && minRightDis < minDis)
			{
				if (obstacleLeftInFront == false || (obstacleLeftInFront == true && minLeftDis > minRightDis))
				{
					changeLaneSide = -1;
				}
			}
			if (obstacleLeftInFront == true && minLeftDis < minDis)
			{
				if (obstacleRightInFront == false || (obstacleRightInFront == true && minRightDis > minLeftDis))
				{
					changeLaneSide = 1;
				}
			}
			StartChangeTrasv(time, changeLaneSide);
		}
		
		UpdateChangeTrasv(time, obstacleInFront);
		
		return obstacleInFront;
	}

	/// <summary>
	/// Picks the lateral goal maxTrasv, a look-ahead shortening wakeMultiplier, the skill and the
	/// nitro from the gap to the opponent. dist is positive when this car is ahead.
	/// </summary>
	private void UpdateAiDrive(float time)
	{
		//Sensori aggiuntivi per determinare la distanza dall'opponente
		float attackLimitDist = 3;
		float wakeMultiplier = 0;
		
		float skill = origSkill;
		float dist = (trackData.TrackPosition - opponent.trackData.TrackPosition);
		float maxTrasv = this.trasversal;
		// Within 8 behind to 3 ahead, the default goal is the side of the road opposite the
		// opponent.
		if (dist > -8 && dist < 3)
		{
			if (opponent.trackData.Trasversal > 0)
			{	
				maxTrasv = Mathf.Abs(roadTrasversal)*-1;
			}
			else
			{
				maxTrasv = Mathf.Abs(roadTrasversal);
			}
		}
		
		bool nitroEnabled = false;
		
		bool customSkillEnabled = false;
		float skillMultiplier = 0;

		if (opponent != null)
		{
			if (aiAvoiding)
			{
				// An avoid move ends once the goal is within 0.1 or after a recent hit, and the
				// next one waits out the cooldown.
				if (Mathf.Abs(trackData.Trasversal - aiAvoidTrasversal) < 0.1f || (time - lastHitOpponentTime) < 1.0f)
				{
					lastAvoidAttackTimer = time + 10 - 8*avoidAttackCoeff;
					aiAvoiding = false;
				}
				else
				{
					maxTrasv = aiAvoidTrasversal;
					wakeMultiplier = 1;
				}
			}
			else if (aiAttacking)
			{
				// An attack first moves to the advise offset for 0.175 s and then heads for the
				// attack offset. It ends on arrival, after a hit, or once the gap exceeds 4.
				if ((time - aiStartAttackTimer) < 0.175f)
				{
					maxTrasv = aiAttackAdviseTrasversal;
					wakeMultiplier = 1;
				}
				else if (Mathf.Abs(trackData.Trasversal - aiAttackTrasversal) < 0.1f || (time - lastHitOpponentTime) < 1.0f || System.Math.Abs(dist) > (attackLimitDist+1) )
				{
					lastAttackTimer = time;
					aiAttacking = false;
				}
				else
				{
					maxTrasv = aiAttackTrasversal;
					wakeMultiplier = 1;
				}
				customSkillEnabled = true;
				// While attacking, skill grows with the opponent's lead, computed below.
				skillMultiplier = opponent.trackData.TrackPosition;
			}
			else if (Mathf.Abs(dist) > 20)
			{
				// More than 20 apart, the car keeps to the centre or the road line.
				if (aiBehaviourCenterOfRoad == true)
					maxTrasv = 0;
				else
					maxTrasv = roadTrasversal;
			}
			else if (dist < -3)
			{
				// More than 10 behind turns nitro on. Between 8 and 10 behind, when rear-ending or
				// slower, the car keeps its line. Otherwise, when close laterally and not slower,
				// it moves to the opposite side.
				if (dist < -10 || (dist < -8 && (aiBehaviourRearEnd == true || vehiclePhysics.Speed < opponent.vehiclePhysics.Speed)))
				{
					if (dist < -10)
					{
						nitroEnabled = true;
					}
				}
				else if (Mathf.Abs(opponent.trackData.Trasversal - trackData.Trasversal) < 0.4f && vehiclePhysics.Speed >= opponent.vehiclePhysics.Speed)
				{
					if (opponent.trackData.Trasversal > 0)
					{	
						maxTrasv = Mathf.Abs(roadTrasversal)*-1;
					}
					else
					{
						maxTrasv = Mathf.Abs(roadTrasversal);
					}
					wakeMultiplier = 1;
				}
			}
			else if (vehiclePhysics.Speed > 30 || (skillBalanceExtreme && vehiclePhysics.Speed > 10))
			{
				if (System.Math.Abs(dist) < 8)
				{
					// A unit vector pointing sideways from this car to the opponent. A negative
					// dot product with the opponent's velocity means it is closing laterally.
					Vector3 dstVec = (opponent.transform.position - this.transform.position);
					dstVec.y = 0;
					dstVec.z = 0;
					dstVec.Normalize();
					
					// Avoids when the opponent closes sideways faster than 1.75 within 3 units, at
					// least 1 s after damage and past the cooldown. The goal is 0.4 further out on
					// the car's own side, clamped to ±0.5, so 0.2 becomes 0.6 and then 0.5.
					if (avoidAttackCoeff > float.Epsilon &&
						(time - this.damageTimer) > 1.0f &&
						(time - lastAvoidAttackTimer) > 0 && 
					    Mathf.Abs(opponent.trackData.Trasversal - trackData.Trasversal) < 0.45f &&
					    System.Math.Abs(dist) < 3 && dist < 1.5f && Vector3.Dot(opponent.rigidbody.velocity, dstVec) < (-1.75f))
					{
						aiAvoiding = true;
						aiAvoidTrasversal = trackData.Trasversal + Mathf.Sign(trackData.Trasversal)*(0.4f);
						aiAvoidTrasversal = Mathf.Clamp(aiAvoidTrasversal, -0.5f, 0.5f);
						maxTrasv = aiAvoidTrasversal;
						wakeMultiplier = 1;
						
					}
					else
					{
						if (aggressiveCoeff > float.Epsilon &&
							(time - lastAttackTimer) > (2+(1-aggressiveCoeff)*5) &&
							vehiclePhysics.Speed < (opponent.vehiclePhysics.Speed+2) &&
						    System.Math.Abs(dist) <= attackLimitDist)
						{
							aiAttacking = true;
							aiStartAttackTimer = time;
							lastAttackTimer = time;
							// The attack aims 0.075 short of the opponent's offset. The advise
							// offset sits 0.25 from the car's current offset, away from the attack
							// goal.
							aiAttackTrasversal = opponent.trackData.Trasversal - Mathf.Sign(trackData.Trasversal - aiAttackTrasversal)*(0.075f);
							aiAttackAdviseTrasversal = trackData.Trasversal + Mathf.Sign(trackData.Trasversal - aiAttackTrasversal)*(0.25f);
						}
						if (aiAttacking == false)
						{
							// Without an attack, when side by side within 2 units, the car takes
							// the side of the road opposite the opponent.
							if (dist < 2 && dist > -2)
							{
								maxTrasv = -Mathf.Abs(roadTrasversal)*Mathf.Sign(opponent.trackData.Trasversal);
							}
						}
					}
				}
				else if (dist < 20)
				{
					if (aiBehaviourCenterOfRoad == true)
						maxTrasv = 0;
					if (aiBehaviourAntiSurpass == true && vehiclePhysics.Speed < (opponent.vehiclePhysics.Speed+2))
					{
						maxTrasv = Mathf.Clamp(opponent.trackData.Trasversal, -0.75f, 0.75f);
					}
				}
				
			}
		}
		
		// Race progress from 0 at the start to 1 at the finish.
		float pointOfTracken = ((trackData.TrackPosition - Gameplay.Instance.StartTrackPos)/(Gameplay.Instance.FinishTrackPos-Gameplay.Instance.StartTrackPos));
		
		if (aiBehaviourBoostForReach && pointOfTracken > 0.20f && pointOfTracken < 0.80f)
		{
			customSkillEnabled = true;
			skillMultiplier = opponent.trackData.TrackPosition;
		}
		
		if (customSkillEnabled)
		{
			// The opponent's lead scales skill by up to ±25%. A 5-unit lead gives origSkill*1.125,
			// a lead of 10 or more gives 1.25, and 10 behind gives 0.75.
			skill = origSkill+Mathf.Clamp((skillMultiplier - trackData.TrackPosition)*0.1f, -1, 1)*0.25f*origSkill;
		}
		
		// Copies the opponent's Power, Grip and Gear with Handling 1 on every step, then applies
		// the tighter scaling. Being 2 or more units behind gives +15%, and being 0.9 or more
		// ahead gives -6.75%.
		if (skillBalanceExtreme)
		{
			VehicleSetupController thisControll = (VehicleSetupController) vehicleSetupController;
			VehicleSetupController oppControll = (VehicleSetupController) opponent.gameObject.transform.parent.gameObject.GetComponent<VehicleSetupController>();
			thisControll.Power = oppControll.Power;
			thisControll.Grip = oppControll.Grip;
			thisControll.Gear = oppControll.Gear;
			thisControll.Handling = 1;
			thisControll.UpdateVehicleConfsets();
	
			customSkillEnabled = true;
			skillMultiplier = opponent.trackData.TrackPosition;
			skill = origSkill+Mathf.Clamp((skillMultiplier - trackData.TrackPosition)*0.5f, -0.45f, 1)*0.15f*origSkill;
			
		}
		
		
		
		vehicleAi.skill = skill;	
		bool nitroCheck = false;
		// The vehicleSkills start override applies only within 60 units of the start line.
		if (trackData.TrackPosition - Gameplay.Instance.StartTrackPos < 60)
		{
			nitroCheck = true;
		}
		
		if (vehicleSkills != null && nitroCheck == true)
		{
			// A skillStart below 1 forbids nitro and above 1 forces it. Exactly 1 leaves the
			// earlier decision.
			if (vehicleSkills.skillStart < 1)
			{
				nitroEnabled = false;
			}
			else if (vehicleSkills.skillStart > 1)
			{
				nitroEnabled = true;
			}
		}
		
		vehiclePhysics.EngineNitroPower = 0;
		if (nitroEnabled)
		{
			float tangSim = Vector3.Dot(this.gameObject.transform.forward, trackData.TokenTangent);
			// Nitro fires only when the car faces along the track, with a dot of 0.85 or more.
			if (tangSim < 0.85f)
			{
				nitroEnabled = false;
			}
			
			if (nitroEnabled)
			{
				vehiclePhysics.EngineNitroPower = 0.25f;
			}
		}
		
		// Lateral moves at 4 per second. A wakeMultiplier of 1 sets the look-ahead extra to -4 at
		// once, for a total of 6 units, which gives a sharper line change.
		trasversal = Mathf.MoveTowards(trasversal, maxTrasv, Time.fixedDeltaTime*4);
		lookAheadPlusTo = 15-wakeMultiplier*19;
		if (wakeMultiplier >= 1)
			lookAheadPlus = lookAheadPlusTo;
	}
	#region ai raceFsm
	
	private void OnAiRaceEnter(float time)
	{
		vehicleAi.targetSpeed = 500f * VehicleUtils.ToMetersPerSecs;
		vehicleAi.forceBrake = false;
		vehiclePhysics.AutoShiftEnabled = true;
		vehiclePhysics.ShiftGears(1, true);
		vehicleAi.IsStuck = false;
		vehicleAi.stuckControlEnabled = true;
		stateEnterTimer = time;
		
		this.tilt = 0;
		tilting = 0;
		changeTrasvTimer = -1;
		// Random offsets stagger the first lane-change and attack timings between races.
		lastChangeTrasvTimer = time + UnityEngine.Random.Range(0.0f,2.0f);
		
		lastAvoidAttackTimer = time;
		aiStartAttackTimer = -1;
		lastAttackTimer = time + UnityEngine.Random.Range(0.0f,2.0f);
		
		if (skillBalanceExtreme == true)
		{
			// Moves the attack cooldown start 2 s earlier, so attacks become possible sooner.
			lastAttackTimer = time - 2;
		}
		
		aiAvoiding = false;
		aiAvoidTrasversal = 0;
		aiAttacking = false;
		aiAttackTrasversal = 0;
		aiAttackAdviseTrasversal = 0;
		
		obstacles = new List<GameObject>();
	}
	
	private void OnAiRaceExec(float time)
	{
		// DriveOnTrack uses the trasversal left by the previous step's obstacle and AI updates.
		this.DriveOnTrack();
		CheckSkid();
		this.UpdateCollisionDamage(time);
		UpdateObstacles(time);
		this.UpdateAiDrive(time);
		
		
		CheckOutOfTrack();
	}
	
	private void OnAiRaceExit(float time)
	{
		vehicleAi.stuckControlEnabled = false;
		
		trasversal = roadTrasversal;
		lookAheadPlus = 15f;
		lookAheadPlusTo = lookAheadPlus;
		vehiclePhysics.WingDragCoeff = 1f;
			
	}

	#endregion
	#endregion
	#region EndRace
	
	protected bool restoreRestored = false;
	
	/// <summary>
	/// The end-race timers count from here.
	/// </summary>
	private void OnEndRaceEnter(float time)
	{
		stateEnterTimer = time;
		restoreRestored = false;
	}
	
	private void OnEndRaceExec(float time)
	{
		if (Gameplay.Instance.gameplayType == Gameplay.GameplayType.DRIFT)
		{
			// In DRIFT, a bad ending damps spin and brakes, while other endings brake only when
			// grounded. The brake force is 100000*deltaTime, which is 2000 at a 0.02 s step, and
			// applies only above speed 1.
			if (Gameplay.Instance.status == Gameplay.GameplayStatus.ENDBAD)
			{
				this.rigidbody.angularVelocity *= 0.9f;
				if (this.rigidbody.velocity.magnitude > 1)
				{
					this.rigidbody.AddForce(-(this.rigidbody.velocity).normalized*Time.fixedDeltaTime*100000);
				}
			}
			else if (vehiclePhysics.IsOnGround)
			{
				if (this.rigidbody.velocity.magnitude > 1)
				{
					this.rigidbody.AddForce(-(this.rigidbody.velocity).normalized*Time.fixedDeltaTime*100000);
				}
			}
		}
		
		if (Gameplay.Instance.gameplayType != Gameplay.GameplayType.BURNOUT)
		{
			CheckSkid();
			DriveOnTrack();
		}
		
		// The car coasts for 0.5 s before the target speed drops to 0, except in DRIFT, where it
		// drops at once.
		if ((time - stateEnterTimer) > 0.5f || Gameplay.Instance.gameplayType == Gameplay.GameplayType.DRIFT)
		{
			vehicleAi.targetSpeed = 0;
		}
		
		// VehicleRestore is re-enabled once, 1 s after the race ends.
		if (restoreRestored == false && (time - stateEnterTimer) > 1f)
		{
			restoreRestored = true;
			this.gameObject.GetComponent<VehicleRestore>().enabled = true;
		}
	}
	
	private void OnEndRaceExit(float time)
	{
	}
	
	#endregion
	#region BurnOut
	protected GameObject burnOutRefGo = null;
	protected Vector3 burnOutTargetPos = Vector3.zero;
	protected bool burnOutStarted = false;
	protected bool burnOutEnded = false;
	/// <summary>
	/// Approach stage from 1 to 3, used before the burnout begins.
	/// </summary>
	protected int burnOutStartingStep=0;
	
	public void OnEndBurnOut()
	{
		// Stops the car in neutral with manual shifting and lets OnBurnOutExec stop steering.
		vehicleAi.targetSpeed = 0;
		vehiclePhysics.StopRearing();
		vehiclePhysics.ResetInputs();
		vehiclePhysics.GearBox.ChangeGear(0);
		vehiclePhysics.AutoShiftEnabled = false;
		
		burnOutEnded = true;
	}
	
	
	private void OnBurnOutEnter(float time)
	{
		vehicleAi.targetSpeed = 80f * VehicleUtils.ToMetersPerSecs;
		vehicleAi.forceBrake = false;
		vehiclePhysics.AutoShiftEnabled = true;
		vehiclePhysics.ShiftGears(1, true);
		stateEnterTimer = time;
		
		// Relies on a level child named connectedRb. Targets are expressed in its local frame.
		this.burnOutRefGo = LevelRoot.Instance.transform.FindChild("connectedRb").gameObject;
		this.targetPosDebugTr = null;
		
		this.burnOutTargetPos = burnOutRefGo.transform.TransformPoint(new Vector3(-0, 0, (0)));

		burnOutStarted = false;
		burnOutEnded = false;
		burnOutStartingStep = 1;
	}
	
	/// <summary>
	/// Works in the reference object's local frame. The target starts at its origin, moves to x -3
	/// once z passes -25, then to x 5 once z passes -5. Crossing z 0 sends StartBurnOut and
	/// switches to manual shifting. Afterwards the target flips to ±2 whenever the car drifts more
	/// than 1 sideways, which keeps it near the line.
	/// </summary>
	private void OnBurnOutExec(float time)
	{
		Vector3 loc = burnOutRefGo.transform.InverseTransformPoint(this.transform.position);
		
		if (burnOutStarted == false)
		{
			if (burnOutStartingStep == 1)
			{
				if (loc.z > (-25))
				{
					burnOutStartingStep++;
					this.burnOutTargetPos = burnOutRefGo.transform.TransformPoint(new Vector3(-3, 0, 0));
				}
			}
			else if (burnOutStartingStep == 2)
			{
				if (loc.z > (-5))
				{
					burnOutStartingStep++;
					this.burnOutTargetPos = burnOutRefGo.transform.TransformPoint(new Vector3(5, 0, 0));
				}
			}
			
			if (loc.z > 0f)
			{
				burnOutStarted = true;
				burnOutEnded = false;
				this.gameObject.SendMessage("StartBurnOut", time);
				vehiclePhysics.AutoShiftEnabled = false;
			}
		}
		
		if (burnOutEnded == false)
		{
			if (loc.x > 1)
			{
				burnOutTargetPos = burnOutRefGo.transform.TransformPoint(new Vector3(-2, 0, 0));
			}
			else if (loc.x < (-1))
			{
				burnOutTargetPos = burnOutRefGo.transform.TransformPoint(new Vector3(2, 0, 0));
			}
			
			// The target's height is zeroed.
			burnOutTargetPos.y = 0;
			vehicleAi.targetPosition = burnOutTargetPos;
			
			// After the start, throttle falls back to 0.35 whenever gas is not held.
			if (burnOutStarted == true && !HotRodInterface.Instance.gas)
			{
				VehicleInputs vhInputs = (VehicleInputs) this.gameObject.GetComponent<VehicleInputs>();
				vhInputs.Throttle = 0.35f;
			}
		}
		
		if (this.targetPosDebugTr != null)
		{
			this.targetPosDebugTr.position = burnOutTargetPos;
		}
		
	}
	
	private void OnBurnOutExit(float time)
	{
	}
	#endregion
	#region Void

	/// <summary>
	/// The Void handlers do nothing, so the AI keeps whatever targets it last received.
	/// </summary>
	private void OnVoidEnter(float time)
	{
	}
	
	private void OnVoidExec(float time)
	{
	}
	
	private void OnVoidExit(float time)
	{
	}
		
	#endregion
}
