/*
 * Checks options, achievements, stats, the back key, pause and reset, mostly by what a later start
 * finds in the save. Restart builds a new engine and interface on the prefs file the earlier
 * GameRun.Start chose, without emptying it or writing prefs, so it must follow a GameRun.Start in
 * the same test. Most tests end by checking that PlayerLoop.ErrorCount stayed 0.
 */
using System;
using System.IO;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class OptionsTests
	{
		/// <summary>Starts again on the save the last run left, as the player does after quitting.</summary>
		static void Restart()
		{
			// The path is read before PlayerLoop.Reset and set back after it, so Scenes.Start
			// loads the file the last run wrote.
			string prefs = PlayerPrefs.FilePath;
			PlayerLoop.Reset();
			typeof(HotRodInterface).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			PlayerPrefs.FilePath = prefs;
			UnityEngine.Random.seed = 1;
			Scenes.Register();
			Scenes.Start();
		}

		[Fact]
		public void SoundAndMusicSwitchedOffAndTheMoneyAreKeptAfterQuitAndRestart()
		{
			GameRun.Start("money", "777");
			// Each tap flips its setting, as the second btSoundOff tap below shows.
			GameRun.Do("tap btOptions", "tap btSoundOff", "tap btMusicOff");
			Assert.Equal(HotRodInterface.OptionsPage, GameRun.Page);
			Assert.False(SoundsManager.Instance.SoundsActive);
			Assert.False(SoundsManager.Instance.MusicActive);
			GameRun.Do("quit");
			Assert.Equal(0, PlayerLoop.ErrorCount);
			Restart();
			Assert.Contains("tfLabel: 777", GameRun.Do("screen"));
			Assert.False(SoundsManager.Instance.SoundsActive);
			Assert.False(SoundsManager.Instance.MusicActive);
			GameRun.Do("tap btOptions", "tap btSoundOff");
			Assert.True(SoundsManager.Instance.SoundsActive);
		}

		[Fact]
		public void AchievementsReachTheirLevelOnceAndKeepTheirCountersAcrossARestart()
		{
			GameRun.Start();
			Achievements achievements = GameCore.Instance.achievements;
			// One EPISODE_COMPLETED event doesn't reach level 2: after saving, its _d key is still
			// 0.
			achievements.AchievementEvent(Achievements.AchievementType.EPISODE_COMPLETED);
			achievements.SaveAchievements();
			Assert.Equal(0, PlayerPrefs.GetInt("EPISODE_COMPLETED_2_d"));
			for (int i = 0; i < 3; i++)
			{
				achievements.AchievementEvent(Achievements.AchievementType.BOUGHT_CAR);
			}
			// This event and the three purchases are saved by quit, with no SaveAchievements call.
			achievements.AchievementEvent(Achievements.AchievementType.EPISODE_COMPLETED);
			GameRun.Do("quit");
			Restart();
			Assert.Equal(1, PlayerPrefs.GetInt("EPISODE_COMPLETED_2_d"));
			Assert.Equal(0, PlayerPrefs.GetInt("EPISODE_COMPLETED_7_d"));
			Assert.Equal(2f, PlayerPrefs.GetFloat("EPISODE_COMPLETED_7_c"));
			// A reached level stops counting; the higher level of the same type goes on.
			Assert.Equal(1, PlayerPrefs.GetInt("BOUGHT_CAR_1_d"));
			Assert.Equal(1f, PlayerPrefs.GetFloat("BOUGHT_CAR_1_c"));
			Assert.Equal(3f, PlayerPrefs.GetFloat("BOUGHT_CAR_5_c"));
			// The achievements are read again after Restart so the events reach the run now in
			// play.
			achievements = GameCore.Instance.achievements;
			achievements.AchievementEvent(Achievements.AchievementType.BOUGHT_CAR);
			achievements.AchievementEvent(Achievements.AchievementType.BOUGHT_CAR);
			achievements.AchievementEvent(Achievements.AchievementType.CRASH);
			achievements.SaveAchievements();
			// Two more purchases make 5 and reach that level; one crash counts 1 of 50.
			Assert.Equal(1, PlayerPrefs.GetInt("BOUGHT_CAR_5_d"));
			Assert.Equal(1f, PlayerPrefs.GetFloat("CRASH_50_c"));
			Assert.Equal(0, PlayerPrefs.GetInt("CRASH_50_d"));
		}

		[Fact]
		public void StatsPanelsShowTheEarnedAndSpentSumsAndTheRatesAfterARestart()
		{
			GameRun.Start("money", "1000", "totalStart", "8", "totalPerfectStart", "2", "totalChangeGear", "3", "totalPerfectChangeGear", "2", "speedMax", "100", "rampDone", "4");
			GameCore core = GameCore.Instance;
			// 1000 + 300 + 200 - 150 = 1350 shows on the label, with 500 earned and 150 spent in
			// the first panel.
			core.AddMoney(300);
			core.AddMoney(200);
			core.SpendMoney(150);
			core.AddCrowns(2);
			core.SpendCrowns(1);
			GameRun.Do("quit");
			Restart();
			string stats = GameRun.Do("tap btOptions", "tap btStats", "screen");
			Assert.StartsWith("page: 12 StatsPage", stats);
			Assert.Contains("tfLabel: 1350", stats);
			// Splitting on StatsPanel gives the text before the first panel and one piece for each
			// of the three panels.
			string[] panels = stats.Split("StatsPanel");
			Assert.Equal(4, panels.Length);
			// Coins and crowns earned and spent; ramp jumps; perfect starts 2/8, perfect shifts 2/3; 100 km/h in mph.
			foreach ((int panel, string row) in new[] { (1, "tfRow2Value: 500"), (1, "tfRow3Value: 150"), (1, "tfRow4Value: 2"), (1, "tfRow5Value: 1"), (2, "tfRow7Value: 4"), (3, "tfRow3Value: 25%"), (3, "tfRow4Value: 67%"), (3, "tfRow6Value: 62.13") })
			{
				Assert.Contains(row, panels[panel]);
			}
		}

		[Fact]
		public void BackKeyClosesTheTopPopupFirstThenActsByPage()
		{
			// The log is swapped for a StringWriter to catch the exit prompt in what the loop
			// prints; finally restores the old writer even when an assertion fails.
			TextWriter log = PlayerLoop.Log;
			StringWriter output = new StringWriter();
			PlayerLoop.Log = output;
			try
			{
				GameRun.Start();
				GameRun.Do("tap btOptions", "tap btCredits");
				Assert.Equal(HotRodInterface.CreditsPage, GameRun.Page);
				// From credits and from stats, Escape goes back to options; from options it goes
				// to the start page.
				GameRun.Do("key Escape", "wait 1");
				Assert.Equal(HotRodInterface.OptionsPage, GameRun.Page);
				GameRun.Do("tap btStats", "key Escape", "wait 1");
				Assert.Equal(HotRodInterface.OptionsPage, GameRun.Page);
				GameRun.Do("key Escape", "wait 2");
				Assert.Equal(HotRodInterface.StartPage, GameRun.Page);
				// The map opens with its welcome popup: the first press closes it, the second leaves the map.
				GameRun.Do("tap btStartPagePlay", "wait 2");
				Assert.Contains("Welcome to the map", GameRun.Do("screen"));
				GameRun.Do("key Escape", "wait 1");
				Assert.Equal(HotRodInterface.PubPage, GameRun.Page);
				Assert.DoesNotContain("Welcome to the map", GameRun.Do("screen"));
				GameRun.Do("key Escape", "wait 2");
				Assert.Equal(HotRodInterface.StartPage, GameRun.Page);
				GameRun.Do("tap btProfile");
				Assert.Contains("btLeaderboard", GameRun.Do("screen"));
				// On the start page the first Escape only closes the profile popup; the exit
				// prompt comes with the second, and the page stays the same.
				GameRun.Do("key Escape");
				Assert.DoesNotContain("btLeaderboard", GameRun.Do("screen"));
				Assert.DoesNotContain("Exit the game?", output.ToString());
				GameRun.Do("key Escape");
				Assert.Equal(HotRodInterface.StartPage, GameRun.Page);
				Assert.Contains("Exit the game?", output.ToString());
				Assert.Equal(0, PlayerLoop.ErrorCount);
			}
			finally
			{
				PlayerLoop.Log = log;
			}
		}

		[Fact]
		public void PauseSavesTheProfileAndResumeCountsTheTimeAwayFromTheNetworkDate()
		{
			GameRun.Start("money", "100");
			GameCore core = GameCore.Instance;
			core.AddMoney(50);
			core.showRoom.selectedVehicle._energy = 40;
			// lastPlayTime is moved two hours back while paused, so resuming counts about 7200 s;
			// the range allows for the fraction of a second ToString drops and for the run's own
			// time.
			PlayerLoop.Pause(true);
			PlayerPrefs.SetString("lastPlayTime", DateTime.Now.AddHours(-2).ToString());
			PlayerLoop.Pause(false);
			Assert.InRange(core.userProfile.TimePassed, 7199, 7210);
			// Two hours away refill the energy from 40.
			Assert.Equal(100, core.showRoom.selectedVehicle._energy);
			Assert.Equal(0, PlayerLoop.ErrorCount);
			// The app is killed in the background: the paused save is what the next start finds.
			Restart();
			Assert.Equal(150, GameCore.Instance.Money);
			// moneyTot counts the 50 added through AddMoney, not the 100 the save began with.
			Assert.Equal(50, GameCore.Instance.userProfile.moneyTot);
		}

		[Fact]
		public void ResetEmptiesTheProfileAndKeepsTheTutorialsSkippedOnceDone()
		{
			GameRun.Start("money", "900", "crowns", "1", "tutorialDone", "1", "tutorialWelcomeToMap", "0", "totalWon", "4", "BOUGHT_CAR_1_d", "1", "garageLocked", "0");
			GameCore core = GameCore.Instance;
			// Reset puts money at 0, crowns at 5, and counters and achievement flags at 0, and
			// locks the garage again. It keeps tutorialDone and the welcome tutorial as seen, so
			// the map opens without its popup.
			core.ResetPlayerPrefs();
			Assert.Equal(0, core.Money);
			Assert.Equal(5, core.Crowns);
			Assert.Equal(0, core.userProfile.totalWon);
			Assert.Equal(0, PlayerPrefs.GetInt("BOUGHT_CAR_1_d"));
			Assert.Equal(1, PlayerPrefs.GetInt("garageLocked"));
			Assert.True(core._tutorialDone);
			Assert.False(core._tutorialWelcomeToMap);
			GameRun.Do("tap btStartPagePlay", "wait 2");
			Assert.Equal(HotRodInterface.PubPage, GameRun.Page);
			Assert.DoesNotContain("Welcome to the map", GameRun.Do("screen"));
			Assert.Equal(0, PlayerLoop.ErrorCount);
		}
	}
}
