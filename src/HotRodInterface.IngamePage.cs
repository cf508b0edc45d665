/*
 * Runs the in-game HUD of this UI controller: OnIngameEnter finds the player and optional AI
 * vehicles, builds or reuses the top panel, dashboard panel and pause popup, wires their buttons
 * and resets speed, gear, nitro and tutorial state. OnIngameExec runs per frame on the fields that
 * enter filled in: it fires at most one due tutorial, drains nitro, then maps vehicle speed, gear,
 * RPM and track progress onto the dashboard clips. OnIngameExit unwires the controls and takes the
 * clips off the stage, and entering again reuses the cached panels. ShowChangingEpisodePopup plays
 * an episode transition animation whose named frames drive the follow-up steps.
 */
using System;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using DALTETEC.Math;
using DALTETEC.Norronor;
using DALTETEC.UI;
using UnityEngine;

public partial class HotRodInterface : UIController
{
	private void OnIngameEnter(UIController self, float time)
	{
		// With isMobile fixed to true, onWeb is false, so the mobile resume button is the one
		// shown and wired, and the web help button stays visible.
		bool isMobile = true;
		bool onWeb = !isMobile;
		if (mcTutorialPopup != null)
		{
			mcTutorialPopup.visible = false;
		}
		
		if (mcPopupRewardNegative != null)
		{
			stage.removeChild(mcPopupRewardNegative);
		}
		
		quitToParlor = false;
		
		// Flyiers are cleared both here and on exit, so none carry over between races.
		ClearFlyiers();
		
		MCUtilsBindings.SetInGameFlag(true);
		
		offgameSoundsManager.StartMusicFadeOut(0.25f, delegate
		{
			offgameSoundsManager.SendMessage("StopMusicSource");
		});
		
		// The player chassis must exist under the level root, because the lookups below use it
		// without a null check; the AI chassis is optional, and a null result leaves
		// vehicleAITrackData unset and hides the second progress marker.
		Transform transformPlayer = LevelRoot.Instance.transform.Find("veh_chassis_rb_PLAYER");
		Transform transformAI = LevelRoot.Instance.transform.Find("veh_chassis_rb_AI");
		
		vehiclePhysics = transformPlayer.GetComponentInChildren<VehiclePhysics>();
		vehicleTrackData = transformPlayer.GetComponentInChildren<VehicleTrackData>();
		if (transformAI != null)
		{
			vehicleAITrackData = transformAI.GetComponentInChildren<VehicleTrackData>();
		}
		vehicleSetupController = transformPlayer.GetComponent<VehicleSetupController>();
		
		// The stage must be scaled before the panel layouts read stage.scaleX and stage.scaleY
		// below.
		ScaleStage(true);
		
		// The panels are cached across entries and only built when still null, so later races
		// reuse the same clips.
		if (mcControlTopPanel == null)
		{
			// Building a new top panel clears dashboardChanged, so a stale flag cannot force an
			// extra rebuild of the bottom panel on this entry.
			dashboardChanged = false;
			
			mcControlTopPanel = new MovieClip(hotRodSwfPath + "mcIngameTopClass");
		}
		
		if (mcControlBottomPanel == null)
		{
			currentDashboardPath = GetCurrentDashBoard();
			mcControlBottomPanel = new MovieClip(currentDashboardPath + ":mcIngameBottomClass");
		}
		
		// The bottom panel belongs to one dashboard; if the selected dashboard has changed since
		// the clip was built, it is marked for rebuild.
		if (currentDashboardPath != GetCurrentDashBoard())
		{
			dashboardChanged = true;
			
			SetNewDashboardPath(vehicleSetupController.vehicleInfo._dashBoardLevel);
		}
		
		if (dashboardChanged)
		{
			dashboardChanged = false;
			
			stage.removeChild(mcControlBottomPanel);
			
			mcControlBottomPanel = null;

			// The rebuilt path is read from the stored "selDash" preference after
			// SetNewDashboardPath, not from GetCurrentDashBoard.
			currentDashboardPath = EncryptedPlayerPrefs.GetString("selDash", string.Empty);
			mcControlBottomPanel = new MovieClip(currentDashboardPath + ":mcIngameBottomClass");
		}
		
		// The screen size is divided by the stage scale so the clip layouts work in stage units;
		// for example, a 1920-pixel width on a stage scaled 2.0 gives a local width of 960.
		mcControlBottomPanel.getMovieClipLayout().localScreenSize = new Vector2(androidScreenWidth / stage.scaleX, androidScreenHeight / stage.scaleY);
		mcControlTopPanel.getMovieClipLayout().localScreenSize = new Vector2(androidScreenWidth / stage.scaleX, androidScreenHeight / stage.scaleY);
		
		stage.addChild(mcControlBottomPanel);
		stage.addChild(mcControlTopPanel);
		
		// PAUSE POPUP
		if (mcPopupPause == null)
		{
			// The pause popup is built once and kept; its buttons are rewired and it is hidden and
			// re-added on every entry.
			mcPopupPause = new MovieClip(hotRodSwfPath + "mcPopupPauseClass");
		}
		
		MovieClip btResume		= mcPopupPause.getChildByName<MovieClip>("btResume");
		MovieClip btResumeWeb	= mcPopupPause.getChildByName<MovieClip>("btResumeWeb");
		btResume.visible		= !onWeb;
		btResumeWeb.visible		= onWeb;
		
		MovieClip btExit		= mcPopupPause.getChildByName<MovieClip>("btExit");
		btRestart				= mcPopupPause.getChildByName<MovieClip>("btRestart");
		
		if (!onWeb)
		{
			SetupButton(btResume, OnIngamePopupBtResumeRelease);
		}
		else
		{
			SetupButton(btResumeWeb, OnIngamePopupBtResumeRelease);
		}
		
		SetupButton(btExit, OnIngamePopupBtExitRelease);
		SetupButton(btRestart, OnIngamePopupBtRestartRelease);
		
		mcPopupPause.visible	= false;
		mcPopupPause.x			= ScreenWidth	* 0.5f;
		mcPopupPause.y			= ScreenHeight	* 0.5f;
		
		stage.addChild(mcPopupPause);
		
		// Asks for the highest child index so the popup sits above both panels added earlier.
		stage.setChildIndex(mcPopupPause, stage.numChildren);
		
		// INGAME
		MovieClip mcPedals		= mcControlBottomPanel.getChildByName<MovieClip>("mcPedals");
		MovieClip mcDashboard	= mcControlBottomPanel.getChildByName<MovieClip>("mcDashboard");
		
		mcShiftUp				= mcPedals.getChildByName<MovieClip>("mcShiftUp");
		if (isMobile)
		{
			SetupButton(mcShiftUp);
		}
		
		mcGas					= mcPedals.getChildByName<MovieClip>("mcGas");
		mcGas.mouseChildrenEnabled = false;
		if (isMobile)
		{
			SetupButton(mcGas);
		}
		
		btBrake					= mcControlBottomPanel.getChildByName<MovieClip>("btBrake");
		btBrake.mouseChildrenEnabled = false;
		btBrake.visible			= false;
		SetupButton(btBrake);
		
		mcNeedle				= mcDashboard.getChildByName<MovieClip>("mcNeedle");
		mcNeedle.mouseEnabled	= false;
		
		// The speed text fields are stored in reverse of their names: tfSpeed1 goes to index 2 and
		// tfSpeed3 to index 0.
		tfSpeed[2]				= mcDashboard.getChildByName<TextField>("tfSpeed1");
		tfSpeed[1]				= mcDashboard.getChildByName<TextField>("tfSpeed2");
		tfSpeed[0]				= mcDashboard.getChildByName<TextField>("tfSpeed3");
		
		mcRPMbg					= mcDashboard.getChildByName<MovieClip>("mcRPMbg");
		mcRPMbg.mouseEnabled	= false;
		
		tfGear					= mcDashboard.getChildByName<MovieClip>("mcTfGear").getChildByName<TextField>("tfGear");
		
		mcTfTipsWeb				= mcDashboard.getChildByName<MovieClip>("mcTfTipsWeb");
		if (mcTfTipsWeb != null)
		{
			mcTfTipsWeb.looping = true;
			mcTfTipsWeb.visible = false;
			mcTfTipsWeb.gotoAndStop(1);

			mcTfTipsWeb.getChildByName<MovieClip>("mcTipToStartBlink").getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("tutorial_text_3_web");
		}
		
		// Input and gauge state is reset on every entry so nothing carries over from the previous
		// race; highRpmTimer at -1 marks it as not running.
		gearUp = false;
		gearDown = false;
		gas = false;
		brake = false;
		
		_kmh = 0;
		_kmhInt = 0;
		kmhSmoothed = false;
		_rpm = 0;
		highRpmTimer = -1;
		_gear = 0;
		mcNeedle.rotation = 0;
		
		// The display starts at 0 km/h and neutral ("N"), matching the reset fields, so the first
		// frame only redraws what has changed.
		UpdateSpeed(0);
		tfGear.text = "N";
		
		mcProgressPanel				= mcControlTopPanel.getChildByName<MovieClip>("mcProBar");
		mcProgressPanel.mouseEnabled = false;
		mcCar1						= mcProgressPanel.getChildByName<MovieClip>("mcCar1");
		mcCar2						= mcProgressPanel.getChildByName<MovieClip>("mcCar2");
		// The second progress marker is shown only when an AI vehicle exists.
		if (transformAI != null)
		{
			mcCar2.visible = true;
			
			// SI CUENTA DESDE ARRIBA O ABAJO
			if (vehiclePhysics.GetComponent<VehicleController>().roadTrasversal < 0) {
				mcCar1.x = 4;
				mcCar2.x = -4;
			} else {
				mcCar1.x = 4;
				mcCar2.x = -4;
			}
		} else {
			mcCar1.x = 4;
			mcCar2.visible = false;
		}
				
		HideMap();
		mcLedRed				= mcDashboard.getChildByName<MovieClip>("mcLedRed");
		mcLedGreen				= mcDashboard.getChildByName<MovieClip>("mcLedGreen");
		
		mcNitro					= mcControlBottomPanel.getChildByName<MovieClip>("mcNos").getChildByName<MovieClip>("btNos");
		mcNosBar				= mcControlBottomPanel.getChildByName<MovieClip>("mcNos").getChildByName<MovieClip>("mcNosBar");
		
		mcTutorialTurbo			= mcControlBottomPanel.getChildByName<MovieClip>("mcNos").getChildByName<MovieClip>("mcTutorialTurbo");
		if (mcTutorialTurbo != null)
		{
			mcTutorialTurbo.mouseEnabled	= false;
			mcTutorialTurbo.visible			= false;
		}
		
		mcTutorialShift			= mcPedals.getChildByName<MovieClip>("mcTutorialShift");
		if (mcTutorialShift != null) {
			mcTutorialShift.mouseEnabled	= false;
			mcTutorialShift.visible			= false;
		}
		
		mcTutorialGas			= mcPedals.getChildByName<MovieClip>("mcTutorialGas");
		if (mcTutorialGas != null) {
			mcTutorialGas.mouseEnabled	= false;
			mcTutorialGas.visible		= false;
		}

		mcTutorialGreenLight		= mcDashboard.getChildByName<MovieClip>("mcTutorialGreenLight");
		if (mcTutorialGreenLight != null) {
			mcTutorialGreenLight.mouseEnabled	= false;
			mcTutorialGreenLight.visible		= false;
		}
		
		mcNosBar.mouseEnabled = false;
		// The nitro bar is parked on frame 1 here; OnIngameExec later sets its frame from
		// nitroValue.
		mcNosBar.gotoAndStop(1);
		if (hasNitro)
		{
			mcNitro.visible = true;
			mcNosBar.visible = true;
			
			MovieClip mcNitroBarSprite = mcNosBar.getChildByName<MovieClip>("mcNitroBarSprite");
			// The bar sprite uses frame 2 when the vehicle has any nitro level above zero, and
			// frame 1 otherwise.
			if (vehicleSetupController.vehicleInfo._nitroLevel > 0)
			{
				mcNitroBarSprite.gotoAndStop(2);
			}
			else
			{
				mcNitroBarSprite.gotoAndStop(1);
			}
			
			if (isMobile)
			{
				SetupButton(mcNitro);
			}
			
			// Nitro starts full at 100, and OnIngameExec uses this value directly as the bar frame
			// number.
			nitroValue = 100;
		}
		else
		{
			mcNitro.visible		= false;
			mcNosBar.visible	= false;
		}
		
		nitro = false;
		
		// Starting a fade-out with time 0 and applying it at once sets the fade state before the
		// first frame of play.
		StartFadeOut(0);
		UpdateFade();
		
		btPause	= mcControlTopPanel.getChildByName<MovieClip>("btPause");
		SetupButton(btPause, OnIngameBtPauseRelease);
		
		MovieClip mcGameplayInfo = mcControlTopPanel.getChildByName<MovieClip>("mcGameplayInfo");
		
		mcHudTime						= mcGameplayInfo.getChildByName<MovieClip>("mcHudTime");
		mcHudTime.mouseEnabled			= false;
		mcHudTime.mouseChildrenEnabled	= false;
		
		tfTimeSecs						= mcHudTime.getChildByName<TextField>("tfTime");
		tfTimeMilliSecs					= mcHudTime.getChildByName<TextField>("tfTimeCentesimi");
		
		mcHudTime.visible				= false;
		
		// Drift races use a counters clip on the top panel itself, while other modes use the one
		// inside mcGameplayInfo; the unused one is hidden.
		if (GameCore.Instance.GameplayType == Gameplay.GameplayType.DRIFT)
		{
			mcCounters			= mcControlTopPanel.getChildByName<MovieClip>("mcCountersDrift");
			mcGameplayInfo.getChildByName<MovieClip>("mcCounters").visible = false;
		}
		else
		{
			mcCounters			= mcGameplayInfo.getChildByName<MovieClip>("mcCounters");
			mcControlTopPanel.getChildByName<MovieClip>("mcCountersDrift").visible = false;
		}
		mcCounters.mouseEnabled				= false;
		mcCounters.mouseChildrenEnabled		= false;
		
		tfCounterDone				= mcCounters.getChildByName<TextField>("tfCounter");
		tfCounterTot				= mcCounters.getChildByName<TextField>("tfCounterTot");
		
		mcCounters.visible = false;
		// The counters position is stored only the first time, so later entries keep the position
		// the clip had when first seen.
		if (!mcCountersPos.HasValue)
		{
			mcCountersPos = new Vector2(mcCounters.x, mcCounters.y);
		}
		
		mcCounterIcon				= mcCounters.getChildByName<MovieClip>("mcCounterIcon");
		mcCounterIcon.visible		= false;
		mcCounterIcon.mouseEnabled	= false;
		
		// A value of -1 means the tutorial is not scheduled; other code sets a positive time, and
		// OnIngameExec fires it once the frame time reaches that value.
		tutorialStartTime				= -1f;
		tutorialSpecialTwoWheelsAtStartTime	= -1f;
		tutorialSpecialRampAtStartTime	= -1f;
		tutorialSpecialDriftAtStartTime	= -1f;
		tutorialChangeGearTime			= -1f;
		tutorialNitroTime				= -1f;
		tutorialTiltTime				= -1f;
		tutorialSpecialDriftTime		= -1f;
		tutorialSpecialCrashTime		= -1f;
		tutorialSpecialRampTime			= -1f;
		tutorialSpecialSlalomTime		= -1f;
		tutorialSpecialTimeAttackTime	= -1f;
		tutorialSpecialTwoWheelsTime	= -1f;
		tutorialConsumableTime			= -1f;
		tutorialConsumable_1_Time		= -1f;
		tutorialConsumable_2_Time		= -1f;
		tutorialConsumable_3_Time		= -1f;

		btHelpWeb				= mcControlTopPanel.getChildByName<MovieClip>("btHelpWeb");
		SetupButton(btHelpWeb, OnBtHelpWebIngameRelease);
		btHelpWeb.visible = !onWeb;
	}
	
