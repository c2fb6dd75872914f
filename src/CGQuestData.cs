using System;
using System.Collections.Generic;

/// <summary>
/// The quest part of a career match (MatchData._QuestData): one RoundData per round, and the score
/// thresholds that win the match balls. QuestManager fills the rounds and the ball range from
/// quest_data.xml when mainscene is ready.
/// </summary>
[Serializable]
public class CGQuestData
{
	public List<RoundData> _RoundData = new List<RoundData>();
	public List<int> _BallsScoreRange = new List<int>();

	public void SetXMLQuestData(CGQuest inQuest)
	{
		if (inQuest == null)
		{
			return;
		}

		if (inQuest._BallRange != null)
		{
			_BallsScoreRange = new List<int>(inQuest._BallRange);
		}
	}

	public int GetNumberOfRounds()
	{
		return _RoundData != null ? _RoundData.Count : 0;
	}

	/// <summary>
	/// The scores of every round added up.
	/// </summary>
	public int GetTotalScore()
	{
		int total = 0;
		if (_RoundData != null)
		{
			foreach (RoundData round in _RoundData)
			{
				if (round != null)
				{
					total += round.GetRoundScore();
				}
			}
		}
		return total;
	}

	/// <summary>
	/// Forgets the scenario results of every round, so the match can be played again.
	/// </summary>
	public void ClearRoundScenarios()
	{
		if (_RoundData != null)
		{
			foreach (RoundData round in _RoundData)
			{
				if (round != null)
				{
					round.Clear();
				}
			}
		}
	}
}
