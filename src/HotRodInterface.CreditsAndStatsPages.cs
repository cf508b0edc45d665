/*
 * Runs the credits, statistics, empty and no-interface pages of this UI controller as enter, exec
 * and exit handlers, plus the button handlers that move between pages. Each enter handler creates
 * or reuses its movie clips, adds them to the overlay stage, switches off the garage camera and
 * starts a fade. Each exec handler advances that fade and the repair popup every frame, and each
 * exit handler removes the clips and switches the camera back on. Button handlers act only when
 * the release lands on the control that was pressed. The stats page fills three panels from the
 * user profile and places them in a horizontal snapping scroller, and the scroller's snap index
 * decides which arrow buttons are visible.
 */
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using DALTETEC.Core;
using DALTETEC.UI;
using DALTETEC.uniSWF;
using UnityEngine;

public partial class HotRodInterface : UIController
{
	/// <summary>
	/// Hides the options panel and opens the help popup; the controller state is not changed here.
	/// </summary>
	private void OnBtHelpOptionsRelease(CEvent evt)
	{
		// A release on a different control than the one pressed is ignored, so sliding off a
		// button cancels it; every handler below uses the same guard.
		if (lastMouseDownTarget != evt.currentTarget)
		{
			return;
		}
		ReleaseCommonControls(evt.currentTarget as DisplayObject);
		GameSounds.Instance.PlayClickSound();
		mcOptionsPage.getChildByName<MovieClip>("mcPanelOptions").visible = false;
		ShowHelpPopup();
	}

	/// <summary>
	/// Gives only the pressed-state reset and click feedback; no other action follows.
	/// </summary>
	private void OnBtInfoRelease(CEvent evt)
	{
		if (lastMouseDownTarget != evt.currentTarget)
		{
			return;
		}
		ReleaseCommonControls(evt.currentTarget as DisplayObject);
		GameSounds.Instance.PlayClickSound();
	}

	private void OnOptionsBtCreditsRelease(CEvent evt)
	{
		if (lastMouseDownTarget != evt.currentTarget)
		{
			return;
		}
		ReleaseCommonControls(evt.currentTarget as DisplayObject);
		GameSounds.Instance.PlayClickSound();
		// Moves the controller to the credits state, whose enter handler below builds the credits
		// screen.
		base.State = CreditsPage;
	}

	/// <summary>
	/// Like OnBtInfoRelease, this only gives press feedback.
	/// </summary>
	private void OnBtRestorePurchaseRelease(CEvent evt)
	{
		if (lastMouseDownTarget != evt.currentTarget)
		{
			return;
		}
		ReleaseCommonControls(evt.currentTarget as DisplayObject);
		GameSounds.Instance.PlayClickSound();
	}

