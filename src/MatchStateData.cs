using System;
using System.Collections.Generic;
using SelneRa;
using UnityEngine;

/// <summary>
/// The state of the match being played: the scenario index, the score sheet, the goal streak, the
/// blitz clock and the retake (mulligan) of the last kick. MatchLogic makes a new one on every
/// stage load. In a career match every kick is also filed in the current round of QuestManager,
/// which judges the round's objectives from it.
/// </summary>
[Serializable]
public class MatchStateData
{
	public event Action<MatchChangeType> OnChange;

	public int currentScenario;

	private MatchData.Type mType;
	private MatchScoreRecord mScoreRecord;
	private int mGoalStreak;
	private int mStreakBeforeLastShot;
	private float mTimeRemaining;
	private ScenarioScoreRecord mLastShot;
	private bool mMulliganUsed;
	private int mPowerupsFiled;

	/// <summary>
	/// The scene's serialized value before any match, with a blank score sheet: listeners may
	/// subscribe to it, a match left before it began reads it, and the first stage load replaces it.
	/// </summary>
	private MatchStateData()
	{
		mScoreRecord = new MatchScoreRecord(0, default(Stage));
	}

	public MatchStateData(int inMatchID, MatchData.Type inType)
	{
		mType = inType;
		mScoreRecord = new MatchScoreRecord(inMatchID, StageManager.currentStage);
		ResetBlitzTime();
	}

	public MatchScoreRecord matchScoreRecord
	{
		get { return mScoreRecord; }
	}

	public int goals
	{
		get { return mScoreRecord.Goals; }
	}

	public int misses
	{
		get { return mScoreRecord.Misses; }
	}

	public int goalStreak
	{
		get { return mGoalStreak; }
	}

	public float TimeRemaining
	{
		get { return mTimeRemaining; }
	}

	/// <summary>
	/// Kicks in this match: a career round's count is set by MatchLogic when the round starts (and
	/// raised by extra kicks); other matches play every scenario of their match data.
	/// </summary>
	public int ScenariosPerMatch
	{
		get
		{
			if (mType == MatchData.Type.Career && StageManager.pCurrentScenarioCount > 0)
			{
				return StageManager.pCurrentScenarioCount;
			}
			List<ScenarioData> scenarios = GetScenarios();
			return scenarios != null ? scenarios.Count : 0;
		}
	}

	/// <summary>
	/// The list StageManager.GetScenarioData reads by currentScenario: the current round's
	/// scenarios in a career match, the match's own scenarios otherwise.
	/// </summary>
	public List<ScenarioData> GetScenarios()
	{
		MatchData match = StageManager.GetMatch(mType);
		if (match == null)
		{
			return null;
		}
		if (mType == MatchData.Type.Career && match._QuestData != null && match._QuestData._RoundData != null
			&& match._QuestData._RoundData.Count > StageManager.pCurrentRound)
		{
			return match._QuestData._RoundData[StageManager.pCurrentRound].pScenariosData;
		}
		return match.scenarios;
	}

	/// <summary>
	/// A goal in zone inScoreRangeIdx (0 none, 1 inner, 2 mid, 3 outer) scores the zone's points
	/// times the multiplier, plus a one-off bonus from a collected item.
	/// </summary>
	public void GoalKickResult(float inMultiplier, Vector2 inPosition, GestureResult? inGesture, int inScoreRangeIdx, int inScoreBonus = 0)
	{
		int zoneScore = ScenarioScoreRecord._InnerGoalScore;
		if (inScoreRangeIdx == 2)
		{
			zoneScore = ScenarioScoreRecord._MidGoalScore;
		}
		else if (inScoreRangeIdx >= 3)
		{
			zoneScore = ScenarioScoreRecord._OuterGoalScore;
		}
		RecordShot(true, Mathf.RoundToInt(zoneScore * inMultiplier) + inScoreBonus);
	}

	public void MissedKickResult(GestureResult? inGesture)
	{
		RecordShot(false, 0);
	}

