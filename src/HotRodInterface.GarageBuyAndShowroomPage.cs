/*
 * Runs the garage buy, equip and unequip buttons and the showroom page inside the HotRodInterface
 * controller. The release handlers skip input while it is locked, take a price from the item or
 * from a matching proposal, and send BuyAddon, EquipAddon or FixCar through LevelRoot. They then
 * spend money and refresh the status bar and page. SetupBtDashboardStatus moves one shared
 * dashboard clip to a mode frame and rebinds its handler, so the same slot cycles through buy,
 * equip, unequip, locked and ghost. The showroom enter, exec and exit callbacks build the page,
 * poll the popup timers every frame, and take the page down.
 */
using System;
using Classes;
using CodeTitans.JSon;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using DALTETEC;
using DALTETEC.Core;
using DALTETEC.UI;
using DALTETEC.uniSWF;
using UnityEngine;

public partial class HotRodInterface : UIController {
	
	/// <summary>
	/// Buys the selected non-vanity item and sends vanities to OnBtVanitiesBuyRelease. It ignores
	/// the release when input is locked or when the release lands on a clip other than the one last
	/// pressed.
	/// </summary>
	private void OnBtDashboardRelease(CEvent evt) {
		if(!inputEnabled){
			return;
		}
		
		if(lastMouseDownTarget!=evt.currentTarget){
			return;
		}
		
		if(selectedCategory == ItemsCategories.Vanities)
		{
			OnBtVanitiesBuyRelease(evt);
			return;
		}
		
		ReleaseCommonControls(evt.currentTarget as DisplayObject);
		
		GameSounds.Instance.PlayClickSound();
		
		GameCore core = GameCore.Instance;
		// The proposal is read before the purchase changes anything; its id is checked only at the
		// end, to start the post-buy level timer.
		Proposal currentProposal =  core.proposalManager.GetProposalById(core.proposalManager.GetProposalId());
		
		GarageItem item = CurrentSelectedGarageItem();
		// The default price is the item's cost per level, which a proposal can replace below.
		int price = item.costPerLevel;
		
		// When a proposal is shown we must show the upgrade cost, wich can be negative, but in general will be positive
		if(proposalToBuy != null && proposalToBuy.proposalPrizes[0].confsetType == item.itemConfsetType && proposalToBuy.cost > 0)
		{
			// The proposal cost applies only when its first prize matches this item's confset and
			// the cost is positive. For example, with costPerLevel 500 and a proposal cost of 300
			// the price is 300; a proposal cost of 0 or -50 keeps the price at 500.
			price = proposalToBuy.cost;
		}
		
		bool proposalToBuySatisfied = false;
		
		// The check uses >=, so a balance exactly equal to the price still buys.
		if(GameCore.Instance.Money >= price)
		{
			int level = vehicleSetupController.vehicleInfo.GetConfsetValue(item.itemConfsetType);
			int maxValue = vehicleSetupController.vehicleInfo.GetConfsetMaxValue(item.itemConfsetType);
			// A FIX repair sends FixCar with 100 instead of an addon message. It completes a
			// matching FIX proposal directly through OnProposalDoneByBuy, so
			// proposalToBuySatisfied stays false on this path.
			if(item.itemConfsetType == VehicleInfo.ConfsetType.FIX){
				LevelRoot.Instance.BroadcastMessage("FixCar",100);

				offgameSoundsManager.SendMessage("PlayGeneralSound",HotRodOffgameSoundsManager.OffgameSound.Fix);

				if(proposalToBuy != null && proposalToBuy.proposalPrizes.Count>0 && proposalToBuy.proposalPrizes[0].confsetType == VehicleInfo.ConfsetType.FIX)
				{
					OnProposalDoneByBuy();
				}
			}
			else 
			{
				// The current confset level is clamped to [0, maxValue] before it is sent. For
				// example, level 7 with a maximum of 5 sends 5, and -1 sends 0.
				GameCore.AddonMsg msg = new GameCore.AddonMsg(item.itemConfsetType,Mathf.Clamp(level,0,maxValue));
				
				LevelRoot.Instance.BroadcastMessage("BuyAddon",msg);
				
				offgameSoundsManager.SendMessage("PlayGeneralSound",HotRodOffgameSoundsManager.OffgameSound.Equip);
				
				
				// The proposal result is kept and acted on only after the money is spent and the
				// page refreshed.
				proposalToBuySatisfied = CheckProposalToBuy(msg);
				
				// For an addon that still awaits delivery, the code records the time and the
				// current input state, then locks input so the delivery popup can follow.
				if(vehicleSetupController.vehicleInfo.vehicleConfigurator.GetAddonDescription(msg.confsetType,msg.value).IsWaitingForDelivery())
				{
					showAddonWithDeliveryPopupTimer = TimeManager.Instance.MasterSource.TotalTime;
					inputEnabledBeforeAddonWithDeliveryPopup = inputEnabled;
					LockInput();
				}
			
			}
			
			// Money is deducted only after the messages go out, and FillStatusBar redraws the new
			// balance.
			core.SpendMoney(price);
			FillStatusBar();
			
			
			CreateFlyier(new Flyier(Flyier.FlyierType.Big,Localizations.Instance.getString("item_purchased"), Flyier.FlyerColors.White, Flyier.FlyerPosition.Center));
			offgameSoundsManager.SendMessage("PlayGeneralSound",HotRodOffgameSoundsManager.OffgameSound.SwishOffgame);
			offgameSoundsManager.SendMessage("PlayGeneralSound",HotRodOffgameSoundsManager.OffgameSound.PurchaseCompleted);
		}
		else
		{
			// When money is short nothing is broadcast or spent; the coin shop popup opens
			// instead.
			ShowShopPopup(CurrencyType.Coins,Localizations.Instance.getString("no_money_for_addon"));
		}
		
		if(proposalToBuySatisfied ==true){
			// This records when the proposal was satisfied and locks input; it can only happen
			// after a successful non-FIX purchase.
			proposalToBuySatisfiedTimer = TimeManager.Instance.MasterSource.TotalTime;
			LockInput();
		}
		// The garage page is refilled even after a failed purchase, so the button state always
		// matches the current data.
		FillGaragePage(item);
		
		// The "B2" proposal starts loadLevelAfterBuyTimer whether or not the purchase succeeded.
		if(currentProposal.id.Equals("B2")){			
			loadLevelAfterBuyTimer = TimeManager.Instance.MasterSource.TotalTime;
		}
	}
	
