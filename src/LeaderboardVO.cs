using System.Collections.Generic;

/// <summary>
/// One level's leaderboard built from friends' results (LeaderboardManager), best score first.
/// </summary>
public class LeaderboardVO
{
	public List<LeaderboardEntryVO> leaders;
}