	public int GetLastShotScore()
	{
		return mLastShot != null ? mLastShot.score : 0;
	}

	/// <summary>
	/// Counts the clock down; true once it has run out.
	/// </summary>
	public bool DeductBlitzTime(float inSeconds)
	{
		mTimeRemaining = Mathf.Max(0f, mTimeRemaining - inSeconds);
		return mTimeRemaining <= 0f;
	}

	public void ResetBlitzTime()
	{
		mTimeRemaining = GameDataConfig.GetFloat("BlitzTime", 60f);
	}

	/// <summary>
	/// A new kick may be retaken once.
	/// </summary>
	public void ResetMulligan()
	{
		mMulliganUsed = false;
	}

	public bool CanMulligan(bool inKicked)
	{
		return inKicked && !mMulliganUsed;
	}

	/// <summary>
	/// Retakes the current kick: when its result was already recorded, the record is dropped (with
	/// its points and its place in the streak), and the round files the retake.
	/// </summary>
	public void DoMulligan(bool inKicked, bool inGoalMissHappened)
	{
		mMulliganUsed = true;
		ScenarioScoreRecord retaken = new ScenarioScoreRecord();
		retaken.scenarioID = currentScenario;
		if (inGoalMissHappened && mLastShot != null && mLastShot.scenarioID == currentScenario)
		{
			retaken = mLastShot;
			mScoreRecord.scenarioScores.Remove(mLastShot);
			mGoalStreak = mStreakBeforeLastShot;
			mLastShot = null;
		}

		RoundData round = GetCareerRound();
		if (round != null)
		{
			if (retaken.Goal || retaken.miss)
			{
				round.RemoveRoundScenario(retaken.scenarioID);
				ScenarioData scenario = StageManager.Instance.GetScenarioData();
				(retaken.Goal ? round.pSuccessfulScenarios : round.pFailedScenarios).Remove(scenario);
			}
			round.RecordRoundsMulligan(retaken);
		}

		if (OnChange != null)
		{
			OnChange(MatchChangeType.Mulligan);
		}
	}

	/// <summary>
	/// Play goes on with extra kicks or time: the kick before the break can no longer be retaken,
	/// and the next kick may be.
	/// </summary>
	public void UndoMulligan()
	{
		mLastShot = null;
		mMulliganUsed = false;
	}

	private void RecordShot(bool inGoal, int inScore)
	{
		ScenarioScoreRecord record = new ScenarioScoreRecord();
		record.scenarioID = currentScenario;
		record.Goal = inGoal;
		record.miss = !inGoal;
		record.score = inScore;
		// Boosters used since the previous kick belong to this one.
		for (int i = mPowerupsFiled; i < mScoreRecord.powerupsUsed.Count; i++)
		{
			record.powerupsUsed.Add(mScoreRecord.powerupsUsed[i]);
		}
		mPowerupsFiled = mScoreRecord.powerupsUsed.Count;

		mStreakBeforeLastShot = mGoalStreak;
		mGoalStreak = inGoal ? mGoalStreak + 1 : 0;
		mScoreRecord.scenarioScores.Add(record);
		mLastShot = record;

		RoundData round = GetCareerRound();
		if (round != null)
		{
			round.AddRoundScenario(record);
			ScenarioData scenario = StageManager.Instance.GetScenarioData();
			if (scenario != null)
			{
				round.AddScenario(scenario, inGoal);
			}
			if (inGoal)
			{
				QuestManager.Instance.QuestEventOneHitScore(inScore);
			}
			else
			{
				QuestManager.Instance.QuestEventMiss();
			}
		}

		if (OnChange != null)
		{
			OnChange(MatchChangeType.None);
		}
	}

	private RoundData GetCareerRound()
	{
		if (mType != MatchData.Type.Career || QuestManager.Instance == null)
		{
			return null;
		}
		return QuestManager.Instance.GetRoundData();
	}
}
