namespace SelneRa.Gameplay.Achievements
{
	/// <summary>
	/// What an achievement tier pays (CGAchievementRewards.rewardType in the server's achievement
	/// config JSON, by name or number).
	/// </summary>
	public enum AchievementRewardType
	{
		SoftCurrency = 0,
		HardCurrency,
		Energy
	}
}
