/*
 * Drives the garage screen: it plays the garage clips back to their start frames on exit and saves
 * the scroller selection, maps between item types, categories, clip names and scroll positions,
 * builds the four category scrollers, and fills the dashboard panel for the item under the
 * scroller. Selection is always read from garageItemsList together with scrollingCtrl[...].snapX,
 * so InitDashboardItems must have built both before any getter or the exit save runs.
 * FillDashboardData previews the next addon level on the car by broadcasting RestoreAddons and
 * then ChangeAddon through LevelRoot, and it reads vehicleSetupController, which FillGarageData
 * looks up. The status bar setup wires the money, crown and repair bars, and the damage icon blink
 * is advanced from a time value passed in on each update.
 */
using UnityEngine;
using System;
using pumpkin.events;
using System.Collections.Generic;
using pumpkin.text;
using pumpkin.display;
using DALTETEC.Core;
using Classes;
using DALTETEC.UI;

public partial class HotRodInterface : UIController
{
    #region Garage Anim

    /// <summary>
    /// Reverses all four garage clips from wherever they are. Each frame script on "start" parks
    /// its clip on that frame and removes itself. Only the left-bottom clip's script runs callback,
    /// so the caller is told when that clip arrives, whatever the state of the other three.
    /// </summary>
    private void OnGaragePageAnimExit(Action callback)
    {
        StartFadeOut(0.45f);
        // Stopping first ends any playback already running before the reverse play begins.
        mcRightTopAnim.stop();
        mcGarageRightBottomAnim.stop();
        mcGarageRightBottomDeliveryAnim.stop();
        mcGarageLeftBottomAnim.stop();

        mcRightTopAnim.playBackwards();
        mcRightTopAnim.addFrameScript("start", delegate(CEvent n)
        {
            mcRightTopAnim.gotoAndStop("start");
            // The frame script clears itself once it has run; if it stayed registered, it would
            // park the clip on "start" again every time a later playback passed that frame.
            mcRightTopAnim.addFrameScript("start", null);
        });

        mcGarageRightBottomAnim.playBackwards();
        mcGarageRightBottomAnim.addFrameScript("start", delegate(CEvent n)
        {
            mcGarageRightBottomAnim.gotoAndStop("start");
            mcGarageRightBottomAnim.addFrameScript("start", null);//Important !!!!!!!!!!!!!
        });

        mcGarageRightBottomDeliveryAnim.playBackwards();
        mcGarageRightBottomDeliveryAnim.addFrameScript("start", delegate(CEvent n)
        {
            mcGarageRightBottomDeliveryAnim.gotoAndStop("start");
            mcGarageRightBottomDeliveryAnim.addFrameScript("start", null);//Important !!!!!!!!!!!!!
        });        

        // Writes the shown category and, for each category index 0 to 3 cast to ItemsCategories,
        // the item type and vanity level under that category's scroller. The flag keeps later
        // exits from writing again while it stays true.
        if (!scrollerStateSaved)
        {
            EncryptedPlayerPrefs.SetInt("selGarCat", (int)selectedCategory);
            for (int i = 0; i < 4; i++)
            {
                GarageItem gi = GetSelectedGarageItem((ItemsCategories)i);
                EncryptedPlayerPrefs.SetInt("selGarItem" + i, (int)gi.itemConfsetType);
                // Only Vanities items are read as VanityItem for their level; every other category
                // stores 0 under its "selGarLevel" key.
                EncryptedPlayerPrefs.SetInt("selGarLevel" + i, (gi.itemCategory == ItemsCategories.Vanities) ?
                                                                (gi as VanityItem).vanityLevel :
                                                                0);
            }
            scrollerStateSaved = true;
        }


        mcGarageLeftBottomAnim.playBackwards();

        mcGarageLeftBottomAnim.addFrameScript("start", delegate(CEvent n)
        {
            mcGarageLeftBottomAnim.gotoAndStop("start");
            mcGarageLeftBottomAnim.addFrameScript("start", null);//Important !!!!!!!!!!!!!
            // The callback runs after the frame script has been cleared, so it can start a new
            // animation on this clip without the old handler firing.
            callback();//Important !!!!!!!!!!!!!
        });
    }

    #endregion

    #region Garage Utils

