/*
 * Runs the post-race reward screen and the final reward screen as enter, per-frame and exit
 * handlers of a UI controller. The reward page's per-frame handler moves through a fixed sequence.
 * The proposal prize flies to the money bar, then five evaluation bars fill one after another. A
 * repair popup follows, then an optional first-time car-destroyed popup, and last the leave and
 * try-again buttons appear and progress is saved. The stages share instance fields: timestamps
 * that hold -1 or 0 when idle, and done flags that each stage sets for the next one. Button
 * handlers play reverse exit animations and run their scene load only once the reward panel
 * reaches its start label.
 */
using UnityEngine;
using Classes;
using DALTETEC.UI;
using pumpkin.display;
using pumpkin.text;
using pumpkin.events;

public partial class HotRodInterface {

    #region REWARD PAGE
    /// <summary>
    /// Called every frame with the current time. Each timer field stores a start time and counts as
    /// active only while it is positive. Most stages do one step per frame and hand over to the
    /// next stage by setting flags or timestamps.
    /// </summary>
    private void OnRewardPageExec(UIController self, float time) {
        bool isMobile = true;

        if (!isMobile) {
            if (firstTimeUpdate) {
                if (!proposalFinishedWithSuccess) {
                    firstTimeUpdate = false;
                }
            }

            if (haveToSubmitScore) {
                if ((mcFade != null && mcFade.alpha == 0) || mcFade == null) {
                    haveToSubmitScore = false;
                }
            }
        }

        //post reward
        if (!isMobile) {
            if(proposalFinishedWithSuccess) {
                if(Input.GetKeyDown(KeyCode.Space) && inputEnabled) {
                    if(mcTutorialPopup == null || !mcTutorialPopup.visible) {
                        SkipRewardAnimation(HotRodInterface.SkipRewardAnimSituation.leave);
                    }
                }
            }
            else {
                if(Input.GetKeyDown(KeyCode.Space) && inputEnabled) {
                    if(mcTutorialPopup == null || !mcTutorialPopup.visible) {
                        SkipRewardAnimation(HotRodInterface.SkipRewardAnimSituation.tryAgain);
                    }
                }
            }

            if(Input.GetKeyDown(KeyCode.Space) && inputEnabled) {
                if(mcTutorialPopup != null && mcTutorialPopup.visible) {
                    if(btTutorialPopupButton.visible) {
                        CEvent e = new CEvent(MouseEvent.CLICK);
                        lastMouseDownTarget = btTutorialPopupButton;
                        e.currentTarget = btTutorialPopupButton;
                        OnBtTutorialPopupButtonRelease(e);
                    }
                }
            }
        }

        GameCore game_core = GameCore.Instance;

        // The frame delta from the master time source drives the bar fill animations. The absolute
        // time argument is used for every delay comparison.
        float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;

        //every second we update the status of the status icons
        if(isMobile) {
            // Limits delivery status refreshes to about one per second. With the timer at 10.0, a
            // frame at 10.6 does nothing, and a frame at 11.2 refreshes and moves the timer to
            // 11.2.
            if(time - deliveryStatusUpdateTimer > 1f) {
                deliveryStatusUpdateTimer = time;
                UpdateBtnsDeliveryStatus(mcPubPageShowroomBtIco, mcPubPageGarageBtIco);
            }
        }

        UpdateShowTutorialButton();

        // Grants one score entry every 0.5 s while the timer is positive. With a max id of 3,
        // entries 0, 1 and 2 are granted on successive ticks, and the tick after id reaches 3 sets
        // the timer to -1. The list needs at least that many entries, because the grant indexes it
        // by id.
        if(rewardBarScoreTime > 0) {
            if(time - rewardBarScoreTime > 0.5f) {
                if(rewardBarScoreId == rewardBarScoreIdMax) {
                    rewardBarScoreTime = -1;
                }
                else {
                    rewardBarScoreList[rewardBarScoreId].GiveScore();
                    rewardBarScoreId ++;
                    // Clamping keeps the id from passing the max, so the equality check above
                    // eventually stops the loop.
                    if(rewardBarScoreId > rewardBarScoreIdMax) {
                        rewardBarScoreId = rewardBarScoreIdMax;
                    }
                    rewardBarScoreTime = time;
                }
            }
        }

        // The coin's global position is the target of the score effects. It is only looked up when
        // there are entries; otherwise the zero vector is unused because the loop below does
        // nothing.
        Vector2 fxTarget = new Vector2();
        if(rewardBarScoreList.Count > 0) {
            fxTarget = mcMoneyBar.getChildByName<MovieClip>("mcCoin").localToGlobal(new Vector2(0,0));
        }
        // Starts true and stays true for an empty list. It gates the end of the bar sequence and
        // the arming of the reward tutorial further down.
        bool allFXComplete = true;
        for(int i=0;i<rewardBarScoreList.Count;i++) {
            if(!rewardBarScoreList[i].UpdateGiveScore(fxTarget)) {
                allFXComplete = false;
            }
        }

        if(!isMobile) {
            btRewardShare.visible = false;
        }

        // Set one second in the future when the reward sequence ends. The positive difference is
        // the delay. Resetting to -1 and clearing the tutorial flag keeps this from running again
        // or being re-armed.
        if(tutorialRewardTime > 0f) {
            if((time - tutorialRewardTime) > 0f) {
                UnlockInput();
                tutorialRewardTime = -1f;

                ShowTutorialRewardPopup();

                game_core._tutorialReward = false;
                game_core.SaveTutorial();
                game_core.SavePlayerPrefsStatus();

            }
        }

        // Fades and the damage icon blink advance every frame, whatever stage the sequence is in.
        UpdateFade();
        UpdateFadeOutFadeIn(time);
        UpdateDamageIconBlink(time);

        //give prize to proposal.
        if(!rewardProposalPrizeDone && rewardProposalPrizeTime > 0.0f) {
            // Three phases measured from the prize start time. From 0 to 1 s it plays frames 0 to
            // 21 in place. For the next 0.75 s it plays frames 21 to 35 while moving toward the
            // coin. After 1.75 s it lands. For example, stateTimer 1.375 gives frac 0.5, frame
            // floor(21 + 7) = 28, and the halfway position.
            float stateTimer = time - rewardProposalPrizeTime;
            float _fromTime = 1f;
            float _toTime = 0.75f;
            float frac = 0f;
            Vector2 globalEndPos, itemPos;

            //the prize flies to the coin of the money bar
            globalEndPos = mcMoneyBar.getChildByName<MovieClip>("mcCoin").localToGlobal(new Vector2(
                    0f,
                    0f));
            // Converts the coin's screen position into stage units by dividing by the stage scale,
            // because the prize clip's x and y are set in those units.
            globalEndPos.x = globalEndPos.x/stage.scaleX;
            globalEndPos.y = globalEndPos.y/stage.scaleY;

            //first the prize shows up
            if(stateTimer <= (_fromTime)) {
                frac = stateTimer/(_fromTime);
                // Example: stateTimer 0.5 gives frac 0.5 and frame floor(10.5) = 10.
                rewardProposalPrizeMc.gotoAndStop(Mathf.FloorToInt(21f * frac));
            }
            //then slide to the money bar
            else if(stateTimer <= (_fromTime + _toTime)) {
                frac = (stateTimer - _fromTime)/(_toTime);
                rewardProposalPrizeMc.gotoAndStop(Mathf.FloorToInt(21f + 14f * frac));
                // Linear interpolation from the recorded start position to the coin: frac 0 is the
                // start and frac 1 is the coin.
                itemPos = (Vector2)(rewardProposalPrizeStartPos + (globalEndPos - rewardProposalPrizeStartPos) * frac);
                rewardProposalPrizeMc.x = itemPos.x;
                rewardProposalPrizeMc.y = itemPos.y;
            }
            else {
            //disappear, add score to totals
                rewardProposalPrizeMc.x = globalEndPos.x;
                rewardProposalPrizeMc.y = globalEndPos.y;
                // Pins the clip on its last frame at the coin, then removes it from the stage. The
                // challenge score is added whether the proposal succeeded or not.
                rewardProposalPrizeMc.gotoAndStop(35);
                offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.MoneyHud);
                stage.removeChild(rewardProposalPrizeMc);
                AddChallengeScore(challengeProposalPrize);
                if(proposalFinishedWithSuccess) {
                    // Only a successful proposal asks the proposal manager whether it is done. The
                    // in-reward completion handling runs only when the manager reports completion
                    // and the proposal had not been won before.
                    proposalCompleted = game_core.proposalManager.OnProposalDone();

                    if(proposalCompleted && !proposalAlreadyWon) {
                        OnProposalDoneInReward();
                    }
                }
                // The done flag stops this block. The enter time arms the bar block below, and the
                // step time holds the first bar back by half a second.
                rewardProposalPrizeDone = true;
                rewardAccomplishedDone = true;
                rewardEnterTime = time;
                rewardStepTime = time + (0.5f);
            }
        }

