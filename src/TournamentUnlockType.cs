/// <summary>
/// How a tournament unlocks: by total medals, or by the player's league (pUnlockValue is then an index into the league names).
/// </summary>
public enum TournamentUnlockType
{
	MEDALS,
	LEAGUE
}
