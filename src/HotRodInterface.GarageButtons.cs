/*
 * Drives the garage screen of HotRodInterface. It draws five performance bars that compare a
 * vehicle's current setup with its original one, and it switches the four item-category tabs
 * together with their scrolling lists. It also toggles a fullscreen view by playing the panel
 * animations forwards or backwards, and it spends crowns to finish a pending car or add-on
 * delivery at once. The methods share state through selectedCategory, lastScrollingCtrl,
 * lastSnapXByItemCat, fullscreenMode and addonDescriptionForDelivery. Most handlers return early
 * while inputEnabled is false.
 */
using UnityEngine;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using CodeTitans.JSon;
using Classes;

using DALTETEC.UI;
using DALTETEC.uniSWF;
public partial class HotRodInterface : UIController
{
	/// <summary>
	/// Computes each stat twice, once for the current vehicleInfo and once for vehicleInfoOrig.
	/// Each raw value is remapped with x*(1-b)+b, so 0 becomes the base b and 1 stays 1; for
	/// example, b=0.2 and x=0.5 gives 0.5*0.8+0.2=0.6. Both versions of a stat take their base from
	/// vehicleInfo, so the pair is remapped alike and stays comparable.
	/// </summary>
	void SetCarParameters(VehicleSetupController vsc)
	{
		float statsp1 = vsc.ComputeStrength(vsc.vehicleInfo) * (1f - vsc.vehicleInfo.fakeStrengthBase) + vsc.vehicleInfo.fakeStrengthBase;
        float statsp2 = vsc.ComputeStrength(vsc.vehicleInfoOrig) * (1f - vsc.vehicleInfo.fakeStrengthBase) + vsc.vehicleInfo.fakeStrengthBase;
        float statsg1 = vsc.ComputeGear(vsc.vehicleInfo) * (1f - vsc.vehicleInfo.fakeGearBase) + vsc.vehicleInfo.fakeGearBase;
		float statsg2 = vsc.ComputeGear(vsc.vehicleInfoOrig) * (1f - vsc.vehicleInfo.fakeGearBase) + vsc.vehicleInfo.fakeGearBase;
		float statsc1 = vsc.ComputePower(vsc.vehicleInfo) * (1f - vsc.vehicleInfo.fakePowerBase) + vsc.vehicleInfo.fakePowerBase;
		float statsc2 = vsc.ComputePower(vsc.vehicleInfoOrig) * (1f - vsc.vehicleInfo.fakePowerBase) + vsc.vehicleInfo.fakePowerBase;
		float statsm1 = vsc.ComputeHandling(vsc.vehicleInfo) * (1f - vsc.vehicleInfo.fakeHandlingBase) + vsc.vehicleInfo.fakeHandlingBase;
		float statsm2 = vsc.ComputeHandling(vsc.vehicleInfoOrig) * (1f - vsc.vehicleInfo.fakeHandlingBase) + vsc.vehicleInfo.fakeHandlingBase;
		float statsg3 = vsc.ComputeGrip(vsc.vehicleInfo) * (1f - vsc.vehicleInfo.fakeGripBase) + vsc.vehicleInfo.fakeGripBase;
		float statsg4 = vsc.ComputeGrip(vsc.vehicleInfoOrig) * (1f - vsc.vehicleInfo.fakeGripBase) + vsc.vehicleInfo.fakeGripBase;

		// The ceilings are remapped the same way, but they use the bases of vehicleInfoOrig. They
		// set both the percentage scale for the labels and the length of each bar's grid further
		// down.
		float strengthMax = vsc.vehicleInfoOrig.GetStrengthMax() * (1f - vsc.vehicleInfoOrig.fakeStrengthBase) + vsc.vehicleInfoOrig.fakeStrengthBase;
		float gearMax = vsc.vehicleInfoOrig.GetGearMax() * (1f - vsc.vehicleInfoOrig.fakeGearBase) + vsc.vehicleInfoOrig.fakeGearBase;
		float powerMax = vsc.vehicleInfoOrig.GetPowerMax() * (1f - vsc.vehicleInfoOrig.fakePowerBase) + vsc.vehicleInfoOrig.fakePowerBase;
		float handlingMax = vsc.vehicleInfoOrig.GetHandlingMax() * (1f - vsc.vehicleInfoOrig.fakeHandlingBase) + vsc.vehicleInfoOrig.fakeHandlingBase;
		float gripMax = vsc.vehicleInfoOrig.GetGripMax() * (1f - vsc.vehicleInfoOrig.fakeGripBase) + vsc.vehicleInfoOrig.fakeGripBase;

		// A green bar is shown only when the current value is strictly greater than the original,
		// so a stat that is equal or worse shows no green. The blocks below read this visibility
		// back as their condition, so it must be set first.
		mcStrength.getChildByName<MovieClip>("mcGreenBar").visible = statsp1 > statsp2;
		mcGears.getChildByName<MovieClip>("mcGreenBar").visible = statsg1 > statsg2;
		mcPower.getChildByName<MovieClip>("mcGreenBar").visible = statsc1 > statsc2;
		mcGrip.getChildByName<MovieClip>("mcGreenBar").visible = statsg3 > statsg4;
		mcHandling.getChildByName<MovieClip>("mcGreenBar").visible = statsm1 > statsm2;

		if(!mcStrength.getChildByName<MovieClip>("mcGreenBar").visible)
			mcCarPerformance.getChildByName<TextField>("tfStrengthValue").text = string.Empty;
		else
		{
			// The gain is the remapped difference scaled by the ceiling times 100, then rounded.
			// For example, 0.65 against 0.5 with strengthMax 0.8 gives 0.15*80=12, shown as
			// "+12%".
			int statValueVisual = (int)(Mathf.RoundToInt((statsp1 - statsp2) * (strengthMax * 100f)));
			mcCarPerformance.getChildByName<TextField>("tfStrengthValue").text = "+" + statValueVisual.ToString() + "%";
		}

        if (!mcGears.getChildByName<MovieClip>("mcGreenBar").visible)
            mcCarPerformance.getChildByName<TextField>("tfGearsValue").text = string.Empty;
        else
        {
            // Same formula as for strength, using the gear pair and gearMax.
            int statValueVisual = (int)(Mathf.RoundToInt((statsg1 - statsg2) * (gearMax * 100f)));
            mcCarPerformance.getChildByName<TextField>("tfGearsValue").text = "+" + statValueVisual.ToString() + "%";
        }

        if (!mcPower.getChildByName<MovieClip>("mcGreenBar").visible)
            mcCarPerformance.getChildByName<TextField>("tfPowerValue").text = string.Empty;
        else
        {
            // Same formula, using the power pair and powerMax.
            int statValueVisual = (int)(Mathf.RoundToInt((statsc1 - statsc2) * (powerMax * 100f)));
            mcCarPerformance.getChildByName<TextField>("tfPowerValue").text = "+" + statValueVisual.ToString() + "%";
        }

        if (!mcGrip.getChildByName<MovieClip>("mcGreenBar").visible)
            mcCarPerformance.getChildByName<TextField>("tfGripValue").text = string.Empty;
        else
        {
            // Same formula, using the grip pair and gripMax.
            int statValueVisual = (int)(Mathf.RoundToInt((statsg3 - statsg4) * (gripMax * 100f)));
            mcCarPerformance.getChildByName<TextField>("tfGripValue").text = "+" + statValueVisual.ToString() + "%";
        }

        if (!mcHandling.getChildByName<MovieClip>("mcGreenBar").visible)
            mcCarPerformance.getChildByName<TextField>("tfHandlingValue").text = string.Empty;
        else
        {
            // Same formula, using the handling pair and handlingMax.
            int statValueVisual = (int)(Mathf.RoundToInt((statsm1 - statsm2) * (handlingMax * 100f)));
            mcCarPerformance.getChildByName<TextField>("tfHandlingValue").text = "+" + statValueVisual.ToString() + "%";
        }

		// Places each value label at the right edge of its bar clip. The clip is measured as it
		// stands before the child rescaling below.
		mcCarPerformance.getChildByName<TextField>("tfStrengthValue").x = mcStrength.x + mcStrength.width;
		mcCarPerformance.getChildByName<TextField>("tfGearsValue").x = mcGears.x + mcGears.width;
		mcCarPerformance.getChildByName<TextField>("tfPowerValue").x = mcPower.x + mcPower.width;
		mcCarPerformance.getChildByName<TextField>("tfGripValue").x = mcGrip.x + mcGrip.width;
		mcCarPerformance.getChildByName<TextField>("tfHandlingValue").x = mcHandling.x + mcHandling.width;

		// The end cap's x is the ceiling times this width, truncated to an int, minus one. For
		// example, a max of 0.8 gives 136-1=135.
		float barWD = 170;
		MovieClip gridMC;
		MovieClip mc;
		float alpha;

		gridMC = mcStrength.getChildByName<MovieClip>("mcBarGrid");
		mcStrength.getChildByName<MovieClip>("mcCapEnd").x = (float)((int)(strengthMax * barWD) - 1);
		// The grid is stretched to the ceiling. The variable named alpha only carries the scaleX
		// for the bars: the blue bar shows the original value and the green bar the current one.
		gridMC.scaleX = strengthMax;
		mc = mcStrength.getChildByName<MovieClip>("mcBlueBar");
		alpha = statsp2;
		mc.scaleX = alpha;
		mc = mcStrength.getChildByName<MovieClip>("mcGreenBar");
		alpha = statsp1;
		mc.scaleX = alpha;

		gridMC = mcGears.getChildByName<MovieClip>("mcBarGrid");
		// Same layout as strength: cap position and grid width from gearMax, then the blue and
		// green bars.
		mcGears.getChildByName<MovieClip>("mcCapEnd").x = (float)((int)(gearMax * barWD) - 1);
		gridMC.scaleX = gearMax;
		mc = mcGears.getChildByName<MovieClip>("mcBlueBar");
		alpha = statsg2;
		mc.scaleX = alpha;
		mc = mcGears.getChildByName<MovieClip>("mcGreenBar");
		alpha = statsg1;
		mc.scaleX = alpha;

        // Same layout, using powerMax and the power pair.
        gridMC = mcPower.getChildByName<MovieClip>("mcBarGrid");
        mcPower.getChildByName<MovieClip>("mcCapEnd").x = (float)((int)(powerMax * barWD) - 1);
        gridMC.scaleX = powerMax;
        mc = mcPower.getChildByName<MovieClip>("mcBlueBar");
        alpha = statsc2;
        mc.scaleX = alpha;
        mc = mcPower.getChildByName<MovieClip>("mcGreenBar");
        alpha = statsc1;
        mc.scaleX = alpha;

        // Same layout, using gripMax and the grip pair.
        gridMC = mcGrip.getChildByName<MovieClip>("mcBarGrid");
        mcGrip.getChildByName<MovieClip>("mcCapEnd").x = (float)((int)(gripMax * barWD) - 1);
        gridMC.scaleX = gripMax;
        mc = mcGrip.getChildByName<MovieClip>("mcBlueBar");
        alpha = statsg4;
        mc.scaleX = alpha;
        mc = mcGrip.getChildByName<MovieClip>("mcGreenBar");
        alpha = statsg3;
        mc.scaleX = alpha;

        // Same layout, using handlingMax and the handling pair.
        gridMC = mcHandling.getChildByName<MovieClip>("mcBarGrid");
        mcHandling.getChildByName<MovieClip>("mcCapEnd").x = (float)((int)(handlingMax * barWD) - 1);
		gridMC.scaleX = handlingMax;
        mc = mcHandling.getChildByName<MovieClip>("mcBlueBar");
        alpha = statsm2;
        mc.scaleX = alpha;
        mc = mcHandling.getChildByName<MovieClip>("mcGreenBar");
        alpha = statsm1;
        mc.scaleX = alpha;
	}

