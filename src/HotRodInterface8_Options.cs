/*
 * Builds and runs the options page. On enter it creates the page clip once, scales it to the
 * screen, adds it to the stage, fetches its buttons into fields, binds handlers and syncs the
 * sound and music icons with SoundsManager. It also prepares a centred popup and starts a fade.
 * Exec advances the fade and the repair popup each tick, and Exit disables buttons, removes both
 * clips from the stage and re-enables the garage camera orbit.
 */
using System.Collections;


using UnityEngine;



using Json = CodeTitans.JSon;

using pumpkin.display;
using pumpkin.events;
using pumpkin.text;

using DALTETEC.UI;
using DALTETEC.Core;

using Os = System.Collections.Hashtable;

/// <summary>
/// Handles the options page functionality: sound and music toggles
/// and button behavior.
/// </summary>
public partial class HotRodInterface : UIController
{			
	private void OnOptionsPageEnter(UIController self, float time)
	{		
		// The overlay camera name is set before the overlay instance's stage is read and stored
		// for this page.
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
		
		stage = MovieClipOverlayCameraBehaviour.instance.stage;
		
		bool episodesMenuEnabled = true;
		
		if (episodesMenuEnabled == false)
		{
			GameObject.FindGameObjectWithTag("MainCamera").GetComponent<GarageCam>().camOrbit.ResetDragging();
		    GameObject.FindGameObjectWithTag("MainCamera").GetComponent<GarageCam>().camOrbit.enabled = false;
		}
		
		// Created on the first visit only; later visits reuse the same clip.
		if (mcOptionsPage == null)
		{
			mcOptionsPage = new MovieClip(hotRodSwfPath + "mcPageOptionsClass");
		}		
		
		mcOptionsPage.getChildByName<MovieClip>("mcPanelOptions").getChildByName<MovieClip>("mcPopupBigSprite").getChildByName<MovieClip>("mcDoubleBg").visible = false;
				
		// Local size is the Android screen size divided by stage scale, e.g. a width of 1280 at
		// scaleX 2 gives 640.
		mcOptionsPage.getMovieClipLayout().localScreenSize = 
			new Vector2(androidScreenWidth / stage.scaleX, androidScreenHeight / stage.scaleY);
		
		mcOptionsPage.getChildByName<MovieClip>("mcPanelOptions").visible = true;
		
		// Added on every enter, which is why Exit removes it.
		stage.addChild(mcOptionsPage);		
		
		if (episodesMenuEnabled)
		{
			DisableCamera();
		}
		
		btOptionsBack = mcOptionsPage.getChildByName<MovieClip>("btBack");
		
		mcPanelOptions = mcOptionsPage.getChildByName<MovieClip>("mcPanelOptions");
		btRestorePurchases = mcOptionsPage.getChildByName<MovieClip>("btRestorePurchases");
		btMusicOff = mcPanelOptions.getChildByName<MovieClip>("btMusicOff");
		btMusicOn = mcPanelOptions.getChildByName<MovieClip>("btMusicOn");
		btSoundOff = mcPanelOptions.getChildByName<MovieClip>("btSoundOff");
		btSoundOn = mcPanelOptions.getChildByName<MovieClip>("btSoundOn");
		
		btOptionsHelp = mcPanelOptions.getChildByName<MovieClip>("btHelp");
		btCredits = mcPanelOptions.getChildByName<MovieClip>("btCredits");
		btStats = mcPanelOptions.getChildByName<MovieClip>("btStats");
		
		btInfo = mcPanelOptions.getChildByName<MovieClip>("btInfo");
		
		tfOptionsTitle = mcPanelOptions.getChildByName<TextField>("tfTitle");
		tfOptionsTitle.text = Localizations.Instance.getString("options_title");
		
		SetupButton(btRestorePurchases, OnBtRestorePurchaseRelease);
		
		// Only the "Off" clips get handlers, and each one toggles its setting in both directions.
		SetupButton(btMusicOff, OnMusicOnOffRelease);
		SetupButton(btSoundOff, OnSoundOnOffRelease);
		
		SetupButton(btCredits, OnOptionsBtCreditsRelease);		
		SetupButton(btStats, OnBtStatsRelease);
		
		SetupButton(btInfo, OnBtInfoRelease);
		
		SetupButton(btOptionsBack, OnBtBackToStartPageRelease);
		
		// Each icon shows its "on" or "off" frame from the current SoundsManager flag.
		btSoundOff.getChildByName<MovieClip>("mcSoundIcon").gotoAndStop(SoundsManager.Instance.SoundsActive ? "on" : "off");
		btMusicOff.getChildByName<MovieClip>("mcMusicIcon").gotoAndStop(SoundsManager.Instance.MusicActive ? "on" : "off");
			
		btRestorePurchases.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btRestorePurchases");
	
		btInfo.visible = false;
		
		// Fixed offsets put the four visible panel buttons in a row: music, sound, stats, credits
		// from left to right.
		btMusicOff.x = -202.55f;
		btSoundOff.x = -67.95f;
		btCredits.x = 202.55f;
		btStats.x = 67.299995f;
		
		// Restore purchases and info are bound above but left hidden.
		btRestorePurchases.visible = false;
		
		InitStatusBar(mcOptionsPage.getChildByName<MovieClip>("mcTopStatusBar"));
				
		InitNorronorLogo(mcOptionsPage);
		
		// Back is disabled and rebound to OnBtBackToStartPage after its earlier binding in this
		// method.
		DisableButton(btOptionsBack);
		SetupButton(btOptionsBack, OnBtBackToStartPage);
		
		// popups
		if (mcPopupNegativePubPage == null)
		{
			// Built once, then re-centred and re-added hidden on every visit.
			mcPopupNegativePubPage = new MovieClip(hotRodSwfPath + "mcPopupCenterClass");
		}
		mcPopupNegativePubPage.x = ScreenWidth * 0.5f;
		mcPopupNegativePubPage.y = ScreenHeight * 0.5f;
		stage.addChild(mcPopupNegativePubPage);
		mcPopupNegativePubPage.visible = false;
		
		MovieClip mcPopupNegativePubPageOkAndroid = mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupNegativePubPageOk");
		MovieClip mcPopupNegativePubPageOkIos = mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupNegativePubPageOkWeb");
		
		mcPopupNegativePubPageOkAndroid.visible = true;
		mcPopupNegativePubPageOkIos.visible = false;
		
		// The first of the two OK clips is shown and kept in mcPopupNegativePubPageOk; the other
		// is hidden.
		mcPopupNegativePubPageOk = mcPopupNegativePubPageOkAndroid;

		btHelpOptions = mcPanelOptions.getChildByName<MovieClip>("btHelpWeb");
		// The web help button is bound but starts hidden.
		btHelpOptions.visible = false;
		SetupButton(btHelpOptions, OnBtHelpOptionsRelease);
	
		InitializeFade();
		// The fade started here is advanced each tick by OnOptionsPageExec.
		StartFadeOutFadeIn(0.25f, 0.5f);
    }
	
