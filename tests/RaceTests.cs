using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Races and special events, played from the map through the level scene to the reward page.
	/// </summary>
	public class RaceTests
	{
		static readonly string[] Tutorials = { "WelcomeToMap", "TapToStart", "Maintenance", "LockedEvents", "SpecialDriftAtStart", "SpecialRampAtStart", "SpecialTwoWheelsAtStart", "ClickOnMap", "Start", "ChangeGear", "Nitro", "Tilt", "Reward", "Damage", "StarsWon", "CrownsWon", "Unlock", "SpecialTimeattack", "SpecialSlalom", "SpecialCrash", "SpecialDrift", "SpecialRamp", "SpecialTwoWheels", "Showroom", "Garage", "CarDamaged", "Consumable" };

		/// <summary>Episode 1 with every tutorial seen, plus the given prefs.</summary>
		static void StartEpisode1(params string[] prefs)
		{
			List<string> p = new List<string> { "currentEpisode", "EPISODE1" };
			foreach (string t in Tutorials)
			{
				p.Add("tutorial" + t);
				p.Add("0");
			}
			p.AddRange(prefs);
			GameRun.Start(p.ToArray());
		}

		/// <summary>Opens the map and accepts the proposal that many right-steps from the first.</summary>
		static void Accept(int rights)
		{
			GameRun.Do("tap btStartPagePlay");
			for (int i = 0; i < rights; i++)
			{
				GameRun.Do("tap btRight");
			}
			GameRun.Do("tap btNext", "wait 1");
		}

		static Classes.Proposal Current
		{
			get { return GameCore.Instance.proposalManager.GetProposalById(GameCore.Instance.proposalManager.GetProposalId()); }
		}

		[Fact]
		public void ATimeAttackRunFromAcceptToRewardScoresAPerfectStartShiftsAndSpeedAndSavesTheRaceDamage()
		{
			StartEpisode1();
			Accept(1);
			Assert.Equal("O1", Current.id);
			Assert.Equal(Gameplay.GameplayType.TIMEATTACK, Gameplay.Instance.gameplayType);
			GameRun.Do("hold mcGas 3.5", "wait 3.5", "tap mcShiftUp", "wait 1.7", "tap mcShiftUp", "wait 2.7", "tap mcShiftUp", "wait 4.3", "tap mcShiftUp", "wait 8");
			Assert.Equal((int)Gameplay.States.ENDRACE, Gameplay.Instance.State);
			Assert.Equal(Gameplay.GameplayStatus.ENDGOOD, Gameplay.Instance.status);
			GameRun.Do("wait 4");
			HotRodInterface ui = HotRodInterface.Instance;
			Assert.Equal(HotRodInterface.RewardPage, GameRun.Page);
			Assert.Equal(new float[] { 1f, 1f, 1f, 1f, 1f }, new float[] { ui.startEvaluation, ui.shiftEvaluation, ui.speedEvaluation, ui.safetyEvaluation, ui.controlEvaluation });
			Assert.Equal(90, GameCore.Instance.showRoom.selectedVehicle._energy);
			Assert.Equal(1, Current.n_done);
		}

		[Fact]
		public void ASlalomPinHitLosesAndCostsEnergyAndARunWithoutShiftsScoresLowShiftAndSpeed()
		{
			StartEpisode1();
			Accept(2);
			Assert.Equal(Gameplay.GameplayType.SLALOM, Gameplay.Instance.gameplayType);
			GameRun.Do("hold mcGas 3.5", "wait 8");
			Assert.Equal(Gameplay.GameplayStatus.ENDBAD, Gameplay.Instance.status);
			Assert.True(Gameplay.Instance.playerRef.GetComponent<VehicleController>().energy < 100f);
			GameRun.Do("wait 35");
			HotRodInterface ui = HotRodInterface.Instance;
			Assert.Equal(HotRodInterface.RewardPage, GameRun.Page);
			Assert.Equal(0f, ui.speedEvaluation);
			Assert.InRange(ui.shiftEvaluation, 0.6f, 0.7f);
			Assert.InRange(ui.safetyEvaluation, 0.4f, 0.8f);
			Assert.InRange(ui.controlEvaluation, 0.4f, 0.9f);
			Assert.Equal(86, GameCore.Instance.showRoom.selectedVehicle._energy);
		}

		[Fact]
		public void ASlalomWovenByTiltingToTheOtherSideAtEachPinIsWonWithEveryPinClean()
		{
			StartEpisode1();
			Accept(2);
			GameRun.Do("tilt 0.3", "hold mcGas 3.5", "wait 3.5", "tap mcShiftUp", "wait 1.7", "tap mcShiftUp", "wait 0.1", "tilt -0.3", "wait 2.25", "tilt 0", "tilt 0.3", "wait 1.85", "tilt -0.3", "wait 1.7", "tilt 0");
			Assert.Equal(Gameplay.GameplayStatus.PLAY, Gameplay.Instance.status);
			Assert.Equal(4, Gameplay.Instance.PinOkCount);
			GameRun.Do("tap mcShiftUp", "wait 4.3", "tap mcShiftUp", "wait 5");
			Assert.Equal(Gameplay.GameplayStatus.ENDGOOD, Gameplay.Instance.status);
			GameRun.Do("wait 5");
			Assert.Equal(HotRodInterface.RewardPage, GameRun.Page);
			Assert.True(GameCore.Instance.proposalManager.MissionDone("N1"));
		}

		[Fact]
		public void ADriftHeldOnTheGasThroughTheTurnStopsJustShortOfTheWallAndIsWon()
		{
			StartEpisode1();
			Accept(6);
			Assert.Equal(Gameplay.GameplayType.DRIFT, Gameplay.Instance.gameplayType);
			GameRun.Do("hold mcGas 3.5", "wait 3.5", "tap mcShiftUp", "wait 1.7", "tap mcShiftUp", "wait 2.7", "tap mcShiftUp", "wait 5.3", "hold mcGas 3", "wait 1");
			Assert.Equal(Gameplay.GameplayStatus.ENDGOOD, Gameplay.Instance.status);
			Assert.InRange(Gameplay.Instance.DriftMeters, 0f, 5f);
			GameRun.Do("wait 5");
			Assert.Equal(HotRodInterface.RewardPage, GameRun.Page);
			Assert.True(GameCore.Instance.proposalManager.MissionDone("V1"));
		}

		[Fact]
		public void ARampRunUpFastLeavesTheRampsTopInTheAirAndLandsPastTheTargetDistance()
		{
			StartEpisode1();
			Accept(4);
			Assert.Equal(Gameplay.GameplayType.RAMP, Gameplay.Instance.gameplayType);
			GameRun.Do("hold mcGas 3.5", "wait 3.5", "tap mcShiftUp", "wait 1.7", "tap mcShiftUp", "wait 3.5");
			Assert.True(Gameplay.Instance.playerRef.rigidbody.position.y > 3f);
			GameRun.Do("wait 4");
			Assert.Equal(Gameplay.GameplayStatus.ENDGOOD, Gameplay.Instance.status);
			Assert.True(Gameplay.Instance.RampMeters >= 30);
			GameRun.Do("wait 5");
			Assert.Equal(HotRodInterface.RewardPage, GameRun.Page);
			Assert.True(GameCore.Instance.proposalManager.MissionDone("A1"));
		}

		[Fact]
		public void TwoWheelsHeldByTiltingAgainstTheRollPassTheTargetDistanceAndWin()
		{
			StartEpisode1();
			Accept(5);
			Assert.Equal(Gameplay.GameplayType.TWOWHEELS, Gameplay.Instance.gameplayType);
			GameRun.Do("tilt -0.35", "hold mcGas 3.5", "wait 3.5", "tap mcShiftUp", "wait 1.7", "tap mcShiftUp", "wait 9");
			Assert.Equal(Gameplay.GameplayStatus.ENDGOOD, Gameplay.Instance.status);
			Assert.True(Gameplay.Instance.TwoWheelsDist >= 100f);
			GameRun.Do("wait 6");
			Assert.Equal(HotRodInterface.RewardPage, GameRun.Page);
			Assert.True(GameCore.Instance.proposalManager.MissionDone("R1"));
		}

		[Fact]
		public void AFireRampTakenAbove160KmhLaunchesTheCarThroughTheRing()
		{
			StartEpisode1();
			Accept(8);
			Assert.Equal(Gameplay.GameplayType.FIRERAMP, Gameplay.Instance.gameplayType);
			GameRun.Do("hold mcGas 3.5", "wait 3.5", "tap mcShiftUp", "wait 1.7", "tap mcShiftUp", "wait 2.7", "tap mcShiftUp", "wait 4.3", "tap mcShiftUp", "wait 13");
			Assert.Equal(Gameplay.GameplayStatus.ENDGOOD, Gameplay.Instance.status);
			GameRun.Do("wait 6");
			Assert.Equal(HotRodInterface.RewardPage, GameRun.Page);
			Assert.True(GameCore.Instance.proposalManager.MissionDone("I1"));
		}

		[Fact]
		public void TheTutorialRaceAgainstTheAiIsLostByTheCheatKeyAndRestartsThenWonToTheReward()
		{
			GameRun.Start();
			GameRun.Do("tap btStartPagePlay", "wait 3", "tap mcPopupNegativePubPageOk", "tap btNext", "wait 1");
			Assert.Equal("B1", Current.id);
			Assert.NotNull(Gameplay.Instance.aiRef);
			GameRun.Do("hold mcGas 0.5", "wait 1", "tap mcText", "key H");
			Assert.Equal(Gameplay.GameOverType.RACELOST, Gameplay.Instance.gameOverType);
			GameRun.Do("wait 2");
			Assert.Equal((int)Gameplay.States.WAITFORSTART, Gameplay.Instance.State);
			GameRun.Do("wait 3", "hold mcGas 0.5", "wait 1", "tap mcText", "key K");
			Assert.Equal(Gameplay.GameplayStatus.ENDGOOD, Gameplay.Instance.status);
			GameRun.Do("wait 6");
			Assert.Equal(HotRodInterface.RewardPage, GameRun.Page);
		}

		[Fact]
		public void TheAiCarCrossingTheFinishFirstLosesTheRaceForAPlayerWhoNeverShifts()
		{
			GameRun.Start();
			GameRun.Do("tap btStartPagePlay", "wait 3", "tap mcPopupNegativePubPageOk", "tap btNext", "wait 1", "hold mcGas 0.5", "wait 1", "tap mcText", "hold mcGas 3.4", "wait 0.6");
			for (int i = 0; i < 60 && Gameplay.Instance.status == Gameplay.GameplayStatus.PLAY; i++)
			{
				GameRun.Do(TimeManager.Instance.MasterSource.IsPaused ? "tap mcText" : "wait 1");
			}
			Assert.Equal(Gameplay.GameOverType.RACELOST, Gameplay.Instance.gameOverType);
			Assert.True(Gameplay.Instance.aiRef.GetComponent<VehicleTrackData>().TrackPosition > Gameplay.Instance.FinishTrackPos);
			Assert.True(Gameplay.Instance.playerRef.GetComponent<VehicleTrackData>().TrackPosition < Gameplay.Instance.FinishTrackPos);
			Assert.Equal(1, Gameplay.Instance.playerRef.GetComponent<VehiclePhysics>().GearBox.CurrentGear);
		}

		[Fact]
		public void ABoostBoughtAtTheStartCostsItsPriceAndThePauseStopsTheCarUntilResumeThenRestartAndExitReturnToTheMap()
		{
			StartEpisode1("garageLocked", "0", "money", "1000", "first_boosts", "0");
			Accept(1);
			GameRun.Do("tap btItemBuy");
			Assert.Equal(960, GameCore.Instance.Money);
			Assert.Equal(1, GameCore.Instance.showRoom.selectedVehicle._tyresRaces);
			GameRun.Do("hold mcGas 3.5", "wait 2", "tap btPause");
			Rigidbody car = Gameplay.Instance.playerRef.rigidbody;
			float z = car.position.z;
			Assert.True(car.velocity.z > 5f);
			GameRun.Do("wait 2");
			Assert.Equal(z, car.position.z);
			GameRun.Do("tap btResume", "wait 1");
			Assert.True(car.position.z > z + 5f);
			GameRun.Do("tap btPause", "tap btRestart", "wait 1");
			Assert.Equal((int)Gameplay.States.WAITFORSTART, Gameplay.Instance.State);
			GameRun.Do("wait 3", "hold mcGas 3.5", "wait 1", "tap btPause", "tap btExit", "wait 5");
			Assert.Equal(HotRodInterface.PubPage, GameRun.Page);
		}

		[Fact]
		public void BurnoutStartedAsTheCheatPageDoesEndsWellWhenTheBurnoutEnds()
		{
			StartEpisode1();
			GameRun.Do("tap btStartPagePlay", "tap btRight");
			GameCore.Instance.GameplayType = Gameplay.GameplayType.BURNOUT;
			GameCore.Instance.LoadLevel();
			GameRun.Do("wait 1", "hold mcGas 3.5", "wait 7", "hold mcGas 1", "wait 1", "hold mcGas 1", "wait 3");
			Assert.Equal((int)Gameplay.States.ENDRACE, Gameplay.Instance.State);
			Assert.Equal(Gameplay.GameplayStatus.ENDGOOD, Gameplay.Instance.status);
			GameRun.Do("wait 5");
			Assert.Equal(HotRodInterface.RewardPage, GameRun.Page);
		}

		[Fact]
		public void ATimeLimitPassedEndsTheRunAsLost()
		{
			StartEpisode1();
			GameRun.Do("tap btStartPagePlay", "tap btRight");
			Current.proposalObjective.timeLimit[0] = 3f;
			GameRun.Do("tap btNext", "wait 1", "hold mcGas 3.5", "wait 5");
			Assert.Equal(Gameplay.GameplayStatus.ENDBAD, Gameplay.Instance.status);
			Assert.Equal(Gameplay.GameOverType.TIMESUP, Gameplay.Instance.gameOverType);
		}

		/// <summary>O1's half mile on bender with these upgrades, shifting up whenever the engine reaches the redline (the green light).</summary>
		static float HalfMile(int engine, int gearbox)
		{
			StartEpisode1();
			GameCore.Instance.showRoom.selectedVehicle._engineLevel = engine;
			GameCore.Instance.showRoom.selectedVehicle._gearboxLevel = gearbox;
			Accept(1);
			GameRun.Do("hold mcGas 3.5", "wait 3.5");
			DALTETEC.Racing.Engine motor = Gameplay.Instance.playerRef.GetComponent<VehiclePhysics>().Engine;
			for (int i = 0; i < 900 && Gameplay.Instance.State != (int)Gameplay.States.ENDRACE; i++)
			{
				GameRun.Do(motor.RPM >= motor.RPMRedline ? "tap mcShiftUp" : "wait 0.03");
			}
			Assert.Equal(Gameplay.GameplayStatus.ENDGOOD, Gameplay.Instance.status);
			return Gameplay.Instance.RewTimeAtFinish;
		}

		[Fact]
		public void EachEngineAndGearboxLevelRunsTheHalfMileAtLeastAsFastAsTheLevelBelow()
		{
			for (int level = 1; level <= 3; level++)
			{
				Assert.True(HalfMile(level, 0) <= HalfMile(level - 1, 0), "engine " + level);
				Assert.True(HalfMile(0, level) <= HalfMile(0, level - 1), "gearbox " + level);
			}
		}
	}
}
