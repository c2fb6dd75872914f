/// <summary>
/// Gamification ids the game reports progress on.
/// </summary>
public static class CGGaimificationFactory
{
	/// <summary>
	/// Indexes of achievement categories in the CGGooglePlayAchievements data, as
	/// CGGooglePlayAchievementManager.IncrementAchievement takes them (after GPGSIds and the other id classes: 0 to 13).
	/// </summary>
	public static class Type
	{
		public const int UnlockRareBallCard = 14;
		public const int UnlockPremiumBallCard = 15;
	}
}
