/// <summary>
/// Indexes of the career progress achievement categories in the CGGooglePlayAchievements data.
/// </summary>
public static class GooglePlayIncrementalEnum
{
	public const int Perfectionist = 10;
	public const int BestOfTheBest = 11;
	public const int TheAppointedOne = 12;
}
