/*
 * Drives a pumpkin display stage UI: loading-page state handlers, a full-screen fade overlay, a
 * scrolling hint ticker, the in-race consumable boosts popup, in-app and mobile notice popups, and
 * thin tutorial popup wrappers. The fade works as a small state machine: StartFadeOut and
 * StartFadeIn record start and end alpha with real-time bounds, UpdateFade interpolates on each
 * call and drops the overlay once it reaches zero, and UpdateFadeOutFadeIn chains a fade-in after
 * a fade-out using a game-clock deadline. The hint ticker shares hints, hintsTextWidth, tfHints,
 * currentHint and hintPos across InitializeHints, SetupHints and UpdateHints, which must run in
 * that order. Consumable buttons are drawn by UpdateConsumableButtonState from the selected
 * vehicle's remaining race counts, and clicks come back through OnEquipConsumable or
 * BuyConsumableInGame, which redraw them. The in-app and mobile popups pause the master time
 * source when they wait for a tap, and their hide methods resume it.
 */
using UnityEngine;

using System.Collections.Generic;

using DALTETEC.UI;

using Classes;

using pumpkin.display;
using pumpkin.text;
using pumpkin.events;

public partial class HotRodInterface : UIController {
	/* ********************** */
	/* *** Loading Screen *** */
	/* ********************** */
	
	private void OnLoadingPageEnter(UIController self, float time) {
		ScaleStage(false);
		
		// An existing overlay is reused; OnLoadingPageExit and ResetFade null the field so a later
		// call builds a fresh clip from the SWF class.
		if (mcFade == null)
			mcFade = new MovieClip(hotRodSwfPath + "mcFadeClass");
		mcFade.scaleX = ScreenWidth * 0.5f;
		mcFade.scaleY = ScreenHeight * 0.5f;
		mcFade.x = -ScreenWidth * 0.5f;
		mcFade.y = -ScreenHeight * 0.5f;
		mcFade.alpha = 100;
		stage.addChild(mcFade);
	}
	
	private void OnLoadingPageExec(UIController self, float time) {
		// Each frame returns early until the scene named by GameCore can be loaded.
		if (!Application.CanStreamedLevelBeLoaded(GameCore.Instance.SceneName))
			return;
	}
	
	/// <summary>
	/// Removing the overlay and nulling the field keeps later StartFadeOut or StartFadeIn calls
	/// from reusing a clip that is no longer on the stage; they call InitializeFade instead.
	/// </summary>
	private void OnLoadingPageExit(UIController self, float time) {
		stage.removeChild(mcFade);
		mcFade = null;
	}

	/// <summary>
	/// Opens an external web page through Application.OpenURL, which leaves the game for the
	/// browser on most platforms.
	/// </summary>
	private void onMoreGamesRelease() {
		Application.OpenURL("http://www.norronor.com");
	}
	
	/* **************** */
	/* *** Pause!!! *** */
	/* **************** */
	
	private void OnPauseEnter(UIController self, float time) {
	}
	
	private void OnPauseExec(UIController self, float time) {
	}
	
	private void OnPauseExit(UIController self, float time) {
		
	}
	
	private void onQuit()
	{
		// DontRequireReceiver lets objects under the level root that have no OnGameover method
		// ignore the broadcast instead of logging an error.
		LevelRoot.Instance.Root.BroadcastMessage("OnGameover", SendMessageOptions.DontRequireReceiver);
		HideTutorialPopup();
		// The master clock is resumed before switching to StartPage so the start page does not
		// begin with game time stopped.
		if (TimeManager.Instance.MasterSource.IsPaused) {
			TimeManager.Instance.MasterSource.Resume();
		}
		State = StartPage;
	}
	
	//hints in HUD
	protected void InitializeHints() {
		// The flag is a local constant set to true, so the list is filled with the ten localized
		// hint_N strings; the other branch fills three copies of one string.
		bool hintForFacebookFanPage = true;
		
		hints = new List<string>();
		if (hintForFacebookFanPage) {
			hints.Add(Localizations.Instance.getString("hint_1"));
			hints.Add(Localizations.Instance.getString("hint_2"));
			hints.Add(Localizations.Instance.getString("hint_3"));
			hints.Add(Localizations.Instance.getString("hint_4"));
			hints.Add(Localizations.Instance.getString("hint_5"));
			hints.Add(Localizations.Instance.getString("hint_6"));
			hints.Add(Localizations.Instance.getString("hint_7"));
			hints.Add(Localizations.Instance.getString("hint_8"));
			hints.Add(Localizations.Instance.getString("hint_9"));
			hints.Add(Localizations.Instance.getString("hint_10"));
		}
		else { //"go mobile"
			hints.Add(Localizations.Instance.getString("go_play_mobile"));
			hints.Add(Localizations.Instance.getString("go_play_mobile"));
			hints.Add(Localizations.Instance.getString("go_play_mobile"));
		}
		
		// hintsTextWidth runs parallel to hints, one slot per hint; -1 marks a width not measured
		// yet, which SetHintText fills on first use.
		hintsTextWidth = new List<int>();
		for (int i = 0; i < hints.Count; ++i) {
			hintsTextWidth.Add(-1);
		}
		currentHint = 0;
	}

