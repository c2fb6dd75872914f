/// <summary>
/// Which knockout stage a number of players starts at: one match's worth of players plays the
/// final, each time as many again add a stage before it.
/// </summary>
public static class PlayersCountInStages
{
	public static TournamentStages FindTournamentStage(int playersCount, int playersPerMatch)
	{
		TournamentStages stage = TournamentStages.Final;
		if (playersPerMatch < 2)
		{
			return stage;
		}
		for (int players = playersCount; players > playersPerMatch && stage < TournamentStages.QuarterFinal; players /= playersPerMatch)
		{
			stage++;
		}
		return stage;
	}
}
