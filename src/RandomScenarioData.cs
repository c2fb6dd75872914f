/// <summary>
/// One blitz scenario: the career match it comes from and its index in that match's first round.
/// </summary>
[System.Serializable]
public class RandomScenarioData
{
	public int match;
	public int scenario;
}