	/// <summary>
	/// Width is summed by hand from glyph advance widths plus the format's letter spacing per
	/// character, e.g. three glyphs of 10 with spacing 1.2 give 33.6, rounded to 34; empty text
	/// gives 0.
	/// </summary>
	protected int GetTextWidth(TextField tf) {
		//how to compute the textfield width with extra spacing?
		//problems with shader TextField.getTextWidth(); who know better? => compute by hand
		float extraLetterSpacing = tf.textFormat.letterSpacing;
		float w = 0;
		for (int i = 0; i < tf.text.Length; ++i) {
			w += tf.getGlyph(tf.text[i]).charWidth + extraLetterSpacing;
		}
		return Mathf.RoundToInt(w);
	}
	
	/// <summary>
	/// Widths are cached per hint id so each string is measured only once; the extra 1 unit adds a
	/// small margin on top of the rounded measurement. The id must be a valid index into both hints
	/// and hintsTextWidth.
	/// </summary>
	protected void SetHintText(int hintId, ref TextField tf) {
		tf.text = hints[hintId];
		int textW = hintsTextWidth[hintId];
		if (textW < 0) { //first call for this hint
			textW = GetTextWidth(tf)+1;
			hintsTextWidth[hintId] = textW;
		}
		tf.width = textW;
	}
	
	/// <summary>
	/// Needs InitializeHints to have run first and hints to hold at least three entries, since ids
	/// 0 to 2 are read here.
	/// </summary>
	protected void SetupHints() {
		tfHints = new List<TextField>();
		
		MovieClip mcBB = mcStartPage.getChildByName<MovieClip>("mcBottomBar");
		tfHints.Add(mcBB.getChildByName<TextField>("tfSPHint1"));
		tfHints.Add(mcBB.getChildByName<TextField>("tfSPHint2"));
		tfHints.Add(mcBB.getChildByName<TextField>("tfSPHint3"));

		currentHint = 0;
		hintPos = 0.0f;
		int nhints = tfHints.Count;
		// Hints 0, 1 and 2 go into the three fields; currentHint is not advanced after the last
		// field, so it ends at 2, the last hint on screen, and UpdateHints advances it before
		// using it again.
		for (int i = 0; i < nhints; ++i) {
			TextField tf = tfHints[i];
			SetHintText(currentHint, ref tf);
			if (i < (nhints-1)) {
				currentHint++;
			}
		}
		
		UpdateHintsPos();
	}
	
	/// <summary>
	/// The first field sits at hintPos rounded up, and each next field follows the previous one's
	/// right edge plus hintSpacing, e.g. hintPos -10.3 gives x -10, and a width of 200 with spacing
	/// 20 puts the second field at 210.
	/// </summary>
	protected void UpdateHintsPos() {
		int nhints = tfHints.Count;
		for (int i = 0; i < nhints; ++i) {
			if (i == 0) {
				tfHints[i].x = Mathf.CeilToInt(hintPos);
			}
			else {
				tfHints[i].x = Mathf.CeilToInt(tfHints[i-1].x + tfHints[i-1].width + hintSpacing);
			}
		}
	}
	
	protected void UpdateHints() {
		// The ticker scrolls 90 units per second of master-clock time, e.g. a 0.02 s frame moves
		// hintPos left by 1.8.
		float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;
		float deltaX = deltaTime*90.0f;
		hintPos -= deltaX;
		UpdateHintsPos();
		
		// Once the leading field's right edge passes -ScreenWidth it is recycled: moved to the end
		// of the list, given the next hint (wrapping to 0 after the last), and placed after the
		// current last field.
		if (tfHints[0].x + tfHints[0].width < -ScreenWidth) {
			TextField tf = tfHints[0];
			tfHints.RemoveAt(0);
			currentHint++;
			if (currentHint >= hints.Count) currentHint = 0;
			SetHintText(currentHint, ref tf);
			tf.x = tfHints[tfHints.Count - 1].x + tfHints[tfHints.Count - 1].width + hintSpacing;
			tfHints.Add (tf);
			// hintPos is reset to the new leading field's x so the next UpdateHintsPos keeps the
			// chain in place instead of jumping.
			hintPos = tfHints[0].x;
		}
	}