    /// <summary>
    /// Returns the item under the scroller of the category now shown. The garageItemsList and
    /// scrollingCtrl slots for selectedCategory must already be filled, or the indexing fails.
    /// </summary>
    private GarageItem CurrentSelectedGarageItem()
    {
        List<GarageItem> itemsList = garageItemsList[(int)selectedCategory];
        // The list is stored in reverse scroll order, so index is Count-1 minus snapX;
        // snapXInterval runs from -numItems to 0 and snapX counts its stops from 0, as each item's
        // scrollIndex does. Example: with 5 items and snapX 0, the last list element (index 4) is returned.
        GarageItem gi = itemsList[(itemsList.Count - 1) - scrollingCtrl[(int)selectedCategory].snapX];
        return gi;
    }

    /// <summary>
    /// Same index rule as CurrentSelectedGarageItem but for any category, so the exit save can read
    /// all four scrollers whichever one is on screen.
    /// </summary>
    private GarageItem GetSelectedGarageItem(ItemsCategories cat)
    {
        List<GarageItem> itemsList = garageItemsList[(int)cat];
        GarageItem gi = itemsList[(itemsList.Count - 1) - scrollingCtrl[(int)cat].snapX];
        return gi;
    }

    /// <summary>
    /// Any type not listed, FIX for example, falls to the default case and is reported as
    /// Aerodynamics.
    /// </summary>
    private ItemsCategories GetCategoryFromItemType(VehicleInfo.ConfsetType item)
    {
        switch (item)
        {
            case VehicleInfo.ConfsetType.ENGINE:
            case VehicleInfo.ConfsetType.GEARBOX:
            case VehicleInfo.ConfsetType.SUSPENSION:
            case VehicleInfo.ConfsetType.BUMPERS:
                return ItemsCategories.Mechanics;

            case VehicleInfo.ConfsetType.WHEELS:
            case VehicleInfo.ConfsetType.AIRSCOOP:
            case VehicleInfo.ConfsetType.BODYWORK:
            case VehicleInfo.ConfsetType.WINGS:
            default:
                return ItemsCategories.Aerodynamics;

            case VehicleInfo.ConfsetType.TYRES:
            case VehicleInfo.ConfsetType.NITRO:
            case VehicleInfo.ConfsetType.STRENGTH_CONSUMABLE:
                return ItemsCategories.Consumables;

            case VehicleInfo.ConfsetType.LIVERY:
            case VehicleInfo.ConfsetType.DECAL:
            case VehicleInfo.ConfsetType.DASHBOARD:
                return ItemsCategories.Vanities;
        }
    }

    /// <summary>
    /// Scans the whole category list and keeps the scrollIndex of the last match. For Vanities the
    /// vanityLevel must also equal value; other categories ignore value. If nothing matches, the
    /// result is 0, which is the same as a match at scroll index 0. Example: (Vanities, DECAL, 2)
    /// returns the scrollIndex of the decal item whose level is 2.
    /// </summary>
    private int GetScrollIndexFromItem(ItemsCategories category, VehicleInfo.ConfsetType ct, int value)
    {
        int idx = 0;
        foreach (GarageItem gi in garageItemsList[(int)category])
        {
            if (gi.itemConfsetType == ct)
            {
                if (category != ItemsCategories.Vanities || ((gi as VanityItem).vanityLevel == value))
                    idx = gi.scrollIndex;
            }
        }
        return idx;
    }

    /// <summary>
    /// Turns a clip name into an item type. Any unknown name gives WHEELS, the same as
    /// "mcItemWheels".
    /// </summary>
    private VehicleInfo.ConfsetType GetItemTypeFromMcName(string name)
    {
        switch (name)
        {
            case "mcItemWheels":
            default:
                return VehicleInfo.ConfsetType.WHEELS;

            case "mcItemScoops":
                return VehicleInfo.ConfsetType.AIRSCOOP;

            case "mcItemChassis":
                return VehicleInfo.ConfsetType.BODYWORK;

            case "mcItemExhaust":
                return VehicleInfo.ConfsetType.WINGS;

            case "mcItemEngine":
                return VehicleInfo.ConfsetType.ENGINE;

            case "mcItemGearbox":
                return VehicleInfo.ConfsetType.GEARBOX;

            case "mcItemSuspensions":
                return VehicleInfo.ConfsetType.SUSPENSION;

            case "mcItemBumpers":
                return VehicleInfo.ConfsetType.BUMPERS;

            case "mcItemGasoline":
                return VehicleInfo.ConfsetType.STRENGTH_CONSUMABLE;

            case "mcItemNitro":
                return VehicleInfo.ConfsetType.NITRO;

            case "mcItemTyres":
                return VehicleInfo.ConfsetType.TYRES;

            case "mcItemFix":
                return VehicleInfo.ConfsetType.FIX;

            case "mcItemDecals":
                return VehicleInfo.ConfsetType.DECAL;

            case "mcItemDashboard":
                return VehicleInfo.ConfsetType.DASHBOARD;

            case "mcItemLivery":
                return VehicleInfo.ConfsetType.LIVERY;
        }
    }

