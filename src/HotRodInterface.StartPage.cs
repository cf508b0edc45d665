/*
 * Builds, runs and tears down the start page, the menu screen of this UI controller, and handles
 * its buttons and popups. OnStartPageEnter loads or reuses the menu clips, wires each button to a
 * release handler and starts the intro animations. OnStartPageExec refreshes the garage and
 * showroom badges about once per second, and OnStartPageExit disables the buttons and removes the
 * clips. A press on Play or on the confirm popup calls OnStartPageAnimExit, which plays the intro
 * animations backwards and loads the map scene when the play clip is back at its start. Button
 * fields such as btGarage are shared across the partial class, so enter must run before the other
 * handlers use them.
 */
using UnityEngine;
using DALTETEC.UI;
using DALTETEC.Core;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using CodeTitans.JSon;

public partial class HotRodInterface : UIController
{
    /// <summary>
    /// Runs on entering the start page state. The clips cached in fields (mcStartPage, the popups,
    /// the badges) are created only on the first entry and reused after that. They are added to the
    /// stage again on every entry and removed again in OnStartPageExit.
    /// </summary>
    void OnStartPageEnter(UIController self, float time)
    {        
        GameCore core = GameCore.Instance;
        core.OnStartPagerEntered();

        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";

        // The stage comes from the overlay camera behaviour, so the overlay camera name must be
        // set first.
        stage = MovieClipOverlayCameraBehaviour.instance.stage;

        ScaleStage(false);
        if (mcStartPage == null)
        {
            mcStartPage = new MovieClip(hotRodSwfPath + "mcStartPageClass");
        }
        
        // Runs after ScaleStage so the layout size uses the new scale. For example, an Android
        // width of 1280 with stage.scaleX of 2 gives a layout width of 640.
        mcStartPage.getMovieClipLayout().localScreenSize = new Vector2(androidScreenWidth / stage.scaleX,androidScreenHeight / stage.scaleY);
        
        stage.addChild(mcStartPage);
        // This local flag picks between two button sets inside the same start page clip. Each
        // set's unused clips are hidden, and its active clips are stored in the shared fields.
        bool isXtremeGame = true;
        
        SetupHints();
        
        mcSPBtGarageAnim = mcStartPage.getChildByName<MovieClip> ("mcSPBtGarageAnim");
        
        if (!isXtremeGame)
        {
            
            mcStartPage.getChildByName<MovieClip> ("mcStartpageSxBtnsAnimKindle").visible = false;
            mcStartPage.getChildByName<MovieClip> ("mcStartpageSxBtnsAnimWP8").visible = false;
            
            
            mcSPBtPlayAnim = mcStartPage.getChildByName<MovieClip> ("mcSPBtPlayAnimWeb");
            mcSPBtContinueWeb = mcStartPage.getChildByName<MovieClip>("mcSPBtContinueWeb");
            mcSxTopAnimSP = mcStartPage.getChildByName<MovieClip> ("mcStartpageSxBtnsAnimWeb");
            mcSPBtShowroomAnim = mcStartPage.getChildByName<MovieClip> ("mcSPBtShowroomAnimWeb");
            
            mcStartPage.getChildByName<MovieClip> ("mcSPBtShowroomAnim").visible = false;
            mcStartPage.getChildByName<MovieClip> ("mcSPBtPlayAnim").visible = false;
            mcStartPage.getChildByName<MovieClip> ("mcStartpageSxBtnsAnim").visible = false;
            
            mcSPBtGarageAnim.visible = false;
            
            mcSPBtGarageAnim.gotoAndStop ("start");
            mcSPBtContinueWeb.gotoAndPlay("start");
            mcSPBtContinueWeb.addFrameScript ("end", StopSPAnim);
            
            // With the flag false, Continue is offered only while the current episode is
            // "EPISODE0" and the current proposal is not "B1". Otherwise the continue button is
            // ghosted.
            bool continueEnabled = 
                core.proposalManager.GetCurrentEpisode().id.Equals("EPISODE0") && 
                !core.proposalManager.GetProposalById(core.proposalManager.GetProposalId()).id.Equals("B1");

            btContinueSP = mcSPBtContinueWeb.getChildByName<MovieClip>("btContinueSP");
            
            if (continueEnabled)
                SetupButton (btContinueSP, OnBtStartPagePlayRelease);
            else
                GhostButton(btContinueSP);
            
            btStartPagePlay = mcSPBtPlayAnim.getChildByName<MovieClip> ("btStartPagePlay");
            SetupButton (btStartPagePlay, OnBtPlaySPWebRelease);
        }
        else
        {
            mcStartPage.getChildByName<MovieClip> ("mcStartpageSxBtnsAnimKindle").visible = false;
            mcStartPage.getChildByName<MovieClip> ("mcStartpageSxBtnsAnimWP8").visible = false;
            
            mcSPBtPlayAnim = mcStartPage.getChildByName<MovieClip> ("mcSPBtPlayAnim");
            mcSxTopAnimSP = mcStartPage.getChildByName<MovieClip> ("mcStartpageSxBtnsAnim");
            mcSPBtShowroomAnim = mcStartPage.getChildByName<MovieClip> ("mcSPBtShowroomAnim");
            
            mcStartPage.getChildByName<MovieClip> ("mcStartpageSxBtnsAnimWeb").visible = false;
            mcStartPage.getChildByName<MovieClip>("mcSPBtContinueWeb").visible = false;
            mcStartPage.getChildByName<MovieClip> ("mcSPBtPlayAnimWeb").visible = false;
            mcStartPage.getChildByName<MovieClip> ("mcSPBtShowroomAnimWeb").visible = false;
            
            mcSPBtGarageAnim.gotoAndPlay ("start");
            mcSPBtGarageAnim.addFrameScript ("end", StopSPAnim);
            
            //Play button
            btStartPagePlay = mcSPBtPlayAnim.getChildByName<MovieClip> ("btStartPagePlay");
            SetupButton (btStartPagePlay, OnBtStartPagePlayRelease);
        }

        //---------> popup confirm SP
        if (!isXtremeGame)
        {
            if (mcPopupSP == null)
            {
                mcPopupSP = new MovieClip(hotRodSwfPath + "mcPopupStartPageWebClass");
            }

            mcPopupSP.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText").text = 
                Localizations.Instance.getString("popup_new_game_web");
            
            btPopupSPYes = mcPopupSP.getChildByName<MovieClip>("btResume");
            btPopupSPYes.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("popup_yes_web");
            
            btPopupSPNo = mcPopupSP.getChildByName<MovieClip>("btExit");
            btPopupSPNo.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("popup_no_web");
            
            SetupButton(btPopupSPYes, OnPopupSPYesRelease);
            SetupButton(btPopupSPNo, OnPopupSPNoRelease);
            
            stage.addChild (mcPopupSP);
            mcPopupSP.visible = false;
            
            mcPopupSP.x = ScreenWidth * 0.5f;
            mcPopupSP.y = ScreenHeight * 0.5f;
        }
 
        // Both intro clips are first stopped on "start". They are played later, once all their
        // child buttons have been looked up and set up.
        mcSxTopAnimSP.gotoAndStop ("start");
        mcSPBtPlayAnim.gotoAndStop ("start");

        // News and free coins are looked up in the "mcStartpageSxBtnsAnim" clip by name, not
        // through mcSxTopAnimSP. Either one can be absent, so both are null-checked below.
        btNews = mcStartPage.getChildByName<MovieClip> ("mcStartpageSxBtnsAnim").getChildByName<MovieClip> ("btNews");
        btMoregames = mcSxTopAnimSP.getChildByName<MovieClip> ("btMoregames");
        btFreeCoins = mcStartPage.getChildByName<MovieClip> ("mcStartpageSxBtnsAnim").getChildByName<MovieClip> ("btFreeCoins");
        btOptions = mcSxTopAnimSP.getChildByName<MovieClip> ("btOptions");
        btProfile = mcSxTopAnimSP.getChildByName<MovieClip> ("btProfile");
        btGarage = mcSPBtGarageAnim.getChildByName<MovieClip> ("btGarage");
        btShowroom = mcSPBtShowroomAnim.getChildByName<MovieClip> ("btShowRoom");
        
        
        // logo
        InitNorronorLogo(mcStartPage);
        
        if (isXtremeGame)
        {
            //Nuovo indicatore stato garage e showroom
            if (mcStartPageGarageBtIco == null)
            {
                // Moves the button to frame 1 before the placeholder lookup, so the lookup sees
                // that frame's children. The badge is added only once and stays inside the button
                // across later entries.
                btGarage.gotoAndStop(1);
                
                MovieClip placeHolder = btGarage.getChildByName<MovieClip>("icoPlaceHolder");
                mcStartPageGarageBtIco = new MovieClip(garageItemsSwfPath + "mcBadgeNotifyConsumableClass");
                
                placeHolder.addChild(mcStartPageGarageBtIco);
                mcStartPageGarageBtIco.x = 0f;
                mcStartPageGarageBtIco.y = 0f;
            }
            
            mcStartPageGarageBtIco.visible = false;
            
            if (mcStartPageShowroomBtIco == null)
            {
                btShowroom.gotoAndStop(1);
                
                MovieClip placeHolder = btShowroom.getChildByName<MovieClip>("icoPlaceHolder");
                
                mcStartPageShowroomBtIco = new MovieClip(garageItemsSwfPath + "mcBadgeNotifyConsumableClass");
                
                placeHolder.addChild(mcStartPageShowroomBtIco);
                mcStartPageShowroomBtIco.x = 0f;
                mcStartPageShowroomBtIco.y = 0f;
            }
            
            mcStartPageShowroomBtIco.visible = false;
            
            // Both badges start hidden, and this call decides their first state. The timestamp
            // then starts the one-second refresh in OnStartPageExec.
            UpdateBtnsDeliveryStatus(mcStartPageShowroomBtIco, mcStartPageGarageBtIco);
            
            deliveryStatusUpdateTimer = TimeManager.Instance.MasterSource.TotalTime;
        }
        
        
        SetupButton (btOptions, OnBtOptionsRelease);
        if (btFreeCoins != null)
        {
            SetupButton(btFreeCoins, OnBtFreeCoinsRelease);
        }
        SetupButton (btMoregames, OnStartPageBtMoregamesRelease);
        
        if (!isXtremeGame)
        {
            btHighscore = mcSxTopAnimSP.getChildByName<MovieClip>("btHighscore");
            SetupButton (btHighscore, OnBtHighscoreRelease);
            btHighscore.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btHighscore");
        }
        else
        {
            SetupButton (btProfile, OnBtProfileRelease);
        
            // A locked garage is ghosted instead of wired, and its whole animation clip is hidden.
            // The showroom below follows the same rule for its own lock flag.
            if (!core._garageLocked)
            {
                SetupButton (btGarage, OnBtGarageRelease);
            }
            else
            {
                GhostButton(btGarage);
            }
        
            mcSPBtGarageAnim.visible = ! core._garageLocked;

            btProfile.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btRankings");
            btGarage.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btGarage");
        }
        
        if (!core._showroomLocked)
        {
            SetupButton (btShowroom, OnBtShowRoomRelease);
        }
        else
        {
            GhostButton(btShowroom);
        }
        
        
        mcSPBtShowroomAnim.visible = ! core._showroomLocked;
        
        btOptions.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btOptions");
        btShowroom.getChildByName<TextField>("tfLabel").text = (isXtremeGame ? Localizations.Instance.getString("btCars") : Localizations.Instance.getString("btYourCar"));
        btStartPagePlay.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btPlay");
        btMoregames.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btMoregames");
        if (btFreeCoins != null)
        {
            btFreeCoins.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btFreeCoins");
        }
        if (btNews != null)
        {
            btNews.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btNews");
            btNews.getChildByName<MovieClip>("mcBadge").gotoAndStop("invisible");
        }
        mcSxTopAnimSP.gotoAndPlay ("start");
        // Each intro clip gets a frame script on "end" that stops it there. StopSPAnim then
        // removes that script so it does not fire again.
        mcSxTopAnimSP.addFrameScript ("end", StopSPAnim);
        
        mcSPBtPlayAnim.gotoAndPlay ("start");
        mcSPBtPlayAnim.addFrameScript ("end", StopSPAnim);
        
        mcSPBtShowroomAnim.gotoAndPlay ("start");
        mcSPBtShowroomAnim.addFrameScript ("end", StopSPAnim);
        
        offgameSoundsManager.PlayMusicSource (HotRodOffgameSoundsManager.OffgameMusics.StartPage);

        InitStatusBar(mcStartPage.getChildByName<MovieClip>("mcStartPageBar"));
        
        btBack.visible = false;
        
        // The popup is created once, centred on the screen, added to the stage and kept hidden. Of
        // its two OK buttons, the one that matches the flag is shown and stored in the field of
        // the same name.
        if (mcPopupNegativePubPage == null)
        {
            mcPopupNegativePubPage = new MovieClip(hotRodSwfPath + "mcPopupCenterClass");
        }
        
        mcPopupNegativePubPage.x = ScreenWidth * 0.5f;
        mcPopupNegativePubPage.y = ScreenHeight * 0.5f;
        
        stage.addChild(mcPopupNegativePubPage);
        mcPopupNegativePubPage.visible = false;
        
        MovieClip mcPopupNegativePubPageOk = mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupNegativePubPageOk");
        MovieClip mcPopupNegativePubPageOkWeb = mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupNegativePubPageOkWeb");
        
        mcPopupNegativePubPageOk.visible = isXtremeGame;
        mcPopupNegativePubPageOkWeb.visible = ! isXtremeGame;
        
        this.mcPopupNegativePubPageOk = isXtremeGame ? mcPopupNegativePubPageOk : mcPopupNegativePubPageOkWeb;
        
        // Runs after the news label and badge are set, so news data can update the badge that was
        // just reset.
        onNewsUpdated();
        
        if (!isXtremeGame)
        {
            // disable garage for web
            mcSPBtGarageAnim.visible = false;
        }
    }
    