	private void onCoinsServiceReward(string param) {
		int coins = 0;
		// A param that does not parse as an int is ignored, leaving money, the status bar and the
		// no-money popup untouched.
		if (int.TryParse(param, out coins)) {
			GameCore.Instance.AddMoney(coins);
			Instance.FillStatusBar();
			
			RemoveNoMoneyForAddonPopup();
		}
	}


	public void OnStart() {
		// FindGameObjectWithTag returns null when no object carries the Managers tag, and the
		// chained GetComponent call would then throw.
		offgameSoundsManager = GameObject.FindGameObjectWithTag("Managers").GetComponent<HotRodOffgameSoundsManager>();
		GameCore.Instance.InitializeStartPage();
		
		if (HotRodSocial.Instance != null) {
			HotRodSocial.Instance.InitializeLocalNotifications();
		}
	}

	private void UpdateFade() {
			
		// _fadeEndTime > 0 means a fade is running; -1 marks idle. Example: start 0, end 1, bounds
		// 10 s to 10.5 s, at 10.25 s gives ft 0.5 and alpha 0.5.
		if (_fadeEndTime > 0) {
			if (_fadeEndTime > _fadeStartTime) {
				float t = Time.realtimeSinceStartup;
				float ft = Mathf.Clamp01((t - _fadeStartTime)/(_fadeEndTime - _fadeStartTime));
				float ft_1 = 1.0f - ft;
				mcFade.alpha = _fadeStartValue*ft_1 + _fadeEndValue*ft;
				// After the end time the alpha snaps to its target; a finished fade to zero also
				// removes the overlay through ResetFade, while a finished fade to one leaves it on
				// the stage.
				if (t > _fadeEndTime) {
					mcFade.alpha = _fadeEndValue;
					_fadeEndTime = -1.0f;
					if (_fadeEndValue < float.Epsilon) {
						ResetFade();
					}
				}
			}
			else {
				// An end time not after the start time, as with a zero duration or a fade already
				// at its target, applies the target alpha at once.
				mcFade.alpha = _fadeEndValue;
				_fadeEndTime = -1.0f;
				if (_fadeEndValue < float.Epsilon) {
					ResetFade();
				}
			}
		}
	}

	public void InitializeFade() {
		// Marking the fade idle first stops UpdateFade from interpolating before a Start call sets
		// new bounds.
		_fadeEndTime = -1.0f;
		//only overlayed camera can handle alpha correcly
		//(for non overlayed camera anti-aliasing breaks drawing order)
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
		stage = MovieClipOverlayCameraBehaviour.instance.stage;
		if (mcFade == null) {
			mcFade = new MovieClip(hotRodSwfPath + "mcFadeClass");
			stage.addChild(mcFade);
		}
		mcFade.scaleX = ScreenWidth / 1.0f;
		mcFade.scaleY = ScreenHeight / 1.0f;
		mcFade.x = -ScreenWidth / 1.0f;
		mcFade.y = -ScreenHeight / 1.0f;
		// The overlay starts fully transparent, and with mouseEnabled off it does not catch clicks
		// meant for the UI beneath it.
		mcFade.alpha = 0;
		mcFade.mouseEnabled = false;
		if (State == PausePage) { 
			//this works because we don't have mcFade in pause (save memory)
			stage.setChildIndex(mcFade, stage.getChildIndex(mcPopupPause)-1);
		}
	}

	/// <summary>
	/// Timers are cleared even when no overlay exists, so a pending fade-out/fade-in chain is
	/// cancelled either way.
	/// </summary>
	private void ResetFade() {
		_fadeEndTime = -1.0f;
		fadeOutT = -1.0f;
		fadeInT = -1.0f;
		if (mcFade == null) {
			return;
		}
		stage.removeChild(mcFade);
		mcFade = null;
	}
	
	/// <summary>
	/// Duration is scaled by the alpha still to cover, e.g. alpha 0.4 and duration 1 give a 0.6 s
	/// fade; at alpha 1 the end equals the start and UpdateFade snaps.
	/// </summary>
	public void StartFadeOut(float duration) {
		if (mcFade == null) {
			InitializeFade();
		}
		_fadeStartTime = Time.realtimeSinceStartup;
		_fadeStartValue = mcFade.alpha;
		_fadeEndValue = 1.0f;
		_fadeEndTime = _fadeStartTime + duration*(_fadeEndValue - _fadeStartValue);
	}
	
