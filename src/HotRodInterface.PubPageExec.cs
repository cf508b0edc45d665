/*
 * Runs the pub page's per-frame update, its exit handler and the popups it opens. Once a second it
 * polls delivery status and, when something is ready and nothing else is animating, shows a
 * delivery-ready popup. A chain of reward animations is driven by timestamp fields: a positive
 * value marks a stage as running, and each stage clears its own field and starts the next one. The
 * chain goes from star won, to stars merging into a crown, to the crown flying to its bar, to
 * padlocks opening for newly unlocked proposals, and ends with StartEndCashInTimer. Scheduled
 * popups and tutorial popups fire from their own timestamps. The unlock advise and the delivery
 * advise share one popup clip, mcPubUnlockPopup.
 */
using Classes;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using DALTETEC.UI;
using System.Collections.Generic;
using UnityEngine;

public partial class HotRodInterface
{
    /// <summary>
    /// Called once per frame with the current time. Every staged animation keeps only its start
    /// time in a field, and delta = time - start picks the phase and the progress t in [0,1]. So
    /// the only state carried between frames is those fields, the "playing" flags and the list of
    /// padlock clips.
    /// </summary>
    private void OnPubPageExec(UIController self, float time)
    {
        GameCore gameCore = GameCore.Instance;

        // for disable on webplayer the manage of proposal that makes unpredictable the test
        bool test_mode = true;
        if (test_mode == false)
        {
            if (Input.GetKeyDown(KeyCode.Space) && inputEnabled && mcPopupNegativePubPage != null && mcPopupNegativePubPage.visible && mcPopupNegativePubPageOk.visible)
            {
                CEvent evt = new CEvent(MouseEvent.CLICK);
                lastMouseDownTarget = mcPopupNegativePubPageOk;
                evt.currentTarget = mcPopupNegativePubPageOk;
                OnBtnsClick(evt);
            }
            else if (Input.GetKeyDown(KeyCode.Space) && inputEnabled && mcTutorialPopup != null && mcTutorialPopup.visible && btTutorialPopupButton.visible)
            {
                CEvent evt = new CEvent(MouseEvent.CLICK);
                lastMouseDownTarget = btTutorialPopupButton;
                evt.currentTarget = btTutorialPopupButton;
                OnBtTutorialPopupButtonRelease(evt);
            }
            else if (Input.GetKeyDown(KeyCode.Space) && inputEnabled)
            {
                if (mcTutorialPopup == null || !mcTutorialPopup.visible)
                {
                    if (mcDxBtnsPubPageAnim.visible)
                    {
                        CEvent evt = new CEvent(MouseEvent.CLICK);
                        lastMouseDownTarget = btBarNext;
                        evt.currentTarget = btBarNext;
                        OnBtBarNextRelease(evt);
                    }
                }
            }
        }
        if (test_mode)
        {
            // Delivery ready handling
            if ((time - deliveryStatusUpdateTimer) > 1.0f && mcPubPageShowroomBtIco != null)
            {
                // The timer is reset before the check, so polling runs at most once per second of
                // time: with the timer at 10.0, a frame at 11.05 polls and the next poll needs
                // time above 12.05.
                deliveryStatusUpdateTimer = time;
                bool deliveryStatusChanged = UpdateBtnsDeliveryStatus(mcPubPageShowroomBtIco, mcPubPageGarageBtIco);
                if (deliveryStatusChanged)
                {
                    // Check if the delivery has status READY and if the advise for it were showed. If not, the vehicle ready popup is shown.
                    vehicleReadyNeedAdvise = new List<ShowRoom.DeliveryInfo>();
                    addonReadyNeedAdvise = new List<ShowRoom.DeliveryInfo>();

                    for (int i = 0; i < deliveries.Count; i++)
                    {
                        ShowRoom.DeliveryInfo deliveryInfo = deliveries[i];
                        if (deliveryInfo.deliveryType == ShowRoom.DeliveryInfo.DeliveryType.VEHICLE)
                        {
                            // Vehicle delivery
                            if (deliveryInfo.isReady && deliveryInfo.adviseShowed == false)
                            {
                                vehicleReadyNeedAdvise.Add(deliveryInfo);
                            }
                        }
                        else
                        {
                            // Addons delivery
                            if (deliveryInfo.isReady && deliveryInfo.adviseShowed == false)
                            {
                                addonReadyNeedAdvise.Add(deliveryInfo);
                            }
                        }
                    }

                    // The advise is shown only when no reward animation or delayed unlock popup is
                    // pending, input is enabled, and the shared popup clip already exists and is
                    // hidden. Vehicles win over addons, and at most one popup is shown per status
                    // change.
                    if (unlockedVehiclePopupTime < 0 && unlockedVehiclePopupTime < 0 && starWonAnimTime < 0 && starWonToCrownAnimTime < 0 && moveCrownTime < 0 && unlockAnimTime < 0 && cashinTime < 0 && inputEnabled && mcPubUnlockPopup != null && !mcPubUnlockPopup.visible)
                    {
                        if (vehicleReadyNeedAdvise.Count > 0)
                        {
                            // InitDeliveryReadyPopup ends by hiding the popup, so the Show call
                            // must follow it.
                            InitDeliveryReadyPopup(false);
                            ShowDeliveryReadyPopup();
                        }
                        else if (addonReadyNeedAdvise.Count > 0)
                        {
                            InitDeliveryReadyPopup(true);
                            ShowDeliveryReadyPopup();
                        }
                    }
                }
            }
        }
        // A delayed popup fires on the first frame after its timestamp. Setting the timestamp to
        // -1 makes it fire once. InitPubUnlockPopup also hides the popup, which is why Show comes
        // after it.
        if (unlockedVehiclePopupTime > 0 && (time - unlockedVehiclePopupTime > 0))
        {
            UnlockInput();
            InitPubUnlockPopup();
            ShowUnlockedVehiclePopup();
            unlockedVehiclePopupTime = -1;
        }

        if (gameCompletedPopupTime > 0 && (time - gameCompletedPopupTime > 0))
        {
            UnlockInput();
            ShowGameCompletedPopup();
            gameCompletedPopupTime = -1;
        }

        // The star-won animation has three phases of 0.75 s, 1.0 s and 0.5 s, for a total of 2.25
        // s. The star flies from its event position to the screen centre, holds there, then drops
        // onto the character star. The clip frames run 0 to 20 to 40 across the moving phases.
        if (starWonAnimTime > 0)
        {
            float delta = time - starWonAnimTime;

            float durato1 = 0.75f;
            float durato2 = 1.0f;
            float durato3 = 0.5f;

            float t = 0;

            // The flag makes the reward sound play once per run. It is cleared when the animation
            // ends.
            if (!starWinPlaying)
            {
                offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.RewardStarWin);
                starWinPlaying = true;
            }

            if (delta <= durato1)
            {
                // Clearing the flag during phase one re-arms the falling sound for phase three of
                // the next run.
                starDownSoundPlayed = false;

                t = delta / durato1;
                Vector2 vA = starWonEventStarMcPos;
                Vector2 vB = new Vector2(ScreenWidth * 0.5f, ScreenHeight * 0.5f);
                Vector2 pos = vA + (vB - vA) * t;
                starWonAnimMc.x = pos.x;
                starWonAnimMc.y = pos.y;
                // Frames follow progress linearly: at delta 0.375 s, t is 0.5 and the clip shows
                // frame 10.
                starWonAnimMc.gotoAndStop(Mathf.FloorToInt(20 * t));
            }
            else if (delta <= (durato1 + durato2))
            {
                Vector2 vB = new Vector2(ScreenWidth * 0.5f, ScreenHeight * 0.5f);
                starWonAnimMc.x = vB.x;
                starWonAnimMc.y = vB.y;
                starWonAnimMc.gotoAndStop(20);
            }
            else
            if (delta <= (durato1 + durato2 + durato3)) // animazione di movimento della barra
            {
                if (starDownSoundPlayed == false)
                {
                    starDownSoundPlayed = true;
                    GameSounds.Instance.PlayStarFalls();
                }

                // t is measured from the start of phase three. At delta 2.0 s, t = (2.0 - 1.75) /
                // 0.5 = 0.5 and the frame is 20 + 10 = 30.
                t = (delta - (durato1 + durato2)) / durato3;
                Vector2 vA = new Vector2(ScreenWidth * 0.5f, ScreenHeight * 0.5f);
                // localToGlobal gives a point scaled by the stage. Dividing by the stage scale
                // brings the target into the same space as the x/y values set on starWonAnimMc and
                // the ScreenWidth/ScreenHeight centre.
                Vector2 vB = starWonAnimStarMc.localToGlobal(new Vector2(0, 0));
                vB.x = vB.x / stage.scaleX;
                vB.y = vB.y / stage.scaleY;
                Vector2 pos = vA + (vB - vA) * t;
                starWonAnimMc.x = pos.x;
                starWonAnimMc.y = pos.y;
                starWonAnimMc.gotoAndStop(20 + Mathf.FloorToInt(t * 20.0f));
            }
            else
            {
                starWonAnimMc.gotoAndStop(40);
                stage.removeChild(starWonAnimMc);

                starWonAnimTime = -1;
                starWinPlaying = false;

                // When the animation ends, the character's stars and label are refreshed from the
                // current proposal. The pulsing event star stays visible only while that proposal
                // still has stars left to win.
                Proposal prpWinned = gameCore.proposalManager.GetProposalById(gameCore.proposalManager.GetProposalId());
                SetCharacterStars(prpWinned.starsTot, prpWinned.starsStep, 0, prpWinned.n_times);
                tfCharLabel.text = prpWinned.GetDescr();

                eventStarMc.visible = (prpWinned.starsStep < prpWinned.starsTot);
                if (eventStarMc.visible)
                {
                    GameSounds.Instance.PlayStarPulse();
                    eventStarMc.gotoAndStop("start");
                    (eventStarMc as MovieClipPlayer).addFrameScript("end", delegate (CEvent evt)
                    {
                        eventStarMc.gotoAndStop("stop");
                        (eventStarMc as MovieClipPlayer).addFrameScript("end", null);
                    });
                    eventStarMc.play();
                }

                // The stars-won tutorial is scheduled 1.5 s later. In that case input is not
                // unlocked here, because the tutorial branch further down unlocks it.
                if (gameCore._tutorialStarsWon)
                {
                    tutorialStarsWonTime = time + 1.5f;
                }

                // Cash-in proposals carry the chain on into the cash-in animation. Other proposals
                // give input back now, unless a tutorial popup is pending.
                if (prpWinned.type == ProposalType.CASH_IN)
                {
                    StartCashInAnim(time);
                }
                else if (tutorialStarsWonTime < 0)
                {
                    UnlockInput();
                }
            }
        }