	/// <summary>
	/// Uses the stats page layout as a backdrop, hiding its map and arrows, and centres the credits
	/// panel over it. It also prepares a hidden centred popup and starts a fade.
	/// </summary>
	private void OnCreditsPageEnter(UIController self, float time)
	{
		bool isXtremeGame = true;
		// Orbiting is stopped while this page is shown, and OnCreditsPageExit turns it back on.
		GameObject.FindGameObjectWithTag("MainCamera").GetComponent<GarageCam>().camOrbit.enabled = false;
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
		stage = MovieClipOverlayCameraBehaviour.instance.stage;
		// Clips are created once and cached in fields, so entering the page again only re-adds
		// them to the stage.
		if (mcCreditsPage == null)
		{
			mcCreditsPage = new MovieClip(hotRodSwfPath + "mcPageStatsClass");
		}
		// The layout size is in stage units: the device pixel size divided by the stage scale. For
		// example, 1280 pixels at a scaleX of 2 gives 640.
		mcCreditsPage.getMovieClipLayout().localScreenSize = new Vector2((float)androidScreenWidth / stage.scaleX, (float)androidScreenHeight / stage.scaleY);
		stage.addChild(mcCreditsPage);
		if (isXtremeGame)
		{
			DisableCamera();
		}
		if (mcCreditsPanel == null)
		{
			mcCreditsPanel = new MovieClip(hotRodSwfPath + "mcPanelCreditsClass");
		}
		mcCreditsPanel.x = ScreenWidth * 0.5f;
		mcCreditsPanel.y = ScreenHeight * 0.5f;
		stage.addChild(mcCreditsPanel);
		mcCreditsPanel.getChildByName<MovieClip>("mcPopupBigSprite").getChildByName<MovieClip>("mcDoubleBg").visible = false;
		InitStatusBar(mcCreditsPage.getChildByName<MovieClip>("mcTopStatusBar"));
		FillStatusBar();
		// Rebinds btBack to OnBtBackToOptionPage, so going back from the credits returns to the
		// options page.
		DisableButton(btBack);
		SetupButton(btBack, OnBtBackToOptionPage);
		mcCreditsPanel.getChildByName<TextField>("tfTitle").text = Localizations.Instance.getString("credits_text_1");
		mcCreditsPanel.getChildByName<TextField>("tfCredits1").text = Localizations.Instance.getString("credits_text_2");
		mcCreditsPanel.getChildByName<TextField>("tfCredits2").text = Localizations.Instance.getString("credits_text_3");
		mcCreditsPanel.getChildByName<TextField>("tfCreditsVersion").text = "VER 1.0.3";
		mcCreditsPanel.getChildByName<TextField>("tfCreditsVersion").visible = false;
		mcCreditsPage.getChildByName<MovieClip>("mcMap").visible = false;
		mcCreditsPage.getChildByName<MovieClip>("btLeft").visible = false;
		mcCreditsPage.getChildByName<MovieClip>("btRight").visible = false;
		mcCreditsPage.getChildByName<MovieClip>("mcHint").getChildByName<TextField>("tfHint").text = Localizations.Instance.getString("credits_text_4");
		// The hint is centred horizontally and placed at 85% of the screen height, for example y =
		// 918 on a screen 1080 high.
		mcCreditsPage.getChildByName<MovieClip>("mcHint").x = ScreenWidth * 0.5f;
		mcCreditsPage.getChildByName<MovieClip>("mcHint").y = ScreenHeight * 0.85f;
		// The stats page shares this popup field. Each enter handler adds the popup to the stage
		// hidden, and each exit handler removes it.
		if (mcPopupNegativePubPage == null)
		{
			mcPopupNegativePubPage = new MovieClip(hotRodSwfPath + "mcPopupCenterClass");
		}
		mcPopupNegativePubPage.x = ScreenWidth * 0.5f;
		mcPopupNegativePubPage.y = ScreenHeight * 0.5f;
		stage.addChild(mcPopupNegativePubPage);
		mcPopupNegativePubPage.visible = false;
		MovieClip okButton = mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupNegativePubPageOk");
		MovieClip webOkButton = mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupNegativePubPageOkWeb");
		okButton.visible = isXtremeGame;
		webOkButton.visible = !isXtremeGame;
		// isXtremeGame is always true here, so the plain OK button is the one shown and kept as
		// mcPopupNegativePubPageOk, and the web variant stays hidden.
		mcPopupNegativePubPageOk = ((!isXtremeGame) ? webOkButton : okButton);
		// The fade is initialised before the 0.25 and 0.5 fade-out/fade-in starts.
		// OnCreditsPageExec then advances it each frame.
		InitializeFade();
		StartFadeOutFadeIn(0.25f, 0.5f);
		mcDaltetecLogo = mcCreditsPanel.getChildByName<MovieClip>("mcDaltetecLogo");
	}

	/// <summary>
	/// Runs every frame while credits are shown: it advances the fade and the repair popup's rise
	/// animation and time display.
	/// </summary>
	private void OnCreditsPageExec(UIController self, float time)
	{
		UpdateFade();
		UpdateFadeOutFadeIn(time);
		UpdatePopupRepairRiseAnim();
		UpdatePopupRepairTimeLeft();
	}

	/// <summary>
	/// Removes each clip added on enter, plus mcPopupRepair. It then resets the fade and restores
	/// the camera and its orbit.
	/// </summary>
	private void OnCreditsPageExit(UIController self, float time)
	{
		stage.removeChild(mcCreditsPage);
		stage.removeChild(mcCreditsPanel);
		stage.removeChild(mcPopupRepair);
		stage.removeChild(mcPopupNegativePubPage);
		ResetFade();
		bool isXtremeGame = true;
		if (isXtremeGame)
		{
			EnableCamera();
		}
		GameObject.FindGameObjectWithTag("MainCamera").GetComponent<GarageCam>().camOrbit.enabled = true;
	}

