/*
 * Sets up the single UI controller for the game's pages and runs the in-race HUD and the
 * star-to-crown cash-in animation. The constructor claims the singleton slot, resets page-origin
 * state, registers enter, exec and exit handlers for each page id, and starts on the empty page.
 * Cash-in animations run through the FlashAnim queue, indexed by currentAnim: StartAnimation plays
 * a clip until its "end" frame script fires StopAnimation, which runs that entry's callback and
 * moves on. A callback may append entries while the queue runs, so OnStarStepShowed extends the
 * chain with the star-to-crown clip. HUD methods reset gauges for each gameplay type in
 * InitializeHud before a race, and OnStartRace turns controls on; the many fields below are state
 * shared with the rest of the partial class.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.text;
using DALTETEC.Core;
using DALTETEC.uniSWF;
using StateFunction = DALTETEC.Core.FSM.Object<DALTETEC.UI.UIController, int>.Function;

public partial class HotRodInterface : DALTETEC.UI.UIController {

    #region singleton
    protected static HotRodInterface instance = null;
    public static HotRodInterface Instance {
        get { return instance; }
    }

    public HotRodInterface()
    {
        // Casting to object forces a reference comparison instead of any overloaded == operator,
        // so constructing a second HotRodInterface while one exists fails this assert.
        Asserts.Assert(null == (object)instance);
        instance = this;
        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;
        unlockMcList = new List<MovieClip>();
        garageFromPage = PageFromSituation.none;
        showroomFromPage = PageFromSituation.none;
        skipRewardAnimSituation = SkipRewardAnimSituation.none;
        mcProposalAccomplishedPopup = null;
        mcChangingEpisodePopup = null;
        Localizations.Instance.initialize();
        InitializeHints();
        prevPage = CheatPage;

        // State -1 gets the same no-op delegate for enter, exec and exit, so switching to or from
        // it runs nothing.
        StateFunction emptyState = (self, time) => { };
        AddState(-1, emptyState, emptyState, emptyState);
        // Each AddState ties a page id to its enter, exec and exit handlers. Setting State to that
        // id is what switches pages.
        AddState(1, OnLoadingPageEnter, OnLoadingPageExec, OnLoadingPageExit);
        AddState(0, OnStartPageEnter, OnStartPageExec, OnStartPageExit);
        AddState(2, OnIngameEnter, OnIngameExec, OnIngameExit);
        AddState(9, OnEmptyPageEnter, OnEmptyPageExec, OnEmptyPageExit);
        AddState(5, OnPubPageEnter, OnPubPageExec, OnPubPageExit);
        AddState(4, OnRewardPageEnter, OnRewardPageExec, OnRewardPageExit);
        AddState(6, OnGaragePageEnter, OnGaragePageExec, OnGaragePageExit);
        AddState(7, OnShowroomPageEnter, OnShowroomPageExec, OnShowroomPageExit);
        AddState(8, OnOptionsPageEnter, OnOptionsPageExec, OnOptionsPageExit);
        AddState(CheatPage, OnCheatPageEnter, OnCheatPageExec, OnCheatPageExit);
        AddState(StatsPage, OnStatsPageEnter, OnStatsPageExec, OnStatsPageExit);
        AddState(CreditsPage, OnCreditsPageEnter, OnCreditsPageExec, OnCreditsPageExit);
        AddState(FinalRewardPage, OnFinalRewardPageEnter, OnFinalRewardPageExec, OnFinalRewardPageExit);
        // Starts on the empty page, so no real page's enter handler runs during
        // construction.
        State = EmptyPage;

        HotRodInAppManager.Instance.AndroidInitializeInapps();

        // Reuses the preloader's news integration when a Preloader exists; otherwise builds a new
        // one.
        if (Preloader.Instance != null)
            newsIntegration = Preloader.Instance.NewsIntegration;
        else
            newsIntegration = new HotRodNewsIntegration();
    }

    // Given co-ordinates in low resolution scale -- multiply by this factor to position in high resolution scale
    public static Vector2 lowResolutionScaleFactor = new Vector2(0.5f, 0.5f);
    public static Vector2 highResolutionScaleFactor = new Vector2(1.464f, 1.302f);

    #endregion

    #region JAVA paths

	public static string hotRodSwfPath = "Flash/hot_rod_challenge.swf:";
	public static string garageItemsSwfPath = "Flash/HR_garageitems.swf:";
	public static string backgroundsSwfPath = "Flash/backgrounds_1.swf:";
	public static string charactersSwfPath = "Flash/HR_chars.swf:";

	public static string dashboard_default = "Flash/hr_dashboard_default.swf";
    public static string dashboard_skull = "Flash/hr_dashboard_skull.swf";

	public string HotRodSwfPath { get { return hotRodSwfPath; } }

	#endregion
	
	#region animation handling
	
    /// <summary>
    /// Queue of clips and callbacks played one after another; currentAnim holds the index of the
    /// entry now playing. BeginCashIn clears it and resets the index.
    /// </summary>
    private List<AnimationFlash> FlashAnim = new List<AnimationFlash>();
    protected List<MovieClip> starWonToCrownAnimMc = new List<MovieClip>();
    protected List<Vector2> starWonToCrownAnimMcPos = new List<Vector2>();

    /// <summary>
    /// With a clip, this plays it from "start" and lets the "end" frame script call StopAnimation
    /// later. With no clip, it runs the callback at once and recurses to the next entry, so a run
    /// of clip-less entries finishes inside one call.
    /// </summary>
    private void StartAnimation(AnimationFlash af)
    {
        if (af.animMc != null)
        {
			af.animMc.gotoAndPlay("start");
			af.animMc.addFrameScript("end", StopAnimation);
        }
        else
        {
            if (af.callback != null)
                af.callback();

            currentAnim++;
            if (currentAnim < FlashAnim.Count)
                StartAnimation(FlashAnim[currentAnim]);
        }
    }

    /// <summary>
    /// The "end" script is removed after stopping so it cannot fire again if the clip is replayed.
    /// The callback runs before currentAnim advances, so an entry the callback appends is still
    /// caught by the Count check below.
    /// </summary>
    private void StopAnimation(pumpkin.events.CEvent evt)
    {
		FlashAnim[currentAnim].animMc.gotoAndStop("end");
		FlashAnim[currentAnim].animMc.addFrameScript("end", null);
		if (FlashAnim[currentAnim].callback != null)
            FlashAnim[currentAnim].callback();

        currentAnim++;
        if (currentAnim < FlashAnim.Count)
            StartAnimation(FlashAnim[currentAnim]);
    }

    /// <summary>
    /// Sets the horizontal scale of the pub page's crash clip to zero.
    /// </summary>
    public void ForceCrash()
    {
        mcPubPage.getChildByName<MovieClip>("mcCrash").scaleX = 0;
    }

    /// <summary>
    /// Last link of the cash-in chain: raises moveCrown, clears moveCrownStarted and replays the
    /// respect-transform clip from its "start" label.
    /// </summary>
    private void OnStarsAnimEnded()
    {
        moveCrown = true;
		MovieClip starToCrown = mcStarChar.getChildByName<MovieClip>("mcStarToCrown");
		MovieClip mcRespectTransformAnim = starToCrown.getChildByName<MovieClip>("mcRespectTransformAnim");
		mcRespectTransformAnim.gotoAndStop("start");
		mcRespectTransformAnim.play();
		moveCrownStarted = false;
    }

    /// <summary>
    /// Moves mcStarChar five frames past its current frame and queues the star-to-crown clip.
    /// Trace: the queue holds [starAnim] at index 0; this callback makes Count 2, StopAnimation
    /// then sets currentAnim to 1 and plays the new entry.
    /// </summary>
    private void OnStarStepShowed()
    {
		proposalFinished.starsDoneShowed = true;
		mcStarChar.gotoAndStop(mcStarChar.currentFrame + 5);

		// Start the star->respect transform
		MovieClip starToCrown = mcStarChar.getChildByName<MovieClip>("mcStarToCrown");
		starToCrown.gotoAndStop("start");
		FlashAnim.Add(new AnimationFlash(starToCrown, OnStarsAnimEnded));
    }

    /// <summary>
    /// Setting cashInCompleted lets SkipCashIn know the crowns were already reported, so
    /// OnCrownsCollected is not called twice for the same proposal.
    /// </summary>
    private void OnCrownsAdded()
    {
        GameCore.Instance.proposalManager.OnCrownsCollected(proposalFinished);
        FillStatusBar();
        cashInCompleted = true;
    }

    /// <summary>
    /// Input stays locked until EndCashIn unlocks it. The star child is chosen by
    /// proposal.starsStep, so starsStep 2 selects "mcStar2"; its "mcStarAnim" becomes the first
    /// queue entry.
    /// </summary>
    private void BeginCashIn(Classes.Proposal proposal)
    {
        LockInput();

        GameCore gameCore = GameCore.Instance;

            FlashAnim.Clear();
            currentAnim = 0;

            MovieClip currentStar = mcStarChar.getChildByName<MovieClip>("mcStar" + proposal.starsStep);
            currentStar.gotoAndStop("on");

            FlashAnim.Add(new AnimationFlash(currentStar.getChildByName<MovieClip>("mcStarAnim"), OnStarStepShowed));

            StartAnimation(FlashAnim[0]);
    }

    /// <summary>
    /// Records the start time and picks the wait before the cash-in ends: 2 s when the episode is
    /// changing, otherwise 0.5 s, plus 0.5 s when tutorial crowns were won. An episode change
    /// during the tutorial waits 2.5 s. The tutorial crowns timer is set one second ahead.
    /// </summary>
    private void StartEndCashInTimer()
    {
        GameCore gameCore = GameCore.Instance;

        if (gameCore._tutorialCrownsWon)
        {
            tutorialCrownsTime = TimeManager.Instance.MasterSource.TotalTime + 1f;
        }

        cashinTime = TimeManager.Instance.MasterSource.TotalTime;
        if (CheckChangingEpisode())
        {
            cashinDelay = 2f;
        }
        else
        {
            cashinDelay = 0.5f;
        }

        if (gameCore._tutorialCrownsWon)
        {
            cashinDelay += 0.5f;
        }
    }

    /// <summary>
    /// Acts only when the current proposal is of type CASH_IN. The episode-change popup is shown
    /// and confirmed straight away, so skipping moves on without waiting for the player.
    /// </summary>
    public void SkipCashIn()
    {
        if (GameCore.Instance.proposalManager.GetProposalById(GameCore.Instance.proposalManager.GetProposalId()).type == Classes.ProposalType.CASH_IN)
        {
            if (!cashInCompleted)
                OnCrownsAdded();

            if (CheckChangingEpisode())
            {
                ShowChangingEpisodePopup(GameCore.Instance.proposalManager.GetCurrentEpisode().id);
                OnChangingEpisodePopupOk();
            }
            else
            {
                LoadNextProposals();
            }
        }
    }

    /// <summary>
    /// Resetting cashinTime to -1 marks the cash-in timer as finished.
    /// </summary>
    private void EndCashIn()
    {
        cashinTime = -1;
        bool mustShowEpisodeEndPopup = true;
        // Input is unlocked in both branches. In the branch without an episode change it is
        // unlocked before the next proposals and the map scene load.
        if (CheckChangingEpisode())
        {
            if (mustShowEpisodeEndPopup)
            {
                ShowEndEpisodePopup(GameCore.Instance.proposalManager.GetCurrentEpisode().id);
            }
            else
            {
                GameCore.Instance._tutorialDone = true;
                GameCore.Instance.SaveTutorial();
                
                StartChangeEpisode();
            }
            
            UnlockInput();
        }
        else
        {
            UnlockInput();
            LoadNextProposals();
            GameCore.Instance.LoadMapScene();
        }
    }
    #endregion

    #region UI ingame

    public void SetWebTipsVisible( bool value )
    {
		bool testMode = true;
		if (!testMode)
		{
			mcTfTipsWeb.visible = value;

			if (value)
			{
				mcTfTipsWeb.play();
			}
			else
			{
				mcTfTipsWeb.stop();
			}
		}
    }

    public float Rpm()
    {
        return _rpm;
    }

    /// <summary>
    /// Only dashboard level 1 selects the skull dashboard. Level 0 and every other value, negative
    /// ones included, fall back to the default path.
    /// </summary>
    private string GetCurrentDashBoard()
    {
        switch (vehicleSetupController.vehicleInfo._dashBoardLevel)
        {
            case 0: return dashboard_default;
            case 1: return dashboard_skull;
            default: return dashboard_default;
        }
    }

    public void SetTrackInfo(float start, float finish)
    {
        startTrackPos = start;
        finishTrackPos = finish;
    }

    /// <summary>
    /// The setter stores the flag even when btBrake is still null, so a value set early is kept.
    /// </summary>
    public bool BrakeVisibility
    {
        get
        {
            return brakeVisible;
        }
        set
        {
            brakeVisible = value;
            if(btBrake != null)
                btBrake.visible = brakeVisible;
        }
    }
    /// <summary>
    /// Write-only. Enabling restores full scale and sets the button up again; disabling halves its
    /// scale and ghosts it. btBrake is used directly, so it must already be assigned.
    /// </summary>
    public bool EnableBrake
    {
        set
        {
                if (value)
                {
                    btBrake.scaleX = 1f;
                    btBrake.scaleY = 1f;
                    SetupButton(btBrake);
                }
                else
                {
                    btBrake.scaleX = .5f;
                    btBrake.scaleY = .5f;
                    GhostButton(btBrake);
                }
        }
    }
    /// <summary>
    /// Every assignment also resets gas to false, whether the pedal is being shown or hidden.
    /// </summary>
    public bool AccVisibility
    {
        get
        {
            return accVisible;
        }
        set
        {
            accVisible = value;
            if(mcGas != null)
                mcGas.visible = accVisible;
            gas = false;
        }
    }
    public float NitroValue
    {
        get
        {
            return nitroValue;
        }
        set
        {
            nitroValue = value;
        }
    }

    public void SetTimeVisibility(bool visibility)
    {
        mcHudTime.visible = visibility;
    }

    /// <summary>
    /// The substrings assume a fixed-width string from StringUtils.MillisecondsToTime. Characters
    /// 3–4 go to the seconds field and characters 6–7 go to the fractional field.
    /// </summary>
    public void UpdateTime(float time)
    {
        string t = StringUtils.MillisecondsToTime(time, true);
        tfTimeSecs.text = t.Substring(3, 2);
        tfTimeMilliSecs.text = t.Substring(6, 2);
    }

    public void SetCountersVisibility(bool visibility)
    {
        mcCounters.visible = visibility;
    }

    public void UpdateCounterDone(float value)
    {
        tfCounterDone.text = value.ToString();
    }

    public void UpdateCounterDoneColor(UnityEngine.Color color)
    {
        tfCounterDone.colorTransform = color;
    }

    public void UpdateCounterTot(float value)
    {
        tfCounterTot.text = value.ToString();
    }

	/// <summary>
	/// Star indices start at 0 while lightedStarNum counts lit stars. With starVisibleNum 3 and
	/// lightedStarNum 1, star 1 is "on", star 2 is "curr" and star 3 is "off". Zero visible stars
	/// hides mcStarChar.
	/// </summary>
	public void SetCharacterStars(int starVisibleNum, int lightedStarNum, float progress, int n_times)
    {
		mcStarChar.visible = starVisibleNum > 0;
		mcStarChar.gotoAndStop(starVisibleNum);

		for (int i = 0; i < starVisibleNum; ++i)
        {
			MovieClip star = mcStarChar.getChildByName<MovieClip>("mcStar" + (i+1));
			star.visible = true;

            if (i > lightedStarNum)
                star.gotoAndStop("off");
            else if (i < lightedStarNum)
                star.gotoAndStop("on");
            else
            {
                star.gotoAndStop("curr");
				MovieClip barFill = star.getChildByName<MovieClip>("mcStarBarFill");
				// The fill shows only with some progress on a star that needs more than one
				// completion; the background shows whenever n_times is above 1.
				barFill.visible = progress > 0 && n_times > 1;
				barFill.scaleX = 1f;
                barFill.scaleX = progress;
				star.getChildByName<MovieClip>("mcStarBarBg").visible = n_times > 1;

				MovieClip mcSparkleSmallAnim = star.getChildByName<MovieClip>("mcSparkleSmallAnim");
				MovieClip mcSparkleSmallAnimOnTitle = mcCostOptions.getChildByName<MovieClip>("mcSparkleSmallAnim");
				// When arriving from the reward page with the star unfinished, both sparkle clips
				// play once. Each hides itself and removes its own "end" script when it finishes.
				// Otherwise both are reset to frame 1 and hidden.
				if (comingFromReward && progress < 1f) {

					mcSparkleSmallAnim.gotoAndStop(1);
					mcSparkleSmallAnim.visible = true;
					mcSparkleSmallAnim.addFrameScript("end", n => {
						mcSparkleSmallAnim.visible = false;
						mcSparkleSmallAnim.addFrameScript("end", null);
					});
					mcSparkleSmallAnim.play();

					mcSparkleSmallAnimOnTitle.gotoAndStop(1);
					mcSparkleSmallAnimOnTitle.visible = true;
					mcSparkleSmallAnimOnTitle.addFrameScript("end", n => {
						mcSparkleSmallAnimOnTitle.visible = false;
						mcSparkleSmallAnimOnTitle.addFrameScript("end", null);
					});
					mcSparkleSmallAnimOnTitle.play();
				}
				else {
					mcSparkleSmallAnim.gotoAndStop(1);
					mcSparkleSmallAnim.visible = false;
					mcSparkleSmallAnimOnTitle.gotoAndStop(1);
					mcSparkleSmallAnimOnTitle.visible = false;
				}
            }

			// Stars already lit have their inner animation parked on its "stop" label.
			if (star.currentLabel.Equals("on"))
				star.getChildByName<MovieClip>("mcStarAnim").gotoAndStop("stop");
        }
    }

    /// <summary>
    /// Toggles the nitro level between 0 and 1; any nonzero level becomes 0. The bar sprite frame
    /// is read from vehicleInfo._nitroLevel, not from the NitroLevel value just set: frame 2 above
    /// zero, frame 1 otherwise.
    /// </summary>
    private void SwapNitro()
    {
        vehicleSetupController.NitroLevel = (vehicleSetupController.NitroLevel == 0) ? 1 : 0;
        nitroConsumeCoeff = vehicleSetupController.NitroConsumeCoeff;
		MovieClip mcNitroBarSprite = mcNosBar.getChildByName<MovieClip>("mcNitroBarSprite");
		mcNitroBarSprite.gotoAndStop(vehicleSetupController.vehicleInfo._nitroLevel > 0 ? 2 : 1);
    }

    public void SetupNitro(bool _hasNitro, float _nitroConsumeCoeff)
    {
        hasNitro = _hasNitro;
        nitroConsumeCoeff = _nitroConsumeCoeff;
    }

    private void HideMap()
    {
        mcProgressPanel.visible = false;
    }
    private void ShowMap()
    {
        mcProgressPanel.visible = true;
    }

    /// <summary>
    /// Scales the speed by 0.621371, the miles-per-kilometre factor, and truncates it, then
    /// left-pads with spaces to three characters, one per text field. For example, 100 becomes 62,
    /// shown as " 62". A result of four or more digits shows only its first three characters.
    /// </summary>
    public void UpdateSpeed(int speed)
    {
        speed = (int)(speed * 0.621371f);

        string stringSpeed = speed.ToString();
        if (stringSpeed.Length == 1)
            stringSpeed = "  " + stringSpeed;
        else if (stringSpeed.Length == 2)
            stringSpeed = " " + stringSpeed;

        for (int i = 0; i < 3; ++i )
            tfSpeed[i].text = stringSpeed[i].ToString();

    }

    /// <summary>
    /// Resets speed, rpm and controls before a race: shift-up is ghosted, gas is shown, brake and
    /// map are hidden and nitro is refilled to 100. Gameplay types missing from the switch keep the
    /// previous time and counter visibility. RAMP and TWOWHEELS move the counters 60 units above
    /// their stored position, while SLALOM and HAYBALE restore it. Those four cases read
    /// mcCountersPos.Value, so the position must be set.
    /// </summary>
    public void InitializeHud(Gameplay.GameplayType gameplayType)
    {
        _kmh = 0;
        _kmhInt = 0;
        kmhSmoothed = false;
        _rpm = 0.0f;
        highRpmTimer = -1.0f;
        UpdateSpeed(0);
        GhostButton(mcShiftUp);
        AccVisibility = true;
        BrakeVisibility = false;
        HideMap();
        mcLedRed.visible = false;
        mcLedGreen.visible = false;
        mcNitro.gotoAndStop(1);
		mcNosBar.gotoAndStop(1);
        mcNitro.mouseEnabled = false;
        nitroValue = 100;
        switch (gameplayType)
        {
            case Gameplay.GameplayType.BONUS:
                SetTimeVisibility(true);
                SetCountersVisibility(true);
                break;
            case Gameplay.GameplayType.RAMP:
                SetTimeVisibility(false);
                mcCounters.y = mcCountersPos.Value.y - 60;
                mcCounterIcon.visible = true;
                mcCounterIcon.gotoAndStop("meters");
                SetCountersVisibility(true);
                break;
            case Gameplay.GameplayType.DRIFT:
                SetTimeVisibility(false);
                mcCounterIcon.visible = true;
                mcCounterIcon.gotoAndStop("meters");
                SetCountersVisibility(false);
                EnableBrake = false;
                break;
            case Gameplay.GameplayType.TWOWHEELS:
                SetTimeVisibility(false);
                mcCounters.y = mcCountersPos.Value.y - 60;
                mcCounterIcon.visible = true;
                mcCounterIcon.gotoAndStop("meters");
                SetCountersVisibility(true);
                break;
            case Gameplay.GameplayType.RACE:
                SetTimeVisibility(false);
                break;
            case Gameplay.GameplayType.SLALOM:
                SetTimeVisibility(true);
                mcCounters.y = mcCountersPos.Value.y;
                mcCounterIcon.visible = true;
                mcCounterIcon.gotoAndStop("cones");
                SetCountersVisibility(true);
                break;
            case Gameplay.GameplayType.BURNOUT:
                SetTimeVisibility(false);
                break;
            case Gameplay.GameplayType.FIRERAMP:
                SetTimeVisibility(false);
                break;
            case Gameplay.GameplayType.TIMEATTACK:
                SetTimeVisibility(true);
                break;
            case Gameplay.GameplayType.HAYBALE:
                SetTimeVisibility(true);
                mcCounters.y = mcCountersPos.Value.y;
                mcCounterIcon.visible = true;
                mcCounterIcon.gotoAndStop("boxes");
                SetCountersVisibility(true);
                break;
        }
    }
    /// <summary>
    /// Meant to follow InitializeHud: enables shift-up and nitro, hides the gas pedal and shows the
    /// progress map.
    /// </summary>
    public void OnStartRace()
    {
        SetupButton(mcShiftUp);
        EnableNitro();
        AccVisibility = false;
        ShowMap();
    }
    public void OnRamp()
    {
        DisableNitro();
    }

    /// <summary>
    /// Both this and EnableNitro clear the nitro flag; they differ only in whether the nitro clip
    /// takes mouse input.
    /// </summary>
    public void DisableNitro()
    {
        mcNitro.mouseEnabled = false;
        nitro = false;
    }
    public void EnableNitro()
    {
        mcNitro.mouseEnabled = true;
        nitro = false;
    }
    public void DisableGearUp()
    {
        GhostButton(mcShiftUp);
        gearUp = false;
    }

    public void OnEndRace()
    {
        DisableNitro();
    }

    #endregion

    #region UI specific

    protected int moneyValue = 1000;
    protected bool inputEnabled = true;

	/// <summary>
	/// Tutorial timers start at -1, the same value EndCashIn writes back to cashinTime when its
	/// timer is done.
	/// </summary>
	protected float tutorialWelcomeToMapTime = -1;
	protected float tutorialClickOnMapTime = -1;
	protected float tutorialUnlockTime = -1;
	protected float tutorialMapPointersTime = -1;
    protected float tutorialCrownsTime = -1;
    protected float tutorialStarsWonTime = -1;
    protected float tutorialSpecialTwoWheelsAtStartTime = -1;
    protected float tutorialSpecialRampAtStartTime = -1;
    protected float tutorialSpecialDriftAtStartTime = -1;
	protected float tutorialStartTime = -1;
    protected float tutorialChangeGearTime = -1;
    protected float tutorialNitroTime = -1;
    protected float tutorialNitroJustShowedTime = -1;
    protected float tutorialTiltTime = -1;
    protected float tutorialRewardTime = -1;
    protected float tutorialMaintenanceTime = -1;
    protected float tutorialGarageTime = -1;
    protected float tutorialShowroomTime = -1;
    protected bool inputEnabledBeforeRewardNegativePopup = true;
    protected bool inputEnabledBeforeSharePopup = true;

    protected float tutorialSpecialDriftTime = -1;
    protected float tutorialSpecialCrashTime = -1;
    protected float tutorialSpecialRampTime = -1;
    protected float tutorialSpecialSlalomTime = -1;
    protected float tutorialSpecialTimeAttackTime = -1;
    protected float tutorialSpecialTwoWheelsTime = -1;

    public float tutorialConsumableTime = -1;
    public float tutorialConsumable_1_Time = -1;
    public float tutorialConsumable_2_Time = -1;
    public float tutorialConsumable_3_Time = -1;

    protected float tutorialShowButtonTimer = -1;
	protected float tutorialSkipTime = -1;
    //dashboard
    protected int androidScreenWidth = -1;
    protected int androidScreenHeight = -1;

    // nitro
    protected bool hasNitro = true;
    protected float nitroConsumeCoeff = 1;
    
    // acc
    protected bool accVisible = true;
    
    //speed
    protected TextField[] tfSpeed = new TextField[3];

    //rpm
    protected float highRpmTimer = -1;

    protected string currentDashboardPath = dashboard_default;

    protected LinkedList<string> popups = new LinkedList<string>();

    protected float changingEpisodePopupTime = -1;
	protected float accomplishedPopupTime = -1;
	protected float pubProposalPopupBlendTime = -1;
	protected bool playClickSound = true;
    protected float unlockedVehiclePopupTime = -1;
	protected float gameCompletedPopupTime = -1;

    public float rewHalfTime = -1;
    public bool firstTimeCarDestroyedShowed = true;
    public bool firstTimeCarDestroyedCompleted = true;
    public float rewardRepairPopupWaitToShowTime = -1;
    public float rewardRepairPopupShowTime = -1;
    private float rewardBarScoreTime = -1;
    protected bool firstTimeUpdate = true;

    // Cheat thing
    protected float cheatRewardTimer = -1;

	protected float stateEnterTime = -1;
    
    #region variables
    
    protected int energyBlinkValue = 10;
    #endregion
    
    protected float showAddonWithDeliveryPopupTimer = -1.0f;
    protected float showCarWithDeliveryPopupTimer = -1.0f;

	protected float vanitiesScrollerOffset = 0.45f;
	protected float itemsScrollerOffset = 0.36f;
	/// <summary>
	/// Four slots, matching the four entries of scrollingCtrl and garageItemsList.
	/// </summary>
	protected int[] lastSnapXByItemCat = new int[4];

	protected float statsScrollerOffset = 0.30f;
	protected List<MovieClip> statsPanels = new List<MovieClip>();

	protected float proposalToLookAccomplishedPopupTimer = -1.0f;

	/// <summary>
	/// itemsNames holds 15 clip names. The three category arrays hold four each, and "mcItemFix"
	/// appears only among the consumables.
	/// </summary>
	protected string[] itemsNames = { "mcItemWheels", "mcItemScoops", "mcItemChassis", "mcItemExhaust", "mcItemEngine", "mcItemGearbox", "mcItemSuspensions", "mcItemBumpers", "mcItemDecals", "mcItemPlates", "mcItemDashboard", "mcItemLivery", "mcItemGasoline", "mcItemNitro", "mcItemTyres" };
	protected string[] mechanicsItemsNames    = { "mcItemEngine", "mcItemGearbox", "mcItemSuspensions", "mcItemBumpers" };
	protected string[] aerodynamicsItemsNames = { "mcItemWheels", "mcItemScoops", "mcItemChassis", "mcItemExhaust" };
	protected string[] consumablesItemsNames  = { "mcItemGasoline", "mcItemNitro", "mcItemTyres", "mcItemFix" };

	protected ScrollingController[] scrollingCtrl = new ScrollingController[4];
	protected List<GarageItem>[] garageItemsList = new List<GarageItem>[4];

	protected bool IsUnityEditor = true;

	protected int hintSpacing = 250; // the width of each hint element clips

    #endregion

    #region coins

    protected float fadeOutT = -1;
    protected float fadeInT = -1;
    protected float repairClipWidth = 1;
    protected float repairMaxTemp = 1;
    protected float repairCompletedTime = -1;
    
    protected List<ShopItem> shopItems = new List<ShopItem>();
    
    /// <summary>
    /// All four lot arrays have six entries. Index 0 stands apart in the coin arrays: a coin cost
    /// of 0 and a coin lot of -1.
    /// </summary>
    protected int[] crownsCosts = {1, 10, 50, 100, 150, 250};
    protected int[] coinsCosts = {0, 10, 50, 100, 150, 250};
    protected int[] numberOfCrownsPerLot = {+5, +15, +35, +70, +120, +200};
    protected int[] numberOfCoinsPerLot = {-1,
    +2000, +5000, +14000, +50000, +200000};

    #endregion

    #region shop

    protected List<Flyier> flyersList = new List<Flyier>();

    #endregion
    #region episodeMap
    protected int speed = 300;//Dont change it for a while

    #endregion

    protected List<EpisodeElement> episodeElements = new List<EpisodeElement>();
    protected List<MovieClip> mcEpisodeIcons = new List<MovieClip>();//NOT USED FOR NOW

    /// <summary>
    /// Evaluates to 186.
    /// </summary>
    protected float episodeCharsOffset = 93 * 2f;
    /// <summary>
    /// Thirteen single-letter entries.
    /// </summary>
    protected string[] episodeChars = new string[]{"B", "M", "O", "H", "N", "G", "F", "A", "D", "R", "V", "W", "I"};

    protected string textToShare = string.Empty;
}
