/*
 * Runs one play session of a vehicle challenge as a finite state machine, from spawning the cars
 * to choosing what follows the result. OnStart registers an enter, exec and exit handler for each
 * States value, spawns the player car (and, in RACE mode, an AI opponent), removes level objects
 * that belong to other modes, and parks the machine in VOID. From there the flow is VOID, then
 * INIT (placing the cars on the start marker and reading the proposal's objectives), then
 * WAITFORSTART (countdown), then the exec handler of the selected mode, then ENDRACE, which fades
 * out and goes to the reward screen, restarts or loads the garage. The handlers share status,
 * gameplayTime, startRaceTime, finishTrackPos, _endRaceDuration and the cheat flags: a mode
 * handler decides ENDGOOD or ENDBAD, and ENDRACE only reads the outcome. Slow motion changes the
 * master time multiplier and Time.fixedDeltaTime together, and Update applies the blend after the
 * machine's own update.
 */
using UnityEngine;
using System.Collections.Generic;
using DALTETEC.Core;
using DALTETEC.Core.FSM;
using DALTETEC.Math;
using System;

/// <summary>
/// A scene singleton whose Update drives fsmObject once per frame. Every state handler takes the
/// FSMObject and a time value, and switches state by assigning State.
/// </summary>
public class Gameplay : FiniteStateMachine 
{
	/// <summary>
	/// Machine states. INIT through ENDRACE are 0 to 3, the mode states continue from 4, and QUIT
	/// is the last; all 15 values are registered in OnStart. These numbers are separate from the
	/// camera FSM states that the handlers set with bare integers.
	/// </summary>
	public enum States
	{
		VOID		= -1,
		INIT		= 0,
		WAITFORSTART,
		RACE,
		ENDRACE,
		
		SLALOM,
		RAMP,
		DRIFT,
		BONUS,
		TWOWHEELS,
		BURNOUT,
		FIRERAMP,
		TIMEATTACK,
		HAYBALE,
		QUIT,
	}
	
	/// <summary>
	/// Set in OnStart to the child of the spawned chassis that carries VehiclePhysics, not to the
	/// chassis root; transform.parent is used where the root is needed.
	/// </summary>
	public GameObject playerRef;
	public GameObject aiRef;
	/// <summary>
	/// Camera FSM state used on entering RACE and TIMEATTACK; the other modes set camera state 3
	/// directly.
	/// </summary>
	public GameCamera.State raceCamState = GameCamera.State.FollowVehicleBack;
	/// <summary>
	/// Starts at 1, so its numbers do not line up with States; OnWaitForStartExec maps each value
	/// to its state with an explicit if-chain.
	/// </summary>
	public enum GameplayType
	{
		RACE = 1,
		SLALOM,
		RAMP,
		DRIFT,
		BONUS,
		TWOWHEELS,
		BURNOUT,
		FIRERAMP,
		TIMEATTACK,
		HAYBALE
	}
	/// <summary>
	/// Replaced in OnStart by the value held in GameCore, so an inspector value only matters before
	/// OnStart runs.
	/// </summary>
	public GameplayType gameplayType = GameplayType.RACE;
	public bool showGUI = true;
	
	///////////////////////////////////////////////////////////////////////////
	// Initialization data
	
	protected static Gameplay instance = null;
	/// <summary>
	/// Assigned in Awake and cleared in OnDestroy; both assert that a single Gameplay exists at a
	/// time.
	/// </summary>
	public static Gameplay Instance
	{
		get	{ return instance;}
	}
	
	
	/// <summary>
	/// Chooses which finish marker OnInitExec reads. OnStart sets HALFMILE on every session, so
	/// MILE and QUARTERMILE are only reached if it is changed afterwards.
	/// </summary>
	public enum TrackLenghType
	{
		QUARTERMILE = 0,
		HALFMILE,
		MILE
	}
	
	public TrackLenghType trackLenghType;
	
	/// <summary>
	/// Start marker: its TrackPosition becomes startTrackPos, and its transform gives the spawn
	/// position and heading of both cars.
	/// </summary>
	public VehicleTrackData start;
	public VehicleTrackData finishQuarterMile;
	public VehicleTrackData driftTrackEnd;
	public VehicleTrackData finishHalfMile;
	public VehicleTrackData finishMile;
	
	/// <summary>
	/// Session outcome. Mode handlers move PLAY to ENDGOOD or ENDBAD, and most checks test status
	/// == PLAY first, so the first outcome set in a run usually sticks.
	/// </summary>
	public enum GameplayStatus
	{
		VOID = -1,
		INIT,
		WAITFORSTART,
		PLAY,
		ENDGOOD,
		ENDBAD
	}
	/// <summary>
	/// Starts VOID, becomes INIT and WAITFORSTART in those states' enter handlers, and PLAY when a
	/// mode state is entered.
	/// </summary>
	public GameplayStatus status = GameplayStatus.VOID;
	
	///////////////////////////////////////////////////////////////////////////
	// GUI Reward
	
	public enum GameOverType
	{
		NONE = 0,
		TIMESUP,
		TARGET_NOT_REACHED,
		TIMELIMIT,
		RACELOST,
		WALL,
		TOOSLOW
	}
	
	/// <summary>
	/// Cause of a failed run, reset to NONE in OnInitEnter. Some ENDBAD paths set no cause, such as
	/// a wrong slalom side, hitting a pin ahead of the car or missing the fire ring, so it can
	/// remain NONE on a loss.
	/// </summary>
	public GameOverType gameOverType = GameOverType.NONE;
	
	public Cubemap carEnv;
	
	///////////////////////////////////////////////////////////////////////////
	
	protected float _rewardTimer = -1f;
	protected float _stateEnterTimer = -1f;
	/// <summary>
	/// Seconds ENDRACE waits before starting its fade. Each mode sets it just before switching to
	/// ENDRACE, with values from 1 to 4.
	/// </summary>
	protected float _endRaceDuration = -1f;
	
	///////////////////////////////////////////////////////////////////////////
	
	protected VehicleTrackData playerTrackData;
	protected VehicleTrackData aiTrackData;
	protected VehiclePhysics vehiclePhysics;
	
	/// <summary>
	/// Highest speed seen in the current run, in whole km/h as floored by SaveSpeedMax; reset on
	/// entering WAITFORSTART.
	/// </summary>
	protected float speedMax;
	protected float rewSpeedAtFinish;
	protected float rewAvg;
	/// <summary>
	/// Time at which the player passed the track midpoint; -1 means not passed yet. Each mode's
	/// enter handler resets it.
	/// </summary>
	protected float rewHalfTime = -1f;
	protected float rewTimeAtFinish;
	
	/// <summary>
	/// Track position the player must pass to finish; read from one of the finish markers in
	/// OnInitExec.
	/// </summary>
	protected float finishTrackPos;
	protected float startTrackPos;
	protected float driftFinishTrackPos;
	
	/// <summary>
	/// Seconds since startRaceTime on the master clock, recomputed by each mode's exec handler
	/// every frame.
	/// </summary>
	protected float gameplayTime;
	protected float startRaceTime;
	protected float lastTimeUpdateTime = -1f;
	
	/// <summary>
	/// Becomes true once OnInitExec has found a non-zero finish position and set up the cars; until
	/// then INIT repeats placement every frame.
	/// </summary>
	protected bool initializated;
	
	protected int levelId = -1;
	/// <summary>
	/// Prevents ENDRACE from broadcasting StartFadeOut more than once per end screen.
	/// </summary>
	protected bool _endFade = false;
	/// <summary>
	/// Each countdown digit sets its own flag so that its flyer and sound fire once, even though
	/// the time test stays true on later frames.
	/// </summary>
	protected bool timesUpShowed;
	protected bool threeShowed;
	protected bool twoShowed;
	protected bool oneShowed;
	protected bool goShowed;
	
	/// <summary>
	/// Master-clock time when the current slow-motion blend began; -1 when no blend is running.
	/// </summary>
	protected float startRallentyTimer;
	protected float rallentyStart;
	protected float rallentyTo;
	protected float rallentyIntT;
	
	/// <summary>
	/// Physics step captured in InitializeRallenty. Slow motion scales it by the same factor as the
	/// time multiplier and ResetRallenty restores it.
	/// </summary>
	protected float rallentyFixedDeltaTime;
	/// <summary>
	/// Player energy at the start of the run; SafetyEvaluation measures damage against it, and the
	/// repair popups replace it.
	/// </summary>
	protected float energyOnStart;
	
	///////////////////////////////////////////////////////////////////////////
	// Hay Bales Data
	
	protected int hayBalesCount;
	protected int hayBalesTaken;
	/// <summary>
	/// Bales to hit, taken from the proposal's minObjective (default 4). It also selects which
	/// "Crash" group is kept in the level.
	/// </summary>
	protected int hayBalesTarget;
	protected float haybaleTime;
	/// <summary>
	/// Index into crashGoList, which is sorted by track position; it moves on as the player passes
	/// each bale.
	/// </summary>
	protected int currentCrashId;
	protected List<GameObject> crashGoList;
	protected GameObject hayBaleGoRoot;
	protected GameObject hayBaleGo;
			
	///////////////////////////////////////////////////////////////////////////
	// Slalom data
	
	protected GameObject slalomGoRoot;
	protected GameObject slalomGo;
	protected float slalomTime;
	protected int currentPin;
	/// <summary>
	/// Side the player must be on at the next slalom pin: 0 before the first pin or after a
	/// mistake, otherwise +1 or -1.
	/// </summary>
	protected int wantedSlalomSide;
	protected List<GameObject> pins;
	/// <summary>
	/// Two yaw angles, applied in turn to the light of each newly current pin so the light
	/// alternates direction from pin to pin.
	/// </summary>
	protected float[] pinsLightRot;
	protected int pinsCurrentLightRot;
	public bool slalomEnded;
	/// <summary>
	/// Result per pin name: 0 untouched, 1 passed on the right side, -1 hit or missed.
	/// </summary>
	protected Dictionary<string, int> pinsWellDone;
	protected int pinOkCount;
	protected int pinOkCountPrev;
	
	///////////////////////////////////////////////////////////////////////////
	// Time attack data
	
	protected float timeAttackTime;
	
	///////////////////////////////////////////////////////////////////////////
	// Session data
	
	protected bool quitRequest;
	/// <summary>
	/// Set by Restart and cleared when the repair popup finishes, or at once for proposals B1 and
	/// B2. While it is set, WAITFORSTART ignores the gas input.
	/// </summary>
	protected bool restarted;
	protected bool repairPopupShowed;
	protected bool repairPopupCompleted;
	protected bool started;
	/// <summary>
	/// Each tutorial timer holds the time at which its popup was scheduled, and -1 when it is idle.
	/// </summary>
	protected float tutorialTapToStartTimer;
	protected float tutorialTiltTimer;
	protected float startEvaluationTime = -1f;
	protected float timesUpTime = -1f;
	/// <summary>
	/// Master-clock time at which the countdown started. The code compares it with exactly -1 to
	/// mean not started.
	/// </summary>
	protected float _countDownTimer = -1f;
	protected float lastSwapGuiTimer = -1f;
	public bool interfaceEnabled = true;
	protected float repairPopupWaitToShowTime = -1f;
	protected float repairPopupCompletedTime = -1f;
	
	public int RingControlEvaluation
	{
		get	{ return ringControlEvaluation; }
	}
	
	public List<GameObject> Pins
	{
		get { return pins; }
	}
	
	/// <summary>
	/// Score from 0 to 5 for how upright the car went through the fire ring; set in OnFireRampExec.
	/// </summary>
	protected int ringControlEvaluation;
	
	public float EnergyOnStart
	{
		get { return energyOnStart; }
	}
	
	// Evaluation
	public float FinishTrackPos
	{
		get { return finishTrackPos; }
		set { finishTrackPos = value; }
	}
	
	public float DriftFinishTrackPos
	{
		get { return driftFinishTrackPos; }
		set { driftFinishTrackPos = value; }
	}
	
	public float StartTrackPos
	{
		get { return startTrackPos; }
		set { startTrackPos = value; }
	}
	
	public int LevelId
	{
		get { return levelId; }
		set { levelId = value; }
	}
	
	/// <summary>
	/// True whenever the master time multiplier is not exactly 1, including during a blend back
	/// toward 1.
	/// </summary>
	public bool RallentyOn
	{
		get { return (TimeManager.Instance.MasterSource.TimeMultiplier!=1.0f); }
	}
	
	/// <summary>
	/// Track distance the run covers, e.g. start 100 and finish 900 give 800. In DRIFT mode
	/// startTrackPos was moved 375 forward during INIT, so the distance is shorter by 375.
	/// </summary>
	public float TrackLenght()
	{
		float d = finishTrackPos - startTrackPos;
		return d;
	}
	
	/// <summary>
	/// Energy the player lost in the run. In HAYBALE mode the expected damage from the bales taken
	/// is subtracted, e.g. start 100, now 60, four bales at 10 each give 40 - 40 = 0; the result
	/// can go negative.
	/// </summary>
	public float SafetyEvaluation()
	{
		GameCore gameCore = GameCore.Instance;
		
		float crashDiff = (float)(energyOnStart - playerRef.GetComponent<VehicleController>().energy);
		
		if(gameplayType == GameplayType.HAYBALE)
		{
			crashDiff -= ((float)hayBalesTaken * GameCore.Instance.crashDamageValue);
		}
			
		return crashDiff;
	}
	
	/// <summary>
	/// Scores energy traded with the opponent: damage dealt to the AI (which starts at 100 energy)
	/// minus damage taken, mapped by bands to a value from 0 to 1. For example, a difference of 7
	/// gives 0.8 + 0.1 × 1.4 = 0.94, 0 gives 0.65, and -3 gives 0.45. It reads aiRef, which only
	/// RACE mode creates.
	/// </summary>
	public float ChallengeControlEvaluation()
	{
		float crashDiff = (float)(energyOnStart - playerRef.GetComponent<VehicleController>().energy);
		float playerEnergyHitted = 100.0f - (float)aiRef.GetComponent<VehicleController>().energy;
		
		float difference = playerEnergyHitted - crashDiff;
		float energyEvaluation = 0.0f;
		if (difference>10.0f)
		{
			energyEvaluation = 1.0f;
		}
		else if (difference>5.0f)
		{
			energyEvaluation = 0.8f + 0.1f * (difference/5.0f);
		}
		else if (difference > -1.0f)
		{
			energyEvaluation = 0.6f + 0.1f * ((difference + 1.0f)/2.0f);
		}
		else if (difference > -5.0f)
		{
			energyEvaluation = 0.4f + 0.1f * (1.0f + (difference + 1.0f) / 4.0f);
		}
		else if (difference > -10.0f)
		{
			energyEvaluation = 0.2f + 0.1f * (1.0f + (difference + 5.0f)/5.0f);
		}
		else
		{
			energyEvaluation = 0.0f;
		}
		
		return energyEvaluation;		
	}
	
	/// <summary>
	/// Returns how many km/h the player stayed below a target top speed. The target starts from
	/// MaxSpeedReachable, is scaled by mode (RAMP 0.85, DRIFT 0.75) and then by a factor for a few
	/// vehicle ids. For example, 200 in RAMP gives 170, a 0.92 factor gives 156.4, and a best speed
	/// of 150 km/h returns 6.4.
	/// </summary>
	public float SpeedEvaluation()
	{
		GameCore gameCore = GameCore.Instance;
		
		
		VehicleController vc = playerRef.GetComponent<VehicleController>();
		
		float maxReachable = vc.MaxSpeedReachable;
		
		if(gameplayType == GameplayType.RAMP)
		{
			maxReachable *= 0.85f;
		}
		else if(gameplayType == GameplayType.DRIFT)
		{
			maxReachable *= 0.75f;
		}
		
		float vehicleMaxKmh = maxReachable;
		
		// Vehicle ids are matched with case-sensitive Equals; an id that is not listed keeps
		// factor 1.
		string vid = gameCore.showRoom.selectedVehicle.id;
		if(vid.Equals("bender"))
		{
			vehicleMaxKmh *= 0.75f;
		}
		else if(vid.Equals("jaguar"))
		{
			vehicleMaxKmh *= 0.95f;
		}
		else if(vid.Equals("cadillac"))
		{
			vehicleMaxKmh *= 1.0f;
		}
		else if(vid.Equals("charger"))
		{
			vehicleMaxKmh *= 0.92f;
		}
		else if(vid.Equals("zenvo"))
		{
			vehicleMaxKmh *= 0.92f;
		}
		
		// The reached speed is converted with VehicleUtils.ToKmh, while the reachable figure is
		// used as it is.
		return (vehicleMaxKmh - ((float)vc.MaxSpeedReached*VehicleUtils.ToKmh));
	}
	
	public float RewHalfTime
	{
		get { return rewHalfTime; }
	}
	
	public float RewSpeedAtFinish
	{
		get { return rewSpeedAtFinish; }
	}
	
	public float RewAvg
	{
		get { return rewAvg; }
	}
	
	public float SpeedMax
	{
		get	{ return speedMax; }
	}
	
	public float RewTimeAtFinish
	{
		get { return rewTimeAtFinish; }
	}
	
	public int PinOkCount
	{
		get { return pinOkCount; }
	}
	
	/// <summary>
	/// pins is created by InitializeSlalomGameplay, so this count is only available after a slalom
	/// setup.
	/// </summary>
	public int PinTotCount
	{
		get { return pins.Count; }
	}
	
	public int HayBalesCount
	{
		get { return hayBalesCount; }
	}
	
	public int HayBalesTaken
	{
		get { return hayBalesTaken; }
	}
	
	public int BonusCount
	{
		get { return bonusCount; }
	}
	
	public int BonusTaken
	{
		get { return bonusTaken; }
	}
	
	///////////////////////////////////////////////////////////////////////////
	// Cheats
	
	private void CheatEndGood()
	{
		cheatEndGood = true;
	}
	
	private void CheatEndBad()
	{
		cheatEndBad = true;
	}
	
