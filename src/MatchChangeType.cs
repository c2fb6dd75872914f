/// <summary>
/// Ways a running match can be changed by the player.
/// </summary>
public enum MatchChangeType
{
	None = 0,
	Mulligan
}
