namespace Supporting
{
	/// <summary>
	/// Starting values of the interface's animation timers: -1 means not running.
	/// </summary>
	public static class Prefs
	{
		public const float moveCrownTime = -1f;
		public const float rewardDefaultProposalPrizeTime = -1f;
		public const float rewardDefaultStepTime = -1f;
	}
}
