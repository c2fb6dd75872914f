/// <summary>
/// Index of the challenge achievement category in the CGGooglePlayAchievements data.
/// </summary>
public static class GoogleID
{
	public const int ChallengeAFriend = 13;
}