	/// <summary>
	/// Creates three stats panels, fills them from the user profile and loads them into the
	/// scroller. It then prepares the shared popup and starts a fade.
	/// </summary>
	private void OnStatsPageEnter(UIController self, float time)
	{
		bool isXtremeGame = true;
		// Unlike the credits page, this page leaves camera orbit enabled on entry.
		GameObject.FindGameObjectWithTag("MainCamera").GetComponent<GarageCam>().camOrbit.enabled = true;
		if (mcStatsPage == null)
		{
			mcStatsPage = new MovieClip(hotRodSwfPath + "mcPageStatsClass");
		}
		mcStatsPage.getMovieClipLayout().localScreenSize = new Vector2((float)androidScreenWidth / stage.scaleX, (float)androidScreenHeight / stage.scaleY);
		stage.addChild(mcStatsPage);
		if (isXtremeGame)
		{
			DisableCamera();
		}
		InitStatusBar(mcStatsPage.getChildByName<MovieClip>("mcTopStatusBar"));
		FillStatusBar();
		DisableButton(btBack);
		SetupButton(btBack, OnBtBackToOptionPage);
		btStatsRight = mcStatsPage.getChildByName<MovieClip>("btRight");
		btStatsLeft = mcStatsPage.getChildByName<MovieClip>("btLeft");
		SetupButton(btStatsLeft, OnStatsBtLeftRightRelease);
		SetupButton(btStatsRight, OnStatsBtLeftRightRelease);
		mcStatsPage.getChildByName<MovieClip>("mcMap").visible = false;
		mcStatsPage.getChildByName<MovieClip>("mcHint").x = ScreenWidth * 0.5f;
		tfStatsHint = mcStatsPage.getChildByName<MovieClip>("mcHint").getChildByName<TextField>("tfHint");
		tfStatsHint.text = Localizations.Instance.getString("stats_hint");
		// The order matters here. CreatePanels fills statsPanels, FillPanels indexes entries 0 to
		// 2, and InitStatsScroller reads statsPanels[0].width, so all three panels must exist
		// before either of those runs.
		CreatePanels(3);
		// SaveGameTime is called before FillPanels reads userProfile.totalGameTime for the first
		// row.
		GameCore.Instance.userProfile.SaveGameTime();
		FillPanels();
		InitStatsScroller(3);
		if (mcPopupNegativePubPage == null)
		{
			mcPopupNegativePubPage = new MovieClip(hotRodSwfPath + "mcPopupCenterClass");
		}
		mcPopupNegativePubPage.x = ScreenWidth * 0.5f;
		mcPopupNegativePubPage.y = ScreenHeight * 0.5f;
		stage.addChild(mcPopupNegativePubPage);
		mcPopupNegativePubPage.visible = false;
		MovieClip okButton = mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupNegativePubPageOk");
		MovieClip webOkButton = mcPopupNegativePubPage.getChildByName<MovieClip>("mcPopupNegativePubPageOkWeb");
		okButton.visible = isXtremeGame;
		webOkButton.visible = !isXtremeGame;
		// isXtremeGame is always true here, so the plain OK button is the one shown and kept as
		// mcPopupNegativePubPageOk, and the web variant stays hidden.
		mcPopupNegativePubPageOk = ((!isXtremeGame) ? webOkButton : okButton);
		InitializeFade();
		StartFadeOutFadeIn(0.25f, 0.5f);
	}

	/// <summary>
	/// Arrow visibility is refreshed only when the snap index differs from the last one handled,
	/// for example after a swipe settles on another panel.
	/// </summary>
	private void OnStatsPageExec(UIController self, float time)
	{
		if (statsScrollingController.snapX != previousStatsSnapX)
		{
			UpdateStatsPage();
		}
		UpdateFade();
		UpdateFadeOutFadeIn(time);
		UpdatePopupRepairRiseAnim();
		UpdatePopupRepairTimeLeft();
	}

	/// <summary>
	/// Clearing statsPanels is required because CreatePanels appends to the list. Without it,
	/// entering again would leave the old panels at indexes 0 to 2. The scroller is destroyed and
	/// nulled so the next entry builds a new one.
	/// </summary>
	private void OnStatsPageExit(UIController self, float time)
	{
		stage.removeChild(mcStatsPage);
		stage.removeChild(mcPopupRepair);
		stage.removeChild(mcPopupNegativePubPage);
		statsPanels.Clear();
		mcStatsPlaceholder.removeChild(statsScrollingController);
		statsScrollerBehaviour.DestroyController(statsScrollingController);
		statsScrollingController = null;
		ResetFade();
		bool isXtremeGame = true;
		if (isXtremeGame)
		{
			EnableCamera();
		}
		GameObject.FindGameObjectWithTag("MainCamera").GetComponent<GarageCam>().camOrbit.enabled = true;
	}