	/// <summary>
	/// When set, OnEndRaceEnter restarts at once instead of showing the reward, and OnInitExit
	/// shows the previous run's time, which is kept in cheatPreviousTime.
	/// </summary>
	public bool cheatRestartInsteadOfReward = false;
	
	protected float cheatPreviousTime = 0f;
	
	private void CheatRestartInsteadOfReward()
	{
		cheatRestartInsteadOfReward = !cheatRestartInsteadOfReward;
	}
	
	/// <summary>
	/// Exec handlers read these flags to force a win or a loss. INIT, WAITFORSTART and most mode
	/// enter handlers clear them, so OnWaitForStartExec copies them across the switch into a mode
	/// state.
	/// </summary>
	protected bool cheatEndGood = false;
	protected bool cheatEndBad = false;
	
	///////////////////////////////////////////////////////////////////////////
	
	public void OnOffgame()
	{
		// Parks the machine in VOID. OnVoidExec moves it back to INIT once the loaded level is not
		// "hot_rod" and no level is loading.
		State = (int)States.VOID;
	}
	
	///////////////////////////////////////////////////////////////////////////
	
	public bool onGuiEnabled = false;
	
	protected bool paused = false;
	
	///////////////////////////////////////////////////////////////////////////
	
	#region [ INITIALIZATION ]
	
	#region [ Startup ]
	
	private void Awake()
	{
		// Registers this object as the singleton. The assert expects no other Gameplay to be
		// alive.
		Asserts.Assert(null == instance);
		instance = this;
	}
	
	/// <summary>
	/// Must run before the machine is used: it registers all 15 states, spawns and links the
	/// vehicles, sets up the camera, strips other modes' level objects, builds the track and leaves
	/// the machine in VOID. Every session spawns new vehicle instances.
	/// </summary>
	public void OnStart()
	{
		quitRequest = false;
		fsmObject.AddState((int)States.VOID, OnVoidEnter, OnVoidExec, OnVoidExit);
		fsmObject.AddState((int)States.INIT, OnInitEnter, OnInitExec, OnInitExit);
		fsmObject.AddState((int)States.WAITFORSTART, OnWaitForStartEnter, OnWaitForStartExec, OnWaitForStartExit);
		fsmObject.AddState((int)States.RACE, OnRaceEnter, OnRaceExec, OnRaceExit);
		fsmObject.AddState((int)States.SLALOM, OnSlalomEnter, OnSlalomExec, OnSlalomExit);
		fsmObject.AddState((int)States.RAMP, OnRampEnter, OnRampExec, OnRampExit);
		fsmObject.AddState((int)States.DRIFT, OnDriftEnter, OnDriftExec, OnDriftExit);
		fsmObject.AddState((int)States.BONUS, OnBonusEnter, OnBonusExec, OnBonusExit);
		fsmObject.AddState((int)States.TWOWHEELS, OnTwoWheelsEnter, OnTwoWheelsExec, OnTwoWheelsExit);
		fsmObject.AddState((int)States.BURNOUT, OnBurnOutEnter, OnBurnOutExec, OnBurnOutExit);
		fsmObject.AddState((int)States.FIRERAMP, OnFireRampEnter, OnFireRampExec, OnFireRampExit);
		fsmObject.AddState((int)States.TIMEATTACK, OnTimeAttackEnter, OnTimeAttackExec, OnTimeAttackExit);
		fsmObject.AddState((int)States.HAYBALE, OnHayBaleEnter, OnHayBaleExec, OnHayBaleExit);
		fsmObject.AddState((int)States.ENDRACE, OnEndRaceEnter, OnEndRaceExec, OnEndRaceExit);
		fsmObject.AddState((int)States.QUIT, OnQuitingEnter, OnQuitingExec, OnQuitingExit);
		
		// The mode comes from GameCore; the rest of the setup branches on it.
		gameplayType = GameCore.Instance.GameplayType;
		
		trackLenghType = TrackLenghType.HALFMILE;

		GameCore gameCore = GameCore.Instance;
		
		// Player
		
		GameObject oldBaseveh = Resources.Load(gameCore.showRoom.selectedVehicle.vehicleConfigurator.vehicleSrcPath, typeof(GameObject)) as GameObject;
		
		// Spawn pose is temporary: OnInitExec moves the car to the start marker.
		GameObject vehbase = GameObject.Instantiate(oldBaseveh, new Vector3(1.2f, 0.7f, 45f), Quaternion.identity) as GameObject;
		vehbase.name = "veh_chassis_rb_PLAYER";
		vehbase.transform.parent = LevelRoot.Instance.transform;

		// Later lookups (track data, physics, controller, sounds) are all made on this child
		// object.
		playerRef = vehbase.GetComponentInChildren<VehiclePhysics>().gameObject;

		playerTrackData = playerRef.GetComponent<VehicleTrackData>();
		
		vehiclePhysics = playerRef.GetComponent<VehiclePhysics>();
		vehiclePhysics.cameraFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();

		// Sent before any energy or AI fields are set, so receivers see the mode before the rest
		// of the configuration.
		playerRef.SendMessage("Initializing", gameplayType);

		VehicleController vc = playerRef.GetComponent<VehicleController>();
		vc.isAiControlled = false;
		
		// Energy is carried over from the showroom vehicle, so damage from earlier sessions
		// persists.
		vc.energy = gameCore.showRoom.selectedVehicle._energy;
		energyOnStart = vc.energy;
		
		// AI
		
		aiRef = null;
		
		// Only RACE mode creates an opponent; in every other mode aiRef stays null and the code
		// tests it before use.
		if(gameplayType == GameplayType.RACE)
		{
			gameCore.Enemy.LoadDefaultValues();
			
			gameCore.proposalManager.LoadOpponentConfigurations();
			
			bool ENEMYV2 = true;
			
			// Enemy defaults are loaded first, so the per-proposal overrides below replace them
			// for this session only.
			Classes.Proposal proposal = gameCore.proposalManager.GetProposalById(gameCore.proposalManager.GetProposalId());
			if(ENEMYV2)
			{
				// For proposal B2, when the player's engine level is below 2, the enemy gets a
				// higher skill, a stronger start and boost-to-catch-up.
				if(proposal.id.Equals("B2") && gameCore.showRoom.selectedVehicle._engineLevel < 2)
				{
					gameCore.Enemy.skill = 0.97f;
					gameCore.Enemy.skillStart = 1.2f;
					gameCore.Enemy.boostForReach = true;
				}
				// Proposal B3 turns catch-up boost off, lowers the skill and enables the extreme
				// skill balance.
				if(proposal.id.Equals("B3"))
				{
					gameCore.Enemy.boostForReach = false;
					
					gameCore.Enemy.skill = 0.54f;
					gameCore.Enemy.skillStart = 1.0f;
					gameCore.Enemy.skillBalanceExtreme = true;
				}
			}
			else
			{
				// B2 //
				// Prop Offensiva
				if(proposal.id.Equals("B2"))
				{
					gameCore.Enemy.boostForReach = false;
					
					gameCore.Enemy.skill = 0.54f;
					gameCore.Enemy.skillStart = 1.0f;
					gameCore.Enemy.skillBalanceExtreme = true;
				}
			}
			
			// The opponent car spawns mirrored across the road (x -1.2 instead of 1.2), with the
			// same temporary pose as the player.
			string eVehPath = gameCore.showRoom.GetVehicleInfo(gameCore.Enemy.vehicleId).vehicleConfigurator.vehicleSrcPath;
			GameObject eVehBase = Resources.Load(eVehPath, typeof(GameObject)) as GameObject;
			GameObject vehEbase = GameObject.Instantiate(eVehBase, new Vector3(-1.2f, 0.7f, 45f), Quaternion.identity) as GameObject;
			vehEbase.name = "veh_chassis_rb_AI";
			vehEbase.transform.parent = LevelRoot.Instance.transform;
			aiRef = vehEbase.GetComponentInChildren<VehiclePhysics>().gameObject;
			aiRef.SendMessage("Initializing", gameplayType);

			
			aiTrackData = aiRef.GetComponent<VehicleTrackData>();
		
			GameVehicleAI gameAI = aiRef.GetComponent<GameVehicleAI>();
			gameAI.enabled = true;
			
			VehicleController vAI = aiRef.GetComponent<VehicleController>();
			// Negating the player's lane offset puts the AI in the opposite lane, because
			// OnInitExec places each car at roadTrasversal × 10 to the side of the start marker.
			vAI.roadTrasversal = -vc.roadTrasversal;
			vAI.isAiControlled = true;
			vAI.OrigSkill = 1.0f;
			vAI.aiBehaviourAntiSurpass = gameCore.Enemy.antisurpass;
			vAI.aiBehaviourCenterOfRoad = gameCore.Enemy.centerofroad;
			vAI.aiBehaviourBoostForReach = gameCore.Enemy.boostForReach;
			vAI.skillBalanceExtreme =  gameCore.Enemy.skillBalanceExtreme;


			// A new VehicleSkills component is added to the new AI instance on each session and
			// filled from the enemy profile.
			VehicleSkills vsk = aiRef.AddComponent<VehicleSkills>();
			vsk.skillStart = gameCore.Enemy.skillStart; 
			vsk.skillVel = gameCore.Enemy.skillVel; 
			vsk.skillAcc = gameCore.Enemy.skillAcc; 
			vsk.skill = gameCore.Enemy.skill; 
			vAI.vehicleSkills = vsk;
			
			// Secondo player, meno rumore
			HotRodsVehicleSounds sndAI = aiRef.GetComponent<HotRodsVehicleSounds>();
			// volumeCoeffOrig keeps the reduced base volume, because UpdateRallenty rescales
			// volumeCoeff from it during slow motion.
			sndAI.volumeCoeff = 0.35f;
			sndAI.volumeCoeffOrig = sndAI.volumeCoeff;
			
			// Each controller gets a reference to the other one.
			vc.opponent = vAI;
			vAI.opponent = vc;
			
			vAI.aggressiveCoeff = gameCore.Enemy.aggressiveCoeff; 
			vAI.avoidAttackCoeff = gameCore.Enemy.avoidAttackCoeff;
			
			// The AI starts at full energy. ChallengeControlEvaluation relies on this 100 baseline
			// to measure the damage the player dealt.
			vAI.energy = 100f;
		}
		
		///////////////////////////////////////////////////////////////

		GameCamera.InitializationData initData = new GameCamera.InitializationData();
		// The camera receives both car references. aiRef is null outside RACE, and
		// DontRequireReceiver lets the message go unhandled.
		initData.playerRef = playerRef;
		initData.aiRef = aiRef;
				
		GameCamera.Instance.SendMessage("InitializeCam", initData, SendMessageOptions.DontRequireReceiver);
		
		GameCamera.Instance.GetComponent<FollowVehicleClassic>().vehicle = playerRef;
		GameCamera.Instance.GetComponent<FollowVehicleClassic>().trackData = playerTrackData;
		
		// Removes the other modes' objects before the level is initialised and the track is built.
		ClearLevelForSpecificGameplay();
		
		// Setting VOID here lets OnVoidExec start INIT on a later update instead of during setup.
		State = (int)States.VOID;
		LevelRoot.Instance.Initialize();
		
		RacingManager.Instance.track.Build();		
				
		// Positions the tracer overlays: the player's 450 px from the right edge, the AI's at the
		// left edge.
		playerRef.GetComponent<VehicleTracer>().startX = Screen.width - 450.0f;
		playerRef.GetComponent<VehicleTracer>().startY = 10.0f;
		
		if(aiRef)
		{
			aiRef.GetComponent<VehicleTracer>().startX = 25.0f;
			aiRef.GetComponent<VehicleTracer>().startY = 10.0f;
		}
		
		gameplayTime = 0.0f;
		started = true;
	}
	
	/// <summary>
	/// Destroys the SLALOM, HAYBALES, RAMPS, TWOWHEELSRAMP and DRIFT children of LevelRoot unless
	/// they belong to the current mode. BONUSES and FIRERAMP are kept in every mode. Each named
	/// child must exist, since .gameObject is read from the lookup. The slalom and hay bale roots
	/// are cached in fields for ActivateGameplayGameobjects.
	/// </summary>
	private void ClearLevelForSpecificGameplay()
	{
		if(gameplayType != GameplayType.SLALOM)
		{
			if(null == slalomGoRoot)
			{
				slalomGoRoot = LevelRoot.Instance.transform.FindChild("SLALOM").gameObject;
			}
			GameObject.DestroyImmediate(slalomGoRoot);
		}
		
		if(gameplayType != GameplayType.HAYBALE)
		{
			if(null == hayBaleGoRoot)
			{
				hayBaleGoRoot = LevelRoot.Instance.transform.FindChild("HAYBALES").gameObject;
			}
			GameObject.DestroyImmediate(hayBaleGoRoot);
		}
		
		if(gameplayType != GameplayType.RAMP)
		{
			GameObject.DestroyImmediate(LevelRoot.Instance.transform.FindChild("RAMPS").gameObject);
		}
		
		if(gameplayType != GameplayType.TWOWHEELS)
		{
			GameObject.DestroyImmediate(LevelRoot.Instance.transform.FindChild("TWOWHEELSRAMP").gameObject);
		}
		
		if(gameplayType != GameplayType.DRIFT)
		{
			GameObject.DestroyImmediate(LevelRoot.Instance.transform.FindChild("DRIFT").gameObject);
		}
	}
	
	/// <summary>
	/// Replays the session from INIT without respawning the cars. It stops sounds, undoes the drift
	/// start offset, clears slow motion, reactivates mode objects, saves the vehicle status and
	/// unequips consumables, then sets restarted so WAITFORSTART first shows the repair popup.
	/// </summary>
	public void Restart()
	{
		GameSounds.Instance.StopAllSounds();
		
		if(gameplayType == GameplayType.DRIFT)
		{
			// OnInitExec moves the start 375 forward in DRIFT mode on every INIT, so this -375
			// correction keeps the camera slide show from drifting further on each restart.
			float corrDist = -375f;
			GameCamera.Instance.GetComponent<SlideShow>().SlideShowCorrection(new Vector3(0f, 0f, corrDist));
		}
	
		// Restores the unscaled physics step before INIT, so the step captured again by
		// InitializeRallenty is not a slowed one.
		ResetRallenty();
		ActivateGameplayGameobjects();
		LevelRoot.Instance.BroadcastMessage("OnRestart", SendMessageOptions.DontRequireReceiver);
		gameplayTime = 0.0f;
		State = (int)States.INIT;
		lastSwapGuiTimer = -1.0f;
		brakeControlling = false;
		
		// Attribuisco energia tot ai powerUp consumati
		GameCore gameCore = GameCore.Instance;
		gameCore.SaveVehicleEndRaceStatus();
		
		gameCore.DisequipConsumables();
		
		restarted = true;
		repairPopupShowed = false;
		repairPopupCompleted = false;
		repairPopupCompletedTime = -1f;
	}
	
	/// <summary>
	/// Resets the run's outcome, cheat flags and initialisation flag, and records the entry time
	/// that OnInitExec compares against.
	/// </summary>
	protected void OnInitEnter(FSMObject self, float time)
	{
		quitRequest = false;
		
		cheatEndGood = false;
		cheatEndBad = false;
		gameOverType = GameOverType.NONE;
		status = GameplayStatus.INIT;
		initializated = false;
		_stateEnterTimer = TimeManager.Instance.MasterSource.TotalTime;
		
		InitializeRallenty();
	}
	
	/// <summary>
	/// Until initializated is true, the car placement is repeated every frame. Once the finish
	/// position is known, the cars and HUD are set up and the machine moves to WAITFORSTART on a
	/// later tick.
	/// </summary>
	protected void OnInitExec(FSMObject self, float time)
	{
		if(!initializated)
		{
			startTrackPos = start.TrackPosition;
			
			// Any value other than MILE or HALFMILE falls through to the quarter-mile marker.
			if(trackLenghType == TrackLenghType.MILE)
			{
				finishTrackPos = finishMile.TrackPosition;
			}
			else if(trackLenghType == TrackLenghType.HALFMILE)
			{
				finishTrackPos = finishHalfMile.TrackPosition;
			}
			else
			{
				finishTrackPos = finishQuarterMile.TrackPosition;
			}
			
			if(gameplayType == GameplayType.DRIFT)
			{
				driftFinishTrackPos = driftTrackEnd.TrackPosition;
			}
			
			Vector3 orientation = start.gameObject.transform.forward;
			// Start position: 2.75 back along the marker's forward axis, roadTrasversal × 10 to
			// the side and 0.7 up. For example, roadTrasversal 0.12 puts the car 1.2 units to the
			// right.
			Vector3 startPos = start.gameObject.transform.position - (start.gameObject.transform.forward * 2.75f) + (start.gameObject.transform.right * playerRef.GetComponent<VehicleController>().roadTrasversal * 10f) + (start.gameObject.transform.up * 0.7f);
			
			// DRIFT moves both the world start point and startTrackPos 375 forward, and shifts the
			// camera slide show by the same amount; Restart applies -375 to undo the shift.
			if(gameplayType == GameplayType.DRIFT)
			{
				float corrDist = 375f;
				
				startPos += start.gameObject.transform.forward * corrDist;
				startTrackPos += corrDist;
				
				GameCamera.Instance.GetComponent<SlideShow>().SlideShowCorrection(new Vector3(0f, 0f, corrDist));
			}
			
			playerRef.gameObject.transform.position = startPos;
			// The car faces the marker's forward direction.
			playerRef.gameObject.transform.LookAt(playerRef.gameObject.transform.position + orientation);
			
			playerRef.GetComponent<VehicleController>().StartPos = startPos;
			
			// The AI gets the same pose with its own mirrored lane offset.
			if(aiRef)
			{
				Vector3 aiStartPos = start.gameObject.transform.position 
					- (start.gameObject.transform.forward * 2.75f) // Il -2.75 facciamo partire la macchina almeno un po prima
					+ (start.gameObject.transform.right * aiRef.GetComponent<VehicleController>().roadTrasversal * 10f) 
					+ (start.gameObject.transform.up * 0.7f);
				
				aiRef.gameObject.transform.position = aiStartPos;
				aiRef.gameObject.transform.LookAt(aiRef.gameObject.transform.position + orientation);
				
				aiRef.GetComponent<VehicleController>().StartPos = aiStartPos;
			}
			
			// A finish position of 0 is treated as not ready. The cars are placed again next
			// frame, and the setup below runs once a non-zero value appears.
			if(finishTrackPos != 0f)
			{
				initializated = true;
				
				GameCore gameCore = GameCore.Instance;
				// The setup controller sits on the chassis root, which is the parent of playerRef.
				VehicleSetupController vehicleSetupController = playerRef.transform.parent.GetComponent<VehicleSetupController>();
		
				// setup player
				gameCore.InitializePlayerVehicleSetupController(playerRef);

				// setup ai
				if(aiRef)
				{
					gameCore.InitializeAiVehicleSetupController(aiRef);
					aiRef.GetComponent<VehiclePhysics>().AutoShiftEnabled = false;
					// Both cars get X and Z position and Y rotation frozen on their rigidbodies.
					// Drift's wall collision later clears the player's constraints.
					aiRef.rigidbody.constraints = UnityEngine.RigidbodyConstraints.FreezePositionX | UnityEngine.RigidbodyConstraints.FreezePositionZ | UnityEngine.RigidbodyConstraints.FreezeRotationY;
				}					
				
				LevelRoot.Instance.BroadcastMessage("OnInitRace");
				
				
				HotRodInterface.Instance.SetTrackInfo(startTrackPos, finishTrackPos);
				HotRodInterface.Instance.SetupNitro(true, vehicleSetupController.NitroConsumeCoeff);
				HotRodInterface.Instance.StartFadeOut(0f);				
				HotRodInterface.Instance.State = HotRodInterface.IngamePage;
				
				vehiclePhysics.AutoShiftEnabled = false;
				vehiclePhysics.rigidbody.constraints = UnityEngine.RigidbodyConstraints.FreezePositionX | UnityEngine.RigidbodyConstraints.FreezePositionZ | UnityEngine.RigidbodyConstraints.FreezeRotationY;
				
				ActivateGameplayGameobjects();
				
				// Mode objectives are set before InitializeHud, so the HUD is built after the
				// counters and times have been sent.
				InitializeGameplay();
			
				HotRodInterface.Instance.InitializeHud(gameplayType);
			}
		}
		
		// Leaves INIT only once setup is done and master time has moved past the entry time.
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		if((stm - _stateEnterTimer) > 0.0f && initializated)
		{
			State = (int)States.WAITFORSTART;
		}
	}
	