    /// <summary>
    /// Runs every frame while the start page is active. The badge refresh runs only when more than
    /// a second has passed: with the timer at 10.0, a call at 10.6 skips it, and a call at 11.1
    /// refreshes and sets the timer to 11.1.
    /// </summary>
    void OnStartPageExec(UIController self, float time)
    {
        bool isXtremeGame = true;
        if (isXtremeGame && (time - deliveryStatusUpdateTimer > 1.0f))
        {
            deliveryStatusUpdateTimer = time;
            
            UpdateBtnsDeliveryStatus(mcStartPageShowroomBtIco, mcStartPageGarageBtIco);
        }
        
        UpdateFade();
        UpdateFadeOutFadeIn(time);
        UpdateHints ();
        UpdatePopupRepairRiseAnim();
        UpdatePopupRepairTimeLeft();
    }
    
    /// <summary>
    /// Clips are removed but kept in their fields, so the next entry reuses them. The profile
    /// button is disabled only on the mobile version.
    /// </summary>
    void OnStartPageExit(UIController self, float time)
    {        
        GameCore.Instance.OnStartPagerExit();
        DisableButton (btStartPagePlay);
        DisableButton (btOptions);
        if (GameCore.MobileVersion)
            DisableButton (btProfile);
        
        if (btNews != null) DisableButton (btNews);
        DisableButton (btMoregames);
        
        stage.removeChild(mcStartPage);
        stage.removeChild(mcPopupRepair);
        stage.removeChild(mcPopupNegativePubPage);
        
        ResetFade ();
        
        prevPage = 0;
    }
    