	/// <summary>
	/// Builds a screen-sized snapping scroller inside the placeholder, adds the first numPanel
	/// panels to it and starts at snap index 2.
	/// </summary>
	private void InitStatsScroller(int numPanel)
	{
		mcStatsPlaceholder = mcStatsPage.getChildByName<MovieClip>("mcStatsPlaceholder");
		statsPanelY = mcStatsPlaceholder.y;
		statsScrollerBehaviour = MovieClipOverlayCameraBehaviour.instance.gameObject.GetComponent<ScrollersBehaviour>();
		// The rectangle's origin is the placeholder position minus half the screen size, so the
		// scroller covers one full screen centred on the placeholder.
		statsScrollingController = statsScrollerBehaviour.CreateController(new Rect(mcStatsPlaceholder.x - ScreenWidth * 0.5f, mcStatsPlaceholder.y - ScreenHeight * 0.5f, ScreenWidth, ScreenHeight), (ScrollingController.Settings)CreditsPage);
		statsScrollingController.setSpringParameters(0.5f, 100f, 0f, 25f);
		// The snap step is 90% of one panel's width, the same spacing CreatePanels uses, so each
		// snap step moves exactly one panel.
		statsScrollingController.snapSpace = new Vector2(statsPanels[0].width * 0.9f, 0f);
		statsScrollingController.circularOnX = false;
		mcStatsPlaceholder.addChild(statsScrollingController);
		for (int i = 0; i < numPanel; i++)
		{
			AddPanelToScroll(statsPanels[i]);
		}
		// With three panels the allowed snap range is -(3 - 1) to 0, that is -2 to 0.
		statsScrollingController.snapXInterval = Interval<int>.Create(-(statsPanels.Count - 1), 0);
		statsScrollingController.offsetVelocity = Vector2.zero;
		statsScrollingController.snapX = 2;
		// previousStatsSnapX is set to the start index so OnStatsPageExec does not treat the first
		// frame as a change.
		previousStatsSnapX = statsScrollingController.snapX;
		UpdateStatsPage();
	}

	private void AddPanelToScroll(MovieClip mcPanel)
	{
		// Only the vertical offset is set here; CreatePanels already set the horizontal position.
		mcPanel.y = 30f;
		statsScrollingController.addChild(mcPanel);
	}

	/// <summary>
	/// Each panel is offset by i × width × 0.9. With a width of 500 that gives 0, 450 and 900, so
	/// neighbouring panels overlap by a tenth.
	/// </summary>
	private void CreatePanels(int count)
	{
		for (int i = 0; i < count; i++)
		{
			MovieClip panel = new MovieClip(hotRodSwfPath + "mcPanelStatsClass");
			panel.getChildByName<MovieClip>("mcPopupBigSprite").getChildByName<MovieClip>("mcDoubleBg").visible = false;
			// Names are one-based: StatsPanel1, StatsPanel2 and StatsPanel3.
			panel.name = "StatsPanel" + (i + 1);
			panel.x = (float)i * panel.width * 0.9f;
			statsPanels.Add(panel);
		}
	}

