using UnityEngine;
using System;
using System.Collections.Generic;

using pumpkin.display;
using pumpkin.events;
using pumpkin.text;

using Prefs = Supporting.Prefs;
using static Gameplay;

#if UNITY_IOS
#elif UNITY_ANDROID
#else
#endif

using DALTETEC;
using DALTETEC.Core;
using DALTETEC.UI;

using Classes;
using static Classes.ShowRoom;


public partial class HotRodInterface : DALTETEC.UI.UIController {

	public const int Preload = -1;
	public const int StartPage = 0;
	public const int LoadingPage = 1;
	public const int IngamePage = 2;
	public const int PausePage = 3;
	public const int RewardPage = 4;
	public const int PubPage = 5;
	public const int GaragePage = 6;
	public const int ShowroomPage = 7;
	public const int OptionsPage = 8;
	public const int EmptyPage = 9;
	public const int CheatPage = 10;
	public const int NoInterfacePage = 11;
	public const int StatsPage = 12;
	public const int CreditsPage = 13;
	public const int FinalRewardPage = 14;
	
	private int currentAnim = 0;
	
	private bool moveCrown = false;
	private bool moveCrownStarted = false;
	private Vector2 moveCrownStartPos;
	
	// star won/crown won anim
	protected float starWonAnimTime;
	protected MovieClip starWonAnimMc;
	protected MovieClip starWonAnimStarMc;
	protected MovieClip eventStarMc;
	protected Vector2 starWonEventStarMcPos;
	
	protected float starWonToCrownAnimTime;
	protected MovieClip moveCrownMc;
	protected float moveCrownTime = Prefs.moveCrownTime;
	
	// unlock anim
	protected float unlockAnimTime;
	protected List<MovieClip> unlockMcList = new List<MovieClip>();
	protected List<Vector2> unlockMcStartPos = new List<Vector2>();
	
	protected int prevPage = -1;
	protected int prevPageBeforeOptions = -1;
	
	protected DisplayObject lastMouseDownTarget = null;
	
	protected HotRodOffgameSoundsManager offgameSoundsManager;
	
	protected bool mustShowRewardNegativePopup = false;
	protected float rewardNegativeFeedbackEndedTime = 0;
	protected int proposalLostCounter = 0;
	
	protected float tutorialHideButtonTime = 0;
	
	protected bool tutorialSkipWithTouch = false;
	protected bool tutorialSkipWithTouchWithAcc = false;
	protected bool tutorialSkipWithTouchWithChangeGear = false;
	protected bool tutorialSkipWithTouchWithNitro = false;
	protected bool tutorialSkipWithTouchAnyKey = false;
	
	//Save the type of tutorial got shown to be more flexible when hiding it.
	protected TutorialType tutorialTypeShowed = TutorialType.None;
	
	
	#region FSM
	
	static Dictionary<string, int> fsmStateMap1 = null;
	static Dictionary<string, int> fsmStateMap2 = null;
	static Dictionary<string, int> fsmStateMap3 = null;
	static Dictionary<string, int> fsmStateMap4 = null;
	static Action fsmAction1 = delegate() { };
	static Action fsmAction2 = delegate() { };
	#endregion
	#region FSM
	
	static Dictionary<string, int> fsmStateMap5 = null;
	static Dictionary<string, int> fsmStateMap6 = null;
	static Dictionary<string, int> fsmStateMap7 = null;
	static Dictionary<string, int> fsmStateMap8 = null;
	static Dictionary<string, int> fsmStateMap9 = null;
	static Action fsmAction3 = delegate() { };
	static Action fsmAction4 = delegate() { };
	#endregion
	#region FSM
	
	static Dictionary<string, int> fsmStateMap10 = null;
	static Dictionary<string, int> fsmStateMap11 = null;
	static Dictionary<string, int> fsmStateMap12 = null;
	static Action fsmAction5 = delegate() { };
	static Action fsmAction6 = delegate() { };
	static Action fsmAction7 = delegate() { };
	#endregion
	#region FSM
	
	static Dictionary<string, int> fsmStateMap13 = null;
	static Dictionary<string, int> fsmStateMap14 = null;
	static Action fsmAction8 = delegate() { };
	#endregion

	
	#region Ingame FSM primitives
	