	/// <summary>
	/// Input is unlocked before the gift popup is shown, so the popup stays usable even if input
	/// had been locked.
	/// </summary>
	void ShowGiftGaragePopup()
	{
		UnlockInput();
		
		ShowPopupNegativePubPage(NegativePopupType.gift_garage, string.Empty);
	}
	
	/// <summary>
	/// Each mode sends mcBuyDashboardStatus to a frame (1 for buy and ghost, 2 for locked, 3 for
	/// equip and unequip) and reassigns btDashboardBuy to the clip on that frame. Only buy and
	/// locked write the price text, so the other modes can omit it. An unknown mode changes nothing
	/// and leaves btDashboardBuy as it was.
	/// </summary>
	private void SetupBtDashboardStatus(string mode, string price = "")
	{
		switch(mode)
		{
		case "equip":
			mcBuyDashboardStatus.gotoAndStop(3);
			btDashboardBuy = mcBuyDashboardStatus.getChildByName("btEquip") as MovieClip;
			btDashboardBuy.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("equip");
			
			// Equip and unequip share the btEquip clip; only the label and the bound handler
			// differ.
			DisableButton(btDashboardBuy);
			
			SetupButton(btDashboardBuy, OnEquipRelease);
		break;
			
		case "buy":
			mcBuyDashboardStatus.gotoAndStop(1);
			btDashboardBuy = mcBuyDashboardStatus.getChildByName("btBuyProposalGreen") as MovieClip;
			btDashboardBuy.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("buy");
			(btDashboardBuy.getChildByName("mcPriceLabel").getChildByName("tfBuyPrice") as TextField).text = price;
			
			DisableButton(btDashboardBuy);
			
			SetupBuyButton(btDashboardBuy, OnBtDashboardRelease);
			SetShadowScale(btDashboardBuy);
		break;
			
		case "unequip":
			mcBuyDashboardStatus.gotoAndStop(3);
			btDashboardBuy = mcBuyDashboardStatus.getChildByName("btEquip") as MovieClip;
			btDashboardBuy.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("unequip");
			
			DisableButton(btDashboardBuy);
			
			SetupButton(btDashboardBuy, OnUnequipRelease);
		break;
			
		case "locked":
			mcBuyDashboardStatus.gotoAndStop(2);
			btDashboardBuy = mcBuyDashboardStatus.getChildByName("btBuyLocked") as MovieClip;
			btDashboardBuy.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("locked");
			(btDashboardBuy.getChildByName("mcPriceLabel").getChildByName("tfBuyPrice") as TextField).text = price;

			// A locked button is only disabled and gets no release handler.
			DisableButton(btDashboardBuy);

		break;
			
		case "ghost":
			mcBuyDashboardStatus.gotoAndStop(1);
			btDashboardBuy = mcBuyDashboardStatus.getChildByName("btBuyProposalGreen") as MovieClip;
			// The ghost mode reuses the green buy clip with its label and price blanked and binds
			// no handler.
			GhostButton(btDashboardBuy);
			btDashboardBuy.getChildByName<TextField>("tfLabel").text = "";
			(btDashboardBuy.getChildByName("mcPriceLabel").getChildByName("tfBuyPrice") as TextField).text = "";
		break;
		}
	}
	
