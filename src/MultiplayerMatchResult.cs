/// <summary>
/// The outcome of a multiplayer match, as shown in the match results header.
/// </summary>
public enum MultiplayerMatchResult
{
	Tie,
}