    /// <summary>
    /// Stops a clip on its "end" label and clears the frame script that called it, so later passes
    /// through "end" do not run it again.
    /// </summary>
    void StopMCAnimToEnd(CEvent evt)
    {
        MovieClip mc = evt.currentTarget as MovieClip;
        mc.gotoAndStop("end");
        mc.addFrameScript("end", null);   
    }
    
     /// <summary>
     /// Same as above, but for a clip that was played backwards and has reached "start".
     /// </summary>
     void StopMCAnimToStart(CEvent evt)
    {
        MovieClip mc = evt.currentTarget as MovieClip;
        mc.gotoAndStop("start");
        mc.addFrameScript("start", null);   
    }
    
    void StopSPAnim(CEvent evt)
    {
        MovieClip mc = evt.currentTarget as MovieClip;
        mc.gotoAndStop("end");
        mc.addFrameScript("end", null);   
    }

    // game center popup    
    void InitGameCenterPopup()
    {
        // Each call creates the popup only if missing, but it re-adds the popup to the stage and
        // wires its buttons again. HideGamecenterPopup removes it, so the two calls keep it on the
        // stage only while it is shown.
        if (mcGamecenterPopup == null)
        {
            mcGamecenterPopup = new MovieClip(hotRodSwfPath + "mcPopupGamecenterClass");
        }

        mcGamecenterPopup.getMovieClipLayout().localScreenSize = new Vector2(androidScreenWidth / stage.scaleX, androidScreenHeight / stage.scaleY);

        stage.addChild(mcGamecenterPopup);

        btAchievements = mcGamecenterPopup.getChildByName<MovieClip>("mcGameCenterPopup").getChildByName<MovieClip>("btAchievements");
        btLeaderboard = mcGamecenterPopup.getChildByName<MovieClip>("mcGameCenterPopup").getChildByName<MovieClip>("btLeaderboard");
        btCloseGamecenterPopup = mcGamecenterPopup.getChildByName<MovieClip>("btClosePopup");

        SetupButton(btAchievements, OnBtAchievementRelease);
        SetupButton(btLeaderboard, OnBtLeaderboardRelease);
        SetupButton(btCloseGamecenterPopup, OnBtCloseGamecenterPopupRelease);
        
        btAchievements.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btAchievements");
        btLeaderboard.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btLeaderboard");
    }

