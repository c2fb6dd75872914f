using System.Collections.Generic;

/// <summary>
/// The score sheet of one match (or one career round): every kick's record and every booster used.
/// Score, goals and misses are summed from the kick records, so a retake that drops a record takes
/// its points away too.
/// </summary>
[System.Serializable]
public class MatchScoreRecord
{
	public int matchID;
	public Stage stage;
	public List<PowerupType> powerupsUsed = new List<PowerupType>();
	public List<ScenarioScoreRecord> scenarioScores = new List<ScenarioScoreRecord>();

	public MatchScoreRecord(int inMatchID, Stage inStage)
	{
		matchID = inMatchID;
		stage = inStage;
	}

	public int StageInt
	{
		get { return (int)stage; }
	}

	public int Score
	{
		get
		{
			int total = 0;
			foreach (ScenarioScoreRecord record in scenarioScores)
			{
				total += record.score;
			}
			return total;
		}
	}

	public int Goals
	{
		get { return scenarioScores.FindAll(r => r.Goal).Count; }
	}

	public int Misses
	{
		get { return scenarioScores.FindAll(r => r.miss).Count; }
	}

	/// <summary>
	/// How many times each booster was used in the match.
	/// </summary>
	public Dictionary<PowerupType, int> UsedPowerupCount
	{
		get
		{
			Dictionary<PowerupType, int> counts = new Dictionary<PowerupType, int>();
			foreach (PowerupType type in powerupsUsed)
			{
				int count;
				counts.TryGetValue(type, out count);
				counts[type] = count + 1;
			}
			return counts;
		}
	}
}
