/*
 * Plays whole runs of each event type through host commands, timing gas holds, upshifts and tilts
 * in game seconds, then checks the Gameplay state, the evaluations on HotRodInterface, energy and
 * mission completion. StartEpisode1 gives a world with every tutorial marked seen, and Accept
 * picks a map proposal by how many right-steps it sits from the first. Drive then reacts to the
 * dashboard lights step by step until the run leaves PLAY. The fixed command scripts depend on the
 * world repeating exactly; GameRun.Start seeds Random with 1 for each run.
 */
using System;
using System.Collections.Generic;
using pumpkin.display;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Races and special events, played from the map through the level scene to the reward page.
	/// </summary>
	public class RaceTests
	{
		/// <summary>
		/// Each name becomes the pref "tutorial" + name set to 0, which marks that tutorial as seen
		/// so its popup does not hold the input.
		/// </summary>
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
			// The caller's prefs come after the tutorial ones, so a repeated key is set again and
			// the caller's value wins.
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
			// btNext accepts the proposal that the right-steps landed on, and one second then
			// passes before the caller goes on.
			GameRun.Do("tap btNext", "wait 1");
		}

		static Classes.Proposal Current
		{
			// This is the proposal at the manager's current proposal id, the one the map accepted.
			get { return GameCore.Instance.proposalManager.GetProposalById(GameCore.Instance.proposalManager.GetProposalId()); }
		}

		/// <summary>
		/// Plays the run to its end as the dashboard tells: each step taps a tutorial away, or (with shifts) shifts
		/// up when the green light is near full or the red one shows, or else runs the command the caller picks.
		/// </summary>
		static void Drive(bool shifts, Func<string> otherwise)
		{
			// The 1000-step bound ends a run that never leaves PLAY. With Wait as the fallback,
			// each step is 0.05 s, so that is at most 50 s of game time.
			for (int i = 0; i < 1000 && Gameplay.Instance.status == Gameplay.GameplayStatus.PLAY; i++)
			{
				MovieClip green = StageDriver.FindVisible("mcLedGreen");
				// A paused master time source means a tutorial popup is showing, and tapping
				// mcText closes it.
				if (TimeManager.Instance.MasterSource.IsPaused)
				{
					GameRun.Do("tap mcText");
				}
				else if (shifts && ((green != null && green.alpha > 0.75f) || StageDriver.FindVisible("mcLedRed") != null))
				{
					GameRun.Do("tap mcShiftUp");
				}
				else
				{
					GameRun.Do(otherwise());
				}
			}
		}

		/// <summary>
		/// This is the default step for Drive's fallback: 0.05 s of game time with no input.
		/// </summary>
		static string Wait()
		{
			return "wait 0.05";
		}

		[Fact]
		public void ATimeAttackRunFromAcceptToRewardScoresAPerfectStartShiftsAndSpeedAndSavesTheRaceDamage()
		{
			StartEpisode1();
			Accept(1);
			Assert.Equal("O1", Current.id);
			Assert.Equal(Gameplay.GameplayType.TIMEATTACK, Gameplay.Instance.gameplayType);
			// Four upshifts at fixed times after the 3.5 s gas hold, then 8 s for the run to
			// finish.
			GameRun.Do("hold mcGas 3.5", "wait 3.5", "tap mcShiftUp", "wait 1.7", "tap mcShiftUp", "wait 2.7", "tap mcShiftUp", "wait 4.3", "tap mcShiftUp", "wait 8");
			Assert.Equal((int)Gameplay.States.ENDRACE, Gameplay.Instance.State);
			Assert.Equal(Gameplay.GameplayStatus.ENDGOOD, Gameplay.Instance.status);
			GameRun.Do("wait 4");
			HotRodInterface ui = HotRodInterface.Instance;
			Assert.Equal(HotRodInterface.RewardPage, GameRun.Page);
			Assert.Equal(new float[] { 1f, 1f, 1f, 1f, 1f }, new float[] { ui.startEvaluation, ui.shiftEvaluation, ui.speedEvaluation, ui.safetyEvaluation, ui.controlEvaluation });
			// 100 becomes 90, the same 10-point cost with no damage that EnergyTests checks.
			Assert.Equal(90, GameCore.Instance.showRoom.selectedVehicle._energy);
			Assert.Equal(1, Current.n_done);
		}

		[Fact]
		public void ASlalomPinHitLosesAndCostsEnergyAndARunWithoutShiftsScoresLowShiftAndSpeed()
		{
			StartEpisode1();
			Accept(2);
			Assert.Equal(Gameplay.GameplayType.SLALOM, Gameplay.Instance.gameplayType);
			// Holding the gas without shifting hits a pin and loses the run, and the car's in-race
			// energy drops below 100.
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
			// 100 - 14 = 86, which falls inside the cost range of 10 to 15 points.
			Assert.Equal(86, GameCore.Instance.showRoom.selectedVehicle._energy);
		}

		[Fact]
		public void ASlalomWovenByTiltingToTheOtherSideAtEachPinIsWonWithEveryPinClean()
		{
			StartEpisode1();
			Accept(2);
			// The tilts switch sides between pins at fixed times; "tilt 0" resets the input before
			// the next side.
			GameRun.Do("tilt 0.3", "hold mcGas 3.5", "wait 3.5", "tap mcShiftUp", "wait 1.7", "tap mcShiftUp", "wait 0.1", "tilt -0.3", "wait 2.25", "tilt 0", "tilt 0.3", "wait 1.85", "tilt -0.3", "wait 1.7", "tilt 0");
			Assert.Equal(Gameplay.GameplayStatus.PLAY, Gameplay.Instance.status);
			// All four pins are cleared while the run is still going; the later shifts then carry
			// it to the finish.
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
			// After the fourth upshift, the gas is held again for 3 s through the turn.
			GameRun.Do("hold mcGas 3.5", "wait 3.5", "tap mcShiftUp", "wait 1.7", "tap mcShiftUp", "wait 2.7", "tap mcShiftUp", "wait 5.3", "hold mcGas 3", "wait 1");
			Assert.Equal(Gameplay.GameplayStatus.ENDGOOD, Gameplay.Instance.status);
			// The car stops less than 5 m short of the wall.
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
			// A height above 3 m shows the car left the ramp's top and is in the air.
			Assert.True(Gameplay.Instance.playerRef.rigidbody.position.y > 3f);
			// A second after take-off the flight turns to slow motion, the slower the nearer the ground.
			GameRun.Do("wait 2");
			Assert.InRange(TimeManager.Instance.MasterSource.TimeMultiplier, 0.25f, 0.9f);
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
			// A steady tilt of -0.35 holds the car against its roll on two wheels.
			GameRun.Do("tilt -0.35", "hold mcGas 3.5", "wait 3.5", "tap mcShiftUp", "wait 1.7", "tap mcShiftUp", "wait 9");
			Assert.Equal(Gameplay.GameplayStatus.ENDGOOD, Gameplay.Instance.status);
			Assert.True(Gameplay.Instance.TwoWheelsDist >= 100f);
			GameRun.Do("wait 6");
			Assert.Equal(HotRodInterface.RewardPage, GameRun.Page);
			Assert.True(GameCore.Instance.proposalManager.MissionDone("R1"));

			// Tilted on past the roll the car can hold, after the same 100 m, the car tips over and the run is lost.
			StartEpisode1();
			Accept(5);
			// At 6.4 s the tilt goes to -1, past the roll the car can hold, and it tips over
			// within a second.
			GameRun.Do("tilt -0.35", "hold mcGas 3.5", "wait 3.5", "tap mcShiftUp", "wait 1.7", "tap mcShiftUp", "wait 6.4", "tilt -1", "wait 1");
			Assert.True(Gameplay.Instance.TwoWheelsDist >= 100f);
			Assert.Equal(Gameplay.GameplayStatus.ENDBAD, Gameplay.Instance.status);
		}

		[Fact]
		public void EveryBonusOnTheCentreLineIsCollectedAndCountedTowardTheTarget()
		{
			StartEpisode1();
			Accept(7);
			Assert.Equal(Gameplay.GameplayType.BONUS, Gameplay.Instance.gameplayType);
			GameRun.Do("hold mcGas 3.5", "wait 3.5");
			// Drive shifts up on the lights and waits otherwise, which keeps the car on the centre
			// line so it collects all five bonuses.
			Drive(true, Wait);
			Assert.Equal(5, Gameplay.Instance.BonusTaken);
			Assert.Equal(Gameplay.GameplayStatus.ENDGOOD, Gameplay.Instance.status);
		}

		[Fact]
		public void EachHayBaleTiltedIntoCountsTowardTheTargetAndAllFourWin()
		{
			StartEpisode1();
			Accept(3);
			Assert.Equal(Gameplay.GameplayType.HAYBALE, Gameplay.Instance.gameplayType);
			// The bales' positions are recorded in child order; the interpolation below reads them
			// as a line running forward in z.
			Transform car = Gameplay.Instance.playerRef.transform;
			Transform bales = LevelRoot.Instance.transform.FindChild("HAYBALES").GetChild(0);
			List<Vector3> at = new List<Vector3>();
			for (int i = 0; i < bales.childCount; i++)
			{
				at.Add(bales.GetChild(i).position);
			}
			string tilt = "tilt 0";
			GameRun.Do("hold mcGas 3.5", "wait 3.5");
			// The tilt follows the line through the bales, 15 m ahead of the car.
			Drive(true, delegate
			{
				// For every segment whose start is behind the point 15 m ahead, x is interpolated
				// along it, clamped to the segment's end; the last such segment wins. Ahead of the
				// first bale, x is that bale's x. For example, with bales at x 2, z 50 and x -4, z
				// 80, a point at z 65 gives x -1.
				float z = car.position.z + 15f;
				float x = at[0].x;
				for (int i = 1; i < at.Count; i++)
				{
					if (z > at[i - 1].z)
					{
						x = at[i - 1].x + (at[i].x - at[i - 1].x) * Mathf.Clamp01((z - at[i - 1].z) / (at[i].z - at[i - 1].z));
					}
				}
				// The tilt is x × 0.1, clamped to ±0.3 and cut toward zero to a step of 0.05, with
				// a dot as the decimal point. For example, x = 2.37 gives 0.237 × 20 = 4.74, then
				// 4, then "tilt 0.2"; x = -1 gives "tilt -0.1".
				string wanted = "tilt " + ((int)(Mathf.Clamp(x * 0.1f, -0.3f, 0.3f) * 20f) / 20f).ToString(System.Globalization.CultureInfo.InvariantCulture);
				// If the tilt is unchanged, no command is sent and the step just waits.
				if (wanted == tilt)
				{
					return Wait();
				}
				tilt = wanted;
				return tilt;
			});
			Assert.Equal(4, Gameplay.Instance.HayBalesTaken);
			Assert.Equal(Gameplay.GameplayStatus.ENDGOOD, Gameplay.Instance.status);
		}

		[Fact]
		public void TheCheatKeysEndTheTutorialRaceLostWithHAndWonWithK()
		{
			GameRun.Start();
			// The first tap on mcText closes the start tutorial, and key H then ends the race as
			// lost.
			GameRun.Do("tap btStartPagePlay", "wait 3", "tap mcPopupNegativePubPageOk", "tap btNext", "wait 1", "hold mcGas 0.5", "wait 1", "tap mcText", "key H");
			Assert.Equal(Gameplay.GameOverType.RACELOST, Gameplay.Instance.gameOverType);
			GameRun.Do("wait 5", "hold mcGas 0.5", "wait 1", "tap mcText", "key K");
			Assert.Equal(Gameplay.GameplayStatus.ENDGOOD, Gameplay.Instance.status);
		}

		[Fact]
		public void TheTutorialRaceIsLostToTheAiWithoutShiftsThenRestartsAndIsWonByShiftingOnTheLightsWithNitro()
		{
			GameRun.Start();
			GameRun.Do("tap btStartPagePlay", "wait 3", "tap mcPopupNegativePubPageOk", "tap btNext", "wait 1");
			Assert.Equal("B1", Current.id);
			VehicleTrackData player = Gameplay.Instance.playerRef.GetComponent<VehicleTrackData>();
			VehicleTrackData ai = Gameplay.Instance.aiRef.GetComponent<VehicleTrackData>();
			// Run without any upshifts, the car loses: the AI is past the finish, the player is
			// short of it and still in first gear.
			GameRun.Do("hold mcGas 0.5", "wait 1", "tap mcText", "hold mcGas 3.4", "wait 0.6");
			Drive(false, Wait);
			Assert.Equal(Gameplay.GameOverType.RACELOST, Gameplay.Instance.gameOverType);
			Assert.True(ai.TrackPosition > Gameplay.Instance.FinishTrackPos && player.TrackPosition < Gameplay.Instance.FinishTrackPos);
			Assert.Equal(1, Gameplay.Instance.playerRef.GetComponent<VehiclePhysics>().GearBox.CurrentGear);
			// This waits up to 60 s, a second at a time, for the race to come back to
			// WAITFORSTART.
			for (int i = 0; i < 60 && Gameplay.Instance.State != (int)Gameplay.States.WAITFORSTART; i++)
			{
				GameRun.Do("wait 1");
			}
			// After its tutorial, nitro is held whenever no shift is due, until it runs out.
			GameRun.Do("wait 3", "hold mcGas 0.5", "wait 1", "tap mcText", "hold mcGas 3.4", "wait 0.6");
			Drive(true, delegate
			{
				// Once the nitro tutorial flag is false, nitro is held in 0.5 s taps while any is
				// left; otherwise the step waits.
				return !GameCore.Instance._tutorialNitro && HotRodInterface.Instance.NitroValue > 0f ? "hold btNos 0.5" : Wait();
			});
			Assert.Equal(Gameplay.GameplayStatus.ENDGOOD, Gameplay.Instance.status);
			Assert.True(ai.TrackPosition < Gameplay.Instance.FinishTrackPos);
			// The nitro is used up completely by the end of the run.
			Assert.Equal(0f, HotRodInterface.Instance.NitroValue);
			// Control: 3 points more damage dealt to the AI than taken score above the 0.65 of an even race.
			Gameplay.Instance.playerRef.GetComponent<VehicleController>().energy = Gameplay.Instance.EnergyOnStart;
			Gameplay.Instance.aiRef.GetComponent<VehicleController>().energy = 97f;
			Assert.Equal(0.8f, Gameplay.Instance.ChallengeControlEvaluation(), 3);
			GameRun.Do("wait 6");
			Assert.Equal(HotRodInterface.RewardPage, GameRun.Page);
		}

		[Fact]
		public void ABoostBoughtAtTheStartCostsItsPriceAndThePauseStopsTheCarUntilResumeThenRestartAndExitReturnToTheMap()
		{
			StartEpisode1("garageLocked", "0", "money", "1000", "first_boosts", "0");
			Accept(1);
			// Buying the boost at the start costs 40 (1000 becomes 960) and gives the tyres one
			// race.
			GameRun.Do("tap btItemBuy");
			Assert.Equal(960, GameCore.Instance.Money);
			Assert.Equal(1, GameCore.Instance.showRoom.selectedVehicle._tyresRaces);
			GameRun.Do("hold mcGas 3.5", "wait 2", "tap btPause");
			Rigidbody car = Gameplay.Instance.playerRef.rigidbody;
			float z = car.position.z;
			Assert.True(car.velocity.z > 5f);
			GameRun.Do("wait 2");
			// The car's z position is unchanged after 2 s of pause, although it was moving at more
			// than 5 m/s.
			Assert.Equal(z, car.position.z);
			GameRun.Do("tap btResume", "wait 1");
			Assert.True(car.position.z > z + 5f);
			// Restart from the pause menu puts the race back to WAITFORSTART; the exit that
			// follows returns to the pub page.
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
			// The gameplay type is set and the level loaded directly, without btNext.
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
			// The time limit of the selected proposal is cut to 3 s before it is accepted, so 5 s
			// of driving passes it.
			Current.proposalObjective.timeLimit[0] = 3f;
			GameRun.Do("tap btNext", "wait 1", "hold mcGas 3.5", "wait 5");
			Assert.Equal(Gameplay.GameplayStatus.ENDBAD, Gameplay.Instance.status);
			Assert.Equal(Gameplay.GameOverType.TIMESUP, Gameplay.Instance.gameOverType);
		}

		[Fact]
		public void AFireRampTakenAbove160KmhClearsTheRingForAFullControlBarAndTheDriftScoreFallsBandByBand()
		{
			StartEpisode1();
			Accept(8);
			Assert.Equal(Gameplay.GameplayType.FIRERAMP, Gameplay.Instance.gameplayType);
			GameRun.Do("hold mcGas 3.5", "wait 3.5", "tap mcShiftUp", "wait 1.7", "tap mcShiftUp", "wait 2.7", "tap mcShiftUp", "wait 4.3", "tap mcShiftUp", "wait 13");
			Gameplay g = Gameplay.Instance;
			Assert.Equal(Gameplay.GameplayStatus.ENDGOOD, g.status);
			GameRun.Do("wait 6");
			Assert.Equal(HotRodInterface.RewardPage, GameRun.Page);
			Assert.True(GameCore.Instance.proposalManager.MissionDone("I1"));
			// The ring's top grade, 5, is a full Control bar.
			Assert.Equal(5, g.RingControlEvaluation);
			Assert.Equal(1f, HotRodInterface.Instance.controlEvaluation);
			// The drift score of a good stop, by distance to the wall: 1 under 1 m, then from 0.9
			// down to 0.8 over 1-2 m, and so on down to 0 from 5 m.
			float[] dist = { 0.5f, 1f, 1.5f, 1.94f, 2f, 2.5f, 4.5f, 5f };
			float[] score = { 1f, 0.9f, 0.85f, 0.806f, 0.7f, 0.65f, 0.25f, 0f };
			for (int i = 0; i < dist.Length; i++)
			{
				// Only wallDist is changed; each score is read straight from
				// DriftControlEvaluation.
				g.wallDist = dist[i];
				Assert.Equal(score[i], g.DriftControlEvaluation(), 3);
			}
		}

		/// <summary>O1's half mile on bender with these upgrades, shifting up whenever the engine reaches the redline (the green light).</summary>
		static float HalfMile(int engine, int gearbox)
		{
			StartEpisode1();
			GameCore.Instance.showRoom.selectedVehicle._engineLevel = engine;
			GameCore.Instance.showRoom.selectedVehicle._gearboxLevel = gearbox;
			Accept(1);
			GameRun.Do("hold mcGas 3.5", "wait 3.5");
			// Every 0.03 s step compares the engine's RPM with its redline and shifts up on
			// reaching it. The 900-step bound is about 27 s of game time.
			DALTETEC.Racing.Engine motor = Gameplay.Instance.playerRef.GetComponent<VehiclePhysics>().Engine;
			for (int i = 0; i < 900 && Gameplay.Instance.State != (int)Gameplay.States.ENDRACE; i++)
			{
				GameRun.Do(motor.RPM >= motor.RPMRedline ? "tap mcShiftUp" : "wait 0.03");
			}
			Assert.Equal(Gameplay.GameplayStatus.ENDGOOD, Gameplay.Instance.status);
			// This returns the finish time, where lower is faster.
			return Gameplay.Instance.RewTimeAtFinish;
		}

		[Fact]
		public void EachEngineAndGearboxLevelRunsTheHalfMileAtLeastAsFastAsTheLevelBelow()
		{
			for (int level = 1; level <= 3; level++)
			{
				// Each level is compared with the one below it while the other upgrade stays at 0.
				// Every HalfMile call starts a new world, so the loop plays twelve runs.
				Assert.True(HalfMile(level, 0) <= HalfMile(level - 1, 0), "engine " + level);
				Assert.True(HalfMile(0, level) <= HalfMile(0, level - 1), "gearbox " + level);
			}
		}
	}
}