    void ShowGamecenterPopup()
    {
        InitGameCenterPopup();
        mcGamecenterPopup.visible = true;
    }

    void HideGamecenterPopup()
    {
        mcGamecenterPopup.visible = false;
        stage.removeChild(mcGamecenterPopup);
    }

    void OnBtAchievementRelease(CEvent evt)
    {
        // Only a release on the same object that received the last mouse-down counts as a click.
        // Dragging off a button and releasing elsewhere does nothing.
        if (lastMouseDownTarget != evt.currentTarget) return;

        ReleaseCommonControls(evt.currentTarget as MovieClip);
        GameSounds.Instance.PlayClickSound();

        // When the player is not logged in, authentication is requested first, and the
        // achievements view is then asked for straight away.
        if (!HotRodSocial.Instance.IsLoggedIn)
			HotRodSocial.Instance.AuthenticateOnPlayServices ();

        PlayGameServices.showAchievements();
    }  
    
    void OnBtLeaderboardRelease(CEvent evt)
    {        
        if (lastMouseDownTarget != evt.currentTarget) return;

        ReleaseCommonControls(evt.currentTarget as MovieClip);
        GameSounds.Instance.PlayClickSound();

        if (!HotRodSocial.Instance.IsLoggedIn)
            HotRodSocial.Instance.AuthenticateOnPlayServices();

        PlayGameServices.showLeaderboards();
    }  