	private void OnGUIEnabled(CEvent evt)
	{
		// Each call flips the gameplay GUI flag, so two calls bring it back to where it started.
		Gameplay.Instance.onGuiEnabled = !Gameplay.Instance.onGuiEnabled;
	}
	
	private void OnIngameExec(UIController self, float time)
	{
		// Once quitToParlor is set, the frame update does nothing, including fades and HUD
		// updates.
		if (quitToParlor)
		{
			return;
		}
		
		UpdateShowTutorialButton();
		
		// The else-if chain handles only the first pending tutorial in this order on each frame;
		// later ones wait until the earlier ones have fired and been reset to -1.
		if (tutorialStartTime > 0f)
		{
			if (time >= tutorialStartTime)
			{
				tutorialStartTime = -1f;
				ShowTutorialStart();
				// The GameCore flag for this tutorial is cleared and saved at once, so the shown
				// state persists.
				GameCore.Instance._tutorialStart = false;
				GameCore.Instance.SaveTutorial();
			}
		}
		else if (tutorialChangeGearTime > 0f)
		{
			if (time >= tutorialChangeGearTime)
			{
				tutorialChangeGearTime = -1f;
				ShowTutorialChangeGear();
				GameCore.Instance._tutorialChangeGear = false;
				GameCore.Instance.SaveTutorial();
			}
		}
		else if (tutorialNitroTime > 0f)
		{
			if (time >= tutorialNitroTime)
			{
				tutorialNitroTime = -1f;
				ShowTutorialNitro();
				GameCore.Instance._tutorialNitro = false;
				GameCore.Instance.SaveTutorial();
			}
		}
		else if (tutorialTiltTime > 0f)
		{
			if (time >= tutorialTiltTime)
			{
				tutorialTiltTime = -1f;
				ShowTutorialTilt();
				GameCore.Instance._tutorialTilt = false;
				GameCore.Instance.SaveTutorial();
			}
		}
		else if (tutorialSpecialTwoWheelsAtStartTime > 0f)
		{
			if (time >= tutorialSpecialTwoWheelsAtStartTime)
			{
				tutorialSpecialTwoWheelsAtStartTime = -1f;
				ShowTutorialSpecialTwoWheelsAtStart();
				GameCore.Instance._tutorialSpecialTwoWheelsAtStart = false;
				GameCore.Instance.SaveTutorial();
			}
		}
		else if (tutorialSpecialRampAtStartTime > 0f)
		{
			if (time >= tutorialSpecialRampAtStartTime)
			{
				tutorialSpecialRampAtStartTime = -1f;
				ShowTutorialSpecialRampAtStart();
				GameCore.Instance._tutorialSpecialRampAtStart = false;
				GameCore.Instance.SaveTutorial();
			}
		}
		else if (tutorialSpecialDriftAtStartTime > 0f)
		{
			if (time >= tutorialSpecialDriftAtStartTime)
			{
				tutorialSpecialDriftAtStartTime = -1f;
				ShowTutorialSpecialDriftAtStart();
				GameCore.Instance._tutorialSpecialDriftAtStart = false;
				GameCore.Instance.SaveTutorial();
			}
		}
		else if (tutorialSpecialDriftTime > 0f)
		{
			if (time >= tutorialSpecialDriftTime)
			{
				tutorialSpecialDriftTime = -1f;
				ShowTutorialSpecialDrift();
				GameCore.Instance._tutorialSpecialDrift = false;
				GameCore.Instance.SaveTutorial();
			}
		}
		else if (tutorialSpecialCrashTime > 0f)
		{
			if (time >= tutorialSpecialCrashTime)
			{
				tutorialSpecialCrashTime = -1f;
				ShowTutorialSpecialCrash();
				GameCore.Instance._tutorialSpecialCrash = false;
				GameCore.Instance.SaveTutorial();
			}
		}
		else if (tutorialSpecialRampTime > 0f)
		{
			if (time >= tutorialSpecialRampTime)
			{
				tutorialSpecialRampTime = -1f;
				ShowTutorialSpecialRamp();
				GameCore.Instance._tutorialSpecialRamp = false;
				GameCore.Instance.SaveTutorial();
			}
		}
		else if (tutorialSpecialSlalomTime > 0f)
		{
			if (time >= tutorialSpecialSlalomTime)
			{
				tutorialSpecialSlalomTime = -1f;
				ShowTutorialSpecialSlalom();
				GameCore.Instance._tutorialSpecialSlalom = false;
				GameCore.Instance.SaveTutorial();
			}
		}
		else if (tutorialSpecialTimeAttackTime > 0f)
		{
			if (time >= tutorialSpecialTimeAttackTime)
			{
				tutorialSpecialTimeAttackTime = -1f;
				ShowTutorialSpecialTimeAttack();
				GameCore.Instance._tutorialSpecialTimeattack = false;
				GameCore.Instance.SaveTutorial();
			}
		}
		else if (tutorialSpecialTwoWheelsTime > 0f)
		{
			if (time >= tutorialSpecialTwoWheelsTime)
			{
				tutorialSpecialTwoWheelsTime = -1f;
				ShowTutorialSpecialTwoWheels();
				GameCore.Instance._tutorialSpecialTwoWheels = false;
				GameCore.Instance.SaveTutorial();
			}
		}
		else if (tutorialConsumableTime > 0f)
		{
			if (time >= tutorialConsumableTime)
			{
				tutorialConsumableTime = -1f;
				TutorialConsumablePopup();
			}
		}
		else if (tutorialConsumable_1_Time > 0f)
		{
			if (time >= tutorialConsumable_1_Time)
			{
				tutorialConsumable_1_Time = -1f;
				InitTutorialPopup(TutorialType.Consumable_1, false, true);
			}
		}
		else if (tutorialConsumable_2_Time > 0f)
		{
			if (time >= tutorialConsumable_2_Time)
			{
				tutorialConsumable_2_Time = -1f;
				InitTutorialPopup(TutorialType.Consumable_2, false, true);
			}
		}
		else if (tutorialConsumable_3_Time > 0f)
		{
			if (time >= tutorialConsumable_3_Time)
			{
				tutorialConsumable_3_Time = -1f;
				InitTutorialPopup(TutorialType.Consumable_3, false, true);
			}
		}
		
		UpdateFade();
		UpdateFadeOutFadeIn(time);
		
		// Fades keep running while vehicle physics is still starting up; everything below needs an
		// initialized vehicle.
		if (!vehiclePhysics.Initialized)
		{
			return;
		}
		
		float dt = TimeManager.Instance.MasterSource.DeltaTime;
		
		// This countdown uses the master time source's delta and clears the GameCore flag when it
		// drops below zero.
		if (tutorialNitroJustShowedTime > 0f)
		{
			tutorialNitroJustShowedTime -= dt;
			if (tutorialNitroJustShowedTime < 0f)
			{
				tutorialNitroJustShowedTime = -1f;
				GameCore.Instance._tutorialNitroJustShowed = false;
			}
		}
		
		if (hasNitro)
		{
			if (nitro)
			{
				// Nitro drains at 25 units per second times nitroConsumeCoeff; with a coefficient
				// of 1, a full bar of 100 empties in 4 seconds, and it is clamped at 0.
				nitroValue -= 25f * dt * nitroConsumeCoeff;
				if (nitroValue < 0f)
				{
					nitroValue = 0f;
				}
			}
			// The bar frame is the truncated nitro value, e.g. 37.8 shows frame 37.
			mcNosBar.gotoAndStop((int)nitroValue);
		}
		
		// Nitro is handled before this check, but speed, gear, RPM and progress are left unchanged
		// while the rigidbody sleeps.
		if (vehiclePhysics.rigidbody.IsSleeping())
		{
			return;
		}
		
		// When smoothing is on, the shown speed moves toward the real speed by at most 90 km/h per
		// second instead of jumping.
		if (kmhSmoothed)
		{
			_kmh = Mathf.MoveTowards(_kmh, DALTETECMath.Floor(vehiclePhysics.Speed * VehicleUtils.ToKmh), TimeManager.Instance.MasterSource.DeltaTime * 90f);
		}
		else
		{
			_kmh = DALTETECMath.Floor(vehiclePhysics.Speed * VehicleUtils.ToKmh);
		}
		
		int currentGear	= vehiclePhysics.GearBox.CurrentGear;
		int kmhInt		= (int)_kmh;
		// The speed text is only rewritten when the whole-number km/h changes.
		if (kmhInt != _kmhInt)
		{
			_kmhInt = kmhInt;
			UpdateSpeed(_kmhInt);
		}
		
		if (_gear != currentGear)
		{
			_gear = currentGear;
			// Gear 0 or below is shown as "N".
			tfGear.text = _gear > 0 ? _gear.ToString() : "N";
		}
		
		// RPM is clamped to the engine range and turned into a 0..1 fraction; for example, a start
		// of 1000, a limit of 7000 and 4000 RPM give 0.5.
		float rpm = DALTETECMath.Floor(vehiclePhysics.Engine.RPM);
		rpm = Mathf.Clamp(rpm, vehiclePhysics.Engine.RPMStart, vehiclePhysics.Engine.RPMLimit);
		rpm = (rpm - vehiclePhysics.Engine.RPMStart) / (vehiclePhysics.Engine.RPMLimit - vehiclePhysics.Engine.RPMStart);
		
		// The gauge follows the target at rate 10 when falling and 5 when rising, so the needle
		// drops faster than it climbs.
		float rpmSpeed = 10f;
		if (_rpm < rpm)
		{
			rpmSpeed = 5f;
		}
		_rpm += (rpm - _rpm) * dt * rpmSpeed;
		
		// The needle frame is 200 times the smoothed fraction, so 0.5 shows frame 100 and a full
		// rev shows frame 200.
		mcNeedle.gotoAndStop((int)(200f * _rpm));
		
		// The shift LEDs only run in neutral while no tutorial is on screen; in any gear they keep
		// whatever visibility they last had.
		if (_gear == 0 && tutorialTypeShowed == TutorialType.None)
		{
			mcLedGreen.visible	= false;
			mcLedRed.visible	= false;
			
			if (_rpm > 0.85f)
			{
				if (_gear < 5)
				{
					mcLedRed.visible	= true;
					// Red alpha goes from 0.4 at 0.85 to 1.0 at full revs; 0.925 gives 0.7.
					mcLedRed.alpha		= 0.4f + 0.6f * (_rpm - 0.85f) / 0.15f;
				}
			}
			else if (_rpm > 0.65f)
			{
				mcLedGreen.visible = true;
				// Green peaks at 0.75: alpha rises from 0.4 at 0.65 to 1.0 at 0.75, then falls
				// back toward 0.4 at 0.85; 0.7 gives 0.7.
				if (_rpm >= 0.75f)
				{
					mcLedGreen.alpha = 1f - 0.6f * (_rpm - 0.75f) / 0.1f;
				}
				else
				{
					mcLedGreen.alpha = 0.4f + 0.6f * (_rpm - 0.65f) / 0.1f;
				}
			}
		}
		
		// A finishTrackPos of 0 skips the progress markers.
		if (finishTrackPos != 0f)
		{
			// Progress is the fraction of the start-to-finish distance covered, clamped to 0..1,
			// and the marker moves from y 415 at the start to y 0 at the finish; halfway gives y
			// 207.5.
			float playerProgress = (vehicleTrackData.TrackPosition - startTrackPos) / (finishTrackPos - startTrackPos);
			playerProgress = Mathf.Clamp01(playerProgress);
			mcCar1.y = 415f - playerProgress * 415f;
			
			if (vehicleAITrackData != null)
			{
				float aiProgress = (vehicleAITrackData.TrackPosition - startTrackPos) / (finishTrackPos - startTrackPos);
				aiProgress = Mathf.Clamp01(aiProgress);
				mcCar2.y = 415f - aiProgress * 415f;
			}
		}
	}
	
