/*
 * Runs the HotRod garage page through its enter, per-frame exec and exit callbacks, plus the
 * final-reward exit helpers and the check of an addon against a pending buy proposal. On enter it
 * adds the garage clip to the stage and wires its buttons. It then creates one horizontal scroller
 * per item category inside a clipped area and restores each category's saved selection from
 * EncryptedPlayerPrefs. Finally it picks a starting tab and simulates a click on it. Each frame,
 * exec polls several delay timers that hold a start time, with -1 meaning idle. It also scales and
 * tints the visible scroller's items by their distance from centre and refreshes the page once the
 * snapped item settles. Exit saves the selection once, destroys the scrollers and item lists, and
 * removes the page clips; exec relies on enter having set vehicleSetupController and
 * lastScrollingCtrl.
 */
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using DALTETEC.Core;
using DALTETEC.uniSWF;
using System;
using UnityEngine;

public partial class HotRodInterface : DALTETEC.UI.UIController
{
	/// <summary>
	/// Disables the play-again button, jumps the button animation to "posEnd" and plays it
	/// backwards. A frame script at "posStart" stops the clip there, runs callback, then clears
	/// itself so that later passes through "posStart" do not run callback again.
	/// </summary>
	void OnFinalRewardPageAnimExit(System.Action callback)
	{
		DisableButton(btFinalPlayAgain);

		mcFinalRewButtonsAnimWeb.gotoAndStop("posEnd");

		mcFinalRewButtonsAnimWeb.playBackwards();
		
		mcFinalRewButtonsAnimWeb.addFrameScript("posStart",(CEvent n)=>{
			mcFinalRewButtonsAnimWeb.gotoAndStop("posStart");
			callback();
			mcFinalRewButtonsAnimWeb.addFrameScript("posStart",null);
		});
	}
	
	/// <summary>
	/// Removes the final reward clip from the stage when the UI controller leaves that page.
	/// </summary>
	void OnFinalRewardPageExit(DALTETEC.UI.UIController self, float time)
	{
		stage.removeChild(mcFinalRewardPage);
	}
	
	void OnBtFinalPlayAgainRelease(CEvent evt)
	{
		// The release is ignored while inputEnabled is false.
		if(!inputEnabled)
			return;

		ShowMobilePopup();
	}
	
	/// <summary>
	/// True only when a buy proposal is pending, the addon's confset type equals that of the
	/// proposal's first prize, and the prize value either equals the addon value or is negative,
	/// which matches any value. For example, a prize value of -1 with type ENGINE accepts any
	/// ENGINE addon, while a prize value of 3 accepts only value 3. Only prizes[0] is examined.
	/// </summary>
	bool CheckProposalToBuy(GameCore.AddonMsg addonMsg)
	{
		if( proposalToBuy != null &&
			proposalToBuy.proposalPrizes[0].confsetType == addonMsg.confsetType &&
			(proposalToBuy.proposalPrizes[0].value == addonMsg.value || proposalToBuy.proposalPrizes[0].value < 0))
		{
			return true;
		}
		else
			return false;
	}
	
	/// <summary>
	/// Exec calls this after proposalToBuySatisfiedTimer elapses; proposalToBuy must still be
	/// non-null here.
	/// </summary>
	void ProposalToBuySatisfied()
	{
		if(!proposalToBuy.no_accomplishedpopup)
		{
		}
		
		OnProposalDoneWithBuy();
	}
	