    /// <summary>
    /// Resets the blink. A damageIconBlinkTime of -1 means no blinking. When energy is at or below
    /// energyBlinkValue, the current master time is stored so that the first toggle comes about one
    /// second later.
    /// </summary>
    private void InitDamageIconBlink()
    {
        mcDamageIconBlink.visible = false;
        energyBlinkOn = false;
        damageIconBlinkTime = -1;
        if (GameCore.Instance.showRoom.selectedVehicle._energy <= energyBlinkValue)
        {
            damageIconBlinkTime = TimeManager.Instance.MasterSource.TotalTime;
        }
    }

    /// <summary>
    /// While a blink time is set, the icon switches state each time more than one second has passed
    /// since the last switch. Example: started at 10, it shows and plays from frame 1 at about
    /// 11.02, then hides at about 12.05. If energy rises above the threshold, the blink stops and
    /// the icon is hidden.
    /// </summary>
    private void UpdateDamageIconBlink(float time)
    {
        if (damageIconBlinkTime > 0)
        {
            if (GameCore.Instance.showRoom.selectedVehicle._energy > energyBlinkValue)
            {
                damageIconBlinkTime = -1;
                mcDamageIconBlink.visible = false;
                energyBlinkOn = false;
            }
            else if (time - damageIconBlinkTime > 1f)
            {
                if (energyBlinkOn)
                {
                    energyBlinkOn = false;
                    mcDamageIconBlink.visible = false;
                    damageIconBlinkTime = time;
                }
                else
                {
                    energyBlinkOn = true;
                    mcDamageIconBlink.gotoAndPlay(1);
                    mcDamageIconBlink.visible = true;
                    damageIconBlinkTime = time;
                }
            }
        }
    }

    /// <summary>
    /// Shares mcCrownBar with InitStatusBar, which assigns it before calling this method.
    /// </summary>
    private void UpdateEpisodeTitle(MovieClip rootPage)
    {
        ProposalManager.Episode episode = GameCore.Instance.proposalManager.GetCurrentEpisode();
        TextField tfEpisode = rootPage.getChildByName<TextField>("tfEpisode");
        TextField tfEpisodeDescription = rootPage.getChildByName<TextField>("tfEpisodeDescription");

        tfEpisode.text = episode.title; 
        tfEpisodeDescription.text = episode.subTitle;

        // Centres the title between (-rootPage.x + 100) and (mcCrownBar.x - 50) by placing it at
        // their midpoint minus half the text width. Example: rootPage.x 0, crown bar x 650 and
        // width 200 give (100 + 600) * 0.5 - 100 = 250. The description then shares the same left
        // edge.
        tfEpisode.x = ((-rootPage.x + 100 + (mcCrownBar.x - 50)) * 0.5f) - (float)tfEpisode.srcWidth * 0.5f;
        tfEpisodeDescription.x = tfEpisode.x;

        bool showEpisodeData = true;

        if (!showEpisodeData)
        {
            tfEpisode.visible = false;
            tfEpisodeDescription.visible = false;
        }
    }