	/// <summary>
	/// Here the scale is the current alpha, e.g. alpha 0.4 and duration 1 give 0.4 s; a fade-in
	/// from an invisible overlay finishes at once and removes it.
	/// </summary>
	public void StartFadeIn(float duration) {
		if (mcFade == null) {
			InitializeFade();
		}
		_fadeStartTime = Time.realtimeSinceStartup;
		_fadeStartValue = mcFade.alpha;
		_fadeEndValue = 0.0f;
		_fadeEndTime = _fadeStartTime + duration*(_fadeStartValue - _fadeEndValue);
	}
	
	public void StartFadeOutFadeIn(float _fadeOutT, float _fadeInT) {
		// A zero-length fade-out followed right away by UpdateFade takes the snap branch, setting
		// alpha to 1 immediately.
		StartFadeOut(0.0f); //make sure we are in fadeOut state
		UpdateFade();
		float startT = TimeManager.Instance.MasterSource.TotalTime;
		StartFadeOut(fadeOutT);
		// fadeOutT becomes an absolute game-clock deadline, e.g. TotalTime 10 and _fadeOutT 2 give
		// 12, while fadeInT keeps the duration later passed to StartFadeIn.
		fadeOutT = startT + _fadeOutT;
		fadeInT = _fadeInT;
    }
	
	private void UpdateFadeOutFadeIn(float time) {
		// The fade-in begins only once the fade-out has finished, which is when UpdateFade has set
		// _fadeEndTime back to -1, and the game clock has reached fadeOutT.
		if (fadeOutT > 0 && _fadeEndTime < 0 && TimeManager.Instance.MasterSource.TotalTime >= fadeOutT)
		{
			// Clearing fadeOutT first makes the fade-in start only once per chain.
			fadeOutT = -1.0f;
			StartFadeIn(fadeInT);
		}
	}
	
	public void ShowConsumablePopup(int whichUpdate = -1) { //optimization: -1 means all 3, or you can update only the 0,1,2
		bool isConsumableFunctionalityEnabled = true;
		if (!isConsumableFunctionalityEnabled) {
			return;
		}
		// While the garage is locked the popup is neither built nor shown.
		if (GameCore.Instance._garageLocked) {
			return;
		}
		
		// The popup clip is built once and kept, so listeners added by SetupConsumableButton stay
		// attached across shows; the tutorial timer is only set when the clip is first built.
		if (mcConsumablePopup == null) {
			mcConsumablePopup = new MovieClip(garageItemsSwfPath + "mcPopupIngameConsumablesClass");
			mcConsumablePopup.x = ScreenWidth * 0.5f;
			mcConsumablePopup.y = 0.0f;
			GameCore gs = GameCore.Instance;
			if (gs._tutorialConsumable) {
				tutorialConsumableTime = TimeManager.Instance.MasterSource.TotalTime + 0.75f;
			}
		}
		
		mcTutorialConsumable1 = mcConsumablePopup.getChildByName<MovieClip>("mcTutorialConsumable1");
		mcTutorialConsumable2 = mcConsumablePopup.getChildByName<MovieClip>("mcTutorialConsumable2");
		mcTutorialConsumable3 = mcConsumablePopup.getChildByName<MovieClip>("mcTutorialConsumable3");
		
		// All three tutorial markers are hidden on every show; nothing in these methods makes them
		// visible.
		mcTutorialConsumable1.visible = false;
		mcTutorialConsumable2.visible = false;
		mcTutorialConsumable3.visible = false;
		
		mcConsumablePopup.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("consumable_popup_title");
		UpdateConsumableButtonState(whichUpdate);

		// Inserting at the pause popup's index places this popup just beneath it in drawing order.
		stage.addChildAt(mcConsumablePopup, stage.getChildIndex(mcPopupPause));
	}

