/*
 * Runs the popups of the hot-rod UI controller: tutorial popups and timers, the repair popup that
 * shows the selected vehicle's energy as a clipped orange bar, and the social and share popups
 * that post a result. The repair popup keeps its state in shared fields. repairClipWidth is the
 * bar fill as a fraction from 0 to 1, alongside repairing, repairMaxTemp, repairCompletedTime and
 * repairSoundPlaying. InitRepairPopup must run before any show, hide or fill call, because those
 * calls use the child fields it resolves. The per-frame descent and rise methods animate
 * repairClipWidth toward a target and keep the percentage text, the clip rectangle and the status
 * bar in step.
 */
using DALTETEC.Core;
using DALTETEC.Norronor;
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeTitans.JSon;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;

public partial class HotRodInterface : DALTETEC.UI.UIController
{
	/// <summary>
	/// Each of these wrappers only picks a TutorialType for InitTutorialPopup and passes true,
	/// true, unlike TapToStart (false, false) and Consumable (false, true) further down.
	/// </summary>
	private void ShowTutorialSpecialTwoWheelsAtStart()
	{
		InitTutorialPopup(TutorialType.SpecialTwoWheelsAtStart, true, true);
	}
	
	private void ShowTutorialSpecialRampAtStart()
	{
		InitTutorialPopup(TutorialType.SpecialRampAtStart, true, true);
	}
	
	private void ShowTutorialSpecialDriftAtStart()
	{
		InitTutorialPopup(TutorialType.SpecialDriftAtStart, true, true);
	}
	
	private void ShowTutorialMaintenancePopup()
	{
		InitTutorialPopup(TutorialType.Maintenance, true, true);
	}
	
	public void ShowInAppPurchasePopup( TutorialType type )
	{
		InitTutorialPopup (type, true, true);
	}
	
	/// <summary>
	/// Each Tutorial* setter stores the master clock's current TotalTime in its own field. This one
	/// adds one second, so the stored time lies one second in the future.
	/// </summary>
	public void TutorialStart()
	{
		tutorialStartTime = TimeManager.Instance.MasterSource.TotalTime + 1;
	}

	public void TutorialChangeGear()
	{
		tutorialChangeGearTime = TimeManager.Instance.MasterSource.TotalTime;
	}
	
	public void TutorialNitro()
	{
		tutorialNitroTime = TimeManager.Instance.MasterSource.TotalTime;
	}
	
	public void TutorialTilt()
	{
		tutorialTiltTime = TimeManager.Instance.MasterSource.TotalTime;
	}
	
	public void TutorialSpecialDrift()
	{
		tutorialSpecialDriftTime = TimeManager.Instance.MasterSource.TotalTime;
	}
	
	public void TutorialSpecialCrash()
	{
		// Adds 0.75 seconds, so the stamp lies ahead of now. The Slalom and TimeAttack setters do
		// the same, while the other setters store the plain current time.
		tutorialSpecialCrashTime = TimeManager.Instance.MasterSource.TotalTime + 0.75f;
	}
	
	public void TutorialSpecialRamp()
	{
		tutorialSpecialRampTime = TimeManager.Instance.MasterSource.TotalTime;
	}
	
	public void TutorialSpecialSlalom()
	{
		tutorialSpecialSlalomTime = TimeManager.Instance.MasterSource.TotalTime + 0.75f;
	}
	
	public void TutorialSpecialTimeAttack()
	{
		tutorialSpecialTimeAttackTime = TimeManager.Instance.MasterSource.TotalTime + 0.75f;
	}
	
	public void TutorialSpecialTwoWheels()
	{
		tutorialSpecialTwoWheelsTime = TimeManager.Instance.MasterSource.TotalTime;
	}
	
	public void TutorialSpecialDriftAtStart()
	{
		tutorialSpecialDriftAtStartTime = TimeManager.Instance.MasterSource.TotalTime;
	}
	
	public void TutorialSpecialRampAtStart()
	{
		tutorialSpecialRampAtStartTime = TimeManager.Instance.MasterSource.TotalTime;
	}
	
	public void TutorialSpecialTwoWheelsAtStart()
	{
		tutorialSpecialTwoWheelsAtStartTime = TimeManager.Instance.MasterSource.TotalTime;
	}

	public void TutorialTapToStartPopup()
	{
		InitTutorialPopup(TutorialType.TapToStart, false, false);
	}
	
