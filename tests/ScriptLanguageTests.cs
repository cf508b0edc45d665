using System;
using System.Globalization;
using Elnozo.Library.Script;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The rules of the mission scripting language, as ScriptProcessor evaluates them.
	/// </summary>
	public class ScriptLanguageTests
	{
		private static bool Eval(string code)
		{
			return new ScriptProcessor(new ScriptContext()).Evaluate<bool>(code);
		}

		[Theory]
		[InlineData("true", true)]
		[InlineData("!DoesContainWord(\"red car\", \"car\")", false)]
		[InlineData("true && false", false)]
		[InlineData("false || true", true)]
		[InlineData("true || false && false", true)]
		[InlineData("false && true || true", true)]
		public void LogicOperatorsAndTheirPriority(string code, bool expected)
		{
			Assert.Equal(expected, Eval(code));
		}

		[Theory]
		[InlineData("3 > 2", true)]
		[InlineData("3 <= 2", false)]
		[InlineData("1 != 2", true)]
		[InlineData("1 == 1.0", false)]
		[InlineData("\"abc\" == \"abc\"", true)]
		public void ComparisonsOfLiterals(string code, bool expected)
		{
			Assert.Equal(expected, Eval(code));
		}

		[Theory]
		[InlineData("IsNullOrEmpty(\"\")", true)]
		[InlineData("DoesMatchRegex(\"B12\", \"B1\")", true)]
		[InlineData("DoesContainWord(\"red car\", \"bike\")", false)]
		public void BuiltInFunctionsWithoutTheGame(string code, bool expected)
		{
			Assert.Equal(expected, Eval(code));
		}

		[Fact]
		public void StatementsSeparatedBySemicolonsGiveTheLastValue()
		{
			Assert.False(Eval("true;false"));
			Assert.True(Eval("false;;true"));
		}

		[Fact]
		public void ErrorPaths()
		{
			// An unknown function has no executor in the game's empty context.
			Assert.ThrowsAny<Exception>(() => Eval("NoSuchFunction(1)"));
			// A call without its argument matches no rule and evaluates to false.
			Assert.False(Eval("IsNullOrEmpty()"));
			// A value that is not a bool can't be read as one.
			Assert.Throws<InvalidCastException>(() => Eval("5"));
			// An unquoted name is a value that is never set.
			Assert.ThrowsAny<Exception>(() => Eval("DoesContainWord(car, \"a\")"));
			// Arguments take letters, digits, spaces, dots, quotes and @ only: another sign makes
			// the call unreadable, and so false.
			Assert.False(Eval("DoesMatchRegex(\"B12\", \"^B\")"));
			// Text that no rule reads is false.
			Assert.False(Eval("%%"));
		}

		[Fact]
		public void AnOrChainIsTrueWhenOnlyItsLastOperandIs()
		{
			Assert.True(Eval("false || false || true"));
			Assert.True(Eval("false || false || false || true"));
			Assert.True(Eval("IsNullOrEmpty(\"a\") || DoesContainWord(\"red car\", \"bike\") || IsNullOrEmpty(\"\")"));
		}

		[Fact]
		public void ADottedDecimalKeepsItsValueWhereTheDotGroupsThousands()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.True(Eval("1.5 > 1.25"));
				// The game's data files write their decimals the same way.
				GameRun.Start();
				Assert.Equal(0.1f, GameCore.Instance.showRoom.GetVehicleInfo("bender").vehicleConfigurator.GetAddonDescription(Classes.VehicleInfo.ConfsetType.ENGINE, 1).power);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