        // The stars-to-crown stage lasts 3 s. The start-position and clip arrays must hold at
        // least starsTot entries, since star i uses index i - 1.
        if (starWonToCrownAnimTime > 0)
        {
            Proposal prpWinned = gameCore.proposalManager.GetProposalById(gameCore.proposalManager.GetProposalId());

            if (!crownWinPlaying)
            {
                offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.CrownWin);
                crownWinPlaying = true;
            }

            float delta = time - starWonToCrownAnimTime;

            float o3durata = 3.0f;

            float t = 0;

            Vector2 vB;
            bool startMoveCrown = false;

            if (delta <= o3durata) // animazione di movimento della crown
            {
                t = delta / o3durata;
                vB = new Vector2(ScreenWidth * 0.5f, ScreenHeight * 0.5f);
                for (int i = 1; i <= prpWinned.starsTot; i++)
                {
                    // Each star's progress is scaled by 1 + i/starsTot and clamped, so
                    // higher-indexed stars arrive first. With 3 stars at t = 0.5, star 1 has tCur
                    // of about 0.67 and star 3 has 1.0; star 3 reaches the centre halfway through.
                    float tCur = Mathf.Clamp01((t + t * i / prpWinned.starsTot));
                    Vector2 pos = starWonToCrownAnimMcPos[i - 1] + (vB - starWonToCrownAnimMcPos[i - 1]) * tCur;
                    starWonToCrownAnimMc[i - 1].x = pos.x;
                    starWonToCrownAnimMc[i - 1].y = pos.y;
                    starWonToCrownAnimMc[i - 1].gotoAndStop(Mathf.FloorToInt(89 * tCur)); // cur_frm / tot_frm
                }
                // The crown rays start once t passes 0.25 (0.75 s in), and only if they are not
                // already running. If that moment is skipped, the end branch starts them instead.
                startMoveCrown = (moveCrownTime < 0 && t > 0.25f);
            }
            else
            {
                starWonToCrownAnimTime = -1;
                crownWinPlaying = false;
                vB = new Vector2(ScreenWidth * 0.5f, ScreenHeight * 0.5f);
                for (int i = 1; i <= prpWinned.starsTot; i++)
                {
                    Vector2 pos = vB;
                    starWonToCrownAnimMc[i - 1].x = pos.x;
                    starWonToCrownAnimMc[i - 1].y = pos.y;
                    starWonToCrownAnimMc[i - 1].gotoAndStop(89); // cur_frm / tot_frm
                }

                // On the final frame every star is snapped to the centre at frame 89. The rays
                // start here if the earlier check never triggered.
                startMoveCrown = (moveCrownTime < 0);
            }