	/// <summary>
	/// Level 0 selects the default dashboard and level 1 the skull one; the choice is stored under
	/// "selDash" in EncryptedPlayerPrefs. Any other level leaves both the stored value and
	/// currentDashboardPath unchanged.
	/// </summary>
	void SetNewDashboardPath(int level)
	{
		switch(level)
		{
		case 0:
			EncryptedPlayerPrefs.SetString("selDash", dashboard_default);
			currentDashboardPath = dashboard_default;
			break;
		case 1:
			EncryptedPlayerPrefs.SetString("selDash", dashboard_skull);
			currentDashboardPath = dashboard_skull;
			break;
		}
		
		// Set even when the level matched no case.
		dashboardChanged = true;
	}

	/// <summary>
	/// Resets all four tab buttons to "up" and then puts only the chosen one in "dn", so exactly
	/// one tab looks pressed.
	/// </summary>
	void SelectCategoryButton(ItemsCategories c)
	{
		btAerodynamic.gotoAndStop("up");
		btEngine.gotoAndStop("up");
		btVanities.gotoAndStop("up");
        btConsumable.gotoAndStop("up");
		switch (c)
		{
        	case ItemsCategories.Aerodynamics:
            	btAerodynamic.gotoAndStop("dn");
            	break;
        	case ItemsCategories.Mechanics:
            	btEngine.gotoAndStop("dn");
            	break;
        	case ItemsCategories.Vanities:
            	btVanities.gotoAndStop("dn");
            	break;
			case ItemsCategories.Consumables:
				btConsumable.gotoAndStop("dn");
				break;
		}

        // Indexes scrollingCtrl by the enum's integer value, so the controller order must match
        // the ItemsCategories order. Only the selected controller stays active, and its children
        // are shown while every other controller's children are hidden.
        lastScrollingCtrl = scrollingCtrl[(int)c];
		foreach (DALTETEC.uniSWF.ScrollingController sc in scrollingCtrl)
		{
			sc.active = (sc == lastScrollingCtrl);
			for (int i = 0, num = sc.numChildren; i < num; i++)
				sc.getChildAt<MovieClip>(i).visible = sc.active;
		}
	}

