/*
 * Plays the career through the host's commands and checks the result in GameCore and its
 * ProposalManager. StartSaved builds the save and taps Play, Select moves the map selection and
 * Race ends a race, so tests call them in that order. The helpers read GameCore.Instance at each
 * use, so a second StartSaved in one test is seen.
 */
using System.Collections.Generic;
using Classes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The career: the map, accepting missions, the reward page, chains, cash-in and episodes, played
	/// through the host's commands. Races are ended with the level's debug keys (K wins, H loses).
	/// </summary>
	public class CareerTests
	{
		/// <summary>
		/// StartSaved writes each key with 0, the value that marks a tutorial as already seen, so
		/// no tutorial popup catches the test's taps.
		/// </summary>
		static readonly string[] Tutorials = { "tutorialWelcomeToMap", "tutorialTapToStart", "tutorialMaintenance", "tutorialSpecialDriftAtStart", "tutorialSpecialRampAtStart", "tutorialSpecialTwoWheelsAtStart", "tutorialClickOnMap", "tutorialStart", "tutorialChangeGear", "tutorialNitro", "tutorialTilt", "tutorialReward", "tutorialDamage", "tutorialStarsWon", "tutorialCrownsWon", "tutorialUnlock", "tutorialSpecialTimeattack", "tutorialSpecialSlalom", "tutorialSpecialCrash", "tutorialSpecialDrift", "tutorialSpecialRamp", "tutorialSpecialTwoWheels", "tutorialShowroom", "tutorialGarage", "tutorialCarDamaged", "tutorialConsumable" };

		/// <summary>A save with every tutorial seen, then the given keys and values (a later key wins).</summary>
		static void StartSaved(params string[] prefs)
		{
			List<string> all = new List<string>();
			foreach (string t in Tutorials)
			{
				all.Add(t);
				all.Add("0");
			}
			// The test's pairs come after the tutorial pairs, and GameRun.Start writes them in
			// order, so a repeated key wins: "tutorialCrownsWon", "1" brings that one tutorial
			// back.
			all.AddRange(prefs);
			// Start stores a value that parses as an int with SetInt and any other value as a
			// string, so "1000" becomes a number and "D1;O2" a string.
			GameRun.Start(all.ToArray());
			GameRun.Do("tap btStartPagePlay", "wait 3");
		}

		static ProposalManager Missions
		{
			get { return GameCore.Instance.proposalManager; }
		}

		static string Current
		{
			get { return Missions.GetProposalById(Missions.GetProposalId()).id; }
		}

		static void Select(string id)
		{
			// At most 12 taps, stopping once the selection matches; an id that never comes up ends
			// the loop, and the assertion below reports it.
			for (int i = 0; i < 12 && Current != id; i++)
			{
				GameRun.Do("tap btRight");
			}
			Assert.Equal(id, Current);
		}

		static List<string> Listed()
		{
			List<string> ids = new List<string>();
			foreach (Proposal p in Missions.proposalList)
			{
				ids.Add(p.id);
			}
			return ids;
		}

		/// <summary>Starts the race with the given button, ends it with a debug key and shows the reward page.</summary>
		static string Race(string key, string start = "btNext")
		{
			// start is btNext from the map or btTryAgain after a loss; the level gets 4 s to load
			// and 3 s of gas before K or H ends the race.
			GameRun.Do("tap " + start, "wait 4", "hold mcGas 3", "key " + key);
			return GameRun.Do("wait 16", "screen");
		}

		[Fact]
		public void AWonRaceIsPaidOnTheRewardPageAndContinueShowsTheNextMission()
		{
			StartSaved("currentEpisode", "EPISODE1");
			Select("V1");
			string reward = Race("K");
			Assert.Equal(HotRodInterface.RewardPage, GameRun.Page);
			Assert.Contains("tfLabel: Continue", reward);
			Assert.DoesNotContain("btTryAgain", reward);
			Assert.InRange(GameCore.Instance.Money, 200, 225);
			GameRun.Do("tap btLeave", "wait 4");
			Assert.Equal(HotRodInterface.PubPage, GameRun.Page);
			Assert.True(Missions.MissionDone("V1"));
			// V1's next entry adds V2 only when M2 is done, so here V3 comes in.
			Assert.Contains("V3", Listed());
			Assert.DoesNotContain("V2", Listed());
			Assert.Contains("Good braking", GameRun.Do("screen"));
		}

		[Fact]
		public void CostsAreChargedOnAcceptAndMissingRespectIsRefused()
		{
			StartSaved("currentEpisode", "EPISODE1", "proposals", "D1;O2;G2;F1", "money", "1000");
			Select("D1");
			// D1 is refused on respect and nothing is charged, so money stays at 1000.
			Assert.Contains("Not enough respect!", GameRun.Do("tap btBuyProposalGreen", "wait 1", "screen"));
			Assert.Equal(1000, GameCore.Instance.Money);
			GameRun.Do("tap mcPopupNegativePubPageOkWeb");

			Select("O2");
			// Accepting O2 charges 100 (1000 to 900), gives 10 respect and completes it at once;
			// F1 then takes another 100.
			GameRun.Do("tap btNext", "wait 2");
			Assert.Equal(900, GameCore.Instance.Money);
			Assert.Equal(10, GameCore.Instance.Respect);
			Assert.True(Missions.MissionDone("O2"));

			Select("F1");
			GameRun.Do("tap btBuyProposalGreen", "wait 2");
			Assert.Equal(800, GameCore.Instance.Money);
			Assert.True(Missions.MissionDone("F1"));
			Assert.Equal("F2", Current);
			Assert.Contains("tfValue3: 600", GameRun.Do("screen"));
		}

		[Fact]
		public void ARepeatedMissionPaysItsPrizeOnlyOnTheLastRun()
		{
			StartSaved("currentEpisode", "EPISODE1", "proposals", "O1");
			Race("K");
			int afterFirst = GameCore.Instance.Money;
			Assert.InRange(afterFirst, 0, 25);
			// The first win of a two-run mission pays at most 25 and leaves it open at 2/2; the
			// prize of 250 to 275 more comes with the second win.
			Assert.Contains("Time attack 2/2", GameRun.Do("tap btLeave", "wait 4", "screen"));
			Assert.False(Missions.MissionDone("O1"));
			Race("K");
			Assert.InRange(GameCore.Instance.Money - afterFirst, 250, 275);
			GameRun.Do("tap btLeave", "wait 4");
			Assert.True(Missions.MissionDone("O1"));
			Assert.Equal(new List<string> { "O2" }, Listed());
		}

		[Fact]
		public void CashInTurnsStarsIntoCrownsAndOpensTheNextEpisode()
		{
			// tutorialCrownsWon comes after the tutorial pairs, so the crown tutorial shows and is
			// then marked 0; B4 follows B1 to B3.
			StartSaved("proposals", "B4", "proposalsCompleted", "B1;B2;B3", "stars", "3", "garageLocked", "0", "showroomLocked", "1", "tutorialCrownsWon", "1");
			Assert.Contains("You won a crown!", GameRun.Do("wait 8", "screen"));
			// The cash-in adds one crown to the 5 a new save has.
			Assert.Equal(6, GameCore.Instance.Crowns);
			Assert.Equal(0, PlayerPrefs.GetInt("tutorialCrownsWon", 1));
			Assert.Contains("Episode completed!", GameRun.Do("tap mcPopupNegativePubPageOk", "wait 8", "screen"));
			string map = GameRun.Do("tap mcPopupNegativePubPageOk", "wait 3", "screen");
			Assert.Equal("EPISODE1", Missions.GetCurrentEpisode().id);
			Assert.Contains("M1", Listed());
			Assert.Contains("New cars available!", map);
			Assert.False(GameCore.Instance.showRoom.GetVehicleInfo("zenvo").locked);
			Assert.Contains("btGarage", map);
			Assert.DoesNotContain("btShowroom", map);

			StartSaved("currentEpisode", "EPISODE13", "proposals", "R4", "proposalsCompleted", "R3");
			GameRun.Do("wait 10", "tap mcPopupNegativePubPageOk", "wait 4");
			Assert.Equal(HotRodInterface.FinalRewardPage, GameRun.Page);
			Assert.Contains("btPlayAgain", GameRun.Do("screen"));
		}

		[Fact]
		public void LossesInARowOfferTheGarageThenSkippingTheMissionForACrown()
		{
			StartSaved("currentEpisode", "EPISODE1", "proposals", "N1", "garageLocked", "0");
			string first = Race("H");
			Assert.Contains("btTryAgain", first);
			Assert.DoesNotContain("mcPopupRewardNegativeClass", first);
			string second = Race("H", "btTryAgain");
			Assert.Contains("Upgrade it in the garage", second);
			GameRun.Do("tap btResume", "wait 4");
			string third = Race("H", "btTryAgain");
			Assert.Contains("Skip this mission for a crown?", third);
			// Skipping costs one crown (5 to 4), counts N1 as done and moves the map on to N2.
			GameRun.Do("tap btBuy", "wait 5");
			Assert.Equal(4, GameCore.Instance.Crowns);
			Assert.Equal(HotRodInterface.PubPage, GameRun.Page);
			Assert.True(Missions.MissionDone("N1"));
			Assert.Equal("N2", Current);
		}
	}
}
