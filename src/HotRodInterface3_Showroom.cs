/*
 * Drives the showroom panel for the car held by vehicleSetupController. It reads whether that car
 * is locked, awaiting delivery, owned, buyable or selected, and sets the bottom-right clips and
 * the buy button to match. It then handles the select, buy, left/right browsing and fullscreen
 * buttons. Nearly every release handler first compares lastMouseDownTarget with the event target,
 * so a release only counts on the control that was pressed. Purchases go through GameCore's money,
 * showroom and achievement objects and are saved before FillShowroomData re-reads the player
 * chassis and FillStatusBar refreshes the top bar.
 */
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;

using System;
using System.Collections.Generic;

using UnityEngine;

using DALTETEC.UI;
using DALTETEC.Core;

using Json = CodeTitans.JSon;
using Io = System.IO;

using Classes;



public partial class HotRodInterface : UIController 
{		
	/// <summary>
	/// Exactly one branch of this if/else chain runs, tested in priority order: locked, waiting for
	/// delivery, owned but not selected, neither locked, owned nor selected, then selected. Because
	/// of that order, a car that is both locked and awaiting delivery shows the locked view.
	/// </summary>
	private void CheckVehicleCondition()
	{
		GameCore gameCore = GameCore.Instance;
		
		HideUnlockVehiclePopup();
		
		// Cleared on every call; only the delivery branch sets it again, so after this method it
		// is non-null exactly when the shown car awaits delivery.
		vehicleInfoForDelivery = null;
		
		if (vehicleSetupController.vehicleInfo.locked)
		{						
			// Locked view: the regular animation is parked on its "endGh" frame, the button reads
			// "locked" and still shows the cost, and the selected badge is hidden.
			mcShowroomBottomRightAnim.visible = true;
			mcShowroomBottomRightDeliveryAnim.visible = false;
			
			mcShowroomBottomRightAnim.gotoAndStop("endGh");			
			// The child clip is looked up again after each gotoAndStop and stored in the field,
			// which the fullscreen handler later reads.
			mcShowroomCarInteraction = mcShowroomBottomRightAnim.getChildByName<MovieClip>("mcShowroomCarInteraction");			
			mcShowroomCarInteraction.visible = true;		
			
			MovieClip btBuyCarShowroom = mcShowroomCarInteraction.getChildByName<MovieClip>("btBuyCar");			
			btBuyCarShowroom.visible = true;
			btBuyCarShowroom.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("locked");
			// Unlike the buyable and owned branches, no release handler is attached after
			// disabling here.
			DisableButton(btBuyCarShowroom);	
			btBuyCarShowroom.getChildByName<MovieClip>("mcPriceLabel").getChildByName<TextField>("tfBuyPrice").text = vehicleSetupController.vehicleInfo.cost.ToString();
			
			MovieClip mcSelected = mcShowroomCarInteraction.getChildByName<MovieClip>("mcSelected");				
			mcSelected.visible = false;
		}
		else
		if (vehicleSetupController.vehicleInfo.IsWaitingForCarDelivery())
		{
			// Delivery view swaps to the separate delivery clip, whose button shows the crown
			// price for skipping the wait and the remaining time.
			mcShowroomBottomRightAnim.visible = false;
			mcShowroomBottomRightDeliveryAnim.visible = true;
			
			mcBuyDeliveryButton = mcShowroomBottomRightDeliveryAnim.getChildByName<MovieClip>("mcBuy");		
			tfDeliveryPriceLabel = mcBuyDeliveryButton.getChildByName<MovieClip>("mcPriceLabel").getChildByName<TextField>("tfBuyPrice");
			tfDeliveryPriceLabel.text = gameCore.showRoom.GetImmediatelyDeliveryCarCrowns(vehicleSetupController.vehicleInfo.id).ToString();
			mcBuyDeliveryButton.getChildByName<TextField>("tfGetItNowLabel").text = Localizations.Instance.getString("to_get_it_now");
			
			tfDeliveryTimeLabel = mcBuyDeliveryButton.getChildByName<TextField>("tfTime");
			// Remaining time is measured against the master time source's TotalTime and formatted
			// by MillisecondsToHours.
			tfDeliveryTimeLabel.text = StringUtils.MillisecondsToHours(vehicleSetupController.vehicleInfo.GetCarDeliveryRemainingTime(TimeManager.Instance.MasterSource.TotalTime), true);
			
			SetupButton(mcBuyDeliveryButton, OnBtBuyCarImmediately);			
			SetShadowScale(mcBuyDeliveryButton);
			
			vehicleInfoForDelivery = vehicleSetupController.vehicleInfo;
		}
		else
		if (vehicleSetupController.vehicleInfo.owned &&	!vehicleSetupController.vehicleInfo.selected)
		{
			// Owned-but-not-current view: the same buy button is reused as a "select" button, with
			// the price text blanked and the coin icon and its shadow hidden.
			mcShowroomBottomRightAnim.visible = true;
			mcShowroomBottomRightDeliveryAnim.visible = false;
			
			mcShowroomBottomRightAnim.gotoAndStop("endBuy");			
			mcShowroomCarInteraction = mcShowroomBottomRightAnim.getChildByName<MovieClip>("mcShowroomCarInteraction");			
			mcShowroomCarInteraction.visible = true;		
			
			MovieClip btBuyCarShowroom = mcShowroomCarInteraction.getChildByName<MovieClip>("btBuyCar");			
			btBuyCarShowroom.visible = true;
			
			btBuyCarShowroom.getChildByName<MovieClip>("mcPriceLabel").getChildByName<TextField>("tfBuyPrice").text = string.Empty;
			btBuyCarShowroom.getChildByName<MovieClip>("mcCashIco").visible = false;
			btBuyCarShowroom.getChildByName<MovieClip>("mcCoinShadow").visible = false;	
			
			btBuyCarShowroom.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("select");
			// Disabled before being rebound, the same disable-then-setup order this file uses
			// whenever a button gets a new handler.
			DisableButton(btBuyCarShowroom);
			SetupBuyButton(btBuyCarShowroom, OnShowroomSelectCarRelease);
			SetShadowScale(btBuyCarShowroom);
		}
		else
		if (!vehicleSetupController.vehicleInfo.locked && !vehicleSetupController.vehicleInfo.owned && !vehicleSetupController.vehicleInfo.selected)	
		{
			// Buyable only when the car has no required episode, or the scripted check passes;
			// otherwise it falls back to the locked look.
			mcShowroomBottomRightAnim.visible = true;
			mcShowroomBottomRightDeliveryAnim.visible = false;
			
			mcShowroomCarInteraction.visible = true;
			
			// The check is built as a script call string, e.g. required_episode "ep3" gives
			// #EpisodeDone("ep3"), and run through GameCore.ExecuteFunction.
			if (vehicleSetupController.vehicleInfo.required_episode.Length == 0 ||
				GameCore.Instance.ExecuteFunction("#EpisodeDone(\"" + vehicleSetupController.vehicleInfo.required_episode + "\")"))
			{				
				mcShowroomBottomRightAnim.gotoAndStop("endBuy");
				mcShowroomCarInteraction = mcShowroomBottomRightAnim.getChildByName<MovieClip>("mcShowroomCarInteraction");			
				mcShowroomCarInteraction.visible = true;		
				
				MovieClip btBuyCarShowroom = mcShowroomCarInteraction.getChildByName<MovieClip>("btBuyCar");			
				btBuyCarShowroom.visible = true;
				
				// Coin icon and shadow are turned back on because the owned branch hides them on
				// this same button.
				btBuyCarShowroom.getChildByName<MovieClip>("mcCashIco").visible = true;
				btBuyCarShowroom.getChildByName<MovieClip>("mcCoinShadow").visible = true;	
				
				btBuyCarShowroom.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("buy_car");
				btBuyCarShowroom.getChildByName<MovieClip>("mcPriceLabel").getChildByName<TextField>("tfBuyPrice").text = vehicleSetupController.vehicleInfo.cost.ToString();
				DisableButton(btBuyCarShowroom);
				SetupBuyButton(btBuyCarShowroom, OnShowroomBuyCarRelease);
				SetShadowScale(btBuyCarShowroom);
			}
			else
			{
				// Same locked presentation as the first branch, used when the episode requirement
				// is not yet met.
				mcShowroomBottomRightAnim.gotoAndStop("endGh");			
				mcShowroomCarInteraction = mcShowroomBottomRightAnim.getChildByName<MovieClip>("mcShowroomCarInteraction");			
				mcShowroomCarInteraction.visible = true;		
				
				MovieClip btBuyCarShowroom = mcShowroomCarInteraction.getChildByName<MovieClip>("btBuyCar");			
				btBuyCarShowroom.visible = true;
				btBuyCarShowroom.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("locked");
				DisableButton(btBuyCarShowroom);	
				btBuyCarShowroom.getChildByName<MovieClip>("mcPriceLabel").getChildByName<TextField>("tfBuyPrice").text = vehicleSetupController.vehicleInfo.cost.ToString();
				
				MovieClip mcSelected = mcShowroomCarInteraction.getChildByName<MovieClip>("mcSelected");				
				mcSelected.visible = false;
			}
		}
		else			
		if (vehicleSetupController.vehicleInfo.selected)
		{																	
			// Selected view hides the buy button entirely and shows the "selected" badge instead.
			mcShowroomBottomRightAnim.visible = true;
			mcShowroomBottomRightDeliveryAnim.visible = false;
			
			mcShowroomBottomRightAnim.gotoAndStop("endGh");			
			mcShowroomCarInteraction = mcShowroomBottomRightAnim.getChildByName<MovieClip>("mcShowroomCarInteraction");			
			mcShowroomCarInteraction.visible = true;					
			
			MovieClip btBuyCarShowroom = mcShowroomCarInteraction.getChildByName<MovieClip>("btBuyCar");			
			btBuyCarShowroom.visible = false;
			
			MovieClip mcSelected = mcShowroomCarInteraction.getChildByName<MovieClip>("mcSelected");				
			mcSelected.visible = true;		
			mcSelected.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("selected");
		}	
	}
	
	
	/// <summary>
	/// Shows or hides the interaction clip, car name, performance panel and delivery clip together.
	/// Browsing calls it with false, and FillShowroomData calls it with true once the new car is
	/// known.
	/// </summary>
	private void ShowHideShowroomCarInfo(bool _visible)
	{
		bool hasToShow = true;
		if (hasToShow == false)
		{
			_visible = false;
		}
		mcShowroomCarInteraction.visible = _visible;		
		mcCarName.visible = _visible;
		mcCarPerformance.visible = _visible;		
		mcShowroomBottomRightDeliveryAnim.visible = _visible;
	}
	
