/*
 * Shared UI handling for the HotRodInterface state machine. It covers a cheat page built from one
 * reusable movie clip, queries on stage size, a layout refresh, per-page redraws when vehicle
 * energy changes, and navigation buttons that play the current page's exit animation before
 * running a callback. Gameplay and cheat buttons use a press/release scheme: a MOUSE_DOWN or enter
 * handler adds a MOUSE_UP listener to OnBtnsClick, which acts on the clip name and switches the
 * clip back to waiting for MOUSE_DOWN. The gas, brake, nitro and gear flags are set and cleared by
 * these handlers and by the Force methods. Most release handlers return early when inputEnabled is
 * false or when the released clip is not lastMouseDownTarget.
 */
using UnityEngine;
using pumpkin.events;
using pumpkin.display;
using pumpkin.text;
using Classes;
using DALTETEC.Norronor;

public partial class HotRodInterface : DALTETEC.UI.UIController
{
	void OnCheatPageEnter(DALTETEC.UI.UIController self, float time)
	{
		// The overlay camera name is set before the stage is read from the overlay behaviour's
		// instance.
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
		stage = MovieClipOverlayCameraBehaviour.instance.stage;
		
		// The cheat clip is built once and then reused. OnCheatPageExit removes it from the stage
		// but keeps the reference, so a later entry only adds it back.
		if(mcCheatClass == null)
		{	
			mcCheatClass = new pumpkin.display.MovieClip(hotRodSwfPath + "mcCheatClass");
		}
		stage.addChild(mcCheatClass);
		
		// These instance names must match the case labels in OnBtnsClick. Renaming a button in the
		// asset means changing both places.
		MovieClip btRace = mcCheatClass.getChildByName<MovieClip>("btCheatRace");
		SetupButton(btRace);
		MovieClip btRamp = mcCheatClass.getChildByName<MovieClip>("btCheatRamp");
		SetupButton(btRamp);
		MovieClip btTimeAttack = mcCheatClass.getChildByName<MovieClip>("btCheatTimeattack");
		SetupButton(btTimeAttack);
		MovieClip btSlalom = mcCheatClass.getChildByName<MovieClip>("btCheatSlalom");
		SetupButton(btSlalom);
		MovieClip btBrake = mcCheatClass.getChildByName<MovieClip>("btCheatBrake");
		SetupButton(btBrake);
		MovieClip btBurnout = mcCheatClass.getChildByName<MovieClip>("btCheatBurnout");
		SetupButton(btBurnout);
		MovieClip btBonus = mcCheatClass.getChildByName<MovieClip>("btCheatBonus");
		SetupButton(btBonus);
		MovieClip btHaybale = mcCheatClass.getChildByName<MovieClip>("btCheatHaybale");
		SetupButton(btHaybale);
		MovieClip btFireRamps = mcCheatClass.getChildByName<MovieClip>("btCheatFireramp");
		SetupButton(btFireRamps);
		MovieClip btTwoWheels = mcCheatClass.getChildByName<MovieClip>("btCheatTwoWheels");
		SetupButton(btTwoWheels);
		MovieClip btGarage = mcCheatClass.getChildByName<MovieClip>("btCheatGarage");
		SetupButton(btGarage);
		MovieClip btShowroom = mcCheatClass.getChildByName<MovieClip>("btCheatShowroom");
		SetupButton(btShowroom);
		MovieClip btHome = mcCheatClass.getChildByName<MovieClip>("btCheatHome");
		SetupButton(btHome);
		MovieClip btMoney = mcCheatClass.getChildByName<MovieClip>("btCheatMoney");
		SetupButton(btMoney);
		MovieClip btCrowns = mcCheatClass.getChildByName<MovieClip>("btCheatCrowns"); 
		SetupButton(btCrowns);
		MovieClip btReset = mcCheatClass.getChildByName<MovieClip>("btCheatReset");
		SetupButton(btReset);

		// Starts the fade-out/fade-in that OnCheatPageExec advances every frame with its time
		// argument.
		StartFadeOutFadeIn(0.25f, 0.5f);
	}

	void OnCheatPageExec(DALTETEC.UI.UIController self, float time)
	{
		// UpdateFade runs before UpdateFadeOutFadeIn on every frame the cheat page is active.
		UpdateFade();
		UpdateFadeOutFadeIn(time);
	}
	
	void OnCheatPageExit(DALTETEC.UI.UIController self, float time)
	{
		stage.removeChild(mcCheatClass);
		// ResetFade runs on exit, so the next page does not inherit the cheat page's fade in
		// progress.
		ResetFade();
	}