            // animazione di movimento della crown
            if (startMoveCrown)
            {
                // Initialize movement of crown (rays) that starts from the point where the character star was won
                if (moveCrownMc == null)
                {
                    // The rays clip is created once and reused. It is added to the stage again on
                    // each run because the rays stage removes it when it finishes.
                    moveCrownMc = new MovieClip(hotRodSwfPath + "mcAnimCrownRaysClass");
                }
                stage.addChild(moveCrownMc);
                if (!test_mode)
                {
                    moveCrownMc.visible = false;
                }
                moveCrownMc.x = vB.x;
                moveCrownMc.y = vB.y;
                moveCrownMc.gotoAndStop("start");
                // Setting moveCrownTime both starts the rays stage below and blocks the start
                // checks above from firing again.
                moveCrownTime = time;
            }
        }

        // The rays play in place for 1.5 s (frames 0 to 44). During the next 0.75 s the star clips
        // are removed and the rays fly to the crown icon in mcCrownBar (frames 44 to 71). After
        // that the stage ends.
        if (moveCrownTime > 0)
        {
            Proposal prpWinned = gameCore.proposalManager.GetProposalById(gameCore.proposalManager.GetProposalId());

            float tot_time = 1.5f;
            float hide_stars_time = 0.75f;
            if (test_mode == false)
            {
                hide_stars_time = 0.05f;
            }
            float t = 0;
            float delta = time - moveCrownTime;
            if (delta <= tot_time)
            {
                t = (delta) / tot_time;
                moveCrownMc.gotoAndStop(Mathf.FloorToInt(44 * t));
            }
            else
            if (delta <= (tot_time + hide_stars_time))
            {
                // Removed the movie clips related to stars
                if (starWonToCrownAnimMc[0].visible)
                {
                    for (int i = 0; i < prpWinned.starsTot; i++)
                    {
                        stage.removeChild(starWonToCrownAnimMc[i]);
                    }
                }

                // For example, at delta 1.875 s, t = 0.375 / 0.75 = 0.5: the rays sit halfway to
                // the icon at frame 44 + 13 = 57.
                t = (delta - tot_time) / hide_stars_time;
                Vector2 toScreenStar = mcCrownBar.getChildByName<MovieClip>("mcCrownIco").localToGlobal(new Vector2(0, 0));
                toScreenStar.x = toScreenStar.x / stage.scaleX;
                toScreenStar.y = toScreenStar.y / stage.scaleY;
                Vector2 vA = new Vector2(ScreenWidth * 0.5f, ScreenHeight * 0.5f);
                Vector2 vB = new Vector2(toScreenStar.x, toScreenStar.y);
                Vector2 pos = vA + (vB - vA) * t;
                moveCrownMc.x = pos.x;
                moveCrownMc.y = pos.y;
                moveCrownMc.gotoAndStop(44 + Mathf.FloorToInt(t * 27));
            }
            else
            {
                moveCrownMc.gotoAndStop(71);
                // Zero ends this stage, because it is tested with > 0.
                moveCrownTime = 0;
                stage.removeChild(moveCrownMc);

                OnCrownsAdded();

                // Lock opening animation
                unlockMcStartPos = new List<Vector2>();

                // Each unlocked proposal is matched by reference against the proposal whose id
                // equals the index of a visible event button. A match hides that button's lock
                // icon, starts the padlock stage and places a pooled padlock clip at the lock's
                // position.
                List<Proposal> unlockedProposals = gameCore.proposalManager.GetProposalUnlocked(prpWinned);
                for (int i = 0; i < unlockedProposals.Count; i++)
                {
                    for (int j = 0; j < eventBtns.Count; j++)
                    {
                        if (eventBtns[j].visible)
                        {
                            Proposal prp = gameCore.proposalManager.GetProposalById(j);
                            if (prp == unlockedProposals[i])
                            {
                                MovieClip mcLockCurrent = eventBtns[j].getChildByName<MovieClip>("mcEvent").getChildByName<MovieClip>("mcLocked");
                                mcLockCurrent.visible = false;

                                unlockAnimTime = time;

                                #region Init padlock opening anim
                                // Clips are pooled by the index of the padlock being shown and
                                // reused across unlocks; a new one is created only when the pool
                                // is shorter than that index + 1.
                                if (unlockMcList.Count < (unlockMcStartPos.Count + 1))
                                {
                                    MovieClip mcUnlock = new MovieClip(hotRodSwfPath + "mcAnimMapUnlockClass");
                                    unlockMcList.Add(mcUnlock);
                                }
                                // The number of start positions recorded so far is this padlock's
                                // index, so clip k in unlockMcList always pairs with start
                                // position k.
                                stage.addChild(unlockMcList[unlockMcStartPos.Count]);
                                Vector2 toScreenStar = mcLockCurrent.localToGlobal(new Vector2(0, 0)); ;
                                toScreenStar.x = toScreenStar.x / stage.scaleX;
                                toScreenStar.y = toScreenStar.y / stage.scaleY;
                                unlockMcStartPos.Add(toScreenStar);

                                // The proposal is flagged as having shown its unlock. Character
                                // priority goes to the last matched proposal.
                                prp.unlockShowed = true;
                                gameCore._char_max_priority = unlockedProposals[i].character.id;
                                #endregion
                            }
                        }
                    }
                }
                // When nothing was unlocked, the loop overwrites the priority on every match. So
                // the character of the last proposal in the list that still has stars to win gets
                // it.
                if (unlockedProposals.Count == 0)
                {
                    for (int i = 0; i < gameCore.proposalManager.proposalList.Count; i++)
                    {
                        if (gameCore.proposalManager.proposalList[i].starsStep < gameCore.proposalManager.proposalList[i].starsTot)
                        {
                            gameCore._char_max_priority = gameCore.proposalManager.proposalList[i].character.id;
                        }
                    }
                }

                // If no padlock animation is running, the chain ends here. Otherwise the padlock
                // stage calls StartEndCashInTimer when it finishes.
                if (unlockAnimTime < 0)
                {
                    StartEndCashInTimer();
                }
            }
        }

        // Padlocks fly from their lock positions to the centre in 1 s (frames 0 to 20), hold for 2
        // s, then open in 1 s (frames 20 to 36). All padlocks share one timeline.
        if (unlockAnimTime > 0)
        {
            float delta = time - unlockAnimTime;

            float padDuration1 = 1.0f;
            float padDuration2 = 2.0f;
            float padDuration3 = 1.0f;

            float t = 0;

            if (!padUnlockPlaying)
            {
                offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.OpenPadlock);
                padUnlockPlaying = true;
            }

            Vector2 pos;
            Vector2 vB;
            if (delta <= padDuration1)
            {
                t = delta / padDuration1;
                vB = new Vector2(ScreenWidth * 0.5f, ScreenHeight * 0.5f);
                for (int i = 0; i < unlockMcStartPos.Count; i++)
                {
                    pos = unlockMcStartPos[i] + (vB - unlockMcStartPos[i]) * t;
                    unlockMcList[i].x = pos.x;
                    unlockMcList[i].y = pos.y;
                    unlockMcList[i].gotoAndStop(Mathf.FloorToInt(20 * t)); // cur_frm / tot_frm
                }
            }
            else
            if (delta <= (padDuration1 + padDuration2))
            {
                vB = new Vector2(ScreenWidth * 0.5f, ScreenHeight * 0.5f);
                for (int i = 0; i < unlockMcStartPos.Count; i++)
                {
                    pos = vB;
                    unlockMcList[i].x = pos.x;
                    unlockMcList[i].y = pos.y;
                    unlockMcList[i].gotoAndStop(20); // cur_frm / tot_frm
                }
            }
            else
            if (delta <= (padDuration1 + padDuration2 + padDuration3))
            {
                // At delta 3.5 s, t = 0.5 and every padlock shows frame 20 + 8 = 28.
                t = (delta - (padDuration1 + padDuration2)) / padDuration3;
                vB = new Vector2(ScreenWidth * 0.5f, ScreenHeight * 0.5f);
                for (int i = 0; i < unlockMcStartPos.Count; i++)
                {
                    pos = vB;
                    unlockMcList[i].x = pos.x;
                    unlockMcList[i].y = pos.y;
                    unlockMcList[i].gotoAndStop(20 + Mathf.FloorToInt(t * 16.0f));
                }
            }
            else
            {
                // Only the clips that were used are removed. The clips stay in unlockMcList so the
                // next unlock can reuse them. The start-position list is emptied so indexing
                // begins again at 0.
                for (int i = 0; i < unlockMcStartPos.Count; i++)
                {
                    unlockMcList[i].gotoAndStop(36);
                    stage.removeChild(unlockMcList[i]);
                }
                unlockMcStartPos = new List<Vector2>();

                unlockAnimTime = -1;

                padUnlockPlaying = false;

                StartEndCashInTimer();
            }
        }
        // These helpers run every frame, whatever stage is active.
        UpdateShowTutorialButton();

        UpdatePopupRepairRiseAnim();
        UpdatePopupRepairTimeLeft();

        #region cash-in
        if (cashinTime > 0)
        {
            // While the tutorial popup is visible, the allowed delay grows by the frame time, so
            // the cash-in countdown is effectively paused.
            if (mcTutorialPopup != null && mcTutorialPopup.visible)
            {
                cashinDelay += Time.deltaTime;
            }
            // Returning here skips the tutorial, fade and popup updates for the frame in which
            // cash-in ends.
            if (time - cashinTime > cashinDelay)
            {
                EndCashIn();
                return;
            }
        }
        #endregion
        #region tutorial
        // Verifica se deve mostrare i popup della guida

        if (tutorialUnlockTime > 0)
        {
            // Because of the else-if chain, only the highest pending tutorial is checked each
            // frame, in this order: unlock, click on map, welcome, crowns, stars. When its time
            // passes, input is unlocked, the timer is cleared, and the tutorial flag is cleared
            // and saved, so the popup shows once.
            if ((time - tutorialUnlockTime) > 0)
            {
                UnlockInput();
                tutorialUnlockTime = -1;
                ShowTutorialUnlockEventPopup();
                gameCore._tutorialUnlock = false;
                gameCore.SaveTutorial();
            }
        }
        else if (tutorialClickOnMapTime > 0)
        {
            if ((time - tutorialClickOnMapTime) > 0)
            {
                UnlockInput();
                tutorialClickOnMapTime = -1;
                ShowTutorialClickOnMapPopup();
                gameCore._tutorialClickOnMap = false;
                gameCore.SaveTutorial();
            }
        }
        else if (tutorialWelcomeToMapTime > 0)
        {
            if ((time - tutorialWelcomeToMapTime) > 0)
            {
                UnlockInput();
                tutorialWelcomeToMapTime = -1;
                ShowTutorialWelcomeToMapPopup();
                gameCore._tutorialWelcomeToMap = false;
                gameCore.SaveTutorial();
            }
        }
        else if (tutorialCrownsTime > 0)
        {
            if ((time - tutorialCrownsTime) > 0)
            {
                UnlockInput();
                tutorialCrownsTime = -1;
                ShowTutorialCrownsWonPopup();
                gameCore._tutorialCrownsWon = false;
                gameCore.SaveTutorial();
            }
        }
        else if (tutorialStarsWonTime > 0)
        {
            if ((time - tutorialStarsWonTime) > 0)
            {
                tutorialStarsWonTime = -1;
                UnlockInput();
                ShowTutorialStarsWonPopup();
                gameCore._tutorialStarsWon = false;
                gameCore.SaveTutorial();
                // Only the stars-won tutorial also saves the player prefs status.
                gameCore.SavePlayerPrefsStatus();
            }
        }
        #endregion
        UpdateFade();
        UpdateFadeOutFadeIn(time);

        UpdateAccomplishedPopup(time);

        UpdateChangingEpisodePopup(time);

        UpdateDamageIconBlink(time);

        // animate event description
        if (pubProposalPopupBlendTime > 0)
        {
            // The event panel and description fade in over 0.5 s with alpha = elapsed × 2. For
            // example, 0.25 s gives alpha 0.5. Past 0.5 s the value is clamped to 1 and the timer
            // is cleared.
            float t = time - pubProposalPopupBlendTime;
            if (t > 0.5f)
            {
                t = 0.5f;
                pubProposalPopupBlendTime = -1;
            }
            mcEventPanel.alpha = t * 2.0f;
            mcEventDescription.alpha = mcEventPanel.alpha;
        }
    }

    /// <summary>
    /// Leaving the page disables the arrow buttons, stops looping sounds and music fades, and
    /// enables the camera. It also removes the page and its three popups from the stage and sets
    /// prevPage.
    /// </summary>
    private void OnPubPageExit(UIController self, float time)
    {
        DisableButton(btLeft);
        DisableButton(btRight);

        offgameSoundsManager.SendMessage("StopLoopSounds");
        offgameSoundsManager.ResetFadeCallback();
        offgameSoundsManager.ResetMusicFade();
        bool test_mode = true;
        if (test_mode)
        {
            EnableCamera();
        }

        stage.removeChild(mcPubPage);
        stage.removeChild(mcPopupRepair);
        stage.removeChild(mcPubUnlockPopup);
        stage.removeChild(mcPopupNegativePubPage);

        ResetFade();
        offgameSoundsManager.ResetMusicFade();
        prevPage = 5;
    }



    /// <summary>
    /// The unlock advise reuses a pause-popup clip, created once. btResume becomes the showroom
    /// button and btRestart the later button, while btResumeWeb and btExit are hidden. The button
    /// fields are reassigned on each call. The popup is left hidden, so callers must show it.
    /// </summary>
    private void InitPubUnlockPopup()
    {
        if (mcPubUnlockPopup == null)
        {
            mcPubUnlockPopup = new MovieClip(hotRodSwfPath + "mcPopupPauseClass");
        }
        mcPubUnlockPopup.x = (ScreenWidth * 0.5f);
        mcPubUnlockPopup.y = (ScreenHeight * 0.5f);
        stage.addChild(mcPubUnlockPopup);
        mcPubUnlockPopup.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText").text = Localizations.Instance.getString("new_cars_available");
        mcPubUnlockPopup.getChildByName<MovieClip>("btResumeWeb").visible = false;
        btPubUnlockPopupShowroom = mcPubUnlockPopup.getChildByName<MovieClip>("btResume");
        btPubUnlockPopupLater = mcPubUnlockPopup.getChildByName<MovieClip>("btRestart");
        mcPubUnlockPopup.getChildByName<MovieClip>("btExit").visible = false;
        DisableButton(btPubUnlockPopupShowroom);
        DisableButton(btPubUnlockPopupLater);
        // Each button is disabled before SetupButton attaches the handler for this popup.
        SetupButton(btPubUnlockPopupShowroom, OnBtPubUnlockPopupShowroom);
        SetupButton(btPubUnlockPopupLater, OnBtPubUnlockPopupLater);
        btPubUnlockPopupShowroom.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("showroom");
        btPubUnlockPopupLater.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("later");
        HideUnlockedVehiclePopup();
    }

    private void ShowUnlockedVehiclePopup()
    {
        mcPubUnlockPopup.visible = true;
    }

    private void HideUnlockedVehiclePopup()
    {
        mcPubUnlockPopup.visible = false;
    }

    /// <summary>
    /// The delivery advise shares the unlock popup clip. deliveryAdviseForAddon remembers which
    /// kind of advise is open, so the later button resets the matching advises. The showroom button
    /// is relabelled and rewired to the showroom for vehicles or to the garage for addons.
    /// </summary>
    private void InitDeliveryReadyPopup(bool isAddon)
    {
        if (mcPubUnlockPopup == null)
        {
            mcPubUnlockPopup = new MovieClip(hotRodSwfPath + "mcPopupPauseClass");
        }
        mcPubUnlockPopup.x = (ScreenWidth * 0.5f);
        mcPubUnlockPopup.y = (ScreenHeight * 0.5f);
        stage.addChild(mcPubUnlockPopup);

        deliveryAdviseForAddon = isAddon;
        if (!deliveryAdviseForAddon)
        {
            mcPubUnlockPopup.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText").text = Localizations.Instance.getString("car_delivered_advise");
            btPubUnlockPopupShowroom.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("showroom");
            DisableButton(btPubUnlockPopupShowroom);
            SetupButton(btPubUnlockPopupShowroom, OnBtNewDeliveryToShowroomRelease);
        }
        else
        {
            mcPubUnlockPopup.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText").text = Localizations.Instance.getString("addon_delivered_advise");
            btPubUnlockPopupShowroom.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btGarage");
            DisableButton(btPubUnlockPopupShowroom);
            SetupButton(btPubUnlockPopupShowroom, OnBtNewDeliveryToGarageRelease);
        }

        mcPubUnlockPopup.getChildByName<MovieClip>("btResumeWeb").visible = false;
        btPubUnlockPopupShowroom = mcPubUnlockPopup.getChildByName<MovieClip>("btResume");
        btPubUnlockPopupLater = mcPubUnlockPopup.getChildByName<MovieClip>("btRestart");
        mcPubUnlockPopup.getChildByName<MovieClip>("btExit").visible = false;
        DisableButton(btPubUnlockPopupLater);
        SetupButton(btPubUnlockPopupLater, OnBtNewDeliveryPopupLater);
        btPubUnlockPopupLater.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("later");
        HideDeliveryReadyPopup();
    }

    private void ShowDeliveryReadyPopup()
    {
        mcPubUnlockPopup.visible = true;
    }

    private void HideDeliveryReadyPopup()
    {
        mcPubUnlockPopup.visible = false;
    }

    /// <summary>
    /// Dismisses the advise without leaving the page: the button is released, the popup hidden, and
    /// the ShowRoom advise reset is called for the kind that was shown.
    /// </summary>
    private void OnBtNewDeliveryPopupLater(CEvent evt)
    {
        unlockedVehicleInfo = null;
        ReleaseCommonControls(evt.currentTarget as MovieClip);
        HideUnlockedVehiclePopup();
        GameCore gameCore = GameCore.Instance;
        if (deliveryAdviseForAddon)
        {
            gameCore.showRoom.ResetAddonDeliveryReadyAdvises();
        }
        else
        {
            gameCore.showRoom.ResetCarDeliveryReadyAdvises();
        }
    }

    /// <summary>
    /// The description of the first ready addon is kept in deliveryReadyAddonDescription before the
    /// advises are reset, then the garage is loaded. The addon list is non-empty here because the
    /// addon popup is shown only when it has entries.
    /// </summary>
    private void OnBtNewDeliveryToGarageRelease(CEvent Evt)
    {
        MovieClip mcCurrent = Evt.currentTarget as MovieClip;
        mcCurrent.gotoAndStop("up");
        HideDeliveryReadyPopup();
        GameCore gameCore = GameCore.Instance;
        deliveryReadyAddonDescription = gameCore.showRoom.GetVehicleInfo(addonReadyNeedAdvise[0].vehicleId).vehicleConfigurator.GetAddonDescription(addonReadyNeedAdvise[0].confsetType, addonReadyNeedAdvise[0].confsetValue);
        gameCore.showRoom.ResetAddonDeliveryReadyAdvises();
        GameCore.Instance.LoadGarage();
    }

    /// <summary>
    /// Keeps the info of the first ready vehicle before resetting the car advises, then loads the
    /// showroom. The popup is only shown in vehicle mode when that list has entries.
    /// </summary>
    private void OnBtNewDeliveryToShowroomRelease(CEvent Evt)
    {
        MovieClip mcCurrent = Evt.currentTarget as MovieClip;
        mcCurrent.gotoAndStop("up");
        HideDeliveryReadyPopup();
        GameCore gameCore = GameCore.Instance;
        deliveryReadyVehicleInfo = gameCore.showRoom.GetVehicleInfo(vehicleReadyNeedAdvise[0].vehicleId);
        gameCore.showRoom.ResetCarDeliveryReadyAdvises();
        gameCore.LoadShowRoom();
    }

    /// <summary>
    /// The next button is always disabled. The garage and showroom buttons are disabled only when
    /// their current label is not "gh".
    /// </summary>
    private void DisablePubPageButtons()
    {
        DisableButton(btBarNext);

        if (!btGarage.currentLabel.Equals("gh"))
        {
            DisableButton(btGarage);
        }
        if (!btShowroom.currentLabel.Equals("gh"))
        {
            DisableButton(btShowroom);
        }
    }

}