    /// <summary>
    /// Finds the bars and their text fields under rootPage and wires their plus buttons. Only after
    /// that does it call UpdateEpisodeTitle, InitRepairPopup and FillStatusBar, which use those
    /// fields. With online true, the web money bar and the four store buttons are hidden. With
    /// online false, the web bar takes the money bar's place, the crown and repair bars are hidden,
    /// and the store buttons are wired, with the mcWindows one ghosted.
    /// </summary>
    private void InitStatusBar(MovieClip rootPage)
    {
        bool online = true;
        mcCrownBar = rootPage.getChildByName<MovieClip>("mcCrownBar");
        mcCrownBar.getChildByName<MovieClip>("mcCrownIco").gotoAndStop("stop");
        mcStatusCarPercentageBar = rootPage.getChildByName<MovieClip>("mcStatusCarPercentageBar");
        mcMoneyBar = rootPage.getChildByName<MovieClip>("mcMoneyBar");
        SetupButton(mcCrownBar.getChildByName<MovieClip>("btPlus"), OnBtCrownPlusRelease);
        SetupButton(mcMoneyBar.getChildByName<MovieClip>("btPlus"), OnBtMoneyPlusRelease);
		if (!online) {
			mcMoneyBar.visible = false;
			mcMoneyBar = rootPage.getChildByName<MovieClip> ("mcMoneyBarWeb");
		}
        rootPage.getChildByName<MovieClip>("mcMoneyBarWeb").visible = !online;

        // tfMoney is read after the possible swap, so it belongs to whichever money bar is
        // current.
        tfMoney = mcMoneyBar.getChildByName<TextField>("tfLabel");
        tfCrowns = mcCrownBar.getChildByName<TextField>("tfLabel");
        tfDamage = mcStatusCarPercentageBar.getChildByName<TextField>("tfLabel");
        mcCarRepair = mcStatusCarPercentageBar.getChildByName<MovieClip>("mcCarRepairIco");
        mcCarOrange = mcCarRepair.getChildByName<MovieClip>("mcRepairMask").getChildByName<MovieClip>("mcCarOrange");
        mcRepairClip = mcCarRepair.getChildByName<MovieClip>("mcRepairMask").getChildByName<MovieClip>("mcRepairClip");
        mcRepairClip.alpha = 0;

        //MASK
        mcCarOrange.hasClipRect = true;
        // The clip rect starts at mcCarOrange's position, raised by half the repair clip's height,
        // and takes the repair clip's size, so the orange car is drawn only inside that area.
        mcCarOrange.clipRect = new Rect(mcCarOrange.x, mcCarOrange.y - mcRepairClip.height * 0.5f, mcRepairClip.width, mcRepairClip.height);

        SetupButton(mcStatusCarPercentageBar.getChildByName<MovieClip>("btPlus"), OnBtCarStatusPlusRelease);
        // The back button sits on rootPage's parent, not on rootPage. It starts disabled and is
        // shown only when the state is neither EmptyPage nor IngamePage.
        btBack = rootPage.parent.getChildByName<MovieClip>("btBack");
        DisableButton(btBack);
        btBack.visible = (base.State != EmptyPage && base.State != IngamePage);
        

		UpdateEpisodeTitle (rootPage);

        InitRepairPopup();

        FillStatusBar();

        mcAmazon = rootPage.getChildByName<MovieClip>("mcAmazon");
        mcGoogle = rootPage.getChildByName<MovieClip>("mcGoogle");
        mcWindows = rootPage.getChildByName<MovieClip>("mcWindows");
        mcApple = rootPage.getChildByName<MovieClip>("mcApple");

        mcAmazon.visible = !online;
        mcGoogle.visible = !online;
        mcWindows.visible = !online;
        mcApple.visible = !online;
        
        if (!online)
        {
            mcCrownBar.visible = false;
            mcStatusCarPercentageBar.visible = false;

            SetupButton(mcAmazon, OnDownloadVersionRelease);
            SetupButton(mcGoogle, OnDownloadVersionRelease);
            SetupButton(mcApple, OnDownloadVersionRelease);
            SetupButton(mcWindows, OnDownloadVersionRelease);
            GhostButton(mcWindows);
        }
    }

