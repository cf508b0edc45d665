/*
 * Runs the in-game popup stack, the countdown flyers, the start and green LEDs, and the tutorial
 * overlay of the hot-rod race screen. The popups linked list acts as a stack of popup names:
 * ShowPopup pushes a name or moves it to the top, and RemovePopup pops the top, hides it and
 * re-shows whatever is now on top. A non-tutorial name pauses TimeManager's MasterSource when
 * first pushed and resumes it when popped, so pauses and resumes pair per stack entry.
 * InitTutorialPopup builds the tutorial overlay and pauses time. UpdateShowTutorialButton later
 * reveals its OK button or dismisses it on input, and OnBtTutorialPopupButtonRelease then hides it
 * and starts the follow-up step for the tutorial type shown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using DALTETEC.Core;
using DALTETEC.UI;

public partial class HotRodInterface : UIController
{
	/// <summary>
	/// Shows the clip for a popup name already placed in the popups list. Names that match no
	/// branch, such as "quit" or any tutorial name, only change the list and the pause state.
	/// </summary>
	protected void ShowPopup(string name, bool firstTime)
	{
		// Only a first show adds the entry and pauses, so a re-show after reordering or after the
		// entry above it is popped does not pause time a second time. Tutorial names never pause
		// here and never resume in RemovePopup.
		if (firstTime)
		{
			popups.AddLast(name);
			if (!IsAPopupTutorial(name))
			{
				TimeManager.Instance.MasterSource.Pause();
			}
		}
		if(name == "paused")
		{
			mcPopupPause.visible = true;
			// Restart is allowed only when the current proposal id is not B1, B2 or B3, the race
			// is past INIT and WAITFORSTART, and the vehicle's energy is above GameCore's
			// raceDamageValue. For example, on map B1 the button is always ghosted.
			bool showRestartButton = true;
			bool enableRestartButton = false;
			GameCore gcInstance = GameCore.Instance;
			string id = gcInstance.proposalManager.GetProposalById(gcInstance.proposalManager.GetProposalId()).id;
			bool canRestartThisMap = id.Equals("B1") || id.Equals("B2") || id.Equals("B3");
			if (!showRestartButton) {
				canRestartThisMap = false;
			}
			if (!canRestartThisMap && Gameplay.Instance.State != (int)Gameplay.States.INIT && Gameplay.Instance.State != (int)Gameplay.States.WAITFORSTART && vehiclePhysics.gameObject.GetComponent<VehicleController>().energy > GameCore.Instance.raceDamageValue) {
				enableRestartButton = true;
			}
			// An enabled button gets the restart handler; otherwise it is ghosted.
			if (enableRestartButton) {
				SetupButton(btRestart,new EventDispatcher.EventCallback(OnIngamePopupBtRestartRelease));
			} else {
				GhostButton(btRestart);
				btRestart.mouseEnabled = true;
			}

			// Labels are set from Localizations on every show, so they follow the current
			// language.
			mcPopupPause.getChildByName<MovieClip>("btExit").getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btExit");
			mcPopupPause.getChildByName<MovieClip>("btResume").getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btResume");
			mcPopupPause.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText").text = Localizations.Instance.getString("paused");
			mcPopupPause.getChildByName<MovieClip>("btRestart").getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btRestart");
			// Passing numChildren as the index moves the pause clip to the end of the stage's
			// child list, so it draws over clips added after it, such as flyers.
			stage.setChildIndex( mcPopupPause, stage.numChildren );
		}
		else if(name == "quit")
		{
		}
		else if (name.Equals("help"))
		{
			ShowHelpPopup();
		}
		else if (name.Equals("first_tutorial"))
		{
		}
		else if (name.Equals("tutorial"))
		{
		}
	}

	/// <summary>
	/// Public entry point for showing a popup by name. An existing entry is moved to the top and
	/// re-shown without pausing again; a new name takes the first-time path that adds and pauses.
	/// </summary>
	public void ShowPopup(string name)
	{
		LinkedListNode<string> linkedListNode = popups.Find(name);
		if (linkedListNode != null)
		{
			// send popup to the end
			popups.Remove(linkedListNode);
			popups.AddLast(linkedListNode);
			ShowPopup(name, false);
		}
		else
		{
			ShowPopup(name, true);
		}
	}

	/// <summary>
	/// Pops the top popup, hides its clip, resumes time if the name is not a tutorial, then
	/// re-shows the new top. Returns the popped name, or null on an empty stack, which callers use
	/// to end their pop-until-empty loops.
	/// </summary>
	public string RemovePopup()
	{
		if (popups.Count == 0)
		{
			return null;
		}
		string text = popups.Last.Value;
		popups.RemoveLast();
		switch(text)
		{
			case "paused":
				mcPopupPause.visible = false;
				break;
			case "help":
				HideHelpPopup();
				break;
			default:
				break;
		}
		if (!IsAPopupTutorial(text))
		{
			TimeManager.Instance.MasterSource.Resume();
		}
		// For example, with the stack holding "help" then "paused", popping "paused" hides the
		// pause clip and calls ShowPopup("help", false), which re-shows help without another
		// pause.
		if (popups.Count > 0)
		{
			ShowPopup(popups.Last.Value, false);
		}
		return text;
	}

	/// <summary>
	/// Substring test, so any name containing "tutorial", such as "first_tutorial", counts as a
	/// tutorial popup.
	/// </summary>
	protected bool IsAPopupTutorial(string name)
	{
		return name.IndexOf("tutorial") > -1;
	}

	protected bool IsAQuitPopup(string name)
	{
		return name.IndexOf("quit") > -1;
	}

	/// <summary>
	/// The four countdown methods each push a white, high-positioned CountDown flyer whose text
	/// comes from a localization key.
	/// </summary>
	public void ShowThree()
	{
		CreateFlyier(new Flyier(Flyier.FlyierType.CountDown, Localizations.Instance.getString("three"), Flyier.FlyerColors.White, Flyier.FlyerPosition.High));
	}

	public void ShowTwo()
	{
		CreateFlyier(new Flyier(Flyier.FlyierType.CountDown, Localizations.Instance.getString("two"), Flyier.FlyerColors.White, Flyier.FlyerPosition.High));
	}

	public void ShowOne()
	{
		CreateFlyier(new Flyier(Flyier.FlyierType.CountDown, Localizations.Instance.getString("one"), Flyier.FlyerColors.White, Flyier.FlyerPosition.High));
	}

	public void ShowGo()
	{
		CreateFlyier(new Flyier(Flyier.FlyierType.CountDown, Localizations.Instance.getString("go"), Flyier.FlyerColors.White, Flyier.FlyerPosition.High));
	}

	/// <summary>
	/// Burnout start and end toggle the AccVisibility property.
	/// </summary>
	public void OnStartBurnOut()
	{
		AccVisibility = true;
	}

	public void OnEndBurnOut()
	{
		AccVisibility = false;
	}

	/// <summary>
	/// Returns the pressed clip to its "up" frame before pushing the help popup.
	/// </summary>
	private void OnBtHelpWebIngameRelease(CEvent evt)
	{
		MovieClip button = evt.currentTarget as MovieClip;
		button.gotoAndStop("up");
		ShowPopup("help");
	}

	/// <summary>
	/// Pops only the top popup, which is normally the pause popup that holds this button, resuming
	/// time for it.
	/// </summary>
	private void OnIngamePopupBtResumeRelease(CEvent evt)
	{
		RemovePopup();
	}

	/// <summary>
	/// Empties the whole stack, resuming for each non-tutorial entry, before restarting the race.
	/// </summary>
	private void OnIngamePopupBtRestartRelease(CEvent evt)
	{
		while (RemovePopup() != null)
		{
		}
		// Resume is called until IsPaused reports false rather than just once, so no pause left by
		// a popup or tutorial survives into the restarted race.
		while (TimeManager.Instance.MasterSource.IsPaused)
		{
			TimeManager.Instance.MasterSource.Resume();
		}
		Gameplay.Instance.Restart();
	}

	/// <summary>
	/// Hides any tutorial overlay first (which resumes time if it was visible), then pops the top
	/// popup before asking Gameplay to quit.
	/// </summary>
	private void OnIngamePopupBtExitRelease(CEvent evt)
	{
		bool confirmationPopupQuit = true;
		if (confirmationPopupQuit) {
			HideTutorialPopup();
			RemovePopup();
			Gameplay.Instance.OnQuitRequest();
		}
	}

	/// <summary>
	/// Pops every popup and re-shows one tutorial popup afterwards. Because popping runs from the
	/// top down, the tutorial kept is the deepest one in the stack; it is pushed again into an
	/// empty list as a first show, which does not pause because it is a tutorial.
	/// </summary>
	private void RemoveAllPopupsExceptTutorial()
	{
		string tutorialPopup = null;
		string popup = RemovePopup();
		while (popup != null)
		{
			if (IsAPopupTutorial(popup))
			{
				tutorialPopup = popup;
			}
			popup = RemovePopup();
		}
		if (tutorialPopup != null)
		{
			ShowPopup(tutorialPopup);
		}
	}

	private void OnIngameBtPauseRelease(CEvent evt)
	{
		btPause.gotoAndStop("up");
		ShowPopup("paused");
	}

	/// <summary>
	/// The LED clips are shown and hidden directly; ShowLed methods also set the alpha.
	/// </summary>
	public void HideLedRed()
	{
		mcLedRed.visible = false;
	}

	public void HideLedGreen()
	{
		// While the Start tutorial is up, the green LED stays lit because InitTutorialPopup turns
		// it on as part of that tutorial; tutorialTypeShowed returns to None once the popup is
		// dismissed.
		if(tutorialTypeShowed == TutorialType.Start)
			return;
		mcLedGreen.visible = false;
	}

	public void ShowLedRed(float alpha = 1f)
	{
		mcLedRed.visible = true;
		mcLedRed.alpha = alpha;
	}

	public void ShowLedGreen(float alpha = 1f)
	{
		mcLedGreen.visible = true;
		mcLedGreen.alpha = alpha;
		// Fires the gear-change tutorial once the LED is clearly lit (alpha above 0.5, so a 0.4
		// fade does not count), the car is past gear 0, the GameCore flag is set and
		// tutorialChangeGearTime is still negative.
		if (_gear > 0 && alpha > 0.5f && GameCore.Instance._tutorialChangeGear && tutorialChangeGearTime < 0) {
			TutorialChangeGear();
		}
	}
	
	/// <summary>
	/// Shows the centered tutorial overlay for one TutorialType and pauses time. blackBgDark picks
	/// a 0.8 or 0.2 alpha for the black backdrop, and blackBgVisible hides it.
	/// </summary>
	private void InitTutorialPopup(TutorialType tutType, bool blackBgDark = true, bool blackBgVisible = true)
	{
		// A positive tutorialShowButtonTimer means an overlay is still waiting to reveal its OK
		// button, so a second request is ignored instead of pausing again.
		if (tutorialShowButtonTimer > 0) {
			return;
		}
		var e3 = true;
		ClearFlyiers();
		// The overlay clip is created once and re-added to the stage on every call, because
		// HideTutorialPopup removes it from the stage.
		if (mcTutorialPopup == null) {
			mcTutorialPopup = new MovieClip(hotRodSwfPath + "mcPopupCenterClass");
		}
		mcTutorialPopup.x = ScreenWidth * 0.5f;
		mcTutorialPopup.y = ScreenHeight * 0.5f;
		stage.addChild(mcTutorialPopup);
		mcTutorialPopup.visible = true;
		mcTutorialPopup.getChildByName<MovieClip>("btSocialFB").visible = false;
		mcTutorialPopup.getChildByName<MovieClip>("btSocialTW").visible = false;
		mcTutorialPopup.getChildByName<MovieClip>("mcBlack").alpha = blackBgDark ? 0.8f : 0.2f;
		mcTutorialPopup.getChildByName<MovieClip>("mcBlack").visible = blackBgVisible;
		// Frame 1 of the icon clip is the default; some cases below switch it to frames 2 to 5.
		mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(1);
		MovieClip mcButon_App = mcTutorialPopup.getChildByName<MovieClip>("mcPopupNegativePubPageOk");
		MovieClip mcButon_Web = mcTutorialPopup.getChildByName<MovieClip>("mcPopupNegativePubPageOkWeb");
		// The e3 flag picks one of two OK button clips and hides the other; btTutorialPopupButton
		// keeps the chosen one for the release and update handlers.
		mcButon_App.visible = e3;
		mcButon_Web.visible = !e3;
		btTutorialPopupButton = e3 ? mcButon_App : mcButon_Web;
		btTutorialPopupButton.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("ok");
		SetupButton(btTutorialPopupButton,new EventDispatcher.EventCallback(OnBtTutorialPopupButtonRelease));
		// The OK button starts hidden and appears only after UpdateShowTutorialButton's delay,
		// when showPopupButton stays true.
		btTutorialPopupButton.visible = false;
		TextField tfText = mcTutorialPopup.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText");
		// -1 means no input lockout; some cases set a real-time deadline 1.5 s ahead, before which
		// key input cannot skip.
		tutorialSkipTime = -1f;
		tutorialSkipWithTouch = false;
		bool showPopupButton = true;
		switch(tutType)
		{
			case TutorialType.LockedEvent:
			{
				if(e3)
					tfText.text = Localizations.Instance.getString("tutorial_text_1");
				else
					tfText.text = Localizations.Instance.getString("tutorial_text_1_web");
			}
			break;
			
			case TutorialType.WelcomeToMap:
			{
				if(e3)
					tfText.text = Localizations.Instance.getString("tutorial_text_2");
				else
					tfText.text = Localizations.Instance.getString("tutorial_text_2_web");
				break;
			}
			
			case TutorialType.TapToStart:
			{
				if(e3) {
					tfText.text = Localizations.Instance.getString("tutorial_text_3");
				} else {
					tfText.text = Localizations.Instance.getString("tutorial_text_3_web");
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(5);
				}
				// When the gas hint animation exists it loops, the popup is dismissed by input
				// rather than the OK button, and pressing gas counts as a skip.
				if(mcTutorialGas != null) {
					mcTutorialGas.visible = true;
					mcTutorialGas.gotoAndStop("start");
					mcTutorialGas.looping = true;
					mcTutorialGas.play();
					tutorialSkipWithTouch = true;
					tutorialSkipWithTouchWithAcc = true;
					showPopupButton = false;
				}
				// Nitro stays disabled until the handler for this tutorial type runs EnableNitro.
				DisableNitro();
			}
			break;
			
			case TutorialType.SpecialTwoWheelsAtStart:
			{
				if(e3)
					tfText.text = Localizations.Instance.getString("tutorial_text_4");
				else
					tfText.text = Localizations.Instance.getString("tutorial_text_4_web");
				break;
			}
			
			case TutorialType.SpecialRampAtStart:
			{
				tfText.text = Localizations.Instance.getString("tutorial_text_5");
				break;
			}
			
			case TutorialType.SpecialDriftAtStart:
			{
				tfText.text = Localizations.Instance.getString("tutorial_text_6");
				break;
			}
			
			case TutorialType.Start:
			{
				if(e3)
				{
					tfText.text = Localizations.Instance.getString("tutorial_text_7");
				} else {
					tfText.text = Localizations.Instance.getString("tutorial_text_7_web");
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(5);
				}
				if(mcTutorialGas != null)
				{
					mcTutorialGas.visible = true;
					mcTutorialGas.gotoAndStop("start");
					mcTutorialGas.looping = true;
					mcTutorialGas.play();
					tutorialSkipWithTouch = true;
					tutorialSkipWithTouchWithAcc = true;
					showPopupButton = false;
				}
				// The Start tutorial also loops the green-light hint and lights the green LED at
				// full alpha; HideLedGreen leaves it lit while this tutorial is shown.
				if(mcTutorialGreenLight != null) {
					mcTutorialGreenLight.visible = true;
					mcTutorialGreenLight.gotoAndStop("start");
					mcTutorialGreenLight.looping = true;
					mcTutorialGreenLight.play();
					tutorialSkipWithTouch = true;
					tutorialSkipWithTouchAnyKey = true;
					showPopupButton = false;
					mcLedGreen.visible = true;
					mcLedGreen.alpha = 1f;
				}
				if(!e3)
					tutorialSkipTime = Time.realtimeSinceStartup + 1.5f;
				DisableNitro();
			}
			break;
			
			case TutorialType.ClickOnMap:
			{
				if(e3)
					tfText.text = Localizations.Instance.getString("tutorial_text_8");
				else
					tfText.text = Localizations.Instance.getString("tutorial_text_8_web");
				break;
			}
			
			case TutorialType.MapPointers:
			{
				tfText.text = Localizations.Instance.getString("tutorial_text_9");
				break;
			}
			
			case TutorialType.ChangeGear:
			{
				if(e3) {
					tfText.text = Localizations.Instance.getString("tutorial_text_10");
				} else {
					tfText.text = Localizations.Instance.getString("tutorial_text_10_web");
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(5);
				}
				if(mcTutorialShift != null) {
					mcTutorialShift.visible = true;
					mcTutorialShift.gotoAndStop("start");
					mcTutorialShift.looping = true;
					mcTutorialShift.play();
					tutorialSkipWithTouch = true;
					tutorialSkipWithTouchWithChangeGear = true;
					showPopupButton = false;
				}
				if(mcTutorialGreenLight != null) {
					mcTutorialGreenLight.visible = true;
					mcTutorialGreenLight.gotoAndStop("start");
					mcTutorialGreenLight.looping = true;
					mcTutorialGreenLight.play();
					tutorialSkipWithTouch = true;
					tutorialSkipWithTouchWithChangeGear = true;
					showPopupButton = false;
				}
				if(!e3)
					tutorialSkipTime = Time.realtimeSinceStartup + 1.5f;
				DisableNitro();
				break;
			}
			
			case TutorialType.Nitro:
			{
				if(e3) {
					tfText.text = Localizations.Instance.getString("tutorial_text_11");
				} else {
					tfText.text = Localizations.Instance.getString("tutorial_text_11_web");
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(4);
				}
				if(mcTutorialTurbo != null) {
					mcTutorialTurbo.visible = true;
					mcTutorialTurbo.gotoAndStop("start");
					mcTutorialTurbo.looping = true;
					mcTutorialTurbo.play();
					tutorialSkipWithTouch = true;
					tutorialSkipWithTouchWithNitro = true;
					showPopupButton = false;
				}
				if(!e3)
					tutorialSkipTime = Time.realtimeSinceStartup + 1.5f;
				break;
			}
			
			case TutorialType.Tilt:
			{
				if(e3) {
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(2);
					tfText.text = Localizations.Instance.getString("tutorial_text_12");
				} else {
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(3);
					tfText.text = Localizations.Instance.getString("tutorial_text_12_web");
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").getChildByName<TextField>("tfHelpOr").text = Localizations.Instance.getString("web_help_or");
					tutorialSkipTime = Time.realtimeSinceStartup + 1.5f;
				}
				break;
			}
			
			case TutorialType.RewardPopup:
			{
				tfText.text = Localizations.Instance.getString("tutorial_text_13");
				break;
			}
			
			case TutorialType.SpecialDrift:
			{
				tfText.text = Localizations.Instance.getString("tutorial_text_14");
				break;
			}
			
			case TutorialType.SpecialCrash:
			{
				if(e3) {
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(2);
					tfText.text = Localizations.Instance.getString("tutorial_text_15");
				} else {
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(3);
					tfText.text = Localizations.Instance.getString("tutorial_text_15_web");
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").getChildByName<TextField>("tfHelpOr").text = Localizations.Instance.getString("web_help_or");
				}
				break;
			}
			
			case TutorialType.SpecialRamp:
			{
				if(e3) {
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(2);
					tfText.text = Localizations.Instance.getString("tutorial_text_16");
				} else {
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(3);
					tfText.text = Localizations.Instance.getString("tutorial_text_16_web");
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").getChildByName<TextField>("tfHelpOr").text = Localizations.Instance.getString("web_help_or");
				}
				break;
			}
			
			case TutorialType.SpecialSlalom:
			{
				if(e3) {
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(2);
					tfText.text = Localizations.Instance.getString("tutorial_text_17");
				} else {
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(3);
					tfText.text = Localizations.Instance.getString("tutorial_text_17_web");
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").getChildByName<TextField>("tfHelpOr").text = Localizations.Instance.getString("web_help_or");
				}
				break;
			}
			
			case TutorialType.SpecialTimeAttack:
			{
				if(e3)
					tfText.text = Localizations.Instance.getString("tutorial_text_18");
				else
					tfText.text = Localizations.Instance.getString("tutorial_text_18_web");
				break;
			}
			
			case TutorialType.SpecialTwoWheels:
			{
				if(e3) {
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(2);
					tfText.text = Localizations.Instance.getString("tutorial_text_19");
				} else {
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(3);
					tfText.text = Localizations.Instance.getString("tutorial_text_19_web");
					mcTutorialPopup.getChildByName<MovieClip>("mcPopupIcons").getChildByName<TextField>("tfHelpOr").text = Localizations.Instance.getString("web_help_or");
				}
				break;
			}
			
			case TutorialType.GaragePopup:
			{
				tfText.text = Localizations.Instance.getString("tutorial_text_20");
				break;
			}
			
			case TutorialType.ShowroomPopup:
			{
				tfText.text = Localizations.Instance.getString("tutorial_text_21");
				break;
			}
			
			case TutorialType.StarsWon:
			{
				tfText.text = Localizations.Instance.getString("tutorial_text_22");
				break;
			}
			
			case TutorialType.CrownsWon:
			{
				tfText.text = Localizations.Instance.getString("tutorial_text_23");
				break;
			}
			
			case TutorialType.Maintenance:
			{
				tfText.text = Localizations.Instance.getString("tutorial_text_24");
				break;
			}
			
			case TutorialType.Consumable:
			{
				tfText.text = Localizations.Instance.getString("tutorial_text_25");
				// The consumable tutorials sit lower, at 55 percent of the screen height instead
				// of 50.
				mcTutorialPopup.y = ScreenHeight * 0.55f;
				break;
			}
			
			case TutorialType.Consumable_1:
			{
				tfText.text = Localizations.Instance.getString("tutorial_text_26");
				mcTutorialPopup.y = ScreenHeight * 0.55f;
				if(mcTutorialConsumable1 != null) {
					mcTutorialConsumable1.visible = true;
					mcTutorialConsumable1.gotoAndStop("start");
					mcTutorialConsumable1.looping = true;
					mcTutorialConsumable1.play();
				}
				break;
			}
			
			case TutorialType.Consumable_2:
			{
				tfText.text = Localizations.Instance.getString("tutorial_text_27");
				mcTutorialPopup.y = ScreenHeight * 0.55f;
				if(mcTutorialConsumable2 != null) {
					mcTutorialConsumable2.visible = true;
					mcTutorialConsumable2.gotoAndStop("start");
					mcTutorialConsumable2.looping = true;
					mcTutorialConsumable2.play();
				}
				break;
			}
			
			case TutorialType.Consumable_3:
			{
				tfText.text = Localizations.Instance.getString("tutorial_text_28");
				mcTutorialPopup.y = ScreenHeight * 0.55f;
				if(mcTutorialConsumable3 != null) {
					mcTutorialConsumable3.visible = true;
					mcTutorialConsumable3.gotoAndStop("start");
					mcTutorialConsumable3.looping = true;
					mcTutorialConsumable3.play();
				}
				break;
			}
			
			default:
			{
				break;
			}
		}
		// Recorded so the release handler and HideLedGreen know which tutorial is up.
		tutorialTypeShowed = tutType;
		// Paired with the Resume in HideTutorialPopup.
		TimeManager.Instance.MasterSource.Pause();
		if (showPopupButton) {
			// Real time is used because MasterSource is now paused; the timer is started only when
			// no input-driven hint replaced the OK button.
			tutorialShowButtonTimer = Time.realtimeSinceStartup;
		}
	}
	
	/// <summary>
	/// Dismisses the tutorial overlay and runs the follow-up step for tutorialTypeShowed. It is
	/// also called with a null event by UpdateShowTutorialButton, so it does not read evt.
	/// </summary>
	private void OnBtTutorialPopupButtonRelease(CEvent evt)
	{
		var e3 = true;
		ReleaseCommonControls(btTutorialPopupButton);
		HideTutorialPopup();
		GameSounds.Instance.PlayClickSound();
		GameCore gameCore = GameCore.Instance;
		// Garage and showroom tutorials go on to load the map scene.
		if(tutorialTypeShowed == TutorialType.GaragePopup)
		{
			UnlockInput();
			gameCore.LoadMapScene();
		}
		else if(tutorialTypeShowed == TutorialType.WelcomeToMap)
		{
			if(!e3)
			{
				LockInput();
				// The unlock time uses MasterSource total time, which keeps running now that
				// HideTutorialPopup has resumed it; here it is one second ahead.
				tutorialUnlockTime = TimeManager.Instance.MasterSource.TotalTime + 1.0f;
			}
			else
				UnlockInput();
		} else if (tutorialTypeShowed == TutorialType.CrownsWon) {
			if (CheckChangingEpisode())
				LockInput();
		}
		else if(tutorialTypeShowed == TutorialType.LockedEvent)
		{
			if(!e3) UnlockInput();
			else {
				LockInput();
				// Schedules the click-on-map tutorial one second ahead, only while its GameCore
				// flag is set, there is more than one proposal and no unlock is pending.
				if (gameCore._tutorialClickOnMap && gameCore.proposalManager.proposalList.Count > 1 && tutorialUnlockTime < 0) {
					tutorialClickOnMapTime = TimeManager.Instance.MasterSource.TotalTime + 1f;
				}
			}
		}
		else if(tutorialTypeShowed == TutorialType.ShowroomPopup)
		{
			gameCore.LoadMapScene();
		}
		else if(tutorialTypeShowed == TutorialType.RewardPopup)
		{
			if (e3) {
				LockInput();
			}
			// Flags that a repair popup is due and records when the wait for it started.
			showingRepairPopup = true;
			rewardRepairPopupWaitToShowTime = TimeManager.Instance.MasterSource.TotalTime;
		} else if (tutorialTypeShowed == TutorialType.Maintenance) {
			UnlockInput();
			
		} else if (tutorialTypeShowed == TutorialType.Nitro) {
			if(mcTutorialTurbo != null)
				mcTutorialTurbo.visible = false;
		} else if (tutorialTypeShowed == TutorialType.ChangeGear) {
			if(mcTutorialShift != null)
				mcTutorialShift.visible = false;
			if(mcTutorialGreenLight != null)
				mcTutorialGreenLight.visible = false;
			EnableNitro();
		} else if(tutorialTypeShowed == TutorialType.TapToStart) {
			if(mcTutorialGas != null)
				mcTutorialGas.visible = false;
			EnableNitro();
		} else if(tutorialTypeShowed == TutorialType.Start) {
			if(mcTutorialGas != null)
				mcTutorialGas.visible = false;
			if(mcTutorialGreenLight != null)
				mcTutorialGreenLight.visible = false;
			EnableNitro();
		} else if (tutorialTypeShowed == TutorialType.Consumable) {
			tutorialConsumable_1_Time = TimeManager.Instance.MasterSource.TotalTime;
		} else if (tutorialTypeShowed == TutorialType.Consumable_1) {
			if (mcTutorialConsumable1 != null)
				mcTutorialConsumable1.visible = false;
			tutorialConsumable_2_Time = TimeManager.Instance.MasterSource.TotalTime;
		} else if (tutorialTypeShowed == TutorialType.Consumable_2) {
			if (mcTutorialConsumable2 != null)
				mcTutorialConsumable2.visible = false;
			tutorialConsumable_3_Time = TimeManager.Instance.MasterSource.TotalTime;
		} else if (tutorialTypeShowed == TutorialType.Consumable_3) {
			if (mcTutorialConsumable3 != null)
				mcTutorialConsumable3.visible = false;
			GameCore.Instance._tutorialConsumable = false;
			GameCore.Instance.SaveTutorial();
		}
		// Reset last so no branch above sees None, and so HideLedGreen works normally again.
		tutorialTypeShowed = TutorialType.None;
	}
	
	/// <summary>
	/// Reveals the OK button once enough real time has passed, or dismisses the tutorial on player
	/// input. For example, if the timer was set at 10.0 s and tutorialHideButtonTime were 2, the
	/// button would appear at the first call after 12.0 s, and input skipping would end.
	/// </summary>
	private void UpdateShowTutorialButton()
	{
		float rt = Time.realtimeSinceStartup;
		if (tutorialShowButtonTimer > 0 && rt - tutorialShowButtonTimer > tutorialHideButtonTime) {
			tutorialSkipWithTouch = false;
			btTutorialPopupButton.visible = true;
			tutorialShowButtonTimer = -1;
		}
		if (tutorialSkipWithTouch) {
			var e3 = true;
			// With touchScreen set from e3, a single mouse-button press this frame dismisses the
			// overlay; the key-based checks apply otherwise.
			bool touchScreen = e3;
			bool skip;
			skip = false;
			if (!touchScreen) {
				if (tutorialSkipWithTouchWithAcc && gas) {
					skip = true;
				}
				if (tutorialSkipWithTouchWithChangeGear && gearUp) {
					skip = true;
				}
				// For the nitro tutorial, pressing nitro counts only while there is nitro left;
				// with none left any key skips, so the player is not stuck.
				if (tutorialSkipWithTouchWithNitro && nitro && nitroValue > 0) {
					skip = true;
				}
				if (tutorialSkipWithTouchWithNitro && nitroValue <= 0 && Input.anyKey) {
					skip = true;
				}
				if (tutorialSkipWithTouchAnyKey && Input.anyKey) {
					skip = true;
				}
				// Key input is ignored until the 1.5 s lockout set in InitTutorialPopup has
				// passed.
				if (rt < tutorialSkipTime) {
					skip = false;
				}
			} else {
				skip = Input.GetMouseButtonDown(0);
			}
			if (skip) {
				// The button timer is cleared before the handler runs so the button is not
				// revealed later, and all input-skip flags are cleared after it so the next
				// tutorial starts from none.
				tutorialSkipWithTouch = false;
				tutorialShowButtonTimer = -1;
				OnBtTutorialPopupButtonRelease(null);
				tutorialSkipWithTouchWithAcc = false;
				tutorialSkipWithTouchWithChangeGear = false;
				tutorialSkipWithTouchWithNitro = false;
				tutorialSkipWithTouchAnyKey = false;
			}
		}
	}
	
	/// <summary>
	/// Acts only when the overlay is visible, so repeated calls, such as from the exit handler,
	/// never resume time twice for one overlay.
	/// </summary>
	private void HideTutorialPopup()
	{
		if(mcTutorialPopup != null && mcTutorialPopup.visible)
		{
			mcTutorialPopup.visible = false;
			stage.removeChild(mcTutorialPopup);
			TimeManager.Instance.MasterSource.Resume();
			// After the nitro tutorial, tutorialNitroJustShowedTime is set to 0.2.
			if(GameCore.Instance._tutorialNitroJustShowed)
				tutorialNitroJustShowedTime = 0.2f;
		}
	}

	/// <summary>
	/// True while the needle clip is below frame 150.
	/// </summary>
	public bool IsFarFromChangeGear()
	{
		return mcNeedle.currentFrame < 150;
	}
	
	/// <summary>
	/// Sets the quit-to-parlor flag and removes all flyers.
	/// </summary>
	private void OnQuitToParlor()
	{
		quitToParlor = true;
		ClearFlyiers();
	}
}
