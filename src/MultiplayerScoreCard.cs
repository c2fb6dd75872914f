/// <summary>
/// A player's running score in a multiplayer match, updated shot by shot.
/// </summary>
public class MultiplayerScoreCard
{
	public int _Score;
	public int _CurrentShotScore;
	public int _AttemptedShots;
	public int _GoalsScored;
	public int _Streak;
	public int _MaxComboAchieved;
}
