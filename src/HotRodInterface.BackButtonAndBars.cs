/*
 * Handles the Android back button by checking, page by page, which popup or button is on screen
 * and replaying a click on its close, resume or back control, so back presses go through the same
 * handlers as taps. It also scales the UI stage against a 960x640 reference, re-enables input with
 * the continue-button animations, and defines nested helper types for garage items, flyers, reward
 * bars, episode markers and shop entries. A reward bar hands a RewardBarScoreAnim to the
 * controller. Polling that object's UpdateGiveScore moves the money clip toward a target, and when
 * it arrives the money is credited and that bar is marked as counted.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using DALTETEC.Core;
using DALTETEC.Norronor;
using DALTETEC.UI;
using pumpkin;
using pumpkin.display;
using pumpkin.text;
using pumpkin.events;

public partial class HotRodInterface : DALTETEC.UI.UIController
{
    #region HOTROD_VARIABLES

    /// <summary>
    /// Pairs an animation clip with an action; it only stores the two references.
    /// </summary>
    public class AnimationFlash
    {
        public MovieClip animMc = null;
        public Action callback = null;

        public AnimationFlash(MovieClip mc, Action cb)
        {
            this.animMc = mc;
            this.callback = cb;
        }
    }
    #endregion

    public enum SharePopupType
    {
        None,
        EpisodeCompleted,
        CarBought,
        GameCompleted,
        GoodResults
    }

    protected enum PageFromSituation
    {
        none,
        startpage,
        showroomProposal,
        garageProposal,
        reward,
        rewardProposal,
        showRoomContinue,
        dropdownMenu
    }

    protected enum NegativePopupType
    {
        not_enough_money,
        not_enough_respect,
        not_enough_stars,
        not_enough_crowns,
        not_have_addon,
        not_requirements,
        not_currentcar,
        not_boughtcar,
        not_completed_mission,
        not_enough_energy,
        addon_delivery,
        car_delivery,
        firstTime_CarDestroyed,
        gift_garage
    }

    public enum SkipRewardAnimSituation
    {
        none,
        gotoGarage,
        gotoShowroom,
        buyProposal,
        leave,
        share,
        tryAgain,
        quit
    }

    public enum TutorialType
    {
        None,
        WelcomeToMap,
        LockedEvent,
        TapToStart,
        SpecialTwoWheelsAtStart,
        SpecialRampAtStart,
        SpecialDriftAtStart,
        Start,
        ClickOnMap,
        MapPointers,
        ChangeGear,
        Nitro,
        Tilt,
        RewardPopup,
        SpecialDrift,
        SpecialCrash,
        SpecialRamp,
        SpecialSlalom,
        SpecialTimeAttack,
        SpecialTwoWheels,
        GaragePopup,
        ShowroomPopup,
        StarsWon,
        CrownsWon,
        Maintenance,
        Consumable,
        Consumable_1,
        Consumable_2,
        Consumable_3
    }

    public enum ItemsCategories
    {
        Aerodynamics,
        Mechanics,
        Vanities,
        Consumables,
        /// <summary>
        /// Count is the last member, so its value equals the number of real categories before it,
        /// four.
        /// </summary>
        Count
    }

    ////////	AREA AndroidBackButton
    #region AndroidBackButton

    private bool IsSharePopupVisible
    {
        // True only when the share popup and its close button both exist and are visible, which is
        // the case where ForceCloseSharePopup has a visible button to click.
        get
        {
            bool visibleValue = true;
            return this.mcSharePopup != null && this.mcSharePopup.visible &&
                   this.btShareClose != null && this.btShareClose.visible == visibleValue;
        }
    }
    private bool IsIngameTutorialVisible
    {
        get
        {
            // While this flag is true, OnAndroidBackButton_IngamePage ignores the back press
            // entirely.
            return this.tutorialSkipWithTouch;
        }
    }

    private bool IsIngamePausePopupVisible
    {
        get
        {
            bool visibleValue = true;
            if (this.mcPopupPause == null || !this.mcPopupPause.visible)
            {
                return false;
            }

            // The pause popup counts as open only if its btResume child is found and visible,
            // because that is the child ForceResumeIngamePausePopup clicks.
            MovieClip btResume = this.mcPopupPause.getChildByName<MovieClip>("btResume") as MovieClip;
            return btResume != null && btResume.visible == visibleValue;
        }
    }

    private bool IsIngamePauseButtonVisible
    {
        get
        {
            bool visibleValue = true;
            // Used as the last in-game fallback: if nothing else is open and this button shows,
            // back pauses the game.
            return this.btPause != null && this.btPause.visible == visibleValue;
        }
    }

    private bool IsNegativeRewardPopupVisible
    {
        get
        {
            if (this.mcPopupRewardNegative == null || !this.mcPopupRewardNegative.visible)
            {
                return false;
            }

            MovieClip btResume = this.mcPopupRewardNegative.getChildByName<MovieClip>("btResume") as MovieClip;
            MovieClip btLater = this.mcPopupRewardNegative.getChildByName<MovieClip>("btLater") as MovieClip;

            // The popup shows btResume on frame 1 and btLater on frame 2, and counts as open only
            // when the button for its current frame is visible. This matches the button
            // ForceCloseNegativeRewardPopup will click. For example, on frame 2 with btLater
            // hidden this returns false.
            return (btResume != null && btResume.visible && this.mcPopupRewardNegative.currentFrame == 1) ||
                   (btLater != null && btLater.visible && this.mcPopupRewardNegative.currentFrame == 2);
        }
    }

    private void ForceCloseInAppPopup()
    {
        SimulateButtonClick(this.btShopClose);
    }

    void ForceCloseRepairPopup()
    {
        SimulateButtonClick(this.btContinuePopupRepair);
    }

    /// <summary>
    /// On the start page, back closes the rankings popup if it is open; otherwise it asks whether
    /// to quit.
    /// </summary>
    private void OnAndroidBackButton_StartPage()
    {
        if (IsRankingsPopupVisible)
        {
            ForceCloseRankingsPopup();
        }
        else
        {
            QuitGame();
        }
    }

    private void ForceCloseRankingsPopup()
    {
        SimulateButtonClick(this.btCloseGamecenterPopup);
    }

    private void QuitGame()
    {
        // Shows a native alert with No as cancel and Yes as the single other button, then
        // subscribes onExitPopupClicked to alertButtonClicked; the handler's string argument is
        // compared to "Yes".
        AlertViewBindings.AlertBox(string.Empty, "Exit the game?", "No", new string[] { "Yes" }, true);
        ObjCDispatcher.Instance.RegisterEvent("alertButtonClicked", onExitPopupClicked);
    }

    /// <summary>
    /// Popups are tested in a fixed order: share, negative pub, tutorial, and only then the page's
    /// back button. Only the first visible one is closed, so one press closes one layer.
    /// </summary>
    private void OnAndroidBackButton_PubPage()
    {
        if (IsSharePopupVisible)
        {
            ForceCloseSharePopup();
        }
        else if (IsNegativePubPopupVisible)
        {
            ForceCloseNegativePubPopup();
        }
        else if (IsTutorialPopupVisible)
        {
            ForceCloseTutorialPopup();
        }
        else if (IsBackButtonVisible)
        {
            SimulateButtonClick(this.btBack);
        }
    }


    private void ForceCloseNegativePubPopup()
    {
        // Unlike SimulateButtonClick, the click event is handed straight to OnBtnsClick rather
        // than fired on the clip, so only that handler runs. lastMouseDownTarget is set to the
        // same clip as the event target, as SimulateButtonClick also does.
        CEvent pEvtObj = new CEvent(MouseEvent.CLICK);
        this.lastMouseDownTarget = this.mcPopupNegativePubPageOk;
        pEvtObj.currentTarget = this.mcPopupNegativePubPageOk;
        this.OnBtnsClick(pEvtObj);
    }
    /// <summary>
    /// Same order as the pub page, without the negative pub popup check.
    /// </summary>
    private void OnAndroidBackButton_GaragePage_ShowroomPage()
    {
        if (IsSharePopupVisible)
        {
            ForceCloseSharePopup();
        }
        else if (IsTutorialPopupVisible)
        {
            ForceCloseTutorialPopup();
        }
        else if (IsBackButtonVisible)
        {
            SimulateButtonClick(this.btBack);
        }
    }

    private void OnAndroidBackButton_IngamePage()
    {
        // The return makes back do nothing while the touch-to-skip tutorial is up. Otherwise the
        // order is tutorial popup, then resume if paused, then pause, so repeated presses toggle
        // between paused and playing.
        if (IsIngameTutorialVisible)
        {
            return;
        }
        if (IsTutorialPopupVisible)
        {
            ForceCloseTutorialPopup();
        }
        else if (IsIngamePausePopupVisible)
        {
            ForceResumeIngamePausePopup();
        }
        else if (IsIngamePauseButtonVisible)
        {
            ForcePauseIngame();
        }
    }

    private void ForceResumeIngamePausePopup()
    {
        // btResume is looked up again rather than kept; the back handler only reaches this after
        // IsIngamePausePopupVisible found it visible.
        MovieClip btResume = this.mcPopupPause.getChildByName<MovieClip>("btResume") as MovieClip;
        SimulateButtonClick(btResume);
    }

    private void ForcePauseIngame()
    {
        SimulateButtonClick(this.btPause);
    }

    private void OnAndroidBackButton_RewardPage()
    {
        // The negative reward popup is checked first, and leaving the reward page through btLeave
        // is the last choice, taken only when nothing above it is open.
        if (IsNegativeRewardPopupVisible)
        {
            ForceCloseNegativeRewardPopup();
        }
        else if (IsSharePopupVisible)
        {
            ForceCloseSharePopup();
        }
        else if (IsNegativePubPopupVisible)
        {
            ForceCloseNegativePubPopup();
        }
        else if (IsTutorialPopupVisible)
        {
            ForceCloseTutorialPopup();
        }
        else if (IsRewardSharePopupVisible)
        {
            ForceCloseRewardSharePopup();
        }
        else if (IsRewardContinueButtonVisible)
        {
            ForceLeaveReward();
        }
    }

    private void ForceCloseNegativeRewardPopup()
    {
        MovieClip button = null;
        // Picks the button by frame, mirroring IsNegativeRewardPopupVisible: frame 1 uses btResume
        // and frame 2 uses btLater.
        if (this.mcPopupRewardNegative.currentFrame == 1)
        {
            button = this.mcPopupRewardNegative.getChildByName<MovieClip>("btResume") as MovieClip;
        }
        else if (this.mcPopupRewardNegative.currentFrame == 2)
        {
            button = this.mcPopupRewardNegative.getChildByName<MovieClip>("btLater") as MovieClip;
        }

        SimulateButtonClick(button);
    }

    private void ForceLeaveReward()
    {
        SimulateButtonClick(this.btLeave);
    }

    private void ForceCloseRewardSharePopup()
    {
        SimulateButtonClick(this.btSocialClose);
    }

    private void ForceCloseSharePopup()
    {
        SimulateButtonClick(this.btShareClose);
    }

    private void ForceCloseTutorialPopup()
    {
        SimulateButtonClick(this.btTutorialPopupButton);
    }

    private void SimulateButtonClick(MovieClip button)
    {
        // Builds a CLICK event aimed at the button and fires it on the clip itself, so whatever
        // listeners are registered on that clip run as for a real tap. lastMouseDownTarget is set
        // to the same clip first, keeping it in step with the event target.
        CEvent evt = new CEvent(MouseEvent.CLICK);
        lastMouseDownTarget = button;
        evt.currentTarget = button;
        button.fireEvent(evt);
    }

    private void onExitPopupClicked( string btnIdx )
    {
        // The subscription is removed before the answer is checked, so each prompt is handled once
        // and a later QuitGame can register again. Only "Yes" kills the process; any other answer
        // just dismisses the alert.
        ObjCDispatcher.Instance.RemoveEvent("alertButtonClicked");
        if (btnIdx == "Yes")
        {
            Process.GetCurrentProcess().Kill();
        }
    }
    #endregion

    #region UIController

    /// <summary>
    /// Scales the stage uniformly to fit the screen against a 960x640 reference. A stored Android
    /// size of zero or less falls back to Unity's Screen size. With showFullscreen false, the ratio
    /// is the smaller of width/960 and height/640; 1920x1080 gives min(2, 1.6875) = 1.6875, so
    /// height limits the scale. ScreenWidth and ScreenHeight then hold the screen in stage units,
    /// here about 1137.8 by 640.
    /// </summary>
    public void ScaleStage(bool isOptionMethod = false)
    {
        // The overlay camera name is set before the stage is read from the behaviour's instance.
        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;

        bool showFullscreen = false;
        int padMenuHeight = 0;

        if (androidScreenWidth <= 0)
        {
            androidScreenWidth = Screen.width;
        }

        if (androidScreenHeight <= 0)
        {
            androidScreenHeight = Screen.height;
        }

        float ratio = Mathf.Min(androidScreenWidth   / 960f,
            showFullscreen ? 
                         androidScreenHeight - padMenuHeight : androidScreenHeight / 640f);
        
        stage.scaleX = ratio;
        stage.scaleY = ratio;

        // Only with isOptionMethod is the ratio also pushed into the overlay camera's stageScale;
        // by default only the stage's own scale changes.
        if (isOptionMethod)
        {
            MovieClipOverlayCameraBehaviour.instance.stageScale = new Vector2(ratio, ratio);
        }
        this.ScreenWidth = androidScreenWidth / stage.scaleX;
        this.ScreenHeight = androidScreenHeight / stage.scaleY;
    }

    #endregion

    /// <summary>
    /// Re-enables input and starts the matching button animation on the final reward and reward
    /// pages. On the start page it only re-enables input. On any other state it does nothing, input
    /// included.
    /// </summary>
    public void ShowContinueButtons()
    {
        // The start page has no continue animation, so this only re-enables input.
        if (this.State == StartPage)
        {
            inputEnabled = true;
            return;
        }

        if (this.State == FinalRewardPage)
        {
            inputEnabled = true;

            this.mcFinalRewButtonsAnimWeb.gotoAndPlay("posStart");
            // The posEnd frame script stops the clip there and then removes itself by registering
            // null, so the clip halts on its last frame once and the script does not stay attached
            // for later plays.
            this.mcFinalRewButtonsAnimWeb.addFrameScript("posEnd", delegate(CEvent evt)
            {
                this.mcFinalRewButtonsAnimWeb.gotoAndStop("posEnd");
                this.mcFinalRewButtonsAnimWeb.addFrameScript("posEnd", null);
            });
            this.mcFinalRewButtonsAnimWeb.visible = true;
        }

        else if (this.State == RewardPage)
        {
            inputEnabled = true;

            this.mcDxRewButtonsAnim.visible = true;
            this.mcDxRewButtonsAnim.gotoAndPlay("negStart");
            // Same pattern on the reward page with the negStart and negEnd labels; here the clip
            // is made visible before it starts playing.
            this.mcDxRewButtonsAnim.addFrameScript("negEnd", delegate(CEvent evt)
            {
                this.mcDxRewButtonsAnim.gotoAndStop("negEnd");
                this.mcDxRewButtonsAnim.addFrameScript("negEnd", null);
            });
        }
    }

    /// <summary>
    /// LockInput and UnlockInput only toggle the shared inputEnabled flag that ShowContinueButtons
    /// also sets.
    /// </summary>
    public void LockInput()
    {
        inputEnabled = false;
    }

    public void UnlockInput()
    {
        inputEnabled = true;
    }

    /// <summary>
    /// Data holder for one upgrade entry: category and confset type, its place in the scroll list,
    /// its clip and texts, and a base cost plus a cost per level. The two-argument constructor sets
    /// only category and confset type; every other field keeps its default until assigned.
    /// </summary>
    public class GarageItem
    {
        public string name;
        public HotRodInterface.ItemsCategories itemCategory;
        public Classes.VehicleInfo.ConfsetType itemConfsetType;
        public int scrollIndex;
        public float startX;
        public MovieClip itemMovieClip;
        public string itemTitle;
        public string itemDescription;
        public int baseCost;
        public int costPerLevel;

        public GarageItem(HotRodInterface.ItemsCategories c, Classes.VehicleInfo.ConfsetType ct)
        {
            itemCategory = c;
            itemConfsetType = ct;
        }

        public GarageItem()
        {
        }
    }

    /// <summary>
    /// Adds only a vanityLevel field to the garage item data.
    /// </summary>
    public class VanityItem : GarageItem
    {
        public int vanityLevel;

        public VanityItem() : base()
        {
        }
    }

    //BUBBLES API class
    public class Flyier
    {
        public enum FlyierType
        {
            Big,
            Generic,
            CountDown
        }

        public enum FlyerPosition
        {
            None,
            High,
            Center,
            Low
        }

        public enum FlyerColors
        {
            Green,
            White,
            Red
        }
        public FlyierType type;
        public FlyerPosition flyerPos;
        public FlyerColors flyerColor;
        public float x;
        public float y;
        public string flyerText;
        public Vector3 flyierDirection;
        public MovieClip flyerMc;
        public float spawnTime;
        public string secondText = string.Empty;

        /// <summary>
        /// Places the flyer at explicit stage coordinates; secondText stays the empty string.
        /// </summary>
        public Flyier(FlyierType _type, string _text, FlyerColors fColor, float _x, float _y)
        {
            type = _type;
            flyerText = _text;
            flyerColor = fColor;
            x = _x;
            y = _y;

        }

        /// <summary>
        /// Derives the position from the shared instance's ScreenWidth and ScreenHeight, which
        /// ScaleStage sets. Each handled position is centred horizontally, with y at 25% (High),
        /// 50% (Center) or 80% (Low) of the height. On a 1137.8x640 stage, Low gives x ≈ 568.9 and
        /// y = 512. FlyerPosition.None matches no case and leaves x and y at 0.
        /// </summary>
        public Flyier(FlyierType _type, string _text, FlyerColors fColor, FlyerPosition pos)
        {
            type = _type;
            flyerText = _text;

            flyerColor = fColor;
            switch (pos)
            {
                case FlyerPosition.Center:
                    x = HotRodInterface.instance.ScreenWidth * 0.5f;
                    y = HotRodInterface.instance.ScreenHeight * 0.5f;
                    break;

                case FlyerPosition.High:
                    x = HotRodInterface.instance.ScreenWidth * 0.5f;
                    y = HotRodInterface.instance.ScreenHeight * 0.25f;
                    break;

                case FlyerPosition.Low:
                    x = HotRodInterface.instance.ScreenWidth * 0.5f;
                    y = HotRodInterface.instance.ScreenHeight * 0.8f;
                    break;

            }
        }

        /// <summary>
        /// Same as the coordinate constructor but also sets secondText.
        /// </summary>
        public Flyier(FlyierType _type, string _text, string _sText, FlyerColors fColor, float _x, float _y)
        {

            type = _type;
            flyerText = _text;
            x = _x;
            y = _y;
            secondText = _sText;
            flyerColor = fColor;

        }

        public Flyier()
        {
        }
    }

    /// <summary>
    /// Drives one reward percentage bar: a fill clip revealed through a clip rect, a glow clip
    /// whose frame tracks the percent, value and description texts, and a result clip showing the
    /// money won. Bar values are fractions, where 1 means 100%.
    /// </summary>
    public class McRewBar
    {
        public MovieClip parent;
        public MovieClip bar;
        public MovieClip glowAnim;
        public MovieClip animBarToPlay;
        public TextField tfValue;
        public TextField tfDescription;
        public MovieClip mcPlayingAnim;
        public float barValue;
        public float clipX;
        public float clipY;
        public float clipW;
        public float clipH = 0.00001f;
        public bool animating;

        public McRewBar(MovieClip _p)
        {
            parent = _p;
            parent.visible = true;
            bar = parent.getChildByName<MovieClip>("mcBarFill");
            glowAnim = parent.getChildByName<MovieClip>("mcBarGlowAnim");
            tfValue = parent.getChildByName<TextField>("tfValue");
            tfDescription = parent.getChildByName<TextField>("tfDescription");

            // The fill starts at a tiny non-zero height, so the clip rect never has zero height.
            // clipX sits half a width left of bar.x, so the rect spans bar.x ± width/2.
            bar.hasClipRect = true;
            this.clipH = 0.00001f;
            clipX = bar.x - bar.width * 0.5f;
            clipY = bar.y;
            clipW = bar.width;

            bar.clipRect = new Rect(clipX, clipY, clipW, this.clipH * bar.height);
            this.glowAnim.gotoAndStop(1);
            this.animating = false;
            animBarToPlay = parent.getChildByName<MovieClip>("mcBarResultAnim");
        }

        /// <summary>
        /// Resets the bar to a value with the result clip hidden at its start label and the value
        /// text hidden. UpdateGiveScore shows the text again once this bar's money is counted.
        /// </summary>
        public void InitBar(float value, string descr)
        {
            this.animating = false;
            this.animBarToPlay.gotoAndStop("start");
            this.animBarToPlay.visible = false;
            this.glowAnim.gotoAndStop(1);
            this.SetBarValue(value);
            this.SetBarText(value.ToString(), descr);
            this.SetBarTextVisibility(false);
        }
        public void SetBarVisibility(bool v)
        {
            parent.visible = v;
        }

        /// <summary>
        /// Values of zero or below become 0.00001. The rect's top moves up by the filled height, so
        /// the fill grows upward from clipY: value 0.75 with bar height 200 gives a rect starting
        /// 150 above clipY and 150 tall. The rounded percent is used both as text and as the glow
        /// frame, so 0.75 shows 75% on glow frame 75. Exactly 100 also plays mcBar100Glow once,
        /// with looping off.
        /// </summary>
        public void SetBarValue(float value)
        {
            if (value <= 0)
            {
                value = 0.00001f;
            }

            this.clipH = value;
            this.barValue = value;

            int igValue = Mathf.RoundToInt(this.barValue * 100);

            bar.clipRect = new Rect(clipX, clipY - this.clipH * bar.height, clipW, this.clipH * bar.height);
            tfValue.text = Mathf.RoundToInt(barValue * 100).ToString() + "%";
            glowAnim.gotoAndStop(igValue);

            if (igValue == 100)
            {
                MovieClip finalGlow = glowAnim.getChildByName<MovieClip>("mcBar100Glow");
                finalGlow.looping = false;
                finalGlow.gotoAndPlay("start");
            }
            animating = false;
        }

        public void SetBarText(string value, string descr)
        {
            tfValue.text = value + "%";
            tfDescription.text = descr;
        }

        public void SetBarTextVisibility(bool value)
        {
            tfValue.visible = value;
        }

        /// <summary>
        /// Does nothing while animating or when value is below 0.2. When valueToWin is positive, it
        /// shows the result clip at (0, -160) with a "+amount" label, plays it and hides the
        /// percent text. animating then stays true until InitBar or SetBarValue clears it. Past the
        /// guard, the controller always receives a RewardBarScoreAnim for this bar; one built with
        /// zero money starts out counted.
        /// </summary>
        public void PlayPercentBarAnim(RewardBarScoreAnim.RewardBarType barType, float value, int valueToWin = 0)
        {
            if (animating || value < 0.2f)
            {
                return;
            }

            this.mcPlayingAnim = this.animBarToPlay;
            if (valueToWin > 0)
            {
                this.animBarToPlay.x = 0f;
                this.animBarToPlay.getChildByName<MovieClip>("mcRewWin").getChildByName<TextField>("tfLabel").text = "+" + valueToWin.ToString();
                this.animBarToPlay.y = -160f;
                this.animBarToPlay.visible = true;
                this.animBarToPlay.gotoAndPlay("start");
                
                animating = true; 
                tfValue.visible = false;
            }
            
            HotRodInterface.Instance.OnRewardBarAnimEnd(new RewardBarScoreAnim(this.animBarToPlay, valueToWin, barType));
        }

        /// <summary>
        /// Only ever raises the fill, by dt * 12 per call and capped at the target, so a target
        /// below the current height leaves the bar unchanged. With dt 0.02 the fill gains 0.24,
        /// about 24 percentage points, per call. The shown percent is clamped to 0–100 before it is
        /// used as text and glow frame.
        /// </summary>
        public void UpdateBarAnim(float valueToArrive, float dt)
        {
            if (valueToArrive <= 0)
            {
                valueToArrive = 0.00001f;
            }
            if (clipH < valueToArrive)
            {
                clipH += dt * 12;
                if (clipH > valueToArrive)
                {
                    clipH = valueToArrive;
                }
                int bValue = (int)Mathf.Clamp(Mathf.RoundToInt(clipH * 100), 0, 100);
                bar.clipRect = new Rect(clipX, clipY - this.clipH * bar.height, clipW, this.clipH * bar.height);
                tfValue.text = bValue.ToString() + "%";
                glowAnim.visible = true;
                glowAnim.gotoAndStop(bValue);
                barValue = this.clipH;
            }
        }
    }

    /// <summary>
    /// Sets up one episode marker. The episode clip is found by 1-based position (id 0 finds
    /// mcEpisode1) and shows frame 2 when current, frame 1 otherwise. Only non-current episodes
    /// look up the ghost and completed overlays, showing exactly one of them, so both fields stay
    /// null for the current episode. The character is picked by frame label and given a fixed clip
    /// rect, with clipping switched off.
    /// </summary>
    public class EpisodeElement
    {
        public MovieClip parent;
        public MovieClip mcEpisode;
        public MovieClip mcGhost;
        public MovieClip mcEpisodeCompleted;
        public MovieClip mcProgressChar;
        public MovieClip mcMaskClip;
        public MovieClip mcChar;
        public MovieClip mcEpisodeDot;
        public int id;
        public EpisodeElement(MovieClip _p, int _id, string character, bool current, bool completed, MovieClip _dot)
        {
            id = _id;
            parent = _p;
            mcEpisodeDot = _dot;
            mcEpisodeDot.gotoAndStop("up");
            mcEpisode = parent.getChildByName<MovieClip>("mcEpisode" + (id + 1));
            mcEpisode.gotoAndStop(current ? 2 : 1);
            mcProgressChar = mcEpisode.getChildByName<MovieClip>("mcProgressChar");
            if (!current)
            {
                mcGhost = mcEpisode.getChildByName<MovieClip>("mcMaskGhost");
                mcEpisodeCompleted = mcEpisode.getChildByName<MovieClip>("mcEpisodeCompleted");
                mcGhost.visible = !completed;
                mcEpisodeCompleted.visible = completed;
            }
            mcChar = mcProgressChar.getChildByName<MovieClip>("mcChar");
            mcMaskClip = mcProgressChar.getChildByName<MovieClip>("mcMask");
            mcChar.gotoAndStop(character);
            mcChar.hasClipRect = false;
            mcChar.clipRect = new Rect(-200, -500, 400, 448);
        }

        private void SetChar(string charLabel)
        {
            mcChar.gotoAndStop(charLabel);
        }
    }

    /// <summary>
    /// Tracks one bar's money reward from the showing of its result clip until the money is added.
    /// GiveScore records the clip's global start position and plays from the "end" label;
    /// UpdateGiveScore must then be polled with the target position until it returns true.
    /// </summary>
    public class RewardBarScoreAnim
    {
        public enum RewardBarType
        {
            START,
            SHIFT,
            SPEED,
            SAFETY,
            CONTROL
        }
        public MovieClip mc;
        public int moneyToWin;
        public bool givingScore;
        public bool scoreAdded;
        protected Vector2 startMovePos;
        protected Vector2 actualPos = Vector2.zero;
        public RewardBarType rewardBarType;


        public RewardBarScoreAnim(MovieClip _mc, int _moneyToWin, RewardBarType _rewardBarType)
        {
            mc = _mc;
            moneyToWin = _moneyToWin;
            scoreAdded = false;
            // A reward of zero or less is marked as already added, so UpdateGiveScore returns true
            // at once and never credits money for it.
            if (_moneyToWin <= 0)
            {
                scoreAdded = true;
            }
            givingScore = false;
            rewardBarType = _rewardBarType;
        }

        public void GiveScore()
        {
            givingScore = true;
            startMovePos = mc.localToGlobal(Vector2.zero);
            mc.gotoAndStop("end");
            mc.play();
        }


        public bool UpdateGiveScore(Vector2 posTo)
        {
            if (givingScore)
            {
                // Movement follows the clip's playhead: frames 21 to 32 map t from 0 to 1,
                // clamped, so before frame 21 the clip stays at its start point. At frame 26, t =
                // 5/11 ≈ 0.45. The point is interpolated in global space, then converted into the
                // parent's local space.
                float t = Mathf.Clamp01((mc.currentFrame - 21) / 11f);
                var localPos = mc.parent.globalToLocal(startMovePos + (posTo - startMovePos) * t);
                mc.x = localPos.x;
                mc.y = localPos.y;

                // On arrival the money is credited once. givingScore turns false, so later calls
                // just return scoreAdded. The status bar and challenge score are updated, a sound
                // plays, and the bar matching rewardBarType is flagged as counted with its value
                // text shown again.
                if (t >= 1)
                {
                    actualPos = Vector2.zero;
                    givingScore = false;
                    scoreAdded = true;
                    GameCore.Instance.AddMoney(moneyToWin);
                    HotRodInterface.Instance.FillStatusBar();
                    HotRodInterface.Instance.AddChallengeScore(moneyToWin);
                    HotRodInterface.Instance.offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.MoneyHud);
                    switch (rewardBarType)
                    {
                        case RewardBarType.START:
                            HotRodInterface.instance.rewardStartBarCounted = true;
                            HotRodInterface.instance.mcRewBarStart.tfValue.visible = true;
                            break;

                        case RewardBarType.SHIFT:
                            HotRodInterface.instance.rewardShiftBarCounted = true;
                            HotRodInterface.instance.mcRewBarShift.tfValue.visible = true;
                            break;
                        case RewardBarType.CONTROL:
                            HotRodInterface.instance.rewardControlBarCounted = true;
                            HotRodInterface.instance.mcRewBarControl.tfValue.visible = true;
                            break;
                        case RewardBarType.SAFETY:
                            HotRodInterface.instance.rewardSafetyBarCounted = true;
                            HotRodInterface.instance.mcRewBarSafety.tfValue.visible = true;
                            break;

                        case RewardBarType.SPEED:
                            HotRodInterface.instance.rewardSpeedBarCounted = true;
                            HotRodInterface.instance.mcRewBarSpeed.tfValue.visible = true;
                            break;


                    }

                    return true;

                }
                else
                    return false;
            }
            else
                return scoreAdded;
        }
    }

    public enum InAppPopupType
    {
        InAppWaiting,
        InAppSuccess,
        InAppFailed,
        InAppAborted
    }

    #region Page_Shop
    /// <summary>
    /// Numbered from 1; ShopItem maps Crowns to currency icon frame 1 and Coins to frame 2.
    /// </summary>
    public enum CurrencyType
    {
        Crowns = 1,
        Coins = 2
    };

    /// <summary>
    /// Wires one shop entry: the constructor sets the icon frame, currency icon, item count, price
    /// text and buy button handler, and DestroyMe disables the button and drops the references.
    /// </summary>
    public class ShopItem
    {
        public MovieClip mcRoot = null;		//	root del contenitore dell'item, la partenza da dove si mette mano su tutto
        public MovieClip mcIcon = null;		//	icona dell'item
        public MovieClip btItemBuy = null;			//	bottone di acquisto
        public TextField tfNumberOfItem = null;		//	numero di item in vendita
        public TextField tfCost = null;			//	costo dell'item 
        public int costOfLot = 0;
        public int numberOfItem = 0;
        public int index;
        public CurrencyType itemType = CurrencyType.Crowns;
        public ShopItem(MovieClip _parent, int id, CurrencyType it, int col, int noi)
        {
            this.mcRoot = _parent;
            itemType = it;
            index = id;
            costOfLot = col;
            numberOfItem = noi;
            
            mcIcon = mcRoot.getChildByName<MovieClip>("mcShopIcons");
            // Crown items use icon frames from 1 (id 0 gives frame 1) and coin items from 7 (id 0
            // gives frame 7), so each currency has its own range of icon frames.
            mcIcon.gotoAndStop(it == CurrencyType.Crowns ?
                               id + 1 : id + 7);

            mcIcon.mouseEnabled = false;
            MovieClip a = mcRoot.getChildByName<MovieClip>("mcCurrencyIcon");
            a .gotoAndStop(it == CurrencyType.Crowns ?
                               1 : 2);
            
            
            btItemBuy = mcRoot.getChildByName<MovieClip>("btItemBuy");
            HotRodInterface.Instance.SetupButton(btItemBuy, this.OnShopItemBuyRelease);
            tfNumberOfItem = mcRoot.getChildByName<TextField>("tfValue");

            string diffForFree = DALTETEC.Norronor.CoinsService.GetFreeCoinsReward().ToString();
							diffForFree = DALTETEC.Core.StringUtils.FormatGroupSeparator(HotRodInterface.Instance.numberOfCoinsPerLot[1], ",");
			// A count of zero or less shows numberOfCoinsPerLot[1] with comma grouping instead of
			// its own count; otherwise its own count is shown, for example 12000 as 12,000.
			tfNumberOfItem.text = this.numberOfItem <= 0 ? diffForFree : StringUtils.FormatGroupSeparator(this.numberOfItem, ",");
            tfCost = btItemBuy.getChildByName<TextField>("tfValue");			//	costo dell'item 
			// A lot costing 0 is labelled with the localized "free" string; others show the price
			// the in-app manager gives for this currency and index.
			tfCost.text = this.costOfLot == 0 ? Localizations.Instance.getString("free") : HotRodInAppManager.Instance.GetPriceForPurchaseButton(it, index);


			// A paid lot whose price comes back as "---" has its buy button ghosted.
			if (this.costOfLot != 0 && HotRodInAppManager.Instance.GetPriceForPurchaseButton(it, index).Equals("---"))
			{
				HotRodInterface.Instance.GhostButton(btItemBuy);
			}
		}

        public void DestroyMe()
        {
            HotRodInterface.instance.DisableButton(btItemBuy);
            
            this.mcRoot = null;
            this.mcIcon = null;
            this.btItemBuy = null;
            this.tfNumberOfItem = null;
            this.tfCost = null;
        }

        /// <summary>
        /// Common controls are released and the click sound plays first in both cases. A lot
        /// costing 0 then requests free coins; any other cost starts a purchase for this currency
        /// and index.
        /// </summary>
        private void OnShopItemBuyRelease(CEvent evt)
        {
            MovieClip mc = evt.currentTarget as MovieClip;

            HotRodInterface.Instance.ReleaseCommonControls(mc);
            GameSounds.Instance.PlayClickSound();

            if (this.costOfLot == 0)
            {
                HotRodInAppManager.Instance.AndroidOnGetFreeCoinsPressed();
            }
            else
                HotRodInAppManager.Instance.PurchaseProduct(this.itemType, index);
        }
    }
    #endregion
}