	/// <summary>
	/// Per-tick update: runs the fade and the repair popup's rise animation and countdown using the
	/// frame time.
	/// </summary>
	private void OnOptionsPageExec(UIController self, float time)
	{	
		UpdateFadeOutFadeIn(time);
		UpdateFade();
		UpdatePopupRepairRiseAnim();
		UpdatePopupRepairTimeLeft();
    }
	
	/// <summary>
	/// Undoes Enter: disables the bound buttons, removes the page and popup from the stage, resets
	/// the fade, hides help and turns the camera orbit back on.
	/// </summary>
	private void OnOptionsPageExit(UIController self, float time)
	{
		bool episodesMenuEnabled = true;
		
		if (episodesMenuEnabled)
		{
			EnableCamera();
		}
		
		DisableButton(btMusicOff);
		DisableButton(btSoundOff);		
		
		DisableButton(btOptionsBack);
		
		stage.removeChild(mcOptionsPage);
		stage.removeChild(mcPopupNegativePubPage);
		
		ResetFade();
		
		HideHelpPopup();
		
		// The orbit is re-enabled on every exit.
		GameObject.FindGameObjectWithTag("MainCamera").GetComponent<GarageCam>().camOrbit.enabled = true;
	}
	
	/// <summary>
	/// Back handler: after the press check and control reset, it sends the game to the start page
	/// with false.
	/// </summary>
	private void OnBtBackToStartPageRelease(CEvent evt)
	{						
		if (lastMouseDownTarget != evt.currentTarget)
			return;
	
		ReleaseCommonControls(evt.currentTarget as DisplayObject);
        
        GameSounds.Instance.PlayClickSound();
        
        GameCore.Instance.ReturnToStartPage(false);
	}
	
	/// <summary>
	/// Sound toggle: flips SoundsManager.SoundsActive, then redraws the icon from the flag read
	/// back after the change.
	/// </summary>
	private void OnSoundOnOffRelease(CEvent evt)
	{	
		if (lastMouseDownTarget != evt.currentTarget)
			return;
	
		ReleaseCommonControls(evt.currentTarget as DisplayObject);
        
        GameSounds.Instance.PlayClickSound();
		
		SoundsManager.Instance.SoundsActive = !SoundsManager.Instance.SoundsActive;
		
		btSoundOff.getChildByName<MovieClip>("mcSoundIcon").gotoAndStop(SoundsManager.Instance.SoundsActive ? "on" : "off");
	}

	/// <summary>
	/// Music toggle: same pattern as the sound toggle, using MusicActive and the music icon.
	/// </summary>
	private void OnMusicOnOffRelease(CEvent evt)
	{
		if (lastMouseDownTarget != evt.currentTarget)
			return;
	
		ReleaseCommonControls(evt.currentTarget as DisplayObject);
        
        GameSounds.Instance.PlayClickSound();
		
		SoundsManager.Instance.MusicActive = !SoundsManager.Instance.MusicActive;

		btMusicOff.getChildByName<MovieClip>("mcMusicIcon").gotoAndStop(SoundsManager.Instance.MusicActive ? "on" : "off");
	}
	
	private void OnBtStatsRelease(CEvent evt)
	{
		if (lastMouseDownTarget != evt.currentTarget)
			return;
	
		ReleaseCommonControls(evt.currentTarget as DisplayObject);
        
        GameSounds.Instance.PlayClickSound();		
		
		// Assigning State hands control to the stats page.
		State = StatsPage;
	}
}
