// Stand-in for the Google Play Games ids class the game generates (GPGSIds): here indexes of achievement categories in CGGooglePlayAchievements data.
public static class GPGSIds
{
	public const int achievement_big_hero = 0;
	public const int achievement_last_minute_winner = 1;
	public const int achievement_triple_vs_the_same = 2;
	public const int achievement_after_extra_time = 3;
}