	/// <summary>
	/// The vanity purchase does not check lastMouseDownTarget itself; when it is reached from
	/// OnBtDashboardRelease, that check has already passed.
	/// </summary>
	private void OnBtVanitiesBuyRelease(CEvent evt) {
		if(!inputEnabled){
			return;
		}
		
		ReleaseCommonControls(evt.currentTarget as DisplayObject);
		
		GameSounds.Instance.PlayClickSound();
		VanityItem item = CurrentSelectedGarageItem() as VanityItem;
		int level = vehicleSetupController.vehicleInfo.GetConfsetValue(item.itemConfsetType);

		// The vanity price comes from the addon cost at the vanity's own level, not from
		// costPerLevel.
		int price = vehicleSetupController.vehicleInfo.GetAddonCost(item.itemConfsetType, item.vanityLevel);
				
		// When a proposal is shown we must show the upgrade cost, wich can be negative, but in general will be positive
		if(proposalToBuy != null && proposalToBuy.proposalPrizes[0].confsetType == item.itemConfsetType && proposalToBuy.cost > 0)
		{
			price = proposalToBuy.cost;
		}
		
		
		bool proposalToBuySatisfied = false;
		
		if(GameCore.Instance.Money >= price)
		{
			int maxValue = vehicleSetupController.vehicleInfo.GetConfsetMaxValue(item.itemConfsetType);
			// The vanity level, clamped to [0, maxValue], is sent as the bought value.
			GameCore.AddonMsg msg = new GameCore.AddonMsg(item.itemConfsetType, Mathf.Clamp(item.vanityLevel,0,maxValue));	
			
			LevelRoot.Instance.BroadcastMessage("BuyAddon", msg);
			
			proposalToBuySatisfied = CheckProposalToBuy(msg);
			
			offgameSoundsManager.SendMessage("PlayGeneralSound",HotRodOffgameSoundsManager.OffgameSound.Equip);
			
			offgameSoundsManager.SendMessage("PlayGeneralSound",HotRodOffgameSoundsManager.OffgameSound.PurchaseCompleted);
			
			// A bought vanity is treated as equipped, so the button switches straight to unequip
			// after the money is spent.
			GameCore.Instance.SpendMoney(price);
	
			SetupBtDashboardStatus("unequip");


			if(item.itemConfsetType == VehicleInfo.ConfsetType.DASHBOARD)
			{
				// A dashboard vanity also switches the dashboard path to the bought level.
				SetNewDashboardPath(item.vanityLevel);
			}
			
			FillStatusBar();
			
			CreateFlyier(new Flyier(Flyier.FlyierType.Big,Localizations.Instance.getString("vanity_purchased"), Flyier.FlyerColors.White, Flyier.FlyerPosition.Center));
			offgameSoundsManager.SendMessage("PlayGeneralSound",HotRodOffgameSoundsManager.OffgameSound.SwishOffgame);
		}
		else
		{
			ShowShopPopup(CurrencyType.Coins,Localizations.Instance.getString("no_money_for_addon"));
		}
		
		// A satisfied proposal is handled immediately through ProposalToBuySatisfied. Otherwise
		// the vanity panel is refilled from a freshly fetched selection.
		if(proposalToBuySatisfied ==true){
			ProposalToBuySatisfied();
		}
		else{
			FillVanityDashboardData(CurrentSelectedGarageItem() as VanityItem);
		}
	}
	
