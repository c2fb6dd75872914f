using System.Collections.Generic;

/// <summary>
/// A blitz run: the stage it is played on and the scenarios in play order.
/// </summary>
[System.Serializable]
public class RandomBlitz
{
	public int stage;
	public List<RandomScenarioData> randomScenarios = new List<RandomScenarioData>();
}
