/*
 * Runs the pub/map screen of a partial UI controller: episode changes, proposal-completion popups,
 * the negative-message popup and the row of event buttons on the map. Several timers
 * (accomplishedPopupTime, unlockedVehiclePopupTime, the tutorial times) store a future TotalTime
 * and are checked by update methods. Setting one to -1 marks it idle. OnProposalAccomplishedOk
 * picks one completion path from shared fields set earlier, such as proposalAccomplishedIntoPub,
 * proposalToLook and proposalToBuy. SetupPubChars builds one button per entry of proposalList, and
 * the click handlers read a button's index in eventBtns as the proposal id, so the two lists stay
 * aligned by position.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using pumpkin.display;
using pumpkin.events;
using pumpkin.text;

using Classes;

using DALTETEC.Core;
using DALTETEC.UI;

public partial class HotRodInterface : UIController
{
	/// <summary>
	/// Re-enables input and replays the pub page enter animation. The showroom and garage buttons
	/// are wired and shown only once GameCore no longer flags them locked; a still-locked button is
	/// left untouched, not hidden.
	/// </summary>
	private void EpisodeChanged()
	{
		UnlockInput();
		
		OnPubPageAnimEnter(null, false);

		if(!GameCore.Instance._showroomLocked)
		{
			SetupButton(btShowroom, OnBtShowRoomRelease);
			btShowroom.parent.visible = true;
		}

		if(!GameCore.Instance._garageLocked)
		{
			SetupButton(btGarage, OnBtGarageRelease);
			btGarage.parent.visible = true;
		}

		FillPubPage();
	}

	private void UpdateChangingEpisodePopup(float time)
	{
		// Fires only while changingEpisodePopupTime is above 1. OnChangingEpisodePopupOk resets it
		// to -1, which stops further calls.
		if(changingEpisodePopupTime > 0 && changingEpisodePopupTime > 1)
		{
			OnChangingEpisodePopupOk();
		}
	}

	/// <summary>
	/// The next proposals are loaded before the episode check below, so GetCurrentEpisode already
	/// returns the episode that follows the completed one. Vehicle unlocks are keyed on
	/// episodeCompletedId instead.
	/// </summary>
	private void OnChangingEpisodePopupOk()
	{
		GameCore game = GameCore.Instance;
		game.achievements.AchievementEvent(Achievements.AchievementType.EPISODE_COMPLETED);
		
		changingEpisodePopupTime = -1;
		
		comingFromChangingEnvironment = true;
		
		UnlockInput();
		
		LoadNextProposals();
		
		SetupPubChars(false);

		// The final reward episode hands off to LoadFinalReward and returns before any panel is
		// shown or any vehicle is unlocked.
		if(game.proposalManager.GetCurrentEpisode().id.Equals("FINALREWARD"))
		{
			GameCore.Instance.LoadFinalReward();
			return;
		}
		
		mcCostOptions.visible = mcEventPanel.visible = mcEventDescription.visible = mcCharacter.visible = true;
		
		// Completing this episode also unlocks two fixed vehicles directly, on top of the
		// per-episode list read below.
		if(episodeCompletedId.Equals("EPISODE4"))
		{
			game.showRoom.UnlockVehicle("zenvo");
			game.showRoom.UnlockVehicle("bender");
		}

		List<VehicleInfo> unlockedVehiclesByCompletedEpisode = game.showRoom.GetUnlockedVehicles(episodeCompletedId);
		// Only the first vehicle in the list is unlocked and shown, with input locked meanwhile.
		// For example, TotalTime 40.2 schedules the unlock popup at 41.2.
		if(unlockedVehiclesByCompletedEpisode.Count > 0)
		{
			LockInput();
			
			unlockedVehicleInfo = unlockedVehiclesByCompletedEpisode[0];
			game.showRoom.UnlockVehicle(unlockedVehicleInfo.id);
			unlockedVehiclePopupTime = TimeManager.Instance.MasterSource.TotalTime + 1;
		}
		else
		{
			unlockedVehiclePopupTime = -1;
		}
		
		UpdateEpisodeTitle(mcTopStatusBar);

		// Becoming current on this episode schedules the game-completed popup one second later.
		if(game.proposalManager.GetCurrentEpisode().id.Equals("EPISODE13"))
		{
			gameCompletedPopupTime = TimeManager.Instance.MasterSource.TotalTime + 1;
		}
	}

	/// <summary>
	/// Builds the localization key from the episode index. Index 0 gives
	/// "share_episode_tutorial_completed_android", an index equal to StatsPage gives
	/// "share_game_completed_android", and index 3 gives "share_episode3_completed_android". The
	/// same key feeds both the description and the share text.
	/// </summary>
	public void ShowEndEpisodePopup(string episodeId)
	{
		string descrMsg;
		int episodeIdx = GameCore.Instance.proposalManager.GetEpisodeIdx(episodeId);
		if(episodeIdx == 0)
		{
			descrMsg = "share_episode_tutorial_completed";
		}
		else if(episodeIdx == StatsPage)
		{
			descrMsg = "share_game_completed";
		}
		else
		{
			descrMsg = "share_episode" + episodeIdx + "_completed";
		}
		descrMsg += "_android";
		string title = Localizations.Instance.getString("episode_completed_title");
		string description = Localizations.Instance.getString(descrMsg);
		string shareMsg = Localizations.Instance.getString(descrMsg);

		ShowSharePopup(SharePopupType.EpisodeCompleted, title, description, shareMsg);
	}
	
	private void ShowGameCompletedPopup()
	{
		// Uses keys without the "_android" suffix that ShowEndEpisodePopup appends.
		string title = Localizations.Instance.getString("game_completed_title");
		string description = Localizations.Instance.getString("share_game_completed");
		string shareMsg = Localizations.Instance.getString("share_game_completed");
		
		ShowSharePopup(SharePopupType.GameCompleted, title, description, shareMsg);
	}

	/// <summary>
	/// Each call creates a new popup clip centred on the stage. The pub flag stored here is read
	/// later by OnProposalAccomplishedOk to choose the completion path.
	/// </summary>
	private void ShowProposalAccomplishedPopup(bool pub)
	{
		proposalAccomplishedIntoPub = pub;
		
		mcProposalAccomplishedPopup = new MovieClip(hotRodSwfPath + "mcProposalAccomplishedPopupClass");
		stage.addChild(mcProposalAccomplishedPopup);
		mcProposalAccomplishedPopup.x = ScreenWidth * 0.5f;
		mcProposalAccomplishedPopup.y = ScreenHeight * 0.5f;
		mcProposalAccomplishedPopup.gotoAndStop(1);

		TextField tfText = mcProposalAccomplishedPopup.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText");
		tfText.text = Localizations.Instance.getString("event_unlocked");
		
		accomplishedPopupTime = TimeManager.Instance.MasterSource.TotalTime;
	}
	
	private bool UpdateAccomplishedPopup(float time)
	{
		// Returns true on the frame the popup closes. If it was shown at TotalTime 10.0, the first
		// update with time above 11.5 closes it. A value of -1 disables the check.
		if(accomplishedPopupTime > 0 && time - accomplishedPopupTime > 1.5)
		{
			OnProposalAccomplishedOk();
			return true;
		}
		
		return false;
	}
	
	
	/// <summary>
	/// Proposals advance and the buttons are rebuilt before the fade starts, so the fade reveals
	/// the new set.
	/// </summary>
	private void OnProposalDoneIntoPub()
	{
		GameCore game = GameCore.Instance;
		game.proposalManager.LoadNextProposals();
		
		SetupPubChars(false);

		StartFadeOutFadeIn(0.25f, 0.5f);
	}
	
	private void DoProposalDoneInRewardAction()
	{
		// Replays a reward-screen button choice queued in skipRewardAnimSituation by calling its
		// release handler with a synthetic CLICK event.
		if(skipRewardAnimSituation != SkipRewardAnimSituation.none)
		{
			CEvent evt = new CEvent(MouseEvent.CLICK);

			switch(skipRewardAnimSituation)
			{
			case SkipRewardAnimSituation.gotoGarage: 		OnRewardBtGarageRelease(evt); 	break;
			case SkipRewardAnimSituation.gotoShowroom: 		OnRewardBtShowroomRelease(evt); break;
			case SkipRewardAnimSituation.buyProposal: 		OnBtBuyProposalRelease(evt); 	break;
			case SkipRewardAnimSituation.leave:				OnBtLeaveRelease(evt); 			break;
			case SkipRewardAnimSituation.tryAgain:			OnBtTryAgainRelease(evt); 		break;
			}
		}
	}
	
	private void OnProposalDoneInReward()
	{
		// The reward step is scheduled 0.75 s after entry; entering at 20.0 gives 20.75.
		rewardEnterTime = TimeManager.Instance.MasterSource.TotalTime;
		rewardStepTime = rewardEnterTime + 0.75f;
		FillStatusBar();
		
		DoProposalDoneInRewardAction();
	}

	private void OnProposalBoughtInReward()
	{
		// A bought proposal is marked done and advanced before leaving for the map scene.
		GameCore game = GameCore.Instance;
		game.proposalManager.OnProposalDone();
		game.proposalManager.LoadNextProposals();
		game.LoadMapScene();
	}

	private void OnProposalDoneWithBuy()
	{
		GameCore game = GameCore.Instance;
		// During the garage tutorial, input is locked and a step is scheduled one second ahead.
		// The map scene loads only while tutorialGarageTime is negative, so a pending tutorial
		// step keeps the player here.
		if(game._tutorialGarage)
		{
			LockInput();
			tutorialGarageTime = TimeManager.Instance.MasterSource.TotalTime + 1;
		}

		proposalToBuy = null;

		if(tutorialGarageTime < 0)
			game.LoadMapScene();
	}

	private void OnProposalDoneWithBuyCar()
	{
		GameCore game = GameCore.Instance;

		// Same pattern for the showroom tutorial, except the map loads whenever that tutorial flag
		// is off.
		if(game._tutorialShowroom)
		{
			LockInput();
			tutorialShowroomTime = TimeManager.Instance.MasterSource.TotalTime + 1;
		}
		else
			game.LoadMapScene();
	}

	private void OnProposalDoneByLook()
	{
		GameCore game = GameCore.Instance;
		game.proposalManager.OnProposalDone();
		game.proposalManager.LoadNextProposals();

		// Clearing the pending proposal keeps the next OnProposalAccomplishedOk from taking this
		// path again.
		proposalToLook = null;
	}

	private void OnProposalDoneByBuy()
	{
		GameCore game = GameCore.Instance;
		game.proposalManager.OnProposalDone();
		game.proposalManager.LoadNextProposals();

		// Cleared for the same reason as proposalToLook above.
		proposalToBuy = null;
	}

	private void OnProposalAccomplishedOk()
	{
		// The popup clip is removed and the timer reset so UpdateAccomplishedPopup stops firing.
		stage.removeChild(mcProposalAccomplishedPopup);
		mcProposalAccomplishedPopup = null;
		accomplishedPopupTime = -1;
		
		GameCore game = GameCore.Instance;
		
		// The first matching case wins: pub flag, bought finished proposal, look, buy, buy car,
		// then reward. The order matters when several of these fields are set at once.
		if(proposalAccomplishedIntoPub)
			OnProposalDoneIntoPub();
		else if(proposalFinished != null && proposalFinished.bought)
			OnProposalBoughtInReward();
		else if(proposalToLook != null)
			OnProposalDoneByLook();
		else if(proposalToBuy != null)
			OnProposalDoneWithBuy();
		else if(proposalToBuyCar != null)
			OnProposalDoneWithBuyCar();
		else
			OnProposalDoneInReward();
	}
	
	/// <summary>
	/// Fills the unlock popup with the localized "complete" label and the episode's title.
	/// GetEpisode must find episodeId.
	/// </summary>
	private void ShowUnlockVehiclePopup(string episodeId)
	{
		mcPopupUnlock.visible = true;
		mcPopupUnlock.gotoAndStop(1);
		
		mcPopupUnlock.getChildByName<TextField>("tfUnlock").text = Localizations.Instance.getString("complete");
		mcPopupUnlock.getChildByName<TextField>("tfValue").text = GameCore.Instance.proposalManager.GetEpisode(episodeId).title;
		
		mcPopupUnlock.getChildByName<MovieClip>("mcCreditIcon").gotoAndStop(2);
	}
	
	private void HideUnlockVehiclePopup()
	{
		mcPopupUnlock.visible = false;
	}
	
	/// <summary>
	/// Shows the shared popup with its social buttons hidden and picks the message by type. textAux
	/// is appended only for not_have_addon. The four types at the end (first destroyed car, addon
	/// delivery, car delivery, gift garage) raise the popup to the top of the stage.
	/// </summary>
	private void ShowPopupNegativePubPage(NegativePopupType type, string textAux = "")
	{
		mcPopupNegativePubPage.visible = true;
		
		mcPopupNegativePubPage.getChildByName<MovieClip>("btSocialFB").visible = false;
		mcPopupNegativePubPage.getChildByName<MovieClip>("btSocialTW").visible = false;
		mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(1);
		
		TextField tfText;
		
		if(type == NegativePopupType.not_enough_money)
		{
			tfText = mcPopupNegativePubPage.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText");
			tfText.text = Localizations.Instance.getString("popup_no_money");
			
			mcPopupNegativePubPageOk.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("ok");
		}
		else if(type == NegativePopupType.not_enough_respect)
		{
			tfText = mcPopupNegativePubPage.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText");
			tfText.text = Localizations.Instance.getString("popup_no_respect");
			
			mcPopupNegativePubPageOk.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("ok");
		}
		else if(type == NegativePopupType.not_enough_crowns)
		{
			tfText = mcPopupNegativePubPage.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText");
			tfText.text = Localizations.Instance.getString("popup_no_crowns");
			
			mcPopupNegativePubPageOk.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("ok");
		}
		else if(type == NegativePopupType.not_enough_stars)
		{
			tfText = mcPopupNegativePubPage.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText");
			// This branch sets no button label; the shared block after the chain fills it in.
			tfText.text = Localizations.Instance.getString("popup_no_stars");
		}
		else if(type == NegativePopupType.not_have_addon)
		{
			tfText = mcPopupNegativePubPage.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText");
			tfText.text = Localizations.Instance.getString("popup_no_addons") + " " + textAux;
			
			mcPopupNegativePubPageOk.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("ok");
		}
		else if(type == NegativePopupType.not_requirements)
		{
			tfText = mcPopupNegativePubPage.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText");
			tfText.text = Localizations.Instance.getString("popup_no_character");
			
			mcPopupNegativePubPageOk.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("ok");
		}
		else if(type == NegativePopupType.not_completed_mission)
		{
			tfText = mcPopupNegativePubPage.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText");
			tfText.text = Localizations.Instance.getString("popup_no_mission");
			
			mcPopupNegativePubPageOk.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("ok");
		}
		else if(type == NegativePopupType.not_boughtcar)
		{
			tfText = mcPopupNegativePubPage.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText");
			tfText.text = Localizations.Instance.getString("popup_no_car_bought");
			
			mcPopupNegativePubPageOk.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("ok");
		}
		else if(type == NegativePopupType.not_currentcar)
		{
			tfText = mcPopupNegativePubPage.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText");
			tfText.text = Localizations.Instance.getString("popup_no_car_selected");
			
			mcPopupNegativePubPageOk.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("ok");
		}
		else if(type == NegativePopupType.firstTime_CarDestroyed)
		{
			mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(1);
			tfText = mcPopupNegativePubPage.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText");
			tfText.text = Localizations.Instance.getString("firsttime_car_destroyed");
			
			mcPopupNegativePubPageOk.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("ok");
			// The OK button is wired to the free-repair handler here rather than a plain close.
			DisableButton(mcPopupNegativePubPageOk);
			SetupButton(mcPopupNegativePubPageOk, OnBtRepairFreeRelease);
			//this awful trick ensures that 3d maui is below the popup 
			stage.setChildIndex(mcPopupNegativePubPage, stage.numChildren);
		}
		else if(type == NegativePopupType.addon_delivery)
		{
			mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(1);
			tfText = mcPopupNegativePubPage.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText");
			tfText.text = Localizations.Instance.getString("addon_delivery_descr");

			mcPopupNegativePubPageOk.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("ok");
			DisableButton(mcPopupNegativePubPageOk);
			SetupButton(mcPopupNegativePubPageOk);
			//this awful trick ensures that 3d maui is below the popup 
			stage.setChildIndex(mcPopupNegativePubPage, stage.numChildren);
		}
		else if(type == NegativePopupType.car_delivery)
		{
			mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(1);
			tfText = mcPopupNegativePubPage.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText");
			tfText.text = Localizations.Instance.getString("car_delivery_descr");
			
			mcPopupNegativePubPageOk.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("ok");
			DisableButton(mcPopupNegativePubPageOk);
			SetupButton(mcPopupNegativePubPageOk);
			//this awful trick ensures that 3d maui is below the popup 
			stage.setChildIndex(mcPopupNegativePubPage, stage.numChildren);
		}
		else if(type == NegativePopupType.gift_garage)
		{
			mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(1);
			tfText = mcPopupNegativePubPage.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText");
			tfText.text = Localizations.Instance.getString("gift_garage");
			
			mcPopupNegativePubPageOk.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("ok");
			DisableButton(mcPopupNegativePubPageOk);
			SetupButton(mcPopupNegativePubPageOk);
			//this awful trick ensures that 3d maui is below the popup 
			stage.setChildIndex(mcPopupNegativePubPage, stage.numChildren);
		}
		// Every remaining type gets the icon frame, the OK label and a fresh button setup here.
		// not_enough_energy has no branch above and is excluded here, so its text and button are
		// left as they were.
		if(type != NegativePopupType.not_enough_energy &&
		   type != NegativePopupType.gift_garage &&
		   type != NegativePopupType.car_delivery &&
		   type != NegativePopupType.addon_delivery &&
		   type != NegativePopupType.firstTime_CarDestroyed)
		{
			mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(1);
			
			mcPopupNegativePubPageOk.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("ok");
			DisableButton(mcPopupNegativePubPageOk);
			SetupButton(mcPopupNegativePubPageOk);
		}

		// Stored so HidePopupNegativePubPage can run the follow-up that matches the popup that was
		// shown.
		lastNegativePopupType = type;
	}
	
	private void HidePopupNegativePubPage()
	{
		mcPopupNegativePubPage.visible = false;
		DisableButton(mcPopupNegativePubPageOk);

		// For delivery popups, input is restored only if it was enabled before the popup, tracked
		// by inputEnabledBeforeRewardNegativePopup.
		if(lastNegativePopupType == NegativePopupType.addon_delivery ||
		   lastNegativePopupType == NegativePopupType.car_delivery)
		{
			if(inputEnabledBeforeRewardNegativePopup)
			{
				UnlockInput();
			}
		}
		if(lastNegativePopupType == NegativePopupType.gift_garage)
		{
			// The null check makes the garage tutorial blocker and its arrow get built only once.
			if(mcBlockInput == null)
			{
				mcBlockInput = new MovieClip(hotRodSwfPath + "mcBlockInputClass");
				mcGarageRightBottomAnim.addChild(mcBlockInput);
				mcGarageRightBottomAnim.setChildIndex(mcBlockInput, 0);
				// Offsetting by the parent position puts the blocker's origin at screen centre in
				// stage space. A parent at x 300 on a 1024-wide screen gives -300 + 512 = 212.
				mcBlockInput.x = -mcGarageRightBottomAnim.x + ScreenWidth * 0.5f;
				mcBlockInput.y = -mcGarageRightBottomAnim.y + ScreenHeight * 0.5f;

				mcBuyArrowForTutorial = new MovieClip(garageItemsSwfPath + "mcTutorialArrowAnimClass");
				mcBlockInput.addChild(mcBuyArrowForTutorial);
				mcBlockInput.setChildIndex(mcBuyArrowForTutorial, mcBlockInput.numChildren);

				mcBuyArrowForTutorial.x = ScreenWidth * 0.5f - 110;
				mcBuyArrowForTutorial.y = ScreenHeight * 0.5f - 220;
				mcBuyArrowForTutorial.scaleX = mcBuyArrowForTutorial.scaleY = 0.725f;
				
				mcBuyArrowForTutorial.gotoAndStop("start");
				mcBuyArrowForTutorial.looping = true;
				mcBuyArrowForTutorial.play();

				btGarageNext.visible = btGaragePrev.visible = false;
				// Disables the first four scrolling controls, so scrollingCtrl must hold at least
				// four entries.
				for (int i = 0; i < 4; i++)
				{
					scrollingCtrl[i].active = false;
				}
			}
		}
		else if(lastNegativePopupType == NegativePopupType.car_delivery)
		{
			// Closing the car delivery popup goes on to the bought-car check.
			CheckBoughtCar();
		}
	}

	/// <summary>
	/// Clears and saves the first-destroyed-car flag, refills the selected vehicle's energy to 100
	/// and saves it. It then starts the repair state with input locked.
	/// </summary>
	private void OnBtRepairFreeRelease(CEvent evt)
	{
		HidePopupNegativePubPage();
		GameCore game = GameCore.Instance;
		game._firstTimeCarDestroyed = false;
		game.SavePlayerPrefsStatus();
		game.showRoom.selectedVehicle._energy = 100;
		game.showRoom.selectedVehicle.SaveEnergyPlayerPrefs();
		
		FillStatusBar();
		
		repairMaxTemp = 1f;
		repairing = true;
		repairCompletedTime = -1;
		firstTimeCarDestroyedDoing = true;
		LockInput();
	}
	
	/// <summary>
	/// Returns the frame label shown on an event button. A showdown overrides the proposal type.
	/// Types not listed give an empty string.
	/// </summary>
	private string GetEventLabel(Proposal proposal)
	{
		string label = string.Empty;
		bool showdown = (proposal.showdownRaceNum > 0 || proposal.showdown == "SHOWDOWN_START");
		if(showdown)
		{
			label = "show_down";
		}
		else
		{
			switch(proposal.type)
			{
			case ProposalType.JOIN_CHALLENGE:
				label = "hard_challenge";
				break;
			case ProposalType.CHALLENGE:
				label = proposal.hard ? "hard_challenge" : "easy_challlenge";
				break;
			case ProposalType.SPECIAL_FIRERING:
			case ProposalType.SPECIAL_SLALOM:
			case ProposalType.SPECIAL_CRASH:
			case ProposalType.SPECIAL_TWOWHEELS:
			case ProposalType.SPECIAL_DRIFT:
			case ProposalType.SPECIAL_TIMEATTACK:
			case ProposalType.SPECIAL_BONUS:
			case ProposalType.SPECIAL_RAMP:
				label = "special_gameplay";
				break;
			case ProposalType.TALK:
			case ProposalType.TALK_STATIC:
			case ProposalType.RESPECT:
				label = "talk";
				break;
			case ProposalType.CASH_IN:
				// A cash-in proposal takes the label of the proposal in its first prev entry,
				// found by recursion, so prev must not be empty.
				label = GetEventLabel(GameCore.Instance.proposalManager.GetProposalFromDictionaryById(proposal.prev[0]));
				break;
			case ProposalType.LOOK_GARAGE:
			case ProposalType.FIX:
			case ProposalType.BUY:
				label = "garage";
				break;
			case ProposalType.BUY_CAR:
				label = "show_room";
				break;
			}
		}
		
		return label;
	}
	
	private Vector2 GetEventPlaceHolderPosition(string id)
	{
		// Each proposal channel needs a placeholder clip named "mcEventPlaceholder_" plus that
		// channel on the map.
		MovieClip mc = mcMap.getChildByName<MovieClip>("mcEventPlaceholder_" + id);
		return new Vector2(mc.x, mc.y);
	}
	
	/// <summary>
	/// Removes every button from the map, then re-adds one per proposal by index, named by channel
	/// and placed on its placeholder. Buttons beyond the proposal count stay hidden and detached.
	/// </summary>
	private void SetupPubChars(bool fromReward)
	{
		// remove all event buttons
		for(int i=0; i<eventBtns.Count; i++)
		{
			eventBtns[i].visible = false;
			mcMap.removeChild(eventBtns[i]);
		}

		GameCore game = GameCore.Instance;
		List<Proposal> proposals = game.proposalManager.proposalList;
		
		for(int i=0; i<proposals.Count; i++)
		{
			MovieClip mc;
			// With 3 existing buttons and 5 proposals, indexes 3 and 4 get new clips and 0 to 2
			// are reused.
			if(eventBtns.Count < i+1)
			{
				mc = new MovieClip(hotRodSwfPath + "mcEventClass");
				eventBtns.Add(mc);
			}
			else
			{
				mc = eventBtns[i];
				mc.visible = true;
			}
			
			mc.name = proposals[i].channel;
			
			mcMap.addChild(mc);
			
			Vector2 pos = GetEventPlaceHolderPosition(proposals[i].channel);
			mc.x = pos.x;
			mc.y = pos.y;
			
			mc.gotoAndStop(GetEventLabel(proposals[i]));
			
			SetupToggleButton(mc.getChildByName<MovieClip>("mcEvent"), OnEventDown);
		}

		CEvent evt = new CEvent(MouseEvent.MOUSE_DOWN);
		// currentProposalId must index one of the buttons built above.
		evt.currentTarget = eventBtns[game.proposalManager.currentProposalId].getChildByName<MovieClip>("mcEvent");
		// The direct call selects the current proposal silently even if input is locked. The
		// OnEventDown call after it returns early, either because input is locked or because the
		// clip is already on its "dn" frame.
		EventClicked(evt, false);
		playClickSound = false;
		OnEventDown(evt);
		// The left and right arrows show only when there is more than one proposal.
		btLeft.visible = btRight.visible = game.proposalManager.ProposalsCount() > 1;
	}
	
	private void SetupEventIconState(MovieClip mc)
	{
		// The proposal id is the index of the icon's parent button in eventBtns; this works
		// because SetupPubChars keeps buttons and proposals in the same order.
		int id = Array.IndexOf( eventBtns.ToArray(), (DisplayObjectContainer)mc.parent );
		
		GameCore game = GameCore.Instance;
		Proposal proposal = GameCore.Instance.proposalManager.GetProposalById(id);
		
		//setup mcLocked
		bool hasMissionRequirement = false;
		
		if(proposal.requirements.Count > 0)
		{
			for(int i = 0; i < proposal.requirements.Count; i++)
			{
				string funcName = game.GetFunctionName(proposal.requirements[i]);
				// The lock icon shows if any requirement resolves to MissionDone and its unlock
				// has not yet been shown.
				if(funcName == "MissionDone")
					hasMissionRequirement = true;
			}
		}

		MovieClip mcLocked = mc.getChildByName<MovieClip>("mcLocked");
		mcLocked.visible = (hasMissionRequirement && !proposal.unlockShowed);
		mcLocked.gotoAndStop("locked");
		
		//setup mcEventCompleted
		MovieClip mcComplete = mc.getChildByName<MovieClip>("mcEventCompleted");
		mcComplete.visible = (proposal.completed);
		
		MovieClip mcStarAnim = mc.getChildByName<MovieClip>("mcStarAnim");
		mcStarAnim.gotoAndStop("stop");
		// The star animation stays visible while starsStep is below starsTot.
		mcStarAnim.visible = (proposal.starsStep < proposal.starsTot);
	}
	
	/// Events

	private void OnEventDown(CEvent evt)
	{
		if(!inputEnabled)
			return;
		
		EventClicked(evt);
	}
	
	private void EventClicked(CEvent evt, bool playSound = true)
	{
		MovieClip mcSender = evt.currentTarget as MovieClip;
		// The id comes from the clicked icon's parent position in eventBtns, matching
		// SetupEventIconState.
		int id = Array.IndexOf( eventBtns.ToArray(), (DisplayObjectContainer)mcSender.parent );
		
		GameCore game = GameCore.Instance;
		// Clicking the current proposal during the welcome-to-map tutorial locks input and
		// schedules the next tutorial step one second ahead.
		if(game.proposalManager.GetProposalId() == id && game._tutorialWelcomeToMap)
		{
			LockInput();
			tutorialWelcomeToMapTime = TimeManager.Instance.MasterSource.TotalTime + 1;
			game._tutorialWelcomeToMap = true;
			game.SaveTutorial();
		}

		// if the event already opened
		if(mcSender.currentLabel != null && mcSender.currentLabel.Equals("dn"))
			return;
		
		// The sound plays only after the already-open check, so re-clicking the open event stays
		// silent.
		if(playSound)
			GameSounds.Instance.PlayClickMissionSound();
		
		game.proposalManager.SetProposalId(id);
		// Every other button is reset to "up" before this one is set to "dn", so only one event
		// appears open.
		UpAllEvents();
		mcSender.gotoAndStop("dn");
		SetupEventIconState(mcSender);
		
		FillPubPage();

		// set page background
		mcPubBg.gotoAndStop(game.proposalManager.GetProposalById(game.proposalManager.GetProposalId()).channel);
	}
	
	private void UpAllEvents()
	{
		for(int i=0; i<eventBtns.Count; i++)
		{
			// Hidden leftover buttons from a larger earlier set are skipped.
			if(eventBtns[i].visible)
			{
				MovieClip mc = eventBtns[i].getChildByName<MovieClip>("mcEvent");
				mc.gotoAndStop("up");
				SetupEventIconState(mc);
			}
		}
	}

	public void HidePubProposalPopup()
	{
		mcEventPanel.visible = mcEventDescription.visible = false;
		
		// Setting the blend time to -1 stops the popup's blend timer.
		pubProposalPopupBlendTime = -1;
	}
}
