namespace SelneRa
{
	/// <summary>
	/// Kinds of ads an iAds provider is asked about, one per Show call of iAds.
	/// </summary>
	public enum AdType
	{
		Banner = 0,
		Interstitial,
		Video,
		RewardVideo,
		Offerwall
	}
}