	protected void OnInitExit( FSMObject self, float time)
	{
		FiniteStateMachine cameraFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		cameraFSM.State = 4;
		
		HotRodInterface.Instance.ShowConsumablePopup(-1);
		
		// With the restart cheat on, the HUD shows the time of the previous run, which
		// OnEndRaceEnter stored before restarting.
		if(cheatRestartInsteadOfReward)
		{
			HotRodInterface.Instance.SetTimeVisibility(true);
			HotRodInterface.Instance.UpdateTime(cheatPreviousTime);
		}
	}

	/// <summary>
	/// Only SLALOM and HAYBALE have objects to turn back on; the other branches do nothing. Restart
	/// calls it as well, so objects switched off during a run are active again.
	/// </summary>
	protected void ActivateGameplayGameobjects()
	{
		if(gameplayType == GameplayType.RACE)
		{
		}
		else if(gameplayType == GameplayType.SLALOM)
		{
			if(null == slalomGoRoot)
			{
				slalomGoRoot = LevelRoot.Instance.transform.FindChild("SLALOM").gameObject;
			}
			slalomGoRoot.SetActiveRecursively(true);
		}
		else if(gameplayType == GameplayType.RAMP)
		{
		}
		else if(gameplayType == GameplayType.DRIFT)
		{
		}
		else if(gameplayType == GameplayType.BONUS)
		{
		}
		else if(gameplayType == GameplayType.TWOWHEELS)
		{
		}
		else if(gameplayType == GameplayType.BURNOUT)
		{
		}
		else if(gameplayType == GameplayType.FIRERAMP)
		{
		}
		else if(gameplayType == GameplayType.TIMEATTACK)
		{
		}
		else if(gameplayType == GameplayType.HAYBALE)
		{
			if(null == hayBaleGoRoot)
			{
				hayBaleGoRoot = LevelRoot.Instance.transform.FindChild("HAYBALES").gameObject;
			}
			hayBaleGoRoot.SetActiveRecursively(true);
		}
	}
	
	/// <summary>
	/// Reads this proposal's objective arrays at index n_current and sets the mode's time limit,
	/// target and HUD counters. A time at or below float.Epsilon, or a target at or below 0, falls
	/// back to that mode's default.
	/// </summary>
	protected void InitializeGameplay()
	{
		Classes.ProposalManager propManager = GameCore.Instance.proposalManager;
		Classes.Proposal proposal = propManager.GetProposalById(propManager.GetProposalId());
				
		if(gameplayType == GameplayType.BONUS)
		{
			// Bonus mode gets a 24 s default time.
			bonusTime = proposal.proposalObjective.timeLimit[proposal.n_current];
			if(bonusTime <= float.Epsilon)
				bonusTime = 24.0f;
				
			HotRodInterface.Instance.UpdateTime(bonusTime);
				
			// The bonus total is the number of children under BONUSES.
			bonusCount = LevelRoot.Instance.transform.FindChild("BONUSES").childCount;
			
			// With no target set, every bonus must be collected. The (int) cast drops fractions,
			// e.g. 5.9 becomes 5.
			if(proposal.proposalObjective.minObjective[proposal.n_current] > 0.0f)
			{
				bonusTarget = (int)proposal.proposalObjective.minObjective[proposal.n_current];
			}
			else
			{
				bonusTarget = bonusCount;
			}
			
			bonusTaken = 0;
			HotRodInterface.Instance.UpdateCounterDone(bonusTaken);
			HotRodInterface.Instance.UpdateCounterTot(bonusTarget);
		}
		else if(gameplayType == GameplayType.RAMP)
		{
			// Ramp target in metres, default 800; jump metres are compared with it when the jump
			// ends.
			if(proposal.proposalObjective.minObjective[proposal.n_current] > 0.0f)
			{
				rampTarget = (int)proposal.proposalObjective.minObjective[proposal.n_current];
			}
			else
			{
				rampTarget = 800f;
			}
			
			HotRodInterface.Instance.UpdateCounterDone(0f);
			HotRodInterface.Instance.UpdateCounterTot(rampTarget);
		}
		else if(gameplayType == GameplayType.DRIFT)
		{
			// Drift target is the wall distance to stay within, default 4.5; smaller distances are
			// better.
			if(proposal.proposalObjective.minObjective[proposal.n_current] > 0.0f)
			{
				wallDistTarget = proposal.proposalObjective.minObjective[proposal.n_current];
			}
			else
			{
				wallDistTarget = 4.5f;
			}
			
			HotRodInterface.Instance.UpdateCounterDone(0f);
			HotRodInterface.Instance.UpdateCounterTot(wallDistTarget);
		}
		else if(gameplayType == GameplayType.TWOWHEELS)
		{
			// Two-wheels target distance, default 300.
			if(proposal.proposalObjective.minObjective[proposal.n_current] > 0.0f)
			{
				twoWheelsTargetMeters = proposal.proposalObjective.minObjective[proposal.n_current];
			}
			else
			{
				twoWheelsTargetMeters = 300f;
			}
			HotRodInterface.Instance.UpdateCounterDone(0f);
			HotRodInterface.Instance.UpdateCounterTot(twoWheelsTargetMeters);
		}
		else if(gameplayType == GameplayType.RACE)
		{
		}
		else if(gameplayType == GameplayType.SLALOM)
		{
			// Slalom: default time 20. The level number (minObjective, default 4) selects the
			// child "Slalom" + level, e.g. 3 selects "Slalom3"; the other layouts are destroyed.
			slalomTime = proposal.proposalObjective.timeLimit[proposal.n_current];
			if(slalomTime <= float.Epsilon)
				slalomTime = 20.0f;
			
			int level = 4;
			if(proposal.proposalObjective.minObjective[proposal.n_current] > 0.0f)
			{
				level = (int)proposal.proposalObjective.minObjective[proposal.n_current];
			}
			
			slalomGo = slalomGoRoot.transform.FindChild("Slalom" + level.ToString()).gameObject;
			
			int childrenCount = slalomGoRoot.transform.GetChildCount();
			// The loop runs backward because DestroyImmediate removes the child at once, which
			// would shift the indices of a forward loop.
			for(int i=childrenCount-1;i>=0;--i)
			{
				Transform childTransform = slalomGoRoot.transform.GetChild(i);
				
				if(childTransform.gameObject != slalomGo)
				{
					GameObject.DestroyImmediate(childTransform.gameObject);
				}
			}
			
			// Needs slalomGo from the lines above; it builds the sorted pin list that the HUD
			// total reads.
			InitializeSlalomGameplay();
			
			HotRodInterface.Instance.UpdateTime(slalomTime);
			HotRodInterface.Instance.UpdateCounterDone(currentPin);
			HotRodInterface.Instance.UpdateCounterTot(pins.Count);	
		}
		else if(gameplayType == GameplayType.BURNOUT)
		{
		}
		else if(gameplayType == GameplayType.FIRERAMP)
		{
		}
		else if(gameplayType == GameplayType.TIMEATTACK)
		{
			timeAttackTime = proposal.proposalObjective.timeLimit[proposal.n_current];
			if(timeAttackTime <= float.Epsilon)
				timeAttackTime = 30.0f;
				
			HotRodInterface.Instance.UpdateTime(timeAttackTime);
		}
		else if(gameplayType == GameplayType.HAYBALE)
		{
			// Hay bales: default time 30 and default target 4. The target selects the group
			// "Crash" + target, e.g. 6 selects "Crash6".
			haybaleTime = proposal.proposalObjective.timeLimit[proposal.n_current];
			if(haybaleTime <= float.Epsilon)
				haybaleTime = 30.0f;
			
			HotRodInterface.Instance.UpdateTime(haybaleTime);
			
			hayBalesTarget = 4;
			
			if(proposal.proposalObjective.minObjective[proposal.n_current] > 0.0f)
			{
				hayBalesTarget = (int)proposal.proposalObjective.minObjective[proposal.n_current];
			}
			
			hayBaleGo = hayBaleGoRoot.transform.FindChild("Crash" + hayBalesTarget.ToString()).gameObject;
			
			int childrenCount = hayBaleGoRoot.transform.GetChildCount();
			for(int i=childrenCount-1;i>=0;--i)
			{
				Transform childTransform = hayBaleGoRoot.transform.GetChild(i);
				
				if(childTransform.gameObject != hayBaleGo)
				{
					GameObject.DestroyImmediate(childTransform.gameObject);
				}
			}
			
			// The bale count is set to the target rather than to the number of bales in the group.
			hayBalesCount = hayBalesTarget;
			// Each bale is moved to a random lateral offset within ±0.375 of its own track
			// position, keeping its height.
			for(int i=0;i<hayBaleGo.transform.GetChildCount();i++)
			{
				Transform childTransform = hayBaleGo.transform.GetChild(i);
				
				float trasversal = UnityEngine.Random.Range(-0.375f, 0.375f);
				
				VehicleTrackData trackData = childTransform.GetComponentInChildren<VehicleTrackData>();
				trackData.ForceUpdate();
				float trackPos = trackData.TrackPosition;
				float y = childTransform.transform.position.y;

				DALTETECVector3 p;
				DALTETECVector3 tangent;
				RacingManager.Instance.track.EvaluateAt(trackData.TrackBranch, trackPos, trasversal, trackData.branchesMask, out p, out tangent);
				p.y = y;
				childTransform.transform.position = p;
			}
			
			hayBalesTaken = 0;
			HotRodInterface.Instance.UpdateCounterDone(hayBalesTaken);
			HotRodInterface.Instance.UpdateCounterTot(hayBalesTarget);
		}
	}
	
	#endregion [ Startup ]
	
	/// <summary>
	/// Collects the pins of the chosen layout, hides each pin's first child, sorts the pins by
	/// track position and lights only the first pin. pinsWellDone is keyed by pin name, so two pins
	/// with the same name would make Add throw.
	/// </summary>
	protected void InitializeSlalomGameplay()
	{
		pinsLightRot = new float[] { 180.0f, 0.0f };
		pinsCurrentLightRot = 0;
		
		pins = new List<GameObject>();
		pinsWellDone = new Dictionary<string, int>();
		currentPin = 0;
		wantedSlalomSide = 0;
		
		slalomEnded = false;
		
		int childrenCount = slalomGo.transform.GetChildCount();
		for(int i=0;i<childrenCount;++i)
		{
			Transform childTransform = slalomGo.transform.GetChild(i);
			GameObject childGO = childTransform.gameObject;
			
			childGO.GetComponent<VehicleTrackData>().ForceUpdate();
			childGO.transform.GetChild(0).gameObject.SetActiveRecursively(false);
			
			pins.Add(childGO);
			pinsWellDone.Add(childGO.name, 0);
		}
		
		// SortByTrackPos truncates the difference to int, so pins less than one track unit apart
		// compare as equal.
		pins.Sort(SortByTrackPos);
		
		pins[0].transform.GetChild(0).gameObject.SetActiveRecursively(true);
		pins[0].transform.GetChild(0).gameObject.transform.rotation = DALTETECQuaternion.AngleAxis(pinsLightRot[pinsCurrentLightRot], Vector3.up);
		pinsCurrentLightRot = pinsCurrentLightRot+1;
		if(pinsCurrentLightRot >= pinsLightRot.Length)
			pinsCurrentLightRot = 0;
		
		// Track positions were forced up to date above, and continuous updates are then turned
		// off.
		for(int i=0;i<childrenCount;++i)
		{
			slalomGo.transform.GetChild(i).gameObject.GetComponent<VehicleTrackData>().alwaysUpdate = false;	
		}
		
		pinOkCount = 0;
		pinOkCountPrev = 0;
	}

	///////////////////////////////////////////////////////////////////////////

	public void ShowTutorialTilt()
	{
		bool ENEMYV2 = true;
		GameCore gameCore = GameCore.Instance;
		if(!gameCore._tutorialTilt)
			return;
		
		if(tutorialTiltTimer >= 0.0f)
			return;
		
		Classes.ProposalManager propManager = GameCore.Instance.proposalManager;
		Classes.Proposal proposal = propManager.GetProposalById(propManager.GetProposalId());
		if((proposal.id.Equals("B3") && ENEMYV2) || (proposal.id.Equals("B2") && !ENEMYV2))
		{
			tutorialTiltTimer = TimeManager.Instance.MasterSource.TotalTime;
		}
	}
	
	#region [ WAIT FOR START ]
	