    void OnBtCloseGamecenterPopupRelease(CEvent evt)
    {        
        if (lastMouseDownTarget != evt.currentTarget) return;
        ReleaseCommonControls(evt.currentTarget as MovieClip);

        GameSounds.Instance.PlayClickSound();
        HideGamecenterPopup(); 

        // Turns the garage camera orbit back on, which OnBtProfileRelease turned off while the
        // popup was open.
        GarageCam cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<GarageCam>();
        cam.camOrbit.enabled = true;
    }

    /// <summary>
    /// Buttons whose current label is "gh" (ghosted) are left untouched, so a locked garage or
    /// showroom stays in its ghosted state. The optional buttons are null-checked because they may
    /// be absent.
    /// </summary>
    private void DisableStartPageButtons()
    {
        DisableButton(btStartPagePlay);
        DisableButton(btOptions);
        DisableButton(btMoregames);

        if (btNews != null) DisableButton(btNews);
        if (btProfile != null) DisableButton(btProfile);
        if (btContinueSP != null) DisableButton(btContinueSP);

        if (!btGarage.currentLabel.Equals("gh"))
        {
            DisableButton(btGarage);
        }

        if (!btShowroom.currentLabel.Equals("gh"))
        {
            DisableButton(btShowroom);
        }
    }