	/// <summary>
	/// Finds which category list holds the released clip. It stores that item's scroll index as the
	/// remembered snap for the category, then eases that category's controller to it.
	/// </summary>
	void OnScrollerItemsBtnsUp(CEvent evt)
	{
		MovieClip btUp = evt.currentTarget as MovieClip;
		ScrollingController sc = null;
		int sx = 0;
		bool found = false;
		for (int i = 0; i < 4; i++)
		{
			foreach(GarageItem gi in garageItemsList[i])
			{
				if(gi.itemMovieClip == btUp)
				{
					found = true;
					sc = scrollingCtrl[i];
					sx = gi.scrollIndex;
					// This break leaves only the inner foreach; the found flag is what stops the
					// outer loop.
					break;
				}
			}

			if(found)
			{
				lastSnapXByItemCat[i] = sx;
				break;
			}
		}

		// Relies on the released clip being one of the garage items in the four lists.
		sc.easeToSnapX(sx);
	}

	void OnGarageBtFullscreenRelease(CEvent evt)
    {
		if (!inputEnabled)
			return;

		// Acts only when the release lands on the same object that received the press.
		if (lastMouseDownTarget != evt.currentTarget)
			return;

		ReleaseCommonControls(evt.currentTarget as DisplayObject);
        GameSounds.Instance.PlayClickSound();

		fullscreenMode = !fullscreenMode;
		
		mcGarageLeftBottomAnim.visible = !fullscreenMode;
		if (fullscreenMode)
		{
			mcGarageRightBottomAnim.visible = false;
			mcGarageRightBottomDeliveryAnim.visible = false;
		}
		else
		{
			// When leaving fullscreen, the delivery panel is shown if an add-on delivery is
			// pending and the normal right panel otherwise, so exactly one of the two is visible.
			mcGarageRightBottomDeliveryAnim.visible = (addonDescriptionForDelivery != null);
			mcGarageRightBottomAnim.visible = !mcGarageRightBottomDeliveryAnim.visible;
		}
		
		mcCarPerformance.visible = !fullscreenMode;
		mcTopStatusBar.visible = !fullscreenMode;

        MovieClip mcFullsCreenAnim = mcRightTopAnim.getChildByName<MovieClip>("mcFullScreenSnapAnim");
		// Leaving fullscreen plays the snap animation backwards from "end". When it reaches
		// "start", the frame script removes itself and rebinds the back button according to
		// prevPage: 0 for the start page, 4 for the reward page, 5 for the pub page. Any other
		// prevPage leaves the button disabled.
		if (!fullscreenMode)
		{
			DisableButton(btBack);
			mcFullsCreenAnim.gotoAndStop("end");
			mcFullsCreenAnim.playBackwards();
			mcFullsCreenAnim.addFrameScript("start", n =>
			{
				mcFullsCreenAnim.gotoAndStop("start");
				mcFullsCreenAnim.addFrameScript("start", null);
				if (prevPage == 0)
					SetupButton(btBack, OnBtBackToStartPage);
                else if (prevPage == 4)
                    SetupButton(btBack, OnBtBackToRewardPage);
				else if (prevPage == 5)
					SetupButton(btBack, OnBtBackToPubPage);
			});

			mcGarageRightBottomAnim.stop();
			mcGarageRightBottomDeliveryAnim.stop();
			mcGarageItemsAnim.visible = true;
			mcGarageLeftBottomAnim.stop();

			// Each panel replays from "start", and StopMCAnimToEnd is attached at its "end" frame.
			mcGarageRightBottomAnim.gotoAndPlay("start");
			mcGarageRightBottomAnim.addFrameScript("end", StopMCAnimToEnd);

			mcGarageRightBottomDeliveryAnim.gotoAndPlay("start");
			mcGarageRightBottomDeliveryAnim.addFrameScript("end", StopMCAnimToEnd);

            mcGarageLeftBottomAnim.gotoAndPlay("start");
            mcGarageLeftBottomAnim.addFrameScript("end", StopMCAnimToEnd);
		}
		else
		{
			// Entering fullscreen plays each panel backwards to "start", and each callback clears
			// itself once it fires.
			mcFullsCreenAnim.gotoAndPlay("start");
			mcFullsCreenAnim.addFrameScript("end", StopMCAnimToEnd);

            DisableButton(btBack);
			mcGarageRightBottomAnim.gotoAndStop("end");
			mcGarageRightBottomAnim.playBackwards();
			mcGarageRightBottomAnim.addFrameScript("start", n => 
			{ 
				mcGarageRightBottomAnim.gotoAndStop("start"); 
				mcGarageRightBottomAnim.addFrameScript("start", null); 
			});

			mcGarageRightBottomDeliveryAnim.gotoAndStop("end");
			mcGarageRightBottomDeliveryAnim.playBackwards();
			mcGarageRightBottomDeliveryAnim.addFrameScript("start", n =>
			{
				mcGarageRightBottomDeliveryAnim.gotoAndStop("start");
				mcGarageRightBottomDeliveryAnim.addFrameScript("start", null);
			});
			
			mcGarageItemsAnim.visible = false;
			mcGarageLeftBottomAnim.gotoAndStop("end");
			mcGarageLeftBottomAnim.playBackwards();
			// The left panel's callback rebinds back to this same handler, so pressing back leaves
			// fullscreen.
			mcGarageLeftBottomAnim.addFrameScript("start", n => { mcGarageLeftBottomAnim.gotoAndStop("start"); mcGarageLeftBottomAnim.addFrameScript("start", null); SetupButton(btBack, OnGarageBtFullscreenRelease); });
		}


		// In fullscreen every scroller is inactive; otherwise only the last selected one is
		// active.
		foreach (ScrollingController sc in scrollingCtrl)
			sc.active = fullscreenMode ? false : (sc == lastScrollingCtrl);
        btFullScreen.visible = !fullscreenMode;
		
        // DontRequireReceiver lets the message go out even when no object under LevelRoot handles
        // "Fullscreen".
        LevelRoot.Instance.BroadcastMessage("Fullscreen", fullscreenMode, SendMessageOptions.DontRequireReceiver);
    }
	