    /// <summary>
    /// Does nothing while input is disabled. Otherwise it returns the clip to "up", plays the click
    /// sound, and picks a store by clip name. ExternalEval opens the page in a new window of the
    /// hosting web page, and ExternalCall reports the click to that page's statTracker function.
    /// Names not listed only get the reset and the sound.
    /// </summary>
    private void OnDownloadVersionRelease(CEvent evt)
    {
        if (!inputEnabled)
            return;

        MovieClip mc = evt.currentTarget as MovieClip;
        mc.gotoAndStop("up");        

        GameSounds.Instance.PlayClickSound();        

        switch (mc.name)
        {
            case "mcAmazon":
                Debug.Log("mcAmazon");
                Application.ExternalEval("window.open('http://www.amazon.com/gp/mas/dl/android?p=YOUR_AMAZON_PACKAGE_ID','_blank')");
                Application.ExternalCall("statTracker", "smartphone-links/click/4032/YOUR_AMAZON_PACKAGE_ID/7");
                break;

            case "mcGoogle":
                Application.ExternalEval("window.open('https://play.google.com/store/apps/details?id=YOUR_GOOGLE_PACKAGE_ID','_blank')");
                Application.ExternalCall("statTracker", "smartphone-links/click/4032/YOUR_GOOGLE_PACKAGE_ID/7");
                break;

            case "mcWindows":
                Application.ExternalEval("window.open('http://www.windowsphone.com/s?appId=YOUR_WINDOWS_APP_ID','_blank')");
                Application.ExternalCall("statTracker", "smartphone-links/click/4032/YOUR_WINDOWS_APP_ID/9");
                break;

            case "mcApple":
                Application.ExternalEval("window.open('http://www.publisher.example/iphone/appstore.php?name=hotrodracers&id=YOUR_APPSTORE_ID&src=mobile','_blank')");
                Application.ExternalCall("statTracker", "smartphone-links/click/4032/YOUR_APPSTORE_ID/1");
                break;
        }
    }

    /// <summary>
    /// Builds the scrollers in slots 0 to 3. The getters index slots by (int)category, so each slot
    /// must match that category's integer value. For name-based categories, numItems is the last
    /// stop index, and snapX ranges over -numItems..0. Example: 5 names give numItems 4, an
    /// interval of -4..0 and 5 stops.
    /// </summary>
    private void InitDashboardItems()
    {
        GameCore gc = GameCore.Instance;
        VehicleInfo veh = gc.showRoom.selectedVehicle;

        int curCat = 0;
        garageItemsList[curCat] = new List<GarageItem>();
        int numItems = aerodynamicsItemsNames.Length - 1;
        InitScrollerGarageItemsList(aerodynamicsItemsNames, garageItemsList[curCat], scrollingCtrl[curCat],
                                    mcClipRectItems, ItemsCategories.Aerodynamics, numItems);
        scrollingCtrl[curCat].snapXInterval = Interval<int>.Create(-numItems, 0);
        scrollingCtrl[curCat].offsetVelocity = Vector2.zero;

        curCat = 1;
        garageItemsList[curCat] = new List<GarageItem>();
        numItems = mechanicsItemsNames.Length - 1;
        InitScrollerGarageItemsList(mechanicsItemsNames, garageItemsList[curCat], scrollingCtrl[curCat],
                                    mcClipRectItems, ItemsCategories.Mechanics, numItems);
        scrollingCtrl[curCat].snapXInterval = Interval<int>.Create(-numItems, 0);
        scrollingCtrl[curCat].offsetVelocity = Vector2.zero;

        curCat = 2;
        garageItemsList[curCat] = new List<GarageItem>();
        // Liveries start at level 1 and skip level 0, so there are max - 1 of them.
        int numVanityItems = veh.GetConfsetMaxValue(VehicleInfo.ConfsetType.LIVERY) - 1;
        string[] ids = new string[numVanityItems];
        for (int i = 0; i < ids.Length; i++)
            ids.SetValue(veh.GetAddonMovieclipId(VehicleInfo.ConfsetType.LIVERY, i + 1), i);
        mcVanLivery = new VanityItem[numVanityItems];
        // The vanity total is the item count minus one: (liveries) + (dashboards) + (decals) - 1.
        // Example: maximum values of 4 liveries, 3 dashboards and 3 decals give 3 + 3 + 2 - 1 = 7,
        // so the interval is -7..0 for 8 items.
        numItems = (veh.GetConfsetMaxValue(VehicleInfo.ConfsetType.LIVERY) - 1) + veh.GetConfsetMaxValue(VehicleInfo.ConfsetType.DASHBOARD) +
                    veh.GetConfsetMaxValue(VehicleInfo.ConfsetType.DECAL) - 1 - 1;
        scrollingCtrl[curCat].snapXInterval = Interval<int>.Create(-numItems, 0);
        scrollingCtrl[curCat].offsetVelocity = Vector2.zero;
        InitVanityScrollerItems(ids, mcVanLivery, garageItemsList[curCat], mcClipRectItems, scrollingCtrl[curCat], VehicleInfo.ConfsetType.LIVERY, 1, numItems);

        // The value passed to each later group drops by the size of the groups before it. With the
        // example above, liveries get 7, dashboards 7 - 3 = 4, and decals 4 - 3 = 1.
        numItems -= numVanityItems;
        numVanityItems = veh.GetConfsetMaxValue(VehicleInfo.ConfsetType.DASHBOARD);
        ids = new string[numVanityItems];
        for (int i = 0; i < ids.Length; i++)
            ids.SetValue(veh.GetAddonMovieclipId(VehicleInfo.ConfsetType.DASHBOARD ,i), i);
        mcVanDashboards = new VanityItem[numVanityItems];
        InitVanityScrollerItems(ids, mcVanDashboards, garageItemsList[curCat], mcClipRectItems, scrollingCtrl[curCat], VehicleInfo.ConfsetType.DASHBOARD, 0, numItems);

        numItems -= numVanityItems;
        numVanityItems = veh.GetConfsetMaxValue(VehicleInfo.ConfsetType.DECAL) - 1;
        // The clamp stops a decal maximum of 0 from producing a negative array size, which would
        // throw.
        if (numVanityItems < 0)
            numVanityItems = 0;
        ids = new string[numVanityItems];
        for (int i = 0; i < ids.Length; i++)
            ids.SetValue(veh.GetAddonMovieclipId(VehicleInfo.ConfsetType.DECAL ,i + 1), i);
        mcVanDecals = new VanityItem[numVanityItems];
        InitVanityScrollerItems(ids, mcVanDecals, garageItemsList[curCat], mcClipRectItems, scrollingCtrl[curCat], VehicleInfo.ConfsetType.DECAL, 1, numItems);

        curCat = 3;
        garageItemsList[curCat] = new List<GarageItem>();
        numItems = consumablesItemsNames.Length - 1;
        InitScrollerGarageItemsList(consumablesItemsNames, garageItemsList[curCat], scrollingCtrl[curCat],
                                    mcClipRectItems, ItemsCategories.Consumables, numItems);
        scrollingCtrl[curCat].snapXInterval = Interval<int>.Create(-numItems, 0);
        scrollingCtrl[curCat].offsetVelocity = Vector2.zero;
    }    