	private VehiclePhysics vehiclePhysics;
	private VehicleTrackData vehicleTrackData;
	private VehicleTrackData vehicleAITrackData;
	
	protected Button btnPause;
	
	protected Stage stage;
	
	public float ScreenWidth;
	public float ScreenHeight;
	
	protected MovieClip mcControlTopPanel;
	protected MovieClip mcControlBottomPanel;
	protected MovieClip mcProgressPanel;
	protected MovieClip mcFade;
	
	protected MovieClip mcHudTime;
	protected TextField tfTimeSecs;
	protected TextField tfTimeMilliSecs;
	
	protected MovieClip mcCounterIcon;
	protected MovieClip mcCounters;
	protected Nullable<Vector2> mcCountersPos = null;
	protected TextField tfCounterDone;
	protected TextField tfCounterTot;
	
	protected MovieClip mcBrakeFeedback;
	
	protected MovieClip mcPopupPause;
	protected MovieClip btRestart;
	
	protected MovieClip mcNitro;
	protected MovieClip mcNosBar;
	
	//Tutorial bubbles MCs
	protected MovieClip mcTutorialTurbo;
	protected MovieClip mcTutorialGas;
	protected MovieClip mcTutorialShift;
	protected MovieClip mcTutorialGreenLight;
	protected MovieClip mcTutorialConsumable1;
	protected MovieClip mcTutorialConsumable2;
	protected MovieClip mcTutorialConsumable3;
	
	public bool nitro = false;
	protected float nitroValue = 0;
	protected bool brakeVisible = false;
	
	protected MovieClip mcLedRed;
	protected MovieClip mcLedGreen;
	protected MovieClip mcShiftUp;
	protected MovieClip mcShiftDown;
	protected MovieClip mcGas;
	protected MovieClip btBrake;
	
	protected MovieClip btPause;
	protected MovieClip btHelpWeb;
	
	protected MovieClip mcCar1;
	protected MovieClip mcCar2;
	protected float startTrackPos;
	protected float finishTrackPos;
	
	protected MovieClip mcMobilePopup;
	protected MovieClip btResumePopupButton;
	protected MovieClip mcInAppPopup;
	protected MovieClip mcConsumablePopup;
	
	//Tutorial text popup
	protected MovieClip mcTutorialPopup;
	protected MovieClip btTutorialPopupButton;
	
	protected MovieClip mcRPMbg;
	protected TextField tfGear;
	
	public bool gearUp;
	public bool gearDown;
	public bool gas;
	public bool brake;
	
	public bool kmhSmoothed;
	
	protected MovieClip mcKMHbg;
	protected MovieClip mcNeedle;
	
	protected MovieClip mcTfTipsWeb;
	
	protected float _kmh = 0;
	protected int _kmhInt = 0;
	
	protected float _rpm = 0;
	
	protected int _gear = 0;
	
	protected bool dashboardChanged = false;
	
	protected bool quitToParlor = false;
	
	protected MovieClip mcChangingEpisodePopup;
	protected string episodeCompletedId = null;

	protected MovieClip mcProposalAccomplishedPopup;
	protected bool proposalAccomplishedIntoPub = false;
	public bool showingRepairPopup = false;
	public bool rewardRepairPopupShowed = false;
	public bool rewardRepairPopupCompleted = false;
	public bool firstTimeCarDestroyedCase = false;
	public bool firstTimeCarDestroyedDoing = false;
	
	#endregion

	#region Pub page

	protected MovieClip mcPubPage;
	
	protected MovieClip mcPubBg;
	protected MovieClip mcStarChar;
	protected MovieClip mcEventPanel;
	protected MovieClip mcEventDescription;
	protected MovieClip btBarNext;
	protected MovieClip btBarNextWithCost;
	protected MovieClip btNotNow;
	
	protected TextField tfCharLabel;
    protected TextField tfChallengeLabel;
    protected TextField tfCostLabel;
    protected TextField tfWinLabel;
    protected TextField tfCostValue;
    protected TextField tfWinValue;
    protected TextField tfWinRespectValue;
	
	protected MovieClip mcPubProposalPopup;
	