    /// <summary>
    /// The buttons are disabled first, so presses during the reverse animation do not start a
    /// second exit. Each clip plays backwards to "start", where a one-time frame script stops it
    /// and clears itself.
    /// </summary>
    private void OnStartPageAnimExit(System.Action callback)
    {
        StartFadeOut(0.45f);

        DisableStartPageButtons();

        mcSxTopAnimSP.stop();
        mcSxTopAnimSP.playBackwards();
        mcSxTopAnimSP.addFrameScript("start", n =>
            {
                mcSxTopAnimSP.gotoAndStop("start");
                mcSxTopAnimSP.addFrameScript("start", null);
            });

        // garage
        mcSPBtGarageAnim.stop();
        mcSPBtGarageAnim.playBackwards();
        mcSPBtGarageAnim.addFrameScript("start", n =>
        {
            mcSPBtGarageAnim.gotoAndStop("start");                
            mcSPBtGarageAnim.addFrameScript("start", null);
        });

        // showroom
        mcSPBtShowroomAnim.stop();
        mcSPBtShowroomAnim.playBackwards();

        mcSPBtShowroomAnim.addFrameScript("start", n =>
            {
                mcSPBtShowroomAnim.gotoAndStop("start");
                mcSPBtShowroomAnim.addFrameScript("start", null);
            });

        // play            
        mcSPBtPlayAnim.stop();
        mcSPBtPlayAnim.playBackwards();

        // Only the play clip's script runs the callback. The scene change therefore waits for that
        // clip to finish rewinding, whatever the timing of the other three clips.
        mcSPBtPlayAnim.addFrameScript("start", n =>
            {
                mcSPBtPlayAnim.gotoAndStop("start");

                callback();

                mcSPBtPlayAnim.addFrameScript("start", null);
            });
    }

    private void OnBtPlaySPWebRelease(CEvent evt)
    {
        if (!inputEnabled) return;
        if (lastMouseDownTarget != evt.currentTarget) return;

        // A ghosted continue button means there is no progress to keep. In that case Play resets
        // the player prefs and starts at once. Otherwise the confirm popup asks first, and its Yes
        // button does the same reset and start.
        if (btContinueSP.currentLabel == "gh")
        {
            GameCore core = GameCore.Instance;

            core.ResetPlayerPrefs();

            ReleaseCommonControls(evt.currentTarget as DisplayObject);
            GameSounds.Instance.PlayClickSound();
            // start anim
            MovieClip mc = evt.currentTarget as MovieClip;
            // The pressed button is shown in its "up" state while the page animates out.
            mc.gotoAndStop("up");

            OnStartPageAnimExit(() => 
                {
                    GameCore.Instance.LoadMapScene();
                }
            );
        }
        else
        {
            GameSounds.Instance.PlayClickSound();
            ShowStartPageConfirmPopup();
        }
    }

