/*
 * Builds and shows the post-race reward screen that appears after a proposal ends, on top of the
 * pub page. OnRewardPageEnter creates or reuses the reward page, popup and badge clips, picks the
 * win, already-won or lost layout, fills the race stats and evaluation bars, and wires the buttons
 * to SkipRewardAnimation. On the first entry after a race it sets many step flags and timestamps
 * so that the reveal can be driven step by step, partly by frame scripts registered here. On a
 * later entry, with rewardSequenceDone already true, it shows the finished state at once. Fields
 * such as rewardEnterTime, the bar flags and rewardNegativeFeedbackEndedTime are shared state for
 * that reveal.
 */
using UnityEngine;
using Classes;
using System.Collections.Generic;

using pumpkin;
using pumpkin.display;


using DALTETEC.UI;
using pumpkin.events;
using pumpkin.text;
using DALTETEC.Core;
using DALTETEC;
using UnityEngine;




public partial class HotRodInterface
{
    /// <summary>
    /// The time argument is used only on the first entry after a race, as the start of the reveal
    /// timeline through rewardEnterTime and rewardStepTime.
    /// </summary>
    void OnRewardPageEnter(UIController self, float time)
{
    // is_pt selects between two sets of clips in the same page asset, such as the OK buttons, the
    // button strip and the challenge cash panel, and it turns the repair popup and the delivery
    // badges on or off.
    const bool is_pt = true;

    if (is_pt)
    {
        DisableCamera();
    }

    GameCore core = GameCore.Instance;
    
    if (is_pt)
    {
        // The badge clips are created only once and then reused, so a second entry does not add a
        // second badge to the holder.
        if (mcPubPageGarageBtIco == null)
        {
            btGarage.gotoAndStop(1);
            MovieClip mcGarageNotifierHolder = btGarage.getChildByName<MovieClip>("icoPlaceHolder");

            mcPubPageGarageBtIco = new MovieClip(garageItemsSwfPath + "mcBadgeNotifyConsumableClass");
            mcGarageNotifierHolder.addChild(mcPubPageGarageBtIco);
            mcPubPageGarageBtIco.x = 0.0f;
            mcPubPageGarageBtIco.y = 0.0f;
        }
        // Each badge starts hidden here; UpdateBtnsDeliveryStatus then decides which of the two to
        // show.
        mcPubPageGarageBtIco.visible = false;

        if (mcPubPageShowroomBtIco == null)
        {
            btShowroom.gotoAndStop(1);
            MovieClip mcShowroomNotifierHolder = btShowroom.getChildByName<MovieClip>("icoPlaceHolder");

            mcPubPageShowroomBtIco = new MovieClip(garageItemsSwfPath + "mcBadgeNotifyConsumableClass");

            mcShowroomNotifierHolder.addChild(mcPubPageShowroomBtIco);
            mcPubPageShowroomBtIco.x = 0.0f;
            mcPubPageShowroomBtIco.y = 0.0f;
        }
        mcPubPageShowroomBtIco.visible = false;

        UpdateBtnsDeliveryStatus(mcPubPageShowroomBtIco, mcPubPageGarageBtIco);

        // Stores the current master-clock time as the moment of the last delivery status refresh.
        deliveryStatusUpdateTimer = TimeManager.Instance.MasterSource.TotalTime;
    }

    //Reset variables.
    tutorialRewardTime = -1.0f;
    tutorialMaintenanceTime = -1.0f;
    rewardNegativeFeedbackEndedTime = -1.0f;
    mustShowRewardNegativePopup = false;
    proposalLostCounter = 0;

    // A new, empty score list for each entry. The counter below counts how many of the five
    // evaluations reach 0.2; for example start 0.5, shift 0.1, speed 0.3, safety 0 and control 0.2
    // give a maximum of 3, because 0.2 itself counts.
    rewardBarScoreList = new List<RewardBarScoreAnim>();
    rewardBarScoreId = 0;
    rewardBarScoreTime = -1.0f;
    rewardBarScoreIdMax = 0;
	if(startEvaluation >= 0.2f)
		rewardBarScoreIdMax ++;
	if(shiftEvaluation >= 0.2f)
		rewardBarScoreIdMax ++;
	if(speedEvaluation >= 0.2f)
		rewardBarScoreIdMax ++;
	if(safetyEvaluation >= 0.2f)
		rewardBarScoreIdMax ++;
	if(controlEvaluation >= 0.2f)
		rewardBarScoreIdMax ++;
	
	
    CEvent e = new CEvent(MouseEvent.CLICK);

    this.skipRewardAnimSituation = SkipRewardAnimSituation.none;

    // The finished proposal is looked up from the manager's current id only when no proposal was
    // set before this page opened.
    if (proposalFinished == null)
        proposalFinished = core.proposalManager.GetProposalById(core.proposalManager.GetProposalId());

    MovieClipOverlayCameraBehaviour.instance.devEnableExperimentalRenderer = false;

    ScaleStage(false);
    if (mcPubPage != null)
        stage.addChild(mcPubPage);

    InitPubRewardElements();

    //Reward.
    if (mcRewardPage == null)
        mcRewardPage = new MovieClip(hotRodSwfPath + "mcPageRewardClass");

    // Gives the layout the screen size in stage units: a 1280-pixel-wide screen at stage scaleX 2
    // gives a width of 640.
    mcRewardPage.getMovieClipLayout().localScreenSize = new Vector2(androidScreenWidth / stage.scaleX, androidScreenHeight / stage.scaleY);

    stage.addChild(mcRewardPage);

    //Reward NEGATIVE POPUP.
    if (mcPopupNegativePubPage == null)
        mcPopupNegativePubPage = new MovieClip(hotRodSwfPath + "mcPopupCenterClass");
    // Centers the negative popup by using half the screen width and half the screen height.
    mcPopupNegativePubPage.x = ScreenWidth * 0.5f;
    mcPopupNegativePubPage.y = ScreenHeight * 0.5f;

    var popupOk1 = mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupNegativePubPageOk");
    var popupOk2 = mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupNegativePubPageOkWeb");
    popupOk1.visible = is_pt;
    popupOk2.visible = !is_pt;

    // The field keeps only the OK button that is visible, so later handlers use the right variant.
    this.mcPopupNegativePubPageOk = is_pt ? popupOk1 : popupOk2;

    stage.addChild(this.mcPopupNegativePubPage);



    // The challenge prize is reset here. On a win it is set later by the end frame script, once
    // the prize amount is known.
    challengeScore = 0;
    this.challengeProposalPrize = 0;
    if (is_pt)
    {
        // REWARD ........................................................................
        mcDxRewButtonsAnim = mcRewardPage.getChildByName<MovieClip>("mcDxRewButtonsAnim");
        MovieClip mcDxRewButtonsAnimWeb = mcRewardPage.getChildByName<MovieClip>("mcDxRewButtonsAnimWeb");
        mcDxRewButtonsAnimWeb.visible = false;

        MovieClip challengeCash = mcRewardPage.getChildByName<MovieClip>("mcChallengeCashWeb");
        challengeCash.visible = false;
    }
    else
    {
        // REWARD ........................................................................
        mcDxRewButtonsAnim = mcRewardPage.getChildByName<MovieClip>("mcDxRewButtonsAnimWeb");
        MovieClip mcDxRewButtonsAnimWeb = mcRewardPage.getChildByName<MovieClip>("mcDxRewButtonsAnim");
        mcDxRewButtonsAnimWeb.visible = false;

        MovieClip challengeCash = mcRewardPage.getChildByName<MovieClip>("mcChallengeCashWeb");
        challengeCash.visible = this.proposalFinishedWithSuccess;

        this.tfChallengeCashLabel = challengeCash.getChildByName<TextField>("tfChallengeCashLabel");
        this.tfChallengeCashValue = challengeCash.getChildByName<TextField>("tfChallengeCashValue");

        this.tfChallengeCashLabel.text = Localizations.Instance.getString("reward_challenge_cash");
        this.tfChallengeCashValue.text = this.challengeScore.ToString();
    }

    string rewAnimStart = proposalFinishedWithSuccess ? "posStart" : "negStart";
    string rewAnimEnd = proposalFinishedWithSuccess ? "posEnd" : "negEnd";


    // Setting the start-label scripts to null removes any handler left from an earlier entry, so
    // replaying from "start" fires nothing old.
    this.mcBarBtGarageAnim.addFrameScript("start", null);
    this.mcBarBtGarageAnim.gotoAndPlay("start");
    this.mcBarBtShowroomAnim.addFrameScript("start", null);
    this.mcBarBtShowroomAnim.gotoAndPlay("start");
    this.mcDxRewButtonsAnim.addFrameScript("posStart", null);
    this.mcDxRewButtonsAnim.addFrameScript("negStart", null);
    this.mcDxRewButtonsAnim.gotoAndPlay(rewAnimStart);

    mcBarBtGarageAnim.addFrameScript("end", StopMCAnimToEnd);
    mcBarBtShowroomAnim.addFrameScript("end", StopMCAnimToEnd);

    // A one-shot handler: when the clip reaches the end label it freezes there and removes itself,
    // so the clip neither loops nor fires twice.
    this.mcDxRewButtonsAnim.addFrameScript(rewAnimEnd, delegate(CEvent cEvent)
    {
        this.mcDxRewButtonsAnim.gotoAndStop(rewAnimEnd);
        mcDxRewButtonsAnim.addFrameScript(rewAnimEnd, null);
    });




    mcRewardPanel = mcRewardPage.getChildByName<MovieClip>("mcRewardPanel");
    mcRewardPanel.getChildByName<MovieClip>("mcPopupBigSprite").getChildByName<MovieClip>("mcDoubleBg").visible = false;
    mcRewardPanel.addFrameScript("start", null);
    mcRewardPanel.gotoAndPlay("start");
    mcRewardPanel.addFrameScript("end", StopMCAnimToEnd);

    mcRewardPanel.visible = true;
    

    //Top status bar
    mcTopStatusBar = mcPubPage.getChildByName<MovieClip>("mcTopStatusBar");
    InitStatusBar(mcTopStatusBar);

	btBack.visible = false;
	
    // The buttons are fetched again from the bar animations here, so the badge setup above worked
    // on the button objects these fields held before this step.
    btGarage = this.mcBarBtGarageAnim.getChildByName<MovieClip>("btGarage");
    btShowroom = this.mcBarBtShowroomAnim.getChildByName<MovieClip>("btShowroom");

    // Unlocked buttons skip the reward animation toward their destination. Locked buttons are
    // ghosted, and the line below also hides their whole bar.
    if (!GameCore.Instance._garageLocked)
    {
        SetupButton(this.btGarage, delegate(CEvent CEvent)
        {
            SkipRewardAnimation(SkipRewardAnimSituation.gotoGarage);
        });
    }
    else
    {
        GhostButton(this.btGarage);
    }


    if (!GameCore.Instance._showroomLocked)
    {
        SetupButton(this.btShowroom, delegate(CEvent CEvent)
        {
            SkipRewardAnimation(SkipRewardAnimSituation.gotoShowroom);
        });
    }
    else
    {
        GhostButton(this.btShowroom);
    }
	this.mcBarBtGarageAnim.visible = !GameCore.Instance._garageLocked && is_pt;
    this.mcBarBtShowroomAnim.visible = !GameCore.Instance._showroomLocked && is_pt;

    //Reward
    mcRewardChar = mcCharacter;
    mcRewData = mcRewardPanel.getChildByName<MovieClip>("mcRewData");
    mcRewardPos = mcRewardPage.getChildByName<MovieClip>("mcRewardPos");
    mcRewardNeg = mcRewardPage.getChildByName<MovieClip>("mcRewardNeg");
    // Both result clips are parked on "start", hidden and made to ignore the mouse. The branch
    // below shows and plays only the one that fits the result.
    mcRewardPos.gotoAndStop("start");
    mcRewardNeg.gotoAndStop("start");
    mcRewardPos.mouseEnabled = false;
    mcRewardNeg.mouseEnabled = false;
    mcRewardPos.visible = false;
    mcRewardNeg.visible = false;

    string charId = proposalFinished.character.id;
    string charLabel = proposalFinished.exit_str;

    proposalAlreadyWon = proposalFinished.alreadyWon;

    // Win branch. When the positive clip ends, a prize is given only on the last run of the
    // proposal, for example n_current 2 when n_times is 3, and only for a normal proposal
    // (showdownRaceNum 0 or less) or showdown race 4.
    if (proposalFinishedWithSuccess)
    {
        rewardNegPropAux = null;

        mcRewardPos.visible = true;
        mcRewardPos.gotoAndPlay("start");

        mcRewardPos.addFrameScript("end", delegate(CEvent n)
        {
            mcRewardPos.gotoAndStop("end");
            mcRewardPos.addFrameScript("end", null);

            if (proposalFinished.n_current == proposalFinished.n_times - 1)
            {
                if (proposalFinished.showdownRaceNum <= 0 || proposalFinished.showdownRaceNum == 4)
                {
                    int prizeValue = 0;

                    List<ProposalPrize> proposalPrizes = proposalFinished.proposalPrizes;
                    // Showdown race 4 takes the prizes of the proposal that started the showdown,
                    // and a joined proposal overrides both. Only the first prize is paid out, and
                    // only when it is of type MONEY; otherwise the value stays 0.
                    if (proposalFinished.showdownRaceNum == 4)
                        proposalPrizes = proposalFinished.showdownProposalStart.proposalPrizes;
                    if (proposalFinished.joinProposal != null)
                        proposalPrizes = proposalFinished.joinProposal.proposalPrizes;

                    if ((proposalPrizes.Count > 0) && (proposalPrizes[0].winType == WinType.MONEY))
                        prizeValue = proposalPrizes[0].value;

                    // Converts the clip origin to stage units and offsets it: a global (400, 300)
                    // at scale 2 becomes (200, 150), then (250, 50) after the offset.
                    Vector2 tfPos = mcRewardPos.localToGlobal(new Vector2(0.0f, 0.0f));

                    tfPos.x /= stage.scaleX;
                    tfPos.y /= stage.scaleY;

                    tfPos += new Vector2(50.0f, -100.0f);

                    StartGiveProposalPrizeAnim(tfPos, prizeValue);
                    this.challengeProposalPrize = prizeValue;
                }
            }
        });
    }
    else if (proposalAlreadyWon)
    {
        rewardNegPropAux = null;

        mcRewardPos.visible = true;
        mcRewardPos.gotoAndPlay("start");

        mcRewardPos.addFrameScript("end", delegate(CEvent n)
        {
            mcRewardPos.gotoAndStop("end");
            mcRewardPos.addFrameScript("end", null);

            if (proposalFinished.n_current == proposalFinished.n_times - 1)
            {
                if (proposalFinished.showdownRaceNum <= 0 || proposalFinished.showdownRaceNum == 4)
                {
                    int prizeValue = 0;

                    List<ProposalPrize> proposalPrizes = proposalFinished.proposalPrizes;
                    if (proposalFinished.showdownRaceNum == 4)
                        proposalPrizes = proposalFinished.showdownProposalStart.proposalPrizes;

                    if ((proposalPrizes.Count > 0) && (proposalPrizes[0].winType == WinType.MONEY))
                        prizeValue = proposalPrizes[0].value;

                    Vector2 tfPos = mcRewardPos.localToGlobal(new Vector2(0.0f, 0.0f));

                    tfPos.x /= stage.scaleX;
                    tfPos.y /= stage.scaleY;

                    tfPos += new Vector2(50.0f, -100.0f);

                    StartGiveProposalPrizeAnim(tfPos, prizeValue);
                    this.challengeProposalPrize = prizeValue;
                }
            }
        });
    }
    else
    {
        // Lost branch: the character line becomes an encouragement text instead of the proposal's
        // exit text.
        charLabel = Localizations.Instance.getString("improve_yourself");

        proposalLostCounter = core.proposalManager.GetProposalLostCounter(proposalFinished);
        if (!is_pt)
            proposalLostCounter = 0;
        // The negative popup is due only on a first entry with at least one loss, and not when the
        // only loss happened while the garage is locked. For example, a count of 1 with the garage
        // locked gives false, and a count of 2 gives true.
        mustShowRewardNegativePopup = proposalLostCounter > 0 && !rewardSequenceDone && !(proposalLostCounter == 1 && core._garageLocked);

        mcRewardNeg.visible = true;
        mcRewardNeg.gotoAndPlay("start");

        mcRewardNeg.addFrameScript("end", delegate(CEvent n)
        {
            // The moment the negative clip finishes is recorded here. Try Again clears it back to
            // -1.
            this.rewardNegativeFeedbackEndedTime = TimeManager.Instance.MasterSource.TotalTime;

            mcRewardNeg.gotoAndStop("end");
            mcRewardNeg.addFrameScript("end", null);
        });
    }

    // A frame label result of 0 means the character clip has no frame for this id. In that case
    // the generic JOLLY frame is shown and the character name is written into its text field.
    bool charHasLabel = mcRewardChar.getFrameLabel(charId) != 0;

    if (!charHasLabel)
    {
        mcRewardChar.gotoAndStop("JOLLY");
        mcRewardChar.getChildByName<TextField>("tfName").text = core.proposalManager.GetCharacterById(charId).name;
    }
    else
    {
        mcRewardChar.gotoAndStop(charId);
    }

    this.tfCharLabel.text = charLabel;

    mcRewardGlowAnim = mcRewData.getChildByName<MovieClip>("mcRewardGlowAnim");
    mcRewData.getChildByName<TextField>("tfSpeedLabel").text = Localizations.Instance.getString("rew_speed");
    TextField tfSpeedValue = mcRewData.getChildByName<TextField>("tfSpeedValue");
    // rewSpeedAtFinish is converted with VehicleUtils.ToMph; "rew_kmh" holds that unit, mph.
    float v1 = (float)DALTETEC.Math.DALTETECMath.Floor(rewSpeedAtFinish * VehicleUtils.ToMph);
    tfSpeedValue.text = v1.ToString() + " " + Localizations.Instance.getString("rew_kmh");
    mcRewData.getChildByName<TextField>("tfSpeedLabel").visible = false;
    mcRewData.getChildByName<TextField>("tfSpeedValue").visible = false;
    mcRewData.getChildByName<TextField>("tfAvgSpeedLabel").text = Localizations.Instance.getString("rew_avg_speed");
    TextField tfAvgSpeedValue = mcRewData.getChildByName<TextField>("tfAvgSpeedValue");
    // 0.621371 is the kilometres-to-miles factor: an average of 100 becomes 62.1371, which is
    // floored to 62.
    float v2 = (float)DALTETEC.Math.DALTETECMath.Floor(rewAvg * 0.621371f);
    tfAvgSpeedValue.text = v2.ToString() + " " + Localizations.Instance.getString("rew_kmh");
    mcRewData.getChildByName<TextField>("tfAvgSpeedLabel").visible = false;
    mcRewData.getChildByName<TextField>("tfAvgSpeedValue").visible = false;
    mcRewData.getChildByName<TextField>("tfHalfTimeLabel").text = Localizations.Instance.getString("rew_half_time");
    // A time of 0 or less is shown as a dashed placeholder instead of a formatted time. Every stat
    // field starts hidden so that the reveal below, or the revisit branch, can show it.
    mcRewData.getChildByName<TextField>("tfHalfTimeValue").text = rewHalfTime > 0.0f ? StringUtils.MillisecondsToTime(rewHalfTime, true) : "--:--:--";
    mcRewData.getChildByName<TextField>("tfHalfTimeLabel").visible = false;
    mcRewData.getChildByName<TextField>("tfHalfTimeValue").visible = false;
    mcRewData.getChildByName<TextField>("tfFinishTimeLabel").text = Localizations.Instance.getString("rew_time");
    mcRewData.getChildByName<TextField>("tfFinishTimeValue").text = rewTimeAtFinish > 0.0f ? StringUtils.MillisecondsToTime(rewTimeAtFinish, true) : "--:--:--";
    mcRewData.getChildByName<TextField>("tfFinishTimeLabel").visible = false;
    mcRewData.getChildByName<TextField>("tfFinishTimeValue").visible = false;
    // The special stat starts empty and is filled only for the gameplay types in the switch. For
    // any other type it stays blank, and the glow animation gets no extra step.
    mcRewData.getChildByName<TextField>("tfSpecialLabel").text = string.Empty;
    mcRewData.getChildByName<TextField>("tfSpecialValue").text = string.Empty;
    mcRewData.getChildByName<TextField>("tfSpecialLabel").visible = false;
    mcRewData.getChildByName<TextField>("tfSpecialValue").visible = false;
    mcRewData.getChildByName<TextField>("tfSpecialLabel").visible = false;
    mcRewData.getChildByName<TextField>("tfSpecialValue").visible = false;
    bool rewardSpecialGameplayAnim = false;

    switch (gameplayType)
    {
        case Gameplay.GameplayType.SLALOM:
            mcRewData.getChildByName<TextField>("tfSpecialLabel").text = Localizations.Instance.getString("dodge");
            mcRewData.getChildByName<TextField>("tfSpecialValue").text = rewCounterDone + "/" + rewCounterTot + " " + Localizations.Instance.getString("rew_dodge");
            rewardSpecialGameplayAnim = true;
            break;
        case Gameplay.GameplayType.HAYBALE:
            mcRewData.getChildByName<TextField>("tfSpecialLabel").text = Localizations.Instance.getString("crash");
            mcRewData.getChildByName<TextField>("tfSpecialValue").text = rewCounterDone + "/" + rewCounterTot + " " + Localizations.Instance.getString("rew_crash");
            rewardSpecialGameplayAnim = true;
            break;
        case Gameplay.GameplayType.RAMP:
            mcRewData.getChildByName<TextField>("tfSpecialLabel").text = Localizations.Instance.getString("ramp");
            mcRewData.getChildByName<TextField>("tfSpecialValue").text = rewCounterMeters + " " + Localizations.Instance.getString("rew_meters");
            rewardSpecialGameplayAnim = true;
            break;
        case Gameplay.GameplayType.TWOWHEELS:
            mcRewData.getChildByName<TextField>("tfSpecialLabel").text = Localizations.Instance.getString("two_wheels");
            mcRewData.getChildByName<TextField>("tfSpecialValue").text = rewCounterMeters + " " + Localizations.Instance.getString("rew_meters");
            rewardSpecialGameplayAnim = true;
            break;
        case Gameplay.GameplayType.DRIFT:
            mcRewData.getChildByName<TextField>("tfSpecialLabel").text = Localizations.Instance.getString("drift");
            // A negative drift distance is shown as dashes instead of a number.
            mcRewData.getChildByName<TextField>("tfSpecialValue").text = (rewCounterMeters >= 0.0f ? rewCounterMeters.ToString() : "---") + " " + Localizations.Instance.getString("rew_meters");
            rewardSpecialGameplayAnim = true;
            break;
    }

    btRewardShare = mcDxRewButtonsAnim.getChildByName<MovieClip>("btShare");
    btRewardShare.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btShare");
    // Share is offered only after a win.
    btRewardShare.visible = proposalFinishedWithSuccess;

    btLeave = mcDxRewButtonsAnim.getChildByName<MovieClip>("btLeave");
    btLeave.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btContinue");

    // On a loss, the clips named btLeave and btTryAgain swap roles when is_pt is false, so
    // Continue and Try Again sit in the other positions. With is_pt true each button keeps its own
    // clip.
    if (!proposalFinishedWithSuccess)
    {
        if (!is_pt)
        {
            btLeave = mcDxRewButtonsAnim.getChildByName<MovieClip>("btTryAgain");
            btLeave.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btContinue");

            btTryAgain = mcDxRewButtonsAnim.getChildByName<MovieClip>("btLeave");
            btTryAgain.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btTryAgain");
        }
        else
        {
            btTryAgain = mcDxRewButtonsAnim.getChildByName<MovieClip>("btTryAgain");
            btTryAgain.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btTryAgain");
        }

        btTryAgain.visible = !proposalFinishedWithSuccess;

        SetupButton(btTryAgain, delegate(CEvent CEvent)
       {
           // Clears the negative-feedback timestamp before skipping, so the finished negative
           // feedback is not treated as pending any more.
           rewardNegativeFeedbackEndedTime = -1.0f;
           SkipRewardAnimation(SkipRewardAnimSituation.tryAgain);
       });
    }

    this.btRewardShare.mouseEnabled = true;
    SetupButton(btRewardShare, this.OnRewardShare);

    SetupButton(btLeave, delegate(CEvent CEvent)
    {
        SkipRewardAnimation(SkipRewardAnimSituation.leave);
        // Share is disabled once Leave is pressed, so it cannot be triggered while the page is
        // leaving.
        this.btRewardShare.mouseEnabled = false;
    });

    //Init Reward bars
    mcRewBarStart = new McRewBar(mcRewData.getChildByName<MovieClip>("mcBar1"));
    mcRewBarShift = new McRewBar(mcRewData.getChildByName<MovieClip>("mcBar2"));
    mcRewBarSpeed = new McRewBar(mcRewData.getChildByName<MovieClip>("mcBar3"));
    mcRewBarSafety = new McRewBar(mcRewData.getChildByName<MovieClip>("mcBar4"));
    mcRewBarControl = new McRewBar(mcRewData.getChildByName<MovieClip>("mcBar5"));

    mcRewBarStart.InitBar(0.0f, Localizations.Instance.getString("rew_bar_start"));
    mcRewBarShift.InitBar(0.0f, Localizations.Instance.getString("rew_bar_shift"));
    mcRewBarSpeed.InitBar(0.0f, Localizations.Instance.getString("rew_bar_speed"));
    mcRewBarSafety.InitBar(0.0f, Localizations.Instance.getString("rew_bar_safety"));
    mcRewBarControl.InitBar(0.0f, Localizations.Instance.getString("rew_bar_control"));



    //Repair Popup
    mcRewardPopup = mcRewardPage.getChildByName<MovieClip>("mcPopup");
    // The repair popup stays hidden on its first frame; rewardRepairPopupShowed and
    // rewardRepairPopupCompleted record whether it has been shown and closed.
    mcRewardPopup.gotoAndStop(1);

    var popupOk3 = mcRewardPopup.getChildByName<MovieClip>("mcPopupNegativePubPageOk");
    var popupOk4 = mcRewardPopup.getChildByName<MovieClip>("mcPopupNegativePubPageOkWeb");
    popupOk3.visible = is_pt;
    popupOk4.visible = !is_pt;
    this.btRewardPopupOk = is_pt ? popupOk3 : popupOk4;

    SetupButton(btRewardPopupOk, this.OnRewardPopupOkRelease);
    mcRewardPopup.visible = false;

    offgameSoundsManager.PlayMusicSource(HotRodOffgameSoundsManager.OffgameMusics.BarMusic);


    //FADE MANAGEMENT
    InitializeFade();
    StartFadeOutFadeIn(0.25f, 0.5f);

    // These defaults describe an already finished sequence. The first-entry branch below replaces
    // them with pending values.
    rewardEnterTime = -1.0f;
    rewardAccomplishedDone = true;

    showingRepairPopup = false;

    rewardProposalPrizeDone = true;
    rewardProposalPrizeTime = -1.0f;

    // First entry after a race. Setting rewardSequenceDone here makes any later entry take the
    // instant-display branch and also blocks the negative popup from showing again.
    if (!rewardSequenceDone)
    {
        rewardSequenceDone = true;

        if (proposalFinishedWithSuccess)
        {
            // The success sound plays on a win, the KO sound on a new loss, and nothing plays for
            // a loss on an already-won proposal.
            offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.MissonDone);
        }
        else if (!proposalAlreadyWon)
        {
            offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.MissionKO);
        }