    /// <summary>
    /// Must run before FillDashboardData, which reads vehicleInfo through vehicleSetupController.
    /// If no object has that name, Find returns null and the GetComponent call throws.
    /// </summary>
    public void FillGarageData()
    {
        garageVehicleSetupControllerChanged = true;
        vehicleSetupController = GameObject.Find("veh_chassis_rb_PLAYER").GetComponent<VehicleSetupController>();
    }

    /// <summary>
    /// Changes the category button only when the item belongs to another category. It then
    /// refreshes the status bar and fills the panel that fits the category.
    /// </summary>
    public void FillGaragePage(GarageItem gi)
    {
        if (this.selectedCategory != gi.itemCategory)
        {
            selectedCategory = gi.itemCategory;
            SelectCategoryButton(selectedCategory);
        }

        FillStatusBar();

        switch (selectedCategory)
        {
            case ItemsCategories.Aerodynamics:
            case ItemsCategories.Mechanics:
                FillDashboardData(gi);
                break;
            case ItemsCategories.Consumables:
                FillConsumablesDashboardData(gi);
                break;
            case ItemsCategories.Vanities:
                FillVanityDashboardData(gi);
                break;
        }
    }

    /// <summary>
    /// The shown level is the next one, capped at maxLevel, which is the maximum value minus 1.
    /// Example: a maximum value of 4 gives maxLevel 3. At current level 1, the panel shows "level
    /// 2" and previews level 2. At current level 3 the level stays at 3 and the max-level branch
    /// runs.
    /// </summary>
    public void FillDashboardData(GarageItem gi)
    {
        LevelRoot lr = LevelRoot.Instance;

        GameCore gc = GameCore.Instance;
        Proposal currProp;
        // Earlier previews are undone before the ChangeAddon broadcast below applies the new level
        // to the car.
        lr.BroadcastMessage("RestoreAddons");

        mcItemName.visible = true;

        AddonDescription addonDescription;
        int currentLevel = vehicleSetupController.vehicleInfo.GetConfsetValue(gi.itemConfsetType);
        int maxLevel = vehicleSetupController.vehicleInfo.GetConfsetMaxValue(gi.itemConfsetType) - 1;
        int nextLevelIndex = currentLevel + 1 <= maxLevel ? currentLevel + 1 : currentLevel;
        addonDescription = vehicleSetupController.vehicleInfo.vehicleConfigurator.GetAddonDescription(gi.itemConfsetType, nextLevelIndex);
        // Whether the item is waiting for delivery is decided from the description of the shown
        // next level.
        bool waitingForDelivery = addonDescription.IsWaitingForDelivery();


        mcItemName.x = mcClipRectItems.x;

        tfItemName = mcItemName.getChildByName<TextField>("tfItemName");
        tfItemName.visible = true;
        tfItemDescription = mcGarageItemsAnim.getChildByName<MovieClip>("mcGarageItemsBG").getChildByName<TextField>("tfItemDescription");
        tfItemDescription.visible = true;
        tfItemLevel = mcItemName.getChildByName<TextField>("tfLvl");
        tfItemLevel.visible = true;
        tfItemLocked = mcItemName.getChildByName<TextField>("tfItemInfo");

        string level = Localizations.Instance.getString("level") + " " + (currentLevel + 1 <= maxLevel ? currentLevel + 1 : currentLevel).ToString();

        tfItemLevel.text = level;
        tfItemLocked.visible = false;

        GameCore.AddonMsg getLevel = new GameCore.AddonMsg(gi.itemConfsetType, (currentLevel + 1 <= maxLevel ? currentLevel + 1 : currentLevel));
        lr.BroadcastMessage("ChangeAddon", getLevel);

        gi.costPerLevel = addonDescription.cost;
        currProp = gc.proposalManager.GetProposalById(gc.proposalManager.GetProposalId());
        // While the current proposal's id is "B2", the item's cost is set to 0.
        if (currProp.id.Equals("B2"))
        {
            gi.costPerLevel = 0;
        }

        MovieClip mcIcoClock = gi.itemMovieClip.getChildByName<MovieClip>("mcIcoClock");
        // The clock icon shows frame 2 while a delivery is pending and frame 1 otherwise.
        mcIcoClock.gotoAndStop(waitingForDelivery ? 2 : 1);

        // While a delivery is pending, the delivery panel replaces the buy panel.
        // addonDescriptionForDelivery is kept for OnBtBuyAddonImmediately, and the crown price and
        // remaining time are computed from it. The other branch sets it back to null so the next
        // instant buy can't use an old description.
        if (waitingForDelivery)
        {
            addonDescriptionForDelivery = addonDescription;
            mcGarageRightBottomAnim.visible = false;
            mcGarageRightBottomDeliveryAnim.visible = true;
            mcBuyDeliveryButton = mcGarageRightBottomDeliveryAnim.getChildByName<MovieClip>("mcBuy");
            tfDeliveryPriceLabel = mcBuyDeliveryButton.getChildByName<MovieClip>("mcPriceLabel").getChildByName<TextField>("tfBuyPrice");
            tfDeliveryPriceLabel.text = gc.showRoom.GetImmediatelyDeliveryAddonCrowns(addonDescriptionForDelivery.vehicleId, addonDescriptionForDelivery.value).ToString();
            mcBuyDeliveryButton.getChildByName<TextField>("tfGetItNowLabel").text = Localizations.Instance.getString("to_get_it_now");
            tfDeliveryTimeLabel = mcBuyDeliveryButton.getChildByName<TextField>("tfTime");
            tfDeliveryTimeLabel.text = StringUtils.MillisecondsToHours(addonDescriptionForDelivery.GetDeliveryRemainingTime(TimeManager.Instance.MasterSource.TotalTime), true);
            SetupButton(mcBuyDeliveryButton, OnBtBuyAddonImmediately);
            SetShadowScale(mcBuyDeliveryButton);

        }
        else
        {
            mcGarageRightBottomAnim.visible = true;
            mcGarageRightBottomDeliveryAnim.visible = false;
            addonDescriptionForDelivery = null;

            mcBuyDashboardStatus = mcGarageRightBottomAnim.getChildByName<MovieClip>("mcBuy");
            mcBuyDashboardStatus.gotoAndStop(1);
            btDashboardBuy = mcBuyDashboardStatus.getChildByName<MovieClip>("btBuyProposalGreen");
            SetupButton(btDashboardBuy, OnBtDashboardRelease);
            btDashboardBuy.visible = true;

            // This price can be replaced below by the locked state, a matching proposal cost or
            // the max-level ghost state.
            SetupBtDashboardStatus("buy", gi.costPerLevel.ToString());
        }

        // Checks the next level's requirements. ExecuteFunctions returns one bool per requirement,
        // and the loop stops at the first false one. Only HasRespect and HasAddon set a flag, each
        // taking its first parameter. A failing requirement with any other name ends the loop
        // without locking the item.
        if (currentLevel + 1 <= maxLevel)
        {
            addonDescription = vehicleSetupController.vehicleInfo.vehicleConfigurator.GetAddonDescription(gi.itemConfsetType, currentLevel + 1);

            bool needRespect = false;
            bool needAddon = false;
            string needAddonParams = string.Empty;
            string needRespectParams = string.Empty;

            List<bool> execRequirements = gc.ExecuteFunctions(addonDescription.requirements);
            int index;
            for (index = 0; index < execRequirements.Count; ++index)
            {
                if (!execRequirements[index])
                {
                    string functionName = gc.GetFunctionName(addonDescription.requirements[index]);

                    if (functionName == "HasRespect")
                    {
                        needRespect = true;
                        List<string> funcParams = gc.GetFunctionParams(addonDescription.requirements[index]);
                        needRespectParams = funcParams[0];
                    }
                    else if (functionName == "HasAddon")
                    {
                        needAddon = true;
                        List<string> parameters = gc.GetFunctionParams(addonDescription.requirements[index]);
                        needAddonParams = parameters[0];
                    }
                    break;
                }
            }

            if (needRespect || needAddon)
            {
                // The locked state writes a red feedback line. For respect, it holds the
                // lower-cased parameter and the respect suffix. For an addon, it holds the
                // lower-cased type and level of the ProposalPrize parsed from the parameter.
                SetupBtDashboardStatus("locked", string.Empty);

                btDashboardBuy.visible = true;
                tfItemLocked.visible = false;
                tfItemLocked.textFormat.color = Color.red;
                btDashboardBuy.getChildByName<TextField>("tfLabel").visible = true;
                btDashboardBuy.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("locked");
                TextField tf = btDashboardBuy.getChildByName<TextField>("tfFeedback");
                tf.textFormat.color = Color.red;

                if (needRespect)
                {
                    tf.text = Localizations.Instance.getString("you_need") + " " + needRespectParams.ToLower() + " " + Localizations.Instance.getString("respect_suffix").ToLower();
                }
                else if (needAddon)
                {
                    ProposalPrize proposalPrize = gc.proposalManager.GetProposalPrizeFromString(needAddonParams);
                    tf.text = Localizations.Instance.getString("you_need") + " " + proposalPrize.confsetType.ToString().ToLower() + " " + Localizations.Instance.getString("level_short") + proposalPrize.value;
                }
            }
            else
            {
                tfItemLocked.visible = false;
                tfItemLocked.textFormat.color = Color.white;

                // A pending proposal replaces the price only when its first prize is this item
                // type and its cost is above zero.
                if (proposalToBuy != null && proposalToBuy.proposalPrizes[0].confsetType == gi.itemConfsetType && proposalToBuy.cost > 0)
                {
                    SetupBtDashboardStatus("buy", proposalToBuy.cost.ToString());
                }

                btDashboardBuy.visible = true;


            }
        }
        else
        {
            // At max level, the panel shows the upper-cased max-level text in green and ghosts the
            // button. getLevel already holds the current level, so the broadcast previews the
            // owned level. The description is reloaded for the current level so the title, text
            // and cost describe what is installed.
            tfItemLocked.visible = true;
            tfItemLocked.textFormat.color = Color.green;
            tfItemLocked.text = Localizations.Instance.getString("addon_max_level");
            tfItemLocked.text = tfItemLocked.text.ToUpper();
            
            SetupBtDashboardStatus("ghost", string.Empty);

            lr.BroadcastMessage("ChangeAddon", getLevel);
            addonDescription = vehicleSetupController.vehicleInfo.vehicleConfigurator.GetAddonDescription(gi.itemConfsetType, currentLevel);
            gi.costPerLevel = addonDescription.cost;

            btDashboardBuy.visible = false;
        }

        // Uses the last description loaded: the next level below the maximum, the current level at
        // the maximum.
        tfItemDescription.text = addonDescription.descr;
        tfItemName.text = addonDescription.title;

        garageVehicleSetupControllerChanged = true;
    }
    #endregion
}