	/// <summary>
	/// The four tab handlers share one shape, and unlike the fullscreen and buy handlers they skip
	/// the lastMouseDownTarget check.
	/// </summary>
	void OnBtAerodynamicRelease(CEvent evt)
	{
		if (!inputEnabled)
			return;

        MovieClip bt = evt.currentTarget as MovieClip;
        bt.gotoAndStop("up");

        offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.ChangeTab);
		garageTabChanged = true;

		ReleaseCommonControls(evt.currentTarget as DisplayObject);

		// Must run before the snapX line below, because it repoints lastScrollingCtrl to the new
		// category's controller.
		SelectCategoryButton(ItemsCategories.Aerodynamics);
		// Saves the outgoing category before it is overwritten.
		previousCategory = selectedCategory;
		selectedCategory = ItemsCategories.Aerodynamics;

		// Restores the scroll position remembered for this category by OnScrollerItemsBtnsUp.
		lastScrollingCtrl.snapX = lastSnapXByItemCat[(int)selectedCategory];
		FillDashboardData(CurrentSelectedGarageItem());
	}
	
	void OnBtEngineRelease(CEvent evt)
	{
		if (!inputEnabled)
			return;

        MovieClip bt = evt.currentTarget as MovieClip;
        bt.gotoAndStop("up");
        offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.ChangeTab);
		garageTabChanged = true;

		ReleaseCommonControls(evt.currentTarget as DisplayObject);

		// Same order as the aerodynamics tab: select the button and controller, record the
		// previous category, then restore its snap.
		SelectCategoryButton(ItemsCategories.Mechanics);
		previousCategory = selectedCategory;
		selectedCategory = ItemsCategories.Mechanics;

		lastScrollingCtrl.snapX = lastSnapXByItemCat[(int)selectedCategory];
		FillDashboardData(CurrentSelectedGarageItem());
	}

	void OnBtConsumableRelease(CEvent evt)
	{
		if (!inputEnabled)
			return;

        MovieClip bt = evt.currentTarget as MovieClip;
        bt.gotoAndStop("up");

        offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.ChangeTab);
		garageTabChanged = true;

		ReleaseCommonControls(evt.currentTarget as DisplayObject);

		SelectCategoryButton(ItemsCategories.Consumables);
		previousCategory = selectedCategory;
		selectedCategory = ItemsCategories.Consumables;

		lastScrollingCtrl.snapX = lastSnapXByItemCat[(int)selectedCategory];
		// Consumables refresh the panel with their own fill method rather than FillDashboardData.
		FillConsumablesDashboardData(CurrentSelectedGarageItem());
	}

	void OnBtVanitiesRelease(CEvent evt)
    {
		if (!inputEnabled)
			return;

        MovieClip bt = evt.currentTarget as MovieClip;
        bt.gotoAndStop("up");
        offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.ChangeTab);
		garageTabChanged = true;

		ReleaseCommonControls(evt.currentTarget as DisplayObject);

		SelectCategoryButton(ItemsCategories.Vanities);
		previousCategory = selectedCategory;
		selectedCategory = ItemsCategories.Vanities;

		lastScrollingCtrl.snapX = lastSnapXByItemCat[(int)selectedCategory];
		// Vanities also use their own dashboard fill.
		FillVanityDashboardData(CurrentSelectedGarageItem());
    }

	/// <summary>
	/// Marks the vehicle as owned in the showroom, completes its delivery, saves it, and then
	/// rechecks its condition.
	/// </summary>
	void CarDeliveryReady()
	{
		GameCore gameCore = GameCore.Instance;
		gameCore.showRoom.SetOwnedVehicle(vehicleSetupController.vehicleInfo.id);
		vehicleSetupController.vehicleInfo.OnCarDeliveryDone();
		vehicleSetupController.vehicleInfo.SavePlayerPrefs();
		CheckVehicleCondition();
	}
	
	/// <summary>
	/// Needs addonDescriptionForDelivery to be set. The add-on is applied to the vehicle found by
	/// the description's vehicleId, which can differ from the one on screen.
	/// </summary>
	void AddonDeliveryReady()
	{
		GameCore gameCore = GameCore.Instance;
		VehicleInfo vehInfo = gameCore.showRoom.GetVehicleInfo(addonDescriptionForDelivery.vehicleId);
		vehInfo.DeliveryDone(addonDescriptionForDelivery.confsetType, addonDescriptionForDelivery.value);
		vehInfo.SavePlayerPrefs();
		
		// save
		gameCore.SavePlayerPrefsStatus();
		
		GameCore.AddonMsg addonMsg = new GameCore.AddonMsg(addonDescriptionForDelivery.confsetType, addonDescriptionForDelivery.value);
		// Tells objects under LevelRoot which confset type and value changed, before the garage
		// page is refilled.
		LevelRoot.Instance.BroadcastMessage("ChangeAddon", addonMsg);
		
		FillGaragePage(CurrentSelectedGarageItem());
	}
	
	void OnBtBuyCarImmediately(CEvent evt)
	{
		if (!inputEnabled)
			return;

		if (lastMouseDownTarget != evt.currentTarget)
			return;

		ReleaseCommonControls(evt.currentTarget as DisplayObject);
        GameSounds.Instance.PlayClickSound();

		GameCore gameCore = GameCore.Instance;
		// The price comes from the showroom for this vehicle id. A balance exactly equal to the
		// price is enough to buy.
		int crowns = gameCore.showRoom.GetImmediatelyDeliveryCarCrowns(vehicleSetupController.vehicleInfo.id);
		if (gameCore.Crowns >= crowns)
		{
			gameCore.SpendCrowns(crowns);
			// Refreshes the status bar after spending so it shows the new crown total.
			FillStatusBar();
			CarDeliveryReady();
			CreateFlyier(new Flyier(Flyier.FlyierType.Big, Localizations.Instance.getString("car_delivered"), Flyier.FlyerColors.White, Flyier.FlyerPosition.Center));

			offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.PurchaseCompleted);
		}
		else
		{
			// With too few crowns, nothing is spent and the shop popup opens on the crowns
			// currency.
			ShowShopPopup(CurrencyType.Crowns, Localizations.Instance.getString("popup_no_crowns"));
		}
	}
	
	void OnBtBuyAddonImmediately(CEvent evt)
	{
		if (!inputEnabled)
			return;

		if (lastMouseDownTarget != evt.currentTarget)
			return;

		ReleaseCommonControls(evt.currentTarget as DisplayObject);
        GameSounds.Instance.PlayClickSound();

		GameCore gameCore = GameCore.Instance;
		// Priced by the pending add-on's vehicle id and value, so addonDescriptionForDelivery must
		// be set.
		int crowns = gameCore.showRoom.GetImmediatelyDeliveryAddonCrowns(addonDescriptionForDelivery.vehicleId, addonDescriptionForDelivery.value);
		if (gameCore.Crowns >= crowns)
		{
			gameCore.SpendCrowns(crowns);
			FillStatusBar();
			AddonDeliveryReady();
			CreateFlyier(new Flyier(Flyier.FlyierType.Big, Localizations.Instance.getString("addon_delivered"), Flyier.FlyerColors.White, Flyier.FlyerPosition.Center));

			offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.PurchaseCompleted);
		}
		else
		{
			// As for cars, a short balance opens the crowns shop and leaves the delivery pending.
			ShowShopPopup(CurrencyType.Crowns, Localizations.Instance.getString("popup_no_crowns"));
		}
	}
}