        rewardAccomplishedDone = false;

        //if the prize was given (on missions won) on campaign run them prize has to be done and accomplished done.
        bool isProposalMissionDoneWithPrize = proposalFinishedWithSuccess && (proposalFinished.n_current == proposalFinished.n_times - 1 && (proposalFinished.showdownRaceNum <= 0 || proposalFinished.showdownRaceNum == 4));
        rewardProposalPrizeDone = !isProposalMissionDoneWithPrize;
        if (rewardProposalPrizeDone)//if the prize will be done now, start count the time at show
        {
            // With no prize to animate, the timeline starts now, the next step is due 0.5 seconds
            // later, and a win is reported to the proposal manager at once.
            rewardEnterTime = time;
            rewardStepTime = time + 0.5f;

            if (proposalFinishedWithSuccess)
            {
                proposalCompleted = core.proposalManager.OnProposalDone();
            }

            rewardAccomplishedDone = true;
        }

        // The buttons and all five bars are hidden or marked as not done, so the reveal can bring
        // them in one by one. With is_pt false the repair popup is marked as already done.
        rewardBtnsShowDone = false;
        if (btTryAgain != null)
            btTryAgain.visible = false;
        btLeave.visible = false;

        rewardBarStartDone = false;
        rewardBarShiftDone = false;
        rewardBarSpeedDone = false;
        rewardBarSafetyDone = false;
        rewardBarControlDone = false;

