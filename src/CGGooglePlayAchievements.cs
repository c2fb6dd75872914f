/// <summary>
/// Indexes of the challenge achievement categories in the CGGooglePlayAchievements data, as
/// CGGooglePlayAchievementManager.IncrementAchievement takes them.
/// </summary>
public static class CGGooglePlayAchievements
{
	public static class Type
	{
		public const int PlayChallengeMatch = 16;
		public const int PlayChallengeResponscibly = 17;
	}
}
