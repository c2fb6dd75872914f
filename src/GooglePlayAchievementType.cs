/// <summary>
/// Indexes of the booster achievement categories in the CGGooglePlayAchievements data
/// (GPGSIds takes 0-3).
/// </summary>
public static class GooglePlayAchievementType
{
	public const int BOOSTER_7 = 4;
	public const int BOOSTER_8 = 5;
	public const int BOOSTER_9 = 6;
	public const int BOOSTER_10 = 7;
}
