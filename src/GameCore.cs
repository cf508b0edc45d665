/*
 * Keeps one long-lived game controller that holds the player's currencies, tutorial flags and the
 * main subsystems, saves and loads them through EncryptedPlayerPrefs, and drives every scene
 * change. Awake creates the ProposalManager, UserProfile and Achievements. On the web player,
 * creating the ProposalManager is deferred to the LoadXmls coroutine. StartGame then builds the
 * ShowRoom, loads all saved values and registers each available vehicle with the EnergyManager.
 * After a race, GoToReward turns raw driving measurements into 0–1 scores, loads an empty scene,
 * hands the scores to HotRodInterface and updates profile statistics. The object tagged "Managers"
 * is parented under LevelRoot while a level or start page is active and set back to the root
 * before scene changes. State is saved and flushed when the app pauses or quits.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Classes;
using Elnozo.Library.Script;
using DALTETEC.Core;

public class GameCore : MonoBehaviour
{
	/// <summary>
	/// Read only by LoadXmls: when true, the three XML files are fetched with WWW from paths built
	/// by CoreUtils.GetFullPath instead of being taken from the assigned TextAssets.
	/// </summary>
	static public bool DebugVersion = false;
	/// <summary>
	/// LoadXmls negates this into forWeb, which selects the "Web" XML assets or file names.
	/// </summary>
	static public bool MobileVersion=true;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy; the assert in Awake expects at most one GameCore
	/// alive at a time.
	/// </summary>
	static private GameCore instance;

	//Enums
	public enum State
	{
		Void = -1,
		Init,
		Play
	}

	//inspector
	public int playerPrefsVersion = 1;
	
	/// <summary>
	/// Replaced by a new ShowRoom in StartGame, so any inspector-assigned value does not survive
	/// startup.
	/// </summary>
	public ShowRoom showRoom;
	
	//player data	
	protected int _money;
	
	/// <summary>
	/// Loaded from the key "respect" with default 0 and written by SavePlayerPrefsStatus; the
	/// Respect property writes it directly, with no lifetime total kept for it.
	/// </summary>
	protected int _respect;
	
	protected int _stars;

	/// <summary>
	/// A fresh profile starts with 5, the default LoadPlayerPrefs uses for the "crowns" key.
	/// </summary>
	protected int _crowns;
	
	[NonSerialized] public float crashDamageValue = 1f;
    /// <summary>
    /// Minimum damage charged for any race in SaveVehicleEndRaceStatus; it is also added to the
    /// energy the car actually lost before clamping.
    /// </summary>
    [NonSerialized] public float raceDamageValue = 10f;
	/// <summary>
	/// Upper clamp for race damage: with raceDamageValue 10, a car that lost 7 energy is charged
	/// 17, clamped to 15.
	/// </summary>
	[NonSerialized] public float maxRaceDamageValue = 15f;
	/// <summary>
	/// Taken from TimeManager's master clock in StartGame and again on every resume in
	/// OnApplicationPause.
	/// </summary>
	[NonSerialized] public float sessionStartTime;

	// Tutorial values
	public bool _tutorialDone = false;
	/// <summary>
	/// Each tutorial flag means "step still to show" when true; LoadPlayerPrefs reads it with
	/// default 1 and SaveTutorial writes it back as 0 or 1.
	/// </summary>
	public bool _tutorialWelcomeToMap = true;
	public bool _tutorialTapToStart = true;
	/// <summary>
	/// Never stored under its own key; LoadPlayerPrefs and ResetPlayerPrefs always set it to the
	/// inverse of _tutorialTapToStart.
	/// </summary>
	public bool _webTipsTapToStart = true;
	public bool _tutorialMaintenance = true;
	public bool _tutorialLockedEvents = true;
	public bool _tutorialSpecialDriftAtStart = true;
	public bool _tutorialSpecialRampAtStart = true;
	public bool _tutorialSpecialTwoWheelsAtStart = true;
	public bool _tutorialClickOnMap = true;
	public bool _tutorialStart = true;
	public bool _tutorialChangeGear = true;
	public bool _tutorialNitro = true;
	/// <summary>
	/// Not read or written by LoadPlayerPrefs or SaveTutorial, so it starts each launch as false.
	/// </summary>
	public bool _tutorialNitroJustShowed = false;
	public bool _tutorialTilt = true;
	public bool _tutorialReward = true;
	public bool _tutorialDamage = true;
	public bool _tutorialStarsWon = true;
	public bool _tutorialCrownsWon = true;
	public bool _tutorialUnlock = true;
	public bool _tutorialSpecialTimeattack = true;
	public bool _tutorialSpecialSlalom = true;
	public bool _tutorialSpecialCrash = true;
	public bool _tutorialSpecialDrift = true;
	public bool _tutorialSpecialRamp = true;
	public bool _tutorialSpecialTwoWheels = true;
	public bool _tutorialShowroom = true;
	public bool _tutorialGarage = true;
	public bool _tutorialCarDamaged = true;
	public bool _tutorialConsumable = true;

	//gameplay data
	protected Gameplay.GameplayType gameplayType = Gameplay.GameplayType.RACE;
	
	//scene data
	protected string sceneName = string.Empty;

	/// <summary>
	/// Both lock flags persist under "garageLocked" and "showroomLocked", defaulting to locked on a
	/// fresh profile.
	/// </summary>
	public bool _garageLocked = true;
	public bool _showroomLocked = true;

	/// <summary>
	/// Used on non-web builds to build the ProposalManager in Awake, and also as the non-web source
	/// in LoadXmls.
	/// </summary>
	public TextAsset proposalsXml;
	public TextAsset episodesXml;
	public TextAsset charactersXml;

	/// <summary>
	/// Filled by LoadXmls either from downloaded text or from the TextAssets, then passed to the
	/// ProposalManager constructor.
	/// </summary>
	protected string proposalsXmlForWebPlayer;
	protected string episodesXmlForWebPlayer;
	protected string charactersXmlForWebPlayer;

	public TextAsset proposalsXmlWeb;
	public TextAsset episodesXmlWeb;
	public TextAsset charactersXmlWeb;

	/// <summary>
	/// Handed to the ShowRoom before its Initialize call in StartGame.
	/// </summary>
	public TextAsset vehiclesXml;

	/// <summary>
	/// Serializable so the vehicleConfigs list can be filled in the inspector; the id is matched
	/// with exact, case-sensitive string equality.
	/// </summary>
	[Serializable()]
	public class VehicleConfigs
	{
		public string id;
		public TextAsset xmlConfigGfx;
		public TextAsset xmlConfig;
	};
	
	/// <summary>
	/// Searched linearly; if two entries share an id, the first one wins.
	/// </summary>
	public List<VehicleConfigs> vehicleConfigs;

	/// <summary>
	/// Created in Awake rather than assigned in the inspector; LoadPlayerPrefs and the save paths
	/// all require it.
	/// </summary>
	public UserProfile userProfile;

	public Achievements achievements;

	public ProposalManager proposalManager;
	
	/// <summary>
	/// Created in StartGame; ExecuteFunction passes it to every new ScriptProcessor, so scripts
	/// cannot run before StartGame.
	/// </summary>
	public ScriptContext scriptContext;

	public bool _firstTimeCarDestroyed = true;
	/// <summary>
	/// Persisted under "char_prior" and emptied by ResetPlayerPrefs.
	/// </summary>
	public string _char_max_priority = string.Empty;

	public int rewardStarPrize = 1;

	/// <summary>
	/// Assigned by SetupLevel and exposed through the Enemy property.
	/// </summary>
	protected Character enemy;

	/// <summary>
	/// Looked up on this same GameObject in Awake; every start, save and reset path calls it.
	/// </summary>
	public EnergyManager energyManager;

	/// <summary>
	/// Frame of the last GetJar login attempt; OnApplicationPause allows a new attempt only once
	/// Time.frameCount exceeds it by more than 5.
	/// </summary>
	protected int lastGetJarLoginFrame;
	
	//event handling
	public class AddonMsg
	{
		/// <summary>
		/// Pairs a vehicle configuration type with an integer value; both are set only through the
		/// constructor.
		/// </summary>
		public VehicleInfo.ConfsetType confsetType;
		public int value;

		public AddonMsg(VehicleInfo.ConfsetType _confsetType, int _value)
		{
			confsetType = _confsetType;
			value = _value;
		}

	}

	/// <summary>
	/// Carries a damage amount; pos starts as the zero vector because the constructor sets only
	/// damage.
	/// </summary>
	public class DamageMsg
	{
		public float damage;
		public Vector3 pos = new Vector3();

		public DamageMsg(float _damage)
		{
			damage = _damage;
		}

	}
	
	//Getters
	static public GameCore Instance {
		// Null before Awake runs and after OnDestroy.
		get { return instance; }
	}
	
	public string SceneName {
		get { return sceneName; }
		set { sceneName = value; }
	}

	/// <summary>
	/// Read-only, so the balance changes only through AddMoney and SpendMoney, which also keep the
	/// lifetime totals in userProfile.
	/// </summary>
	public int Money {
		get { return _money; }
	}

	public int Respect {
		get { return _respect; }
		set { _respect = value; }
	}

	public int Stars {
		get { return _stars; }
		set { _stars = value; }
	}

	public int Crowns {
		get { return _crowns; }
	}

	public Gameplay.GameplayType GameplayType {
		get { return gameplayType; }
		set { gameplayType = value; }
	}

	public Character Enemy {
		get { return enemy; }
		set { enemy = value; }
	}

	//Money
	public void AddMoney(int value)
	{
		// The lifetime total is saved immediately, but the balance itself is written only by
		// SavePlayerPrefsStatus.
		_money += value;
		userProfile.moneyTot += value;
		userProfile.SaveMoneyTot();
	}
	
	public void SpendMoney(int value)
	{
		// Does not check the balance; callers must ensure value is not more than Money, or _money
		// goes negative.
		_money -= value;
		userProfile.moneySpent += value;
		userProfile.SaveMoneySpent();
	}

	//Crowns
	public void AddCrowns(int value)
	{
		// Same pattern as AddMoney: the crowns lifetime total is saved at once, and the balance
		// waits for SavePlayerPrefsStatus.
		_crowns += value;
		userProfile.crownsTot += value;
		userProfile.SaveCrowns();
	}
	
	public void SpendCrowns(int value)
	{
		// No balance check here either; the amount spent is added to userProfile.crownsSpent and
		// saved.
		_crowns -= value;
		userProfile.crownsSpent += value;
		userProfile.SaveCrownsSpent();
	}

	//Extra repair
	public int GetRepairCost(VehicleInfo vehicleInfo)
	{
		// Cost equals the missing energy out of 100; for example, energy 65 costs 35.
		// IncreaseVehicleEnergy caps energy at 100, and SaveVehicleEndRaceStatus floors it at 0.
		int repairCost = 100-(int)vehicleInfo._energy;
		return repairCost;
	}
	
	public TextAsset GetVehicleConfigXml(string id)
	{
		// Returns null when no entry has the given id.
		TextAsset config = null;
		foreach (VehicleConfigs vehicle in vehicleConfigs)
		{
			if (vehicle.id==id)
			{
				config = vehicle.xmlConfig;
				break;
			}
		}
		return config;
	}
	
	public TextAsset GetVehicleConfigGfxXml(string id)
	{
		// Same lookup as GetVehicleConfigXml, returning the graphics config instead; null when the
		// id is absent.
		TextAsset config = null;
		foreach (VehicleConfigs vehicle in vehicleConfigs)
		{
			if (vehicle.id==id)
			{
				config = vehicle.xmlConfigGfx;
				break;
			}
		}
		return config;
	}
	
	//Monobehaviour events	
	protected void Awake()
	{
		// Expects no other GameCore to be alive; a second instance would trip this assert before
		// it overwrites the static.
		Asserts.Assert(null==instance);
		
		instance = this;

		// Null if the component is missing from this GameObject, which would make StartGame fail.
		energyManager = gameObject.GetComponent<EnergyManager>() as EnergyManager;

		// On the web player, creating the ProposalManager waits for the LoadXmls coroutine, which
		// also calls StartGame; elsewhere it is built here and StartGame runs from Start.
		if (Application.isWebPlayer) 
		{
			LoadExternalXmls();
		}
		else
		{
			bool HIGH_QUALITY = true;
			if (HIGH_QUALITY)
			{
				proposalManager = new ProposalManager(proposalsXml.text, episodesXml.text, charactersXml.text);
			}
			else
			{
				proposalManager = new ProposalManager(proposalsXmlWeb.text, episodesXmlWeb.text, charactersXmlWeb.text);
			}
		}
		
		// Must exist before StartGame, because LoadPlayerPrefs calls ComputeDeltaSeconds and reads
		// TimePassed from it.
		userProfile = new UserProfile();

		achievements = new Achievements();

		// Runs on this MonoBehaviour with an argument of 60 and keeps going for the object's life.
		StartCoroutine(userProfile.RefreshLastPlayTime(60f));	
		
		// Runs only when no "lastPlayTime" value has been stored yet, that is, on a profile that
		// has never recorded one.
		if (EncryptedPlayerPrefs.GetString("lastPlayTime", string.Empty).Length == 0)
		{
			userProfile.ComputeDeltaSeconds();
		}
	}

	protected void OnDestroy()
	{		
		// Expects the object being destroyed to be the registered singleton.
		Asserts.Assert(this == instance);
		
		instance = null;
	}
	
	[NonSerialized]
	protected int frameCount;
	
	[NonSerialized]
	protected float totalTime;
	
	[NonSerialized]
	protected float fps;
	
	protected void Start()
	{
		// Requests 60 frames per second.
		Application.targetFrameRate = 60;
		
		// Keeps this GameObject, and the coroutines it starts, alive across the LoadLevelAsync
		// scene changes below.
		DontDestroyOnLoad(gameObject);

		// OnApplicationPause switches this to the system setting while paused and back to
		// NeverSleep on resume.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		if (!Application.isWebPlayer)
		{
			// On the web player, LoadXmls calls StartGame once the XML text is ready.
			StartGame();
		}

		// Started on every platform; the loop only reacts when Screen.width or Screen.height
		// changes.
		StartCoroutine(AndroidCheckResolution());
	}
	
	protected void StartGame()
	{
		// Order matters: the ScriptContext and initialized ShowRoom must exist before
		// LoadPlayerPrefs, and vehicles must be registered before energyManager.OnStart receives
		// the elapsed time.
		scriptContext = new ScriptContext();
		
		sessionStartTime = TimeManager.Instance.MasterSource.TotalTime;
		
		showRoom = new ShowRoom();
		
		showRoom.vehiclesXml = vehiclesXml;
		
		showRoom.Initialize();
		
		LoadPlayerPrefs();

		List<VehicleInfo> availableVehicles = showRoom.GetAvailableVehicles();
		foreach (VehicleInfo vehicleInfo in availableVehicles)
		{
			energyManager.AddVehicle(vehicleInfo.id);
		}
		// TimePassed here is the value computed by the ComputeDeltaSeconds call inside
		// LoadPlayerPrefs.
		energyManager.OnStart(userProfile.TimePassed);
		energyManager.ActivateEnergyManager();
		
		if (Application.isWebPlayer)
		{
			// Only the web path notifies the interface here.
			HotRodInterface.Instance.OnStart();
		}
	}


	public void IncreaseVehicleEnergy(float value)
	{
		// Zero or negative amounts do nothing.
		if (value <= 0) {
			return;
		}
		VehicleInfo vehicleInfo = showRoom.GetVehicleInfo(showRoom.selectedVehicle.id);
		// The amount is truncated to int, so 0.9 passes the check above but adds 0; 95 plus 12.7
		// gives 107, which is capped to 100.
		vehicleInfo._energy += (int)value;
		if (vehicleInfo._energy > 100) {
			vehicleInfo._energy = 100;
		}
		vehicleInfo.SavePlayerPrefs();

		if (HotRodInterface.Instance != null) 
		{
			// Called only when an interface instance exists, after the energy has already been
			// saved.
			HotRodInterface.Instance.OnIncreaseVehicleEnergy(showRoom.selectedVehicle.id);
		}
	}

	//Execute script functions
	public List<bool> ExecuteFunctions(List<string> functions)
	{
		// Null input gives null rather than an empty list; each result sits at the same index as
		// its source string.
		if (functions == null) return null;
		
		List<bool> actions = new List<bool>(functions.Count);
		foreach(string function in functions)
		{
			actions.Add(ExecuteFunction(function));
		}
		return actions;
	}

	public bool ExecuteFunction(string f)
	{
		// One leading '#' is removed; a new ScriptProcessor is made per call, but all of them
		// share scriptContext.
		if (f.StartsWith("#"))
		{
			f = f.Substring(1);
		}
		
		ScriptProcessor processor = new ScriptProcessor(scriptContext);
		
		return processor.Evaluate<bool>(f);
	}
	public List<string> GetFunctionParams(string f)
	{
		List<string> parameters = new List<string>();

		// Takes the text between the first '(' and the first ')'. With no ')', iEnd is -1, the
		// length becomes negative and Substring throws.
		int iStart = f.IndexOf("(")+1;
		int iEnd = f.IndexOf(")");
		
		string paramStr = f.Substring(iStart,iEnd-iStart);
		char[] delimiter = { ',' };
		// Empty pieces are dropped, but commas inside quotes still split the value.
		string[] pars = paramStr.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
		
		string param = string.Empty;
		foreach (string p in pars)
		{
			// Upper-casing happens before the quotes are stripped. For example, #f( "ab", 5 )
			// yields AB and 5.
			param = p.Trim().ToUpper();
			if (param.StartsWith("\""))
			{
				param = param.Substring(1);
			}
			if (param.EndsWith("\""))
			{
				param = param.Substring(0,param.Length-1);
			}

			parameters.Add(param);
		}
		return parameters;
	}

	public string GetFunctionName(string f)
	{
		string fname;
		
		// With no '(' in f, iEnd is -1 and Substring throws. For #f(1), the name is f.
		int iEnd = f.IndexOf("(");
		fname = f.Substring(0,iEnd);
		
		if (fname.StartsWith("#"))
		{
			fname = fname.Substring(1);
		}
		
		return fname;
	}

	private void OnEndSlideShow()
	{
		// Does not clear _tutorialStart; the flag stays set until something else changes it.
		HotRodInterface.Instance.HideConsumablePopup();
		if (_tutorialStart)
		{
			HotRodInterface.Instance.TutorialStart();
		}
	}

	private void OnWaitForStart()
	{
		// Shows the start-of-event tutorial for the current mode if its flag is still set; RACE
		// and FIRERAMP, like any other type not listed, show nothing here.
		if (gameplayType == Gameplay.GameplayType.HAYBALE)
		{
			if (_tutorialSpecialCrash)
			{
				HotRodInterface.Instance.TutorialSpecialCrash();
			}
		}
		else if (gameplayType == Gameplay.GameplayType.SLALOM)
		{
			if (_tutorialSpecialSlalom)
			{
				HotRodInterface.Instance.TutorialSpecialSlalom();
			}
		}
		else if (gameplayType == Gameplay.GameplayType.TIMEATTACK)
		{
			if (_tutorialSpecialTimeattack)
			{
				HotRodInterface.Instance.TutorialSpecialTimeAttack();
			}
		}
		else if (gameplayType == Gameplay.GameplayType.DRIFT)		
		{
			if (_tutorialSpecialDriftAtStart)
			{
				HotRodInterface.Instance.TutorialSpecialDriftAtStart();
			}
		}
		else if (gameplayType == Gameplay.GameplayType.RAMP)		
		{
			if (_tutorialSpecialRampAtStart)
			{
				HotRodInterface.Instance.TutorialSpecialRampAtStart();
			}
		}
		else if (gameplayType == Gameplay.GameplayType.TWOWHEELS)		
		{
			if (_tutorialSpecialTwoWheelsAtStart)
			{
				HotRodInterface.Instance.TutorialSpecialTwoWheelsAtStart();
			}
		}
	}

	//Maintenance after a race
	public void DisequipConsumables()
	{
		// Zeroes the equipped levels only; the remaining race counts and owned flags are left
		// alone.
		showRoom.selectedVehicle._strengthConsumableLevel = 0;
		showRoom.selectedVehicle._tyresLevel = 0;
		showRoom.selectedVehicle._nitroLevel = 0;
		showRoom.selectedVehicle.SavePlayerPrefs();
	}

	public void SaveVehicleEndRaceStatus()
	{
		Gameplay gameplay = Gameplay.Instance;

		// Damage is the energy lost during the race plus raceDamageValue, clamped to 10..15 with
		// the defaults. Start 80 and end 78 give 12, so 68 is stored.
		float raceDamage = gameplay.EnergyOnStart - gameplay.playerRef.GetComponent<VehicleController>().energy + raceDamageValue;
		raceDamage = Mathf.Clamp(raceDamage, raceDamageValue, maxRaceDamageValue);

		bool infiniteEnergyTutorialDone = true;
		if (!infiniteEnergyTutorialDone)
		{
			raceDamage = 0;
		}
		// Stored energy is derived from EnergyOnStart, not from the controller's live energy, and
		// is truncated to int.
		showRoom.selectedVehicle._energy = (int)(gameplay.EnergyOnStart - raceDamage);
		if (showRoom.selectedVehicle._energy < 0) 
		{
			showRoom.selectedVehicle._energy = 0;
		}

		if (showRoom.selectedVehicle._strengthConsumableLevel > 0)
		{
			// One race is charged against the strength consumable only if such a controller exists
			// under the player's parent; its level is left for DisequipConsumables to clear.
			StrengthConsumableController strengthConsumableController = gameplay.playerRef.transform.parent.GetComponentInChildren<StrengthConsumableController>() as StrengthConsumableController;
			if (strengthConsumableController != null)
			{
				showRoom.selectedVehicle._strengthConsumableRaces--;
				if (showRoom.selectedVehicle._strengthConsumableRaces <= 0)
				{
					showRoom.selectedVehicle._strengthConsumableRaces = 0;
					showRoom.selectedVehicle.strengthConsumableSpecialOwned = false;
				}
			}
			showRoom.selectedVehicle.SavePlayerPrefs();
		}
		if (showRoom.selectedVehicle._nitroLevel > 0) 
		{
			// Nitro level follows the remaining races; 3 races left becomes 2 races and level 2,
			// and at 0 ownership is dropped.
			showRoom.selectedVehicle._nitroRaces--;
			if (showRoom.selectedVehicle._nitroRaces <= 0)
			{
				showRoom.selectedVehicle._nitroRaces = 0;
				showRoom.selectedVehicle.nitroSpecialOwned = false;
			}
			showRoom.selectedVehicle._nitroLevel = showRoom.selectedVehicle._nitroRaces;
			showRoom.selectedVehicle.SavePlayerPrefs();
		}
		if (showRoom.selectedVehicle._tyresLevel > 0)
		{
			// The tyre level is reset only when the last race is used up.
			showRoom.selectedVehicle._tyresRaces--;
			if (showRoom.selectedVehicle._tyresRaces <= 0)
			{
				showRoom.selectedVehicle._tyresLevel = 0;
				showRoom.selectedVehicle.tyresSpecialOwned = false;
			}
			showRoom.selectedVehicle.SavePlayerPrefs();
		}

		// Energy is saved separately and unconditionally, after all consumable updates.
		showRoom.selectedVehicle.SaveEnergyPlayerPrefs();
	}


	public void OnEndRace()
	{
		SaveVehicleEndRaceStatus();
	}
	
	public void InitializePlayerVehicleSetupController(GameObject playerRef)
	{
		// The setup controller is expected on the parent of the player object; the nitro level is
		// applied before the graphics are built.
		VehicleSetupController vehicleSetupController = playerRef.transform.parent.GetComponent<VehicleSetupController>();
		
		vehicleSetupController.NitroLevel = showRoom.selectedVehicle._nitroLevel;
		
		vehicleSetupController.SetupVehicleGfx();
	}
	
	public void InitializeAiVehicleSetupController(GameObject playerRef)
	{
		// AI vehicles get graphics set up but no nitro level.
		VehicleSetupController vehicleSetupController = playerRef.transform.parent.GetComponent<VehicleSetupController>();
		
		vehicleSetupController.SetupVehicleGfx();		
	}

	void Update() {
		UpdateAndroidBackKey();
	}

	private void UpdateAndroidBackKey() {
		// On Android, Escape is the hardware back key; it is forwarded only while an interface
		// exists.
		if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape) && HotRodInterface.Instance != null) {
			HotRodInterface.Instance.AndroidOnBackButtonPressed();
		}
	}
	
	void OnApplicationPause(bool paused)
	{
		// Screen dimming is allowed only while paused.
		Screen.sleepTimeout = paused ? SleepTimeout.SystemSetting : SleepTimeout.NeverSleep;

		if (!paused && SoundsManager.Instance != null)
		{
			SoundsManager.Instance.UpdateDeviceMusicPlaying();
		}
		
		if (paused)
		{
			// Every in-memory value is written before the game time, then
			// EncryptedPlayerPrefs.Save flushes them together.
			SavePlayerPrefs();
			userProfile.SaveGameTime();
			EncryptedPlayerPrefs.Save();
		}
		else
		{
			// On resume, the time away is recomputed and fed to the energy manager and the
			// showroom, so time-based values catch up.
			userProfile.ComputeDeltaSeconds();
			sessionStartTime = TimeManager.Instance.MasterSource.TotalTime;
			
			energyManager.OnStart(userProfile.TimePassed);
			
			showRoom.LoadPlayerPrefs(userProfile.TimePassed);
		}

		// Retries the GetJar login on resume while logged out; with the last attempt at frame 100,
		// the next one needs frame 106 or later.
		if (!paused && !GetJarAndroidManager.Instance.IsLogged && Time.frameCount > lastGetJarLoginFrame + 5) {
			lastGetJarLoginFrame = Time.frameCount;
			Preloader.LogInGetJar();
		}
	}

	IEnumerator AndroidCheckResolution() {
		int prevScreenWidth = Screen.width;
		int prevScreenHeight = Screen.height; 
		while(true) {
			// A single size change starts one AndroidResume burst, because the new size is
			// recorded straight away.
			if (Screen.width != prevScreenWidth || Screen.height != prevScreenHeight) {
				StartCoroutine(AndroidResume());
				prevScreenWidth = Screen.width;
				prevScreenHeight = Screen.height;
			}

			yield return new WaitForEndOfFrame();
		}
	}

	IEnumerator AndroidResume() {		
		// Refreshes the layouts at the end of each of the next three frames.
		for (int i=0; i<3; i++)
		{
			yield return new WaitForEndOfFrame();
			HotRodInterface.Instance.RefreshAndroidLayouts();

		}

	}
	
	void OnApplicationQuit()
	{		
		HotRodInterface hri = HotRodInterface.Instance;		
		if (hri != null) 
		{	
			
			// Leaving from the reward page first finishes that flow (unlocking input, skipping the
			// animation, loading the next proposals) so its results are in memory before saving.
			if (hri.State==HotRodInterface.RewardPage)
			{
				hri.UnlockInput();
				hri.SkipRewardAnimation(HotRodInterface.SkipRewardAnimSituation.leave);
				hri.LoadNextProposals();
			}else if (hri.State==HotRodInterface.PubPage)
			{
				hri.SkipCashIn();
			}

		}

		// Same save-then-flush sequence as the pause path.
		SavePlayerPrefs();
		userProfile.SaveGameTime();
		EncryptedPlayerPrefs.Save();
	}
	
	public void OnUnloadResources()
	{
		StartCoroutine(UnloadResourcesCoroutine());
	}
	
	private IEnumerator UnloadResourcesCoroutine()
	{
		// The unload call is started, then the coroutine waits one end of frame.
		Resources.UnloadUnusedAssets();
		yield return new WaitForEndOfFrame();
	}
	
	private void OnPause()
	{
		// Both pause and resume forwards are skipped when no interface exists.
		if (HotRodInterface.Instance!=null)
			HotRodInterface.Instance.OnPause();
	}

	private void OnResume()
	{
		if (HotRodInterface.Instance!=null)
			HotRodInterface.Instance.OnResume();
	}
	
	public void ResetPlayerPrefs()
	{
		// Captured before the wipe, because LoadPlayerPrefs below resets every tutorial flag to
		// its default.
		bool _tutorialDone_recup = _tutorialDone;		
		_char_max_priority = string.Empty;			

		EncryptedPlayerPrefs.DeleteAll();	
		
		EncryptedPlayerPrefs.Save(); //necessary after delete
		
		// Each subsystem clears its own data after the global delete.
		proposalManager.DeleteAll();

		showRoom.DeleteAll();
		
		userProfile.DeleteAll();

		achievements.DeleteAll();	

		energyManager.Reset();
		
		// With the keys gone, this loads defaults: money 0, crowns 5, all tutorials pending, and
		// garage and showroom locked.
		LoadPlayerPrefs();
		
		SavePlayerPrefs();

		// These restored flags are set after SavePlayerPrefs, so they reach storage only at the
		// next save.
		if (_tutorialDone_recup) {
			_tutorialDone = true;
			_tutorialWelcomeToMap = false;
			_tutorialTapToStart = false;
			_webTipsTapToStart = !_tutorialTapToStart;
			_tutorialMaintenance = false;
			_tutorialLockedEvents = false;
			_tutorialSpecialDriftAtStart = false;
			_tutorialSpecialRampAtStart = false;
			_tutorialSpecialTwoWheelsAtStart = false;
			_tutorialClickOnMap = false;
			_tutorialStart = false;
			_tutorialChangeGear = false;
			_tutorialNitro = false;
			_tutorialTilt = false;
			_tutorialReward = false;
			_tutorialDamage = false;
			_tutorialStarsWon = false;
			_tutorialCrownsWon = false;
			_tutorialUnlock = false;
			_tutorialSpecialTimeattack = false;
			_tutorialSpecialSlalom = false;
			_tutorialSpecialCrash = false;
			_tutorialSpecialDrift = false;
			_tutorialSpecialRamp = false;
			_tutorialSpecialTwoWheels = false;
			_tutorialShowroom = false;
			_tutorialGarage = false;
			_tutorialCarDamaged = false;
			_tutorialConsumable = false;
		}

		// Vehicles are registered again because energyManager.Reset was called above.
		List<VehicleInfo> availableVehicles = showRoom.GetAvailableVehicles();
		foreach (VehicleInfo vehicleInfo in availableVehicles)
		{
			energyManager.AddVehicle(vehicleInfo.id);
		}
	}
	
	public void LoadPlayerPrefs()
	{
		// ComputeDeltaSeconds must run first, so the showroom receives the current TimePassed.
		userProfile.ComputeDeltaSeconds();
		
		showRoom.LoadPlayerPrefs(userProfile.TimePassed);
		
		_money = EncryptedPlayerPrefs.GetInt("money",0);
		
		_respect = EncryptedPlayerPrefs.GetInt("respect",0);
		
		_stars = EncryptedPlayerPrefs.GetInt("stars",0);

		// A new profile starts with 5 crowns.
		_crowns = EncryptedPlayerPrefs.GetInt("crowns",5);

		_char_max_priority = EncryptedPlayerPrefs.GetString("char_prior",string.Empty);

		// Only a stored value of exactly 1 reads as true; tutorialDone defaults to 0, and the step
		// flags default to 1 (pending).
		_tutorialDone = EncryptedPlayerPrefs.GetInt("tutorialDone",0)==1?true:false;
		_tutorialWelcomeToMap = EncryptedPlayerPrefs.GetInt("tutorialWelcomeToMap",1)==1?true:false;
		_tutorialTapToStart = EncryptedPlayerPrefs.GetInt("tutorialTapToStart",1)==1?true:false;
		_webTipsTapToStart = !_tutorialTapToStart;
		_tutorialMaintenance = EncryptedPlayerPrefs.GetInt("tutorialMaintenance",1)==1?true:false;
		_tutorialLockedEvents = EncryptedPlayerPrefs.GetInt("tutorialLockedEvents",1)==1?true:false;
		_tutorialSpecialDriftAtStart = EncryptedPlayerPrefs.GetInt("tutorialSpecialDriftAtStart",1)==1?true:false;
		_tutorialSpecialRampAtStart = EncryptedPlayerPrefs.GetInt("tutorialSpecialRampAtStart",1)==1?true:false;
		_tutorialSpecialTwoWheelsAtStart = EncryptedPlayerPrefs.GetInt("tutorialSpecialTwoWheelsAtStart",1)==1?true:false;
		_tutorialClickOnMap = EncryptedPlayerPrefs.GetInt("tutorialClickOnMap",1)==1?true:false;
		_tutorialStart = EncryptedPlayerPrefs.GetInt("tutorialStart",1)==1?true:false;
		_tutorialChangeGear = EncryptedPlayerPrefs.GetInt("tutorialChangeGear",1)==1?true:false;
		_tutorialNitro = EncryptedPlayerPrefs.GetInt("tutorialNitro",1)==1?true:false;
		_tutorialTilt = EncryptedPlayerPrefs.GetInt("tutorialTilt",1)==1?true:false;
		_tutorialReward = EncryptedPlayerPrefs.GetInt("tutorialReward",1)==1?true:false;
		_tutorialDamage = EncryptedPlayerPrefs.GetInt("tutorialDamage",1)==1?true:false;
		_tutorialStarsWon = EncryptedPlayerPrefs.GetInt("tutorialStarsWon",1)==1?true:false;
		_tutorialCrownsWon = EncryptedPlayerPrefs.GetInt("tutorialCrownsWon",1)==1?true:false;
		_tutorialUnlock = EncryptedPlayerPrefs.GetInt("tutorialUnlock",1)==1?true:false;
		_tutorialSpecialTimeattack = EncryptedPlayerPrefs.GetInt("tutorialSpecialTimeattack",1)==1?true:false;
		_tutorialSpecialSlalom = EncryptedPlayerPrefs.GetInt("tutorialSpecialSlalom",1)==1?true:false;
		_tutorialSpecialCrash = EncryptedPlayerPrefs.GetInt("tutorialSpecialCrash",1)==1?true:false;
		_tutorialSpecialDrift = EncryptedPlayerPrefs.GetInt("tutorialSpecialDrift",1)==1?true:false;
		_tutorialSpecialRamp = EncryptedPlayerPrefs.GetInt("tutorialSpecialRamp",1)==1?true:false;
		_tutorialSpecialTwoWheels = EncryptedPlayerPrefs.GetInt("tutorialSpecialTwoWheels",1)==1?true:false;
		_tutorialShowroom = EncryptedPlayerPrefs.GetInt("tutorialShowroom",1)==1?true:false;
		_tutorialGarage = EncryptedPlayerPrefs.GetInt("tutorialGarage",1)==1?true:false;
		_tutorialCarDamaged = EncryptedPlayerPrefs.GetInt("tutorialCarDamaged",1)==1?true:false;
		_tutorialConsumable = EncryptedPlayerPrefs.GetInt("tutorialConsumable",1)==1?true:false;

		_garageLocked = EncryptedPlayerPrefs.GetInt("garageLocked",1)==1?true:false;

		_showroomLocked = EncryptedPlayerPrefs.GetInt("showroomLocked",1)==1?true:false;

		_firstTimeCarDestroyed = EncryptedPlayerPrefs.GetInt("firstTimeCarDestroyed",1)==1?true:false;

		// Proposals, profile and achievements load last, after the scalar values.
		proposalManager.LoadProposals();		
		
		userProfile.LoadUserProfile();

		achievements.LoadAchievements();
	}
	
	public void SavePlayerPrefsStatus()
	{		
		// Writes only; nothing is flushed here. The pause, quit and reset paths call
		// EncryptedPlayerPrefs.Save.
		EncryptedPlayerPrefs.SetInt("money",_money);
		
		EncryptedPlayerPrefs.SetInt("respect",_respect);
		
		EncryptedPlayerPrefs.SetInt("stars", _stars);

		EncryptedPlayerPrefs.SetInt("crowns", _crowns);

		EncryptedPlayerPrefs.SetInt("garageLocked", _garageLocked?1:0);

		EncryptedPlayerPrefs.SetInt("showroomLocked", _showroomLocked?1:0);

		EncryptedPlayerPrefs.SetInt("firstTimeCarDestroyed", _firstTimeCarDestroyed?1:0);
		EncryptedPlayerPrefs.SetString("char_prior",_char_max_priority);

	}

	public void SaveTutorial()
	{
		// _webTipsTapToStart and _tutorialNitroJustShowed are not written; the first is rebuilt on
		// load.
		EncryptedPlayerPrefs.SetInt("tutorialDone", _tutorialDone?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialWelcomeToMap", _tutorialWelcomeToMap?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialTapToStart", _tutorialTapToStart?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialMaintenance", _tutorialMaintenance?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialLockedEvents", _tutorialLockedEvents?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialSpecialDriftAtStart", _tutorialSpecialDriftAtStart?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialSpecialRampAtStart", _tutorialSpecialRampAtStart?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialSpecialTwoWheelsAtStart", _tutorialSpecialTwoWheelsAtStart?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialClickOnMap", _tutorialClickOnMap?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialStart", _tutorialStart?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialChangeGear", _tutorialChangeGear?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialNitro", _tutorialNitro?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialTilt", _tutorialTilt?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialReward", _tutorialReward?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialDamage", _tutorialDamage?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialStarsWon", _tutorialStarsWon?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialCrownsWon", _tutorialCrownsWon?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialUnlock", _tutorialUnlock?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialSpecialTimeattack", _tutorialSpecialTimeattack?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialSpecialSlalom", _tutorialSpecialSlalom?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialSpecialCrash", _tutorialSpecialCrash?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialSpecialDrift", _tutorialSpecialDrift?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialSpecialRamp", _tutorialSpecialRamp?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialSpecialTwoWheels", _tutorialSpecialTwoWheels?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialShowroom", _tutorialShowroom?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialGarage", _tutorialGarage?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialCarDamaged", _tutorialCarDamaged?1:0);
		EncryptedPlayerPrefs.SetInt("tutorialConsumable", _tutorialConsumable?1:0);
	}
	
	public void SavePlayerPrefs()
	{
		// Full save order: elapsed time, showroom, scalars, tutorials, proposals, profile,
		// achievements, then energy. No flush is done here.
		userProfile.ComputeDeltaSeconds();
		
		showRoom.SavePlayerPrefs();

		SavePlayerPrefsStatus();
		SaveTutorial();
		proposalManager.SaveProposals();

		userProfile.SaveUserProfile();
		
		achievements.SaveAchievements();
		energyManager.Save();
	}

	public void OnChangeEpisode(string episodeId)
	{		
		// Clears stored data for every proposal in the list.
		foreach(Proposal proposal in proposalManager.proposalList)
		{
			proposalManager.ClearPlayerPrefs(proposal);			
		}
	}
	
	public void TracePlayerPrefs()
	{
		showRoom.selectedVehicle.Trace();
	}
	
	//scene navigation

	public void GoToReward()
	{
		// Notify level we finished race
		base.gameObject.BroadcastMessage("OnRaceEnded");
		
		// De-attach managers from level
		GameObject managersGo = GameObject.FindGameObjectWithTag("Managers");
		// Parent set to null detaches the managers from the level hierarchy before the level is
		// unloaded.
		managersGo.transform.parent = null;
		
		// GoingToReward loads the same literal scene name.
		sceneName = "empty_scene";
		
		StartCoroutine(GoingToReward());
	}

	private IEnumerator GoingToReward()
	{
		// Win or loss is read from the gameplay status before anything else changes.
		bool finishGood = false;
		if (Gameplay.Instance.status==Gameplay.GameplayStatus.ENDGOOD)
		{
			finishGood = true;
		}

		DisequipConsumables();

	    // Everything taken from Gameplay and the player is copied into locals before
	    // LoadLevelAsync replaces the level scene.
	    GameObject playerRef = Gameplay.Instance.playerRef;
		VehicleController playerVehicleController = playerRef.GetComponent<VehicleController>() as VehicleController;
		Gameplay.GameplayType gpType = gameplayType;

		float energyOnStart = Gameplay.Instance.EnergyOnStart;

		// Higher is better. Above 90 gives 1.0, and 85 gives 0.8 + 0.1 × 5/10 = 0.85. The top band
		// ends at 0.9, then jumps to 1.0.
		float shiftEvaluation = playerVehicleController.ShiftEvaluation;
		float shiftEvaluationValue = 0.0f;
		if (shiftEvaluation > 90.0f) { 
			shiftEvaluationValue = 1.0f;
		}
		else if (shiftEvaluation > 80.0f) { 
			shiftEvaluationValue = 0.8f + 0.1f*(shiftEvaluation-80)/10;
		} 
		else if (shiftEvaluation > 70.0f) { 
			shiftEvaluationValue = 0.6f + 0.1f*(shiftEvaluation-70)/10;
		} 
		else if (shiftEvaluation > 50.0f) { 
			shiftEvaluationValue = 0.4f + 0.1f*(shiftEvaluation-50)/20;
		} 
		else if (shiftEvaluation > 30.0f) { 
			shiftEvaluationValue = 0.2f + 0.1f*(shiftEvaluation-30)/20;
		} 
		else {
			shiftEvaluationValue = 0.0f + 0.1f*shiftEvaluation/30;
		}

		// Lower is better. Under 0.01 gives 1.0, 0.15 gives 0.6 + 0.1 × (1 − 0.5) = 0.65, and 0.5
		// or more gives 0.
		float startEvaluation = playerVehicleController.StartEvaluation;
		float startEvaluationValue = 0.0f;
		if (startEvaluation < 0.01f) {
			startEvaluationValue = 1.0f;
		}
		else if (startEvaluation < 0.1f) { 
			startEvaluationValue = 0.8f + 0.1f*(1.0f-(startEvaluation-0.01f)/0.09f);
		} 
		else if (startEvaluation < 0.2f) { 
			startEvaluationValue = 0.6f + 0.1f*(1.0f-(startEvaluation-0.1f)/0.1f);
		} 
		else if (startEvaluation < 0.3f) { 
			startEvaluationValue = 0.4f + 0.1f*(1.0f-(startEvaluation-0.2f)/0.1f);
		} 
		else if (startEvaluation < 0.4f) { 
			startEvaluationValue = 0.2f + 0.1f*(1.0f-(startEvaluation-0.3f)/0.1f);
		} 
		else {
			startEvaluationValue = 0.0f + 0.1f*(1.0f-Mathf.Clamp01((startEvaluation-0.4f)/0.1f));
		}

		// Control comes raw from the mode's own source and is not banded like the others; FIRERAMP
		// divides its ring value by 5.
		float controlEvaluation;
		if (gpType == Gameplay.GameplayType.RACE) {
			controlEvaluation = Gameplay.Instance.ChallengeControlEvaluation();
		}
		else if (gpType == Gameplay.GameplayType.RAMP) {
			controlEvaluation = (playerRef.GetComponent<RampEvents>() as RampEvents).ControlEvaluation();
		}
		else if (gpType == Gameplay.GameplayType.FIRERAMP) {
			controlEvaluation = Gameplay.Instance.RingControlEvaluation / 5f;
		}
		else if (gpType == Gameplay.GameplayType.TWOWHEELS) {
			controlEvaluation = (playerRef.GetComponent<TwoWheelsRampEvents>() as TwoWheelsRampEvents).ControlEvaluation();
		}
		else if (gpType == Gameplay.GameplayType.DRIFT) {
			controlEvaluation =  Gameplay.Instance.DriftControlEvaluation();
		}
		else {
			controlEvaluation = playerVehicleController.ControlEvaluation();
		}
		
		float safetyEvaluation = Gameplay.Instance.SafetyEvaluation(); 
		float safetyEvaluationValue = 0.0f;
		// Lower is better. Under 0.5 gives 1.0, 3 gives 0.6 + 0.1 × (1 − 0.5) = 0.65, and 16 or
		// more gives 0.
		if (safetyEvaluation < 0.5f) {
			safetyEvaluationValue = 1.0f;
		}
		else if (safetyEvaluation < 2.0f) { 
			safetyEvaluationValue = 0.8f + 0.1f*(1.0f-(safetyEvaluation-0.5f)/1.5f);
		
		} 
		else if (safetyEvaluation < 4.0f) { 
			safetyEvaluationValue = 0.6f + 0.1f*(1.0f-(safetyEvaluation-2)/2);
		} 
		else if (safetyEvaluation < 8.0f) { 
			safetyEvaluationValue = 0.4f + 0.1f*(1.0f-(safetyEvaluation-4)/4);
		} 
		else if (safetyEvaluation < 12.0f) { 
			safetyEvaluationValue = 0.2f + 0.1f*(1.0f-(safetyEvaluation-8)/4);
		} 
		else {
			safetyEvaluationValue = 0.0f + 0.1f*(1.0f-Mathf.Clamp01((safetyEvaluation-12.0f)/4));
		}


		float speedEvaluation = Gameplay.Instance.SpeedEvaluation();
		float speedEvaluationValue = 0.0f;
		// Negative values give 1.0, 15 gives 0.6 + 0.1 × 0.5 = 0.65, and 50 or more gives 0.
		if (speedEvaluation < 0.0f) {
			speedEvaluationValue = 1.0f;
		}
		else if (speedEvaluation < 10f) { 
			speedEvaluationValue = 0.8f + 0.1f*(1.0f-speedEvaluation/10.0f);
		} 
		else if (speedEvaluation < 20f) { 
			speedEvaluationValue = 0.6f + 0.1f*(1.0f-(speedEvaluation-10)/10);
		} 
		else if (speedEvaluation < 30f) { 
			speedEvaluationValue = 0.4f + 0.1f*(1.0f-(speedEvaluation-20)/10);
		} 
		else if (speedEvaluation < 40f) { 
			speedEvaluationValue = 0.2f + 0.1f*(1.0f-(speedEvaluation-30)/10);
		} 
		else {
			speedEvaluationValue = 0.0f + 0.1f*(1.0f-Mathf.Clamp01((speedEvaluation-40.0f)/10));
		}

		// Configure reward screen from gameplay pseudo interface
		float rewHalfTime = Gameplay.Instance.RewHalfTime;
		float rewSpeedAtFinish = Gameplay.Instance.RewSpeedAtFinish;
		float rewAvg = Gameplay.Instance.RewAvg;

		// Configure level custom information for reward screen from gameplay pseudo iterface
		float speedMax = Gameplay.Instance.SpeedMax;

		// May be replaced by -1 below for modes without a finish time.
		float rewTimeAtFinish = Gameplay.Instance.RewTimeAtFinish;
		
		// Configure level counters for reward screen from gameplay pseudo interface
		int rewCounterDone = 0;
		int rewCounterTot = 0;
		float rewCounterMeters = 0.0f;
		// -1 marks a value that does not apply to the mode. Counters and meters stay 0 for modes
		// without a case.
		switch (gpType)
		{
		case Gameplay.GameplayType.SLALOM:
			rewCounterDone = Gameplay.Instance.PinOkCount;
			rewCounterTot = Gameplay.Instance.PinTotCount;
			break;
		case Gameplay.GameplayType.HAYBALE:
			rewCounterDone = Gameplay.Instance.HayBalesTaken;
			rewCounterTot = Gameplay.Instance.HayBalesCount;
			break;
		case Gameplay.GameplayType.RAMP:
			rewCounterMeters = Gameplay.Instance.RampMeters;
			rewTimeAtFinish = -1.0f;
			rewHalfTime = -1.0f;
			break;
		case Gameplay.GameplayType.TWOWHEELS:
			rewCounterMeters = Gameplay.Instance.TwoWheelsDist;
			rewTimeAtFinish = -1.0f;
			rewHalfTime = -1.0f;
			break;
		case Gameplay.GameplayType.DRIFT:
			rewTimeAtFinish = -1.0f;
			rewHalfTime = -1.0f;
			
			if (Gameplay.Instance.gameOverType == Gameplay.GameOverType.WALL
			    || Gameplay.Instance.gameOverType == Gameplay.GameOverType.TOOSLOW)
			{
				rewCounterMeters = -1.0f;
			}
			else
			{
				// Truncates to two decimals: 12.347 becomes 1234, then 12.34.
				rewCounterMeters =  Mathf.FloorToInt(Gameplay.Instance.DriftMeters*100)*0.01f;
			}
			break;
		}
	
		// Setup Interface to be shown
		int offgameState = HotRodInterface.RewardPage;
		// The loading page is shown before the async scene load begins.
		HotRodInterface.Instance.State = HotRodInterface.LoadingPage;
		
		AsyncOperation loading= Application.LoadLevelAsync("empty_scene");	
		yield return loading;
		
		// Runs after the empty scene has finished loading, so level assets are no longer
		// referenced by a loaded scene.
		Resources.UnloadUnusedAssets();	
		
		yield return new WaitForEndOfFrame();
		
		// Results are pushed after the load and a frame wait; the reward page state is set only
		// after every field is filled.
		HotRodInterface.Instance.rewHalfTime = rewHalfTime;
		HotRodInterface.Instance.rewSpeedAtFinish = rewSpeedAtFinish;
		HotRodInterface.Instance.rewAvg = rewAvg;
		HotRodInterface.Instance.rewTimeAtFinish = rewTimeAtFinish;
		HotRodInterface.Instance.gameplayType = gpType;
		HotRodInterface.Instance.rewCounterDone = rewCounterDone;
		HotRodInterface.Instance.rewCounterTot = rewCounterTot;
		HotRodInterface.Instance.rewCounterMeters = rewCounterMeters;
		HotRodInterface.Instance.shiftEvaluation = shiftEvaluationValue;
		HotRodInterface.Instance.startEvaluation = startEvaluationValue;
		HotRodInterface.Instance.safetyEvaluation = safetyEvaluationValue;
		HotRodInterface.Instance.speedEvaluation = speedEvaluationValue;
		HotRodInterface.Instance.controlEvaluation = controlEvaluation;
		HotRodInterface.Instance.rewardSequenceDone = false;
		HotRodInterface.Instance.SetupRewardProposalInfo(proposalManager.GetProposalById(proposalManager.GetProposalId()), finishGood);
		HotRodInterface.Instance.energyOnStart = energyOnStart;
		
		HotRodInterface.Instance.State = offgameState; 
		
		// Only the statistics counters change here. FIRERAMP has no case, so it gets no per-mode
		// counter or achievement.
		if (finishGood) {
			userProfile.totalWon++;
		}
		else {
			userProfile.totalLost++;
		}
		switch (gpType)
		{
		case Gameplay.GameplayType.RACE:
			userProfile.challengeDone++;
			achievements.AchievementEvent(Achievements.AchievementType.CHALLENGE);
			break;
		case Gameplay.GameplayType.TIMEATTACK:
			userProfile.timeAttackDone++;
			achievements.AchievementEvent(Achievements.AchievementType.TIMEATTACK);
			break;
		case Gameplay.GameplayType.DRIFT:
			userProfile.driftDone++;
			achievements.AchievementEvent(Achievements.AchievementType.DRIFT);
			break;
		case Gameplay.GameplayType.SLALOM:
			userProfile.slalomDone++;
			achievements.AchievementEvent(Achievements.AchievementType.SLALOM);
			break;
		case Gameplay.GameplayType.HAYBALE:
			achievements.AchievementEvent(Achievements.AchievementType.CRASH);
			userProfile.crashDone++;
			break;
		case Gameplay.GameplayType.TWOWHEELS:
			achievements.AchievementEvent(Achievements.AchievementType.TWOWHEELS);
			userProfile.twoWheelsDone++;
			break;
		case Gameplay.GameplayType.RAMP:
			achievements.AchievementEvent(Achievements.AchievementType.JUMP);
			userProfile.rampDone++;
			break;
		}

		// Only positive half times count, so the -1 from ramp and drift modes is skipped; lower is
		// better, a stored value of 0 or less counts as unset, and only owned cars qualify.
		if (rewHalfTime > 0)
		{
			if (rewHalfTime < userProfile.bestHalfTime || userProfile.bestHalfTime <= 0)
			{
				if (showRoom.selectedVehicle.owned)
				{
					userProfile.bestHalfTime = rewHalfTime;
				}
			}
		}
		// The record is truncated to int, ignores DRIFT, and is kept only for an owned car.
		if (speedMax > 0)
		{
			if (speedMax > userProfile.speedMax)
			{
				if (gpType != Gameplay.GameplayType.DRIFT)
				{
					if (showRoom.selectedVehicle.owned)
					{
						userProfile.speedMax = (int)speedMax;
					}
				}
			}
		}

		// Saves the profile without flushing.
		userProfile.SaveUserProfile();
	}

	public void ReturnToParlor()
	{
		GameObject managersGo = GameObject.FindGameObjectWithTag("Managers");
		managersGo.transform.parent = null;
		
		Proposal proposal = proposalManager.GetProposalById(proposalManager.GetProposalId());
		// The current proposal is marked played even if the race never started.
		proposal.alreadyPlayed = true;

		// End-of-race damage and consumable use are applied only once gameplay has moved past INIT
		// and VOID.
		if (Gameplay.Instance.State != (int)Gameplay.States.INIT && Gameplay.Instance.State != (int)Gameplay.States.VOID)
		{
			SaveVehicleEndRaceStatus();
		}

		DisequipConsumables();
		proposalManager.SaveProposals();
		// Going through LoadMapScene loads the empty scene from a level, or just switches the page
		// otherwise.
		LoadMapScene();
	}

	public void ReturnToStartPage(bool from3D=false)
	{
		GameObject managersGo = GameObject.FindGameObjectWithTag("Managers");
		managersGo.transform.parent = null;
		
		// Stored in a field because ReturningToStartPage reads it later.
		returnToStartPageFrom3D = from3D;
		
		if (returnToStartPageFrom3D)
		{
			DisequipConsumables();
		}

		sceneName = "hot_rod";

		StartCoroutine(ReturningToStartPage());
	}
	
	[NonSerialized]
	protected bool returnToStartPageFrom3D = false;
	
	private IEnumerator ReturningToStartPage()
	{
		// Reactivates the energy manager that LoadLevel deactivated.
		energyManager.ActivateEnergyManager();
		int offgameState=HotRodInterface.StartPage;
		if (returnToStartPageFrom3D)
		{
			if (Gameplay.Instance.status==Gameplay.GameplayStatus.ENDGOOD || Gameplay.Instance.status==Gameplay.GameplayStatus.ENDBAD)
			{
				offgameState = HotRodInterface.PubPage;
			}
		}
		
		HotRodInterface.Instance.State = HotRodInterface.LoadingPage;
		
		// Only a different scene is loaded; the start page controller is then told to start. In
		// the same scene, only the interface page changes.
		if (Application.loadedLevelName!=sceneName)
		{
			
			AsyncOperation loading=Application.LoadLevelAsync(sceneName);
			
			yield return loading;
			
			yield return new WaitForEndOfFrame();
			
			StartPageController.Instance.SendMessage("OnStartPageStarted");
		}
		else
		{
			yield return new WaitForEndOfFrame();
			
			HotRodInterface.Instance.State = HotRodInterface.StartPage; 
		}		
	}
	
	public void OnStartPagerEntered()
	{
		if (LevelRoot.Instance!=null)
		{
			// The managers are reparented under LevelRoot only when a LevelRoot exists.
			LevelRoot.Instance.BroadcastMessage("OnStartPageEnter");
			GameObject managersGo = GameObject.FindGameObjectWithTag("Managers");
			managersGo.transform.parent = LevelRoot.Instance.transform;
		}
	}
	
	public void OnStartPagerExit()
	{
		// Detaches the managers from the start page hierarchy.
		GameObject managersGo = GameObject.FindGameObjectWithTag("Managers");
		managersGo.transform.parent = null;
	}
	
	private string GetScene(Gameplay.GameplayType gameplayType)
	{
		// A RACE proposal that is hard or has a positive showdown race number uses "level"; every
		// other RACE, and every other mode, uses "level_special".
		switch (gameplayType)
		{
		case Gameplay.GameplayType.RACE:
			Proposal proposal = proposalManager.GetProposalById(proposalManager.GetProposalId());
			if (proposal.hard || proposal.showdownRaceNum>0)
				return "level";
			else
				return "level_special";			
		default:
			return "level_special";
		}		
	}
	
	public void LoadLevel()
	{		
		// The energy manager is paused and the music stopped for the whole level;
		// ReturningToStartPage reactivates it.
		energyManager.DeactivateEnergyManager();
		
		GameSounds.Instance.StopMusicSource();
		HotRodInterface.Instance.State = HotRodInterface.LoadingPage;
		sceneName= GetScene(Instance.GameplayType);
		
		StartCoroutine(LoadingLevel());
	}
	
	private IEnumerator LoadingLevel()
	{
		// Load level scene
		AsyncOperation loading= Application.LoadLevelAsync(sceneName);	
		// Waits for the load and one end of frame before looking up LevelRoot and the managers.
		yield return loading;
		
		yield return new WaitForEndOfFrame();
		
		// Attach managers to the level 
		GameObject managersGo = GameObject.FindGameObjectWithTag("Managers");
		// Attaches the managers to the newly loaded level root.
		managersGo.transform.parent = LevelRoot.Instance.transform;		
		
		// DisequipConsumables is called after the level has loaded.
		DisequipConsumables();
		Resources.UnloadUnusedAssets();
		
		yield return new WaitForEndOfFrame();
		
		
		// Launch the gameplay
		Gameplay.Instance.OnStart();
		// Gameplay.OnStart runs before the state is set to INIT.
		Gameplay.Instance.State = (int)Gameplay.States.INIT; 
	}
	
	public void LoadStatsScene()
	{
		// Already in the empty scene, only the page changes; otherwise the empty scene is loaded
		// first, and the stats page is shown after one more frame.
		if (Application.loadedLevelName.Equals("empty_scene"))
		{
			if (HotRodInterface.Instance != null) {
				HotRodInterface.Instance.State = HotRodInterface.StatsPage;				
			}
		}
		else
		{
			HotRodInterface.Instance.State = HotRodInterface.EmptyPage;
			SceneName = "empty_scene";
			StartCoroutine(LoadingStatsScene());	
		}
	}
	
	private IEnumerator LoadingStatsScene()
	{
		AsyncOperation loading= Application.LoadLevelAsync(sceneName);		
		yield return loading;
		yield return new WaitForEndOfFrame();		
		HotRodInterface.Instance.State = HotRodInterface.StatsPage;		
	}
	
	public void LoadCreditsScene()
	{
		// Same pattern as LoadStatsScene, ending on the credits page.
		if (Application.loadedLevelName.Equals("empty_scene"))
		{
			if (HotRodInterface.Instance != null) {
				HotRodInterface.Instance.State = HotRodInterface.CreditsPage;				
			}
		}
		else
		{
			HotRodInterface.Instance.State = HotRodInterface.EmptyPage;
			SceneName = "empty_scene";
			StartCoroutine(LoadingCreditsScene());	
		}
	}
	
	private IEnumerator LoadingCreditsScene()
	{
		AsyncOperation loading= Application.LoadLevelAsync(sceneName);
		yield return loading;
		yield return new WaitForEndOfFrame();
		HotRodInterface.Instance.State = HotRodInterface.CreditsPage;
	}
	
	public void LoadMapScene()
	{
		// Any scene whose name contains "level", including "level_special", goes through loading
		// the empty scene; any other scene just shows the pub page.
		if (Application.loadedLevelName.Contains("level"))
		{
			HotRodInterface.Instance.State = HotRodInterface.EmptyPage;
			SceneName = "empty_scene";
			StartCoroutine(LoadingMapScene());						
		}
		else
		{
			if (HotRodInterface.Instance != null) {
				HotRodInterface.Instance.State = HotRodInterface.PubPage;			
			}
		}
	}
	
	private IEnumerator LoadingMapScene()
	{
		AsyncOperation loading= Application.LoadLevelAsync(sceneName);		
		yield return loading;
		yield return new WaitForEndOfFrame();		
		HotRodInterface.Instance.State = HotRodInterface.PubPage;		
	}	
	
	public void LoadFinalReward()
	{
		// The garage scene loads as the backdrop for the final reward page.
		SceneName = "garage";
		
		HotRodInterface.Instance.State = HotRodInterface.EmptyPage;
		
		StartCoroutine(LoadingGarageForFinalReward());
	}
	
	private IEnumerator LoadingGarageForFinalReward()
	{
		// Load garage scene
		AsyncOperation loading= Application.LoadLevelAsync(sceneName);		
		yield return loading;
		
		yield return new WaitForEndOfFrame();
		// Garage objects are told to start after the load and one frame.
		LevelRoot.Instance.BroadcastMessage("OnGarageStarted");
		
		// The garage scene is the backdrop; once its page is up the final reward page replaces it.
		while(HotRodInterface.Instance.State != HotRodInterface.GaragePage)
			yield return null;
		// Set only once the garage has switched the interface to its own page.
		HotRodInterface.Instance.State = HotRodInterface.FinalRewardPage;
	}
	
	public void LoadGarageFromLevel()
	{
		// Notify level we are leaving level
		base.gameObject.BroadcastMessage("OnRaceEnded");
		
		// Detach managers from level
		GameObject managersGo = GameObject.FindGameObjectWithTag("Managers");
		// Leaves the level the same way GoToReward does: broadcast, then detach the managers.
		managersGo.transform.parent = null;
		
		SceneName = "garage";
		
		HotRodInterface.Instance.State = HotRodInterface.EmptyPage;
		
		StartCoroutine(LoadingGarage());
	}
	
	public void LoadGarage()
	{
		// Loads the garage without the race-ended broadcast or the manager detach done by
		// LoadGarageFromLevel.
		SceneName = "garage";
		
		HotRodInterface.Instance.State = HotRodInterface.EmptyPage;
		
		StartCoroutine(LoadingGarage());
	}
	
	private IEnumerator LoadingGarage()
	{
		// Load garage scene
		AsyncOperation loading= Application.LoadLevelAsync(sceneName);		
		yield return loading;
		
		yield return new WaitForEndOfFrame();		
		// Same post-load step as LoadingGarageForFinalReward, without the final reward page.
		LevelRoot.Instance.BroadcastMessage("OnGarageStarted");
	}
	public void LoadShowRoom()
	{
		// The showroom controller starts after the load and one frame.
		SceneName = "showroom";
		
		HotRodInterface.Instance.State = HotRodInterface.EmptyPage;
		
		StartCoroutine(LoadingShowRoom());
	}
	
	private IEnumerator LoadingShowRoom()
	{
		// Load showroom scene
		AsyncOperation loading= Application.LoadLevelAsync(sceneName);		
		yield return loading;
		
		yield return new WaitForEndOfFrame();		
		
		ShowroomController.Instance.OnStart();		
	}

	public void LoadExternalXmls()
	{
		StartCoroutine(LoadXmls());
	} 

	protected IEnumerator LoadXmls()
	{
		// forWeb selects the "Web" file names or assets.
		bool forWeb = !MobileVersion;

		if (DebugVersion)
		{			
			// All three requests start before any is awaited; they are then awaited in order.
			WWW www1 = new WWW(CoreUtils.GetFullPath(forWeb?"Export/ProposalsWeb.xml":"Export/Proposals.xml",true));	
			WWW www2 = new WWW(CoreUtils.GetFullPath(forWeb?"Export/EpisodesWeb.xml":"Export/Episodes.xml",true));	
			WWW www3 = new WWW(CoreUtils.GetFullPath(forWeb?"Export/CharactersWeb.xml":"Export/Characters.xml",true));	
			
			yield return www1;
			
			proposalsXmlForWebPlayer = www1.text;

			yield return www2;
			
			episodesXmlForWebPlayer = www2.text;

			yield return www3;

			charactersXmlForWebPlayer = www3.text;



		}
		else
		{
			// Takes the text straight from the assigned assets, then waits one frame.
			proposalsXmlForWebPlayer = forWeb?proposalsXmlWeb.text:proposalsXml.text;
			episodesXmlForWebPlayer = forWeb?episodesXmlWeb.text:episodesXml.text;
			charactersXmlForWebPlayer = forWeb?charactersXmlWeb.text:charactersXml.text;

			yield return new WaitForEndOfFrame();
		}
		
		// The ProposalManager exists only from this point on the web player, so StartGame runs
		// here rather than from Start.
		proposalManager = new ProposalManager(proposalsXmlForWebPlayer, episodesXmlForWebPlayer, charactersXmlForWebPlayer);

		yield return new WaitForEndOfFrame();

		StartGame();
	}

	public void InitializeGarage()
	{
		// Runs the garage post-load broadcast after one frame, without loading a scene.
		StartCoroutine(SetupGarage());		
	}


	
	private IEnumerator SetupGarage()
	{
		yield return new WaitForEndOfFrame();
		LevelRoot.Instance.BroadcastMessage("OnGarageStarted");
	}
	
	public void InitializeShowRoom()
	{
		// Runs the showroom controller start after one frame, without loading a scene.
		StartCoroutine(SetupShowRoom());		
	}
	
	private IEnumerator SetupShowRoom()
	{
		yield return new WaitForEndOfFrame();		
		ShowroomController.Instance.OnStart();		
	}
	
	public void InitializeStartPage()
	{
		// Broadcasts OnStartPageStarted to LevelRoot after one frame, without loading a scene.
		StartCoroutine(SetupStartPage());
	}
	
	private IEnumerator SetupStartPage()
	{
		yield return new WaitForEndOfFrame();
		LevelRoot.Instance.BroadcastMessage("OnStartPageStarted");
	}
	
	public void InitializeLevel()
	{
		// Sets up and starts gameplay in the already loaded level scene.
		StartCoroutine(SetupLevel());
	}
	
	private IEnumerator SetupLevel()
	{
		// Waits two ends of frame before touching Gameplay and the proposal data.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		// A "level_special" scene runs as DRIFT and any other scene as RACE; the choice is copied
		// into GameCore's GameplayType.
		if (Application.loadedLevelName.Equals("level_special"))
		{			
			Gameplay.Instance.gameplayType = Gameplay.GameplayType.DRIFT;
		}
		else
		{
			Gameplay.Instance.gameplayType = Gameplay.GameplayType.RACE;
		}
		
		GameCore.Instance.GameplayType = Gameplay.Instance.gameplayType;
		
		
		ProposalManager proposalManager = GameCore.Instance.proposalManager;
		
		// The character with id "B" must exist; it gets the vehicle id "charger_oldie" and an
		// aggressiveness of 0 before becoming the Enemy.
		Character pilotCharacter = proposalManager.GetCharacterById("B");
		
		pilotCharacter.vehicleId = "charger_oldie";
		
		pilotCharacter.aggressiveCoeff = 0.0f;

		
		GameCore.Instance.Enemy = pilotCharacter;
		
		// Gameplay starts first; then the in-game page is shown.
		Gameplay.Instance.OnStart();					
		HotRodInterface.Instance.State = HotRodInterface.IngamePage; 		
	}
}