	/// <summary>
	/// Clears both gear requests, which are set on release in OnBtnsClick and by ForceChangeGear.
	/// </summary>
	public void shiftBtn()
	{
		gearUp = false;
		gearDown = false;
	}
	
	private void onPauseRelease()
	{
		base.State = PausePage;
	}
	
	public void OnPause()
	{
		PauseFlyiers();
		// The sound manager is reached by method name through SendMessage. It is passed the
		// EnergyBar sound to stop while the game is paused.
		offgameSoundsManager.SendMessage("StopGeneralSound", HotRodOffgameSoundsManager.OffgameSound.EnergyBar);
	}

	/// <summary>
	/// This getter and the three after it each pack one pair of stage values into a Vector2, with x
	/// horizontal and y vertical: content size, stage size, screen size and scale.
	/// </summary>
	public Vector2 GetStageSize()
	{
		return new Vector2(this.stage.width, this.stage.height);
	}

	public Vector2 GetStage_StageSize()
	{
		return new Vector2(this.stage.stageWidth, this.stage.stageHeight);
	}

	public Vector2 GetStageScreenSize()
	{
		return new Vector2(this.stage.screenWidth, this.stage.screenHeight);
	}

	public Vector2 GetStageScale()
	{
		return new Vector2(this.stage.scaleX, this.stage.scaleY);
	}

	public void RefreshAndroidLayouts()
	{
		// Walks every child on the stage. Children that getChildAt<MovieClip> returns as null are
		// skipped.
		for(int i = 0; i < stage.numChildren; i++)
		{
			MovieClip child = stage.getChildAt<MovieClip>(i);
			if(child != null)
			{
				// The clip is sent to frame -1 and then back to its saved frame, so the frame is
				// set again instead of being left as it is.
				int frame = child.currentFrame;
				child.currentFrame = -1;
				child.currentFrame = frame;
				
				if(child.getMovieClipLayout() != null)
				{
					// Layout size is the Android screen size divided by the stage scale. For
					// example, a width of 1280 at scaleX 2 gives a local width of 640.
					child.getMovieClipLayout().localScreenSize = new Vector2(androidScreenWidth/stage.scaleX, androidScreenHeight/stage.scaleY);
				}
				// LAYOUT_GUI is dispatched to each child even when it has no layout object.
				child.dispatchEvent(new CEvent(LayoutGUIEvent.LAYOUT_GUI));
			}
		}
	}

	public void OnResume()
	{
		UnpauseFlyiers();
		HotRodInAppManager.Instance.AndroidOnApplicationResumed();
	}

	/// <summary>
	/// Moves a wrapped text field up by 30 from its base. For example, a base of 100, a single-line
	/// height of 40 and a text height of 60 give y = 70; a height of 40 or less keeps y = 100.
	/// </summary>
	private void CheckDoubleLinePosition(TextField textField, float singleLineHeight, float basePosition)
	{
		if(textField.height > singleLineHeight)
		{
			textField.y = basePosition - 30f;
		}
		else
		{
			textField.y = basePosition;
		}
	}

	/// <summary>
	/// Redraws whatever the current page shows after a vehicle's energy rises. On the garage page,
	/// the consumables dashboard is refilled only when the changed vehicle is the one being set up
	/// and the selected item is a FIX confset.
	/// </summary>
	public void OnIncreaseVehicleEnergy(string vehicleId)
	{
		if(base.State == StartPage)
		{
			FillStatusBar();
		}
		else if(
			base.State == GaragePage)
		{
			FillStatusBar();
			
			if(vehicleId == vehicleSetupController.vehicleId)
			{
				GarageItem garageItem = CurrentSelectedGarageItem();
				if(garageItem.itemConfsetType == VehicleInfo.ConfsetType.FIX)
				{
					FillConsumablesDashboardData(garageItem);
				}
			}
		}	
		else if(base.State == ShowroomPage || base.State == RewardPage)
		{
			FillStatusBar();
		}
		else if(base.State == PubPage)
		{
			// On the pub page, a repair proposal that is now satisfied sends the player to the map
			// scene instead of redrawing the page.
			ProposalManager proposalManager = GameCore.Instance.proposalManager;
			bool isSatisfied = proposalManager.CheckRepairProposalSatisfaction();
			if(isSatisfied)
			{
				GameCore.Instance.LoadMapScene();
			}
			else
			{
				// Reads the first prize of the current proposal, so that proposal needs at least
				// one prize.
				if(proposalManager.GetProposalById(proposalManager.GetProposalId()).proposalPrizes[0].confsetType == VehicleInfo.ConfsetType.FIX)
				{
					FillPubPage();
				}
				else
				{
					FillStatusBar();
				}
			}
		}
		// Runs for every state, including those that match no branch above. The repair clip scale
		// is the selected vehicle's energy divided by 100 and clamped to 0..1. For example, energy
		// 75 gives 0.75 and energy 130 gives 1.
		repairing = mcPopupRepair.visible;
		repairMaxTemp = GameCore.Instance.showRoom.selectedVehicle._energy * 0.01f;
		UpdateRepairClipScale(Mathf.Clamp01(repairMaxTemp));
	}
	