	/// <summary>
	/// A vanity is equipped at its vanityLevel, and any other item at value 1. Only the non-vanity
	/// path sets garageVehicleSetupControllerChanged, and the vanity path leaves that flag as it
	/// was.
	/// </summary>
	private void OnEquipRelease(CEvent evt) {
		if(!inputEnabled){
			return;
		}
		
		if(lastMouseDownTarget!=evt.currentTarget){
			return;
		}
		
		ReleaseCommonControls(evt.currentTarget as DisplayObject);
		
		GameSounds.Instance.PlayClickSound();
		
		GarageItem item = CurrentSelectedGarageItem();

		if(selectedCategory == ItemsCategories.Vanities){
			VanityItem vanity = item as VanityItem;
			
			GameCore.AddonMsg msg = new GameCore.AddonMsg(vanity.itemConfsetType, vanity.vanityLevel);
			LevelRoot.Instance.BroadcastMessage("EquipAddon", msg);
			offgameSoundsManager.SendMessage("PlayGeneralSound",HotRodOffgameSoundsManager.OffgameSound.Equip);
			
			SetupBtDashboardStatus("unequip");
			if(vanity.itemConfsetType == VehicleInfo.ConfsetType.DASHBOARD)
			{
				SetNewDashboardPath(vanity.vanityLevel);
			}
		}
		else{
			GameCore.AddonMsg msg = new GameCore.AddonMsg(item.itemConfsetType, 1);
			LevelRoot.Instance.BroadcastMessage("EquipAddon", msg);
			SetupBtDashboardStatus("unequip");
			garageVehicleSetupControllerChanged = true;
		}		
	}
	
	/// <summary>
	/// Unequipping sends value 0 for the item's confset. The changed flag is overwritten: true for
	/// vanities and false for every other category.
	/// </summary>
	private void OnUnequipRelease(CEvent evt) {
		if(!inputEnabled){
			return;
		}
		
		if(lastMouseDownTarget!=evt.currentTarget){
			return;
		}
		
		ReleaseCommonControls(evt.currentTarget as DisplayObject);
		
		GameSounds.Instance.PlayClickSound();
		
		GarageItem item = CurrentSelectedGarageItem();
		GameCore.AddonMsg msg = new GameCore.AddonMsg(item.itemConfsetType, 0);
		LevelRoot.Instance.BroadcastMessage("EquipAddon", msg);
		SetupBtDashboardStatus("equip");
		garageVehicleSetupControllerChanged = (selectedCategory == ItemsCategories.Vanities);
	}
	
	/// <summary>
	/// Clicks are ignored while the scroller is being dragged, while its velocity magnitude exceeds
	/// 1000, or within 0.25 s of the last accepted click. For example, an accepted click at 10.0
	/// blocks a click at 10.2 and allows one at 10.3.
	/// </summary>
	private void OnBtGarageNextPrevRelease(CEvent evt) {
		MovieClip target_mc = evt.currentTarget as MovieClip;
		
		float currentTime = TimeManager.Instance.MasterSource.TotalTime;
		if(scrollersBehaviour.IsDragging || lastScrollingCtrl.offsetVelocity.magnitude > 1000f || 
			currentTime < lastNextPrevClickTime+0.25f){
			return;
		}
		lastNextPrevClickTime = currentTime;

		target_mc.gotoAndStop("up");
		switch(target_mc.name)
		{
		case "btPrev":
			// btPrev eases to the snap index one above the selected item's scrollIndex and btNext
			// to the one below. The target is stored per category in lastSnapXByItemCat.
			int nextSnapIndex = (CurrentSelectedGarageItem().scrollIndex+1);
			lastScrollingCtrl.easeToSnapX(nextSnapIndex);
			lastSnapXByItemCat[(int)selectedCategory] = nextSnapIndex;
		break;
			
		case "btNext":
			int prevSnapIndex = (CurrentSelectedGarageItem().scrollIndex-1);
			lastScrollingCtrl.easeToSnapX(prevSnapIndex);
			lastSnapXByItemCat[(int)selectedCategory] = prevSnapIndex;
		break;
		}
	}
	
