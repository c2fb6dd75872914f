/// <summary>
/// Indexes of the gifting achievement categories in the CGGooglePlayAchievements data.
/// </summary>
public static class GooglePlayAchievements
{
	public const int EmpireOfCashSentGifts = 8;
	public const int LordOfTheFieldSendEnergyGift = 9;
}