	private void OnStartPageBtNewsRelease(CEvent evt)
	{
		// A release counts only on the clip that received the press. This handler has no
		// inputEnabled check.
		if(lastMouseDownTarget != evt.currentTarget)
			return;
		
		ReleaseCommonControls((DisplayObject) evt.currentTarget);

		GameSounds.Instance.PlayClickSound();
		MCUtilsBindings.ShowBoard();
	}
	
	public void onNewsUpdated()
	{
		// Acts only while the start page is shown and btNews exists. The label is set again in
		// both branches.
		if(base.State == StartPage && btNews != null)
		{
			if(newsIntegration.newsTotal > 0)
			{
				SetupButton(btNews, OnStartPageBtNewsRelease);
				btNews.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btNews");
			}
			else
			{
				// With no news, every mouse listener is stripped and the button is parked on its
				// "gh" frame, so it no longer responds.
				btNews.removeAllEventListeners(MouseEvent.CLICK);
				btNews.removeAllEventListeners(MouseEvent.MOUSE_UP);
				btNews.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
				btNews.removeAllEventListeners(MouseEvent.MOUSE_ENTER);
				btNews.removeAllEventListeners(MouseEvent.MOUSE_LEAVE);
				btNews.gotoAndStop("gh");
				btNews.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btNews");
			}
			
			MovieClip badge = btNews.getChildByName<MovieClip>("mcBadge");
			if(badge != null)
			{
				if(newsIntegration.newsUnread > 0)
				{
					// The badge frame is the unread count plus 1, clamped to 2..21. For example, 3
					// unread shows frame 4 and 25 unread shows frame 21.
					badge.gotoAndStop(Mathf.Clamp(newsIntegration.newsUnread + 1, 2, 21));
				}
				else
				{
					badge.gotoAndStop("invisible");
				}
			}
		}
	}

	private void OnBtBackToStartPage(CEvent evt)
	{
		if(!inputEnabled)
			return;
		
		GameSounds.Instance.PlayClickSound();
		
		// The return runs as a callback, so it happens only after the page's exit animation
		// finishes. The options page has no exit animation here and calls it at once. Any other
		// state only plays the click.
		System.Action callback = delegate() {
			GameCore.Instance.ReturnToStartPage(false);
		};

		if(base.State == PubPage)
		{
			OnPubPageAnimExit(callback, true);
		}
		else if(base.State == GaragePage)
		{
			OnGaragePageAnimExit(callback);
		}
		else if(base.State == ShowroomPage)
		{
			OnShowroomPageAnimExit(callback);
		}
		else if(base.State == OptionsPage)
		{
			callback();
		}
		else if(base.State == FinalRewardPage)
		{
			OnFinalRewardPageAnimExit(callback);
		}
	}

	private void OnBtBackToPubPage(CEvent evt)
	{
		if(!inputEnabled)
			return;
		
		GameSounds.Instance.PlayClickSound();

		// Only the garage and showroom pages lead back to the map scene. From other states this
		// handler only plays the click sound.
		System.Action callback = delegate() {
			GameCore.Instance.LoadMapScene();
		};

		if(base.State == GaragePage)
		{
			OnGaragePageAnimExit(callback);
		}
		else if(base.State == ShowroomPage)
		{
			OnShowroomPageAnimExit(callback);
		}
	}

	private void OnBtBackToRewardPage(CEvent evt)
	{
		if(!inputEnabled)
			return;
		
		GameSounds.Instance.PlayClickSound();
		
		// The state returns to RewardPage after the garage or showroom exit animation. Other
		// states only play the click.
		System.Action callback = delegate() {
			base.State = RewardPage;
		};

		if(base.State == GaragePage)
		{
			OnGaragePageAnimExit(callback);
		}
		else if(base.State == ShowroomPage)
		{
			OnShowroomPageAnimExit(callback);
		}
	}