        rewardStartBarCounted = false;
        rewardShiftBarCounted = false;
        rewardSpeedBarCounted = false;
        rewardSafetyBarCounted = false;
        rewardControlBarCounted = false;

        rewardRepairPopupShowed = false;
        rewardRepairPopupCompleted = false;
        if (!is_pt)
        {
            rewardRepairPopupShowed = true;
            rewardRepairPopupCompleted = true;
        }

        // The glow animation reveals the stats in order: speed at frame 2, average speed at
        // rewData2, half time at rewData3 and finish time at rewData4. Each handler removes itself
        // after it runs once.
        mcRewardGlowAnim.gotoAndPlay("rewData1");

        mcRewardGlowAnim.addFrameScript(2, delegate(CEvent rd1)
        {
            mcRewData.getChildByName<TextField>("tfSpeedLabel").visible = true;
            mcRewData.getChildByName<TextField>("tfSpeedValue").visible = true;
            mcRewardGlowAnim.addFrameScript(2, null);
        });
        mcRewardGlowAnim.addFrameScript("rewData2", delegate(CEvent rd2)
        {
            mcRewData.getChildByName<TextField>("tfAvgSpeedLabel").visible = true;
            mcRewData.getChildByName<TextField>("tfAvgSpeedValue").visible = true;
            mcRewardGlowAnim.addFrameScript("rewData2", null);
        });
        mcRewardGlowAnim.addFrameScript("rewData3", delegate(CEvent rd3)
        {
            mcRewData.getChildByName<TextField>("tfHalfTimeLabel").visible = true;
            mcRewData.getChildByName<TextField>("tfHalfTimeValue").visible = true;
            mcRewardGlowAnim.addFrameScript("rewData3", null);
        });
        mcRewardGlowAnim.addFrameScript("rewData4", delegate(CEvent rd4)
        {
            mcRewData.getChildByName<TextField>("tfFinishTimeLabel").visible = true;
            mcRewData.getChildByName<TextField>("tfFinishTimeValue").visible = true;
            // Without a special stat the glow is hidden after the fourth stat, because no further
            // step follows.
            mcRewardGlowAnim.visible = rewardSpecialGameplayAnim;

            mcRewardGlowAnim.addFrameScript("rewData4", null);
        });

