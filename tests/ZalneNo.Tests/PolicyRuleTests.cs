/*
 * Checks the rules that stored dynamic switching values must pass. ContainsBothLevels takes a
 * lower multiplier step and then a higher one, and rejects reversed, equal or non-step pairs.
 * IsValidRange takes ascending loads ten apart within 0 to 100.
 */
using Xunit;

namespace ZalneNo.Tests
{
	[Collection("ZalneNo")]
	public class PolicyRuleTests
	{
		private readonly Program program;

		public PolicyRuleTests(Program program)
		{
			this.program = program;
		}

		// The stored dynamic switching values are kept only when they pass these rules
		[Fact]
		public void SwitchingMultipliersMustBeStepsAndLoadsTenPercentApart()
		{
			ProcessorPowerManager activity = program.Form.PolicyManager;
			program.Run(delegate ()
			{
				Assert.True(activity.ContainsBothLevels(6, 20));
				Assert.True(activity.ContainsBothLevels(8, 10));
				Assert.False(activity.ContainsBothLevels(10, 8));
				Assert.False(activity.ContainsBothLevels(8, 8));
				// 7 fails where 6 and 8 pass, because it is not one of the multiplier steps.
				Assert.False(activity.ContainsBothLevels(7, 20));
				Assert.True(activity.IsValidRange(40, 80));
				Assert.True(activity.IsValidRange(90, 100));
				Assert.False(activity.IsValidRange(75, 80));
				Assert.False(activity.IsValidRange(0, 101));
			});
		}
	}
}