	private void OnBtMenuRelease(CEvent evt)
	{
		if(!inputEnabled)
			return;
		
		if(lastMouseDownTarget != evt.currentTarget)
			return;
		
		ReleaseCommonControls((DisplayObject) evt.currentTarget);

		GameSounds.Instance.PlayClickSound();
		// Toggles the dropdown. On the pub page with more than one proposal, btLeft is hidden on
		// every toggle and is not restored here. On the showroom page, btLeft is always the
		// inverse of the menu's visibility.
		mcDropdownMenu.visible = !mcDropdownMenu.visible;
		
		if(base.State == PubPage && btLeft != null && GameCore.Instance.proposalManager.ProposalsCount() > 1)
		{
			btLeft.visible = false;
		}
		if(base.State == ShowroomPage && btLeft != null)
		{
			btLeft.visible = !mcDropdownMenu.visible;
		}
	}

	private void OnBtHomeRelease(CEvent evt)
	{
		if(!inputEnabled)
			return;
		
		if(lastMouseDownTarget != evt.currentTarget)
			return;
		
		ReleaseCommonControls((DisplayObject) evt.currentTarget);

		GameSounds.Instance.PlayClickSound();
		// Returns at once, with no page exit animation.
		GameCore.Instance.ReturnToStartPage(false);
	}

	private void OnBtGarageRelease(CEvent evt)
	{
		if(!inputEnabled)
			return;
		
		if(lastMouseDownTarget != evt.currentTarget)
			return;
		
		ReleaseCommonControls((DisplayObject) evt.currentTarget);

		GameSounds.Instance.PlayClickSound();
		// The callback checks the state again because it runs after the exit animation. When
		// pressed from the garage itself, it runs at once and does nothing. garageFromPage records
		// whether the player came from the start page or the dropdown menu.
		System.Action callback = delegate() {
			if(base.State != GaragePage)
			{
				garageFromPage = base.State == StartPage ? PageFromSituation.startpage : PageFromSituation.dropdownMenu;
				GameCore.Instance.LoadGarage();
			}
		};
		if(base.State == StartPage)
		{
			OnStartPageAnimExit(callback);
		}
		else if(base.State == PubPage)
		{
			OnPubPageAnimExit(callback, true);
		}
		else
		{
			callback();
		}
	}
	
	private void OnBtHighscoreRelease(CEvent evt)
	{
		if(!inputEnabled)
			return;
		
		if(lastMouseDownTarget != evt.currentTarget)
			return;
		
		ReleaseCommonControls((DisplayObject) evt.currentTarget);

		GameSounds.Instance.PlayClickSound();
	}

	private void OnBtShowRoomRelease(CEvent evt)
	{
		if(!inputEnabled)
			return;
		
		if(lastMouseDownTarget != evt.currentTarget)
			return;
		
		ReleaseCommonControls((DisplayObject) evt.currentTarget);

		GameSounds.Instance.PlayClickSound();

		// Same pattern as the garage button. showroomFromPage records the origin before the
		// showroom loads, and nothing happens when the showroom is already active.
		System.Action callback = delegate() {
			if(base.State != ShowroomPage)
			{
				showroomFromPage = base.State == StartPage ? PageFromSituation.startpage : PageFromSituation.dropdownMenu;
				GameCore.Instance.LoadShowRoom();
			}
		};

		if(base.State == StartPage)
		{
			OnStartPageAnimExit(callback);
		}
		else if(base.State == PubPage)
		{
			OnPubPageAnimExit(callback, true);
		}
		else
		{
			callback();
		}
	}

	private void OnBtOptionsRelease(CEvent evt)
	{
		if(!inputEnabled)
			return;
				
		if(lastMouseDownTarget != evt.currentTarget)
			return;

		ReleaseCommonControls((DisplayObject) evt.currentTarget);

		GameSounds.Instance.PlayClickSound();
		// prevPage is copied into prevPageBeforeOptions before the state switches to options.
		prevPageBeforeOptions = prevPage;
		base.State = OptionsPage;
	}
	
	private void OnBtMoneyPlusRelease(CEvent evt)
	{
		if(!inputEnabled)
			return;
		
		if(lastMouseDownTarget != evt.currentTarget)
			return;
		
		ReleaseCommonControls((DisplayObject) evt.currentTarget);

		GameSounds.Instance.PlayClickSound();
		ShowShopPopup(CurrencyType.Coins, string.Empty);
	}

