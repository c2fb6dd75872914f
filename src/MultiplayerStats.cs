/// <summary>
/// A multiplayer profile's stats, as shown for a bot opponent.
/// </summary>
public class MultiplayerStats
{
	public string _PlayerName;
	public string _Country;
	public int _CurrentLevel;
	public int _TotalMatchesPlayed;
	public int _TotalMatchesWon;
	public int _WinningStreak;
	public int _Crowns;
}
