using System;
using System.Linq;
using Classes;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Mission scripts as the game runs them: requirements on the map, code_onaccept, opponent_config,
	/// next entries and the game's own functions.
	/// </summary>
	public class MissionScriptTests
	{
		private static bool Run(string code)
		{
			return GameCore.Instance.ExecuteFunction(code);
		}

		private static string Proposals()
		{
			ProposalManager pm = GameCore.Instance.proposalManager;
			return string.Join(";", Enumerable.Range(0, pm.ProposalsCount()).Select(i => pm.GetProposalById(i).id));
		}

		[Fact]
		public void RequirementRefusesOrAcceptsAndTheAcceptScriptsTakeEffect()
		{
			// M4 needs #MissionDone("O1","H1") and only O1 is done: refused with the mission popup.
			// The map's welcome tutorial is marked seen, so its popup doesn't hold the input.
			GameRun.Start("currentEpisode", "EPISODE1", "tutorialWelcomeToMap", "0", "tutorialStarsWon", "0", "proposals", "M4", "proposalsCompleted", "O1");
			string screen = GameRun.Do("tap btStartPagePlay", "wait 2", "tap btNext", "wait 1", "screen");
			Assert.Equal(HotRodInterface.PubPage, GameRun.Page);
			Assert.Contains("tfText: Finish the other missions first.", screen);

			// F1 (entry fee 100) runs its code_onaccept; F2 follows, needs engine 1 (a new car has it)
			// and its opponent_config sets Duke up for the race.
			GameRun.Start("currentEpisode", "EPISODE1", "tutorialWelcomeToMap", "0", "proposals", "F1", "money", "100", "firstRewardNegProposalId", "F_BUY0", "secondRewardNegProposalId", "F_BUY0");
			screen = GameRun.Do("tap btStartPagePlay", "wait 2", "tap btBuyProposalGreen", "wait 1", "screen");
			ProposalManager pm = GameCore.Instance.proposalManager;
			Assert.Equal("M_NEG1", pm.firstRewardNegProposalId);
			Assert.Equal("M_NEG2", pm.secondRewardNegProposalId);
			Assert.Equal(0, GameCore.Instance.Money);
			Assert.Contains("Duke is ready", screen);
			GameRun.Do("tap btNext", "wait 1");
			Assert.Equal(HotRodInterface.IngamePage, GameRun.Page);
			Character enemy = GameCore.Instance.Enemy;
			Assert.Equal("Duke", enemy.name);
			Assert.Equal(0.9f, enemy.skill);
			Assert.Equal(0.7f, enemy.strength);
			Assert.True(enemy.antisurpass);
		}

		[Fact]
		public void ConditionsReadTheProfile()
		{
			GameRun.Start("currentEpisode", "EPISODE1", "proposalsCompleted", "O1;H1", "episodesCompleted", "EPISODE0",
				"money", "100", "respect", "5", "stars", "2");
			// Limits are inclusive.
			Assert.True(Run("HasMoney(100)") && Run("HasRespect(5)") && Run("HasStars(2)") && Run("HasCrowns(5)") && Run("HasEnergy(100)"));
			Assert.False(Run("HasMoney(101)") || Run("HasRespect(6)") || Run("HasStars(3)") || Run("HasCrowns(6)"));
			// Every id must be done; ids are read in any case.
			Assert.True(Run("#MissionDone(\"O1\",\"H1\")") && Run("MissionDone(\"h1\")") && Run("EpisodeDone(\"EPISODE0\")"));
			Assert.False(Run("MissionDone(\"O1\", \"A1\")") || Run("EpisodeDone(\"EPISODE1\")"));
			// A new car has engine 1 and wings 2; the level named is a minimum.
			Assert.True(Run("HasAddon(\"ENGINE1\")") && Run("HasAddon(\"wings2\")") && Run("HasAddon(\"ENGINE0\")"));
			Assert.False(Run("HasAddon(\"ENGINE2\")") || Run("HasAddon(\"GEARBOX1\")"));
			Assert.True(Run("BoughtCar(\"bender\")") && Run("CurrentCar(\"BENDER\")") && Run("!BoughtCar(\"jaguar\")"));
			Assert.False(Run("BoughtCar(\"bender\", \"jaguar\")") || Run("BoughtCar(\"nocar\")"));
			Assert.False(Run("GenericLiveryOwned(1)") || Run("GenericDecalEquipped(1)"));
			// An unquoted id and an addon without its level can't be read.
			Assert.ThrowsAny<Exception>(() => Run("MissionDone(O1)"));
			Assert.ThrowsAny<Exception>(() => Run("HasAddon(\"ENGINE\")"));
		}

		[Fact]
		public void ActionsChangeChannelAndEpisode()
		{
			// H1's changechannel runs when it is done: G2 takes the garage channel's place.
			GameRun.Start("currentEpisode", "EPISODE1", "proposals", "H1;G1");
			ProposalManager pm = GameCore.Instance.proposalManager;
			Assert.Equal("H1", pm.GetProposalById(pm.GetProposalId()).id);
			Assert.True(pm.OnProposalDone());
			Assert.Equal("H1;G2", Proposals());
			Assert.Equal("garage", pm.GetProposalFromDictionaryById("G2").channel);

			// B4's next entry #ChangeEpisode("EPISODE1") marks the tutorial done and brings in the
			// episode's list; an unknown episode changes nothing.
			GameRun.Start("proposals", "B4");
			pm = GameCore.Instance.proposalManager;
			Assert.True(Run("#ChangeEpisode(\"NOWHERE\")"));
			Assert.Equal("B4", Proposals());
			pm.LoadNextProposals();
			Assert.Equal("EPISODE1", pm.CurrentEpisodeStr);
			Assert.True(Run("#EpisodeDone(\"EPISODE0\")"));
			Assert.Equal(12, pm.ProposalsCount());
		}

		[Theory]
		[InlineData("", "V3")]
		[InlineData("M2", "V2")]
		public void IfNextEntryAddsTheBranchTheConditionPicks(string done, string added)
		{
			// V1's next is #IF MissionDone("M2") : THEN V2 ELSE V3.
			GameRun.Start("currentEpisode", "EPISODE1", "proposals", "V1", "proposalsCompleted", done);
			GameCore.Instance.proposalManager.LoadNextProposals();
			Assert.Equal(added, Proposals());
			Assert.Equal("lot", GameCore.Instance.proposalManager.GetProposalById(0).channel);
		}

		[Fact]
		public void OpponentSettingsActOnTheEnemy()
		{
			GameRun.Start("currentEpisode", "EPISODE1", "proposals", "H2");
			GameCore game = GameCore.Instance;
			game.Enemy = game.proposalManager.GetCharacterById("H");
			game.proposalManager.GetProposalById(0).n_current = 1;
			// Any second argument makes the skill negative.
			Assert.True(Run("SetSkill(0.5, 1)"));
			Assert.Equal(-0.5f, game.Enemy.skill);
			// SetDeltaSkill adds pct x n_current of the skill; SetCar picks the n_current-th car.
			Run("SetSkill(0.5);SetDeltaSkill(10);SetCar(\"bender\",\"jaguar\");SetAggressivity(0.6);SetSkillStart(1.2);SetBoostForReach(false)");
			Assert.Equal(0.55f, game.Enemy.skill, 4);
			Assert.Equal("jaguar", game.Enemy.vehicleId);
			Assert.Equal(0.6f, game.Enemy.aggressiveCoeff);
			Assert.Equal(1.2f, game.Enemy.skillStart);
			Assert.False(game.Enemy.boostForReach);
			// Past the end of SetCar's list the car stays; a flag that is not true/false can't be read.
			Run("SetCar(\"cadillac\")");
			Assert.Equal("jaguar", game.Enemy.vehicleId);
			Assert.ThrowsAny<Exception>(() => Run("SetAntiSurpass(1)"));
		}
	}
}
