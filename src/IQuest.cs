using System;
using System.Collections.Generic;

/// <summary>
/// The objective of the round being played, made by QuestManager from the round's RoundData. It
/// keeps the goals, score and stars reported so far and counts the collected objective items in the
/// round data, so RoundData.IsRoundCompleted sees them. QuestShoot limits the round by kicks,
/// QuestTimer by a clock.
/// </summary>
public abstract class IQuest
{
	protected RoundData mRoundData;
	protected int mGoals;
	protected int mScore;
	protected int mStars;

	public RoundData GetRoundData()
	{
		return mRoundData;
	}

	/// <summary>
	/// Starts the quest on a round: the round's stars and collected items start again from zero.
	/// </summary>
	public virtual void OnAccepted(RoundData inData)
	{
		mRoundData = inData;
		mGoals = 0;
		mScore = 0;
		mStars = 0;
		if (mRoundData == null)
		{
			return;
		}

		mRoundData.pCollecedtStarsCount = 0;
		mRoundData.pCurrentCollectedStarsCount = 0;
		List<QuestCollectData> collectData = mRoundData._CollectData;
		if (collectData != null)
		{
			foreach (QuestCollectData data in collectData)
			{
				data.Reset();
			}
		}
	}

	/// <summary>
	/// Runs every frame while the player may swipe.
	/// </summary>
	public virtual void OnUpdate()
	{
	}

	/// <summary>
	/// Totals of the round so far: goals, score and stars.
	/// </summary>
	public void OnUpdateStatus(int inGoals, int inScore, int inStars)
	{
		mGoals = inGoals;
		mScore = inScore;
		mStars = inStars;
		if (mRoundData != null && inScore > mRoundData._HighScore)
		{
			mRoundData._HighScore = inScore;
		}
	}

	public void OnUpdateStatus(object[] inStatus)
	{
		int goals = inStatus != null && inStatus.Length > 0 ? Convert.ToInt32(inStatus[0]) : 0;
		int score = inStatus != null && inStatus.Length > 1 ? Convert.ToInt32(inStatus[1]) : 0;
		int stars = inStatus != null && inStatus.Length > 2 ? Convert.ToInt32(inStatus[2]) : 0;
		OnUpdateStatus(goals, score, stars);
	}

	/// <summary>
	/// True when the last reported totals reach every target of the round, collected items
	/// included.
	/// </summary>
	public bool GetStatus()
	{
		if (mRoundData == null)
		{
			return true;
		}

		if (mGoals < mRoundData._Goals || mScore < mRoundData._Score || mStars < mRoundData._CollectStarsCount)
		{
			return false;
		}

		List<QuestCollectData> collectData = mRoundData._CollectData;
		if (collectData != null)
		{
			foreach (QuestCollectData data in collectData)
			{
				if (data.GetCollectCount() < data._CollectCount)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// The stars of one shot (0 for a miss). They are kept apart as the current shot's stars so a
	/// retake can take them back.
	/// </summary>
	public void OnStarsCollect(int inStars)
	{
		if (mRoundData == null)
		{
			return;
		}

		mRoundData.pCurrentCollectedStarsCount = inStars;
		mRoundData.pCollecedtStarsCount += inStars;
	}

	public int GetStarsCollectedCount()
	{
		return mRoundData != null ? mRoundData.pCollecedtStarsCount : 0;
	}

	/// <summary>
	/// Counts an objective item; a negative count takes a pickup back.
	/// </summary>
	public void OnItemCollect(CollectibleType inType, int inCount)
	{
		if (mRoundData == null || mRoundData._CollectData == null)
		{
			return;
		}

		QuestCollectData data = mRoundData._CollectData.Find(p => p._Type == inType);
		if (data != null)
		{
			data.OnCollect(inCount);
		}
	}

	/// <summary>
	/// A retake replays the last shot, so its stars no longer count.
	/// </summary>
	public virtual void OnMulliganDone()
	{
		if (mRoundData == null)
		{
			return;
		}

		mRoundData.pCollecedtStarsCount -= mRoundData.pCurrentCollectedStarsCount;
		if (mRoundData.pCollecedtStarsCount < 0)
		{
			mRoundData.pCollecedtStarsCount = 0;
		}
		mRoundData.pCurrentCollectedStarsCount = 0;
	}

	/// <summary>
	/// Seconds picked up or given back; only a timed quest uses them.
	/// </summary>
	public virtual void OnTimerCollected(int inValue, bool inCollected, bool inWarning)
	{
	}

	/// <summary>
	/// Ends the quest. The round data keeps its results, which round-based levels check at the end.
	/// </summary>
	public virtual void Clear()
	{
		mGoals = 0;
		mScore = 0;
		mStars = 0;
	}
}