	protected TextField tfPubPopupTitle;
    protected TextField tfPubPopupDesc;
    protected TextField tfPubPopupCostLabel;
    protected MovieClip mcPubPopupCost;
    protected TextField tfPubPopupWinLabel;
    protected MovieClip mcPubPopupWin;
	protected MovieClip mcPubPopupWin2;
    protected MovieClip mcPubPopupBtNo;
    protected MovieClip mcPubPopupBtYes;
	
	protected MovieClip mcCostOptions;
	protected MovieClip mcWinOptions;
	
	protected TextField tfDamage;
	protected TextField tfCrowns;
	protected TextField tfStars;
	protected TextField tfMoney;
	protected TextField tfCash;
	
	protected MovieClip btHome;
	protected MovieClip mcDropdownMenu;
	protected MovieClip btMenu;
	protected MovieClip btBack;
	protected MovieClip btLeft;
	protected MovieClip btRight;
	protected MovieClip mcTagName;
	protected MovieClip mcCharacter;
	protected MovieClip mcGenericPopup;
	
	protected MovieClip mcPopupNegativePubPage;
	protected MovieClip mcPopupNegativePubPageOk;
	protected NegativePopupType lastNegativePopupType;
	
	protected pumpkin.ui.CharactersSwiper charsSwiper;
	
	protected MovieClip mcPopupUnlock;
	protected MovieClip mcBlockInput;
	protected MovieClip mcBuyArrowForTutorial;
	
	protected float cashinTime;
	protected float cashinDelay;
	
	protected MovieClip mcMap;
	protected List<MovieClip> eventBtns;
	
	protected MovieClip mcBarBtGarageAnim;
	protected MovieClip mcBarBtShowroomAnim;
	protected MovieClip mcDxBtnsPubPageAnim;
	protected MovieClip mcDxBtnsPubPageAnimWithCost;
	protected MovieClip mcEpisodeAnimation;
	
	#endregion

	#region Garage & showroom pages
	
	protected MovieClip mcPubUnlockPopup;
	protected MovieClip btPubUnlockPopupLater;
	protected MovieClip btPubUnlockPopupShowroom;
	
	protected MovieClip mcRewFlag;
	protected bool crownWinPlaying;
	protected bool starWinPlaying;
	
	protected bool padUnlockPlaying;
	
	protected MovieClip mcPubPageShowroomBtIco;
	protected MovieClip mcPubPageGarageBtIco;
	
	protected List<DeliveryInfo> vehicleReadyNeedAdvise = new List<DeliveryInfo>();
	protected List<DeliveryInfo> addonReadyNeedAdvise = new List<DeliveryInfo>();
	
	protected bool starDownSoundPlayed = false;
	
	protected AddonDescription deliveryReadyAddonDescription = null;
	protected bool deliveryAdviseForAddon = false;
		
	#endregion

	#region Reward Page
	
	protected MovieClip mcDxRewButtonsAnim;
	protected MovieClip mcSxRewButtonsAnim;
	
	protected MovieClip mcRewardPage;
	
	protected MovieClip mcRewardChar;
	protected MovieClip mcRewData;
	protected MovieClip mcRewardGlowAnim;
	protected MovieClip mcRewardStatus;
	protected MovieClip mcRewardCup;
	protected MovieClip mcRewardRays;
	protected MovieClip mcRewardBubble;
	protected MovieClip mcRewardPanel;
	protected MovieClip mcRewardPos;
	protected MovieClip mcRewardNeg;
	protected MovieClip mcStart;
	protected MovieClip mcShift;
	protected MovieClip mcSpeed;
	protected MovieClip mcSafety;
	protected MovieClip mcControl;
	protected MovieClip mcRewardPanelBg;
	
	
	protected TextField tfRewardBubble;
	protected TextField tfChallengeCashLabel;
	protected TextField tfChallengeCashValue;
	
	protected int challengeScore;
	protected int challengeProposalPrize;
	
	protected MovieClip mcBuyStatus;
	protected MovieClip btBuyProposal;
	protected MovieClip btTryAgain;
	protected MovieClip btRewardShare;
	protected MovieClip btLeave;
	