	void OnGaragePageEnter(DALTETEC.UI.UIController self, float time)
	{
		bool useMobileInput = true;
		// Reset so that exit writes the scroller selection exactly once for this visit.
		scrollerStateSaved = false;
		
			
		GameCore gamecore = GameCore.Instance;


		// These timers hold a start time, and -1 means not running; exec only acts on values above
		// zero and compares time minus start against each delay.
		tutorialGarageTime = -1f;
		
		garageTabChanged = false;
		
		loadLevelAfterBuyTimer = -1f;
		showGarageGiftPopupTimer = -1f;
		proposalToBuySatisfiedTimer = -1f;
		showAddonWithDeliveryPopupTimer = -1f;
		garageDraggingSession = false;
		
		ScaleStage(false);
		
		// The scene must contain "veh_chassis_rb_PLAYER" with a VehicleSetupController; exec waits
		// on its Initialized flag.
		vehicleSetupController = GameObject.Find("veh_chassis_rb_PLAYER").GetComponent<VehicleSetupController>();

        // The garage clip is built on the first visit and reused on later ones.
        if (mcGaragePage == null)
        {
			mcGaragePage = new MovieClip(hotRodSwfPath + "mcPageGarageClass");
        }

		// Converts the device size into stage units by dividing by the stage scale; for example, a
		// width of 1920 at scaleX 1.5 gives 1280.
		mcGaragePage.getMovieClipLayout().localScreenSize = new Vector2(androidScreenWidth / stage.scaleX, androidScreenHeight / stage.scaleY);

        stage.addChild(mcGaragePage);
		
		mcTopStatusBar = mcGaragePage.getChildByName<MovieClip>("mcTopStatusBar");
	    InitStatusBar(mcTopStatusBar);


	    InitNorronorLogo(mcGaragePage);
		
		// The old btBack is disabled before the field is pointed at this page's back button.
		DisableButton(btBack);
		
		btBack = mcTopStatusBar.parent.getChildByName<MovieClip>("btBack");
		// The back destination follows prevPage: 0 goes to the start page, 4 to the reward page
		// and 5 to the pub page; any other value leaves btBack without a handler from this method.
		if(prevPage == 0)
		{
			SetupButton(btBack,OnBtBackToStartPage);
		}
		else if(prevPage == 4)
		{
			SetupButton(btBack,OnBtBackToRewardPage);
		}
		else if(prevPage == 5)
		{
			SetupButton(btBack,OnBtBackToPubPage);
		}
		
		mcGarageItemsAnim = mcGaragePage.getChildByName<MovieClip>("mcGarageItemsAnim");
		
		mcGarageLeftBottomAnim = mcGaragePage.getChildByName<MovieClip>("mcGarageLeftBottomAnim");

		mcGarageRightBottomAnim = mcGaragePage.getChildByName<MovieClip>("mcGarageRightBottomAnim");

		mcGarageRightBottomDeliveryAnim = mcGaragePage.getChildByName<MovieClip>("mcGarageRightBottomDeliveryAnim");
		mcGarageRightBottomDeliveryAnim.visible = false;
		mcGarageRightBottomDeliveryAnim.gotoAndStop("start");
		mcBuyDeliveryButton = mcGarageRightBottomDeliveryAnim.getChildByName<MovieClip>("mcBuy");
		mcBuyDeliveryButton.gotoAndStop(1);
		
		mcRightTopAnim = mcGaragePage.getChildByName<MovieClip>("mcRightTopAnim");
		
		
		mcGarageLeftBottomAnim.gotoAndPlay("start");
		mcGarageRightBottomAnim.gotoAndPlay("start");
		mcGarageRightBottomDeliveryAnim.gotoAndPlay("start");
		mcRightTopAnim.gotoAndPlay("start");
		// Each intro clip hands itself to StopMCAnimToEnd when it reaches its "end" label.
		mcGarageLeftBottomAnim.addFrameScript("end",StopMCAnimToEnd);
		mcGarageRightBottomAnim.addFrameScript("end",StopMCAnimToEnd);
		mcGarageRightBottomDeliveryAnim.addFrameScript("end",StopMCAnimToEnd);
		mcRightTopAnim.addFrameScript("end",StopMCAnimToEnd);
		
		MovieClip mcRightTopButtons= mcRightTopAnim.getChildByName<MovieClip>("mcFullScreenSnapAnim");
		mcRightTopButtons.gotoAndStop("start");
		btFullScreen = mcRightTopButtons.getChildByName<MovieClip>("btFullScreen");
		SetupButton(btFullScreen,OnGarageBtFullscreenRelease);
		
		// The tab label colour is RGB 247/190/41 normalised to the 0..1 range Unity's Color
		// expects.
		Color c = new Color(247.0f/255.0f, 190.0f/255.0f, 41.0f/255.0f);
		btAerodynamic = mcGarageLeftBottomAnim.getChildByName<MovieClip>("btAerodynamic");
		btEngine = mcGarageLeftBottomAnim.getChildByName<MovieClip>("btEngine");
		btConsumable = mcGarageLeftBottomAnim.getChildByName<MovieClip>("btConsumable");
		btVanities = mcGarageLeftBottomAnim.getChildByName<MovieClip>("btVanities");
		
		btAerodynamic.getChildByName<MovieClip>("mcButtonIcons").gotoAndStop("btAerodynamic");
		btEngine.getChildByName<MovieClip>("mcButtonIcons").gotoAndStop("btEngine");
		btConsumable.getChildByName<MovieClip>("mcButtonIcons").gotoAndStop("btConsumable");
		btVanities.getChildByName<MovieClip>("mcButtonIcons").gotoAndStop("btVanities");

		btAerodynamic.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btAreodynamics");
		btAerodynamic.getChildByName<TextField>("tfLabel").colorTransform = c;
		
		btEngine.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btMechanics");
		btEngine.getChildByName<TextField>("tfLabel").colorTransform = c;

		btConsumable.getChildByName<TextField>("tfLabel").text =Localizations.Instance.getString("btConsumables");
		btConsumable.getChildByName<TextField>("tfLabel").colorTransform = c;
		
		btVanities.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btVanities");
		
		// These four tab handlers are also the ones called further down, with a synthetic click,
		// to open the starting tab.
		SetupToggleButton(btAerodynamic,OnBtAerodynamicRelease);
		SetupToggleButton(btEngine,OnBtEngineRelease);
		SetupToggleButton(btConsumable,OnBtConsumableRelease);
		SetupToggleButton(btVanities,OnBtVanitiesRelease);
		
		MovieClip mcDoubleBg = mcGarageItemsAnim.getChildByName<MovieClip>("mcGarageItemsBG").getChildByName<MovieClip>("mcPopupBigSprite").getChildByName<MovieClip>("mcDoubleBg");
		mcDoubleBg.visible = false;

		btGarageNext = mcGarageItemsAnim.getChildByName<MovieClip>("mcGarageItemsBG").getChildByName<MovieClip>("btNext");
		btGaragePrev = mcGarageItemsAnim.getChildByName<MovieClip>("mcGarageItemsBG").getChildByName<MovieClip>("btPrev");

		SetupButton(btGarageNext,OnBtGarageNextPrevRelease);
		SetupButton(btGaragePrev,OnBtGarageNextPrevRelease);
		btGaragePrev.visible = btGarageNext.visible = true;
		
		mcItemName = mcGarageItemsAnim.getChildByName<MovieClip>("mcGarageItemsBG").getChildByName<MovieClip>("mcItemName");
		
		mcBuyDashboardStatus = mcGarageRightBottomAnim.getChildByName<MovieClip>("mcBuy");
		mcBuyDashboardStatus.gotoAndStop(1);
		btDashboardBuy = mcGarageRightBottomAnim.getChildByName<MovieClip>("mcBuy").getChildByName<MovieClip>("btBuyProposalGreen");
		SetupButton(btDashboardBuy,OnBtDashboardRelease);
		
		if(mcPopupNegativePubPage == null)
		{
			mcPopupNegativePubPage = new MovieClip(hotRodSwfPath + "mcPopupCenterClass");
		}
		// Centres the popup on the screen; it is added to the stage hidden.
		mcPopupNegativePubPage.x = ScreenWidth * 0.5f;
		mcPopupNegativePubPage.y = ScreenHeight * 0.5f;
		stage.addChild(mcPopupNegativePubPage);
		mcPopupNegativePubPage.visible = false;
		var mcPopOk = mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupNegativePubPageOk");
		var mcPopOkWeb = mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupNegativePubPageOkWeb");
		mcPopOk.visible = useMobileInput;
		mcPopOkWeb.visible = !useMobileInput;
		// Only the OK variant chosen by useMobileInput stays visible and becomes the active
		// button.
		mcPopupNegativePubPageOk = useMobileInput ? mcPopOk : mcPopOkWeb;
		
		mcGaragePopup = mcPopupNegativePubPage;
		mcGaragePopup.gotoAndStop(1);
		var mcOk = mcGaragePopup.getChildByName<MovieClip>("mcPopupNegativePubPageOk");
		var mcOkWeb = mcGaragePopup.getChildByName<MovieClip>("mcPopupNegativePubPageOkWeb");
		mcOk.visible = useMobileInput;
		mcOkWeb.visible = !useMobileInput;
		btGaragePopupOk = useMobileInput ? mcOk : mcOkWeb;
		mcGaragePopup.visible = false;
		SetupButton(btGaragePopupOk,OnBtGaragePopupOkRelease);
		
		InitCarPerformancePanel(mcGaragePage);
		SetCarParameters(vehicleSetupController);
		
		LevelRoot.Instance.BroadcastMessage("Fullscreen",false,SendMessageOptions.DontRequireReceiver);
		
		fullscreenMode = false;
		
		mcClipRectItems = mcGarageItemsAnim.getChildByName<MovieClip>("mcGarageItemsBG").getChildByName<MovieClip>("mcClipItems");
		
		// The clip area's global position is read here and used below to build the screen
		// rectangle given to every scroller.
		Vector2 v = mcClipRectItems.localToGlobal(Vector2.zero);

		mcClipRectItems.hasClipRect = true;
		// The clip rect is centred on the clip's origin, so items outside its width by height are
		// hidden.
		mcClipRectItems.clipRect = new Rect(-mcClipRectItems.width * 0.5f,-mcClipRectItems.height * 0.5f, mcClipRectItems.width,mcClipRectItems.height);

		offsetX = mcClipRectItems.width * itemsScrollerOffset;
		
		scrollersBehaviour = MovieClipOverlayCameraBehaviour.instance.gameObject.GetComponent<ScrollersBehaviour>();
		//creating scrollers for every itemCategory in Garage
		
		Rect rect = new Rect(v.x - mcClipRectItems.width * 0.5f,v.y - mcClipRectItems.height * 0.5f , mcClipRectItems.width,mcClipRectItems.height);
		// Four scrollers, indexed by the ItemsCategories value, each snap in steps of clip width
		// times itemsScrollerOffset and wrap around horizontally. For example, a width of 800 with
		// an offset of 0.25 snaps every 200 units.
		for(int i = 0; i < 4; ++i)
		{
			scrollingCtrl[i] = scrollersBehaviour.CreateController(rect , ScrollingController.Settings.HORIZONTAL);
		
			scrollingCtrl[i].setSpringParameters(0.8f, 175.0f,0.0f,25.0f);
		
			scrollingCtrl[i].snapSpace = new Vector2(mcClipRectItems.width * itemsScrollerOffset,0);
		
			scrollingCtrl[i].circularOnX = true;
		
			mcClipRectItems.addChild(scrollingCtrl[i]);
		}

		// Cleared here and set again by the tab handler invoked below; the snapX read at the end
		// of enter and the loop in exec both need it set.
		lastScrollingCtrl = null;	
		
		//creating items in all scrollers

		
		InitDashboardItems();
		
		//selection of position on scroller of categories
		int tiv = EncryptedPlayerPrefs.GetInt("selGarCat",(int)ItemsCategories.Aerodynamics);
		
		// Restores each category's last selected item from the keys that exit writes; missing keys
		// default to 0.
		for(int index = 0; index < 4; ++index)
		{
			Classes.VehicleInfo.ConfsetType tccf = (Classes.VehicleInfo.ConfsetType)EncryptedPlayerPrefs.GetInt("selGarItem" + index, 0);
			int tccl = EncryptedPlayerPrefs.GetInt("selGarLevel" + index, 0);
			
			lastSnapXByItemCat[index] = GetScrollIndexFromItem((ItemsCategories)index,tccf, tccl);
		}
		
		
		int snapxindex = -1;
		bool lockedIT = false;
		
		proposalToLookAccomplishedPopupTimer = -1f;
		
		// The starting tab is chosen in priority order: a pending buy proposal, then a delivered
		// addon, then the "B2" proposal. The first match overrides the saved tab in tiv.
		if(proposalToBuy != null)
		{
			selectedCategory = GetCategoryFromItemType(proposalToBuy.proposalPrizes[0].confsetType);
			previousCategory = selectedCategory;

			tiv = (int)selectedCategory;
			
			// Vanity items are located by type and level, so the prize value selects the level;
			// other categories pass 0.
			if(selectedCategory == ItemsCategories.Vanities)
			{
				snapxindex = GetScrollIndexFromItem(selectedCategory, proposalToBuy.proposalPrizes[0].confsetType, proposalToBuy.proposalPrizes[0].value);
			}
			else
			{
				snapxindex = GetScrollIndexFromItem(selectedCategory, proposalToBuy.proposalPrizes[0].confsetType, 0);
			}
		}
		else if(deliveryReadyAddonDescription != null)
		{
			selectedCategory = GetCategoryFromItemType(deliveryReadyAddonDescription.confsetType);
			previousCategory = selectedCategory;

			tiv = (int)selectedCategory;
			
			snapxindex = GetScrollIndexFromItem(selectedCategory, deliveryReadyAddonDescription.confsetType, 0);
			// Cleared so that the delivered addon steers only this one entry.
			deliveryReadyAddonDescription = null;
		}
		else if(gamecore.proposalManager.GetProposalById(gamecore.proposalManager.GetProposalId()).id.Equals("B2"))
		{
			// For the "B2" proposal the Mechanics tab opens on the engine, the arrows are hidden
			// and the scrollers are disabled. Input is locked after the simulated click, and the
			// gift popup timer starts from the current total time; exec shows the popup 0.75 s
			// later.
			selectedCategory = GetCategoryFromItemType(Classes.VehicleInfo.ConfsetType.ENGINE);
			previousCategory = selectedCategory;

			tiv = (int)selectedCategory;
			
			snapxindex = GetScrollIndexFromItem(ItemsCategories.Mechanics, Classes.VehicleInfo.ConfsetType.ENGINE, 0);
			lockedIT = true;
			showGarageGiftPopupTimer = TimeManager.Instance.MasterSource.TotalTime;
			btGaragePrev.visible = btGarageNext.visible = false;
			
			for(int i = 0; i < 4; ++i)
				scrollingCtrl[i].active = false;
		}
		
		if (proposalToLook != null)
		{
			// Starts from the enter time; exec calls OnProposalDoneByLook 0.4 s later.
			proposalToLookAccomplishedPopupTimer = time;
		}
		
		// The stored snap is overridden only when an item was found; -1 keeps the saved position.
		if(snapxindex > -1)
		{
			lastSnapXByItemCat[tiv] = snapxindex;
		}
		
		// A synthetic click goes through the same tab handler as a real press, with
		// lastMouseDownTarget set to the same button.
		CEvent ev = new CEvent(MouseEvent.CLICK);
		
		switch((ItemsCategories)tiv)
		{
		case ItemsCategories.Aerodynamics:
			ev.currentTarget = btAerodynamic;
			lastMouseDownTarget = ev.currentTarget as DisplayObject;
			OnBtAerodynamicRelease(ev);
			break;
		case ItemsCategories.Consumables:
			ev.currentTarget = btConsumable;
			lastMouseDownTarget = ev.currentTarget as DisplayObject;
			OnBtConsumableRelease(ev);
			break;
		case ItemsCategories.Mechanics:
			ev.currentTarget = btEngine;
			lastMouseDownTarget = ev.currentTarget as DisplayObject;
			OnBtEngineRelease(ev);
			break;
		case ItemsCategories.Vanities:
			ev.currentTarget = btVanities;
			lastMouseDownTarget = ev.currentTarget as DisplayObject;
			OnBtVanitiesRelease(ev);
			break;
		}
		
		// Input is locked only after the simulated click has been handled.
		if(lockedIT)
		{
			LockInput();
		}

		// Forces the scrollers to update before the current item and snapX are read.
		scrollersBehaviour.ForceUpdate();

		FillGaragePage(CurrentSelectedGarageItem());
		
		// Sets the baseline, so exec reacts only to later snap changes.
		previousItemsSnapX = lastScrollingCtrl.snapX;
		
		offgameSoundsManager.PlayMusicSource(HotRodOffgameSoundsManager.OffgameMusics.GarageMusic);
		offgameSoundsManager.SendMessage("StartRandomGarageSounds");
		StartFadeOutFadeIn(0.25f,0.5f);
	}
	
