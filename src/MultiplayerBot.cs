/*
 * Simulates a multiplayer opponent. The constructor builds a random public profile, and Init
 * precomputes a timed list of shot results aimed at a random final score. OnUpdate, called each
 * frame while a match runs, plays those shots back as their times pass. Each played shot updates
 * the streak, multiplier and score card and raises OnBotScoreUpdate. Init resets the score, streak
 * and card; StartMatch and EndMatch only reset the playback clock and index.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerBot
{
	// Events
	public System.Action<MultiplayerScoreCard> OnBotScoreUpdate;

	// Constants variables
	public int _MaxMultiplierAllowed;
	public IntRange _TargetScoreRange;
	
	// Non-Constant variables
	private MultiplayerBotProfileData   mBotProfileData;
	private MultiplayerStats            mBotPlayerStats;
	private List<BotScoringShot>        mScoringSequence = new List<BotScoringShot>();
	private int[]                       mScoringValues;
	
	// Runtime variables
	private float   mBotScoreUpdateTimer;
	private bool    mIsMatchInProgress;
	private int     mCurrentShotIndex;

	private int mCurrentScore;
	private int mMultiplier;
	private int mStreak;
	private MultiplayerScoreCard    mScoreCard = new MultiplayerScoreCard();
	private IntRange				mCoinsRangeSet;

	/*
	 * Init Methods
	 */

	public MultiplayerBot(MultiplayerBotProfileData inProfileData, string[] inSupportedCountiesIcon, IntRange inBotCoinsRange)
	{
		// Shot outcome table in the order miss, inner, mid and outer goal; PrepareScoreSequence
		// draws from this table.
		mScoringValues = new int[]{0, ScenarioScoreRecord._InnerGoalScore, ScenarioScoreRecord._MidGoalScore, ScenarioScoreRecord._OuterGoalScore};
		mCoinsRangeSet = inBotCoinsRange;
		mBotProfileData = inProfileData;
		GenerateBotProfile(inProfileData, inSupportedCountiesIcon, mCoinsRangeSet);
	}

	public MultiplayerStats   pBotProfile
	{
		get
		{
			return  mBotPlayerStats;
		}
	}

	/*
	 * Data operating method
	 */

	public void StartMatch(int inBetAmount)
	{
		mIsMatchInProgress = true;
		mBotScoreUpdateTimer = 0;
		mCurrentShotIndex = 0;
	}
		
	public void EndMatch(MultiplayerMatchResult inMatchResult, int inPlayerReward)
	{
		mIsMatchInProgress = false;
		mBotScoreUpdateTimer = 0;
		mCurrentShotIndex = 0;
	}

	public void OnUpdate()
	{
		// At most one shot plays per frame. _ScoreTime values are absolute times from match start,
		// so the accumulated timer is compared with them directly.
		if(mIsMatchInProgress && mCurrentShotIndex < mScoringSequence.Count)
		{
			mBotScoreUpdateTimer += Time.deltaTime;
			if(mBotScoreUpdateTimer > mScoringSequence[mCurrentShotIndex]._ScoreTime)
			{
				OnBotShot(mScoringSequence[mCurrentShotIndex]._Score);
				++mCurrentShotIndex;
			}
		}
	}

	public void Init()
	{
		PrepareScoreSequence();

		mCurrentScore   =   0;
		mStreak         =   0;
		mMultiplier     =   0;
		mCurrentShotIndex = 0;

		mScoreCard      =  new MultiplayerScoreCard();
	}

	public void UpdateBotprofile(MultiplayerBotProfileData inProfiledata)
	{
		mBotProfileData = inProfiledata;
	}

	/*
	 * Private Methods
	 */
	
	void PrepareScoreSequence()
	{
		mScoringSequence = new List<BotScoringShot>();
		int lTotalShots;
		int lFinalScore;
		int lAverageContributionPerShot;

		// Integer Random.Range excludes _Max, so a shots range of 10 to 15 gives 10 to 14 shots.
		// _ShotsRange._Min must be at least 1 for the average division below.
		lTotalShots = Random.Range(mBotProfileData._ShotsRange._Min, mBotProfileData._ShotsRange._Max);
		lFinalScore = Random.Range(mBotProfileData._ScoreRange._Min, mBotProfileData._ScoreRange._Max);
		// Rounds to the nearest ten. Example: 347 becomes 350, and with 10 shots the per-shot
		// target average is 35.
		lFinalScore = (int)System.Math.Round((float)lFinalScore/10.0f)*10;
		lAverageContributionPerShot = lFinalScore / lTotalShots;

		List<int> lScoringValues = new List<int>(mScoringValues);
		int lShotsCounter = 0;
		// Starts at one and becomes 2 after a long streak, returning to one after a miss.
		int lMultiplier = 1;
		int lCurrentScore = 0;
		List<int> lShotSequence = new List<int>();
		int lTotalAttempts = 0;
		do
		{
			// Runs exactly lTotalShots draws, and at least one, because lTotalAttempts counts
			// every draw, misses included.
			int lRandomIndex = Random.Range(0, lScoringValues.Count);
			int lScoredValue = lScoringValues[lRandomIndex];
			lTotalAttempts++;
			if(lScoredValue > 0)
			{
				++lShotsCounter;
				if(lShotsCounter > _MaxMultiplierAllowed)
					lMultiplier = 2;
				else
					lMultiplier = 1;

				lCurrentScore += lScoredValue * lMultiplier;
			}
			else
			{
				lShotsCounter = 0;
				lMultiplier = 1;
			}

			lShotSequence.Add(lScoredValue);

			// Steers toward the target average. When behind, the next draw is limited to values
			// whose multiplied score beats the running average, or the highest value if none does.
			// Otherwise it is limited to values below the average, or the lowest value (the miss)
			// if none is.
			int lCurrentContribution = lCurrentScore / lShotSequence.Count;
			if(lCurrentContribution < lAverageContributionPerShot)
			{
				lScoringValues = new List<int>();
				int lMaxScoreValue = 0;
				for (int i = 0; i < mScoringValues.Length; i++) 
				{
					int lScoringValue = mScoringValues[i];
					if(lScoringValue > lMaxScoreValue)
						lMaxScoreValue = lScoringValue;
					if(lScoringValue * lMultiplier > lCurrentContribution)
						lScoringValues.Add(lScoringValue);
				}

				if(lScoringValues.Count == 0)
					lScoringValues.Add(lMaxScoreValue);
			}
			else
			{
				lScoringValues = new List<int>();
				int lMinScoreValue = int.MaxValue;
				for(int i = 0; i < mScoringValues.Length; i++)
				{
					int lScoringValue = mScoringValues[i];
					if(lScoringValue < lMinScoreValue)
						lMinScoreValue = lScoringValue;

					if(lScoringValue * lMultiplier < lCurrentContribution)
						lScoringValues.Add(mScoringValues[i]);
				}

				if(lScoringValues.Count == 0)
					lScoringValues.Add(lMinScoreValue);
			}
		}while(lTotalAttempts < lTotalShots);

		float lScoreTime = 0;
		for (int i = 0; i < lShotSequence.Count; i++) 
		{
			// Each shot's time is the previous shot's time plus a random gap within
			// _KickTimeRange. Example: with a 2 to 4 range, the first shot lands at 2 to 4 s and
			// the second 2 to 4 s after that.
			lScoreTime = Random.Range(mBotProfileData._KickTimeRange._Min + lScoreTime, mBotProfileData._KickTimeRange._Max + lScoreTime);
			mScoringSequence.Add(new BotScoringShot(lShotSequence[i], lScoreTime));
		}
	}

	void OnBotShot(int inScore)
	{
		if (inScore > 0)
		{
			mStreak++;
			// The multiplier doubles only once the streak exceeds _MaxMultiplierAllowed, matching
			// the rule used when the sequence was built.
			if(mStreak > _MaxMultiplierAllowed)
			{
				mMultiplier = 2;
			}
			else
			{
				mMultiplier = 1;
			}
			if(mMultiplier > mScoreCard._MaxComboAchieved)
				mScoreCard._MaxComboAchieved = mMultiplier;

			mScoreCard._GoalsScored++;
		}
		else
		{
			mStreak = 0;
		}
		
		mScoreCard._CurrentShotScore = inScore * mMultiplier;
		mScoreCard._AttemptedShots++;
		mCurrentScore += mScoreCard._CurrentShotScore;
		mScoreCard._Score = mCurrentScore;
		mScoreCard._Streak = mStreak;
	
		if(OnBotScoreUpdate != null)
			OnBotScoreUpdate(mScoreCard);
	}
	
	void GenerateBotProfile(MultiplayerBotProfileData inProfileData, string[] inSupportedCountiesIcon, IntRange inBotsRange)
	{
		mBotPlayerStats = new MultiplayerStats();
		mBotPlayerStats._PlayerName = Utilities.GetGuestName();
		
		if (inSupportedCountiesIcon.Length > 0)
		{
			int lRandomIndex = Random.Range(0, inSupportedCountiesIcon.Length);
			mBotPlayerStats._Country = inSupportedCountiesIcon[lRandomIndex];
		}
		
		mBotPlayerStats._CurrentLevel = Random.Range(inProfileData._LevelPlayedRange._Min, inProfileData._LevelPlayedRange._Max);
		mBotPlayerStats._TotalMatchesPlayed = Random.Range(inProfileData._MatchesPlayedRange._Min, inProfileData._MatchesPlayedRange._Max);
		int lWinPercentage = Random.Range(inProfileData._WinPercentageRange._Min, inProfileData._WinPercentageRange._Max);
		// Integer arithmetic truncates. Example: 40 percent of 25 matches gives 1000 / 100 = 10
		// wins.
		mBotPlayerStats._TotalMatchesWon = (lWinPercentage * mBotPlayerStats._TotalMatchesPlayed) / 100;
		mBotPlayerStats._WinningStreak = Random.Range(inProfileData._WinningStreakRange._Min, inProfileData._WinningStreakRange._Max);
		
		mBotPlayerStats._Crowns = Random.Range(inBotsRange._Min, inBotsRange._Max);
		
		// Rounds crowns down to a multiple of 5; for example, 23 becomes 20.
		int mod = mBotPlayerStats._Crowns % 5;
		mBotPlayerStats._Crowns -= mod;
	}
	
	/// <summary>
	/// One precomputed shot: its base score and its absolute play time in seconds.
	/// </summary>
	public class BotScoringShot
	{
		public	int     _Score;
		public	float   _ScoreTime;
		
		public BotScoringShot(int inScore, float inScoreTime)
		{
			_Score = inScore;
			_ScoreTime = inScoreTime;
		}
	}
}
