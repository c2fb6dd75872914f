/// <summary>
/// One player's result on a level leaderboard.
/// </summary>
public class LeaderboardEntryVO
{
	public string facebookId;
	public string firstName;
	public int highScore;
	public int matchID;
	public int stageID;
	public int index;
	public bool[] matchBalls;
}