	void OnGaragePageExec(DALTETEC.UI.UIController self, float time)
	{
		// While the gift timer runs, the scrollers are disabled again every frame; after 0.75 s,
		// input is unlocked and the popup is shown once.
		if(showGarageGiftPopupTimer > 0f)
		{
			for(int i = 0; i < 4; ++i)
				scrollingCtrl[i].active = false;
		
			if(time - showGarageGiftPopupTimer > 0.75f)
			{
				UnlockInput();
				ShowGiftGaragePopup();
				showGarageGiftPopupTimer = -1f;
			}
		}
		
		// One second after a purchase, exec removes the input blocker and loads the level, then
		// returns to skip the rest of the frame.
		if(loadLevelAfterBuyTimer > 0f)
		{
			if(time - loadLevelAfterBuyTimer > 1.0f)
			{
				if(mcBlockInput != null)
				{
					mcGarageRightBottomAnim.removeChild(mcBlockInput);
				}
				UnlockInput();
				GameCore.Instance.LoadLevel();
				loadLevelAfterBuyTimer = -1f;
				return;
			}
		}
		
		if(showAddonWithDeliveryPopupTimer > 0f)
		{
			if(time - showAddonWithDeliveryPopupTimer > 1f)
			{
				UnlockInput();
				ShowPopupNegativePubPage(NegativePopupType.addon_delivery, string.Empty);
				showAddonWithDeliveryPopupTimer = -1f;	
			}
		}

		// Updates the delivery countdown label every frame. When the remaining time reaches zero,
		// it marks the delivery ready, shows the delivered flyer and plays the purchase sound.
		if(addonDescriptionForDelivery != null)
		{
			float templef = addonDescriptionForDelivery.GetDeliveryRemainingTime(TimeManager.Instance.MasterSource.TotalTime);
			tfDeliveryTimeLabel.text = StringUtils.MillisecondsToHours(templef, true);
			if(templef <= 0)
			{
				templef = 0;
				
				AddonDeliveryReady();
				CreateFlyier( new Flyier(Flyier.FlyierType.Big, Localizations.Instance.getString("addon_delivered"), Flyier.FlyerColors.White, Flyier.FlyerPosition.Center));
				
				offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.PurchaseCompleted);
			}
		}
		
