/// <summary>
/// Shared type names; a PLAYER match is the single-player career match.
/// </summary>
public static class CommonTypes
{
	public static class MatchType
	{
		public const MatchData.Type PLAYER = MatchData.Type.Career;
	}
}