	private void OnBtCarStatusPlusRelease(CEvent evt)
	{
		
		if(!inputEnabled)
			return;
		
		if(lastMouseDownTarget != evt.currentTarget)
			return;
		
		ReleaseCommonControls((DisplayObject) evt.currentTarget);

		GameSounds.Instance.PlayClickSound();
		// The car status plus button opens the repair popup rather than a shop.
		ShowPopupRepair();
	}
	
	private void OnBtCrownPlusRelease(CEvent evt)
	{
		if(!inputEnabled)
			return;
		
		if(lastMouseDownTarget != evt.currentTarget)
			return;
		
		ReleaseCommonControls((DisplayObject) evt.currentTarget);

		GameSounds.Instance.PlayClickSound();
		ShowShopPopup(CurrencyType.Crowns, string.Empty);
	}

	/// <summary>
	/// Handles MOUSE_UP on buttons armed by OnBtnsDown or OnBtnsEnter. It has no
	/// lastMouseDownTarget check. The clip returns to "up" before the name switch, and the
	/// listeners are swapped back at the end whatever case ran.
	/// </summary>
	private void OnBtnsClick(CEvent evt)
	{
		if(!inputEnabled)
			return;
		
		ReleaseCommonControls((DisplayObject) evt.currentTarget);

		MovieClip target = evt.currentTarget as MovieClip;
		target.gotoAndStop("up");
		switch(target.name)
		{
			// race
		case "btCheatRace":
		{
			// The race cheat takes the character with id "D", overrides its vehicle and AI fields,
			// and makes it the enemy before loading the level.
			ProposalManager proposalManager = GameCore.Instance.proposalManager;
			
			base.State = PubPage;
			UnlockInput();
			Proposal proposal = proposalManager.GetProposalById(proposalManager.GetProposalId());
			// A proposal whose showdown field equals "SHOWDOWN_START" is accepted with false
			// before the gameplay type is set. The same sequence repeats in each cheat gameplay
			// case below, with only the type changing.
			if(proposal.showdown.Equals("SHOWDOWN_START"))
			{
				proposalManager.OnProposalAccepted(false);
			}
			Character loadedEnemy = proposalManager.GetCharacterById("D");
			loadedEnemy.vehicleId = "pickupoldie";
			loadedEnemy.aggressiveCoeff = 0.0f;
			loadedEnemy.boostForReach = false;
			loadedEnemy.antisurpass = false;
			loadedEnemy.skillStart = 1.0f;
			GameCore.Instance.Enemy = loadedEnemy;
			GameCore.Instance.GameplayType = Gameplay.GameplayType.RACE;
			GameCore.Instance.LoadLevel();
			break;
		}
			// ramps
		case "btCheatRamp":
		{
			base.State = PubPage;
			UnlockInput();
			ProposalManager proposalManager = GameCore.Instance.proposalManager;
			Proposal proposal = proposalManager.GetProposalById(proposalManager.GetProposalId());
			if(proposal.showdown.Equals("SHOWDOWN_START"))
			{
				proposalManager.OnProposalAccepted(false);
			}
			GameCore.Instance.GameplayType = Gameplay.GameplayType.RAMP;
			GameCore.Instance.LoadLevel();
			break;
		}
			// time attack
		case "btCheatTimeattack":
		{
			base.State = PubPage;
			UnlockInput();
			ProposalManager proposalManager = GameCore.Instance.proposalManager;
			Proposal proposal = proposalManager.GetProposalById(proposalManager.GetProposalId());
			if(proposal.showdown.Equals("SHOWDOWN_START"))
			{
				proposalManager.OnProposalAccepted(false);
			}
			GameCore.Instance.GameplayType = Gameplay.GameplayType.TIMEATTACK;
			GameCore.Instance.LoadLevel();
			break;
		}
			// slalom
		case "btCheatSlalom":
		{
			base.State = PubPage;
			UnlockInput();
			ProposalManager proposalManager = GameCore.Instance.proposalManager;
			Proposal proposal = proposalManager.GetProposalById(proposalManager.GetProposalId());
			if(proposal.showdown.Equals("SHOWDOWN_START"))
			{
				proposalManager.OnProposalAccepted(false);
			}
			GameCore.Instance.GameplayType = Gameplay.GameplayType.SLALOM;
			GameCore.Instance.LoadLevel();
			break;
		}
			// drift 
		case "btCheatBrake": // drift
		{
			base.State = PubPage;
			UnlockInput();
			ProposalManager proposalManager = GameCore.Instance.proposalManager;
			Proposal proposal = proposalManager.GetProposalById(proposalManager.GetProposalId());
			if(proposal.showdown.Equals("SHOWDOWN_START"))
			{
				proposalManager.OnProposalAccepted(false);
			}
			GameCore.Instance.GameplayType = Gameplay.GameplayType.DRIFT;
			GameCore.Instance.LoadLevel();
			break;
		}
			// haybale
		case "btCheatHaybale":
		{
			base.State = PubPage;
			UnlockInput();
			ProposalManager proposalManager = GameCore.Instance.proposalManager;
			Proposal proposal = proposalManager.GetProposalById(proposalManager.GetProposalId());
			if(proposal.showdown.Equals("SHOWDOWN_START"))
			{
				proposalManager.OnProposalAccepted(false);
			}
			GameCore.Instance.GameplayType = Gameplay.GameplayType.HAYBALE;
			GameCore.Instance.LoadLevel();
			break;
		}
				// twowheels
		case "btCheatTwoWheels":
		{
			base.State = PubPage;
			UnlockInput();
			ProposalManager proposalManager = GameCore.Instance.proposalManager;
			Proposal proposal = proposalManager.GetProposalById(proposalManager.GetProposalId());
			if(proposal.showdown.Equals("SHOWDOWN_START"))
			{
				proposalManager.OnProposalAccepted(false);
			}
			GameCore.Instance.GameplayType = Gameplay.GameplayType.TWOWHEELS;
			GameCore.Instance.LoadLevel();
			break;
		}
		case "btCheatGarage": // garage
		{
			// Clears the lock flag only; nothing is saved in this case.
			GameCore.Instance._garageLocked = false;
			break;
		}
		case "btCheatShowroom": // showroom
		{
			GameCore.Instance._showroomLocked = false;
			break;
		}
		case "btCheatMoney": // money
		{
			GameSounds.Instance.PlayClickSound();
			// Adds 500 money and saves it. The fade-out with 0, the UpdateFade call and the
			// fade-in with 0.5 match the crowns and reset cases.
			GameCore.Instance.AddMoney(500);
			GameCore.Instance.SavePlayerPrefsStatus();
			StartFadeOut (0.0f);
			UpdateFade();
			StartFadeIn(0.5f);
			break;
		}
		case "btCheatCrowns": // crowns
		{
			GameSounds.Instance.PlayClickSound();
			// Adds one crown and saves it, then runs the same fade sequence as the money case.
			GameCore.Instance.AddCrowns(1);
			GameCore.Instance.SavePlayerPrefsStatus();
			StartFadeOut (0.0f);
			UpdateFade();
			StartFadeIn(0.5f);
			break;
		}
		case "btCheatReset": // reset
		{
			GameSounds.Instance.PlayClickSound();
			// Resets player prefs without a separate save call, then runs the same fade sequence.
			GameCore.Instance.ResetPlayerPrefs();
			StartFadeOut (0.0f);
			UpdateFade();
			StartFadeIn(0.5f);
			break;
		}
		case "btCheatHome":
		{
			GameSounds.Instance.PlayClickSound();
			GameCore.Instance.ReturnToStartPage(false);
			break;
		}
			
		case "btNotNow":
		case "btNo":
		{
			GameSounds.Instance.PlayClickSound();
			break;
		}
		// Both names share this handling. Both negative popups are hidden, and on the reward page
		// the repair popup opens next.
		case "mcPopupNegativePubPageOkWeb":
		case "mcPopupNegativePubPageOk":
		{
			GameSounds.Instance.PlayClickSound();
			HidePopupNegativePubPage();
			HideNegativeRewardPopup();
			if(base.State == RewardPage)
			{
				ShowPopupRepair();
			}
			break;
		}
		case "btWait":
		{
			GameSounds.Instance.PlayClickSound();
			HidePopupNegativePubPage();
			// Hides the negative pub popup and activates the energy manager.
			GameCore.Instance.energyManager.ActivateEnergyManager();
			break;
		}
		case "btPause":
		{
			GameSounds.Instance.PlayClickSound();
			// The clip named btPause calls Gameplay.Instance.Restart.
			Gameplay.Instance.Restart();
			break;
		}
			// shifts
		case "mcShiftUp":
		{
			// Shifting up is ignored while the shift tutorial clip is visible; shifting down has
			// no such check. Both flags are cleared by shiftBtn or OnBtnsLeave.
			if(!mcTutorialShift.visible)
				gearUp = true;
			break;
		}
		case "mcShiftDown":
		{
			gearDown = true;	
			break;	
		}
			// gas
		case "mcGas":
		{
			// Releasing gas, brake or nitro clears the flag that OnBtnsEnter set, so these
			// controls act only while held.
			gas = false;
			break;
		}
			// brake
		case "btBrake":
		{
			brake = false;
			break;
		}
			// nos
		case "btNos":
		{
			nitro = false;
			break;
		}
		}
		// The MOUSE_UP listener is removed and a MOUSE_DOWN listener is added if missing, so the
		// next press goes through OnBtnsDown again. RemoveUpAddDownListenerFromButton does the
		// same swap for any clip.
		target.removeEventListener(MouseEvent.MOUSE_UP, OnBtnsClick);
		if(!target.hasEventListener(MouseEvent.MOUSE_DOWN))
		{
			target.addEventListener(MouseEvent.MOUSE_DOWN, OnBtnsDown);
		}
		
	}
	