		UpdateShowTutorialButton();
		
		// After a 1.5 s delay, exec resolves the satisfied buy proposal and ends the frame.
		if(proposalToBuySatisfiedTimer > 0f)
		{
			if(time - proposalToBuySatisfiedTimer > 1.5f)
			{
				UnlockInput();
				ProposalToBuySatisfied();
				proposalToBuySatisfiedTimer = -1f;
				return;
			}
		}
		
		GameCore gamecore = GameCore.Instance;		

		// Fires on the first frame past its start time, then clears the tutorial flag and saves it
		// so the garage tutorial is not shown again.
		if (tutorialGarageTime > 0) {

			if (time - tutorialGarageTime > 0) {

				UnlockInput();
				tutorialGarageTime = -1f;
				ShowTutorialGaragePopup();
				gamecore._tutorialGarage = false;
				gamecore.SaveTutorial();
			}

		}
		
		UpdateFade();
		UpdateFadeOutFadeIn(time);
		
		// While the accomplished popup update returns true, the rest of the frame is skipped.
		if(UpdateAccomplishedPopup(time))
			return;

		UpdateDamageIconBlink(time);
		
		UpdatePopupRepairRiseAnim();
		
		UpdatePopupRepairTimeLeft();
		
		// The timer is reset to -1 before the callback, so this fires once.
		if(proposalToLookAccomplishedPopupTimer > 0f && time - proposalToLookAccomplishedPopupTimer > 0.4f)
		{
			proposalToLookAccomplishedPopupTimer = -1;
			if(!proposalToLook.no_accomplishedpopup)
			{
			}
			OnProposalDoneByLook();
		}

