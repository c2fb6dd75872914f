using System.Collections.Generic;

/// <summary>
/// The result of one kick: the scenario it was taken in, whether it scored, the points and the
/// boosters used for it. A goal is worth the score of the goal zone it went in, times the combo.
/// </summary>
[System.Serializable]
public class ScenarioScoreRecord
{
	public const int _InnerGoalScore = 10;
	public const int _MidGoalScore = 20;
	public const int _OuterGoalScore = 30;

	public int scenarioID;
	public int score;
	public bool Goal;
	public bool miss;
	public List<PowerupType> powerupsUsed = new List<PowerupType>();
}