	private void RemoveUpAddDownListenerFromButton(MovieClip mc)
	{
		mc.removeEventListener(MouseEvent.MOUSE_UP, OnBtnsClick);
		if(!mc.hasEventListener(MouseEvent.MOUSE_DOWN))
		{
			mc.addEventListener(MouseEvent.MOUSE_DOWN, OnBtnsDown);
		}
	}

	/// <summary>
	/// Frame 2 shows the pressed state and frame 1 the idle state. Without the gas clip, the flag
	/// is left untouched.
	/// </summary>
	public void ForceGas(bool value)
	{
		if(mcGas == null)
			return;
		
		gas = value;
		mcGas.gotoAndStop(gas ? 2 : 1);
	}

	public void ForceNitro(bool value)
	{
		if(mcNitro == null)
			return;
		
		// While the nitro clip is on frame 3, forced input cannot change the flag.
		if(mcNitro.currentFrame == 3)
			return;

		// Nitro turns on only with fuel left. For example, value true with nitroValue 0 gives
		// false and frame 1.
		nitro = value && nitroValue > 0;
		mcNitro.gotoAndStop(nitro ? 2 : 1);
	}

	public void ForceChangeGear(bool value)
	{
		if(mcShiftUp == null)
			return;
		
		if(mcShiftUp.currentFrame == 3)
			return;
		
		// Up-shifts are refused from gear 5 or higher. For example, _gear 4 with value true sets
		// gearUp, while _gear 5 leaves it false.
		gearUp = value && _gear < 5;
		mcShiftUp.gotoAndStop(gearUp ? 2 : 1);
	}