	public void TutorialConsumablePopup()
	{
		InitTutorialPopup(TutorialType.Consumable, false, true);
	}
	
	/// <summary>
	/// Creates the repair clip only once and reuses it, but re-centres it and re-resolves every
	/// child on each call. The bar fill comes from the selected vehicle's 0–100 energy scaled to a
	/// fraction; for example, energy 40 gives repairClipWidth 0.4.
	/// </summary>
	private void InitRepairPopup()
	{
		if (mcPopupRepair == null)	mcPopupRepair = new MovieClip(hotRodSwfPath + "mcPopupRepairClass");
		mcPopupRepair.x = ScreenWidth*0.5f;
		mcPopupRepair.y = ScreenHeight*0.5f-70;
		tfPopupRepairTitle = mcPopupRepair.getChildByName<TextField>("tfTitle");
		tfPopupRepairPercent = mcPopupRepair.getChildByName<TextField>("tfPercent");
		tfPopupRepairTimeLeft = mcPopupRepair.getChildByName<TextField>("tfTimeLeft");
		tfPopupRepairExtremeDamage = mcPopupRepair.getChildByName<TextField>("tfExtremeDamage");
		tfPopupRepairTitle.text 				= Localizations.Instance.getString("repair_title");
		tfPopupRepairExtremeDamage.text 		= Localizations.Instance.getString("repair_text");
		CheckDoubleLinePosition(tfPopupRepairExtremeDamage, 18, -146.85f);
		mcPopupRepairIco 						= mcPopupRepair.getChildByName<MovieClip>("mcRepairIco");		
		mcPopupRepairMask 						= mcPopupRepairIco.getChildByName<MovieClip>("mcRepairMask");
		mcPopupRepairOrange 					= mcPopupRepairMask.getChildByName<MovieClip>("mcCarOrange");
		btPopupRepair 							= mcPopupRepair.getChildByName<MovieClip>("btRepair");
		btContinuePopupRepair 					= mcPopupRepair.getChildByName<MovieClip>("btContinue");
		SetupButton(btContinuePopupRepair, 		OnBtContinuePopupRepair);
		SetupBuyButton(btPopupRepair, 			OnBtRepairPopupRelease);
		SetShadowScale(btPopupRepair);
		// The status child stops taking the mouse and the hit-area child takes it, so presses on
		// the repair button land on the hit area.
		btPopupRepair.getChildByName<MovieClip>("mcStatus").mouseEnabled		= false;
		btPopupRepair.getChildByName<MovieClip>("mcHitArea").mouseEnabled		= true;
		btContinuePopupRepair.getChildByName<TextField>("tfLabel").text			= Localizations.Instance.getString("repair_not_now");
		float energy 							= GameCore.Instance.showRoom.selectedVehicle._energy;
		repairClipWidth               			= energy * 0.01f;
		// Turns on clipping for the orange car so that the rectangle written by
		// SetRepairPopupClipRect hides the unfilled part of the bar.
		mcPopupRepairOrange.hasClipRect 		= true;	
		SetRepairPopupClipRect();
		// Receives the raw 0–100 energy here. FillPopupRepairTexts on the next line rewrites the
		// text from the rounded fraction.
		SetRepairEnergyPercText(energy);
		FillPopupRepairTexts(repairClipWidth);
		stage.addChild(mcPopupRepair);
		// The popup is added to the stage but starts hidden. HidePopupRepair also refills the
		// texts, stops the bar sound, clears the repair flags and re-enables the energy manager.
		HidePopupRepair();
	}
	
	/// <summary>
	/// Sets the popup for a fill fraction value. At 1 or more the buy button is ghosted, since
	/// energy is full; below 1 it is wired to OnBtRepairPopupRelease again. The displayed
	/// percentage is value*100 rounded, so 0.374 shows "37%". The price text "2" matches the two
	/// crowns spent in OnBtRepairPopupRelease.
	/// </summary>
	private void FillPopupRepairTexts(float value)
	{
		if ( value >= 1f )
		{
			GhostButton(btPopupRepair);
		}
		else
		{
			SetupBuyButton(btPopupRepair, OnBtRepairPopupRelease);
			SetShadowScale(btPopupRepair);
		}
		repairClipWidth = value;
		SetRepairPopupClipRect();
		// SetRepairEnergyPercText sets this same visibility again from the rounded percentage, and
		// both agree that only zero shows the extreme-damage line.
		tfPopupRepairExtremeDamage.visible 		= value <= 0;
		btPopupRepair.getChildByName<TextField>("tfLabel").text 
			= Localizations.Instance.getString("repair_fix_all");
		btPopupRepair.getChildByName<MovieClip>("mcPriceLabel").getChildByName<TextField>("tfBuyPrice").text
			= "2";
		SetShadowScale(btPopupRepair);
		SetRepairEnergyPercText(Mathf.RoundToInt(value*100f));
		UpdatePopupRepairTimeLeft();
	}
	
