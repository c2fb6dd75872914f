/// <summary>
/// The versus manager (1v1 and 1v3, and the base of the friends' matches): a one-stage
/// tournament whose only match is the final. Joining an arena shows the pre-match screen, which
/// lists the players as they come in.
/// </summary>
public class OneVsOneMatchManager : KOTournamentManager
{
	public override void JoinTournament(CGMatchArenaSettings.CGMatchAreana settings)
	{
		base.JoinTournament(settings);
		UiOneVsOnePreMatch.ShowPreMatch(settings);
	}
}