	/// <summary>
	/// Resets the countdown flags and the best speed. For proposal B1 it turns the start tutorials
	/// on and saves them. For B1 and B2 it clears restarted, so the repair popup is skipped there.
	/// </summary>
	protected void OnWaitForStartEnter(FSMObject self, float time)
	{
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		status = GameplayStatus.WAITFORSTART;
		cheatEndGood = false;
		cheatEndBad = false;
		_stateEnterTimer = stm;
		_countDownTimer = -1f;
		threeShowed = false;
		twoShowed = false;
		oneShowed = false;
		goShowed = false;
		speedMax = 0.0f;
		
		tutorialTapToStartTimer = -1.0f;
		tutorialTiltTimer = -1.0f;
		
		GameCore gameCore = GameCore.Instance;
		
		string propId = gameCore.proposalManager.GetProposalById(gameCore.proposalManager.GetProposalId()).id;
		if(propId.Equals("B1"))
		{
			gameCore._tutorialStart = true;
			gameCore._tutorialTapToStart = true;
			gameCore._tutorialChangeGear = true;
			gameCore._tutorialNitro = true;
			
			gameCore.SaveTutorial();
			
			restarted = false;
		}
		else if(propId.Equals("B2"))
		{
			restarted = false;
		}
		
		LevelRoot.Instance.BroadcastMessage("OnWaitForStart", SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Each frame it runs the repair popup after a restart, turns the gas input into throttle,
	/// starts and advances the countdown, and switches to the mode state on GO.
	/// </summary>
	protected void OnWaitForStartExec(FSMObject self, float time)
	{
		bool ENEMYV2 = true;
			
		GameCore gameCore = GameCore.Instance;
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		bool changeState = false;
		bool forceEndFlag = false;
		
		if(ENEMYV2)
		{
			// Repair popup phases, one step per frame through the else-if chain: show it, wait 1
			// s, animate until done, apply the showroom energy, wait 1 s, then hide it and clear
			// restarted.
			if(restarted)
			{
				if(!repairPopupShowed)
				{
					HotRodInterface.Instance.ShowPopupRepairIngame(energyOnStart);
					repairPopupShowed = true;
					repairPopupCompleted = false;
					repairPopupWaitToShowTime = stm;
				}
				else if(repairPopupWaitToShowTime > 0f)
				{
					if(stm - repairPopupWaitToShowTime > 1f)
					{
						repairPopupWaitToShowTime = -1f;
					}
				}
				else if(!repairPopupCompleted)
				{
					// The animation target is energy / 100, e.g. 80 becomes 0.8, and the step per
					// frame is DeltaTime × 0.14.
					repairPopupCompleted = HotRodInterface.Instance.UpdatePopupRepairIngameDescentAnim((float)gameCore.showRoom.selectedVehicle._energy*0.01f, TimeManager.Instance.MasterSource.DeltaTime*0.14f);
					
					if(repairPopupCompleted)
					{
						VehicleController vc = playerRef.GetComponent<VehicleController>();
						vc.energy = gameCore.showRoom.selectedVehicle._energy;
						energyOnStart = vc.energy;
						
						repairPopupCompletedTime = stm;
					}
				}
				else if(repairPopupCompletedTime > 0f)
				{
					if(stm - repairPopupCompletedTime > 1f)
					{
						repairPopupCompletedTime = -1f;
						restarted = false;
						HotRodInterface.Instance.HidePopupRepairIngame();
					}
				}
			}
		}
		else
		{
			restarted = false;
		}
		
		if(cheatEndGood || cheatEndBad)
		{
			forceEndFlag = true;
		}
		
		bool gas = HotRodInterface.Instance.gas;
			
		// Gas is ignored while the repair popup runs, and while the consumable tutorial is active
		// and the garage is not locked.
		if(restarted)
		{
			gas = false;
		}
		
		bool locked = gameCore._tutorialConsumable && !gameCore._garageLocked;
		if(locked)
		{
			gas = false;
		}
	
		
		// While the tap-to-start tutorial flag is set, gas cannot start the countdown. The block
		// at the end clears the flag one second after the timer is set.
		if(_countDownTimer == -1.0f)
		{
			
			if(gameCore._tutorialTapToStart && tutorialTapToStartTimer < 0.0f)
			{
				tutorialTapToStartTimer = time;
			}
			else if (gameCore._webTipsTapToStart)
			{
				HotRodInterface.Instance.SetWebTipsVisible(true);
			}
			
			if(gas && !gameCore._tutorialTapToStart)
			{
				gameCore._webTipsTapToStart = true;
				HotRodInterface.Instance.SetWebTipsVisible(false);
				
				_countDownTimer = stm;
				// With the start tutorial on, the countdown start moves 1.5 s later, so "3"
				// appears 2.5 s after the tap instead of 1 s.
				if(gameCore._tutorialStart)
				{
					_countDownTimer = stm + 1.5f;
				}
				
				// Player inputs are enabled only when the countdown starts.
				playerRef.GetComponent<VehicleInputs>().enabled = true;
				FiniteStateMachine camFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
				camFSM.State = 0;
				GameCamera.Instance.GetComponent<Camera>().fieldOfView = 60.0f;
			}
		}
		
		VehicleInputs vi = playerRef.GetComponent<VehicleInputs>();
				
		// Throttle follows the gas button during the countdown as well as before it.
		if(gas)
		{
			vi.Throttle = 1.0f;
		}
		else
		{
			vi.Throttle = 0f;
		}
		
		// With debugAutomaticGuide set, the AI throttle copies the player's; this reads aiRef,
		// which only RACE mode creates.
		if(playerRef.GetComponent<VehicleController>().debugAutomaticGuide)
		{
			VehicleInputs aivi = aiRef.GetComponent<VehicleInputs>();
			aivi.Throttle = vi.Throttle;
		}
			
		// Countdown times after _countDownTimer: "3" after 1 s, "2" after 2 s, "1" after 3 s, GO
		// and the mode switch after 4 s.
		if(_countDownTimer != -1.0f)
		{
			if(!threeShowed && (stm - _countDownTimer) > 1.0f)
			{
				threeShowed = true;
				
				HotRodInterface.Instance.ShowThree();
				GameSounds.Instance.PlayCountdown();
			}
			if(!twoShowed && (stm - _countDownTimer) > 2.0f)
			{
				twoShowed = true;
				HotRodInterface.Instance.ShowTwo();
				GameSounds.Instance.PlayCountdown();
			}
			
			if(!oneShowed && (stm - _countDownTimer) > 3.0f)
			{
				oneShowed = true;
				HotRodInterface.Instance.ShowOne();
				GameSounds.Instance.PlayCountdown();
			}
			
			// A cheat flag skips straight to GO once the countdown has started.
			if(forceEndFlag || !goShowed)
			{
				if(forceEndFlag || (stm - _countDownTimer) > 4.0f)
				{
					goShowed = true;
					HotRodInterface.Instance.ShowGo();
					GameSounds.Instance.PlayCountdownGo();
					
					// The flags are copied before State is set and written back after it, so the
					// clearing done in the mode enter handlers does not drop them.
					bool endGoodF = cheatEndGood;
					bool endBadF = cheatEndBad;
										
					if(gameplayType == GameplayType.RACE)
					{
						State = (int)States.RACE;
					}
					else if(gameplayType == GameplayType.SLALOM)
					{
						State = (int)States.SLALOM;
					}
					else if(gameplayType == GameplayType.RAMP)
					{
						State = (int)States.RAMP;
					}
					else if(gameplayType == GameplayType.DRIFT)
					{
						State = (int)States.DRIFT;
					}
					else if(gameplayType == GameplayType.BONUS)
					{
						State = (int)States.BONUS;
					}
					else if(gameplayType == GameplayType.TWOWHEELS)
					{
						State = (int)States.TWOWHEELS;
					}
					else if(gameplayType == GameplayType.BURNOUT)
					{
						State = (int)States.BURNOUT;
					}
					else if(gameplayType == GameplayType.FIRERAMP)
					{
						State = (int)States.FIRERAMP;
					}
					else if(gameplayType == GameplayType.TIMEATTACK)
					{
						State = (int)States.TIMEATTACK;
					}
					else if(gameplayType == GameplayType.HAYBALE)
					{
						State = (int)States.HAYBALE;
					}
					
					if(endGoodF || endBadF)
					{
						cheatEndGood = endGoodF;
						cheatEndBad = endBadF;
					}
				}
			}
		}
		
		// The timer is set from the handler's time argument and compared with the master clock;
		// the popup is shown once, after which the flag is saved as off.
		if(tutorialTapToStartTimer > 0.0f)
		{
			if(stm - tutorialTapToStartTimer > 1f)
			{
				tutorialTapToStartTimer = -1.0f;
				
				gameCore._tutorialTapToStart = false;
				gameCore.SaveTutorial();
				
				HotRodInterface.Instance.TutorialTapToStartPopup();
			}
		}
	}
	
	protected void OnWaitForStartExit(FSMObject self, float time)
	{
	}
	
	#endregion [ WAIT FOR START ]
	
	///////////////////////////////////////////////////////////////////////////
	#region [ RALLENTY ]
	
	protected void InitializeRallenty()
	{
		// Captures the physics step that later slow motion scales and ResetRallenty restores.
		startRallentyTimer = -1.0f;
		
		rallentyFixedDeltaTime = Time.fixedDeltaTime;
	}
	
	/// <summary>
	/// Stops any blend and restores normal time and the captured physics step.
	/// </summary>
	public void ResetRallenty()
	{
		startRallentyTimer = -1.0f;
		
		TimeManager.Instance.MasterSource.TimeMultiplier = 1.0f;
		
		Time.fixedDeltaTime = rallentyFixedDeltaTime;
	}
	
	/// <summary>
	/// With a blend time near zero, the multiplier and physics step change at once; this is skipped
	/// while paused. Otherwise the blend start is stored for UpdateRallenty, e.g. (0.25, 1) from 1
	/// reaches 0.625 after 0.5 s.
	/// </summary>
	public void StartRallenty(float _rallentyTo, float _rallentyIntT = 0.0f)
	{
		if(_rallentyIntT < DALTETECMath.Epsilon)
		{
			if(paused)
				return;
			
			TimeManager.Instance.MasterSource.TimeMultiplier = _rallentyTo;
			
			Time.fixedDeltaTime = rallentyFixedDeltaTime * _rallentyTo;
			
			startRallentyTimer = -1.0f;
		}
		else
		{		
			startRallentyTimer = TimeManager.Instance.MasterSource.TotalTime;
			rallentyStart = TimeManager.Instance.MasterSource.TimeMultiplier;
			rallentyTo = _rallentyTo;
			rallentyIntT = _rallentyIntT;
		}
	}
	
	/// <summary>
	/// Runs every Update with master total time. It linearly blends the multiplier from
	/// rallentyStart to rallentyTo over rallentyIntT seconds, scales the physics step by the same
	/// value, then stores the target exactly and stops.
	/// </summary>
	protected void UpdateRallenty(float time)
	{
		if(paused)
			return;
		
		if(startRallentyTimer > 0.0f)
		{
			float f = (time - startRallentyTimer) / rallentyIntT;
			if(f > 1.0f)
			{
				f = 1.0f;
				
				startRallentyTimer = -1.0f;
				
				TimeManager.Instance.MasterSource.TimeMultiplier = rallentyTo;
				
				Time.fixedDeltaTime = rallentyFixedDeltaTime * rallentyTo;
			}
			else
			{
				float val = rallentyStart + (rallentyTo - rallentyStart) * f;
				
				TimeManager.Instance.MasterSource.TimeMultiplier = val;
				
				Time.fixedDeltaTime = rallentyFixedDeltaTime * val;
			}
			
			// Engine volumes follow the time multiplier, scaled from each car's stored base
			// volume.
			HotRodsVehicleSounds sndPlayer = playerRef.GetComponent<HotRodsVehicleSounds>();
			sndPlayer.volumeCoeff = sndPlayer.volumeCoeffOrig * TimeManager.Instance.MasterSource.TimeMultiplier;
			
			if(aiRef)
			{
				HotRodsVehicleSounds sndAI = aiRef.GetComponent<HotRodsVehicleSounds>();
				sndAI.volumeCoeff = sndAI.volumeCoeffOrig * TimeManager.Instance.MasterSource.TimeMultiplier;
			}
		}
	}
	
	#endregion [ RALLENTY ]
	
	///////////////////////////////////////////////////////////////////////////////
	
	protected void SaveHalfTime()
	{
		// registro se dobbiamo salvare, di momento non posso bufferizzarlo a fine gioco
		if(rewHalfTime < 0.0f)
		{
			// The midpoint lies halfway between start and finish, e.g. 100 and 900 give 500. A
			// good-end cheat also records the time.
			if(playerTrackData.TrackPosition > (startTrackPos + ((finishTrackPos - startTrackPos) * 0.5f)) || cheatEndGood)
			{
				rewHalfTime = gameplayTime;
			}
		}
	}
	
	protected void SaveSpeedMax()
	{
		// Speed is converted to km/h and floored before it is compared, so speedMax holds whole
		// numbers.
		float playerVelocityKmh = DALTETECMath.Floor(vehiclePhysics.Speed * VehicleUtils.ToKmh);
		if(playerVelocityKmh > speedMax)
		{
			speedMax = playerVelocityKmh;
		}
	}
	
	/// <summary>
	/// One second after the start time, shows a flyer rating the start: StartEvaluation below 0.01
	/// is perfect, below 0.2 is good, and anything else is bad. DRIFT sets the start time to -1, so
	/// no rating appears there.
	/// </summary>
	private void UpdateStartEvaluation(float time)
	{
		if(startEvaluationTime > 0f && time - startEvaluationTime > 1f)
		{
			startEvaluationTime = -1f;
			
			float ev = playerRef.GetComponent<VehicleController>().StartEvaluation;
			if(ev < 0.01f)
			{
				HotRodInterface.Instance.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Big, Localizations.Instance.getString("perfect_start"), HotRodInterface.Flyier.FlyerColors.Green, HotRodInterface.Flyier.FlyerPosition.Center));
			}
			else if(ev < 0.2f)
			{
				HotRodInterface.Instance.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Big, Localizations.Instance.getString("good_start"), HotRodInterface.Flyier.FlyerColors.Green, HotRodInterface.Flyier.FlyerPosition.Center));
			}
			else
			{
				HotRodInterface.Instance.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Big, Localizations.Instance.getString("bad_start"), HotRodInterface.Flyier.FlyerColors.Red, HotRodInterface.Flyier.FlyerPosition.Center));
			}
		}
	}
	
	///////////////////////////////////////////////////////////////////////////
	#region [ RACE ]
	
	protected void OnRaceEnter(FSMObject self, float time)
	{
		// Begins a RACE run: clears cheats, sets PLAY, starts the clock, notifies the level and
		// HUD, aims the finish camera and schedules the start rating.
		cheatEndGood = false;
		cheatEndBad = false;
		status = GameplayStatus.PLAY;
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		_stateEnterTimer = stm;
		startRaceTime = stm;
		
		LevelRoot.Instance.BroadcastMessage("OnStartRace", SendMessageOptions.DontRequireReceiver);
				
		HotRodInterface.Instance.OnStartRace();
		
		GameCamera.Instance.GetComponent<FinishCam>().SetFinishCamTrackPos(finishTrackPos);
		
		FiniteStateMachine camFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		camFSM.State = (int)raceCamState;
		
		startEvaluationTime = stm;
		
		rewHalfTime = -1f;
	}
	
	protected void OnRaceExec(FSMObject self, float time)
	{
		// Shows the tilt tutorial one second after ShowTutorialTilt scheduled it, then saves its
		// flag as off.
		if(tutorialTiltTimer > 0f && time - tutorialTiltTimer > 1f)
		{
			tutorialTiltTimer = -1f;
			
			HotRodInterface.Instance.TutorialTilt();
			
			GameCore.Instance._tutorialTilt = false;
			GameCore.Instance.SaveTutorial();
		}
		
		GameCore gameCore = GameCore.Instance;
		
		UpdateStartEvaluation(time);
		
		// Asks for the nitro tutorial on each frame the player is past the midpoint in a gear
		// above 1, while the flag stays set.
		if(gameCore._tutorialNitro && playerTrackData.TrackPosition > (startTrackPos + ((finishTrackPos - startTrackPos) * 0.5f)) && vehiclePhysics.GearBox.CurrentGear > 1)
		{
			HotRodInterface.Instance.TutorialNitro();
		}
		
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		gameplayTime = stm - startRaceTime;
		SaveHalfTime();
		SaveSpeedMax();
		
		bool forceEndFlag = false;
		// Crossing the finish first is a win, unless the proposal has a time limit that was
		// exceeded, e.g. a limit of 30 s and a finish at 31.2 s give TIMELIMIT.
		if(playerTrackData.TrackPosition > finishTrackPos || cheatEndGood)
		{
			forceEndFlag = true;
			if(status == GameplayStatus.PLAY)
			{
				status = GameplayStatus.ENDGOOD;
				
				if(!cheatEndGood)
				{
					Classes.ProposalManager propManager = GameCore.Instance.proposalManager;
					Classes.Proposal proposal = propManager.GetProposalById(propManager.GetProposalId());
					if(proposal.proposalObjective.timeLimit[proposal.n_current] > 0)
					{
						if(gameplayTime > proposal.proposalObjective.timeLimit[proposal.n_current])
						{
							gameOverType = GameOverType.TIMELIMIT;
							status = GameplayStatus.ENDBAD;
						}
					}
				}
			}
		}
		else if(aiTrackData != null && (aiTrackData.TrackPosition > finishTrackPos || cheatEndBad))
		{
			// The AI finishing first is a loss. Because of the else-if, a player who finishes on
			// the same frame wins.
			if(status == GameplayStatus.PLAY)
			{
				status = GameplayStatus.ENDBAD;
				gameOverType = GameOverType.RACELOST;
				
				// Sends OnEndRace to the AI unless its controller already reports state 5.
				int aiState = aiRef.GetComponent<VehicleController>().FSMState();
				if(aiState != 5)
				{
					aiRef.SendMessage("OnEndRace");
				}
			}
			
			// A real AI finish does not end the state; the run goes on with status ENDBAD until
			// the player crosses the line. The bad-end cheat ends it at once.
			if(cheatEndBad)
			{
				forceEndFlag = true;	
			}
		}
		
		FiniteStateMachine cameraFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		
		if(aiTrackData != null && cameraFSM.State == 3)
		{
			Vector3 forceSourcePos = new Vector3(0f, 1f, -4.0f);
			float sourceLat = 0.75f;
			
			float dist = playerTrackData.TrackPosition - aiTrackData.TrackPosition;
			float forceOffset = 0f;
			// When the player is ahead but slower, the camera source is pushed by up to (0, 1,
			// -4), scaled by the lead over 3.5, e.g. a lead of 1.75 gives 0.5 and an offset of (0,
			// 0.5, -2).
			if(dist > 0f && vehiclePhysics.Speed < aiRef.GetComponent<VehiclePhysics>().Speed)
			{
				forceOffset = Mathf.Clamp(dist / 3.5f, 0f, 1f);
				sourceLat = 0.25f;
			}
			
			forceSourcePos = forceOffset * forceSourcePos;
			
			GameCamera.Instance.GetComponent<FollowVehicleBack>().SetSourceOffsetPlus(forceSourcePos, sourceLat);
		}
		
		// Within 8 units of the finish, a follow camera switches to state 2, or to state 5 when
		// the cars are less than 4 units apart.
		if(playerTrackData.TrackPosition > finishTrackPos - 8f)
		{
			if(!RallentyOn || cameraFSM.State == 3)
			{
				if(cameraFSM.State == 1 || cameraFSM.State == 3) // FollowVehicleBack || FollowVehicleBackSlide
				{
					int nextCamState = 2;
					if(aiTrackData != null)
					{
						if(Mathf.Abs(playerTrackData.TrackPosition - aiTrackData.TrackPosition) < 4f)
						{
							nextCamState = 5;
						}
					}
					cameraFSM.State = nextCamState; // FinishCam || ForceLookAt
				}
			}
		}
		
		if(forceEndFlag)
		{
			bool ENEMYV2 = true;
			// The end screen lasts 2.5 s, cut to 1 s for losses in proposals B1 and B2, which
			// ENDRACE restarts or sends to the garage.
			_endRaceDuration = 2.5f;
			
			string propId = gameCore.proposalManager.GetProposalById(gameCore.proposalManager.GetProposalId()).id;
			if(propId.Equals("B1") && ENEMYV2 && status == GameplayStatus.ENDBAD)
			{
				_endRaceDuration = 1f;
			}
			if(propId.Equals("B2") && ENEMYV2 && status == GameplayStatus.ENDBAD)
			{
				_endRaceDuration = 1f;
			}
			
			State = (int)States.ENDRACE;
			if(cameraFSM.State == 1 || cameraFSM.State == 3) // FollowVehicleBack || FollowVehicleBackSlide
			{
				cameraFSM.State = 2; // FinishCam
			}
		}
	}
	
	protected void OnRaceExit(FSMObject self, float time)
	{
		// Restores the master time multiplier on leaving RACE.
		TimeManager.Instance.MasterSource.TimeMultiplier = 1.0f;
	}
	
	#endregion [ RACE ]
	
	///////////////////////////////////////////////////////////////////////////////
	#region [ SLALOM ]
	
	public void OnPinHitted(ObjectCollisionEvents.ObjectCollisionData _objectCollisionData)
	{
		// Touching a pin that is still ahead of the car ends the slalom while playing.
		if(status == GameplayStatus.PLAY && _objectCollisionData.objectHitted.GetComponent<VehicleTrackData>().TrackPosition > playerTrackData.TrackPosition)
		{
			status = GameplayStatus.ENDBAD;
		}
		// The pin is marked -1 whatever the status, so the later pass check reports it as missed.
		if(pinsWellDone.ContainsKey(_objectCollisionData.objectHitted.name))
		{
			pinsWellDone[_objectCollisionData.objectHitted.name] = -1; // Paletto colpito
		}
	}
	
	private int SortByTrackPos(GameObject a, GameObject b)
	{
		// Comparison for List.Sort that orders by track position. The difference is cast to int,
		// so -0.5 becomes 0 and the two are treated as equal.
		float diff = a.GetComponent<VehicleTrackData>().TrackPosition - b.GetComponent<VehicleTrackData>().TrackPosition; 
		return (int)diff;
	}
		
	protected void OnSlalomEnter(FSMObject self, float time)
	{
		cheatEndGood = false;
		cheatEndBad = false;
		status = GameplayStatus.PLAY;
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		_stateEnterTimer = stm;
		startRaceTime = stm;
		
		LevelRoot.Instance.BroadcastMessage("OnStartRace", SendMessageOptions.DontRequireReceiver);
				
		HotRodInterface.Instance.OnStartRace();
		
		GameCamera.Instance.GetComponent<FinishCam>().SetFinishCamTrackPos(finishTrackPos);
		
		FiniteStateMachine camFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		camFSM.State = 3; // FollowVehicleBackSlide
		
		// Starts a 2 s camera offset interpolation for the slalom view.
		GameCamera.Instance.GetComponent<FollowVehicleBack>().StartOffsetInterpolation(new Vector3(0f,2.4f,-6.25f), new Vector3(0f,1.15f,0.1f), 2f, true);
		
		startEvaluationTime = stm;
		timesUpTime = -1f;
		timesUpShowed = false;
		
		rewHalfTime = -1f;
	}
	
	protected void OnSlalomExec(FSMObject self, float time)
	{
		UpdateStartEvaluation(time);
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		gameplayTime = stm - startRaceTime;
		SaveHalfTime();
		SaveSpeedMax();
		
		// When the car passes the current pin, that pin's light goes off, the next pin's light
		// comes on with the alternating rotation, and slalomEnded is set after the last pin.
		if(currentPin < pins.Count)
		{
			float nextPinPos = pins[currentPin].GetComponent<VehicleTrackData>().TrackPosition;
			if(playerTrackData.TrackPosition > nextPinPos)
			{
				bool pinOk = true;
				
				pins[currentPin].transform.GetChild(0).gameObject.SetActiveRecursively(false);
				currentPin++;
				if(currentPin == pins.Count)
				{
					slalomEnded = true;
				}
				else
				{
					pins[currentPin].transform.GetChild(0).gameObject.SetActiveRecursively(true);
					
					pins[currentPin].transform.GetChild(0).gameObject.transform.rotation = DALTETECQuaternion.AngleAxis(pinsLightRot[pinsCurrentLightRot], Vector3.up);
					pinsCurrentLightRot = pinsCurrentLightRot+1;
					if(pinsCurrentLightRot >= pinsLightRot.Length)
						pinsCurrentLightRot = 0;
				}
				
				// At the first pin, the side chosen is opposite to the car's current side. At
				// later pins, the car's side must match the sign of wantedSlalomSide and the side
				// then flips. Mathf.Sign(0) is 1, so 0 counts as positive. For example, 0.3 at pin
				// 1 sets -1, -0.2 at pin 2 passes and sets 1, and -0.1 at pin 3 fails.
				if(wantedSlalomSide == 0)
				{
					wantedSlalomSide = 1;
					if(playerTrackData.Trasversal > 0)
						wantedSlalomSide = -1;
					
					playerRef.SendMessage("OnSlalomSideChosen", wantedSlalomSide);
				}
				else
				{
					// Aggiorno lo slalom
					if (Mathf.Sign(wantedSlalomSide) == Mathf.Sign(playerTrackData.Trasversal))
					{
						wantedSlalomSide = -wantedSlalomSide;
					}
					else
					{
						pinOk = false;
						
						if(status == GameplayStatus.PLAY)
						{
							status = GameplayStatus.ENDBAD;
						}
						wantedSlalomSide = 0;
					}
				}
				
				if(pinOk) // Check Paletti X
				{
					// si 1 e non maggiore di 0 perche ad ogni cnetro paletto
					// viene controllato...
					
					GameObject currPin = pins[currentPin-1];
					if(pinsWellDone.ContainsKey(currPin.name))
					{
						// An untouched pin becomes 1; a pin already hit (-1), or already scored,
						// becomes -1 and shows the missed flyer.
						pinsWellDone[currPin.name] =  pinsWellDone[currPin.name] == 0 ? 1 : -1;
						if(pinsWellDone[currPin.name] < 0)
						{
							HotRodInterface.Instance.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Generic, Localizations.Instance.getString("pin_missed"), HotRodInterface.Flyier.FlyerColors.Red, HotRodInterface.Flyier.FlyerPosition.Center));
							GameSounds.Instance.PlaySlalomKo();
						}
					}	
				}
				else
				{
					HotRodInterface.Instance.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Generic, Localizations.Instance.getString("pin_missed"), HotRodInterface.Flyier.FlyerColors.Red, HotRodInterface.Flyier.FlyerPosition.Center));
					GameSounds.Instance.PlaySlalomKo();
				}
			}
			
			// The good-pin count is rebuilt from the map every frame; the HUD and the success
			// sound update when it changes.
			pinOkCount = 0;
			foreach(KeyValuePair<string, int> ppm in pinsWellDone)
			{
				if(ppm.Value > 0)
				{
					pinOkCount++;
				}
			}
			
			if(pinOkCount != pinOkCountPrev)
			{
				HotRodInterface.Instance.UpdateCounterDone(pinOkCount);
				pinOkCountPrev = pinOkCount;
								
				GameSounds.Instance.PlaySlalomOk();
			}
		}
		
		
		bool forceEndFlag = false;
		
		// Running out of time marks ENDBAD with TIMESUP and records timesUpTime, but the state
		// continues until the finish line or a cheat ends it. ENDRACE uses timesUpTime to delay
		// the loss flyer.
		float remainingTime = slalomTime - gameplayTime;
		if(remainingTime < 0f)
		{
			remainingTime = 0f;
			if(!timesUpShowed)
			{
				if(status == GameplayStatus.PLAY)
				{
					status = GameplayStatus.ENDBAD;
					gameOverType = GameOverType.TIMESUP;
				}
				
				timesUpShowed = true;
				timesUpTime = time;
				
				HotRodInterface.Instance.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Big, Localizations.Instance.getString("time_up"), HotRodInterface.Flyier.FlyerColors.Red, HotRodInterface.Flyier.FlyerPosition.High));
			}	
		}
		
		if(playerTrackData.TrackPosition > finishTrackPos || cheatEndGood)
		{
			forceEndFlag = true;
			if(status == GameplayStatus.PLAY)
			{
				status = GameplayStatus.ENDGOOD;
				
				if(!cheatEndGood)
				{
					Classes.ProposalManager propManager = GameCore.Instance.proposalManager;
					Classes.Proposal proposal = propManager.GetProposalById(propManager.GetProposalId());
					
					if(slalomTime > 0f)
					{
						if(gameplayTime > slalomTime)
						{
							status = GameplayStatus.ENDBAD;
							gameOverType = GameOverType.TIMELIMIT;
						}
					}
				}
			}
		}
		
		HotRodInterface.Instance.UpdateTime(remainingTime);
		
		// The bad-end cheat only acts while status is still PLAY.
		if(status == GameplayStatus.PLAY && cheatEndBad)
		{
			forceEndFlag = true;
			status = GameplayStatus.ENDBAD;
		}
		
		FiniteStateMachine cameraFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		// Within 15 units of the finish, a follow camera switches to the finish camera.
		if(playerTrackData.TrackPosition > finishTrackPos - 15f)
		{
			if(!RallentyOn || cameraFSM.State == 3)
			{
				if(cameraFSM.State == 1 || cameraFSM.State == 3) // FollowVehicleBack || FollowVehicleBackSlide
				{
					cameraFSM.State = 2; // FinishCam
				}
			}
		}
		
		if(forceEndFlag)
		{
			_endRaceDuration = 3.0f;
			
			State = (int)States.ENDRACE;
			if(cameraFSM.State == 1 || cameraFSM.State == 3) // FollowVehicleBack || FollowVehicleBackSlide
			{
				cameraFSM.State = 2; // FinishCam
			}
		}
	}
	
	protected void OnSlalomExit(FSMObject self, float time)
	{
	}
	
	#endregion [ SLALOM ]
	
	///////////////////////////////////////////////////////////////////////////////
	#region [ RAMP ]
	
	protected RampEvents rampEvents;
	/// <summary>
	/// rampDone becomes true on the first frame RampEvents reports take-off; the HUD counter then
	/// tracks the jump distance.
	/// </summary>
	protected bool rampDone;
	protected bool rallentyRampDone;
	protected int rampMeters;
	protected float rampTarget;
	
	public int RampMeters
	{
		get { return rampMeters;}
	}
	
	protected void OnRampEnter(FSMObject self, float time)
	{
		cheatEndGood = false;
		cheatEndBad = false;
		status = GameplayStatus.PLAY;
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		_stateEnterTimer = stm;
		startRaceTime = stm;
		
		LevelRoot.Instance.BroadcastMessage("OnStartRace", SendMessageOptions.DontRequireReceiver);
				
		HotRodInterface.Instance.OnStartRace();
		
		rampEvents = playerRef.GetComponent<RampEvents>();
		rampDone = false;
		rampMeters = 0;
		
		GameCamera.Instance.GetComponent<FinishCam>().SetFinishCamTrackPos(finishTrackPos);
		
		FiniteStateMachine camFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		camFSM.State = 3; // FollowVehicleBackSlide
		
		startEvaluationTime = stm;
		
		rewHalfTime = -1f;
	}
	
	protected void OnRampExec(FSMObject self, float time)
	{
		UpdateStartEvaluation(time);
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		gameplayTime = stm - startRaceTime;
		SaveHalfTime();
		SaveSpeedMax();

		// The counter shows 0 at take-off, then the floored jump distance every frame, e.g. 142.8
		// shows 142.
		if(!rampDone)
		{
			if(rampEvents.RampDone)
			{
				rampDone = true;
				HotRodInterface.Instance.UpdateCounterDone(0f);
			}
		}
		else
		{
			rampMeters = Mathf.FloorToInt(rampEvents.JumpDist);
			HotRodInterface.Instance.UpdateCounterDone(rampMeters);
		}
		
		if(status == GameplayStatus.PLAY && rampEvents.RampDone && rampEvents.RampGoodVel)
		{
			if(!rampEvents.Landed)
			{
				if(time - rampEvents.RampDoneTime > 1.0f && startRallentyTimer < 0.0f)
				{
					// Slow-motion in the air starts 1 s after take-off and depends on height; a blend
					// that is running is left to end before the next one is aimed at the new height.
					// Height multiplied by 0.025 is clamped to 0..1, so at a height of 20 the
					// target is 0.25 + 0.75 × 0.5 = 0.625.
					float rallentyIntY = Mathf.Clamp(playerRef.rigidbody.position.y * 0.025f, 0.0f, 1.0f);
					StartRallenty(0.25f + 0.75f*rallentyIntY, 1.0f);
				}
			}
			else
			{
				// Atterrato... torniamo in velocita normale e facciamo shake
				
				ResetRallenty();
				
				// The landing tilt in degrees × 0.01 feeds the shake, e.g. 20° gives 3 + 10 × 0.2
				// = 5. Landing also ends the state on this frame, so this runs once.
				float dangle = Vector3.Angle(playerRef.rigidbody.transform.up, Vector3.up) * 0.01f;
				GameCamera.Instance.StartShake( new GameCamera.ShakeData(time, 0.60f, 3.0f + 10.0f * dangle, true) );
			}
		}
		
		bool forceEndFlag = false;
		
		if(status == GameplayStatus.PLAY && rampEvents.Landed)
		{
			forceEndFlag = true;
		}
		
		if(status == GameplayStatus.PLAY)
		{
			if(cheatEndGood)
			{
				status = GameplayStatus.ENDGOOD;
				forceEndFlag = true;
			}
			else if(cheatEndBad)
			{
				status = GameplayStatus.ENDBAD;
				forceEndFlag = true;
			}
		}
		
		// Any end is first marked good, then checked against the proposal's time limit and the
		// distance target, e.g. a target of 150 and 142 metres give TARGET_NOT_REACHED.
		if(forceEndFlag)
		{
			status = GameplayStatus.ENDGOOD;
			if(!cheatEndGood)
			{
				Classes.ProposalManager propManager = GameCore.Instance.proposalManager;
				Classes.Proposal proposal = propManager.GetProposalById(propManager.GetProposalId());

				if(proposal.proposalObjective.timeLimit[proposal.n_current] > 0)
				{
					if(gameplayTime > proposal.proposalObjective.timeLimit[proposal.n_current])
					{
						status = GameplayStatus.ENDBAD;
						gameOverType = GameOverType.TIMELIMIT;
					}
				}
				
				if(rampTarget > 0f && (float)rampMeters < rampTarget)
				{
					status = GameplayStatus.ENDBAD;
					gameOverType = GameOverType.TARGET_NOT_REACHED;
				}
			}
		}
		
		FiniteStateMachine cameraFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		if(forceEndFlag)
		{
			_endRaceDuration = 3.0f;
			
			State = (int)States.ENDRACE;
			
			FollowVehicleBack fvb = GameCamera.Instance.GetComponent<FollowVehicleBack>();
			
			// Moves the camera over 2.5 s and removes its yaw, lateral and roll following for the
			// landing view.
			fvb.StartOffsetInterpolation(new Vector3(0f,1.95f,-5.8f), new Vector3(0.0f,0.35f,0.05f), 2.5f, true);
			
			fvb.yawMultiplier = 0.0f;
			fvb.latOffsetMult = 0.0f;
			fvb.rollMultiplier = 0.0f;
			fvb.keepCenterOfRoad = false;
			fvb.pivotOffset = new Vector3(0.0f,0.0f,0.0f);
		}
	}
	
	protected void OnRampExit(FSMObject self, float time)
	{
	}
	
	#endregion [ RAMP ]
	
	///////////////////////////////////////////////////////////////////////////////
	#region [ DRIFT ]
	
	protected GameObject wallGO;
	protected float wallGOTrackPos;
	/// <summary>
	/// World point on the near face of the wall's box collider: the collider centre minus half its
	/// depth along z.
	/// </summary>
	protected Vector3 wallGOPos;
	protected float brakeTargetSpeed;
	protected bool brakeTargetSpeedReached;
	protected bool brakeEnabled;
	protected bool preparingBrake;
	protected bool tiltEnabled;
	public bool tiltDone;
	public bool brakeControlling;
	public Vector3 brakeTargetPos;
	protected BrakeGameplayResult brakeGameplayResult;
	/// <summary>
	/// Smallest gap to the wall measured after braking began; -1 before any measurement.
	/// </summary>
	public float wallDist;
	protected float wallDistTarget;
	
	public float DriftMeters
	{
		get { return wallDist;}
	}
	
	public float WallGOTrackPos
	{
		get { return wallGOTrackPos; }
	}
	
	protected void OnDriftEnter(FSMObject self, float time)
	{
		cheatEndGood = false;
		cheatEndBad = false;		
		status = GameplayStatus.PLAY;
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		_stateEnterTimer = stm;
		startRaceTime = stm;
		
		LevelRoot.Instance.BroadcastMessage("OnStartRace", SendMessageOptions.DontRequireReceiver);
				
		HotRodInterface.Instance.OnStartRace();
		
		wallGO = LevelRoot.Instance.transform.FindChild("DRIFT").GetChild(0).gameObject;
		wallGOTrackPos = wallGO.GetComponent<VehicleTrackData>().TrackPosition;
		// The wall is the first child of DRIFT; its collider gives the face that the distance is
		// measured from.
		wallGOPos = wallGO.transform.position + wallGO.GetComponent<BoxCollider>().center - new Vector3(0f, 0f, wallGO.GetComponent<BoxCollider>().size.z * 0.5f);
		
		brakeEnabled = false;
		preparingBrake = false;
		tiltEnabled = false;
		tiltDone = false;
		// Speed the player must exceed (compared in km/h) before the braking sequence arms: 60% of
		// MaxSpeedReachable, e.g. 200 gives 120.
		brakeTargetSpeed = playerRef.GetComponent<VehicleController>().MaxSpeedReachable*0.6f;
		brakeTargetSpeedReached = false;
		brakeGameplayResult = BrakeGameplayResult.NONE;
		wallDist = -1f;
		
		FiniteStateMachine cameraFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		cameraFSM.State = 3; // FollowVehicleBackSlide
		
		brakeControlling = false;
		
		startEvaluationTime = -1f;
		
		rewHalfTime = -1f;
	}
	
	protected void OnDriftExec(FSMObject self, float time)
	{
		UpdateStartEvaluation(time);
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		gameplayTime = stm - startRaceTime;
		SaveSpeedMax();
		
		// The run ends past the drift finish marker, or once braking has begun and the car no
		// longer moves forward in world z.
		bool forceEndFlag = playerTrackData.TrackPosition > driftFinishTrackPos || (tiltDone && playerRef.rigidbody.velocity.z <= 0);
		
		if(status == GameplayStatus.PLAY)
		{
			// The sequence advances one step per frame through the else-if chain: reach the target
			// speed, move the car to lane -0.2 at 110 units before the wall, prepare braking and
			// move to lane -0.05 at 40 units before it, then enable tilt on one frame and start
			// braking on the next.
			if(!brakeTargetSpeedReached)
			{
				if(vehiclePhysics.Speed * VehicleUtils.ToKmh > brakeTargetSpeed)
				{
					brakeTargetSpeedReached = true;
				}
			}
			else if(!brakeEnabled)
			{
				if(!preparingBrake && playerTrackData.TrackPosition > wallGOTrackPos - 110f)
				{
					playerRef.GetComponent<VehicleController>().roadTrasversal = -0.2f;
					preparingBrake = true;
				}
				if(playerTrackData.TrackPosition > wallGOTrackPos - 40f)
				{
					playerRef.SendMessage("OnPrepareBrakingGameplay");
					brakeEnabled = true;
					
					playerRef.GetComponent<VehicleController>().roadTrasversal = -0.05f;
					
					if(GameCore.Instance._tutorialSpecialDrift)
					{
						HotRodInterface.Instance.TutorialSpecialDrift();
					}
					else
					{
						HotRodInterface.Instance.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Big, Localizations.Instance.getString("dose_accelerator"), HotRodInterface.Flyier.FlyerColors.White, HotRodInterface.Flyier.FlyerPosition.High));
					}
						
					HotRodInterface.Instance.SetCountersVisibility(true);
				}
			}
			else if(!tiltEnabled)
			{
				tiltEnabled = true;
			}
			else if(!tiltDone)
			{
				// Braking start: nitro and gear-up are disabled, the camera is clamped 1 unit
				// before the wall, and OnStartBrakingGameplay is broadcast across the car.
				tiltDone = true;
				
				HotRodInterface.Instance.DisableNitro();
				HotRodInterface.Instance.DisableGearUp();
				
				FollowVehicleBack fvb = GameCamera.Instance.GetComponent<FollowVehicleBack>();
				fvb.keepCenterOfRoad = false;
				fvb.tokenOrientation = false;
				fvb.maxPosZ = wallGOPos.z - 1f;
				fvb.yawMultiplier = -1f;
				
				playerRef.transform.parent.BroadcastMessage("OnStartBrakingGameplay");
				
				HotRodInterface.Instance.AccVisibility = true;
				
				HotRodInterface.Instance.SetCountersVisibility(true);
				HotRodInterface.Instance.UpdateCounterDone(0.0f);
			}
		}
	
		if(tiltDone && status == GameplayStatus.PLAY)
		{
			float coeff = 0f;
			// The front of the car is taken as the world max z of its box collider bounds, and the
			// gap is projected on the wall's forward axis.
			coeff = playerRef.rigidbody.transform.GetComponent<BoxCollider>().bounds.max.z;
			Vector3 playerPnt = wallGOPos - new Vector3(0f, 0f, coeff);
			playerPnt.y = 0f;
			float dist = Vector3.Dot(wallGO.transform.forward, playerPnt);
			// Only smaller distances are kept, so the score reflects the closest approach.
			if(wallDist < 0f || wallDist > dist)
			{
				wallDist = dist;
			}
			// Shown with two decimals by flooring, e.g. 1.237 shows 1.23. It turns green once
			// within the target.
			HotRodInterface.Instance.UpdateCounterDone(Mathf.FloorToInt(wallDist * 100f) * 0.01f);
			if(wallDistTarget > 0f && wallDist <= wallDistTarget)
			{
				HotRodInterface.Instance.UpdateCounterDoneColor(new Color(0,1,0));
			}
			else
			{
				HotRodInterface.Instance.UpdateCounterDoneColor(new Color(1,1,1));
			}
		}
		
		bool endFireFlag = false;
		
		if(status == GameplayStatus.PLAY)
		{
			// Outcome order: a wall collision loses first, then reaching the finish line below the
			// target speed, then a normal end checked against the limits.
			if(brakeGameplayResult == BrakeGameplayResult.WALLCOLLISION)
			{
				HotRodInterface.Instance.SetCountersVisibility(false);
				status = GameplayStatus.ENDBAD;
				gameOverType = GameOverType.WALL;
				endFireFlag = true;
			}
			else if(playerTrackData.TrackPosition > finishTrackPos && !brakeTargetSpeedReached)
			{
				// Reaching finishTrackPos without ever exceeding the target speed gives TOOSLOW.
				brakeGameplayResult = BrakeGameplayResult.BADSPEED;
				gameOverType = GameOverType.TOOSLOW;
				status = GameplayStatus.ENDBAD;
				endFireFlag = true;
				HotRodInterface.Instance.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Generic, Localizations.Instance.getString("too_slow"), HotRodInterface.Flyier.FlyerColors.Red, HotRodInterface.Flyier.FlyerPosition.Center));
			}
			else if(forceEndFlag)
			{
				// When the proposal has a time limit, only the time is checked; the wall-distance
				// target applies when there is no limit.
				status = GameplayStatus.ENDGOOD;
				endFireFlag = true;					
				if(!cheatEndGood)
				{
					Classes.ProposalManager propManager = GameCore.Instance.proposalManager;
					Classes.Proposal proposal = propManager.GetProposalById(propManager.GetProposalId());

					if(proposal.proposalObjective.timeLimit[proposal.n_current] > 0)
					{
						if(gameplayTime > proposal.proposalObjective.timeLimit[proposal.n_current])
						{
							status = GameplayStatus.ENDBAD;
							gameOverType = GameOverType.TIMELIMIT;
						}
					}
					else if(wallDistTarget > 0f && wallDist > wallDistTarget)
					{
						// Ending farther from the wall than the target loses with
						// TARGET_NOT_REACHED.
						HotRodInterface.Instance.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Generic, Localizations.Instance.getString("too_far"), HotRodInterface.Flyier.FlyerColors.Red, HotRodInterface.Flyier.FlyerPosition.Center));
						status = GameplayStatus.ENDBAD;
						gameOverType = GameOverType.TARGET_NOT_REACHED;
					}
				}	
			}
		}
			
		if(status == GameplayStatus.PLAY)
		{			
			if(cheatEndGood)
			{
				status = GameplayStatus.ENDGOOD;
				endFireFlag = true;
			}
			else if(cheatEndBad)
			{
				status = GameplayStatus.ENDBAD;
				endFireFlag = true;
			}
		}
		
		if(endFireFlag)
		{
			FiniteStateMachine cameraFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
			_endRaceDuration = 2.5f;
	
			State = (int)States.ENDRACE;
			// The end view is a fixed camera rising 3 units over 6 s, with a 4 s blend of the time
			// multiplier toward 1.
			GameCamera.Instance.GetComponent<FixedCam>().SetFixedMovement(new Vector3(0f,3f,0f), 6f);
			cameraFSM.State = 7; // FixedCam
			StartRallenty(1.0f, 4.0f);
		}
	}
	
	protected void OnDriftExit(FSMObject self, float time)
	{
		// Restores the follow camera's road centring, orientation and yaw, and puts the player
		// back at lane 0.
		FollowVehicleBack fvb = GameCamera.Instance.GetComponent<FollowVehicleBack>();
		fvb.keepCenterOfRoad = true;
		fvb.tokenOrientation = true;
		fvb.yawMultiplier = 0f;
		playerRef.GetComponent<VehicleController>().roadTrasversal = 0.0f;
	}
	
	public float DriftControlEvaluation()
	{
		// Scores the closest wall distance on a win: under 1 gives 1, then each metre band loses
		// 0.2 with a linear part inside the band, e.g. 2.5 gives 0.65 and 4.5 gives 0.25. A loss,
		// or 5 or more, gives 0.
		float e = 0f;
		if(status == GameplayStatus.ENDGOOD)
		{
			if(wallDist < 1f)
			{
				e = 1f;
			}
			else if(wallDist < 2f)
			{
				e = 0.8f + 0.1f * (1f - (wallDist - 1f));
			}
			else if(wallDist < 3f)
			{
				e = 0.6f + 0.1f * (1f - (wallDist - 2f));
			}
			else if(wallDist < 4f)
			{
				e = 0.4f + 0.1f * (1f - (wallDist - 3f));
			}
			else if(wallDist < 5f)
			{
				e = 0.2f + 0.1f * (1f - (wallDist - 4f));
			}
		}
		return e;
	}
	
	public void OnWallCollision()
	{
		// Only a first hit while playing counts. It records the collision for OnDriftExec, applies
		// 10 damage, releases the rigidbody constraints and pushes up at a point 1 unit to the
		// car's left to tip it.
		if(status == GameplayStatus.PLAY)
		{
			brakeGameplayResult = BrakeGameplayResult.WALLCOLLISION;

			GameCore.DamageMsg dm = new GameCore.DamageMsg(10f);
			playerRef.transform.parent.BroadcastMessage("ApplyDamage", dm);
			
			playerRef.rigidbody.constraints = UnityEngine.RigidbodyConstraints.None;
			playerRef.rigidbody.AddForceAtPosition(Vector3.up * 200f, playerRef.rigidbody.transform.TransformPoint(new Vector3(-1f, 0f, 0f)));
			HotRodInterface.Instance.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Generic, Localizations.Instance.getString("wall_hit"), HotRodInterface.Flyier.FlyerColors.Red, HotRodInterface.Flyier.FlyerPosition.Center));
		}
	}
	
	#endregion [ DRIFT ]
	
	#region [ BONUS ]
	
	protected int bonusTarget;
	protected float bonusTime;
	protected int bonusCount;
	protected int bonusTaken;
	
	public void OnBonus()
	{
		// Bonuses picked up after the run has ended are not counted.
		if(status == GameplayStatus.PLAY)
		{
			bonusTaken++;
			HotRodInterface.Instance.UpdateCounterDone(bonusTaken);
			
		}
	}
	
	protected void OnBonusEnter(FSMObject self, float time)
	{
		cheatEndGood = false;
		cheatEndBad = false;
		status = GameplayStatus.PLAY;
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		_stateEnterTimer = stm;
		startRaceTime = stm;
		
		LevelRoot.Instance.BroadcastMessage("OnStartRace", SendMessageOptions.DontRequireReceiver);
				
		HotRodInterface.Instance.OnStartRace();
		
		GameCamera.Instance.GetComponent<FinishCam>().SetFinishCamTrackPos(finishTrackPos);
		
		FiniteStateMachine camFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		camFSM.State = 3; // FollowVehicleBackSlide
		
		startEvaluationTime = stm;
		timesUpTime = -1f;
		timesUpShowed = false;
		
		rewHalfTime = -1f;
	}
	
	protected void OnBonusExec(FSMObject self, float time)
	{
		UpdateStartEvaluation(time);
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		gameplayTime = stm - startRaceTime;
		SaveHalfTime();
		SaveSpeedMax();
		
		bool forceEndFlag = false;
		
		// Running out of time marks ENDBAD with TIMESUP, but the run continues to the finish line.
		float remainingTime = bonusTime - gameplayTime;
		if(remainingTime < 0f)
		{
			remainingTime = 0f;
			if(!timesUpShowed)
			{
				if(status == GameplayStatus.PLAY)
				{
					status = GameplayStatus.ENDBAD;
					gameOverType = GameOverType.TIMESUP;
				}
				
				timesUpShowed = true;
				timesUpTime = time;
				
				HotRodInterface.Instance.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Big, Localizations.Instance.getString("time_up"), HotRodInterface.Flyier.FlyerColors.Red, HotRodInterface.Flyier.FlyerPosition.High));
			}	
		}
		
		if(playerTrackData.TrackPosition > finishTrackPos)
		{
			forceEndFlag = true;
			if(status == GameplayStatus.PLAY)
			{
				// At the finish, the player wins with at least bonusTarget pickups; a time limit
				// that was exceeded still turns it into a loss.
				if(bonusTaken >= bonusTarget)
				{
					status = GameplayStatus.ENDGOOD;
				}
				else
				{
					status = GameplayStatus.ENDBAD;
					gameOverType = GameOverType.TARGET_NOT_REACHED;
				}
				
				if(!cheatEndGood)
				{
					Classes.ProposalManager propManager = GameCore.Instance.proposalManager;
					Classes.Proposal proposal = propManager.GetProposalById(propManager.GetProposalId());
					if(proposal.proposalObjective.timeLimit[proposal.n_current] > 0)
					{
						if(gameplayTime > proposal.proposalObjective.timeLimit[proposal.n_current])
						{
							status = GameplayStatus.ENDBAD;
							gameOverType = GameOverType.TIMELIMIT;
						}
					}
				}
			}
		}
		
		HotRodInterface.Instance.UpdateTime(remainingTime);
		
		if(status == GameplayStatus.PLAY)
		{
			if(cheatEndGood)
			{
				status = GameplayStatus.ENDGOOD;
				forceEndFlag = true;
			}
			else if(cheatEndBad)
			{
				status = GameplayStatus.ENDBAD;
				forceEndFlag = true;
			}
		}
		
		FiniteStateMachine cameraFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		// Near the finish or at the end, a follow camera changes to the finish camera.
		if(forceEndFlag || playerTrackData.TrackPosition > finishTrackPos - 15f)
		{
			if(cameraFSM.State == 1 || cameraFSM.State == 3) // followVehicle
			{
				cameraFSM.State = 2; // finishcam
			}
		}
		
		if(forceEndFlag)
		{
			_endRaceDuration = 4.0f;
			
			State = (int)States.ENDRACE;
		}
	}
	
	protected void OnBonusExit(FSMObject self, float time)
	{
	}
	
	#endregion [ BONUS ]
	
	///////////////////////////////////////////////////////////////////////////
	#region [ TWOWHEELS ]
	
	protected TwoWheelsRampEvents twoWheelController;
	protected bool twoWheelStarted;
	protected float twoWheelsTargetMeters;
	protected float twoWheelsDist;
	
	public float TwoWheelsDist
	{
		get { return twoWheelsDist;}
	}

	protected void OnTwoWheelsEnter(FSMObject self, float time)
	{
		// Unlike the other modes, this enter handler leaves the cheat flags as they are.
		status = GameplayStatus.PLAY;
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		_stateEnterTimer = stm;
		startRaceTime = stm;
		
		LevelRoot.Instance.BroadcastMessage("OnStartRace", SendMessageOptions.DontRequireReceiver);
				
		HotRodInterface.Instance.OnStartRace();
		
		GameCamera.Instance.GetComponent<FinishCam>().SetFinishCamTrackPos(finishTrackPos);
		
		FiniteStateMachine camFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		camFSM.State = 3; // FollowVehicleBackSlide
		
		twoWheelController = playerRef.GetComponent<TwoWheelsRampEvents>();
		twoWheelStarted = false;
		
		rewHalfTime = -1f;
		twoWheelsDist = 0f;
		
		startEvaluationTime = stm;
		
		FollowVehicleBack fvb = GameCamera.Instance.GetComponent<FollowVehicleBack>();
		fvb.StartOffsetInterpolation(new Vector3(0.0f, 1.1f, -5.0f), new Vector3(0.0f, 0.5f, 0.5f), 2f, true);
	}
	
	protected void OnTwoWheelsExec(FSMObject self, float time)
	{
		UpdateStartEvaluation(time);
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		gameplayTime = stm - startRaceTime;
		SaveHalfTime();
		SaveSpeedMax();
		
		bool forceEndFlag = false;

		if(playerTrackData.TrackPosition > finishTrackPos || cheatEndGood)
		{
			forceEndFlag = true;
		}
		
		// Counting starts on the first frame the car is on two wheels; the run ends as soon as it
		// drops back, or at the finish line.
		if(!twoWheelStarted)
		{
			if(twoWheelController.IsTwoWheelsOn())
			{
				twoWheelStarted = true;
				HotRodInterface.Instance.UpdateCounterDone(0f);
			}
		}
		else
		{
			if(!twoWheelController.IsTwoWheelsOn())
			{
				forceEndFlag = true;
			}
			else
			{
				// The distance is floored to whole units, e.g. 287.9 becomes 287, before the
				// target check.
				twoWheelsDist = Mathf.FloorToInt(twoWheelController.GetTwoWheelsDist());
				HotRodInterface.Instance.UpdateCounterDone(twoWheelsDist);
			}
		}
		
		if(forceEndFlag)
		{
			_endRaceDuration = 4.0f;
			
			FiniteStateMachine cameraFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
			
			// A loss needs both twoWheelsGood and twoWheelsOn false and no good-end cheat; the
			// camera then eases to a low rear view over 3 s.
			if(!twoWheelController.twoWheelsGood && !twoWheelController.twoWheelsOn && !cheatEndGood)
			{
				status = GameplayStatus.ENDBAD;
				
				FollowVehicleBack fvb = GameCamera.Instance.GetComponent<FollowVehicleBack>();
				fvb.StartOffsetInterpolation(new Vector3(0.0f, 1f, -5.5f), new Vector3(0f, 0.5f, 0.1f), 3f, true);
				fvb.yawMultiplier = 0f;
				fvb.latOffsetMult = 0f;
				fvb.rollMultiplier = 0f;
				fvb.keepCenterOfRoad = false;
				fvb.pivotOffset = new Vector3(0.0f,0.0f,0.0f);
			}
			else
			{
				status = GameplayStatus.ENDGOOD;
				
				if(!cheatEndGood)
				{
					Classes.ProposalManager propManager = GameCore.Instance.proposalManager;
					Classes.Proposal proposal = propManager.GetProposalById(propManager.GetProposalId());
					
					if(proposal.proposalObjective.timeLimit[proposal.n_current] > 0)
					{
						if(gameplayTime > proposal.proposalObjective.timeLimit[proposal.n_current])
						{
							status = GameplayStatus.ENDBAD;
							gameOverType = GameOverType.TIMELIMIT;
						}
					}
					else if(twoWheelsTargetMeters > 0f && twoWheelsDist < twoWheelsTargetMeters)
					{
						status = GameplayStatus.ENDBAD;
						gameOverType = GameOverType.TARGET_NOT_REACHED;
					}
				}
				
				// A good end near the finish uses the finish camera; elsewhere the follow camera
				// drifts slowly to a side offset.
				if(playerTrackData.TrackPosition > finishTrackPos-15f)
				{
					cameraFSM.State = 2; // finish cam
				}
				else
				{
					GameCamera.Instance.GetComponent<FollowVehicleBack>().StartOffsetInterpolation(new Vector3(-3.0f, 1.0f, -5.75f), new Vector3(0.0f, 0.35f, 0.05f), 50f, false);
				}
			}
			
			State = (int)States.ENDRACE;
		}
	}
	
	protected void OnTwoWheelsExit(FSMObject self, float time)
	{
	}
	
	#endregion [ TWOWHEELS ]
	
	///////////////////////////////////////////////////////////////////////////
	#region [ BURNOUT ]
	
	public bool burnOutOn;
	protected bool burnOutStarted;
	protected bool burnOutEnded;
	public float burnOutTargetValue;
	protected float burnOutTargetValueTo;
	protected int burnOutRotationCount;
	protected BurnOutController burnOutController;
	
	public void OnStartBurnOut()
	{
		// Called when the burnout begins. The clock starts here rather than at state entry, and
		// prevAngle is set to 1000 so the first angle sample counts no rotation.
		burnOutOn = true;
		burnOutStarted = true;
		burnOutEnded = false;
		
		startRaceTime = TimeManager.Instance.MasterSource.TotalTime;
		
		burnOutRotationCount = 0;
		
		// 1000 is above any signed yaw (±180), so it marks that no previous sample exists.
		prevAngle = 1000f;
		
		HotRodInterface.Instance.OnStartBurnOut();
	}
	
	public void OnEndBurnOut()
	{
		burnOutOn = false;
		burnOutEnded = true;
		
		HotRodInterface.Instance.OnEndBurnOut();
	}
	
	protected void OnBurnOutEnter(FSMObject self, float time)
	{
		// The clock stays at -1 until OnStartBurnOut runs, and nothing below advances until then.
		status = GameplayStatus.PLAY;
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		_stateEnterTimer = stm;
		startRaceTime = -1f;
		
		LevelRoot.Instance.BroadcastMessage("OnStartRace", SendMessageOptions.DontRequireReceiver);
				
		HotRodInterface.Instance.OnStartRace();
		
		GameCamera.Instance.GetComponent<FinishCam>().SetFinishCamTrackPos(finishTrackPos);
		
		FiniteStateMachine camFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		camFSM.State = 3; // FollowVehicleBackSlide
		
		GameCamera.Instance.GetComponent<FollowVehicleBack>().SetSourceOffsetPlus(new Vector3(0f,2.0f,-6.0f),0.1f);
		
		burnOutTargetValue = 0f;
		burnOutTargetValueTo = 0f;
		burnOutTargetTimer = stm;
		
		burnOutRotationCount = 0;
		
		burnOutOn = false;
		burnOutStarted = false;
		
		burnOutController = playerRef.GetComponent<BurnOutController>();
	}
	
	protected float burnOutTargetTimer = -1f;
	protected float prevAngle = -1000f;
	
	protected void OnBurnOutExec(FSMObject self, float time)
	{
		float dt = TimeManager.Instance.MasterSource.DeltaTime;
		float stm = time;
		
		if(burnOutStarted && burnOutOn)
		{
			// Difficulty ramps from 0 at 5 s into the burnout to 1 at 25 s, e.g. 15 s gives 0.5.
			float progCoeff = Mathf.Clamp((time - startRaceTime - 5f)*0.05f, 0f, 1f);
			
			// About once per second a new target value from 0 to 100 is chosen for the player to
			// follow.
			if((time - burnOutTargetTimer) > 1.0f)
			{
				// Random.Range(0, 100) with ints returns 0 to 99, so above 80 means 19 chances in
				// 100 of a fully random target.
				if(UnityEngine.Random.Range(0, 100) > 80)
				{
					burnOutTargetValueTo = UnityEngine.Random.Range(10f, 100f);
				}
				else
				{
					// Otherwise the target is pushed away from the current input: above 75 goes to
					// 15–50, below 50 goes to 70–100, and 50–75 goes to 0–30.
					if(burnOutController.BurnOutInput > 75f)
					{
						burnOutTargetValueTo = UnityEngine.Random.Range(15f, 50f);
					}
					else if( burnOutController.BurnOutInput < 25f )
					{
						burnOutTargetValueTo = UnityEngine.Random.Range(70f, 100f);
					}
					else if( burnOutController.BurnOutInput < 50f )
					{
						burnOutTargetValueTo = UnityEngine.Random.Range(70f, 100f);
					}
					else
					{
						burnOutTargetValueTo = UnityEngine.Random.Range(0f, 30f);
					}
				}
				burnOutTargetValueTo = Mathf.Clamp(burnOutTargetValueTo, 0f, 100f);
				
				// Moving the timer back by up to 0.8 × difficulty makes the next change come
				// sooner as difficulty grows.
				burnOutTargetTimer = time - UnityEngine.Random.Range(0f, 0.8f)*progCoeff;
			}
			
			// The shown value closes a fraction dt × (1 + 2 × difficulty) of the gap each frame,
			// e.g. dt 0.02 at difficulty 0.5 closes 4%.
			burnOutTargetValue = burnOutTargetValue + (burnOutTargetValueTo - burnOutTargetValue) * dt * (1f+2f*progCoeff);
			
			// Signed yaw of the car against world forward, negative when the cross product points
			// up.
			float angle = Vector3.Angle(playerRef.transform.forward, Vector3.forward);
			if(Vector3.Cross(playerRef.transform.forward, Vector3.forward).y > 0f)
			{
				angle = -angle;
			}
			
			// A rotation is counted each time the signed angle crosses from zero or below to above
			// zero.
			if(prevAngle < 1000f)
			{
				if(prevAngle <= 0f && angle > 0f)
				{
					burnOutRotationCount++;
				}
			}
			prevAngle = angle;
		}
		
		if(burnOutStarted)
		{
			// The run ends when OnEndBurnOut fires, and it is always a win.
			gameplayTime = stm - startRaceTime;
			
			bool forceEndFlag = false;
			
			if(burnOutEnded)
			{
				forceEndFlag = true;
			}
			
			if(forceEndFlag)
			{
				_endRaceDuration = 4.0f;
				status = GameplayStatus.ENDGOOD;
				State = (int)States.ENDRACE;
			}
		}
	}
	
	protected void OnBurnOutExit(FSMObject self, float time)
	{
		// Clears the camera source offset that the enter handler added.
		GameCamera.Instance.GetComponent<FollowVehicleBack>().SetSourceOffsetPlus(new Vector3(0f,0f,0f),0.5f);
	}
	
	#endregion [ BURNOUT ]
	
	///////////////////////////////////////////////////////////////////////////
	#region [ FIRERAMP ]
	
	protected GameObject fireRingStructureGO;
	protected GameObject fireRingGO;
	public float fireRingWantedPlayerVel;
	
	protected float fireRingTrackPos;
	
	protected Quaternion fireRingStartQ;
	protected Quaternion fireRingQ;
	protected float fireRingQTimer;
	
	protected Vector3 fireRingStartLocalP;
	protected Vector3 fireRingLocalP;
	protected float fireRingLocalPTimer;
	
	public bool IsPosInsideRing(Vector3 pos)
	{
		// The point is moved into the ring's local space and flattened to the ring plane, then
		// tested against a 2.2 by 1.8 half-size box, e.g. (1.5, 1.9) is outside because 1.9
		// exceeds 1.8.
		Vector3 playerPoint = fireRingGO.transform.InverseTransformPoint(pos);
		playerPoint.z = 0f;
		
		float fireRingW2 = 2.2f;
		float fireRingH2 = 1.8f;
		
		float dx = Mathf.Abs(Vector3.Dot(fireRingGO.transform.right, playerPoint));
		float dy = Mathf.Abs(Vector3.Dot(fireRingGO.transform.up, playerPoint));
			
		if(dx <= fireRingW2 && dy <= fireRingH2)
			return true;
			
		return false;
	}
	
	protected void OnFireRampEnter(FSMObject self, float time)
	{
		cheatEndGood = false;
		cheatEndBad = false;
		status = GameplayStatus.PLAY;
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		_stateEnterTimer = stm;
		startRaceTime = stm;
		
		fireRingStructureGO = LevelRoot.Instance.transform.FindChild("FIRERAMP").GetChild(0).gameObject;
		fireRingGO = fireRingStructureGO.transform.GetChild(0).GetChild(1).gameObject;
		
		fireRingQTimer = stm;
		float dang = UnityEngine.Random.Range(-45f, 45f);
		if(System.Math.Abs(dang) < 8f)
		{
			dang = Mathf.Sign(dang) + 8f;
		}
		fireRingQ = DALTETECQuaternion.AngleAxis(dang, fireRingGO.transform.forward);
		fireRingStartQ = fireRingGO.transform.rotation;
		
		fireRingWantedPlayerVel = 160;
		// The ring structure is moved to z = 160 × 0.739 = 118.24 in local space, keeping its
		// height.
		fireRingLocalP = new Vector3(0f, fireRingStructureGO.transform.position.y, fireRingWantedPlayerVel*0.739f);
		fireRingStartLocalP = fireRingStructureGO.transform.localPosition;
		fireRingLocalPTimer = stm;
		
		LevelRoot.Instance.BroadcastMessage("OnStartRace", SendMessageOptions.DontRequireReceiver);
				
		HotRodInterface.Instance.OnStartRace();
		
		FiniteStateMachine camFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		camFSM.State = 3; // FollowVehicleBackSlide
		
		rewHalfTime = -1f;
		ringControlEvaluation = 0;
	}
	
	protected void OnFireRampExec(FSMObject self, float time)
	{
		fireRingTrackPos = fireRingStructureGO.GetComponent<VehicleTrackData>().TrackPosition;
						
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		// The ring's tilt and the structure's move both blend from state entry to their targets
		// over 1 s.
		float newAngT = (stm - fireRingQTimer) / 1f;
		if(newAngT > 1f)
		{
			newAngT = 1f;
		}
		fireRingGO.transform.rotation = DALTETECQuaternion.Slerp(fireRingStartQ, fireRingQ, newAngT);
		
		float newLPT = (stm - fireRingLocalPTimer) / 1f;
		if(newLPT > 1f)
		{
			newLPT = 1f;
		}
		fireRingStructureGO.transform.localPosition = Vector3.Slerp(fireRingStartLocalP, fireRingLocalP, newLPT);
		
		gameplayTime = stm - startRaceTime;
		SaveHalfTime();
		SaveSpeedMax();
		
		bool forceEndFlag = false;
		
		if(status == GameplayStatus.PLAY)
		{
			// When the car reaches the ring's track position, the run ends: a win if the car is
			// inside the ring, a loss otherwise. The pass is also scored by the angle between the
			// ring's up axis and the car's up axis projected on the ring plane.
			if(playerTrackData.TrackPosition >= fireRingTrackPos)
			{
				Vector3 pp = playerRef.transform.position;
				pp.z = fireRingGO.transform.position.z;

				bool isInside = false;
				if(IsPosInsideRing(pp))
				{
					isInside = true;
					
					Vector3 right = Vector3.Cross(Vector3.forward, playerRef.rigidbody.transform.up);
					Vector3 forward = Vector3.Cross(right, Vector3.forward);
					
					Vector3 up0 = fireRingGO.transform.up;
					up0.Normalize();
					forward.Normalize();
					
					float angleDiff = Vector3.Angle(up0, forward);
					
					ringControlEvaluation = 0;
					
					// Angle bands give the control score: under 10° gives 5, 15° 4, 20° 3, 30° 2,
					// 40° 1, else 0, e.g. 17° gives 3.
					if(angleDiff < 10.0f)
					{
						ringControlEvaluation = 5;
					}
					else if(angleDiff < 15.0f)
					{
						ringControlEvaluation = 4;
					}
					else if(angleDiff < 20.0f)
					{
						ringControlEvaluation = 3;
					}
					else if(angleDiff < 30.0f)
					{
						ringControlEvaluation = 2;
					}
					else if(angleDiff < 40.0f)
					{
						ringControlEvaluation = 1;
					}
					else
					{						
						ringControlEvaluation = 0;
					}
				}
				
				if(isInside)
				{
					status = GameplayStatus.ENDGOOD;
				}
				else
				{
					status = GameplayStatus.ENDBAD;
				}
				
				// Any slow motion running at this point blends back to normal over 0.25 s.
				if(RallentyOn)
				{
					StartRallenty(1.0f, 0.25f);
				}
				
				forceEndFlag = true;
			}
			else if(playerRef.GetComponent<FireRampEvents>().Landed)
			{
				// Landing before the ring is reached is a loss.
				status = GameplayStatus.ENDBAD;
				forceEndFlag = true;
			}
			else if(playerRef.GetComponent<FireRampEvents>().RampDone && playerRef.GetComponent<FireRampEvents>().GoodRamp)
			{
				// During a good jump the car is steered toward a point 1.525 above the ring
				// centre, along world x only, since the y and z parts are zeroed.
				Vector3 targetV = fireRingGO.transform.TransformPoint(new Vector3(0f, 1.525f, 0f));
				Vector3 diffV = targetV - playerRef.rigidbody.transform.position;
				
				// Pull strength rises as the gap shrinks: 50 or more units away gives 0, and 25
				// away gives 0.5.
				float coeff = 1f - Mathf.Clamp(diffV.z / 50f, 0f, 1f);
				
				diffV.z = 0f;
				diffV.y = 0f;
				diffV.Normalize();
				
				float dt = TimeManager.Instance.MasterSource.DeltaTime;
				Vector3 forceU = diffV;
				Vector3 forceA = coeff * 200f * dt * diffV;
				playerRef.rigidbody.AddForce(forceA, ForceMode.Force);
				// The sideways velocity is damped by the fraction 1 − 0.5^dt each frame, which
				// halves it per second of master time.
				playerRef.rigidbody.AddForce((-DALTETECVector3.Dot(playerRef.rigidbody.velocity, forceU)) * (1f-DALTETECMath.Pow(0.5f, dt)) * forceU, ForceMode.VelocityChange);
			}
		}
		
		if(status == GameplayStatus.PLAY)
		{			
			if(cheatEndGood)
			{
				status = GameplayStatus.ENDGOOD;
				forceEndFlag = true;
			}
			else if(cheatEndBad)
			{
				status = GameplayStatus.ENDBAD;
				forceEndFlag = true;
			}
		}
		
		if(forceEndFlag)
		{
			// The end camera is aimed 3 units before the ring, at ring height plus 1.5.
			GameCamera.Instance.GetComponent<FinishCam>().SetFinishCamTrackPos(fireRingTrackPos-3f);
			GameCamera.Instance.GetComponent<FinishCam>().SetOffsetY(fireRingGO.transform.position.y+1.5f);
			
			_endRaceDuration = 3.0f;
			
			State = (int)States.ENDRACE;
		}
	}
	
	protected void OnFireRampExit(FSMObject self, float time)
	{
	}
	
	#endregion [ FIRERAMP ]
	
	///////////////////////////////////////////////////////////////////////////
	#region [ TIMEATTACK ]

	protected void OnTimeAttackEnter(FSMObject self, float time)
	{
		cheatEndGood = false;
		cheatEndBad = false;
		status = GameplayStatus.PLAY;
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		_stateEnterTimer = stm;
		startRaceTime = stm;
		
		LevelRoot.Instance.BroadcastMessage("OnStartRace", SendMessageOptions.DontRequireReceiver);
				
		HotRodInterface.Instance.OnStartRace();
		
		GameCamera.Instance.GetComponent<FinishCam>().SetFinishCamTrackPos(finishTrackPos);
		
		FiniteStateMachine camFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		// Uses the configurable race camera like RACE, and schedules the start rating.
		camFSM.State = (int)raceCamState;
		
		startEvaluationTime = stm;
		timesUpTime = -1f;
		timesUpShowed = false;
		
		rewHalfTime = -1f;
	}
	
	protected void OnTimeAttackExec(FSMObject self, float time)
	{
		UpdateStartEvaluation(time);
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		gameplayTime = stm - startRaceTime;
		SaveHalfTime();
		SaveSpeedMax();
		
		bool forceEndFlag = false;
				
		// The remaining time is shown and checked only while playing; running out marks TIMESUP,
		// but the run continues to the finish line.
		if(status == GameplayStatus.PLAY)
		{
			float remainingTime = timeAttackTime - gameplayTime;
			if(remainingTime < 0f)
			{
				remainingTime = 0f;
				if(!timesUpShowed)
				{
					if(status == GameplayStatus.PLAY)
					{
						status = GameplayStatus.ENDBAD;
						gameOverType = GameOverType.TIMESUP;
					}
					
					timesUpShowed = true;
					timesUpTime = time;
					
					HotRodInterface.Instance.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Big, Localizations.Instance.getString("time_up"), HotRodInterface.Flyier.FlyerColors.Red, HotRodInterface.Flyier.FlyerPosition.High));
				}	
			}
			
			HotRodInterface.Instance.UpdateTime(remainingTime);
		}
		
		// Crossing the finish while playing is a win unless the proposal's time limit was
		// exceeded.
		if(playerTrackData.TrackPosition > finishTrackPos)
		{
			forceEndFlag = true;
			if(status == GameplayStatus.PLAY)
			{
				status = GameplayStatus.ENDGOOD;
				
				if(!cheatEndGood)
				{
					Classes.ProposalManager propManager = GameCore.Instance.proposalManager;
					Classes.Proposal proposal = propManager.GetProposalById(propManager.GetProposalId());
					
					if(proposal.proposalObjective.timeLimit[proposal.n_current] > 0)
					{
						if(gameplayTime > proposal.proposalObjective.timeLimit[proposal.n_current])
						{
							status = GameplayStatus.ENDBAD;
							gameOverType = GameOverType.TIMELIMIT;
						}
					}
				}
			}
		}
		
		FiniteStateMachine cameraFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		
		if(status == GameplayStatus.PLAY)
		{
			if(cheatEndGood)
			{
				status = GameplayStatus.ENDGOOD;
				forceEndFlag = true;
			}
			else if(cheatEndBad)
			{
				status = GameplayStatus.ENDBAD;
				forceEndFlag = true;
			}
		}
		
		// A win switches to the finish camera; a loss moves the follow camera to a side view over
		// 5 s.
		if(forceEndFlag)
		{
			_endRaceDuration = 3.0f;
			
			State = (int)States.ENDRACE;
			if(status == GameplayStatus.ENDGOOD)
			{
				if(cameraFSM.State == 1 || cameraFSM.State == 3) // FollowVehicleBack || FollowVehicleBackSlide
				{
					cameraFSM.State = 2; // FinishCam
				}
			}
			else
			{
				GameCamera.Instance.GetComponent<FollowVehicleBack>().StartOffsetInterpolation(new Vector3(4f,1f,-1f), new Vector3(0f, 0.5f, 0.1f), 5f, false);
			}
		}
	}
	
	protected void OnTimeAttackExit(FSMObject self, float time)
	{
		TimeManager.Instance.MasterSource.TimeMultiplier = 1.0f;
	}
	
	#endregion [ TIMEATTACK ]
	
	///////////////////////////////////////////////////////////////////////////
	#region [ HAYBALE ]
	
	public void ExplosiveObjectHitted(GameObject gameObject)
	{
		// Only objects whose name starts with "obstacle_hay_bale" count, and only while the
		// machine is in HAYBALE.
		if(State == (int)States.HAYBALE && gameObject.name.StartsWith("obstacle_hay_bale"))
		{
			
			hayBalesTaken++;
			HotRodInterface.Instance.UpdateCounterDone(hayBalesTaken);
		}
	}

	protected void OnHayBaleEnter(FSMObject self, float time)
	{
		cheatEndGood = false;
		cheatEndBad = false;
		status = GameplayStatus.PLAY;
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		_stateEnterTimer = stm;
		startRaceTime = stm;
		
		LevelRoot.Instance.BroadcastMessage("OnStartRace", SendMessageOptions.DontRequireReceiver);
				
		HotRodInterface.Instance.OnStartRace();
		
		GameCamera.Instance.GetComponent<FinishCam>().SetFinishCamTrackPos(finishTrackPos);
		
		FiniteStateMachine camFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		camFSM.State = 3; // FollowVehicleBackSlide
		
		startEvaluationTime = stm;
		timesUpTime = -1f;
		timesUpShowed = false;
		
		// Builds the bale list from the chosen "Crash" group and sorts it by track position, so
		// currentCrashId moves along the track in order.
		crashGoList = new List<GameObject>();
		{
			GameObject goRoot = hayBaleGo.gameObject;
			int childrenCount = goRoot.transform.GetChildCount();
			
			for(int i=0;i<childrenCount;++i)
			{
				Transform childTransform = goRoot.transform.GetChild(i);
				GameObject childGO = childTransform.gameObject;
				
				childGO.GetComponent<VehicleTrackData>().ForceUpdate();
				
				crashGoList.Add(childGO);
			}
		}
		
		crashGoList.Sort(SortByTrackPos);
		
		currentCrashId = 0;
		
		rewHalfTime = -1f;
	}
	
	protected void OnHayBaleExec(FSMObject self, float time)
	{
		UpdateStartEvaluation(time);
		
		float stm = TimeManager.Instance.MasterSource.TotalTime;
		
		gameplayTime = stm - startRaceTime;
		SaveHalfTime();
		SaveSpeedMax();
		
		if(status == GameplayStatus.PLAY)
		{
			if(currentCrashId < crashGoList.Count)
			{
	
				float nextPinPos = crashGoList[currentCrashId].GetComponent<VehicleTrackData>().TrackPosition;
				// A bale counts as passed 3 units after its position; a passed bale that has not
				// exploded shows the missed flyer.
				if(playerTrackData.TrackPosition > nextPinPos + 3f)
				{
					if(!crashGoList[currentCrashId].GetComponent<ExplosiveObject>().Exploded)
					{
						HotRodInterface.Instance.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Generic, Localizations.Instance.getString("box_missed"), HotRodInterface.Flyier.FlyerColors.Red, HotRodInterface.Flyier.FlyerPosition.Center));
						GameSounds.Instance.PlaySlalomKo();		
					}					
						
					currentCrashId++;
				}
			}
		}
		
		bool forceEndFlag = false;
		
		float remainingTime = haybaleTime - gameplayTime;
		if(remainingTime < 0f)
		{
			remainingTime = 0f;
			if(!timesUpShowed)
			{
				if(status == GameplayStatus.PLAY)
				{
					status = GameplayStatus.ENDBAD;
					gameOverType = GameOverType.TIMESUP;
				}
				
				timesUpShowed = true;
				timesUpTime = time;
				
				HotRodInterface.Instance.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Big, Localizations.Instance.getString("time_up"), HotRodInterface.Flyier.FlyerColors.Red, HotRodInterface.Flyier.FlyerPosition.High));
			}	
		}
		
		if(playerTrackData.TrackPosition > finishTrackPos)
		{
			forceEndFlag = true;
			if(status == GameplayStatus.PLAY)
			{
				// At the finish, the player wins with at least hayBalesTarget bales hit; a time
				// limit that was exceeded still turns it into a loss.
				if(hayBalesTaken >= hayBalesTarget)
				{
					status = GameplayStatus.ENDGOOD;
				}
				else
				{
					status = GameplayStatus.ENDBAD;
					gameOverType = GameOverType.TARGET_NOT_REACHED;
				}
				
				if(!cheatEndGood)
				{
					Classes.ProposalManager propManager = GameCore.Instance.proposalManager;
					Classes.Proposal proposal = propManager.GetProposalById(propManager.GetProposalId());
					if(proposal.proposalObjective.timeLimit[proposal.n_current] > 0)
					{
						if(gameplayTime > proposal.proposalObjective.timeLimit[proposal.n_current])
						{
							status = GameplayStatus.ENDBAD;
							gameOverType = GameOverType.TIMELIMIT;
						}
					}
				}
			}
		}
		
		HotRodInterface.Instance.UpdateTime(remainingTime);
				
		if(status == GameplayStatus.PLAY)
		{
			if(cheatEndGood)
			{
				status = GameplayStatus.ENDGOOD;
				forceEndFlag = true;
			}
			else if(cheatEndBad)
			{
				status = GameplayStatus.ENDBAD;
				forceEndFlag = true;
			}
		}
		
		FiniteStateMachine cameraFSM = GameCamera.Instance.GetComponent<FiniteStateMachine>();
		// Near the finish or at the end, a follow camera changes to the finish camera.
		if(forceEndFlag || playerTrackData.TrackPosition > finishTrackPos - 15f)
		{
			if(cameraFSM.State == 1 || cameraFSM.State == 3) // FollowVehicleBack || FollowVehicleBackSlide
			{
				cameraFSM.State = 2; // FinishCam
			}
		}
		
		if(forceEndFlag)
		{
			_endRaceDuration = 4.0f;
			
			State = (int)States.ENDRACE;
		}
	}
	
	protected void OnHayBaleExit(FSMObject self, float time)
	{
	}
	
	#endregion [ HAYBALE ]
	
	///////////////////////////////////////////////////////////////////////////
	#region [ EndRace ]
	
	protected void OnEndRaceEnter(FSMObject self, float time)
	{
		// Notifies the level and HUD, shows the result, and computes the reward values from the
		// finished run.
		restarted = false;
		
		LevelRoot.Instance.BroadcastMessage("OnEndRace", SendMessageOptions.DontRequireReceiver);
			
		HotRodInterface.Instance.OnEndRace();
		
		endBadFlyerTime = -1f;
		
		{
			// A win shows its flyer at once. A loss shown less than 1.5 s after "time up" is
			// delayed to 0.85 s from now; otherwise the value 1 lies in the past, so OnEndRaceExec
			// shows it on its first frame.
			bool endGood = status == GameplayStatus.ENDGOOD;
			if(endGood)
			{
				HotRodInterface.Instance.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Big, Localizations.Instance.getString("you_win"), HotRodInterface.Flyier.FlyerColors.Green, HotRodInterface.Flyier.FlyerPosition.High));
				GameSounds.Instance.PlayJinglePosSound();
			}
			else if(time - timesUpTime < 1.5f)
			{
				endBadFlyerTime = time + 0.85f;
			}
			else
			{
				endBadFlyerTime = 1f;
			}
		}
		
		var stm = TimeManager.Instance.MasterSource.TotalTime; 
		_stateEnterTimer = stm;
		_rewardTimer = stm;
		
		float trackLen = finishTrackPos - startTrackPos;
		float gameplayLen = gameplayTime;
		// Average speed: track length / time × 3.6, the same factor as from m/s to km/h, e.g. 800
		// over 20 s gives 144.
		float gameplayTCC = trackLen * 3.6f / gameplayLen;
		
		rewSpeedAtFinish = vehiclePhysics.Speed;
		rewAvg = gameplayTCC;

		rewTimeAtFinish = gameplayTime;

		_endFade = false;
		
		if(cheatRestartInsteadOfReward)
		{
			// The run's time is kept for the next INIT to display, and the reward screen is
			// skipped.
			cheatPreviousTime = gameplayLen;
			
			Restart();
		}
	}
	
	protected float endBadFlyerTime = -1f;
	
	protected void OnEndRaceExec(FSMObject self, float time)
	{
		GameCore gameCore = GameCore.Instance;
		
		// Shows the delayed loss flyer and sound once its time has passed.
		if(endBadFlyerTime > 0f && time - endBadFlyerTime > 0f)
		{
			HotRodInterface.Instance.CreateFlyier(new HotRodInterface.Flyier(HotRodInterface.Flyier.FlyierType.Big, Localizations.Instance.getString("you_lose"), HotRodInterface.Flyier.FlyerColors.Red, HotRodInterface.Flyier.FlyerPosition.High));
			GameSounds.Instance.PlayJingleNegSound();
			endBadFlyerTime = -1f;
		}
		
		if(_rewardTimer > 0.0f)
		{
			// The fade starts _endRaceDuration seconds after entry, and the session leaves 0.5 s
			// later, e.g. 2.5 fades at 2.5 s and leaves at 3.0 s.
			if(!_endFade && (TimeManager.Instance.MasterSource.TotalTime - _rewardTimer) > _endRaceDuration)
			{
				_endFade = true;
				LevelRoot.Instance.BroadcastMessage("StartFadeOut", 0.5f, SendMessageOptions.DontRequireReceiver);
			}
			
			if((TimeManager.Instance.MasterSource.TotalTime - _rewardTimer) >= (_endRaceDuration+0.5f))
			{
				_rewardTimer = -1.0f;
				// A win goes to the reward screen. A loss in proposal B1 restarts. A loss in B2
				// loads the garage when the engine level is below 2 and restarts otherwise. Other
				// losses go to the reward screen.
				if(status == GameplayStatus.ENDGOOD)
				{
					gameCore.GoToReward();
				}
				else
				{
					bool ENEMYV2 = true;
					bool standardProp = true;
					string propId = gameCore.proposalManager.GetProposalById(gameCore.proposalManager.GetProposalId()).id;
					if(propId.Equals("B1") && ENEMYV2 && status == GameplayStatus.ENDBAD)
					{
						Restart();
						standardProp = false;
					}
					if(propId.Equals("B2") && ENEMYV2 && status == GameplayStatus.ENDBAD)
					{
						if(gameCore.showRoom.selectedVehicle._engineLevel < 2)
						{
							gameCore.LoadGarageFromLevel();
						}
						else
						{
							Restart();
						}
						standardProp = false;
					}
					
					if(standardProp)
					{
						gameCore.GoToReward();
					}
				}
			}
		}
	}
	
	protected void OnEndRaceExit(FSMObject self, float time)
	{
	}
	
	#endregion [ EndRace ]
	
	protected void OnVoidEnter(FSMObject self, float time)
	{
	}
	
	protected void OnVoidExec(FSMObject self, float time)
	{
		// Starts INIT once the loaded level is not "hot_rod" and no level load is in progress,
		// switching the HUD to the in-game page first.
		if(Application.loadedLevelName != "hot_rod" && !Application.isLoadingLevel)
		{
			HotRodInterface.Instance.State = HotRodInterface.IngamePage;
			State = (int)States.INIT;
		}
	}
	
	protected void OnVoidExit(FSMObject self, float time)
	{
	}

	#region [ QUITING ]

	protected void OnQuitingEnter(FSMObject self, float time)
	{
	}
	
	protected void OnQuitingExec(FSMObject self, float time)
	{
	}
	
	protected void OnQuitingExit(FSMObject self, float time)
	{
	}
	#endregion
	
	///////////////////////////////////////////////////////////////////////////
	#region [ GamePlay ]
	
	public enum BrakeGameplayResult
	{
		/// <summary>
		/// Drift braking result; NONE until the wall is hit or the player is too slow at the
		/// finish.
		/// </summary>
		NONE = -1,
		BADSPEED = 0,
		WALLCOLLISION
	}
	
	public void StartFadeOut(float duration)
	{
		// Both fade helpers do nothing when the HUD singleton is gone.
		if(null == HotRodInterface.Instance)
		{
			return;
		}
		HotRodInterface.Instance.StartFadeOut(duration);
	}
	
	public void StartFadeIn(float duration)
	{
		if(null == HotRodInterface.Instance)
		{
			return;
		}
		HotRodInterface.Instance.StartFadeIn(duration);
	}
	
	#endregion
	
	protected void UpdateKeyboardInputs()
	{
		bool simRealControls = true;
		if(simRealControls)
		{
			return;
		}
		
		if (!started)
		{
			return;
		}
		
		HotRodInterface.Instance.ForceGas(false);
		HotRodInterface.Instance.ForceChangeGear(false);
		HotRodInterface.Instance.ForceNitro(false);
		
		bool noWait = State == (int)States.RACE || State == (int)States.BONUS || State == (int)States.DRIFT || State == (int)States.RAMP || State == (int)States.SLALOM
			 	|| State == (int)States.TIMEATTACK || State == (int)States.TWOWHEELS || State == (int)States.HAYBALE;
		
		if (Input.GetKey("w") || Input.GetKey(KeyCode.UpArrow))
		{
			if (State == (int)States.WAITFORSTART)
			{
				HotRodInterface.Instance.ForceGas(true);
			}
			else if (noWait)
			{
				HotRodInterface.Instance.ForceChangeGear(true);
			}
		}
		if (Input.GetKey("x") || Input.GetKey("j"))
		{
			if (noWait)
			{
				HotRodInterface.Instance.ForceNitro(true);
			}
		}		
	}
	
	void Update()
	{	
		GameCore gameCore = GameCore.Instance;
		float tm = TimeManager.Instance.MasterSource.TotalTime;
		
		// Order per frame: the state handlers run first, then input forcing, then the slow-motion
		// blend, then the quit popup sequence.
		fsmObject.Update();
		UpdateKeyboardInputs();
		UpdateRallenty(tm);
		
		// After a quit during play, this runs the same timed repair popup as a restart. It then
		// writes energyOnStart back to both the car and the showroom vehicle, e.g. 100 even if the
		// run ended at 60, and returns to the parlor.
		if(quitRequest)
		{
			if(!repairPopupShowed)
			{
				HotRodInterface.Instance.ShowPopupRepairIngame(energyOnStart);
				repairPopupShowed = true;
				repairPopupCompleted = false;
				repairPopupWaitToShowTime = tm;
			}
			else if(repairPopupWaitToShowTime > 0f)
			{
				if(tm - repairPopupWaitToShowTime > 1f)
				{
					repairPopupWaitToShowTime = -1f;
				}
			}
			else if(!repairPopupCompleted)
			{
				repairPopupCompleted = HotRodInterface.Instance.UpdatePopupRepairIngameDescentAnim((float)gameCore.showRoom.selectedVehicle._energy*0.01f, TimeManager.Instance.MasterSource.DeltaTime*0.14f);
				
				if(repairPopupCompleted)
				{
					VehicleController vc = playerRef.GetComponent<VehicleController>();
					vc.energy = gameCore.showRoom.selectedVehicle._energy;
					repairPopupCompletedTime = tm;
				}
			}
			else if(repairPopupCompletedTime > 0f)
			{
				if(tm - repairPopupCompletedTime > 1f)
				{
					repairPopupCompletedTime = -1f;
					quitRequest = false;
					HotRodInterface.Instance.HidePopupRepairIngame();
					
					VehicleController vc = playerRef.GetComponent<VehicleController>();
					vc.energy = energyOnStart;
					gameCore.showRoom.selectedVehicle._energy = (int)energyOnStart;
					
					GameCore.Instance.ReturnToParlor();
				}
			}
		}
	}
	
	void OnDestroy()
	{
		// Clears the singleton only after asserting that this object is the one registered.
		Asserts.Assert(this == instance);
		instance = null;
	}
	
	void OnPause()
	{
		// While paused, UpdateRallenty does nothing and StartRallenty ignores immediate changes.
		paused = true;
	}
	
	void OnResume()
	{
		paused = false;
	}
	
	public void OnQuitRequest()
	{
		GameSounds.Instance.StopAllSounds();
	
		// Quitting goes straight to the parlor in proposal B1, or while in INIT or WAITFORSTART.
		// Any other state goes to QUIT, and Update runs the repair popup sequence first.
		quitRequest = false;
		GameCore gameCore = GameCore.Instance;
		
		string propId = gameCore.proposalManager.GetProposalById(gameCore.proposalManager.GetProposalId()).id;
		
		bool tutSession = propId.Equals("B1");
		if(!tutSession)
		{
			if(Instance.State != (int)States.INIT && Instance.State != (int)States.WAITFORSTART)
			{
				quitRequest = true;
			}
		}
		
		bool showPrePopUp = true;
		if(!showPrePopUp)
		{
			quitRequest = false;
		}
		
		if(!quitRequest)
		{
			GameCore.Instance.ReturnToParlor();
		}
		else
		{
			LevelRoot.Instance.BroadcastMessage("OnQuitToParlor");
		    State = (int)States.QUIT;
			
			// Clearing the flag lets Update show the popup again, and the vehicle status is saved
			// before the popup changes energy.
			repairPopupShowed = false;
			gameCore.SaveVehicleEndRaceStatus();
		}
	}
	
	#endregion [ GamePlay ]
}