	public void UpdateConsumableButtonState(int whichUpdate = -1) { //optimization: -1 means all 3, or you can update only the 0,1,2
		int consumableCount1, consumableCount2, consumableCount3;
		consumableCount1 = GameCore.Instance.showRoom.selectedVehicle._strengthConsumableRaces;
		consumableCount2 = GameCore.Instance.showRoom.selectedVehicle._nitroRaces;
		consumableCount3 = GameCore.Instance.showRoom.selectedVehicle._tyresRaces;

		// The first_boosts pref defaults to 1, so until HideConsumablePopup clears it every boost
		// is priced at 0.
		bool isFirstBoostsPopup = EncryptedPlayerPrefs.GetInt("first_boosts", 1) == 1;

		int price = 0;
		bool isBuyable1 = false, isBuyable2 = false, isBuyable3 = false;
		bool isEquipped1 = false, isEquipped2 = false, isEquipped3 = false;

		if (whichUpdate < 0 || whichUpdate == 0) {
			price = vehicleSetupController.vehicleInfo.GetAddonCost(VehicleInfo.ConfsetType.STRENGTH_CONSUMABLE, VehicleInfo.Level.NEXT);
			if (isFirstBoostsPopup) {
				price = 0;
			}
			// A slot is buyable only when no races remain and the price does not exceed money,
			// e.g. price 50 with money 40 is not buyable and the slot is ghosted.
			isBuyable1 = (consumableCount1 == 0) && !(price > GameCore.Instance.Money);
			isEquipped1 = vehicleSetupController.vehicleInfo._strengthConsumableLevel > 0? true:false;
			SetupConsumableButton(mcConsumablePopup.getChildByName<MovieClip>("mcConsumablesIngame1"), consumableCount1, isEquipped1, isBuyable1, price);
		}

		if (whichUpdate < 0 || whichUpdate == 1) {
			price = vehicleSetupController.vehicleInfo.GetAddonCost(VehicleInfo.ConfsetType.NITRO, VehicleInfo.Level.NEXT);
			if (isFirstBoostsPopup) {
				price = 0;
			}
			isBuyable2 = (consumableCount2 == 0) && !(price > GameCore.Instance.Money);
			isEquipped2 = vehicleSetupController.vehicleInfo._nitroLevel > 0? true:false;
			SetupConsumableButton(mcConsumablePopup.getChildByName<MovieClip>("mcConsumablesIngame2"), consumableCount2, isEquipped2, isBuyable2, price);
		}

		if (whichUpdate < 0 || whichUpdate == 2) {
			price = vehicleSetupController.vehicleInfo.GetAddonCost(VehicleInfo.ConfsetType.TYRES, VehicleInfo.Level.NEXT);
			if (isFirstBoostsPopup) {
				price = 0;
			}
			isBuyable3 = (consumableCount3 == 0) && !(price > GameCore.Instance.Money);
			isEquipped3 = vehicleSetupController.vehicleInfo._tyresLevel > 0? true:false;
			SetupConsumableButton(mcConsumablePopup.getChildByName<MovieClip>("mcConsumablesIngame3"), consumableCount3, isEquipped3, isBuyable3, price);
		}
	}

	/// <summary>
	/// Three states: with races left the button toggles equip, showing dn when equipped and up
	/// otherwise; if buyable it shows up with the buy button and price; otherwise it shows the gh
	/// frame with no buy button.
	/// </summary>
	protected void SetupConsumableButton(MovieClip mcButton, int consumableCount, bool isEquipped, bool isBuyable, int price) {
		MovieClip btConsumable = mcButton.getChildByName<MovieClip>("btConsumable");
		MovieClip btItemBuy = mcButton.getChildByName<MovieClip>("btItemBuy");

		if (consumableCount > 0) {
			if (isEquipped) {
				btConsumable.gotoAndStop("dn");
			}
			else {
				btConsumable.gotoAndStop("up");
			}
			//only add listener here
			//(it will be removed when closing popup because we use single MC)
			if (!btConsumable.hasEventListener(MouseEvent.CLICK)) {
				btConsumable.addEventListener(MouseEvent.CLICK, OnEquipConsumable);
			}
			btItemBuy.visible = false;
		}
		else if (isBuyable) {
			btConsumable.gotoAndStop("up");
			SetupButton(btItemBuy, BuyConsumableInGame);
			btItemBuy.getChildByName<TextField>("tfValue").text = price.ToString();
			btItemBuy.visible = true;
		}
		else {
			btConsumable.gotoAndStop("gh");
			btItemBuy.visible = false;
		}
	}