	/// <summary>
	/// Finds the player chassis by object name on every call, so it picks up whichever car is
	/// currently spawned. If no object has that name, Find returns null and the GetComponent call
	/// throws.
	/// </summary>
	public void FillShowroomData()
	{		
		vehicleChanged = true;
		vehicleSetupController = GameObject.Find("veh_chassis_rb_PLAYER").GetComponent<VehicleSetupController>();
		
		ShowHideShowroomCarInfo(true);
	}
	
	private void OnShowroomSelectCarRelease(CEvent evt)
	{
		if (lastMouseDownTarget != evt.currentTarget)
			return;
		
		// Runs before the inputEnabled check, so it happens even when input is disabled.
		ReleaseCommonControls(evt.currentTarget as DisplayObject);
		
		if (!inputEnabled)
			return;
		
		GameSounds.Instance.PlayClickSound();
		
		GameCore core = GameCore.Instance;
		
		// Makes the viewed car the current one, then rebuilds the panel so CheckVehicleCondition
		// can switch to the selected view.
		core.showRoom.ChangeVehicle(vehicleSetupController.vehicleInfo.id);
		
		FillShowroomData();		
	    FillStatusBar();
	}
	
	private void OnShowroomBuyCarRelease(CEvent evt)
	{
		if (lastMouseDownTarget != evt.currentTarget)
			return;
		
		ReleaseCommonControls(evt.currentTarget as DisplayObject);
		
		if (!inputEnabled)
			return;
		
		GameCore core = GameCore.Instance;
		
		// The cost is floored before comparing and spending, e.g. a cost of 1500.9 needs and
		// spends 1500.
		int carCost = Mathf.FloorToInt(vehicleSetupController.vehicleInfo.cost);
		
		if (core.Money < carCost)
		{
			GameSounds.Instance.PlayClickSound();
			// With too little money nothing is bought, but the saves and refresh at the end of the
			// method still run.
			ShowShopPopup(CurrencyType.Coins, Localizations.Instance.getString("popup_no_money"));
		}
		else
		{
			core.SpendMoney(carCost);
			GameSounds.Instance.PlayCashSound();
			
			// A negative deliveryTime hands the car over at once: it is marked owned and made
			// current. Zero or more goes through BuyCarWithDeliveryTime, which leaves the car in
			// the waiting-for-delivery state shown by CheckVehicleCondition.
			if (vehicleSetupController.vehicleInfo.deliveryTime < 0)
			{
				core.showRoom.SetOwnedVehicle(vehicleSetupController.vehicleInfo.id);						
				core.showRoom.ChangeVehicle(vehicleSetupController.vehicleInfo.id);
				
				// Buying "jaguar" sets locked on the shared VehicleInfo for "bender".
				if (vehicleSetupController.vehicleInfo.id.Equals("jaguar"))
				{
					VehicleInfo benderCar = core.showRoom.GetVehicleInfo("bender");
					benderCar.locked = true;
				}
			}
			else
			{
				vehicleSetupController.vehicleInfo.BuyCarWithDeliveryTime();
			}
			
			// Fired for both immediate and delivery purchases.
			core.achievements.AchievementEvent(Achievements.AchievementType.BOUGHT_CAR);
			
			// While the current proposal's id is "M2", a purchase resets the "bender" car's wing
			// and engine levels to 0 and saves that car straight away.
			if (core.proposalManager.GetProposalById(core.proposalManager.GetProposalId()).id.Equals("M2"))
			{
				VehicleInfo v = core.showRoom.GetVehicleInfo("bender");
				v._wingsLevel = 0;
				v._engineLevel = 0;
				v.SavePlayerPrefs();
			}
			
			string priceText =
				Localizations.Instance.getString("bought_title") + " " + vehicleSetupController.vehicleInfo.name;
			
			// Title and message both use the same localized string; priceText carries
			// "bought_title" plus the car name.
			string newCarBoughtText = Localizations.Instance.getString("share_new_car_android");
			
			string titleText = newCarBoughtText;
			string messageText = newCarBoughtText;
			
			ShowSharePopup(SharePopupType.CarBought, priceText, titleText, messageText);

		
			// Delivered by Unity SendMessage, so the receiving method is found by name at run
			// time.
			offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.PurchaseCompleted);
		}		
		
