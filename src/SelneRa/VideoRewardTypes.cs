namespace SelneRa
{
	/// <summary>
	/// Rewards a watched video ad can give (ads_data.xml RewardType).
	/// </summary>
	public enum VideoRewardTypes
	{
		Energy = 0,
		Coins,
		Coin = Coins,
		Cash,
		Gold,
		ExtraKick,
		ExtraTime,
		Shot,
		Time,
		FreeBooster,
		FreeKick,
		DoubleReward
	}
}