	/// <summary>
	/// Works only while the popup is visible. At 100 energy the time-left line is hidden; below 100
	/// it reads "(" plus the time from GetTimeForNextIncrease for this vehicle, formatted by
	/// MillisecondsToTime, plus a localized suffix and ")".
	/// </summary>
	private void UpdatePopupRepairTimeLeft()
	{
		if ( mcPopupRepair != null && mcPopupRepair.visible )
		{
			GameCore gameInstance = GameCore.Instance;
			Classes.VehicleInfo v = gameInstance.showRoom.selectedVehicle;
			tfPopupRepairTimeLeft.visible = v._energy < 100;
			if ( tfPopupRepairTimeLeft.visible )
			{
				tfPopupRepairTimeLeft.text = "(" + StringUtils.MillisecondsToTime(gameInstance.energyManager.GetTimeForNextIncrease(v.id), false) + " " + Localizations.Instance.getString("repair_percentage") + ")" ;
			}
		}
	}
	
	/// <summary>
	/// Called each frame to drain the bar. repairClipWidth drops by dt per call until it reaches
	/// valueToArrive, so going from 0.8 to 0.5 with dt 0.016 takes about 19 calls. The bar sound
	/// starts on the first call and stops on arrival, when both buttons are wired again. The method
	/// returns false while hidden or once the width is below the target.
	/// </summary>
	private bool UpdatePopupRepairDescentAnim(float valueToArrive, float dt)
	{
		if ( mcPopupRepair != null && mcPopupRepair.visible && repairClipWidth >= valueToArrive )
		{
			if (!repairSoundPlaying)
			{
				offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.EnergyBar);
				repairSoundPlaying = true;
			}
			
			repairClipWidth -= dt;
			if (repairClipWidth <= valueToArrive)
			{
				repairClipWidth = valueToArrive;
				
				SetupButton(btContinuePopupRepair, OnBtContinuePopupRepair);
				SetupBuyButton(btPopupRepair, OnBtRepairPopupRelease);
				SetShadowScale(btPopupRepair);				
				offgameSoundsManager.SendMessage("StopGeneralSound", HotRodOffgameSoundsManager.OffgameSound.EnergyBar);
				repairSoundPlaying = false;
			}
			
			int percentage = Mathf.RoundToInt(Mathf.Clamp01(repairClipWidth) * 100);
			SetRepairEnergyPercText(percentage);
			SetRepairPopupClipRect();
			UpdateStatusBarEnergy(percentage);
			// Once the width has snapped to the target, later calls still pass the >= guard,
			// subtract dt and snap back again. From arrival on, every call therefore returns true.
			return repairClipWidth == valueToArrive;
		}
		return false;
	}
	
	/// <summary>
	/// Same drain as UpdatePopupRepairDescentAnim, but it neither rewires the buttons nor updates
	/// the status bar. This suits ShowPopupRepairIngame, which hides both buttons.
	/// </summary>
	public bool UpdatePopupRepairIngameDescentAnim(float valueToArrive, float dt)
	{
		if ( mcPopupRepair != null && mcPopupRepair.visible && repairClipWidth >= valueToArrive )
		{
			if (!repairSoundPlaying)
			{
				offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.EnergyBar);
				repairSoundPlaying = true;
			}
			repairClipWidth -= dt;
			if (repairClipWidth <= valueToArrive)
			{
				repairClipWidth = valueToArrive;
				
				offgameSoundsManager.SendMessage("StopGeneralSound", HotRodOffgameSoundsManager.OffgameSound.EnergyBar);
				repairSoundPlaying = false;
			}
			
			int percentage = Mathf.RoundToInt(Mathf.Clamp01(repairClipWidth) * 100);
			SetRepairEnergyPercText(percentage);
			SetRepairPopupClipRect();
			return repairClipWidth == valueToArrive;
		}
		return false;
	}
	
	/// <summary>
	/// value is a 0–100 percentage. The text turns red at zero and yellow above it, and it is
	/// copied into tfDamage whenever that field is set.
	/// </summary>
	private void SetRepairEnergyPercText(float value)
	{
		tfPopupRepairPercent.textFormat.color			= value <= float.Epsilon ? Color.red : Color.yellow;
		tfPopupRepairPercent.text 						= value.ToString()+"%";
		tfPopupRepairExtremeDamage.visible 				= value <= float.Epsilon;
		if ( tfDamage != null )	tfDamage.text = tfPopupRepairPercent.text;
	}
	
	/// <summary>
	/// The rectangle starts at the orange clip's x and runs from half its height above its y,
	/// spanning the full height. Its width is the fill fraction times the clip width, so 0.4 on a
	/// 200-wide clip gives 80. The 0.00001 floor keeps the width above zero when the bar is empty.
	/// </summary>
	private void SetRepairPopupClipRect()
	{
		float width = repairClipWidth;
		if ( width < 0.00001f ) width = 0.00001f;
		mcPopupRepairOrange.clipRect					= new Rect(mcPopupRepairOrange.x, 
																	mcPopupRepairOrange.y-mcPopupRepairOrange.height*0.5f,
																	width*mcPopupRepairOrange.width, 
																	mcPopupRepairOrange.height);
	}
	
	/// <summary>
	/// Runs each frame and has two jobs. First, 0.5 seconds after a repair completes, it hides the
	/// popup and unlocks input unless the reward page is showing. Second, while repairing, it keeps
	/// the energy manager off and raises the bar by half the frame's DeltaTime up to repairMaxTemp.
	/// Going from 0 to 1 therefore takes about two seconds.
	/// </summary>
	private void UpdatePopupRepairRiseAnim()
	{
		float timeNow = TimeManager.Instance.MasterSource.TotalTime;
		if ( repairCompletedTime > 0 && timeNow - repairCompletedTime > 0.5f )
		{
			repairCompletedTime = -1f;
			HidePopupRepair();
			if ( State != RewardPage )	UnlockInput();
		}
	
		if ( repairing )
		{
			GameCore.Instance.energyManager.DeactivateEnergyManager();
			if ( mcPopupRepair.visible )
			{
				if (!repairSoundPlaying)
				{
					offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.EnergyBar);
					repairSoundPlaying = true;
				}
				float value = TimeManager.Instance.MasterSource.DeltaTime * 0.5f;
				float maxTemp = repairMaxTemp;
				tfPopupRepairExtremeDamage.visible 		= repairMaxTemp <= 0;
				// If the bar is already at or above the target, the fill step is skipped and
				// completion runs on this same frame.
				bool arrived = repairClipWidth >= maxTemp;
				if ( !arrived )
				{
					repairClipWidth += value;
					if ( repairClipWidth > maxTemp )
					{
						repairClipWidth = maxTemp;
						arrived = true;
					}
					SetRepairEnergyPercText(Mathf.RoundToInt(Mathf.Clamp01(repairClipWidth) * 100));
					SetRepairPopupClipRect();
				}
				if ( arrived )
				{
					GameCore.Instance.energyManager.ActivateEnergyManager();
					offgameSoundsManager.SendMessage("StopGeneralSound", HotRodOffgameSoundsManager.OffgameSound.EnergyBar);
					offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.CarRepaired);
					repairSoundPlaying = false;
					repairing 								= false;
					repairClipWidth 						= maxTemp;
					SetRepairPopupClipRect();
					// Below a full bar the buy button stays active for another purchase; at full
					// it is ghosted with the fixed price and label.
					if ( maxTemp < 1 )
					{
						SetupBuyButton(btPopupRepair, OnBtRepairPopupRelease);
						SetShadowScale(btPopupRepair);
					}
					else
					{
						GhostButton(btPopupRepair);
						btPopupRepair.getChildByName<MovieClip>("mcPriceLabel").getChildByName<TextField>("tfBuyPrice").text
							= "2";
						btPopupRepair.getChildByName<TextField>("tfLabel").text 
							= Localizations.Instance.getString("repair_fix_all");
					}
					// Stamping the completion time arms the 0.5-second auto-hide at the top of
					// this method on later frames.
					repairCompletedTime 					= timeNow;
					// Reads whether the buy button's current frame label is "gh". When it is, the
					// continue button is labelled as a plain continue rather than "not now".
					bool isGhostState						= btPopupRepair.currentLabel.Equals("gh");
					SetupButton(btContinuePopupRepair, 		OnBtContinuePopupRepair);
					SetShadowScale(btPopupRepair);
					btContinuePopupRepair.getChildByName<TextField>("tfLabel").text 
											= isGhostState ? Localizations.Instance.getString("btContinue") : Localizations.Instance.getString("repair_not_now");
					
				}
				UpdateStatusBarEnergy(Mathf.RoundToInt(Mathf.Clamp01(repairClipWidth) * 100));
			}
		}
	}
	
	/// <summary>
	/// Syncs the fill and the percentage text without animation, but only while the popup exists
	/// and is hidden. Nothing changes if it has not been created yet.
	/// </summary>
	private void UpdateRepairClipScale(float value)
	{
		if ( mcPopupRepair != null && ! mcPopupRepair.visible )
		{
			repairClipWidth = value;
			SetRepairEnergyPercText(Mathf.RoundToInt(Mathf.Clamp01(repairClipWidth) * 100));
		}
	}
	
	/// <summary>
	/// Energy on start is 0–100 and is scaled to a fraction. The popup is made visible before
	/// FillPopupRepairTexts, so the time-left line may be shown there; it is then hidden together
	/// with both buttons, which leaves a display-only bar for the in-game descent.
	/// </summary>
	public void ShowPopupRepairIngame( float _energyOnStart )
	{
		stage.addChild(mcPopupRepair);
		mcPopupRepair.visible = true;
		FillPopupRepairTexts(_energyOnStart*0.01f);
		tfPopupRepairTimeLeft.visible = false;
		btPopupRepair.visible = false;
		btContinuePopupRepair.visible = false;
	}
	
	public void HidePopupRepairIngame( )
	{
		stage.removeChild(mcPopupRepair);
		mcPopupRepair.visible = false;
	}
	
	/// <summary>
	/// On the reward page, the first show sets the reward flags, fills from energyOnStart and
	/// stamps rewardRepairPopupWaitToShowTime. Later shows skip that block. Moving the popup to
	/// index numChildren brings it to the top of the stage.
	/// </summary>
	private void ShowPopupRepair( )
	{	
		if ( State == RewardPage && ! rewardRepairPopupShowed )
		{
			showingRepairPopup 					= true;
			rewardRepairPopupShowed 			= true;
			rewardRepairPopupCompleted 			= false;
			FillPopupRepairTexts(energyOnStart*0.01f);
			rewardRepairPopupWaitToShowTime 	= TimeManager.Instance.MasterSource.TotalTime;
		}
		mcPopupRepair.visible 							= true;
		btPopupRepair.visible 							= true;
		btContinuePopupRepair.visible 					= true;
		stage.setChildIndex(mcPopupRepair, stage.numChildren);
		if (State != RewardPage)
		{
		 	GameCore gameInstance = GameCore.Instance;
		 	// Away from the reward page, a vehicle at zero energy while _firstTimeCarDestroyed is
		 	// set also opens the first-time destroyed-car negative popup.
		 	if (gameInstance._firstTimeCarDestroyed && gameInstance.showRoom.selectedVehicle._energy <= 0)
		  		ShowPopupNegativePubPage(NegativePopupType.firstTime_CarDestroyed, string.Empty);
		}
		
		// The garage camera's orbit is turned off while the popup shows, and HidePopupRepair turns
		// it back on.
		if ( State == GaragePage )
			GameObject.FindGameObjectWithTag("MainCamera").GetComponent<GarageCam>().camOrbit.enabled = false;
	}
	
	private void HidePopupRepair()
	{
		float energy 									= GameCore.Instance.showRoom.selectedVehicle._energy;
		FillPopupRepairTexts(energy*0.01f);
		offgameSoundsManager.SendMessage("StopGeneralSound", HotRodOffgameSoundsManager.OffgameSound.EnergyBar);
		mcPopupRepair.visible 							= false;
		repairing 										= false;
		repairCompletedTime 							= -1;
		GameCore.Instance.energyManager.ActivateEnergyManager();
		FillStatusBar();
		if ( State == GaragePage )
			GameObject.FindGameObjectWithTag("MainCamera").GetComponent<GarageCam>().camOrbit.enabled = true;
	}
	
	/// <summary>
	/// Acts only when the press began on this same button and input is enabled. On the reward page
	/// during the maintenance tutorial, closing stamps tutorialMaintenanceTime.
	/// </summary>
	private void OnBtContinuePopupRepair(CEvent evt)
	{
		if ( lastMouseDownTarget != evt.currentTarget )	return;
		if ( ! inputEnabled ) return;
		GameSounds.Instance.PlayClickSound();
		ReleaseCommonControls(evt.currentTarget as MovieClip);		
		HidePopupRepair();
		if ( State == RewardPage && GameCore.Instance._tutorialMaintenance )
		{
			tutorialMaintenanceTime = TimeManager.Instance.MasterSource.TotalTime;
		} 
	}
	
	/// <summary>
	/// A full repair costs two crowns. With enough crowns the energy is set to 100 and saved at
	/// once, and the energy manager is reset. repairMaxTemp 1 with repairing true then lets
	/// UpdatePopupRepairRiseAnim animate the bar from its current fill up to full. Without enough
	/// crowns the popup closes and the crown shop opens.
	/// </summary>
	private void OnBtRepairPopupRelease(CEvent evt)
	{
		if ( lastMouseDownTarget != evt.currentTarget )	return;
		if ( ! inputEnabled ) return;
		ReleaseCommonControls(evt.currentTarget as MovieClip);
		GameSounds.Instance.PlayClickSound();
		
		GameCore gameInstance	= GameCore.Instance;
		if ( gameInstance.Crowns >= 2 )
		{
			gameInstance.SpendCrowns(2);
			gameInstance.SavePlayerPrefsStatus();
			gameInstance.showRoom.selectedVehicle._energy 	= 100;
			gameInstance.showRoom.selectedVehicle.SaveEnergyPlayerPrefs();
			gameInstance.energyManager.Reset();
			FillStatusBar();
			
			repairMaxTemp									= 1f;
			repairing 										= true;
			repairCompletedTime 							= -1;
		}
		else
		{
			HidePopupRepair();
			ShowShopPopup(CurrencyType.Crowns, Localizations.Instance.getString("popup_no_crowns"));
			if ( State == RewardPage && GameCore.Instance._tutorialMaintenance )
			{
				tutorialMaintenanceTime = TimeManager.Instance.MasterSource.TotalTime;
			} 
		}
	}
	
	/// <summary>
	/// Reuses the clip once it exists. Each call re-adds it to the stage and wires the three
	/// buttons again, which is why ShowSocialPopup calls it every time.
	/// </summary>
	private void InitSocialPopup()
	{
		if (mcSocialPopup == null)	mcSocialPopup = new MovieClip(hotRodSwfPath + "mcPopupShareClass");
		mcSocialPopup.x = ScreenWidth*0.5f;
		mcSocialPopup.y = ScreenHeight*0.5f;
		
		btSocialTW 	= mcSocialPopup.getChildByName<MovieClip>("btSocialTW");
		btSocialFB 	= mcSocialPopup.getChildByName<MovieClip>("btSocialFB");
		btSocialClose	= mcSocialPopup.getChildByName<MovieClip>("btClose");
		
		SetupButton(btSocialFB, OnBtSocialFacebookRelease);
		SetupButton(btSocialTW, OnBtSocialTwitterRelease);
		SetupButton(btSocialClose, OnBtSocialCloseRelease);
		stage.addChild(mcSocialPopup);
	}
	
	/// <summary>
	/// Removing the clip from the stage means the next show must add it again, which
	/// InitSocialPopup does.
	/// </summary>
	private void HideSocialPopup()
	{
		mcSocialPopup.visible = false;
		stage.removeChild(mcSocialPopup);
	}
	
	public void ShowSocialPopup()
	{
		InitSocialPopup();
		mcSocialPopup.visible = true;
	}
	
	/// <summary>
	/// Builds a share message from the base text, a part chosen by gameplay type, and a closing
	/// text. Gameplay types with no case here get only the base and the closing. The message is
	/// sent as a tweet with a fixed link.
	/// </summary>
	private void OnBtSocialTwitterRelease(CEvent evt)
	{
		if ( lastMouseDownTarget != evt.currentTarget )	return;
		ReleaseCommonControls(evt.currentTarget as MovieClip);
		GameSounds.Instance.PlayClickSound();

		GameCore.Instance.OnUnloadResources();
		
		if ( lastMouseDownTarget != evt.currentTarget )	return;
		ReleaseCommonControls(evt.currentTarget as MovieClip);
		GameSounds.Instance.PlayClickSound();
		
		GameCore.Instance.OnUnloadResources();
		
		string text = Localizations.Instance.getString("share_new_result");
		
		switch(gameplayType)
		{
			case Gameplay.GameplayType.SLALOM:
				// Time-based results use the finish time formatted by MillisecondsToTime with the
				// first three characters dropped. Distance-based ones append rewCounterMeters.
				text	= text + Localizations.Instance.getString("share_pins") + StringUtils.MillisecondsToTime(rewTimeAtFinish, true).Substring(3)+ ". ";
				break;
				
			case Gameplay.GameplayType.HAYBALE:
				text 	= text + Localizations.Instance.getString("share_crates") + StringUtils.MillisecondsToTime(rewTimeAtFinish, true).Substring(3)+ ". ";
				break;
				
			case Gameplay.GameplayType.RAMP:
				text 	= text + Localizations.Instance.getString("share_jump") + rewCounterMeters + Localizations.Instance.getString("share_jump_end");
				break;
			case Gameplay.GameplayType.TWOWHEELS:
				text 	= text + Localizations.Instance.getString("share_two_wheels") + rewCounterMeters  + Localizations.Instance.getString("share_jump_end");
				break;

			case Gameplay.GameplayType.DRIFT:
				text 	= text + Localizations.Instance.getString("share_drift") + rewCounterMeters + Localizations.Instance.getString("share_drift_end");
				break;
				
			case Gameplay.GameplayType.RACE:
				text 	= text + Localizations.Instance.getString("share_challenge") + StringUtils.MillisecondsToTime(rewTimeAtFinish, true).Substring(3)+ ". ";
				break;
			
			case Gameplay.GameplayType.TIMEATTACK:
				text 	= text + Localizations.Instance.getString("share_timeattack") + StringUtils.MillisecondsToTime(rewTimeAtFinish, true).Substring(3)+ ". ";
				break;
		}
		text += Localizations.Instance.getString("share_new_result_end_android"); 	
		
		TWBindings.SendTweet(text, "http://links.example/hotrod");
	}
	
	/// <summary>
	/// Builds the same message as the tweet handler and opens a feed dialog. The message goes in as
	/// the description, along with a localized name and caption, a fixed picture and a fixed link.
	/// </summary>
	private void OnBtSocialFacebookRelease(CEvent evt)
	{
		if ( lastMouseDownTarget != evt.currentTarget )	return;
		ReleaseCommonControls(evt.currentTarget as MovieClip);
		GameSounds.Instance.PlayClickSound();
		
		GameCore.Instance.OnUnloadResources();
		
		string text = Localizations.Instance.getString("share_new_result");
		
		switch(gameplayType)
		{
			case Gameplay.GameplayType.SLALOM:
				text	= text + Localizations.Instance.getString("share_pins") 
						+ StringUtils.MillisecondsToTime(rewTimeAtFinish, true).Substring(3)+ ". ";
				break;
				
			case Gameplay.GameplayType.HAYBALE:
				text 	= text + Localizations.Instance.getString("share_crates") 
						+ StringUtils.MillisecondsToTime(rewTimeAtFinish, true).Substring(3)+ ". ";
				break;
				
			case Gameplay.GameplayType.RAMP:
				text 	= text + Localizations.Instance.getString("share_jump") + rewCounterMeters 
					+ Localizations.Instance.getString("share_jump_end");
				break;
			case Gameplay.GameplayType.TWOWHEELS:
				text 	= text + Localizations.Instance.getString("share_two_wheels") + rewCounterMeters 
					+ Localizations.Instance.getString("share_jump_end");
				break;
				
			case Gameplay.GameplayType.DRIFT:
				text 	= text + Localizations.Instance.getString("share_drift") + rewCounterMeters 
					+ Localizations.Instance.getString("share_drift_end");
				break;
				
			case Gameplay.GameplayType.RACE:
				text 	= text + Localizations.Instance.getString("share_challenge") 
						+ StringUtils.MillisecondsToTime(rewTimeAtFinish, true).Substring(3)+ ". ";
				break;
			
			case Gameplay.GameplayType.TIMEATTACK:
				text 	= text + Localizations.Instance.getString("share_timeattack") 
						+ StringUtils.MillisecondsToTime(rewTimeAtFinish, true).Substring(3)+ ". ";
				break;
		}
		text += Localizations.Instance.getString("share_new_result_end_android"); 
		
		Dictionary<string,string> parameters = new Dictionary<string, string>();
		parameters.Add("name"			, Localizations.Instance.getString("fb_feed_name"));
		parameters.Add("caption"		, Localizations.Instance.getString("fb_feed_caption"));
		parameters.Add("picture"		, "http://static.cdn.example/iphone/assets/hotrod/hotrod_icon.png");
		parameters.Add("description"	, text);
		parameters.Add("link"			, "https://www.facebook.com/hotrodracers");
		
		// properties is sent as a JSON string: one object with a single entry whose value holds
		// the text and href of a link. The writer is disposed only after its text has been read.
		JSonWriter writer	= new JSonWriter();
		Dictionary<string, object> propertiesDic	= new Dictionary<string, object>();
		propertiesDic.Add("On Play Store", new Dictionary<string, string>(){ {"text", "http://links.example/hotrod" }, { "href", "http://links.example/hotrod" } });
		writer.Write(propertiesDic);
		string propertiesJson		= writer.ToString();
		writer.Dispose();
		parameters.Add("properties", propertiesJson);
		DALTETEC.Norronor.FBBindings.OpenDialog("feed", parameters);
		
	}
	
	private void OnBtSocialCloseRelease(CEvent evt)
	{
		if ( lastMouseDownTarget != evt.currentTarget )	return;
		ReleaseCommonControls(evt.currentTarget as MovieClip);
		HideSocialPopup();
	}
	
	/// <summary>
	/// Creates the centre popup once and shows icon frame 1; on every call it re-adds the popup to
	/// the stage and rewires it. isAir is fixed true here, so the Ok clip is the close button and
	/// the Web variant stays hidden.
	/// </summary>
	private void InitSharePopup()
	{
		bool isAir										= true;
		if (mcSharePopup == null)
		{
			mcSharePopup = new MovieClip(hotRodSwfPath + "mcPopupCenterClass");
			mcSharePopup.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(1);
		}
		stage.addChild(mcSharePopup);
		mcSharePopup.x = ScreenWidth*0.5f;
		mcSharePopup.y = ScreenHeight*0.5f;
		tfShareTitle = mcSharePopup.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText");
		tfShareTitle.text = Localizations.Instance.getString("share_title");
		btShareTW = mcSharePopup.getChildByName<MovieClip>("btSocialTW");
		btShareFB = mcSharePopup.getChildByName<MovieClip>("btSocialFB");
		
		MovieClip mcAir = mcSharePopup.getChildByName<MovieClip>("mcPopupNegativePubPageOk");	
		MovieClip mcWeb = mcSharePopup.getChildByName<MovieClip>("mcPopupNegativePubPageOkWeb");		
		mcAir.visible		= isAir;
		mcWeb.visible		= !isAir;
		
		btShareClose	= isAir ? mcAir : mcWeb;
		
		SetupButton(btShareFB, OnBtShareFacebookRelease);
		SetupButton(btShareTW, OnBtShareTwitterRelease);
		SetupButton(btShareClose, OnBtShareCloseRelease);
		btShareClose.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("close");
	}
	
	private void HideSharePopup()
	{
		mcSharePopup.visible = false;
		stage.removeChild(mcSharePopup);
	}
	
	/// <summary>
	/// Records whether input was enabled before UnlockInput runs. Each social button is shown only
	/// when its text is non-empty, so the empty defaults hide both, while null would throw at
	/// Length. textToShare takes only the first social text.
	/// </summary>
	private void ShowSharePopup(SharePopupType type, string txt, string socialFbText = "", string socialTwText = "")
	{
		inputEnabledBeforeSharePopup 					= inputEnabled;
		UnlockInput();
		sharePopupType									= type;
		InitSharePopup();
		bool hasFbText									= socialFbText.Length > 0;
		bool hasTwText									= socialTwText.Length > 0;
		textToShare										= socialFbText;
		tfShareTitle.text								= txt;
		btShareFB.visible								= hasFbText;
		btShareTW.visible								= hasTwText;
		mcSharePopup.visible							= true;
	}
}