		// Saved on both the bought and the not-enough-money paths.
		core.SavePlayerPrefsStatus();
		core.showRoom.SavePlayerPrefs();
		
		FillShowroomData();
	    FillStatusBar();
	}
	
	/// <summary>
	/// Scans the pending car-buying proposal's requirement strings. For each whose function name is
	/// BoughtCar, it compares the first parameter, lower-cased (e.g. "Jaguar" becomes "jaguar"),
	/// with the shown car's id. OnProposalDoneWithBuyCar runs once per matching requirement, so two
	/// matching entries call it twice.
	/// </summary>
	private void CheckBoughtCar()
	{
		if (proposalToBuyCar != null)
		{
		    GameCore core = GameCore.Instance;
			
			List<string> requirements = proposalToBuyCar.requirements;
		    for (int j = 0; j < requirements.Count; j++)    
		    {
				string funcName = core.GetFunctionName(requirements[j]);
				
				if (funcName.Equals("BoughtCar"))
				{
					string carId = core.GetFunctionParams(proposalToBuyCar.requirements[j])[0].ToLower();
			
					if (carId.Equals(vehicleSetupController.vehicleInfo.id))
					{
						OnProposalDoneWithBuyCar();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Arrow release: resets the arrow to its "up" frame, broadcasts a step to the level, and hides
	/// the car info until FillShowroomData shows it again.
	/// </summary>
	private void OnShowroomBtLeftRightRelease(CEvent evt)
	{		
		if (lastMouseDownTarget != evt.currentTarget)
			return;
		
		MovieClip mcParent = evt.currentTarget as MovieClip;
		mcParent.gotoAndStop("up");
		
		HideUnlockVehiclePopup();
		
		// Only the clip named "btLeft" steps back (-1); any other clip bound here steps forward
		// (+1).
		int direction = mcParent.name.Equals("btLeft") ? -1 : 1;
		
		LevelRoot.Instance.BroadcastMessage("ChangeVehicle", direction);
		
		ShowHideShowroomCarInfo(false);
		
		offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.ChangeCar);
	}		

	/// <summary>
	/// Public hook that disables both arrows while a change is in progress; nothing happens if the
	/// arrows have not been fetched yet.
	/// </summary>
	public void OnChangeVehicleEnter()
	{		
		if (btLeft != null)
		{
			DisableButton(btLeft);
			DisableButton(btRight);
		}
	}
	
	public void OnChangeVehicleExit()
	{
		if (btLeft != null)
		{
			// Rebinds both arrows to the browsing handler once the change finishes.
			SetupButton(btLeft, OnShowroomBtLeftRightRelease);
			SetupButton(btRight, OnShowroomBtLeftRightRelease);
		}
		
		GameCore.Instance.OnUnloadResources();
	}
	
	/// <summary>
	/// Unlike the other handlers, this one has no lastMouseDownTarget check; it only resets the
	/// controls and plays the click.
	/// </summary>
	private void OnShowRoomBtBuyCarRelease(CEvent evt)
	{			
		ReleaseCommonControls(evt.currentTarget as DisplayObject);
		
		GameSounds.Instance.PlayClickSound();
	}	

	private void OnShowroomBtFullscreenRelease(CEvent evt)
	{
		if (lastMouseDownTarget != evt.currentTarget)
			return;
	
		GameSounds.Instance.PlayClickSound();
		
		// These clips are toggled rather than set, so they stay in step with fullscreenMode only
		// if they start visible outside fullscreen.
		fullscreenMode = !fullscreenMode;
		
		mcTopStatusBar.visible = !mcTopStatusBar.visible;
		mcCarName.visible = !mcCarName.visible;
		mcCarPerformance.visible = !mcCarPerformance.visible;
		btRight.visible = !btRight.visible;
		btLeft.visible = !btLeft.visible;			
		
		bool hasToHide = true;
		if (hasToHide == false)
		{
			btLeft.visible = btRight.visible = false;
		}
		
		// Leaving fullscreen: the panel is rebuilt and the snap clip plays backwards from "end".
		// The back button stays disabled until the reverse reaches "start".
		if (fullscreenMode == false) // snap out of fullscreen
		{
			mcShowroomCarInteraction.visible = true;
			
			CheckVehicleCondition();
			
			// Disabled here so back cannot be pressed mid-animation; the frame script below
			// rebinds it.
			DisableButton(btBack);
			
			mcShowroomBottomRightDeliveryAnim.visible = vehicleSetupController.vehicleInfo.IsWaitingForCarDelivery();
			
			mcFullScreenSnapAnim.gotoAndStop("end");			
			mcFullScreenSnapAnim.playBackwards();
			
			mcFullScreenSnapAnim.addFrameScript("start", delegate(CEvent n)
			{	
				mcFullScreenSnapAnim.gotoAndStop("start");
				// Clearing the frame script makes this callback run once per snap-out.
				mcFullScreenSnapAnim.addFrameScript("start", null);
				
				// The back target follows prevPage: 0 returns to the start page, 4 to the reward
				// page, 5 to the pub page. Any other value leaves back unbound.
				if (prevPage == 0)
				{
					SetupButton(btBack, OnBtBackToStartPage);
				}
				else if (prevPage == 4)
				{
					SetupButton(btBack, OnBtBackToRewardPage);	
				}
				else if (prevPage == 5)
				{
					SetupButton(btBack, OnBtBackToPubPage);
				}
		    });
			
			MovieClip btBuyCarShowroom = mcShowroomCarInteraction.getChildByName<MovieClip>("btBuyCar");	
			// When the buy button is visible, the interaction clip replays from "start" and
			// StopMCAnimToEnd is attached to its "end" frame.
			if (btBuyCarShowroom.visible)
			{
				mcShowroomCarInteraction.stop();
				mcShowroomCarInteraction.gotoAndPlay("start");
				mcShowroomCarInteraction.addFrameScript("end", StopMCAnimToEnd);
			}
			
			// Called again after the interaction clip is restarted, so the button state is rebuilt
			// once the frames have changed.
			CheckVehicleCondition();
		}
		else	// snap to fullscreen
		{		
			// Entering fullscreen hides the panels, plays the snap clip forward, and points back
			// at this same handler, so back leaves fullscreen.
			mcShowroomBottomRightDeliveryAnim.visible = false;
			mcShowroomCarInteraction.visible = false;
			
			mcFullScreenSnapAnim.stop();
			mcFullScreenSnapAnim.gotoAndPlay("start");
			mcFullScreenSnapAnim.addFrameScript("end", StopMCAnimToEnd);
		    
			DisableButton(btBack);
			SetupButton(btBack, OnShowroomBtFullscreenRelease);
			
			MovieClip btBuyCarShowroom = mcShowroomCarInteraction.getChildByName<MovieClip>("btBuyCar");	
			if (btBuyCarShowroom.visible)
			{								
				// The interaction clip runs backwards from "end" and parks on "start", with a
				// frame script that removes itself.
				mcShowroomCarInteraction.gotoAndStop("end");		    
				mcShowroomCarInteraction.playBackwards();
				mcShowroomCarInteraction.addFrameScript("start", 
				delegate(CEvent n)
				{	
					mcShowroomCarInteraction.gotoAndStop("start");		    
					mcShowroomCarInteraction.addFrameScript("start", null);
			    });		
			}
		}
		
		// DontRequireReceiver avoids an error when nothing in the level handles "Fullscreen".
		LevelRoot.Instance.BroadcastMessage("Fullscreen", fullscreenMode, SendMessageOptions.DontRequireReceiver);
	}
}
