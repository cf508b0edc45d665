/*
 * Each test starts a fresh world with GameRun.Start, giving the starting car's energy and any
 * other save values as prefs. It then drives the game through host commands and checks three
 * things: the car's in-memory energy, the energy pref saved for it, and the text printed by
 * "screen".
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>A car's energy: regained while playing and while closed, spent by races, restored by the repair popup.</summary>
	public class EnergyTests
	{
		/// <summary>The energy pref of the starting car (VehicleInfo key 13 is "14" + id).</summary>
		const string Energy = "14bender";

		/// <summary>
		/// This reads the live value on the selected vehicle; the PlayerPrefs checks below confirm
		/// separately that the same value was saved.
		/// </summary>
		static int CarEnergy
		{
			get { return GameCore.Instance.showRoom.selectedVehicle._energy; }
		}

		[Fact]
		public void PlayingRegainsTenEverySixtySecondsUpToAHundred()
		{
			GameRun.Start(Energy, "85");
			// The energy is still 85 at 55 s and 95 at 61 s, so the first +10 lands between those
			// two times.
			GameRun.Do("wait 55");
			Assert.Equal(85, CarEnergy);
			GameRun.Do("wait 6");
			Assert.Equal(95, CarEnergy);
			Assert.Contains("tfLabel: 95%", GameRun.Do("screen"));
			// The repair popup opened after a timed gain stays open until closed.
			Assert.Contains("tfPercent: 95%", GameRun.Do("tap mcStatusCarPercentageBar/btPlus", "wait 2", "screen"));
			// Sixty-one more seconds would add another 10 and give 105, but the result is 100, so
			// the gain stops at the cap.
			GameRun.Do("tap btContinue", "wait 61");
			Assert.Equal(100, CarEnergy);
			Assert.Equal(100, PlayerPrefs.GetInt(Energy));
		}

		[Fact]
		public void TimeAwayRegainsTenPerSixHundredSecondsAndABackwardClockNothing()
		{
			// Prefs come as name/value pairs: "30" and "1" become int prefs, while the date text
			// becomes a string pref.
			GameRun.Start(Energy, "30", "lastPlayTime", DateTime.Now.AddSeconds(-1500).ToString(), "lastPlayTimeVerified", "1");
			GameRun.Do("wait 2");
			// Two whole 600 s blocks, and the 300 s left outlast the 60 s countdown: +30, and the next +10 is a fresh unit away.
			Assert.Equal(60, CarEnergy);
			Assert.InRange(GameCore.Instance.energyManager.GetTimeForNextIncrease("bender"), 300f, 360f);

			// A last play time 3000 s in the future gives no gain, so the energy stays at 30.
			GameRun.Start(Energy, "30", "lastPlayTime", DateTime.Now.AddSeconds(3000).ToString(), "lastPlayTimeVerified", "1");
			GameRun.Do("wait 2");
			Assert.Equal(30, CarEnergy);
		}

		[Fact]
		public void ARaceCostsTenToFifteenAndAWreckCannotRace()
		{
			// These steps open the map, dismiss its popup, accept the proposal, hold the gas and
			// pause; btExit then leaves from the pause menu.
			string[] toRace = { "tap btStartPagePlay", "wait 2", "tap mcPopupNegativePubPageOk", "tap btNext", "wait 3", "hold mcGas 2", "tap btPause" };
			GameRun.Start(Energy, "50");
			GameRun.Do(toRace);
			GameRun.Do("tap btExit", "wait 2");
			Assert.Equal(HotRodInterface.PubPage, GameRun.Page);
			// With no damage taken, the race costs exactly 10: 50 becomes 40.
			Assert.Equal(40, CarEnergy);

			// Damage taken in the race counts, but the cost stops at 15.
			GameRun.Start(Energy, "50");
			GameRun.Do(toRace);
			// The in-race energy is lowered to 20 before exiting. The full damage would cost more
			// than 15, so the cost is capped: 50 - 15 = 35.
			Gameplay.Instance.playerRef.GetComponent<VehicleController>().energy = 20;
			GameRun.Do("tap btExit", "wait 2");
			Assert.Equal(35, CarEnergy);
			Assert.Equal(35, PlayerPrefs.GetInt(Energy));

			// At energy 0 the race is refused: the game stays on the pub page and shows the
			// extreme-damage text.
			GameRun.Start(Energy, "0", "firstTimeCarDestroyed", "0");
			string wreck = GameRun.Do("tap btStartPagePlay", "wait 2", "tap mcPopupNegativePubPageOk", "tap btNext", "screen");
			Assert.Equal(HotRodInterface.PubPage, GameRun.Page);
			Assert.Contains("tfExtremeDamage", wreck);
		}

		[Fact]
		public void RepairCostsTwoCrownsAndTheFirstWreckIsRepairedFree()
		{
			GameRun.Start(Energy, "30");
			string popup = GameRun.Do("tap mcStatusCarPercentageBar/btPlus", "screen");
			Assert.Contains("tfPercent: 30%", popup);
			Assert.Contains("tfBuyPrice: 2", popup);
			string repaired = GameRun.Do("tap btRepair", "wait 3", "screen");
			Assert.Equal(100, CarEnergy);
			// A fresh save starts with 5 crowns, as the free repair below shows; paying the price
			// of 2 leaves 3.
			Assert.Equal(3, GameCore.Instance.Crowns);
			Assert.DoesNotContain("mcPopupRepairClass", repaired);

			GameRun.Start(Energy, "30", "crowns", "1");
			string shop = GameRun.Do("tap mcStatusCarPercentageBar/btPlus", "tap btRepair", "screen");
			Assert.Contains("tfText: Not enough crowns!", shop);
			Assert.Equal(30, CarEnergy);
			Assert.Equal(1, GameCore.Instance.Crowns);

			// At 0 energy with the default flag, the popup's OK repairs the car for free, keeps
			// all 5 crowns and sets firstTimeCarDestroyed to 0.
			GameRun.Start(Energy, "0");
			GameRun.Do("tap mcStatusCarPercentageBar/btPlus", "tap mcPopupNegativePubPageOk", "wait 3");
			Assert.Equal(100, CarEnergy);
			Assert.Equal(5, GameCore.Instance.Crowns);
			Assert.Equal(0, PlayerPrefs.GetInt("firstTimeCarDestroyed"));

			// With that flag already 0, the free-repair message no longer appears.
			GameRun.Start(Energy, "0", "firstTimeCarDestroyed", "0");
			string second = GameRun.Do("tap mcStatusCarPercentageBar/btPlus", "screen");
			Assert.DoesNotContain("first repair is on the house", second);
			Assert.Contains("tfPercent: 0%", second);
		}
	}
}