	/// <summary>
	/// The OK handler closes the garage popup without checking inputEnabled, so it still works
	/// while input is locked.
	/// </summary>
	private void OnBtGaragePopupOkRelease(CEvent evt){
		if(lastMouseDownTarget!=evt.currentTarget){
			return;
		}

		ReleaseCommonControls(evt.currentTarget as DisplayObject);
			
		GameSounds.Instance.PlayClickSound();
		(evt.currentTarget as MovieClip).gotoAndStop("up");
		mcGaragePopup.visible = false;
	}
	
	private void OnShowroomPageEnter(UIController self, float time){
		bool flagIsLocalized = true;
		GameCore gameCore = GameCore.Instance;
		
		// A value of -1 means no tutorial popup is pending; the exec callback acts only on
		// positive values.
		tutorialShowroomTime = -1f;
		ScaleStage(false);
		

		// The showroom clip is created once and reused on later visits; it is re-added to the
		// stage each time.
		if(mcShowroomPage == null){
			mcShowroomPage = new MovieClip(hotRodSwfPath + "mcPageShowroomClass");
		}
		
		// Dividing the screen size by the stage scale gives the layout its size in stage units.
		mcShowroomPage.getMovieClipLayout().localScreenSize = new Vector2(androidScreenWidth/stage.scaleX, androidScreenHeight/stage.scaleY);
		
		stage.addChild(mcShowroomPage);

		vehicleSetupController = GameObject.Find("veh_chassis_rb_PLAYER").GetComponent<VehicleSetupController>();

		// showOnlyPropose is true when the vehicle is locked or selected. It is also true when the
		// vehicle is unlocked, not owned, not selected and has a required episode that the
		// GameCore script call reports as not done. It selects the "Gh" animation labels instead
		// of the "Buy" ones.
		bool showOnlyPropose = vehicleSetupController.vehicleInfo.locked || 
			(!vehicleSetupController.vehicleInfo.locked && !vehicleSetupController.vehicleInfo.owned && !vehicleSetupController.vehicleInfo.selected && vehicleSetupController.vehicleInfo.required_episode.Length!=0 && !(bool)gameCore.ExecuteFunction("#EpisodeDone(\""+vehicleSetupController.vehicleInfo.required_episode+"\")")) ||
			vehicleSetupController.vehicleInfo.selected;

		string endAnimLabel = showOnlyPropose ? "endGh" : "endBuy";
		string bottomStartAnimLabel = showOnlyPropose ? "startGh" : "startBuy";
		offgameSoundsManager.PlayMusicSource(HotRodOffgameSoundsManager.OffgameMusics.ShowroomMusic);
		
		mcShowroomBottomRightAnim = mcShowroomPage.getChildByName<MovieClip>("mcShowroomDxButtonAnim");
		mcShowroomBottomRightAnim.gotoAndStop(1);
		
		
		mcShowroomBottomRightDeliveryAnim = mcShowroomPage.getChildByName<MovieClip>("mcShowroomDxButtonDeliveryAnim");
		mcShowroomBottomRightDeliveryAnim.gotoAndStop(1);
		mcShowroomBottomRightDeliveryAnim.gotoAndPlay("start");
		
		// The frame script stops the clip at "end" and then removes itself, so it runs once per
		// play.
		mcShowroomBottomRightDeliveryAnim.addFrameScript("end", (CEvent str)=>{
			mcShowroomBottomRightDeliveryAnim.gotoAndStop("end");
			mcShowroomBottomRightDeliveryAnim.addFrameScript("end", null);
		});
		mcShowroomCarInteraction = mcShowroomBottomRightAnim.getChildByName<MovieClip>("mcShowroomCarInteraction");
		mcShowroomCarInteraction.gotoAndStop(1);
		(mcShowroomCarInteraction.getChildByName<MovieClip>("mcSelected")).visible = false;
		
		mcShowroomBottomRightAnim.gotoAndPlay(bottomStartAnimLabel);
		// The bottom animation stops once at the label that matches showOnlyPropose.
		mcShowroomBottomRightAnim.addFrameScript(endAnimLabel, (CEvent str)=>{mcShowroomBottomRightAnim.gotoAndStop(endAnimLabel);
			mcShowroomBottomRightAnim.addFrameScript(endAnimLabel, null);});
		

		mcShowroomTopRightButtonAnim = mcShowroomPage.getChildByName<MovieClip>("mcTopRightButtonAnim");
		mcShowroomTopRightButtonAnim.gotoAndPlay("start");
		mcShowroomTopRightButtonAnim.addFrameScript("end", StopMCAnimToEnd);
		mcFullScreenSnapAnim = mcShowroomTopRightButtonAnim.getChildByName<MovieClip>("mcFullScreenSnapAnim");
		mcFullScreenSnapAnim.gotoAndStop("start");

		
		
		mcTopStatusBar = mcShowroomPage.getChildByName<MovieClip>("mcTopStatusBar");
		InitStatusBar(mcTopStatusBar);
			
		InitNorronorLogo(mcShowroomPage);
		
		// The previous back button is disabled before the showroom's own is taken. Only prevPage
		// values 0, 4 and 5 bind a handler here.
		DisableButton(btBack);
		btBack = mcTopStatusBar.parent.getChildByName<MovieClip>("btBack");
		if(prevPage == 0){
			SetupButton(btBack, OnBtBackToStartPage);
		}else if(prevPage == 4){
			SetupButton(btBack, OnBtBackToRewardPage);
		}else if(prevPage == 5){
			SetupButton(btBack, OnBtBackToPubPage);
		}

		InitCarPerformancePanel(mcShowroomPage);

		mcCarName = mcShowroomPage.getChildByName<MovieClip>("mcCarName");
		mcCarName.visible = true;
		tfCarName = mcCarName.getChildByName<TextField>("tfCarName");

		mcPopupUnlock = mcShowroomPage.getChildByName<MovieClip>("mcPopupUnlock");
		mcPopupUnlock.visible = false;
		
		// The centre popup is created once, centred on screen, added to the stage hidden, and
		// given the OK button that matches flagIsLocalized.
		if(mcPopupNegativePubPage==null)
		{
			mcPopupNegativePubPage = new MovieClip(hotRodSwfPath+"mcPopupCenterClass");	
		}
		
		mcPopupNegativePubPage.x = ScreenWidth*0.5f;
		mcPopupNegativePubPage.y = ScreenHeight*0.5f;
		stage.addChild(mcPopupNegativePubPage);
		mcPopupNegativePubPage.visible = false;
		MovieClip flagBtOk = mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupNegativePubPageOk");
		MovieClip webBtOk = mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupNegativePubPageOkWeb");
		flagBtOk.visible = flagIsLocalized;
		webBtOk.visible = !flagIsLocalized;
		mcPopupNegativePubPageOk = flagIsLocalized ? flagBtOk : webBtOk;

		btFullScreen = mcFullScreenSnapAnim.getChildByName<MovieClip>("btFullScreen");
		SetupButton(btFullScreen, OnShowroomBtFullscreenRelease);
		fullscreenMode = false;

		btLeft = mcShowroomPage.getChildByName<MovieClip>("btLeft");
		btRight = mcShowroomPage.getChildByName<MovieClip>("btRight");
		
		SetupButton(btLeft, OnShowroomBtLeftRightRelease);
		SetupButton(btRight, OnShowroomBtLeftRightRelease);
		
		btRight.visible = btLeft.visible = true;
		
		if(!flagIsLocalized){
			ShowHideShowroomCarInfo(false);
			
			btRight.visible = btLeft.visible = false;
			btFullScreen.visible = false;
		}
		
		FillStatusBar();
		
		StartFadeOutFadeIn(0.25f,0.5f);
		
		// Resetting both timers to -1 keeps the exec callback from firing popups left over from an
		// earlier visit.
		accomplishedPopupTime = -1;
		showCarWithDeliveryPopupTimer = -1;
	}
	
