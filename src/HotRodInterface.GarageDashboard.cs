/*
 * Fills the garage dashboard for a selected consumable or vanity item and builds the scroller rows
 * those items come from. Both fill methods first clear any pending delivery and show the normal
 * bottom panel. They then broadcast RestoreAddons before any ChangeAddon, so the car preview
 * starts from its current setup. Next they pick a button state through SetupBtDashboardStatus,
 * turn the first failing requirement from GameCore into a red lock message, and end by setting
 * garageVehicleSetupControllerChanged. The scroller methods create item clips spaced offsetX apart
 * after any items already in the list, and each clip reports clicks to OnScrollerItemsBtnsUp.
 * InitCarPerformancePanel caches the stat clips and labels of the performance panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DALTETEC.UI;
using DALTETEC.uniSWF;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;

public partial class HotRodInterface : UIController
{
    /// <summary>
    /// Handles the three counted consumables (strength, nitro, tyres) and car repair (FIX). Its
    /// opening block resets the dashboard widgets shared with FillVanityDashboardData, because a
    /// previous selection may have hidden or recoloured them.
    /// </summary>
    private void FillConsumablesDashboardData(GarageItem gi)
    {
        // Clearing the delivery description and swapping to the normal bottom panel keeps a
        // delivery view from an earlier selection on screen no longer.
        addonDescriptionForDelivery = null;
        mcGarageRightBottomAnim.visible = true;
        mcGarageRightBottomDeliveryAnim.visible = false;
        // RestoreAddons must run before the ChangeAddon broadcasts below, so only the newly
        // selected addon differs from the vehicle's setup in the preview.
        LevelRoot.Instance.BroadcastMessage("RestoreAddons");
        mcItemName.visible = true;
        btDashboardBuy.visible = true;
        mcItemName.x = mcClipRectItems.x;
        mcBuyDashboardStatus.gotoAndStop(1);
        // The button is fetched again after the status clip jumps to frame 1, so the reference and
        // the release handler attached next belong to the instance shown on that frame.
        btDashboardBuy = mcBuyDashboardStatus.getChildByName<MovieClip>("btBuyProposalGreen"); ;
        SetupButton(btDashboardBuy, OnBtDashboardRelease);
        tfItemName = mcItemName.getChildByName<TextField>("tfItemName");
        tfItemName.visible = true;
        tfItemNumber = mcItemName.getChildByName<TextField>("tfLvl");
        tfItemLocked = mcItemName.getChildByName<TextField>("tfItemInfo");
        tfItemLocked.textFormat.color = Color.white;
        tfItemDescription = mcGarageItemsAnim.getChildByName<MovieClip>("mcGarageItemsBG").getChildByName<TextField>("tfItemDescription");
        tfItemDescription.visible = true;

        GameCore gc = GameCore.Instance;
        Classes.AddonDescription addonDescription;
        // The current value feeds the buy/ghost choice below.
        int currentValue = vehicleSetupController.vehicleInfo.GetConfsetValue(gi.itemConfsetType);
        // maxValue is one less than the confset maximum. For example, a maximum of 4 gives
        // maxValue 3, so a race counter of 3 already counts as maxed further down.
        int maxValue = vehicleSetupController.vehicleInfo.GetConfsetMaxValue(gi.itemConfsetType) - 1;
        // The info field starts hidden. It is shown again only for a lock reason or the
        // maximum-quantity message.
        tfItemLocked.visible = false;
        tfItemLocked.textFormat.color = Color.blue;
        
        // Each consumable case sets the badge to the race count plus one and loads the level-1
        // addon description for title, text and price. It then previews the addon with ChangeAddon
        // at level 0. FIX instead shows a repair price, or a ghost button when nothing needs
        // repair.
        switch (gi.itemConfsetType)
        {
            case Classes.VehicleInfo.ConfsetType.STRENGTH_CONSUMABLE:
                tfItemNumber.visible = false;
                tfItemDescription.visible = true;
                MovieClip mcBadgeConsumables = gi.itemMovieClip.getChildByName<MovieClip>("mcBadgeConsumables");
                // Frames start at 1, so zero races shows frame 1. Two stored races show frame 3.
                mcBadgeConsumables.gotoAndStop(vehicleSetupController.vehicleInfo._strengthConsumableRaces + 1);

                addonDescription = vehicleSetupController.vehicleInfo.vehicleConfigurator.GetAddonDescription(gi.itemConfsetType, 1);
                tfItemName.text = addonDescription.title;
                SetupBtDashboardStatus("buy", addonDescription.cost.ToString());
                // The price shown on the button is also stored on the item as its cost per level.
                gi.costPerLevel = addonDescription.cost;
                tfItemDescription.text = addonDescription.descr;
                LevelRoot.Instance.BroadcastMessage("ChangeAddon", new GameCore.AddonMsg(gi.itemConfsetType, 0));
                break;

            case Classes.VehicleInfo.ConfsetType.NITRO:
                tfItemNumber.visible = false;
                MovieClip mcBadgeConsumables2 = gi.itemMovieClip.getChildByName<MovieClip>("mcBadgeConsumables");
                mcBadgeConsumables2.gotoAndStop(vehicleSetupController.vehicleInfo._nitroRaces + 1);

                addonDescription = vehicleSetupController.vehicleInfo.vehicleConfigurator.GetAddonDescription(gi.itemConfsetType, 1);
                tfItemNumber.text = vehicleSetupController.vehicleInfo._nitroRaces.ToString();
                tfItemName.text = addonDescription.title;
                tfItemDescription.text = addonDescription.descr;
                SetupBtDashboardStatus("buy", addonDescription.cost.ToString());
                gi.costPerLevel = addonDescription.cost;
                LevelRoot.Instance.BroadcastMessage("ChangeAddon", new GameCore.AddonMsg(gi.itemConfsetType, 0));
                break;

            case Classes.VehicleInfo.ConfsetType.FIX:
                tfItemName.text = Localizations.Instance.getString("fix_car");
                // Energy of 100 or more counts as fully repaired. The button then turns ghost with
                // no price, and gi.costPerLevel keeps whatever value it already had.
                bool isEnergyMaxed = gc.showRoom.selectedVehicle._energy >= 100;

                if (isEnergyMaxed)
                {
                    SetupBtDashboardStatus("ghost", string.Empty);
                }
                else
                {
                    // The repair price comes from GameCore for the selected showroom vehicle and
                    // is stored on the item, the same way consumable prices are.
                    int price = gc.GetRepairCost(gc.showRoom.selectedVehicle);
                    SetupBtDashboardStatus("buy", price.ToString());
                    gi.costPerLevel = price;
                }

                tfItemDescription.text = isEnergyMaxed ? Localizations.Instance.getString("energy_maxed") : Localizations.Instance.getString("repair_car");

                tfItemNumber.visible = false;
                // Repair has no addon to preview, so the camera goes back to its default view
                // instead of a ChangeAddon broadcast.
                LevelRoot.Instance.BroadcastMessage("CameraDef");
                break;

            case Classes.VehicleInfo.ConfsetType.TYRES:
                tfItemNumber.visible = false;
                MovieClip mcBadgeConsumables3 = gi.itemMovieClip.getChildByName<MovieClip>("mcBadgeConsumables");
                mcBadgeConsumables3.gotoAndStop(vehicleSetupController.vehicleInfo._tyresRaces + 1);

                addonDescription = vehicleSetupController.vehicleInfo.vehicleConfigurator.GetAddonDescription(gi.itemConfsetType, 1);
                tfItemName.text = addonDescription.title;
                tfItemDescription.text = addonDescription.descr;
                tfItemNumber.text = vehicleSetupController.vehicleInfo._tyresRaces.ToString();
                LevelRoot.Instance.BroadcastMessage("ChangeAddon", new GameCore.AddonMsg(gi.itemConfsetType, 0));
                SetupBtDashboardStatus("buy", addonDescription.cost.ToString());
                gi.costPerLevel = addonDescription.cost;
                break;
        }

        // For consumables the status chosen in the switch is replaced here. The button shows buy
        // at the level-1 cost while currentValue is below maxValue, and ghost otherwise. The lock
        // and maximum checks that follow can replace it again.
        if (gi.itemConfsetType != Classes.VehicleInfo.ConfsetType.FIX)
        {
            addonDescription = vehicleSetupController.vehicleInfo.vehicleConfigurator.GetAddonDescription(gi.itemConfsetType, 1);
            if (currentValue < maxValue)
            {
                SetupBtDashboardStatus("buy", addonDescription.cost.ToString());
            }
            else
            {
                SetupBtDashboardStatus("ghost", string.Empty);
            }
            bool enableBuyButton;
            bool needsRespect = false;
            bool needsMatItem = false;
            string matItem = string.Empty;
            string needRespectButtonValue = string.Empty;
            // ExecuteFunctions gives one result per requirement, and the loop stops at the first
            // false one. Only that requirement decides the lock. If it is neither HasRespect nor
            // HasAddon, no lock is shown. A null result skips the check entirely.
            List<bool> requirementResults = gc.ExecuteFunctions(addonDescription.requirements);
            if (requirementResults != null)
            {
                for (int i = 0; i < requirementResults.Count; i++)
                {
                    if (!requirementResults[i])
                    {
                        if (gc.GetFunctionName(addonDescription.requirements[i]) == "HasRespect")
                        {
                            needsRespect = true;
                            List<string> parameters = gc.GetFunctionParams(addonDescription.requirements[i]);
                            // The first parameter of the failing HasRespect call is the respect
                            // amount. It is shown lowercased in the lock message.
                            needRespectButtonValue = parameters[0];
                        }
                        else if (gc.GetFunctionName(addonDescription.requirements[i]) == "HasAddon")
                        {
                            needsMatItem = true;
                            List<string> parameters = gc.GetFunctionParams(addonDescription.requirements[i]);
                            matItem = parameters[0];
                        }
                        break;
                    }
                }
            }

            // enableBuyButton is always true at this point, so the proposal price check at the end
            // depends only on proposalToBuy.
            enableBuyButton = true;
            tfItemLocked.textFormat.color = Color.red;
            if (needsRespect || needsMatItem)
            {
                // The locked status replaces buy or ghost. The info text is built from the
                // localized "you_need" string, the required value, and a suffix or prize.
                SetupBtDashboardStatus("locked", string.Empty);
                if (needsRespect)
                {
                    tfItemLocked.text = Localizations.Instance.getString("you_need") + " "
                            + needRespectButtonValue.ToLower() + " "
                            + Localizations.Instance.getString("respect_suffix").ToLower();
                }
                else if (needsMatItem)
                {
                    // The HasAddon parameter is parsed into a ProposalPrize. The message names its
                    // confset type in lowercase, followed by its value.
                    Classes.ProposalPrize pp = gc.proposalManager.GetProposalPrizeFromString(matItem);
                    tfItemLocked.text = Localizations.Instance.getString("you_need") + " "
                            + pp.confsetType.ToString().ToLower() + " "
                            + pp.value;
                }
            }
            else
            {
                tfItemLocked.visible = false;
                tfItemLocked.textFormat.color = Color.white;
            }

            // The buy button hides only for the three counted consumables. For other types,
            // maxedOut stays false, so the info field shows only a lock reason.
            bool maxedOut = false;
            if (gi.itemConfsetType == Classes.VehicleInfo.ConfsetType.TYRES)
            {
                // With maxValue 3, a tyre counter of 2 keeps the button visible and maxedOut
                // false. A counter of 3 or more hides the button and triggers the maximum message.
                btDashboardBuy.visible = vehicleSetupController.vehicleInfo._tyresRaces < maxValue;
                maxedOut = vehicleSetupController.vehicleInfo._tyresRaces >= maxValue;
            }
            else if (gi.itemConfsetType == Classes.VehicleInfo.ConfsetType.NITRO)
            {
                btDashboardBuy.visible = vehicleSetupController.vehicleInfo._nitroRaces < maxValue;
                maxedOut = vehicleSetupController.vehicleInfo._nitroRaces >= maxValue;
            }
            else if (gi.itemConfsetType == Classes.VehicleInfo.ConfsetType.STRENGTH_CONSUMABLE)
            {
                btDashboardBuy.visible = vehicleSetupController.vehicleInfo._strengthConsumableRaces < maxValue;
                maxedOut = vehicleSetupController.vehicleInfo._strengthConsumableRaces >= maxValue;
            }
            // When maxed, the info field shows the maximum message with its text and colour.
            // Otherwise it shows the lock reason, if any.
            if (maxedOut)
            {
                tfItemLocked.visible = true;
                // A fixed blue colour sets the maximum message apart from the red lock text.
                tfItemLocked.textFormat.color = new Color(0f, 0.66274f, 0.8784f);
                tfItemLocked.text = Localizations.Instance.getString("max_quantity_reached");
            }
            else
            {
                // Without the maximum message, the field is visible only when a lock reason was
                // found, and it keeps the red lock text set above.
                tfItemLocked.visible = needsRespect || needsMatItem;
            }

            // An active proposal whose first prize has this item's confset type and a cost above
            // zero replaces the shown price with the proposal's cost. It also sets the status back
            // to buy, even over a lock or ghost state. When proposalToBuy is not null, it must
            // have at least one prize.
            if (enableBuyButton && proposalToBuy != null && proposalToBuy.proposalPrizes[0].confsetType == gi.itemConfsetType && proposalToBuy.cost > 0)
            {
                SetupBtDashboardStatus("buy", proposalToBuy.cost.ToString());
            }
        }

        // Set at the end of every path through this method, after the preview broadcasts.
        garageVehicleSetupControllerChanged = true;
    }

    /// <summary>
    /// Handles livery, decal and dashboard items. The cast to VanityItem throws an
    /// InvalidCastException if gi is some other GarageItem. The name and level fields are hidden,
    /// and the description stays hidden for vanity items.
    /// </summary>
    private void FillVanityDashboardData(GarageItem gi)
    {
        addonDescriptionForDelivery = null;
        mcGarageRightBottomAnim.visible = true;
        mcGarageRightBottomDeliveryAnim.visible = false;
        LevelRoot.Instance.BroadcastMessage("RestoreAddons");
        mcItemName.visible = true;
        mcItemName.x = mcClipRectItems.x;
        mcItemName.getChildByName<TextField>("tfItemName").visible = false;
        mcItemName.getChildByName<TextField>("tfLvl").visible = false;
        tfItemLocked = mcItemName.getChildByName<TextField>("tfItemInfo");
        tfItemLocked.visible = false;
        tfItemLocked.textFormat.color = Color.white;
        tfItemDescription = mcGarageItemsAnim.getChildByName<MovieClip>("mcGarageItemsBG").getChildByName<TextField>("tfItemDescription");
        tfItemDescription.visible = false;
        btDashboardBuy.visible = true;
        VanityItem vi = (VanityItem)gi;

        bool owned = false;
        bool equipped = false;
        bool canBuy = true;
        switch (vi.itemConfsetType)
        {
            case Classes.VehicleInfo.ConfsetType.LIVERY:
                // vanityLevel indexes the equipment arrays directly, so it must lie within each
                // array's bounds.
                owned = vehicleSetupController.vehicleInfo._liveryEquipments[vi.vanityLevel].owned;
                equipped = vehicleSetupController.vehicleInfo._liveryEquipments[vi.vanityLevel].equipped;
                break;

            case Classes.VehicleInfo.ConfsetType.DECAL:
                owned = vehicleSetupController.vehicleInfo._decalEquipments[vi.vanityLevel].owned;
                equipped = vehicleSetupController.vehicleInfo._decalEquipments[vi.vanityLevel].equipped;
                break;

            case Classes.VehicleInfo.ConfsetType.DASHBOARD:
                owned = vehicleSetupController.vehicleInfo._dashBoardEquipments[vi.vanityLevel].owned;
                equipped = vehicleSetupController.vehicleInfo._dashBoardEquipments[vi.vanityLevel].equipped;
                bool hasOneOwned = false;
                // look for non original, owned dashboards
                for (int i = 1; i < vehicleSetupController.vehicleInfo._dashBoardLevelMax; i++)
                {
                    if (vehicleSetupController.vehicleInfo._dashBoardEquipments[i].owned)
                    {
                        hasOneOwned = true;
                    }
                }
                // hide the button for an owned dashboard when no other one is owned
                canBuy = hasOneOwned || !owned;
                break;
        }
        // The cost comes from the vehicle info for this exact level. The preview level is clamped
        // to 0..maxConfsetValue, so a vanityLevel of 7 with a maximum of 5 previews level 5.
        int addonCost = vehicleSetupController.vehicleInfo.GetAddonCost(vi.itemConfsetType, vi.vanityLevel);
        int maxConfsetValue = vehicleSetupController.vehicleInfo.GetConfsetMaxValue(vi.itemConfsetType);
        vi.costPerLevel = addonCost;
        GameCore.AddonMsg am = new GameCore.AddonMsg(vi.itemConfsetType, Mathf.Clamp(vi.vanityLevel, 0, maxConfsetValue));
        LevelRoot.Instance.BroadcastMessage("ChangeAddon", am);

        // There are three outcomes. A hidden status clip, an equip/unequip toggle for an owned
        // item that follows its equipped flag, or a buy button with the addon price for an unowned
        // item.
        if (!canBuy)
        {
            mcBuyDashboardStatus.visible = false;
        }
        else if (owned)
        {
            mcBuyDashboardStatus.visible = true;
            SetupBtDashboardStatus(equipped ? "unequip" : "equip", string.Empty);

            tfItemLocked.visible = false;
            am = new GameCore.AddonMsg(vi.itemConfsetType, Mathf.Clamp(vi.vanityLevel, 0, maxConfsetValue));
            LevelRoot.Instance.BroadcastMessage("ChangeAddon", am);
        }
        else
        {
            mcBuyDashboardStatus.visible = true;
            SetupBtDashboardStatus("buy", addonCost.ToString());
            am = new GameCore.AddonMsg(vi.itemConfsetType, Mathf.Clamp(vi.vanityLevel, 0, maxConfsetValue));
            LevelRoot.Instance.BroadcastMessage("ChangeAddon", am);


            GameCore gc = GameCore.Instance;
            int currentValue = vehicleSetupController.vehicleInfo.GetConfsetValue(gi.itemConfsetType);
            // The requirement check uses the description at the vehicle's current confset value,
            // not at vanityLevel. Like the consumable path, it acts only on the first failing
            // requirement.
            Classes.AddonDescription addonDescription = vehicleSetupController.vehicleInfo.vehicleConfigurator.GetAddonDescription(gi.itemConfsetType, currentValue);

            bool needsRespect = false;
            bool needsMatItem = false;
            string matItem = string.Empty;
            string needRespectButtonValue = string.Empty;
            List<bool> requirementResults = gc.ExecuteFunctions(addonDescription.requirements);
            if (requirementResults != null)
            {
                for (int i = 0; i < requirementResults.Count; i++)
                {
                    if (!requirementResults[i])
                    {
                        if (gc.GetFunctionName(addonDescription.requirements[i]) == "HasRespect")
                        {
                            needsRespect = true;
                            List<string> parameters = gc.GetFunctionParams(addonDescription.requirements[i]);
                            needRespectButtonValue = parameters[0];
                        }
                        else if (gc.GetFunctionName(addonDescription.requirements[i]) == "HasAddon")
                        {
                            needsMatItem = true;
                            List<string> parameters = gc.GetFunctionParams(addonDescription.requirements[i]);
                            matItem = parameters[0];
                        }
                        break;
                    }
                }
            }

            if (needsRespect || needsMatItem)
            {
                SetupBtDashboardStatus("locked", string.Empty);
                // Unlike consumables, a locked vanity item hides the button label and turns the
                // button's feedback text red as well as the info field.
                btDashboardBuy.getChildByName<TextField>("tfLabel").visible = false;
                TextField feedback = btDashboardBuy.getChildByName<TextField>("tfFeedback");
                feedback.textFormat.color = Color.red;
                tfItemLocked.visible = true;
                tfItemLocked.textFormat.color = Color.red;

                if (needsRespect)
                {
                    tfItemLocked.text = Localizations.Instance.getString("you_need") + " "
                            + needRespectButtonValue.ToLower() + "  "
                            + Localizations.Instance.getString("respect_suffix").ToLower();
                }
                else if (needsMatItem)
                {
                    // As in the consumable path, the HasAddon parameter is parsed into a prize
                    // whose type and value make up the message.
                    Classes.ProposalPrize pp = gc.proposalManager.GetProposalPrizeFromString(matItem);
                    tfItemLocked.text = Localizations.Instance.getString("you_need") + " "
                            + pp.confsetType.ToString().ToLower() + " "
                            + pp.value;
                }
            }
            else
            {
                tfItemLocked.visible = false;
                tfItemLocked.textFormat.color = Color.white;
            }

            // This is the same proposal price override as for consumables. It runs only in the
            // not-owned branch, so owned items keep their equip/unequip state.
            if (proposalToBuy != null && proposalToBuy.proposalPrizes[0].confsetType == vi.itemConfsetType && proposalToBuy.cost > 0)
            {
                SetupBtDashboardStatus("buy", proposalToBuy.cost.ToString());
            }
        }
        garageVehicleSetupControllerChanged = true;
    }

    /// <summary>
    /// Existing VanityItem entries in mcScrItems are reused and only empty slots are created. A
    /// second call therefore keeps the earlier clips and their positions. mcScrItems must have at
    /// least as many slots as scrItems. Every item, new or reused, is added to the scroller and
    /// appended to mcScrGarageItems.
    /// </summary>
    private void InitVanityScrollerItems(string[] scrItems, VanityItem[] mcScrItems, List<GarageItem> mcScrGarageItems, MovieClip clipRect, ScrollingController scrCtrl, Classes.VehicleInfo.ConfsetType _type, int vanityFirstLevel, int startIdx)
    {
        // New items start one offsetX past the last item already in the list. If the last item
        // sits at x 300 and offsetX is 150, the first new clip goes to 450 and the second to 600.
        // An empty list starts at 0.
        float lastItemX = mcScrGarageItems.Count == 0 ? 0f : mcScrGarageItems[mcScrGarageItems.Count - 1].itemMovieClip.x + offsetX;
        for (int i = 0; i < scrItems.Length; ++i)
        {
            if (mcScrItems[i] == null)
            {
                mcScrItems[i] = new VanityItem();
                // The clip is created from the class named by garageItemsSwfPath, the item name
                // and "Class". The plain item name becomes the clip name.
                mcScrItems[i].itemMovieClip = new MovieClip(garageItemsSwfPath + scrItems[i] + "Class");
                mcScrItems[i].itemMovieClip.name = scrItems[i];
                mcScrItems[i].itemMovieClip.x = (lastItemX) + i * offsetX;
                mcScrItems[i].itemMovieClip.y = 0f;
                mcScrItems[i].itemMovieClip.addEventListener(MouseEvent.MOUSE_UP, OnScrollerItemsBtnsUp);
                mcScrItems[i].itemConfsetType = _type;
                mcScrItems[i].startX = mcScrItems[i].itemMovieClip.x;
                // scrollIndex counts down from startIdx, so startIdx 5 gives 5, 4, 3 for the first
                // three items.
                mcScrItems[i].scrollIndex = startIdx - i;
                // vanityLevel maps the item's position to the equipment index that
                // FillVanityDashboardData reads. With vanityFirstLevel 1, the first item uses
                // index 1.
                mcScrItems[i].vanityLevel = i + vanityFirstLevel;
                mcScrItems[i].itemCategory = ItemsCategories.Vanities;
            }
            GarageItem ai = mcScrItems[i];
            scrCtrl.addChild(ai.itemMovieClip);
            mcScrGarageItems.Add(ai);
        }
    }

    /// <summary>
    /// Unlike the vanity variant, this always creates new GarageItems and appends them. The confset
    /// type is derived from each clip's name, and every item is given the same category.
    /// </summary>
    private void InitScrollerGarageItemsList(string[] scrItems, List<GarageItem> mcScrItems, ScrollingController scrCtrl, MovieClip clipRect, ItemsCategories category, int startIdx)
    {
        int itemCount = mcScrItems.Count;
        float lastItemX = itemCount == 0 ? 0f : mcScrItems[mcScrItems.Count - 1].itemMovieClip.x + offsetX;
        for (int i = 0; i < scrItems.Length; ++i)
        {
            GarageItem ssgi = new GarageItem();
            ssgi.itemMovieClip = new MovieClip(garageItemsSwfPath + scrItems[i] + "Class");
            ssgi.itemMovieClip.name = scrItems[i];
            ssgi.itemMovieClip.x = (lastItemX) + i * offsetX;
            ssgi.itemMovieClip.y = 0f;
            ssgi.itemMovieClip.addEventListener(MouseEvent.MOUSE_UP, OnScrollerItemsBtnsUp);
            ssgi.name = scrItems[i];
            ssgi.startX = ssgi.itemMovieClip.x;
            ssgi.scrollIndex = startIdx - i;

            ssgi.itemConfsetType = GetItemTypeFromMcName(ssgi.itemMovieClip.name);
            ssgi.itemCategory = category;

            scrCtrl.addChild(ssgi.itemMovieClip);
            mcScrItems.Add(ssgi);
            // The description for the level after the current one decides the clock icon. Frame 2
            // marks an addon waiting for delivery. Frame 1 is used otherwise, including when no
            // description exists.
            Classes.AddonDescription addonDescription = vehicleSetupController.vehicleInfo.vehicleConfigurator.GetAddonDescription(ssgi.itemConfsetType, vehicleSetupController.vehicleInfo.GetConfsetValue(ssgi.itemConfsetType) + 1);

            // The clock and badge children are optional. The null checks let items without them
            // pass.
            MovieClip mcClockIcon = ssgi.itemMovieClip.getChildByName<MovieClip>("mcIcoClock");
            if (mcClockIcon != null)
            {
                mcClockIcon.gotoAndStop(addonDescription == null ? 1 : addonDescription.IsWaitingForDelivery() ? 2 : 1);
            }

            MovieClip mcBadgeConsumables = ssgi.itemMovieClip.getChildByName<MovieClip>("mcBadgeConsumables");
            if (mcBadgeConsumables != null)
            {
                // Every badge is reset to frame 1 and made visible. Only nitro, tyres and strength
                // then move to their race count plus one, matching the badge frames set in
                // FillConsumablesDashboardData.
                mcBadgeConsumables.gotoAndStop(1);
                mcBadgeConsumables.visible = true;
                if (ssgi.itemConfsetType == Classes.VehicleInfo.ConfsetType.NITRO)
                {
                    mcBadgeConsumables.gotoAndStop(vehicleSetupController.vehicleInfo._nitroRaces + 1);
                }
                else if (ssgi.itemConfsetType == Classes.VehicleInfo.ConfsetType.TYRES)
                {
                    mcBadgeConsumables.gotoAndStop(vehicleSetupController.vehicleInfo._tyresRaces + 1);
                }
                else if (ssgi.itemConfsetType == Classes.VehicleInfo.ConfsetType.STRENGTH_CONSUMABLE)
                {
                    mcBadgeConsumables.gotoAndStop(vehicleSetupController.vehicleInfo._strengthConsumableRaces + 1);
                }
            }
        }
    }

    /// <summary>
    /// Looks up the performance panel under rootPage and caches its five stat clips and five label
    /// fields. It then fills the labels from localized strings. rootPage must contain
    /// mcCarPerformance with each named child, because the results are used without checks.
    /// </summary>
    private void InitCarPerformancePanel(MovieClip rootPage)
    {
        mcCarPerformance = rootPage.getChildByName<MovieClip>("mcCarPerformance");

        mcStrength = mcCarPerformance.getChildByName<MovieClip>("mcStrength");
        mcGears = mcCarPerformance.getChildByName<MovieClip>("mcGears");
        mcPower = mcCarPerformance.getChildByName<MovieClip>("mcPower");
        mcGrip = mcCarPerformance.getChildByName<MovieClip>("mcGrip");
        mcHandling = mcCarPerformance.getChildByName<MovieClip>("mcHandling");

        tfStrength = mcCarPerformance.getChildByName<TextField>("tfStrength");
        tfGears = mcCarPerformance.getChildByName<TextField>("tfGears");
        tfPower = mcCarPerformance.getChildByName<TextField>("tfPower");
        tfGrip = mcCarPerformance.getChildByName<TextField>("tfGrip");
        tfHandling = mcCarPerformance.getChildByName<TextField>("tfHandling");

        tfStrength.text = Localizations.Instance.getString("car_body");
        tfGears.text = Localizations.Instance.getString("car_gear");
        tfPower.text = Localizations.Instance.getString("car_power");
        tfGrip.text = Localizations.Instance.getString("car_grip");
        tfHandling.text = Localizations.Instance.getString("car_steer");
    }
}
