/*
 * Tests the showroom through GameRun commands, starting each world with key-value prefs such as
 * money, crowns and completed episodes. Each test then checks money, ownership and the selected
 * car on GameCore. Browse opens the showroom from the start page and steps right, and Car reads a
 * vehicle's state after the taps.
 */
using Classes;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The showroom (page 7): browse, buy, delivery and select, from the start page's Cars button.
	/// Browsing right from bender gives jaguar 400, cadillac 4000 (300 s delivery), charger 9000 (needs EPISODE1).
	/// </summary>
	public class ShowroomTests
	{
		static VehicleInfo Car(string id)
		{
			return GameCore.Instance.showRoom.GetVehicleInfo(id);
		}

		/// <summary>
		/// Each step taps right and waits 2 seconds; the outputs of all taps and the final screen
		/// are joined into one string for the asserts.
		/// </summary>
		static string Browse(int steps)
		{
			string output = GameRun.Do("tap btShowRoom");
			for (int i = 0; i < steps; i++)
			{
				output += GameRun.Do("tap btRight", "wait 2");
			}
			return output + GameRun.Do("screen");
		}

		[Fact]
		public void BuyingACarSpendsTheMoneyOwnsAndSelectsIt()
		{
			GameRun.Start("showroomLocked", "0", "money", "1000");
			Assert.Contains("tfCarName: Jaguar", Browse(1));
			Assert.Equal(HotRodInterface.ShowroomPage, GameRun.Page);
			string screen = GameRun.Do("tap btBuyCar", "screen");
			Assert.Contains("You bought the Jaguar", screen);
			// 1000 minus the jaguar's 400 leaves 600.
			Assert.Equal(600, GameCore.Instance.Money);
			Assert.True(Car("jaguar").owned);
			Assert.Equal("jaguar", GameCore.Instance.showRoom.selectedVehicle.id);
		}

		[Fact]
		public void TooLittleMoneyOpensTheCoinShopAndBuysNothing()
		{
			GameRun.Start("showroomLocked", "0", "money", "300");
			Browse(1);
			string screen = GameRun.Do("tap btBuyCar", "screen");
			Assert.Contains("Not enough coins!", screen);
			Assert.Equal(300, GameCore.Instance.Money);
			Assert.False(Car("jaguar").owned);
			// A refused purchase keeps bender selected.
			Assert.Equal("bender", GameCore.Instance.showRoom.selectedVehicle.id);
		}

		[Fact]
		public void ACarStaysLockedUntilItsEpisodeIsDone()
		{
			GameRun.Start("showroomLocked", "0", "money", "20000");
			Assert.Contains("tfLabel: Locked", Browse(3));
			GameRun.Do("tap btBuyCar");
			Assert.Equal(20000, GameCore.Instance.Money);
			Assert.False(Car("charger").owned);

			// The same world with EPISODE1 completed unlocks the charger: 20000 minus 9000 leaves
			// 11000.
			GameRun.Start("showroomLocked", "0", "money", "20000", "episodesCompleted", "EPISODE1");
			Assert.Contains("tfLabel: Buy car", Browse(3));
			GameRun.Do("tap btBuyCar");
			Assert.Equal(11000, GameCore.Instance.Money);
			Assert.Equal("charger", GameCore.Instance.showRoom.selectedVehicle.id);
		}

		[Fact]
		public void ADeliveryEndsWithTimeOrCrownsAndTheCarCanThenBeSelected()
		{
			GameRun.Start("showroomLocked", "0", "money", "5000");
			Browse(2);
			// Buying confirms two popups around a 2-second wait; the delivery can then be finished
			// early for 10 crowns.
			string screen = GameRun.Do("tap btBuyCar", "tap mcPopupNegativePubPageOk", "wait 2", "tap mcPopupNegativePubPageOk", "screen");
			Assert.Contains("tfBuyPrice: 10", screen);
			Assert.Equal(1000, GameCore.Instance.Money);
			Assert.True(Car("cadillac").IsWaitingForCarDelivery());
			// With only 5 crowns, finishing early fails and the crowns stay at 5.
			Assert.Contains("Not enough crowns", GameRun.Do("tap mcBuy", "screen"));
			Assert.Equal(5, GameCore.Instance.Crowns);
			// Waiting out the 300-second delivery makes the car owned without selecting it; a
			// second tap on btBuyCar selects it.
			GameRun.Do("tap btShopClose", "wait 300");
			Assert.True(Car("cadillac").owned);
			Assert.Equal("bender", GameCore.Instance.showRoom.selectedVehicle.id);
			GameRun.Do("tap btBuyCar");
			Assert.Equal("cadillac", GameCore.Instance.showRoom.selectedVehicle.id);

			GameRun.Start("showroomLocked", "0", "money", "5000", "crowns", "20");
			Browse(2);
			GameRun.Do("tap btBuyCar", "tap mcPopupNegativePubPageOk", "wait 2", "tap mcPopupNegativePubPageOk", "tap mcBuy");
			// With 20 crowns, finishing the delivery costs 10 and leaves 10.
			Assert.Equal(10, GameCore.Instance.Crowns);
			Assert.True(Car("cadillac").owned);
			Assert.False(Car("cadillac").IsWaitingForCarDelivery());
		}

		[Fact]
		public void ClosingTheSharePopupAfterBuyingTheMissionCarCompletesBuyCar()
		{
			GameRun.Start("money", "1000", "currentEpisode", "EPISODE1");
			// Starting play with EPISODE1 current and tapping through its dialogs lands on the
			// showroom.
			GameRun.Do("tap btStartPagePlay", "wait 2", "tap mcPopupNegativePubPageOk", "tap btNext", "wait 3", "tap btNext", "wait 3");
			Assert.Equal(HotRodInterface.ShowroomPage, GameRun.Page);
			GameRun.Do("tap btBuyCar", "tap mcPopupNegativePubPageOk", "wait 3", "tap mcPopupNegativePubPageOk", "wait 3");
			Assert.Equal(HotRodInterface.PubPage, GameRun.Page);
			GameRun.Do("tap btNext", "wait 3");
			// The mission condition M2 is met once the share popup is closed after buying.
			Assert.True(GameCore.Instance.ExecuteFunction("#MissionDone(\"M2\")"));
			Assert.Equal("jaguar", GameCore.Instance.showRoom.selectedVehicle.id);
		}
	}
}