	/// <summary>
	/// The slot is identified by the parent clip's name; an unmatched name sends no message, and
	/// all three buttons are redrawn afterwards either way.
	/// </summary>
	protected void OnEquipConsumable(CEvent evt) {
		MovieClip button = evt.currentTarget as MovieClip;
		MovieClip mcButton = button.parent as MovieClip;

		GameSounds.Instance.PlayClickSound();

		int consumableCount;
		bool isEquipped = true;
		GameCore.AddonMsg equipAddonMsg;
		switch (mcButton.name) {
		case "mcConsumablesIngame1":
			isEquipped = vehicleSetupController.vehicleInfo._strengthConsumableLevel > 0? true:false;
			consumableCount = GameCore.Instance.showRoom.selectedVehicle._strengthConsumableRaces;
			if (isEquipped) {
				button.gotoAndStop("up");
			}
			else {
				button.gotoAndStop("dn");
			}
			// Equipped slots are sent Level.NONE to unequip, others Level.NEXT to equip, and the
			// button frame is flipped to match the new state.
			equipAddonMsg = new GameCore.AddonMsg(VehicleInfo.ConfsetType.STRENGTH_CONSUMABLE, isEquipped? VehicleInfo.Level.NONE: VehicleInfo.Level.NEXT);
			vehicleSetupController.BroadcastMessage("EquipAddon", equipAddonMsg);
			break;
		case "mcConsumablesIngame2":
			isEquipped = vehicleSetupController.vehicleInfo._nitroLevel > 0? true:false;
			consumableCount = GameCore.Instance.showRoom.selectedVehicle._nitroRaces;
			if (isEquipped) {
				button.gotoAndStop("up");
			}
			else {
				button.gotoAndStop("dn");
			}
			equipAddonMsg = new GameCore.AddonMsg(VehicleInfo.ConfsetType.NITRO, isEquipped? VehicleInfo.Level.NONE: VehicleInfo.Level.NEXT);
			vehicleSetupController.BroadcastMessage("EquipAddon", equipAddonMsg);
			// For nitro, the controller's NitroLevel is copied from vehicleInfo after the
			// broadcast so it reflects the result of EquipAddon.
			vehicleSetupController.NitroLevel = vehicleSetupController.vehicleInfo._nitroLevel;
			SwapNitro();
			break;
		case "mcConsumablesIngame3":
			isEquipped = vehicleSetupController.vehicleInfo._tyresLevel > 0? true:false;
			consumableCount = GameCore.Instance.showRoom.selectedVehicle._tyresRaces;
			if (isEquipped) {
				button.gotoAndStop("up");
			}
			else {
				button.gotoAndStop("dn");
			}
			equipAddonMsg = new GameCore.AddonMsg(VehicleInfo.ConfsetType.TYRES, isEquipped? VehicleInfo.Level.NONE: VehicleInfo.Level.NEXT);
			vehicleSetupController.BroadcastMessage("EquipAddon", equipAddonMsg);
			break;
		}
		UpdateConsumableButtonState();
	}

	protected void BuyConsumableInGame(CEvent evt) {
		MovieClip button = evt.currentTarget as MovieClip;
		MovieClip mcButton = button.parent as MovieClip;

		// The same first_boosts rule as UpdateConsumableButtonState applies, so the charged price
		// matches the one shown on the button.
		bool isFirstBoostsPopup = EncryptedPlayerPrefs.GetInt("first_boosts", 1) == 1;
		
		int price = 0;
		GameCore.AddonMsg addonMsg = null;

		//optimization - whichPopupUpdate
		int whichPopupUpdate = -1;

		switch (mcButton.name) {
		case "mcConsumablesIngame1":
			whichPopupUpdate = 0;
			addonMsg = new GameCore.AddonMsg(VehicleInfo.ConfsetType.STRENGTH_CONSUMABLE, VehicleInfo.Level.NEXT);
			price = vehicleSetupController.vehicleInfo.GetAddonCost(VehicleInfo.ConfsetType.STRENGTH_CONSUMABLE, VehicleInfo.Level.NEXT);
			if (isFirstBoostsPopup) {
				price = 0;
			}
			GameCore.Instance.SpendMoney(price);
			break;
		case "mcConsumablesIngame2":
			whichPopupUpdate = 1;
			addonMsg = new GameCore.AddonMsg(VehicleInfo.ConfsetType.NITRO, VehicleInfo.Level.NEXT);
			price = vehicleSetupController.vehicleInfo.GetAddonCost(VehicleInfo.ConfsetType.NITRO, VehicleInfo.Level.NEXT);
			if (isFirstBoostsPopup) {
				price = 0;
			}
			GameCore.Instance.SpendMoney(price);
			break;
		case "mcConsumablesIngame3":
			whichPopupUpdate = 2;
			addonMsg = new GameCore.AddonMsg(VehicleInfo.ConfsetType.TYRES, VehicleInfo.Level.NEXT);
			price = vehicleSetupController.vehicleInfo.GetAddonCost(VehicleInfo.ConfsetType.TYRES, VehicleInfo.Level.NEXT);
			if (isFirstBoostsPopup) {
				price = 0;
			}
			GameCore.Instance.SpendMoney(price);
			break;
		}
		// Money is spent before the status is saved so the saved state includes the deduction.
		GameCore.Instance.SavePlayerPrefsStatus();

		vehicleSetupController.BroadcastMessage("BuyAddon", addonMsg);
		offgameSoundsManager.SendMessage("PlayGeneralSound", HotRodOffgameSoundsManager.OffgameSound.Equip);

		if (mcButton.name.Equals("mcConsumablesIngame2")) {
			SwapNitro();
		}
		// The single affected slot is redrawn through ShowConsumablePopup, and then all three are
		// redrawn, since a purchase changes money and so the buyable state of the others.
		ShowConsumablePopup(whichPopupUpdate);
		UpdateConsumableButtonState();
	}