	private void OnBtnsDown(CEvent evt)
	{
		if(!inputEnabled)
			return;
		
		MovieClip target = evt.currentTarget as MovieClip;
		// The hasEventListener check keeps repeated presses from stacking MOUSE_UP handlers, so
		// OnBtnsClick runs once per release.
		if(!target.hasEventListener(MouseEvent.MOUSE_UP))
		{
			target.addEventListener(MouseEvent.MOUSE_UP, OnBtnsClick);
		}
		target.gotoAndStop("dn");
		
	}
	
	private void OnBtnsEnter(CEvent evt)
	{
		if(!inputEnabled)
			return;
		
		MovieClip target = evt.currentTarget as MovieClip;
		target.gotoAndStop("dn");
		// Gas, brake and nitro start as soon as a touch enters the button, without waiting for a
		// click. Shift buttons are not set here; they act on release.
		switch(target.name)
		{
		case "mcGas":
		{
			gas = true;
			break;
		}
		case "btBrake":
		{
			brake = true;
			break;
		}
		case "btNos":
		{
			nitro = true;
			break;
		}
		}
		if(!target.hasEventListener(MouseEvent.MOUSE_UP))
		{
			target.addEventListener(MouseEvent.MOUSE_UP, OnBtnsClick);
		}
	}
	
	private void OnBtnsLeave(CEvent evt)
	{
		if(!inputEnabled)
			return;
		
		MovieClip target = evt.currentTarget as MovieClip;
		target.gotoAndStop("up");
		// Leaving a button clears all five control flags and removes the MOUSE_UP listener, so
		// sliding off a button cancels its pending release action.
		switch(target.name)
		{
		case "mcGas":
		{
			gas = false;
			break;
		}
		case "btBrake":
		{
			brake = false;
			break;
		}
		case "mcShiftUp":
		{
			gearUp = false;
			break;
		}
		case "mcShiftDown":
		{
			gearDown = false;
			break;
		}
		case "btNos":
		{
			nitro = false;
			break;
		}
		}
		target.removeEventListener(MouseEvent.MOUSE_UP, OnBtnsClick);
	}
	
