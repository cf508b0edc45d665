using System;
using System.Collections.Generic;

using UnityEngine;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using DALTETEC.UI;
using Classes;

public partial class HotRodInterface : UIController
{
    #region OnEnter-Exit
    System.Collections.IEnumerator _DisableCamera()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame ();
        GameObject camGo = GameObject.FindGameObjectWithTag("MainCamera");
        if (camGo != null)
        {
            camGo.GetComponent<Camera>().enabled = false;
        }
    }

    void DisableCamera()
    {
        GameObject camGo = GameObject.FindGameObjectWithTag("MainCamera");
        if (camGo != null)
        {
            camGo.GetComponent<Camera>().enabled = false;
            MovieClipOverlayCameraBehaviour.instance.camera.clearFlags = CameraClearFlags.Depth;
        }
    }

    void EnableCamera()
    {
        GameObject camGo = GameObject.FindGameObjectWithTag("MainCamera");
        if (camGo != null)
        {
            camGo.GetComponent<Camera>().enabled = true;
            MovieClipOverlayCameraBehaviour.instance.camera.clearFlags = CameraClearFlags.Nothing;
        }
    }

    void OnPubPageEnter(UIController self, float time)
    {
        bool isWeb = false;
        #if UNITY_WEBPLAYER || UNITY_WEBGL
        isWeb = true;
        #endif

        ScaleStage(false);
        
        GameCore core = GameCore.Instance;

        if(isWeb)
            DisableCamera();

        starWonAnimTime = -1.0f;
        starWonToCrownAnimTime = -1.0f;
        moveCrownTime = -1.0f;
        unlockAnimTime = -1.0f;
        cashinTime = -1.0f;
        unlockedVehiclePopupTime = -1.0f;
        gameCompletedPopupTime = -1.0f;
        tutorialMapPointersTime = -1.0f;
        tutorialWelcomeToMapTime = -1.0f;

        core.proposalManager.CheckRepairProposalSatisfaction();
        core.proposalManager.CheckForRepairProposal();
        string episodeStr = core.proposalManager.CurrentEpisodeStr.ToLower();

        mcPubBg = new MovieClip(backgroundsSwfPath + "mcbg_bar_Class");

        if (mcPubPage == null)
        {
            mcPubPage = new MovieClip(hotRodSwfPath + "mcPageBarClass");
            eventBtns = new List<MovieClip>();
        }

        mcPubPage.getMovieClipLayout().localScreenSize = new Vector2(androidScreenWidth / stage.scaleX, androidScreenHeight / stage.scaleY);
        
        stage.addChild(mcPubPage);
                
        InitPubUnlockPopup();

        #region BACKGROUND
        float statusBarHeight = 82.0f;
        float buttonBarHeight = 174.0f;
        MovieClip mcBgHolder = mcPubPage.getChildByName<MovieClip>("mcBgHolder");
        mcBgHolder.removeAllChildren();
        mcBgHolder.addChildAt(mcPubBg, 0);
        mcBgHolder.x = 0.0f;
        mcBgHolder.y = statusBarHeight + (this.ScreenHeight - (statusBarHeight + buttonBarHeight) - mcBgHolder.height) * 0.5f;
        this.mcRewFlag = this.mcPubPage.getChildByName<MovieClip>("mcRewFlag");
		this.mcRewFlag.visible = false;
		
		if (mcCharacter == null)
		{
			MovieClip charPlaceholder = mcPubPage.getChildByName<MovieClip>("mcCharacterPlaceholder");
			mcCharacter = new MovieClip("Flash/HR_chars.swf:mcCharSpriteClass");
			charPlaceholder.addChild(mcCharacter);
			mcCharacter.x = 0;
			mcCharacter.y = 0;
			mcCharacter.mouseEnabled = false;
		}

		mcCharacter.visible = true;

        mcTopStatusBar = mcPubPage.getChildByName<MovieClip>("mcTopStatusBar");
        InitStatusBar (mcTopStatusBar);

        InitNorronorLogo(mcPubPage);

        btBack = mcTopStatusBar.parent.getChildByName<MovieClip>("btBack");
        DisableButton(btBack);
        SetupButton(btBack, OnBtBackToStartPage);
        #endregion
        #region BUTTONS
        if (!isWeb)
        {
            ((MovieClip)mcPubPage.getChildByName<MovieClip>("mcRightButtonAnim")).visible = false;
            mcDxBtnsPubPageAnim = mcPubPage.getChildByName<MovieClip>("mcRightButtonAnimWeb");
			
			((MovieClip)mcPubPage.getChildByName<MovieClip>("mcBarBtShowroomAnim")).visible = false;
			((MovieClip)mcPubPage.getChildByName<MovieClip>("mcBarBtShowroomAnimWeb")).visible = true;
			this.mcBarBtShowroomAnim = mcPubPage.getChildByName<MovieClip>("mcBarBtShowroomAnimWeb");
        }
        else
        {
            ((MovieClip)mcPubPage.getChildByName<MovieClip>("mcRightButtonAnimWeb")).visible = false;
            mcDxBtnsPubPageAnim = mcPubPage.getChildByName<MovieClip>("mcRightButtonAnim");
			
			((MovieClip)mcPubPage.getChildByName<MovieClip>("mcBarBtShowroomAnim")).visible = true;
			((MovieClip)mcPubPage.getChildByName<MovieClip>("mcBarBtShowroomAnimWeb")).visible = false;
			this.mcBarBtShowroomAnim = mcPubPage.getChildByName<MovieClip>("mcBarBtShowroomAnim");
        }
		
		mcDxBtnsPubPageAnimWithCost = mcPubPage.getChildByName<MovieClip>("mcRightButtonAnimBuy");
		
		this.mcBarBtGarageAnim = mcPubPage.getChildByName<MovieClip>("mcBarBtGarageAnim");

		this.mcBarBtGarageAnim.gotoAndStop("start");
		mcBarBtShowroomAnim.gotoAndStop("start");
		mcDxBtnsPubPageAnim.gotoAndStop("start");
        mcDxBtnsPubPageAnimWithCost.gotoAndStop("start");
        mcDxBtnsPubPageAnimWithCost.getChildByName<MovieClip>("mcBuy").gotoAndStop(1);
        
        btGarage = mcBarBtGarageAnim.getChildByName<MovieClip>("btGarage");
        btShowroom = mcBarBtShowroomAnim.getChildByName<MovieClip>("btShowroom");
        btBarNext = mcDxBtnsPubPageAnim.getChildByName<MovieClip>("btNext");
        btBarNextWithCost = mcDxBtnsPubPageAnimWithCost.getChildByName<MovieClip>("mcBuy").getChildByName<MovieClip>("btBuyProposalGreen");
        SetShadowScale(btBarNextWithCost);
        
        if(isWeb)
        {
            if(mcPubPageGarageBtIco == null)
            {
                btGarage.gotoAndStop(1);
                MovieClip icoGarage = btGarage.getChildByName<MovieClip>("icoPlaceHolder");
                mcPubPageGarageBtIco = new MovieClip(garageItemsSwfPath + "mcBadgeNotifyConsumableClass");
                icoGarage.addChild(mcPubPageGarageBtIco);
                mcPubPageGarageBtIco.x = 0;
                mcPubPageGarageBtIco.y = 0;
            }
            
            mcPubPageGarageBtIco.visible = false;
            
            if(mcPubPageShowroomBtIco == null)
            {
                btShowroom.gotoAndStop(1);
                MovieClip icoShowroom = btShowroom.getChildByName<MovieClip>("icoPlaceHolder");
                mcPubPageShowroomBtIco = new MovieClip(garageItemsSwfPath + "mcBadgeNotifyConsumableClass");
                icoShowroom.addChild(mcPubPageShowroomBtIco);
                mcPubPageShowroomBtIco.x = 0;
                mcPubPageShowroomBtIco.y = 0;
            }
            
            mcPubPageShowroomBtIco.visible = false;
            UpdateBtnsDeliveryStatus(mcPubPageShowroomBtIco, mcPubPageGarageBtIco);
            deliveryStatusUpdateTimer = TimeManager.Instance.MasterSource.TotalTime;
        }
        
        vehicleReadyNeedAdvise = new List<Classes.ShowRoom.DeliveryInfo>();
        addonReadyNeedAdvise = new List<Classes.ShowRoom.DeliveryInfo>();
        
        if (!GameCore.Instance._garageLocked)
            SetupButton(btGarage, OnBtGarageRelease);
        else
            GhostButton(btGarage);

        if (!GameCore.Instance._showroomLocked)
            SetupButton(btShowroom, OnBtShowRoomRelease);
        else
            GhostButton(btShowroom);

		mcBarBtGarageAnim.visible = !GameCore.Instance._garageLocked && isWeb;
		mcBarBtShowroomAnim.visible = !GameCore.Instance._showroomLocked && isWeb;

        btShowroom.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btCars");
        btGarage.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btGarage");
        #endregion

        OnPubPageAnimEnter(null, false);
        this.pubProposalPopupBlendTime = -1.0f;

        this.mcEventPanel = this.mcPubPage.getChildByName<MovieClip>("mcEventPanel");
        this.mcEventDescription = this.mcPubPage.getChildByName<MovieClip>("mcEventDescription");
        this.mcEventDescription.visible = true;
        this.mcCostOptions = this.mcPubPage.getChildByName<MovieClip>("mcCostOptions");
        this.mcCostOptions.gotoAndStop(1);

        MovieClip sparkleSmallAnim = this.mcCostOptions.getChildByName<MovieClip>("mcSparkleSmallAnim");
        sparkleSmallAnim.gotoAndStop(1);
        sparkleSmallAnim.visible = false;

        this.mcStarChar = this.mcCostOptions.getChildByName<MovieClip>("mcStarChar");

        this.tfCharLabel = this.mcEventDescription.getChildByName<TextField>("tfCharLabel");
        this.tfCostLabel = this.mcCostOptions.getChildByName<TextField>("tfCostLabel");
        this.tfCostValue = this.mcCostOptions.getChildByName<TextField>("tfCostValue");

        this.btLeft = this.mcPubPage.getChildByName<MovieClip>("btLeft");
        SetupButton(this.btLeft, OnPubBtLeftRightRelease);
        this.btRight = this.mcPubPage.getChildByName<MovieClip>("btRight");
        SetupButton(this.btRight, OnPubBtLeftRightRelease);

        if(mcPopupNegativePubPage == null)
        {
            mcPopupNegativePubPage = new MovieClip(hotRodSwfPath + "mcPopupCenterClass");
        }

        mcPopupNegativePubPage.x = this.ScreenWidth * 0.5f;
        mcPopupNegativePubPage.y = this.ScreenHeight * 0.5f;

        stage.addChild(mcPopupNegativePubPage);

        MovieClip standardOkButton = mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupNegativePubPageOk");
        MovieClip webOkButton = mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupNegativePubPageOkWeb");

        standardOkButton.visible = isWeb;
        webOkButton.visible = !isWeb;
        mcPopupNegativePubPageOk = isWeb ? standardOkButton : webOkButton;

        mcPopupNegativePubPage.visible = false;

        this.mcMap = this.mcPubPage.getChildByName<MovieClip>("mcMap");
        mcMap.visible = true;

        this.mcMap.x = this.ScreenWidth;
        this.mcMap.y = statusBarHeight + (this.ScreenHeight - (statusBarHeight + buttonBarHeight)) * 0.5f;

        this.mcStarChar.visible = true;

        SetupPubChars( comingFromReward );

        offgameSoundsManager.PlayMusicSource(HotRodOffgameSoundsManager.OffgameMusics.BarMusic);

        InitializeFade();

        comingFromReward = false;
        changingEpisodePopupTime = -1.0f;
        
        this.tutorialCrownsTime = -1.0f;

        this.mcBarBtGarageAnim.visible = isWeb;
    }

    private bool CheckEndEpisodeCheat()
    {
        bool cheatDetected = false;
        float x = 130.0f;
        float x2 = 330.0f;
        float y = (float)Screen.height - 150.0f;
        float y2 = Screen.height;

        if (Input.touchCount > 0)
        {
            if (Input.touches[0].position.x > x)
            {
                if (Input.touches[0].position.x < x2)
                {
                    if (Input.touches[0].position.y < y2)
                    {
                        if (Input.touches[0].position.y > y)
                        {
                            cheatDetected = true;
                        }
                    }
                }
            }
        }

        if (this.mcChangingEpisodePopup != null)
        {
            cheatDetected = false;
        }

        if (!inputEnabled)
        {
            cheatDetected = false;
        }

        if(GameCore.Instance.proposalManager.GetCurrentEpisode().id.Equals("EPISODE13"))
        {
            cheatDetected = false;
        }

        return cheatDetected; 
    }
    
    private void StartCashInAnim (float time)
    {
        this.starWonToCrownAnimTime = time;
        this.crownWinPlaying = false;

        GameCore core = GameCore.Instance;
        Classes.Proposal proposal = core.proposalManager.GetProposalById(core.proposalManager.GetProposalId());

        for(int i = 1; i <= proposal.starsTot; ++i)
        {
            MovieClip starAnim = this.mcStarChar.getChildByName<MovieClip>("mcStar" + i);
            starAnim.visible = false;

            if(starWonToCrownAnimMc.Count < i)
            {
                starWonToCrownAnimMc.Add(new MovieClip(hotRodSwfPath + "mcAnimMapStarToCrownClass"));
                starWonToCrownAnimMcPos.Add(new Vector2());
            }

            MovieClip anim = starWonToCrownAnimMc[i - 1];
            anim.visible = true;

            stage.addChild(anim);

            Vector2 pos = starAnim.localToGlobal(new Vector2(0, 0));
            pos.x = pos.x / stage.scaleX;
            pos.y = pos.y / stage.scaleY;

            pos.y -= 122.5f;

            anim.gotoAndStop("start");

            anim.x = pos.x;
            anim.y = pos.y;

            starWonToCrownAnimMcPos[i - 1] = pos;
        }

    }
    #endregion
}