	protected MovieClip mcRewardPopup;
	protected MovieClip mcRewardCharacter;
	protected MovieClip btRewardPopupOk;
	
	protected Proposal proposalFinished = null;
	
	protected bool cashInCompleted;
	public bool proposalFinishedWithSuccess;
	public bool proposalCompleted;
	
	protected Proposal rewardNegPropAux;
	
	// per checkare se sei stato catapultato
	// fuori dal negozio perche hai finito le street dell'episodio
	// oppure perche hai deciso di cambiare ambiente (interrompendo
	// le street dell'episodio).
	// Per evitare di testare tutto l'elenco impilato, deciso di verificare
	// se il player era a pub o meno. In pub, se il player arriva a reward
	// perche sbatte fuori le street dell'episodio, appena premuto
	// uno dei bottoni, va in reward->pub->changingEnvironment mentre
	// se va in reward->pub e poi accede al negozio (clicca su parlor),
	// ritorna a reward->pub con comingFromChangingEnvironment a false
	// siccome non ci e' mai stato e quindi quando clicca un bottone,
	// va direttamente nel negozio premendo quel certo edificio.
	protected bool comingFromChangingEnvironment;
	protected bool comingFromReward;
	
	protected PageFromSituation garageFromPage;
	protected PageFromSituation showroomFromPage;
	
	protected SkipRewardAnimSituation skipRewardAnimSituation;
	
	protected Proposal proposalToBuy;
	protected Proposal proposalToLook;
	
	protected Proposal proposalToBuyCar;
	
	public float shiftEvaluation;
	public float startEvaluation;
	public float safetyEvaluation;
	public float speedEvaluation;
	public float controlEvaluation;
	public float energyOnStart;

	
	protected bool rewardProposalPrizeDone = false;
	protected float rewardProposalPrizeTime = Prefs.rewardDefaultProposalPrizeTime;
	protected Vector2 rewardProposalPrizeStartPos;
	protected MovieClip rewardProposalPrizeMc;
	
	public bool rewardSequenceDone = false;
	protected float rewardEnterTime;
	protected float rewardStepTime = Prefs.rewardDefaultStepTime;
	protected bool rewardBarStartDone = false;
	protected bool rewardBarShiftDone = false;
	protected bool rewardBarSpeedDone = false;
	protected bool rewardBarSafetyDone = false;
	protected bool rewardBarControlDone = false;
	protected bool rewardAccomplishedDone = false;
	protected bool rewardBtnsShowDone = false;
	
	public float rewSpeedAtFinish;
	public float rewAvg;
	public float rewTimeAtFinish;
	
	public Gameplay.GameplayType gameplayType;
	
	public int rewCounterDone;
	public int rewCounterTot;
	public float rewCounterMeters;
	
	public bool proposalAlreadyWon = false;
	
	public bool userProfileStartContemplated = false;
	public bool userProfileChangeGearCounted = false;
	
	public bool rewardStartBarCounted = false;
	public bool rewardShiftBarCounted = false;
	public bool rewardSpeedBarCounted = false;
	public bool rewardSafetyBarCounted = false;
	public bool rewardControlBarCounted = false;
	
	public McRewBar mcRewBarStart;
	public McRewBar mcRewBarShift;
	public McRewBar mcRewBarSpeed;
	public McRewBar mcRewBarSafety;
	public McRewBar mcRewBarControl;
	
	private List<RewardBarScoreAnim> rewardBarScoreList = new List<RewardBarScoreAnim>();
	private int rewardBarScoreId = 0;
	private int rewardBarScoreIdMax = 20;

	protected MovieClip mcPopupRewardNegative;
	
	#endregion

	#region Final Reward page
	
	protected MovieClip mcFinalRewardPage;
	protected MovieClip mcFinalRewardPanel;
	protected MovieClip mcFinalRewButtonsAnimWeb;
	
	protected MovieClip mcPopupGoWeb;
	protected MovieClip btFinalPlayAgain;
	
	protected TextField tfFinalPerfectStartsLabel;
	protected TextField tfFinalPerfectStartsValue;
	protected TextField tfFinalPerfectShiftsLabel;
	protected TextField tfFinalPerfectShiftsValue;
	protected TextField tfTotalCashLabel;
	protected TextField tfTotalCashValue;
	protected TextField tfGoWeb;
	