	public void HideConsumablePopup() {
		bool isConsumableFunctionalityEnabled = true;
		if (!isConsumableFunctionalityEnabled) {
			return;
		}
		// Clearing first_boosts ends the zero-price rule used by UpdateConsumableButtonState and
		// BuyConsumableInGame for later popups.
		if ((stage.getChildIndex(mcConsumablePopup)) > 0) {
			EncryptedPlayerPrefs.SetInt("first_boosts", 0);
		}
		stage.removeChild(mcConsumablePopup);
	}

	public void ShowInAppPopup(InAppPopupType inAppType) {
		// Any previous popup is hidden and dropped, so each call builds a fresh clip rather than
		// reusing one.
		if (mcInAppPopup != null) {
			HideInAppPopup();
			mcInAppPopup = null;
		}
		
		//light version purchase
		if (mcInAppPopup == null) {
			mcInAppPopup = new MovieClip(hotRodSwfPath + "mcPopupCenterClass");
			mcInAppPopup.x = ScreenWidth * 0.5f;
			mcInAppPopup.y = ScreenHeight * 0.5f;
		}

		MovieClip mcText = mcInAppPopup.getChildByName<MovieClip>("mcText");
		TextField tfText = mcText.getChildByName<TextField>("tfText");

		stage.addChild(mcInAppPopup);
		mcInAppPopup.getChildByName<MovieClip>("btSocialFB").visible = false;
		mcInAppPopup.getChildByName<MovieClip>("btSocialTW").visible = false;
		mcInAppPopup.getChildByName<MovieClip>("mcPopupIcons").gotoAndStop(1);

		bool showOkButton = true;
		switch (inAppType) {
		// The waiting popup has no OK button and does not pause the clock; it stays until
		// HideInAppPopup is called from elsewhere.
		case InAppPopupType.InAppWaiting:
			//we can't tap out!
			tutorialSkipWithTouch = false;
			
			tfText.text = Localizations.Instance.getString("inAppWait");
			showOkButton = false;
			break;
		case InAppPopupType.InAppAborted:
			tfText.text = Localizations.Instance.getString("inAppAbort");
			break;
		case InAppPopupType.InAppSuccess:
			tfText.text = Localizations.Instance.getString("inAppSuccess");
			break;
		case InAppPopupType.InAppFailed:
			tfText.text = Localizations.Instance.getString("inAppFail");
			break;
		}
		
		mcInAppPopup.getChildByName<MovieClip>("mcPopupNegativePubPageOkWeb").visible = false;
		MovieClip btInAppPopup = mcInAppPopup.getChildByName<MovieClip>("mcPopupNegativePubPageOk");
		btInAppPopup.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("ok");
		SetupButton(btInAppPopup, OnBtInAppPopupButtonRelease);
		btInAppPopup.visible = showOkButton;

		// Only popups with an OK button pause the master clock; HideInAppPopup resumes it when the
		// button is tapped.
		if (showOkButton) {
			if (!TimeManager.Instance.MasterSource.IsPaused) {
				TimeManager.Instance.MasterSource.Pause();
			}
		}
	}
	public void HideInAppPopup() {
		mcInAppPopup.visible = false;
		stage.removeChild(mcInAppPopup);
		if (TimeManager.Instance.MasterSource.IsPaused) {
			TimeManager.Instance.MasterSource.Resume();
		}
	}
	private void OnBtInAppPopupButtonRelease(CEvent evt) {
		GameSounds.Instance.PlayClickSound();
		HideInAppPopup();
	}

	/// <summary>
	/// Player prefs are reset after the popup is hidden, and the exit animation runs with a
	/// callback that returns to the start page once it ends.
	/// </summary>
	private void OnBtMobilePopupButtonRelease(CEvent evt) {
		GameSounds.Instance.PlayClickSound();
		HideMobilePopup();
		GameCore.Instance.ResetPlayerPrefs();
	
		System.Action action = () => { GameCore.Instance.ReturnToStartPage(false); };
		OnFinalRewardPageAnimExit(action);
	}
	
