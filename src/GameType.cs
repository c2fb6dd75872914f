/// <summary>
/// Multiplayer game modes; the names are used as keys in the bag and medal data files.
/// </summary>
public enum GameType
{
	OneVsOne = 0,
	OneVsThree,
	OneRound,
	TwoRounds,
	ThreeRounds,
	KoTournament,
	WithFriends
}
