/// <summary>
/// Older names of match types, kept as constants of MatchData.Type: a single match and the world
/// tour are career matches, a practice match is the first-time tutorial match.
/// </summary>
public static class MatchType
{
	public const MatchData.Type Single = MatchData.Type.Career;
	public const MatchData.Type WORLD_TOUR = MatchData.Type.Career;
	public const MatchData.Type Practice = MatchData.Type.FTUE;
}