		// Nothing below runs until the vehicle controller reports Initialized.
		if (!vehicleSetupController.Initialized) return;
		
		// The performance panel is refreshed only when another path has set this flag.
		if(garageVehicleSetupControllerChanged)
		{
			garageVehicleSetupControllerChanged = false;
			SetCarParameters(vehicleSetupController);
		}
		
		// Item scale is Xcenter plus u times X. The Mechanics scroller uses 0.85, giving a range
		// of 0.85 to 1.7, while the others range from 0.5 to 1.0.
		float Xcenter = 0.5f;
		float X = 0.5f;
		if(lastScrollingCtrl == scrollingCtrl[(int)ItemsCategories.Mechanics])
		{
			Xcenter = 0.85f;
			X = 0.85f;
		}
		
		int i2 = 0;
		int lastChildIndex = lastScrollingCtrl.numChildren - 1, lastChildIndex2 = lastChildIndex;
		MovieClip lastChild = lastScrollingCtrl.getChildAt<MovieClip>(lastChildIndex);
		// u falls linearly from 1 at the centre to 0 at 100 units away. For an item 40 units from
		// centre, u is 0.6, so its scale is 0.5 plus 0.3, giving 0.8, and its tint is 0.9 white.
		for(; i2 <= lastChildIndex2; ++i2)
		{
			MovieClip mc = lastScrollingCtrl.getChildAt<MovieClip>(i2);
			MovieClip mcConsumablesBadge = mc.getChildByName<MovieClip>("mcBadgeConsumables");
			
			Vector2 v = lastScrollingCtrl.offset;
			float icenterdist = Mathf.Abs(v.x + mc.x);
			
			float u = Mathf.Max(0.0f, 100.0f - icenterdist) * 0.01f;

			float uu = Xcenter + u * X;
			Color c = Color.white * (0.75f + u * 0.25f);
			
			mc.scaleY = mc.scaleX = uu;
			mc.colorTransform = c;
			
			if(mcConsumablesBadge != null)
			{
				// Inverse scaling keeps the badge at constant size; for example, uu 0.8 gives a
				// badge scale of 1.25.
				mcConsumablesBadge.scaleY = mcConsumablesBadge.scaleX = 1.0f/uu;
			}
			
			// Keeps the largest item drawn on top. Moving mc to the last index shifts the later
			// children down by one, so i2 is decremented to revisit this slot, and the end bound
			// shrinks so the moved item is not visited again.
			if(uu > lastChild.scaleX)
			{
				lastScrollingCtrl.setChildIndex(mc, lastChildIndex);
				
				lastChild = mc;
				--i2;
				--lastChildIndex2;
			}

		}
		