	private void OnGeneralBtnsLeave(CEvent evt)
	{
		if(!inputEnabled)
			return;
		MovieClip mc = evt.currentTarget as MovieClip;
		mc.gotoAndStop("up");

		// Leaving a general button re-enables charsSwiper when it exists.
		if(charsSwiper != null)
		{
			charsSwiper.enabled = true;
		}

		SetShadowScale(mc);
	}
	
	private void OnGeneralBtnsEnter(CEvent evt)
	{
		if(!inputEnabled)
			return;
		MovieClip mc = evt.currentTarget as MovieClip;
		mc.gotoAndStop("dn");
		
		SetShadowScale(mc);
	}
	
	private void OnGeneralBtnsDown(CEvent evt)
	{
		if(!inputEnabled)
			return;
		MovieClip mc = evt.currentTarget as MovieClip;
		mc.gotoAndStop("dn");
	}

	/// <summary>
	/// Skipped for clips on their "gh" frame and for clips without mcPriceLabel.
	/// </summary>
	private void SetShadowScale(MovieClip mc)
	{
		if(mc.currentLabel != null && mc.currentLabel.Equals("gh"))
		{
			return;
		}
		if(mc.getChildByName<MovieClip>("mcPriceLabel") == null)
		{
			return;
		}
		TextField tfPrice = mc.getChildByName<MovieClip>("mcPriceLabel").getChildByName<TextField>("tfBuyPrice");
		float width = 0f;
		// The text width is the sum of glyph widths plus letter spacing per character. The shadow
		// scale is that width divided by 110. For example, three glyphs 20 wide with spacing 2
		// give 66, so the scale is 0.6.
		for(int i = 0; i < tfPrice.text.Length; i++)
		{
			width += tfPrice.getGlyph(tfPrice.text[i]).charWidth + tfPrice.textFormat.letterSpacing;
		}
		float scaleX = 0;
		scaleX = width/110f;
		// A single-character price gets a lighter shadow (alpha 0.8) than a longer one (alpha 1).
		if(tfPrice.text.Length > 1)
		{
			mc.getChildByName<MovieClip>("mcCoinShadow").alpha = 1;
		}
		else
		{
			mc.getChildByName<MovieClip>("mcCoinShadow").alpha = 0.8f;
		}
		mc.getChildByName<MovieClip>("mcCoinShadow").scaleX = 1f;
		mc.getChildByName<MovieClip>("mcCoinShadow").scaleX = scaleX;
		// A zero width, as with empty price text, hides the cash icon when one exists.
		if(width < float.Epsilon && mc.getChildByName<MovieClip>("mcCashIco") != null)
		{
			mc.getChildByName<MovieClip>("mcCashIco").visible = false;
		}

		TextField tfLabelGetItNow = mc.getChildByName<TextField>("tfGetItNowLabel");
		if(tfLabelGetItNow != null)
		{
			width = 0f;
			for(int i = 0; i < tfLabelGetItNow.text.Length; i++)
			{
				width += tfLabelGetItNow.getGlyph(tfLabelGetItNow.text[i]).charWidth + tfLabelGetItNow.textFormat.letterSpacing;
			}
			scaleX = 0;
			// The label shadow uses the same glyph sum divided by 95.
			scaleX = width/95f;
			mc.getChildByName<MovieClip>("mcLabelShadow").scaleX = 1f;
			mc.getChildByName<MovieClip>("mcLabelShadow").scaleX = scaleX;
		}
	}
	
	private void OnBuyBtnsLeave(CEvent evt)
	{
		if(!inputEnabled)
			return;
		MovieClip mc = evt.currentTarget as MovieClip;
		mc.gotoAndStop("up");
		
		SetShadowScale(mc);

		// For btRepair, leaving the button turns off mouse input on the repair popup's status clip
		// and turns it on for its hit area.
		if(mc.name.Equals("btRepair"))
		{
			btPopupRepair.getChildByName<MovieClip>("mcStatus").mouseEnabled = false;
			btPopupRepair.getChildByName<MovieClip>("mcHitArea").mouseEnabled = true;
		}
	}
}