	/// <summary>
	/// Writes profile statistics into three panels as label/value rows. Panel 0 uses five rows and
	/// hides rows 6 and 7, panel 1 uses all seven, and panel 2 uses six and hides row 7.
	/// </summary>
	private void FillPanels()
	{
		UserProfile userProfile = GameCore.Instance.userProfile;
		statsPanels[0].getChildByName<TextField>("tfTitle").text = Localizations.Instance.getString("stats_panel_title");
		statsPanels[0].getChildByName<TextField>("tfRow1Label").text = Localizations.Instance.getString("stats_panel_text_1");
		statsPanels[0].getChildByName<TextField>("tfRow1Value").text = StringUtils.MillisecondsToTime(userProfile.totalGameTime, false);
		statsPanels[0].getChildByName<TextField>("tfRow2Label").text = Localizations.Instance.getString("stats_panel_text_2");
		statsPanels[0].getChildByName<TextField>("tfRow2Value").text = userProfile.moneyTot.ToString();
		statsPanels[0].getChildByName<TextField>("tfRow3Label").text = Localizations.Instance.getString("stats_panel_text_3");
		statsPanels[0].getChildByName<TextField>("tfRow3Value").text = userProfile.moneySpent.ToString();
		statsPanels[0].getChildByName<TextField>("tfRow4Label").text = Localizations.Instance.getString("stats_panel_text_4");
		statsPanels[0].getChildByName<TextField>("tfRow4Value").text = userProfile.crownsTot.ToString();
		statsPanels[0].getChildByName<TextField>("tfRow5Label").text = Localizations.Instance.getString("stats_panel_text_5");
		statsPanels[0].getChildByName<TextField>("tfRow5Value").text = userProfile.crownsSpent.ToString();
		statsPanels[0].getChildByName<TextField>("tfRow6Label").visible = false;
		statsPanels[0].getChildByName<TextField>("tfRow6Value").visible = false;
		statsPanels[0].getChildByName<TextField>("tfRow7Label").visible = false;
		statsPanels[0].getChildByName<TextField>("tfRow7Value").visible = false;
		statsPanels[1].getChildByName<TextField>("tfTitle").text = Localizations.Instance.getString("stats_panel_title");
		statsPanels[1].getChildByName<TextField>("tfRow1Label").text = Localizations.Instance.getString("stats_panel_text_6");
		statsPanels[1].getChildByName<TextField>("tfRow1Value").text = userProfile.challengeDone.ToString();
		statsPanels[1].getChildByName<TextField>("tfRow2Label").text = Localizations.Instance.getString("stats_panel_text_7");
		statsPanels[1].getChildByName<TextField>("tfRow2Value").text = userProfile.timeAttackDone.ToString();
		statsPanels[1].getChildByName<TextField>("tfRow3Label").text = Localizations.Instance.getString("stats_panel_text_8");
		statsPanels[1].getChildByName<TextField>("tfRow3Value").text = userProfile.driftDone.ToString();
		statsPanels[1].getChildByName<TextField>("tfRow4Label").text = Localizations.Instance.getString("stats_panel_text_9");
		statsPanels[1].getChildByName<TextField>("tfRow4Value").text = userProfile.slalomDone.ToString();
		statsPanels[1].getChildByName<TextField>("tfRow5Label").text = Localizations.Instance.getString("stats_panel_text_10");
		statsPanels[1].getChildByName<TextField>("tfRow5Value").text = userProfile.crashDone.ToString();
		statsPanels[1].getChildByName<TextField>("tfRow6Label").text = Localizations.Instance.getString("stats_panel_text_11");
		statsPanels[1].getChildByName<TextField>("tfRow6Value").text = userProfile.twoWheelsDone.ToString();
		statsPanels[1].getChildByName<TextField>("tfRow7Label").text = Localizations.Instance.getString("stats_panel_text_12");
		statsPanels[1].getChildByName<TextField>("tfRow7Value").text = userProfile.rampDone.ToString();
		// Each percentage is guarded against a zero total. For example, 15 perfect starts out of
		// 60 gives 25, shown as "25%"; with no starts it shows "0%".
		float perfectStartPercent = 0f;
		if (userProfile.totalStart > 0f)
		{
			perfectStartPercent = 100f * userProfile.totalPerfectStart / userProfile.totalStart;
		}
		float perfectShiftPercent = 0f;
		if (userProfile.totalChangeGear > 0f)
		{
			perfectShiftPercent = 100f * userProfile.totalPerfectChangeGear / userProfile.totalChangeGear;
		}
		statsPanels[2].getChildByName<TextField>("tfTitle").text = Localizations.Instance.getString("stats_panel_title");
		statsPanels[2].getChildByName<TextField>("tfRow1Label").text = Localizations.Instance.getString("stats_panel_text_13");
		statsPanels[2].getChildByName<TextField>("tfRow1Value").text = userProfile.totalWon.ToString();
		statsPanels[2].getChildByName<TextField>("tfRow2Label").text = Localizations.Instance.getString("stats_panel_text_14");
		statsPanels[2].getChildByName<TextField>("tfRow2Value").text = userProfile.totalLost.ToString();
		statsPanels[2].getChildByName<TextField>("tfRow3Label").text = Localizations.Instance.getString("stats_panel_text_15");
		statsPanels[2].getChildByName<TextField>("tfRow3Value").text = Mathf.RoundToInt(perfectStartPercent) + "%";
		statsPanels[2].getChildByName<TextField>("tfRow4Label").text = Localizations.Instance.getString("stats_panel_text_16");
		statsPanels[2].getChildByName<TextField>("tfRow4Value").text = Mathf.RoundToInt(perfectShiftPercent) + "%";
		statsPanels[2].getChildByName<TextField>("tfRow5Label").text = Localizations.Instance.getString("stats_panel_text_17");
		statsPanels[2].getChildByName<TextField>("tfRow5Value").text = StringUtils.MillisecondsToTime(userProfile.bestHalfTime, true);
		statsPanels[2].getChildByName<TextField>("tfRow6Label").text = Localizations.Instance.getString("stats_panel_text_18");
		// The top speed is scaled by the kilometre-to-mile factor and written as an unrounded
		// float.
		statsPanels[2].getChildByName<TextField>("tfRow6Value").text = (userProfile.speedMax * 0.621371f).ToString();
		statsPanels[2].getChildByName<TextField>("tfRow7Label").visible = false;
		statsPanels[2].getChildByName<TextField>("tfRow7Value").visible = false;
	}