	protected bool haveToSubmitScore = false;
	
	#endregion

	#region garage page
	
	protected MovieClip mcGaragePage;
	
	protected MovieClip btFullScreen;
	protected MovieClip btSmallScreen;
	
	protected MovieClip mcNavBar;
	protected MovieClip btGarageShop;
	protected MovieClip btHomeFromGarage;
	
	protected MovieClip mcTopStatusBar;
	
	protected MovieClip mcFlashDamage;
	protected MovieClip mcFlashRespect;
	protected MovieClip mcFlashMoney;
	protected MovieClip mcItemName;
	
	protected MovieClip mcDamageIconBlink;
	protected float damageIconBlinkTime = 0;
	protected bool energyBlinkOn = false;
	
	protected MovieClip btMoneyPlus;
	
	protected MovieClip mcScrollerBGFull;

	protected MovieClip btAerodynamic;
	protected MovieClip btEngine;
	protected MovieClip btVanities;
	protected MovieClip btConsumable;
	protected MovieClip btGarageNext;
	protected MovieClip btGaragePrev;
	
	protected MovieClip mcScrollerAerodynamic;
	protected MovieClip mcScrollerEngine;
	protected MovieClip mcScrollerVanities;
	protected MovieClip mcScrollerConsumable;
	
	protected MovieClip mcGaragePopup;
	protected MovieClip btGaragePopupOk;
	
	protected MovieClip mcGarageItemsAnim;
	protected MovieClip mcGarageLeftBottomAnim;
	protected MovieClip mcGarageRightBottomAnim;
	protected MovieClip mcGarageRightBottomDeliveryAnim;
	protected MovieClip mcRightTopAnim;
	
	protected MovieClip mcCarPerformance;
	protected MovieClip mcStrength;
	protected MovieClip mcGears;
	protected MovieClip mcPower;
	protected MovieClip mcGrip;
	protected MovieClip mcHandling;
	protected TextField tfStrength;
	protected TextField tfGears;
	protected TextField tfPower;
	protected TextField tfGrip;
	protected TextField tfHandling;
	
	/// VANITY PANELS
	protected MovieClip mcPanelVanities;
	protected MovieClip mcPanelMechanics;
	
	// DASHBOARD
	protected MovieClip btDashboardBuy;
	protected MovieClip mcBuyDashboardStatus;
	
	protected MovieClip mcBuyDeliveryButton;
	protected TextField tfDeliveryTimeLabel;
	protected AddonDescription addonDescriptionForDelivery = null;
	protected TextField tfDeliveryPriceLabel;
	protected bool inputEnabledBeforeAddonWithDeliveryPopup = true;
	
	protected MovieClip btDashboardEquipUnequip;
	// VANITIES - LIVERY
	protected MovieClip btVanitiesBuy;
	protected MovieClip btVanitiesEquipUnequip;
	protected TextField tfItemName;
	protected TextField tfItemNumber;
	protected TextField tfItemNumberTotal;
	protected TextField tfItemDescription;
	protected TextField tfItemLevel;
	protected MovieClip mcLockedPanel;
	protected TextField tfItemLocked;
	protected MovieClip mcClipRectItems;
	
	/// END VANITY PANELS
	
	protected float scrollerBtnsY = 0;
	
	protected bool fullscreenMode = false;
	
	protected bool garageVehicleSetupControllerChanged = false;
	protected VehicleSetupController vehicleSetupController;
	
	protected VanityItem[] mcVanLivery;
	protected VanityItem[] mcVanDecals;
	protected VanityItem[] mcVanPlates;
	protected VanityItem[] mcVanDashboards;

	protected VanityItem[] selectedVanity;
	
	protected ItemsCategories previousCategory = ItemsCategories.Count;
	protected ItemsCategories selectedCategory = ItemsCategories.Count;
	
	protected ScrollersBehaviour scrollersBehaviour = null;
	protected DALTETEC.uniSWF.ScrollingController lastScrollingCtrl = null;
	
	protected bool garageDraggingSession;
	protected int previousItemsSnapX = -1;
	protected GarageItem[] selectedGarageItems = null;
	
