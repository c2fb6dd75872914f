/// <summary>
/// Knockout stages, numbered so that one less is the next stage (QuarterFinal - 1 = SemiFinal).
/// </summary>
public enum TournamentStages
{
	None = 0,
	Final = 1,
	SemiFinal = 2,
	QuarterFinal = 3,
}