	/// <summary>
	/// Records the current snap index as handled. The left arrow shows only below 2 and the right
	/// arrow only above 0, so at index 2 only the right arrow appears and at 0 only the left one
	/// does.
	/// </summary>
	private void UpdateStatsPage()
	{
		previousStatsSnapX = statsScrollingController.snapX;
		btStatsLeft.visible = statsScrollingController.snapX < 2;
		btStatsRight.visible = statsScrollingController.snapX > 0;
	}

	private void OnStatsBtLeftRightRelease(CEvent evt)
	{
		MovieClip button = evt.currentTarget as MovieClip;
		// Taps are ignored while the scroller is being dragged or still moving fast. The limit is
		// a squared speed of 3200, or about 56.6 units.
		if (statsScrollerBehaviour.IsDragging || statsScrollingController.offsetVelocity.sqrMagnitude > 3200f)
		{
			return;
		}
		if (lastMouseDownTarget != evt.currentTarget)
		{
			return;
		}
		ReleaseCommonControls(button);
		// btLeft raises the snap index by one and btRight lowers it by one, and the checks keep it
		// between 0 and 2.
		switch (button.name)
		{
		case "btLeft":
			if (statsScrollingController.snapX < 2)
			{
				statsScrollingController.easeToSnapX(statsScrollingController.snapX + 1);
			}
			break;
		case "btRight":
			if (statsScrollingController.snapX > 0)
			{
				statsScrollingController.easeToSnapX(statsScrollingController.snapX - 1);
			}
			break;
		}
		// The arrows are refreshed at once rather than waiting for OnStatsPageExec to notice the
		// change.
		UpdateStatsPage();
	}

	/// <summary>
	/// Shared by the credits and stats pages as the back button; it returns the controller to the
	/// options page.
	/// </summary>
	private void OnBtBackToOptionPage(CEvent evt)
	{
		if (lastMouseDownTarget != evt.currentTarget)
		{
			return;
		}
		GameSounds.Instance.PlayClickSound();
		ReleaseCommonControls(evt.currentTarget as MovieClip);
		base.State = OptionsPage;
	}

	/// <summary>
	/// Only covers the screen with the fade clip; this page builds no other UI.
	/// </summary>
	private void OnEmptyPageEnter(UIController self, float time)
	{
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
		stage = MovieClipOverlayCameraBehaviour.instance.stage;
		if (mcFade == null)
		{
			mcFade = new MovieClip(hotRodSwfPath + "mcFadeClass");
		}
		// The scale and position are the screen size divided by 0.5. For a width of 1920 that
		// gives scaleX 3840 and x -3840.
		mcFade.scaleX = ScreenWidth / 0.5f;
		mcFade.scaleY = ScreenHeight / 0.5f;
		mcFade.x = (0f - ScreenWidth) / 0.5f;
		mcFade.y = (0f - ScreenHeight) / 0.5f;
		mcFade.alpha = 100f;
		stage.addChild(mcFade);
	}

	private void OnEmptyPageExec(UIController self, float time)
	{
	}

	private void OnEmptyPageExit(UIController self, float time)
	{
		stage.removeChild(mcFade);
		// Nulling the field means the next entry creates a new fade clip instead of reusing the
		// removed one.
		mcFade = null;
	}

	/// <summary>
	/// Only points the overlay at the UI camera and refreshes the stage reference; nothing is added
	/// to it.
	/// </summary>
	private void OnNoInterfacePageEnter(UIController self, float time)
	{
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
		stage = MovieClipOverlayCameraBehaviour.instance.stage;
	}

	private void OnNoInterfacePageExec(UIController self, float time)
	{
	}

	private void OnNoInterfacePageExit(UIController self, float time)
	{
	}
}
