/*
 * Drives the garage through host commands and checks money, crowns, stored prefs and bender's
 * levels against the prices listed above. Garage unlocks the garage, picks bender and opens the
 * page from the start screen; FixMission reaches it from the map instead, by accepting G2. Saved
 * calls LoadPlayerPrefs before returning, so level checks follow the stored save.
 */
using Classes;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The garage (page 6), from the start page's Garage button, on bender with the shared addon data:
	/// engine 150, 400, 900 (120 s delivery, needs respect 10, 5 crowns to skip); nitro 60, gasoline 50;
	/// dashboard 1 costs 200.
	/// </summary>
	public class GarageTests
	{
		/// <summary>Bender as the save holds it.</summary>
		static VehicleInfo Saved()
		{
			VehicleInfo v = GameCore.Instance.showRoom.GetVehicleInfo("bender");
			v.LoadPlayerPrefs();
			return v;
		}

		static void Garage(params string[] prefs)
		{
			// Four fixed entries come first, then the test's pairs; Start writes them in order, so
			// a test pair can override garageLocked or carId.
			string[] all = new string[prefs.Length + 4];
			new string[] { "garageLocked", "0", "carId", "bender" }.CopyTo(all, 0);
			prefs.CopyTo(all, 4);
			GameRun.Start(all);
			GameRun.Do("tap btGarage", "wait 1");
		}

		/// <summary>Bender at 30% energy, the FIX mission G2 accepted on the map, and the garage's repair item picked.</summary>
		static void FixMission(string money)
		{
			// "14bender" at 30 is the car's 30% energy.
			GameRun.Start("currentEpisode", "EPISODE1", "proposals", "H2;G2", "proposalsCompleted", "M1;M2;M3;H1", "carId", "bender", "money", money, "14bender", "30", "tutorialGarage", "0");
			// The popup is closed, btRight moves from H2 to G2 and btNext accepts it, which opens
			// the garage on the consumable items.
			GameRun.Do("tap btStartPagePlay", "wait 2", "tap mcPopupNegativePubPageOk", "tap btRight", "tap btNext", "wait 3", "tap btConsumable", "tap mcItemFix", "wait 1");
		}

		[Fact]
		public void BuyingAnEngineUpgradeSpendsItsPriceSavesTheLevelAndLeavingSavesTheSelection()
		{
			Garage("money", "1000");
			Assert.Equal(HotRodInterface.GaragePage, GameRun.Page);
			// The first engine item is Engine 1 at 150, so 1000 becomes 850 and the saved level is
			// 1.
			Assert.Contains("tfItemName: Engine 1", GameRun.Do("tap btEngine", "tap mcItemEngine", "wait 1", "screen"));
			GameRun.Do("tap btBuyProposalGreen", "wait 1", "tap btBack", "wait 2");
			Assert.Equal(850, GameCore.Instance.Money);
			Assert.Equal(1, Saved()._engineLevel);
			Assert.Equal(1, EncryptedPlayerPrefs.GetInt("selGarCat", -1));
			Assert.Equal((int)VehicleInfo.ConfsetType.ENGINE, EncryptedPlayerPrefs.GetInt("selGarItem1", -1));
		}

		[Fact]
		public void EachLevelShowsAndCostsItsOwnPriceUntilARequirementLocksIt()
		{
			Garage("money", "2000");
			// After Engine 1 the page offers Engine 2 at 400: 2000 - 150 - 400 = 1450.
			string screen = GameRun.Do("tap btEngine", "tap mcItemEngine", "wait 1", "tap btBuyProposalGreen", "wait 1", "screen");
			Assert.Contains("tfItemName: Engine 2", screen);
			Assert.Contains("tfBuyPrice: 400", screen);
			screen = GameRun.Do("tap btBuyProposalGreen", "wait 1", "screen");
			Assert.Equal(1450, GameCore.Instance.Money);
			// Engine 3 needs 10 respect, which this save lacks, so its buy button goes away.
			Assert.Contains("You need 10 respect", screen);
			Assert.DoesNotContain("btBuyProposalGreen", screen);
			Assert.Equal(2, Saved()._engineLevel);
		}

		[Fact]
		public void TooLittleMoneyOpensTheCoinShopAndBuysNothing()
		{
			Garage("money", "100");
			GameRun.Do("tap btConsumable", "tap mcItemNitro", "wait 1", "tap btBuyProposalGreen", "wait 1");
			// Nitro at 60 leaves 40 of the 100, below gasoline's 50, so that buy is refused.
			Assert.Equal(40, GameCore.Instance.Money);
			Assert.Equal(1, Saved()._nitroRaces);
			string screen = GameRun.Do("tap mcItemGasoline", "wait 1", "tap btBuyProposalGreen", "wait 1", "screen");
			Assert.Contains("Not enough coins for this part.", screen);
			Assert.Equal(40, GameCore.Instance.Money);
			Assert.Equal(0, Saved()._strengthConsumableRaces);
		}

		[Fact]
		public void ARepairCostsTheMissingEnergySavesAHundredAndCompletesAFixMission()
		{
			FixMission("1000");
			Assert.Equal(HotRodInterface.GaragePage, GameRun.Page);
			Assert.False(GameCore.Instance.proposalManager.MissionDone("G2"));
			// The repair price is the missing energy, 100 - 30 = 70, so 1000 becomes 930.
			Assert.Contains("tfBuyPrice: 70", GameRun.Do("screen"));
			GameRun.Do("tap btBuyProposalGreen", "wait 3");
			Assert.Equal(930, GameCore.Instance.Money);
			Assert.Equal(100, Saved()._energy);
			Assert.True(GameCore.Instance.proposalManager.MissionDone("G2"));
		}

		[Fact]
		public void ARepairWithTooLittleMoneyOpensTheCoinShopAndLeavesCarAndMission()
		{
			FixMission("50");
			// 50 is below the 70 the repair costs, so nothing changes.
			Assert.Contains("Not enough coins for this part.", GameRun.Do("tap btBuyProposalGreen", "wait 1", "screen"));
			Assert.Equal(50, GameCore.Instance.Money);
			Assert.Equal(30, Saved()._energy);
			Assert.False(GameCore.Instance.proposalManager.MissionDone("G2"));
		}

		[Fact]
		public void ADeliveryEndsWithTimeOrForItsCrowns()
		{
			// "1bender" at 2 starts the engine at level 2, so the next buy is level 3 at 900: 1000
			// becomes 100.
			Garage("money", "1000", "respect", "10", "1bender", "2", "crowns", "4");
			string screen = GameRun.Do("tap btEngine", "tap mcItemEngine", "wait 1", "tap btBuyProposalGreen", "wait 2", "tap mcPopupNegativePubPageOk", "screen");
			Assert.Equal(100, GameCore.Instance.Money);
			Assert.Contains("tfBuyPrice: 5", screen);
			// This is two seconds into the 120 s delivery; the level stays 2 until the delivery
			// ends.
			Assert.Contains("tfTime: 00:01:5", screen);
			Assert.Equal(2, Saved()._engineLevel);
			// The skip needs 5 crowns and this save has 4; waiting out the 120 s delivers level 3
			// anyway.
			Assert.Contains("Not enough crowns", GameRun.Do("tap mcGarageRightBottomDeliveryAnim/mcBuy", "screen"));
			Assert.Equal(4, GameCore.Instance.Crowns);
			Assert.Contains("MAX LEVEL", GameRun.Do("tap btShopClose", "wait 120", "screen"));
			Assert.Equal(3, Saved()._engineLevel);

			// With 7 crowns the skip is taken at once: 7 - 5 = 2.
			Garage("money", "1000", "respect", "10", "1bender", "2", "crowns", "7");
			GameRun.Do("tap btEngine", "tap mcItemEngine", "wait 1", "tap btBuyProposalGreen", "wait 2", "tap mcPopupNegativePubPageOk");
			Assert.Contains("MAX LEVEL", GameRun.Do("tap mcGarageRightBottomDeliveryAnim/mcBuy", "screen"));
			Assert.Equal(2, GameCore.Instance.Crowns);
			Assert.Equal(3, Saved()._engineLevel);
		}

		[Fact]
		public void AVanityIsBoughtOnceThenEquippedAndUnequipped()
		{
			Garage("money", "1000");
			string screen = GameRun.Do("tap btVanities", "tap mcItemDashboard1", "wait 1", "tap btBuyProposalGreen", "wait 1", "screen");
			// Dashboard 1 at 200 leaves 800 and is equipped on purchase, with its file stored in
			// selDash.
			Assert.Equal(800, GameCore.Instance.Money);
			Assert.Contains("tfLabel: Unequip", screen);
			Assert.DoesNotContain("btBuyProposalGreen", screen);
			Assert.Equal("Flash/hr_dashboard_skull.swf", EncryptedPlayerPrefs.GetString("selDash", ""));
			// Equip toggles: this tap unequips the dashboard, leaving dashboard level 0.
			Assert.Contains("tfLabel: Equip", GameRun.Do("tap btEquip", "wait 1", "screen"));
			Assert.Equal(0, Saved()._dashBoardLevel);
			// Reopening the garage keeps the dashboard owned, so equipping it again costs nothing.
			GameRun.Do("tap btBack", "wait 2", "tap btGarage", "wait 1");
			screen = GameRun.Do("screen");
			Assert.Contains("tfLabel: Equip", screen);
			Assert.DoesNotContain("btBuyProposalGreen", screen);
			GameRun.Do("tap btEquip", "wait 1");
			Assert.Equal(1, Saved()._dashBoardLevel);
			Assert.Equal(800, GameCore.Instance.Money);
		}

		[Fact]
		public void ABuyMissionCompletesOnlyWithTheItemOfItsPrize()
		{
			GameRun.Start("currentEpisode", "EPISODE1", "proposals", "M3", "proposalsCompleted", "M1;M2", "carId", "bender", "money", "500", "tutorialGarage", "0");
			GameRun.Do("tap btStartPagePlay", "wait 2", "tap mcPopupNegativePubPageOk", "tap btNext", "wait 3");
			Assert.Equal(HotRodInterface.GaragePage, GameRun.Page);
			// The gearbox costs 120 but isn't M3's item, so the garage stays open.
			GameRun.Do("tap mcItemGearbox", "wait 1", "tap btBuyProposalGreen", "wait 3");
			Assert.Equal(HotRodInterface.GaragePage, GameRun.Page);
			Assert.Equal(380, GameCore.Instance.Money);
			// The engine is M3's item, so this buy completes M3 and returns to the map.
			GameRun.Do("tap mcItemEngine", "wait 1", "tap btBuyProposalGreen", "wait 3");
			Assert.Equal(HotRodInterface.PubPage, GameRun.Page);
			string screen = GameRun.Do("screen");
			Assert.Contains("tfLabel: Done", screen);
			Assert.Contains("Otto and Hank", GameRun.Do("tap btNext", "wait 3", "screen"));
			Assert.Equal(330, GameCore.Instance.Money);
			Assert.Equal("M4", EncryptedPlayerPrefs.GetString("proposals", ""));
			Assert.Equal("M1;M2;M3", EncryptedPlayerPrefs.GetString("proposalsCompleted", ""));
		}
	}
}