        //show the bars
        if(rewardEnterTime > 0) {
            // Delay between fill steps. A bar advances about 12 times per second instead of once
            // per frame.
            float barWaitForNextStep = 0.085f;

            //rew bar start
            if(time - rewardStepTime > 0) {
                if(!rewardBarStartDone) {
                    mcRewBarStart.SetBarTextVisibility(true);
                    if(mcRewBarStart.barValue >= startEvaluation) {
                        // The glow shows only for a full evaluation of 1.0 or more.
                        mcRewBarStart.glowAnim.visible = (startEvaluation >= 1.0f) ? true : false;
                        mcRewBarStart.SetBarValue(startEvaluation);
                        mcRewBarStart.PlayPercentBarAnim(RewardBarScoreAnim.RewardBarType.START, startEvaluation, GetRewardBarScore(startEvaluation));
                        rewardBarStartDone = true;
                        mcRewBarStart.SetBarValue(startEvaluation);
                        // This flag keeps the profile counters from counting one race twice. The
                        // perfect-start counter and the sound are checked against the bar value
                        // after it was set to the evaluation.
                        if(!userProfileStartContemplated) {
                            userProfileStartContemplated = true;

                            game_core.userProfile.totalStart ++;
                            if(mcRewBarStart.barValue >= 1f) {
                                game_core.userProfile.totalPerfectStart ++;
                                offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.RewardBar);
                            }
                        }
                    }
                    else {
                        mcRewBarStart.UpdateBarAnim(startEvaluation, deltaTime);
                        rewardStepTime = time + barWaitForNextStep;
                    }
                }
                else if(!rewardBarShiftDone) {
                    mcRewBarShift.SetBarTextVisibility(true);
                    if(mcRewBarShift.barValue >= shiftEvaluation) {
                        rewardBarShiftDone = true;
                        mcRewBarShift.glowAnim.visible = (shiftEvaluation >= 1.0f) ? true : false;
                        mcRewBarShift.SetBarValue(shiftEvaluation);
                        mcRewBarShift.PlayPercentBarAnim(RewardBarScoreAnim.RewardBarType.SHIFT, shiftEvaluation, GetRewardBarScore(shiftEvaluation));
                        // Same one-time guard for the gear-change counters. Here the bar sound
                        // plays whether or not the shift was perfect.
                        if(!userProfileChangeGearCounted) {
                            userProfileChangeGearCounted = true;

                            game_core.userProfile.totalChangeGear ++;
                            if(mcRewBarShift.barValue >= 1f) {
                                game_core.userProfile.totalPerfectChangeGear ++;
                            }
                            offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.RewardBar);
                        }
                    }
                    else {
                        mcRewBarShift.UpdateBarAnim(shiftEvaluation, deltaTime);
                        rewardStepTime = time + barWaitForNextStep;
                    }
                }
                else if(!rewardBarSpeedDone) {
                    mcRewBarSpeed.SetBarTextVisibility(true);
                    // Speed and safety change no profile counters. Each plays the bar sound once
                    // it reaches its evaluation.
                    if(mcRewBarSpeed.barValue >= speedEvaluation) {
                        rewardBarSpeedDone = true;
                        mcRewBarSpeed.glowAnim.visible = (speedEvaluation >= 1.0f) ? true : false;
                        mcRewBarSpeed.SetBarValue(speedEvaluation);
                        mcRewBarSpeed.PlayPercentBarAnim(RewardBarScoreAnim.RewardBarType.SPEED, speedEvaluation, GetRewardBarScore(speedEvaluation));
                        offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.RewardBar);
                    }
                    else {
                        mcRewBarSpeed.UpdateBarAnim(speedEvaluation, deltaTime);
                        rewardStepTime = time + barWaitForNextStep;
                    }
                }
                else if(!rewardBarSafetyDone) {
                    mcRewBarSafety.SetBarTextVisibility(true);
                    if(mcRewBarSafety.barValue >= safetyEvaluation) {
                        rewardBarSafetyDone = true;
                        mcRewBarSafety.glowAnim.visible = (safetyEvaluation >= 1.0f) ? true : false;
                        mcRewBarSafety.SetBarValue(safetyEvaluation);
                        mcRewBarSafety.PlayPercentBarAnim(RewardBarScoreAnim.RewardBarType.SAFETY, safetyEvaluation, GetRewardBarScore(safetyEvaluation));
                        offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.RewardBar);
                    }
                    else {
                        mcRewBarSafety.UpdateBarAnim(safetyEvaluation, deltaTime);
                        rewardStepTime = time + barWaitForNextStep;
                    }
                }
                else if(!rewardBarControlDone) {
                    mcRewBarControl.SetBarTextVisibility(true);
                    if(mcRewBarControl.barValue >= controlEvaluation) {
                        rewardBarControlDone = true;
                        mcRewBarControl.glowAnim.visible = (controlEvaluation >= 1.0f) ? true : false;
                        mcRewBarControl.SetBarValue(controlEvaluation);
                        mcRewBarControl.PlayPercentBarAnim(RewardBarScoreAnim.RewardBarType.CONTROL, controlEvaluation, GetRewardBarScore(controlEvaluation));
                        // The last bar plays the star sound instead of the bar sound.
                        offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.RewardStar);
                    }
                    else {
                        mcRewBarControl.UpdateBarAnim(controlEvaluation, deltaTime);
                        rewardStepTime = time + barWaitForNextStep;
                    }
                }
                else if(allFXComplete && !mustShowRewardNegativePopup) {
                    // ##########ALL THE BARS HAVE FINISHED TO ANIMATE!!!! :D
                    rewardAccomplishedDone = true;
                    rewardEnterTime = -1f;

                    if(!rewardRepairPopupShowed) {
                        showingRepairPopup = !game_core._tutorialReward;
                        rewardRepairPopupWaitToShowTime = time;
                    }
                }
            }
        }

        //if we are showing the repair popup
        if(showingRepairPopup) {
            //if it's the first time that we're going to show the repair popup - wait
            if(rewardRepairPopupWaitToShowTime >= 0) {
                // First stage of the repair popup: waits 0.75 s after the bars finish before
                // showing anything.
                if(time - rewardRepairPopupWaitToShowTime > 0.75f) {
                    rewardRepairPopupWaitToShowTime = -1;
                }
            }
            //the FIRST TIME whe SHOW the popup
            else if(!rewardRepairPopupShowed) {
                // Shows the popup once. Start energy is stored as a percentage, so 80 becomes 0.8
                // for the texts. The wait time is reset to make the next branch pause 0.5 s before
                // the energy descent starts.
                rewardRepairPopupShowed = true;
                rewardRepairPopupCompleted = false;

                FillPopupRepairTexts(energyOnStart * 0.01f);
                ShowPopupRepair();
                btContinuePopupRepair.getChildByName<TextField>("tfLabel").text =
                    Localizations.Instance.getString("repair_not_now");
                btPopupRepair.getChildByName<TextField>("tfLabel").text =
                    Localizations.Instance.getString("repair_fix_all");
                rewardRepairPopupWaitToShowTime = time;

            }
            else if(rewardRepairPopupShowed && rewardRepairPopupWaitToShowTime >= 0f) {
                if(time - rewardRepairPopupWaitToShowTime > 0.5f) {
                    rewardRepairPopupWaitToShowTime = -1f;
                }
            }
            else if(rewardRepairPopupShowed && !rewardRepairPopupCompleted) {
                // Scaling deltaTime by 0.14 slows the energy descent. The target is the current
                // vehicle energy as a fraction. A popup closed before the bar arrives ends it too.
                rewardRepairPopupCompleted = UpdatePopupRepairDescentAnim(
                    game_core.showRoom.selectedVehicle._energy * 0.01f, deltaTime * 0.14f) || !mcPopupRepair.visible;
            }
            else if(rewardRepairPopupShowed && rewardRepairPopupCompleted && firstTimeCarDestroyedCase && !firstTimeCarDestroyedShowed) {
                // After the descent, the first-time car-destroyed popup is shown once and input is
                // unlocked so the player can act on it.
                ShowPopupNegativePubPage(
                    NegativePopupType.firstTime_CarDestroyed,
                    string.Empty
                );

                UnlockInput();
                firstTimeCarDestroyedShowed = true;
                firstTimeCarDestroyedCompleted = false;
            }
            else if(rewardRepairPopupShowed && rewardRepairPopupCompleted && firstTimeCarDestroyedCase && firstTimeCarDestroyedShowed && !firstTimeCarDestroyedCompleted && !firstTimeCarDestroyedDoing) {
            }
            else if(rewardRepairPopupShowed && rewardRepairPopupCompleted && firstTimeCarDestroyedCase && firstTimeCarDestroyedShowed && firstTimeCarDestroyedDoing) {
                // This step finishes when the repair clip reaches full width (1). Clearing the
                // case flag lets the final branch below run.
                firstTimeCarDestroyedCompleted = repairClipWidth >= 1f;
                if(firstTimeCarDestroyedCompleted) {
                    firstTimeCarDestroyedCase = false;
                    firstTimeCarDestroyedDoing = false;
                    UnlockInput();
                    repairing = false;
                }
            }
            else if(rewardRepairPopupShowed && rewardRepairPopupCompleted && !rewardBtnsShowDone && !firstTimeCarDestroyedCase) {
                // Final stage: the repair sequence ends, the energy manager resumes and the
                // buttons appear. Try again appears only after a failed proposal and is skipped
                // when that button does not exist. Player prefs and proposals are saved here. A
                // pending maintenance tutorial gets its one-second timer.
                showingRepairPopup = false;
                game_core.energyManager.ActivateEnergyManager();

                rewardBtnsShowDone = true;
                btLeave.visible = true;
                if(btTryAgain != null) {
                    btTryAgain.visible = !proposalFinishedWithSuccess;
                }

                game_core.SavePlayerPrefsStatus();
                game_core.proposalManager.SaveProposals();

                if(game_core._tutorialMaintenance) {
                    tutorialMaintenanceTime = time;
                }
            }
        }

        //once the reward sequence is over, the reward tutorial follows
        if(rewardProposalPrizeDone && rewardEnterTime < 0f && allFXComplete && game_core._tutorialReward && tutorialRewardTime < 0) {
            // The tutorialRewardTime < 0 condition arms this only once. The popup opens one second
            // later, in the block above.
            tutorialRewardTime = time + 1f;
        }

        //open the tutorial maintenance
        if(tutorialMaintenanceTime > 0) {
            // Opens the maintenance tutorial one second after the buttons appear, clears its flag
            // so it is not armed again, and returns the timer to -1.
            if((time - tutorialMaintenanceTime) > 1f) {
                UnlockInput();
                ShowTutorialMaintenancePopup();
                game_core._tutorialMaintenance = false;
                game_core.SaveTutorial();
                tutorialMaintenanceTime = -1f;
            }
        }


        if(mustShowRewardNegativePopup) {
            if(!showingRepairPopup) {
                // Waits 0.25 s after the negative feedback ended and never overlaps the repair
                // popup. Resetting the time to -1 shows the popup only once.
                if(rewardNegativeFeedbackEndedTime > 0f && time - rewardNegativeFeedbackEndedTime > 0.25f) {
                    rewardNegativeFeedbackEndedTime = -1f;
                    ShowNegativeRewardPopup(proposalLostCounter);
                }
            }
        }

        // The repair popup's rise animation and time-left display update every frame, outside the
        // staged sequence.
        UpdatePopupRepairRiseAnim();
        UpdatePopupRepairTimeLeft();
    }

    /// <summary>
    /// Tears the reward page down. It resumes the energy manager, leaves the repair popup flags in
    /// their finished state, hides the five bar containers and removes the page's clips from the
    /// stage. It also restores music and cameras and stops the energy bar sound.
    /// </summary>
    private void OnRewardPageExit(UIController self, float time) {
        bool isMobile = true;

        GameCore game_core = GameCore.Instance;
        game_core.energyManager.ActivateEnergyManager();

        rewardRepairPopupShowed = true;
        rewardRepairPopupCompleted = true;

        if(mcPopupRewardNegative != null) {
            stage.removeChild(mcPopupRewardNegative);
        }

        mcRewBarStart.parent.visible = false;
        mcRewBarShift.parent.visible = false;
        mcRewBarSpeed.parent.visible = false;
        mcRewBarSafety.parent.visible = false;
        mcRewBarControl.parent.visible = false;

        //HIDE SWF
        stage.removeChild(mcRewardPage);

        stage.removeChild(mcPopupRepair);
        stage.removeChild(mcPopupNegativePubPage);

        stage.removeChild(rewardProposalPrizeMc);

        offgameSoundsManager.ResetMusicFade();

        // Re-enables the scene camera and makes the overlay camera skip clearing, so the 3D view
        // shows under the UI.
        GameObject camera_obj = GameObject.FindGameObjectWithTag("MainCamera");
        if(camera_obj != null) {
            camera_obj.GetComponent<Camera>().enabled = true;
            (MovieClipOverlayCameraBehaviour.instance.GetComponent<Camera>()).clearFlags = CameraClearFlags.Nothing;
        }

        offgameSoundsManager.SendMessage("StopGeneralSound", HotRodOffgameSoundsManager.OffgameSound.EnergyBar);

        // Records the page just left as 4 in prevPage.
        prevPage = 4;

        if(isMobile) {
            EnableCamera();
        }
    }

    /// <summary>
    /// Opens the coin shop popup with the localized not-enough-money message. The buy handler below
    /// uses it when the player cannot pay.
    /// </summary>
    private void ShowRewardPopup() {
        ShowShopPopup(CurrencyType.Coins, Localizations.Instance.getString("no_money_for_race"));
    }

    /// <summary>
    /// Shared exit animation. It fades out unless the player came from the leave or buy path, in
    /// which case the fade is only reset. Buttons are disabled first so no second press can start
    /// another exit while the clips play backwards.
    /// </summary>
    private void OnRewardPageAnimExit(System.Action callback) {
        if(!comingFromReward) {
            StartFadeOut(0.45f);
        }
        else {
            InitializeFade();
        }

        // The button strip rewinds to a different label after success than after failure.
        string labelToGo = proposalFinishedWithSuccess ? "posStart" : "negStart";

        DisableRewardPageButtons();

        mcBarBtGarageAnim.stop();
        mcBarBtGarageAnim.playBackwards();
        // Each clip plays backwards to a label. Its frame script stops it there and then removes
        // itself, so it fires only once.
        mcBarBtGarageAnim.addFrameScript("start", delegate(CEvent n) {
            mcBarBtGarageAnim.gotoAndStop("start");
            mcBarBtGarageAnim.addFrameScript("start", null);
        });

        mcBarBtShowroomAnim.stop();
        mcBarBtShowroomAnim.playBackwards();
        mcBarBtShowroomAnim.addFrameScript("start", delegate(CEvent n) {
            mcBarBtShowroomAnim.gotoAndStop("start");
            mcBarBtShowroomAnim.addFrameScript("start", null);
        });

        mcDxRewButtonsAnim.stop();
        mcRewardPanel.stop();
        mcDxRewButtonsAnim.playBackwards();
        mcRewardPanel.playBackwards();

        mcDxRewButtonsAnim.addFrameScript(labelToGo, delegate(CEvent n) {
            mcDxRewButtonsAnim.gotoAndStop(labelToGo);
            mcDxRewButtonsAnim.addFrameScript(labelToGo, null);
        });
        // The callback runs only when the reward panel reaches its start frame. A null callback is
        // allowed: the animation still plays but nothing is loaded.
        mcRewardPanel.addFrameScript("start", delegate(CEvent n) {
            mcRewardPanel.gotoAndStop("start");
            if(callback != null) {
                callback();
            }
            mcRewardPanel.addFrameScript("start", null);
        });
    }

    /// <summary>
    /// Try again may not exist and is checked for null. Garage and showroom buttons whose current
    /// label is "gh" are left unchanged.
    /// </summary>
    private void DisableRewardPageButtons() {
        DisableButton(btLeave);
        if(btTryAgain != null) {
            DisableButton(btTryAgain);
        }
        if(!btGarage.currentLabel.Equals("gh")) {
            DisableButton(btGarage);
        }
        if(!btShowroom.currentLabel.Equals("gh")) {
            DisableButton(btShowroom);
        }
    }
    #endregion

    #region REWARD PAGE EVENTS

    /// <summary>
    /// The origin page is recorded inside the deferred action, so the garage knows it came from the
    /// reward page only when it actually loads after the exit animation.
    /// </summary>
    private void OnRewardBtGarageRelease(CEvent evt) {
        ReleaseCommonControls(evt.currentTarget as DisplayObject);
        GameSounds.Instance.PlayClickSound();
        System.Action action = delegate {
            garageFromPage = HotRodInterface.PageFromSituation.reward;
            GameCore.Instance.LoadGarage();
        };
        OnRewardPageAnimExit(action);
    }

    /// <summary>
    /// Same deferred pattern for the showroom.
    /// </summary>
    private void OnRewardBtShowroomRelease(CEvent evt) {
        ReleaseCommonControls(evt.currentTarget as DisplayObject);
        GameSounds.Instance.PlayClickSound();
        System.Action action = delegate {
            showroomFromPage = HotRodInterface.PageFromSituation.reward;
            GameCore.Instance.LoadShowRoom();
        };
        OnRewardPageAnimExit(action);
    }

    void OnRewardPopupOkRelease(CEvent evt) {
        ReleaseCommonControls(evt.currentTarget as DisplayObject);
        GameSounds.Instance.PlayClickSound();

        mcRewardPopup.visible = false;
    }

    /// <summary>
    /// Clearing comingFromReward makes the exit animation fade out over 0.45 s.
    /// </summary>
    private void OnBtTryAgainRelease(CEvent evt) {
        ReleaseCommonControls(evt.currentTarget as DisplayObject);
        comingFromReward = false;
        GameCore game = GameCore.Instance;

        //dont allow to play with a car without energy
        if(game.showRoom.selectedVehicle._energy < 1) {
            GameSounds.Instance.PlayClickSound();
            FillPopupRepairTexts(0);
            ShowPopupRepair();
        }
        else {
            System.Action action = null;
            // A zero return from proposal acceptance starts the level after the exit animation.
            // Any other value leaves the action null, so the page animates out without loading
            // anything.
            if(game.proposalManager.OnProposalAccepted(true) == 0) {
                GameSounds.Instance.PlayGoClickSound();
                action = delegate {
                    StartFadeOut(0.15f);
                    game.LoadLevel();
                };
            }
            OnRewardPageAnimExit(action);
        }
    }

    /// <summary>
    /// Returns true only when the finished proposal was already won or is a cash-in, and one of its
    /// next entries starts with "#ChangeEpisode". An empty list gives false.
    /// </summary>
    private bool CheckChangingEpisode() {
        bool changingEpisode = false;
        if(proposalFinished.alreadyWon || proposalFinished.type == ProposalType.CASH_IN) {
            if(proposalFinished.next.Count > 0) {
                for(int i=0;i<proposalFinished.next.Count;i++) {
                    if(proposalFinished.next[i].StartsWith("#ChangeEpisode")) {
                        changingEpisode = true;
                        break;
                    }
                }
            }
        }
        return changingEpisode;
    }

    /// <summary>
    /// Setting comingFromReward makes the exit animation reset the fade instead of fading out. The
    /// next proposals are loaded before the map scene.
    /// </summary>
    private void OnBtLeaveRelease(CEvent evt) {
        ReleaseCommonControls(evt.currentTarget as DisplayObject);
        comingFromReward = true;
        GameSounds.Instance.PlayClickSound();
        System.Action action = null;
        action = delegate {
            LoadNextProposals();
            GameCore.Instance.LoadMapScene();
        };
        OnRewardPageAnimExit(action);
    }

    private void OnBtBuyProposalRelease(CEvent evt) {
        // Ignores a release whose press started on a different target.
        if(lastMouseDownTarget != evt.currentTarget) {
            return;
        }
        ReleaseCommonControls(evt.currentTarget as DisplayObject);
        comingFromReward = true;
        GameSounds.Instance.PlayClickSound();

        GameCore game_core = GameCore.Instance;
        //if free, buy directly
        if(rewardNegPropAux.character.id == "F") {
            float proposalCost = proposalFinished.GetCostToBuy();
            if(game_core.Money > proposalCost) {
                game_core.SpendMoney((int)proposalCost);
                proposalFinished.bought = true;
                OnProposalBoughtInReward();
                proposalCompleted = true;
            }
            else {
                ShowRewardPopup();
            }
        }
        //if its not, go to garage
        else {
            garageFromPage = HotRodInterface.PageFromSituation.rewardProposal;
            proposalToBuy = rewardNegPropAux;
            GameCore.Instance.LoadGarage();
        }
    }

    #endregion

    #region FINAL REWARD PAGE
    /// <summary>
    /// Builds the page clip only once and reuses it on later visits. Labels and totals are
    /// refreshed on every entry from the user profile and current money. The buttons stay hidden
    /// until the per-frame handler shows them.
    /// </summary>
    private void OnFinalRewardPageEnter(UIController self, float time) {
        GameCore game_core = GameCore.Instance;

        if(mcFinalRewardPage == null) {
            mcFinalRewardPage = new MovieClip(hotRodSwfPath + "mcFinalRewardPageClass");
        }

        mcFinalRewardPage.getChildByName<MovieClip>("mcFinalRewardPanel")
            .getChildByName<MovieClip>("mcFinalRewardBG")
            .getChildByName<MovieClip>("mcPopupBigSprite")
            .getChildByName<MovieClip>("mcDoubleBg").visible = false;

        // Layout size in stage units. For example, a screen width of 1280 with a stage scaleX of 2
        // gives 640.
        mcFinalRewardPage.getMovieClipLayout().localScreenSize = new Vector2(androidScreenWidth / stage.scaleX, androidScreenHeight / stage.scaleY);
        stage.addChild(mcFinalRewardPage);

        InitStatusBar(mcFinalRewardPage.getChildByName<MovieClip>("mcTopStatusBar"));
        InitNorronorLogo(mcFinalRewardPage);

        btBack = mcFinalRewardPage.getChildByName<MovieClip>("btBack");
        SetupButton(btBack, OnBtBackToStartPage);

        mcFinalRewButtonsAnimWeb = mcFinalRewardPage.getChildByName<MovieClip>("mcFinalRewButtonsAnimWeb");
        mcFinalRewButtonsAnimWeb.gotoAndStop("posStart");
        btFinalPlayAgain = mcFinalRewButtonsAnimWeb.getChildByName<MovieClip>("btPlayAgain");
        SetupButton(btFinalPlayAgain, OnBtFinalPlayAgainRelease);

        mcFinalRewardPanel = mcFinalRewardPage.getChildByName<MovieClip>("mcFinalRewardPanel");
        MovieClip mcFinalRewardBg = mcFinalRewardPanel.getChildByName<MovieClip>("mcFinalRewardBG");
        mcFinalRewardBg.getChildByName<MovieClip>("mcGarageItemGlow").visible = false;

        tfFinalPerfectStartsLabel = mcFinalRewardBg.getChildByName<TextField>("tfFinalPerfectStartsLabel");
        tfFinalPerfectStartsValue = mcFinalRewardBg.getChildByName<TextField>("tfFinalPerfectStartsValue");
        tfFinalPerfectShiftsLabel = mcFinalRewardBg.getChildByName<TextField>("tfFinalPerfectShiftsLabel");
        tfFinalPerfectShiftsValue = mcFinalRewardBg.getChildByName<TextField>("tfFinalPerfectShiftsValue");
        tfTotalCashLabel = mcFinalRewardBg.getChildByName<TextField>("tfTotalCashLabel");
        tfTotalCashValue = mcFinalRewardBg.getChildByName<TextField>("tfTotalCashValue");

        tfFinalPerfectStartsLabel.text  = Localizations.Instance.getString("final_perfect_starts");
        tfFinalPerfectShiftsLabel.text  = Localizations.Instance.getString("final_perfect_shifts");
        tfTotalCashLabel.text           = Localizations.Instance.getString("final_cash");

        // playstats
        tfFinalPerfectShiftsValue.text  = game_core.userProfile.totalPerfectChangeGear.ToString();
        tfFinalPerfectStartsValue.text  = game_core.userProfile.totalPerfectStart.ToString();

        // playstats
        tfTotalCashValue.text           = game_core.Money.ToString();

        mcFinalRewButtonsAnimWeb.gotoAndStop("posStart");
        mcFinalRewButtonsAnimWeb.visible = false;
        btBack.visible = false;

        // These two fields drive the per-frame handler: the first frame arms score submission, and
        // the enter time starts its one-second delay.
        firstTimeUpdate = true;
        stateEnterTime = time;

        // Broadcasts to the level root without requiring a receiver, so a level without these
        // handlers gives no error.
        LevelRoot.Instance.BroadcastMessage("Fullscreen", false, SendMessageOptions.DontRequireReceiver);
        LevelRoot.Instance.BroadcastMessage("CameraDef", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// On the first frame, records the total time and arms the continue step. Once a second has
    /// passed since entry and the fade is gone (alpha 0 or no fade clip), the continue buttons are
    /// shown once.
    /// </summary>
    private void OnFinalRewardPageExec(UIController self, float time) {
        bool isMobile = true;

        //post reward
        if (firstTimeUpdate) {
            firstTimeUpdate = false;
            cheatRewardTimer = TimeManager.Instance.MasterSource.TotalTime;

            // final reward
            haveToSubmitScore = true;
        }

        if (haveToSubmitScore && time - stateEnterTime > 1f) {
            if ((mcFade != null && mcFade.alpha == 0) || mcFade == null) {
                haveToSubmitScore = false;
                ShowContinueButtons();
            }
        }

        //post final reward
        if (!isMobile) {
            if (Input.GetKeyDown(KeyCode.Space) && inputEnabled) {
                if (mcMobilePopup != null && mcMobilePopup.visible) {
                    CEvent e = new CEvent(MouseEvent.CLICK);
                    lastMouseDownTarget = btResumePopupButton;
                    e.currentTarget = btResumePopupButton;
                    OnBtMobilePopupButtonRelease(e);
                }
                else if (Input.GetKeyDown(KeyCode.Space) && inputEnabled) {
                    if (mcTutorialPopup == null || !mcTutorialPopup.visible) {
                        if (mcMobilePopup == null || !mcMobilePopup.visible) {
                            CEvent e = new CEvent(MouseEvent.CLICK);
                            lastMouseDownTarget = btFinalPlayAgain;
                            e.currentTarget = btFinalPlayAgain;
                            OnBtFinalPlayAgainRelease(e);
                        }
                    }
                }
            }
        }
    }
    #endregion
}