	protected float offsetX;
	
	protected float vanityOffsetX;
	
	protected VehicleInfo.ConfsetType selectedVanityCat;
	
	protected float loadLevelAfterBuyTimer = -1f;
	protected float showGarageGiftPopupTimer = -1f;
	
	protected bool scrollerStateSaved;
	
	protected MovieClip mcGoogle;
	protected MovieClip mcAmazon;
	protected MovieClip mcWindows;
	protected MovieClip mcApple;
	
	protected bool garageTabChanged = false;
	
	protected float proposalToBuySatisfiedTimer = 0;
	
	protected VehicleInfo vehicleInfoForDelivery = null;
	
	protected float lastNextPrevClickTime = 0;

	#endregion

	#region Showroom page

	public VehicleInfo unlockedVehicleInfo;
	public VehicleInfo buyCarVehicleInfo;
	public VehicleInfo deliveryReadyVehicleInfo;

	protected MovieClip mcShowroomPage;

	protected MovieClip mcShowroomBottomRightAnim;
	protected MovieClip mcShowroomBottomRightDeliveryAnim;
	protected MovieClip mcShowroomTopRightButtonAnim;
	
	protected MovieClip mcFullScreenSnapAnim;
	
	protected MovieClip btShowroomNext;

	protected TextField tfCarName;

	protected bool vehicleChanged;

	protected MovieClip mcCarName;
	
	protected MovieClip mcShowroomCarInteraction;

	#endregion

	#region Options page
	
	protected MovieClip mcOptionsPage;
	
	protected MovieClip btOptionsBack;
	
	protected MovieClip mcPanelOptions;
	
	protected MovieClip btRestorePurchases;
	protected MovieClip btMusicOff;
	protected MovieClip btMusicOn;
	protected MovieClip btSoundOn;
	protected MovieClip btSoundOff;
	protected MovieClip btOptionsHelp;
	protected MovieClip btInfo;
	protected MovieClip btCredits;
	protected MovieClip btStats;
	protected MovieClip btHelpOptions;
	
	protected TextField tfOptionsTitle;
	
	protected MovieClip mcCreditsPage;
	protected MovieClip mcCreditsPanel;
	protected TextField tfCreditsVersion;
	
	#endregion
	
	#region Stats page
	
	protected MovieClip mcStatsPage;
		
	protected MovieClip btStatsRight;
	protected MovieClip btStatsLeft;
	protected MovieClip mcStatsPlaceholder;
	protected TextField tfStatsHint;
		
	protected ScrollersBehaviour statsScrollerBehaviour = null;
	protected DALTETEC.uniSWF.ScrollingController statsScrollingController = null;
	
	// LEGACY: from old Stats Panels
	protected float panelsOffsetX;
	
	protected float statsPanelY;
	
	protected int previousStatsSnapX = -1;
	
	#endregion
	
	#region Start page
	protected MovieClip mcCheatClass;
	protected MovieClip mcStartPage;
	
	protected MovieClip mcStartPageBg;
	
	protected MovieClip btStartPagePlay;
	
	protected MovieClip mcMoneyBar;
	
	protected MovieClip mcStatusCarPercentageBar;
	protected MovieClip mcCarRepair;
	protected MovieClip mcRepairClip;
	protected MovieClip mcCarOrange;
	
	protected MovieClip mcCrownBar;
	
	protected MovieClip btMoreCrowns;
	
	protected MovieClip mcSxTopAnimSP;
	
	protected MovieClip mcSPBtContinueWeb;
	protected MovieClip mcSPBtPlayAnim;
	protected MovieClip mcSPBtGarageAnim;
	protected MovieClip mcSPBtShowroomAnim;
	
	protected MovieClip btOptions;
	protected MovieClip btShop;
	protected MovieClip btProfile;
	protected MovieClip btShowroom;
	protected MovieClip btGarage;
	protected MovieClip btParlor;
	protected MovieClip btNews;
	protected MovieClip btMoregames;
	protected MovieClip btFreeCoins;
	protected MovieClip btContinueSP;
	protected MovieClip btHighscore;
	
	protected MovieClip mcNorronorLogoWeb;
	protected MovieClip mcDaltetecLogo;
	
