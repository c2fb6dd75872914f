namespace SelneRa
{
	/// <summary>
	/// Places in the game where an interstitial ad may be shown (ads_data.xml PlacementType).
	/// </summary>
	public enum AdsPlacementType
	{
		LevelCompleted = 0,
		MultiplayerMatchEnd,
		ClashExit,
		ChallengeFriends
	}
}