	private void OnShowroomPageExec(UIController self, float time){

		UpdateShowTutorialButton();
		
		GameCore gameCore = GameCore.Instance;
		

		// The delivery popup fires on the first frame more than 1 s after the timer was set, then
		// the timer is cleared. For example, a timer set at 20.0 fires on the first frame after
		// 21.0.
		if(showCarWithDeliveryPopupTimer > 0 && time - showCarWithDeliveryPopupTimer > 1f){
			UnlockInput();
			ShowPopupNegativePubPage(NegativePopupType.car_delivery, string.Empty);
			showCarWithDeliveryPopupTimer = -1;
		}
		
		// While a car delivery is pending, the countdown label is rewritten each frame; at zero or
		// below, the code calls CarDeliveryReady and shows the delivered flyer.
		if(vehicleInfoForDelivery != null){
			float remainingTime = vehicleInfoForDelivery.GetCarDeliveryRemainingTime(time);
			tfDeliveryTimeLabel.text = StringUtils.MillisecondsToHours(remainingTime, true);
			
			if(remainingTime <= 0){
				remainingTime = 0;
				CarDeliveryReady();
				CreateFlyier(new Flyier(Flyier.FlyierType.Big, Localizations.Instance.getString("car_delivered"), Flyier.FlyerColors.White, Flyier.FlyerPosition.Center));
			}
		}
		
		// The tutorial popup fires once: the timer is cleared, the tutorial flag is turned off,
		// and both are saved.
		if(tutorialShowroomTime > 0 && time - tutorialShowroomTime > 0){
			
			UnlockInput();
			
			tutorialShowroomTime = -1;
			
			ShowTutorialShowroomPopup();

			gameCore._tutorialShowroom = false;
			gameCore.SaveTutorial();
			gameCore.SavePlayerPrefsStatus();
		}
		
		UpdateFade();
		UpdateFadeOutFadeIn(time);
		
		UpdateDamageIconBlink(time);
		
		UpdateAccomplishedPopup(time);
		
		UpdatePopupRepairRiseAnim();
		UpdatePopupRepairTimeLeft();
		
		// A vehicle change refreshes the performance values, name and condition once, then clears
		// the flag.
		if(vehicleChanged){
			VehicleInfo vehInfo = vehicleSetupController.vehicleInfo;
			
			SetCarParameters(vehicleSetupController);
			
			tfCarName.text = vehInfo.name;
			CheckVehicleCondition();
			vehicleChanged = false;
		}
	}
	