	protected MovieClip mcGamecenterPopup;
	protected MovieClip btAchievements;
	protected MovieClip btLeaderboard;
	protected MovieClip btCloseGamecenterPopup;
	
	// News integration
	protected HotRodNewsIntegration newsIntegration;
	protected List<DeliveryInfo> deliveries = new List<DeliveryInfo>();
	private int nextStateAfetStartpage;
	
	// Swipe untilities in startpage
	protected bool pressedSwipeTest = false;
	protected Vector2 pressedPosSwipeTest = new Vector2(-1920.0f, 0.0f);
	protected Vector2 prevPressedPosSwipeTest = new Vector2(-1920.0f, 0.0f);
	
	protected MovieClip mcTestForSwipeHolder;
	
	protected MovieClip mcTestForSwipeContainer;
	
	protected float deliveryStatusUpdateTimer = 1f;
	
	protected MovieClip mcStartPageShowroomBtIco;
	protected MovieClip mcStartPageGarageBtIco;
	
	#endregion

	#region Popup SP page
	
	protected MovieClip mcPopupSP;
	
	protected MovieClip btPopupSPYes;
	protected MovieClip btPopupSPNo;
	
	#endregion

	protected Button btnResume;
	protected Button btnRunAgain;
	protected Button btnQuit;
	
	protected UICollection pauseGroupUC;
	protected UICollection pauseGroupCC;

	public MovieClip mcFps;

	protected List<string> hints = new List<string>();
	protected List<int> hintsTextWidth = new List<int>();
	protected int currentHint = 0;

	protected List<TextField> tfHints = new List<TextField>();
	protected TextField tfHint2;
	protected TextField tfHint3;
	protected float hintPos;
	
	protected float _fadeEndTime = 0.0f;
	protected float _fadeStartTime = 0.0f;
	protected float _fadeStartValue = 0.0f;
	protected float _fadeEndValue = 0.0f;
	
	#region Popup repair
	
	protected MovieClip mcPopupRepair;

	protected MovieClip btPopupRepair;
	protected MovieClip btContinuePopupRepair;
	protected MovieClip mcPopupRepairIco;
	protected MovieClip mcPopupRepairMask;
	protected MovieClip mcPopupRepairClip;
	protected MovieClip mcPopupRepairOrange;
	protected MovieClip btRepair;
	protected TextField tfPopupRepairPercent;
	protected TextField tfPopupRepairTitle;
	protected TextField tfPopupRepairTimeLeft;
	protected TextField tfPopupRepairExtremeDamage;
	protected bool repairing = false;
	protected bool repairSoundPlaying = false;
	
	#endregion
	
	#region Popup social
	
	protected MovieClip mcSocialPopup;
	
	protected MovieClip btSocialTW;
	protected MovieClip btSocialFB;
	protected MovieClip btSocialClose;
	protected TextField tfTitle;

	#endregion
	
	protected MovieClip mcSharePopup;
	
	protected MovieClip btShareTW;
	protected MovieClip btShareFB;
	protected MovieClip btShareClose;
	protected TextField tfShareTitle;

	protected SharePopupType sharePopupType = SharePopupType.None;

	#region Popup shop
	
	protected MovieClip mcShopPopup;
	
	protected MovieClip btShopCoins;
	protected MovieClip btShopCrowns;
	protected MovieClip btShopClose;
	
	protected MovieClip btToggleCoinsIcon;
	protected MovieClip btToggleCrownsIcon;
	
	#endregion
	
	#region Flyiers
	
	protected Camera mainCamera;
	protected int pointFlyiersCounter = 0;
	protected Dictionary<Flyier.FlyierType, float> lastFlyerTime = new Dictionary<Flyier.FlyierType, float>();
	protected int simultaneouslyRandomDirIdx = 0;
	private int flyerindex = 0;
	
	#endregion
	
	//Episode progress stuff
	protected MovieClip mcEpisodeProgressAnim;
	protected MovieClip mcEpisodeIconProgressBarAnim;
	
	#region Popup event start help
	
	protected MovieClip mcPopupHelp;

	protected MovieClip btPopupHelpContinue;
	
	#endregion
}