	public void ShowMobilePopup() {
		// The clip is built once and reused on later shows, with its text and buttons set up again
		// on each call.
		if (mcMobilePopup == null) {
			mcMobilePopup = new MovieClip(hotRodSwfPath + "mcMobilePopupClass");
			mcMobilePopup.x = ScreenWidth * 0.5f;
			mcMobilePopup.y = ScreenHeight * 0.5f;
		}

		MovieClip mcText = mcMobilePopup.getChildByName<MovieClip>("mcText");
		TextField tfText = mcText.getChildByName<TextField>("tfText");

		stage.addChild(mcMobilePopup);
		tfText.text = Localizations.Instance.getString("go_play_mobile");

		btResumePopupButton = mcMobilePopup.getChildByName<MovieClip>("mcPopupNegativePubPageOk");
		btResumePopupButton.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("ok");
		SetupButton(btResumePopupButton, OnBtMobilePopupButtonRelease);

		MovieClip btAmazon = mcMobilePopup.getChildByName<MovieClip>("mcAmazon");
		MovieClip btGoogle = mcMobilePopup.getChildByName<MovieClip>("mcGoogle");
		MovieClip btWindows = mcMobilePopup.getChildByName<MovieClip>("mcWindows");
		MovieClip btApple = mcMobilePopup.getChildByName<MovieClip>("mcApple");
		// All four store buttons share OnDownloadVersionRelease, which is expected to tell them
		// apart itself.
		SetupButton(btAmazon, OnDownloadVersionRelease);
		SetupButton(btGoogle, OnDownloadVersionRelease);
		SetupButton(btWindows, OnDownloadVersionRelease);
		SetupButton(btApple, OnDownloadVersionRelease);

		// The Windows button is ghosted unless GameCore.MobileVersion is set.
		if (!GameCore.MobileVersion) {
			GhostButton(btWindows);
		}
		
		// The clock stays paused until HideMobilePopup, which the OK button reaches through
		// OnBtMobilePopupButtonRelease.
		if (!TimeManager.Instance.MasterSource.IsPaused) {
			TimeManager.Instance.MasterSource.Pause();
		}
	}
	public void HideMobilePopup() {
		stage.removeChild(mcMobilePopup);
		if (TimeManager.Instance.MasterSource.IsPaused) {
			TimeManager.Instance.MasterSource.Resume();
		}
	}

	/*********** *********** *********** *********** ***********/
	/*********** TUTORIAL POPUPS ***********/
	/*********** *********** *********** *********** ***********/

	void ShowTutorialClickOnMapPopup() {
		// Each wrapper only selects a TutorialType for InitTutorialPopup; Start, ChangeGear and
		// Nitro pass false for both flags, and every other wrapper passes true for both.
		InitTutorialPopup(TutorialType.ClickOnMap, true, true);
	}

	void ShowTutorialUnlockEventPopup() {
		InitTutorialPopup(TutorialType.LockedEvent, true, true);
	}

	void ShowTutorialMapPointersPopup() {
		InitTutorialPopup(TutorialType.MapPointers, true, true);
	}

	void ShowTutorialWelcomeToMapPopup() {
		InitTutorialPopup(TutorialType.WelcomeToMap, true, true);
	}

	void ShowTutorialStart() {
		InitTutorialPopup(TutorialType.Start, false, false);
	}

	void ShowTutorialChangeGear() {
		InitTutorialPopup(TutorialType.ChangeGear, false, false);
	}

	void ShowTutorialNitro() {
		InitTutorialPopup(TutorialType.Nitro, false, false);
		// The nitro flag is set after the popup is initialized, recording in GameCore that this
		// tutorial has just been shown.
		GameCore.Instance._tutorialNitroJustShowed = true;
	}
	
	void ShowTutorialTilt() {
		InitTutorialPopup(TutorialType.Tilt, true, true);
	}

	void ShowTutorialRewardPopup() {
		InitTutorialPopup(TutorialType.RewardPopup, true, true);
	}
	
	void ShowTutorialSpecialDrift() {
		InitTutorialPopup(TutorialType.SpecialDrift, true, true);
	}		
	
	void ShowTutorialSpecialCrash() {
		InitTutorialPopup(TutorialType.SpecialCrash, true, true);
	}
	
	void ShowTutorialSpecialRamp() {
		InitTutorialPopup(TutorialType.SpecialRamp, true, true);
	}
	
	void ShowTutorialSpecialSlalom() {
		InitTutorialPopup(TutorialType.SpecialSlalom, true, true);
	}
	
	void ShowTutorialSpecialTimeAttack() {
		InitTutorialPopup(TutorialType.SpecialTimeAttack, true, true);
	}
	
	void ShowTutorialSpecialTwoWheels() {
		InitTutorialPopup(TutorialType.SpecialTwoWheels, true, true);
	}
	
	void ShowTutorialGaragePopup() {
		InitTutorialPopup(TutorialType.GaragePopup, true, true);
	}
	
	void ShowTutorialShowroomPopup() {
		InitTutorialPopup(TutorialType.ShowroomPopup, true, true);
	}
	
	void ShowTutorialStarsWonPopup() {
		InitTutorialPopup(TutorialType.StarsWon, true, true);
	}
	
	void ShowTutorialCrownsWonPopup() {
		InitTutorialPopup(TutorialType.CrownsWon, true, true);
	}
}