    /// <summary>
    /// Performs the same reset and exit as Play when Continue is ghosted, then hides the popup. The
    /// exit animation keeps running after the popup is hidden.
    /// </summary>
    private void OnPopupSPYesRelease(CEvent evt)
    {
        if (lastMouseDownTarget != evt.currentTarget) return;

        GameCore core = GameCore.Instance;
        core.ResetPlayerPrefs();

        ReleaseCommonControls(evt.currentTarget as DisplayObject);
        GameSounds.Instance.PlayClickSound();

        // start anim
        MovieClip mc = evt.currentTarget as MovieClip;
        mc.gotoAndStop("up");

        OnStartPageAnimExit(() =>
        {
            GameCore.Instance.LoadMapScene();
        }
        );

        mcPopupSP.visible = false;
    }

    private void OnPopupSPNoRelease(CEvent evt)
    {
        GameSounds.Instance.PlayClickSound();
        mcPopupSP.visible = false;
    }

    private void ShowStartPageConfirmPopup()
    {
        mcPopupSP.visible = true;
    }

    private void OnBtStartPagePlayRelease(CEvent evt)
    {
        if (!inputEnabled) return;
        if (lastMouseDownTarget != evt.currentTarget) return;
        ReleaseCommonControls(evt.currentTarget as DisplayObject);
        GameSounds.Instance.PlayClickSound();

        // start anim
        MovieClip mc = evt.currentTarget as MovieClip;
        mc.gotoAndStop("up");
        OnStartPageAnimExit(() =>
        {
            GameCore.Instance.LoadMapScene();
        }
        );
    }

    /// <summary>
    /// The handler applies the usual input and press checks, plays the click sound, and then passes
    /// the free-coins request to the in-app manager.
    /// </summary>
    private void OnBtFreeCoinsRelease(CEvent evt)
    {
        if (!inputEnabled) return;
        if (lastMouseDownTarget != evt.currentTarget) return;

        ReleaseCommonControls(evt.currentTarget as DisplayObject);
        GameSounds.Instance.PlayClickSound();
        
        HotRodInAppManager.Instance.AndroidOnGetFreeCoinsPressed();
    }

    void OnGoToCheat(CEvent evt)
    {
        this.State = CheatPage;
    }

    void OnNorronorLogoRelease(CEvent evt)
    {
        if (!inputEnabled) return;
        // Opens the page only outside a race. ExternalEval runs JavaScript in the hosting
        // web page.
        if (this.State != IngamePage)
        {
            Application.ExternalEval("window.open('http://www.games-portal.example','_blank')");
        }
    }

    /// <summary>
    /// Opens the more-games page through the Unity platform URL call after the usual input and
    /// press checks.
    /// </summary>
    void OnStartPageBtMoregamesRelease(CEvent evt)
    {
        if (!inputEnabled) return;
        if (lastMouseDownTarget != evt.currentTarget) return;
        ReleaseCommonControls(evt.currentTarget as DisplayObject);
        GameSounds.Instance.PlayClickSound();
        Application.OpenURL("http://www.games-portal.example");
    }

    void OnBtProfileRelease(CEvent evt)
    {
        if (lastMouseDownTarget != evt.currentTarget) return;
        ReleaseCommonControls(evt.currentTarget as DisplayObject);
        GameSounds.Instance.PlayClickSound();

        // Stops the garage camera from orbiting while the popup is open. Closing the popup turns
        // the orbit back on.
        GarageCam cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<GarageCam>();
        cam.camOrbit.enabled = false;

        ShowGamecenterPopup();
    }
}