        if (rewardSpecialGameplayAnim)
        {
            // Only gameplay types with a special stat get this last step: at the end label the
            // special fields appear and the glow stops on rewData5.
            mcRewardGlowAnim.addFrameScript("end", delegate(CEvent rd5)
            {
                mcRewData.getChildByName<TextField>("tfSpecialLabel").visible = true;
                mcRewData.getChildByName<TextField>("tfSpecialValue").visible = true;
                mcRewardGlowAnim.visible = false;

                mcRewardGlowAnim.gotoAndStop("rewData5");
                mcRewardGlowAnim.addFrameScript("rewData5", null);
            });
        }

        if (HotRodRateIt.Instance.ShouldShowPopup)
        {
            HotRodRateIt.Instance.ShowPopup();
        }
    }
    else
    {
        // Revisit branch. Everything is shown in its final state at once: the popups are marked
        // done, the bars are set to their evaluations and every stat field is visible.
        rewardRepairPopupShowed = true;
        rewardRepairPopupCompleted = true;

        core.energyManager.ActivateEnergyManager();

        mcRewBarStart.SetBarValue(startEvaluation);
        mcRewBarShift.SetBarValue(shiftEvaluation);
        mcRewBarSpeed.SetBarValue(speedEvaluation);
        mcRewBarSafety.SetBarValue(safetyEvaluation);
        mcRewBarControl.SetBarValue(controlEvaluation);

        mcRewData.getChildByName<TextField>("tfSpeedLabel").visible = true;
        mcRewData.getChildByName<TextField>("tfSpeedValue").visible = true;

        mcRewData.getChildByName<TextField>("tfAvgSpeedLabel").visible = true;
        mcRewData.getChildByName<TextField>("tfAvgSpeedValue").visible = true;

        mcRewData.getChildByName<TextField>("tfHalfTimeLabel").visible = true;
        mcRewData.getChildByName<TextField>("tfHalfTimeValue").visible = true;

        mcRewData.getChildByName<TextField>("tfFinishTimeLabel").visible = true;
        mcRewData.getChildByName<TextField>("tfFinishTimeValue").visible = true;

        mcRewData.getChildByName<TextField>("tfSpecialLabel").visible = true;
        mcRewData.getChildByName<TextField>("tfSpecialValue").visible = true;

        {
            mcRewardGlowAnim.gotoAndStop("rewData5");
            mcRewardGlowAnim.visible = false;
        }

        // Both result clips are frozen on their end frame, and only the clip for the actual result
        // is visible.
        this.mcRewardPos.gotoAndStop("end");
        this.mcRewardNeg.gotoAndStop("end");
        this.mcRewardPos.visible = this.proposalFinishedWithSuccess;
        this.mcRewardNeg.visible = !this.proposalFinishedWithSuccess;
    }

    changingEpisodePopupTime = -1.0f;
    userProfileStartContemplated = false;
    userProfileChangeGearCounted = false;

    FillStatusBar();


    //TUTORIAL STUFF!
    if (core._tutorialReward)
    {
        LockInput();
    }

    firstTimeCarDestroyedCase = false;
    // This applies only while the first-destroyed flag is set and the selected vehicle has 0
    // energy or less, and it resets that case's shown and completed flags.
    if (core._firstTimeCarDestroyed && (core.showRoom.selectedVehicle._energy <= 0))
    {
        firstTimeCarDestroyedCase = true;
        firstTimeCarDestroyedCompleted = false;
        firstTimeCarDestroyedShowed = false;

        LockInput();
    }

    if (!is_pt && !this.proposalFinishedWithSuccess)
    {
        // After a loss with is_pt false, all five bars are marked as already counted.
        this.rewardStartBarCounted = this.rewardShiftBarCounted = this.rewardControlBarCounted = this.rewardSafetyBarCounted = this.rewardSpeedBarCounted = true;
    }

    if (!is_pt)
    {
        this.mcDxRewButtonsAnim.visible = true;
    }

    // Flags the first update after entry and stores the current master-clock time in
    // cheatRewardTimer.
    firstTimeUpdate = true;
    cheatRewardTimer = TimeManager.Instance.MasterSource.TotalTime;




}
}