		// A snap change counts only once dragging has stopped and the scroller is easing or its
		// squared velocity is under 3200, a speed of about 56.6. The select sound is skipped when
		// the change came from a tab switch, and the page is refilled with the new item.
		if(lastScrollingCtrl.snapX != previousItemsSnapX && !scrollersBehaviour.IsDragging)
		{
			if(lastScrollingCtrl.offsetVelocity.sqrMagnitude < 3200 || lastScrollingCtrl.isEasing)
			{
				if(!garageTabChanged)
				{
					offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.SelectPart);
				}
				garageTabChanged = false;
				
				previousItemsSnapX = lastScrollingCtrl.snapX;
				GarageItem b = CurrentSelectedGarageItem();
				if(b!=null)
				{
					FillGaragePage(b);
				}
			}
		}
	}
	
	void OnGaragePageExit(DALTETEC.UI.UIController self, float time)
	{
		// Saves the active tab and each category's selected item once per visit, under the same
		// keys that enter reads back.
		if(!scrollerStateSaved)
		{
			EncryptedPlayerPrefs.SetInt("selGarCat",(int)selectedCategory);
			
			for(int i = 0; i < 4; ++i)
			{
				GarageItem gitem = GetSelectedGarageItem((ItemsCategories)i);
				
				EncryptedPlayerPrefs.SetInt("selGarItem" + i,(int)(gitem).itemConfsetType);
				// A level is stored only for vanity items; other categories store 0.
				EncryptedPlayerPrefs.SetInt("selGarLevel" + i,gitem.itemCategory == ItemsCategories.Vanities ? (gitem as VanityItem).vanityLevel : 0);
			}

			scrollerStateSaved = true;
		}
		
		offgameSoundsManager.SendMessage("StopGarageSounds");

		GameCore.Instance.OnUnloadResources();

		// All four scrollers are detached, emptied, destroyed and nulled along with their item
		// lists; enter creates new scrollers on the next visit.
		for(int i = 0; i < 4; ++i)
		{
			mcClipRectItems.removeChild(scrollingCtrl[i]);

			scrollingCtrl[i].removeAllChildren();
			scrollersBehaviour.DestroyController(scrollingCtrl[i]);
			scrollingCtrl[i] = null;
			
			garageItemsList[i].Clear();
			garageItemsList[i] = null;
		}
		lastScrollingCtrl = null;
		
		DisableButton(btFullScreen);
		
		ClearFlyiers();
		
		stage.removeChild(mcGaragePage);
		
		stage.removeChild(mcPopupRepair);
		
		stage.removeChild(mcPopupNegativePubPage);
		
		ResetFade();
		
		offgameSoundsManager.ResetMusicFade();
		
		// Cleared so that the next entry does not steer the starting tab from these proposals
		// again.
		proposalToBuy = null;
		proposalToLook = null;
	}
}