	private void OnIngameExit(UIController self, float time)
	{
		// Undoes OnIngameEnter: the controls are disabled and the panels and pause popup come off
		// the stage, but the clips stay cached for the next entry.
		DisableButton(btPause);
		DisableButton(mcShiftUp);
		DisableButton(mcGas);
		DisableButton(btBrake);
		
		stage.removeChild(mcControlTopPanel);
		stage.removeChild(mcControlBottomPanel);
		stage.removeChild(mcPopupPause);
		
		ResetFade();
		offgameSoundsManager.ResetMusicFade();
		
		ClearFlyiers();
		
		MCUtilsBindings.SetInGameFlag(false);
	}
	
	public void ShowChangingEpisodePopup(string _episodeCompletedId)
	{
		// The next episode id is the first parameter of the first entry in proposalFinished.next,
		// so proposalFinished must be set before this is called.
		episodeCompletedId = _episodeCompletedId;
		GameCore gameCore = GameCore.Instance;
		
		offgameSoundsManager.SendMessage("PlayChangeEpisode");
		
		mcChangingEpisodePopup = new MovieClip(hotRodSwfPath + "mcEpisodeAnimationClass");
		stage.addChild(mcChangingEpisodePopup);
		mcChangingEpisodePopup.x = ScreenWidth	* 0.5f;
		mcChangingEpisodePopup.y = ScreenHeight	* 0.5f;
		mcChangingEpisodePopup.gotoAndStop("start");
		
		MovieClip mcEpisodeAnimTitle	= mcChangingEpisodePopup.getChildByName<MovieClip>("mcEpisodeAnimTitle");
		string nextEpisodeId			= gameCore.GetFunctionParams(proposalFinished.next[0])[0];
		
		TextField tfEpisodeNum			= mcEpisodeAnimTitle.getChildByName<TextField>("tfEpisodeNum");
		tfEpisodeNum.text				= gameCore.proposalManager.GetEpisode(nextEpisodeId).title;
		
		TextField tfEpisodeTitle		= mcEpisodeAnimTitle.getChildByName<TextField>("tfEpisodeTitle");
		tfEpisodeTitle.text				= gameCore.proposalManager.GetEpisode(nextEpisodeId).subTitle;
		
		// These two ids use a lower layout for the title texts; every other episode uses the
		// default offsets.
		if (nextEpisodeId.Equals("EPISODE13") || nextEpisodeId.Equals("FINALREWARD"))
		{
			tfEpisodeNum.y		= 132f;
			tfEpisodeTitle.y	= 200f;
		}
		else
		{
			tfEpisodeNum.y		= -68f;
			tfEpisodeTitle.y	= 0f;
		}
		
		changingEpisodePopupTime = 1f;
		mcChangingEpisodePopup.gotoAndPlay("start");
		
		// The "anim_chars" script shows the members using the index of the completed episode, not
		// the next one.
		mcChangingEpisodePopup.addFrameScript("anim_chars", delegate(CEvent evt)
		{
			ShowNewEpisodeMembers(gameCore.proposalManager.GetEpisodeIdx(_episodeCompletedId), episodeChars);
		});
		
		mcChangingEpisodePopup.addFrameScript("done", delegate(CEvent evt)
		{
			// The "done" and "end" scripts unregister themselves by passing null, so each runs
			// once even if the timeline passes that frame again.
			mcChangingEpisodePopup.addFrameScript("done", null);
			changingEpisodePopupTime = 2f;
			RemoveNewEpisodeElements();
		});
		
		// At "end" the episode change is applied, the clip is removed and released, and the bar
		// music replaces whatever was playing.
		mcChangingEpisodePopup.addFrameScript("end", delegate(CEvent evt)
		{
			EpisodeChanged();
			mcChangingEpisodePopup.gotoAndStop("end");
			mcChangingEpisodePopup.addFrameScript("end", null);
			stage.removeChild(mcChangingEpisodePopup);
			mcChangingEpisodePopup = null;
			
			offgameSoundsManager.StopMusicSource();
			offgameSoundsManager.PlayMusicSource(HotRodOffgameSoundsManager.OffgameMusics.BarMusic);
		});
	}
}