	private void OnShowroomPageExit(UIController self, float time){
		
		// mcPopupRepair is removed along with the page and popup, even though this enter callback
		// does not add it.
		UnlockInput();//We always unlock input when leaving garage. This is done in case the user has exited the app with the garaage locked

		proposalToBuyCar = null;

		stage.removeChild(mcShowroomPage);
		stage.removeChild(mcPopupRepair);
		stage.removeChild(mcPopupNegativePubPage);
		
		ResetFade();
		
		offgameSoundsManager.ResetMusicFade();
		
		GameCore.Instance.OnUnloadResources();
	}
	
	/// <summary>
	/// Each animation plays backwards; the callback runs when the top-right clip reaches "start",
	/// and each one-shot frame script removes itself.
	/// </summary>
	private void OnShowroomPageAnimExit(Action callback){
		
		StartFadeOut(0.45f);
		mcShowroomTopRightButtonAnim.stop();
		mcShowroomBottomRightAnim.stop();
		mcShowroomBottomRightDeliveryAnim.stop();
		
		mcShowroomTopRightButtonAnim.playBackwards();
		mcShowroomTopRightButtonAnim.addFrameScript("start", (CEvent str)=>{mcShowroomTopRightButtonAnim.gotoAndStop("start"); callback(); mcShowroomTopRightButtonAnim.addFrameScript("start", null);});
		
		// The bottom clip rewinds to "startGh" when its current frame is at or below CheatPage,
		// and to "startBuy" otherwise.
		string bottomRightAnimEndLabel =
			(mcShowroomBottomRightAnim.currentFrame <= CheatPage ? "startGh" : "startBuy");
		mcShowroomBottomRightAnim.playBackwards();
		mcShowroomBottomRightAnim.addFrameScript(bottomRightAnimEndLabel, (CEvent str)=>{mcShowroomBottomRightAnim.gotoAndStop(bottomRightAnimEndLabel);
			mcShowroomBottomRightAnim.addFrameScript(bottomRightAnimEndLabel, null);});
		
		mcShowroomBottomRightDeliveryAnim.playBackwards();
		mcShowroomBottomRightDeliveryAnim.addFrameScript("start", (CEvent str)=>{
			mcShowroomBottomRightDeliveryAnim.gotoAndStop("start");
			mcShowroomBottomRightDeliveryAnim.addFrameScript("start", null);
		});
	}
}
