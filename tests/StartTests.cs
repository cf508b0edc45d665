/*
 * Checks that a new world opens on the start page showing the saved money, and that tapping Play
 * switches to PubPage.
 */
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartsOnTheStartPageWithTheSavedStatusAndPlayOpensTheMap()
		{
			GameRun.Start("money", "1234");
			string screen = GameRun.Do("screen");
			Assert.StartsWith("page: 0 StartPage", screen);
			Assert.Contains("btStartPagePlay", screen);
			Assert.Contains("tfLabel: 1234", screen);
			GameRun.Do("tap btStartPagePlay");
			Assert.Equal(HotRodInterface.PubPage, GameRun.Page);
		}
	}
}
