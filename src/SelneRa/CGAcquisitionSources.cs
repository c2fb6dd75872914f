namespace SelneRa
{
	/// <summary>
	/// Where the player came from, stored as an int in PlayerPrefs "AcquisitionSource" and named in
	/// ads_data.xml (AquisitionSource) to pick the interstitial rules. Nothing in the game sets the
	/// key, so the unset value 0 is the only source.
	/// </summary>
	public enum CGAcquisitionSources
	{
		Organic = 0
	}
}
