/*
 * Classes mapped by XmlSerializer from quest XML: the QuestData root holds CGQuest entries, each
 * with QuestRoundData, whose saga rounds are QuestSagaRoundData. RoundData is the runtime tally
 * for a round. It wraps one QuestRoundData given through SetRoudData and reads the current saga
 * round's targets by StageManager.pCurrentSagaRound. Scenario score records added during play are
 * summed and checked against those targets by IsRoundCompleted and GetLevelProgression.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

[XmlRoot("QuestData")]
public class QuestData
{
	[XmlElement("Quest")] 
	public List<CGQuest> _CGQuest;
}

public class RoundBasedEnergy
{
	/// <summary>
	/// The XML element names differ from the field names, so a file must use RoundEnergyCost and
	/// ReduceOnLevelComplete.
	/// </summary>
	[XmlElement("RoundEnergyCost")]			public int 			_LivesDeduction;
	[XmlElement("ReduceOnLevelComplete")]	public bool 		_ReduceLivesOnLevelComplete;
}

public class ArrayOfBallRewards
{
	[XmlElement("CollectibleRewards")]			public List<CollectibleRewards>	    	_CollectibleRewards;	
}

[Serializable]
public class CollectibleRewards
{
	[XmlElement("BallRewardType")] 				public ItemListType	_RewardType;
	[XmlElement("BallReward")] 					public string	    _Reward;	
}

public class CGQuest
{
	[XmlElement("MatchID")]						public int							_MatchID;	
	/// <summary>
	/// XmlElement on a list means repeated elements sit directly under the quest, with no wrapping
	/// element.
	/// </summary>
	[XmlElement("ArrayOfBallRewards")]			public List<ArrayOfBallRewards>		_BallRewards;
	/// <summary>
	/// XmlArray, unlike the lists above, expects the integers wrapped inside a single BallRange
	/// element.
	/// </summary>
	[XmlArray("BallRange")]						public List<int>	 				_BallRange;
	[XmlElement("QuestRoundData")]				public List<QuestRoundData> 		_QuestRoundData;	
}

public class QuestSagaRoundData
{
	[XmlElement("QuestType")]					public Quest_Type 							_Type;
	[XmlElement("NumberOfShots")]				public int 									_NumberOfShots;
	[XmlElement("Timer")]						public float  								_Timer;
	[XmlElement("Goals")]						public int 									_Goals;
	[XmlElement("Score")]						public int 									_Score;
	[XmlElement("CollectStarsCount")] 			public int 									_CollectStarsCount;
	[XmlElement("QuestCollectData")]			public List<QuestCollectData> 				_CollectData;
	[XmlElement("BonusCollectData")]			public BonusCollectData 					_BonusData;
	[XmlElement("ShowGift")]					public bool 								_ShowGift;
	[XmlElement("GiftRewards")]					public List<CollectibleRewards> 			_GiftBoxData;
}

public class QuestRoundData
{
	[XmlElement("QuestSagaRoundData")]			public List<QuestSagaRoundData>	_SagaRound;
	[XmlElement("EnergyData")]					public RoundBasedEnergy			_EnergyData;
	/// <summary>
	/// These initializers act as defaults, since XmlSerializer leaves fields untouched when their
	/// elements are absent.
	/// </summary>
	[XmlElement("OutOfKickShots")]				public int 						_OutOfKickShots = 5;
	[XmlElement("OutOfKickTime")]				public int 						_OutOfKickTime	= 15;
	[XmlElement("OutOfKickCost")]				public int 						_OutOfKickCost	= 10;
}

[Serializable]
public class QuestCollectData
{
	[XmlElement("CollectibleType")]				public CollectibleType 				_Type;
	[XmlElement("CollectCount")] 				public int 							_CollectCount;

	/// <summary>
	/// Runtime progress, not serialized because it is private. IsRoundCompleted compares it with
	/// the _CollectCount target.
	/// </summary>
	private int mCollectCount;

	public QuestCollectData (  )
	{
		Reset ();
	}

	public void OnCollect ( int inValue = 1) 
	{
		mCollectCount += inValue;
	}

	public int GetCollectCount ()
	{
		return mCollectCount;
	}

	public void Reset ()
	{
		mCollectCount = 0;
	}
}

public class BonusCollectData
{
	[XmlElement("CollectibleType")]				public CollectibleType 				_Type;
				/// <summary>
				/// Without an XmlElement attribute, these map to elements named exactly as the
				/// fields.
				/// </summary>
				public float 							ScenarioAppearance;
				public int 								AppearanceCount;

	private int mAppearance;

	private BonusCollectData (  )
	{
		mAppearance = 0;
	}
	
	/// <summary>
	/// Random.value lies in [0,1], so ScenarioAppearance 0.3 succeeds about 30% of the time and 1
	/// always succeeds. Only successful rolls count toward the appearance tally.
	/// </summary>
	public bool Show () 
	{
		float rnd =  UnityEngine.Random.value;

		if ( rnd <= ScenarioAppearance) 
		{
			mAppearance ++;
			return true;
		}

		return false;
	}
	
	public void Reset ()
	{
		mAppearance = 0;
	}

	public bool CanShow () 
	{
		// Requires both room under AppearanceCount and the current scenario being past the first.
		return AppearanceCount > mAppearance && StageManager.matchStateData.currentScenario > 1;
	}
}

[Serializable]
public class RoundData  
{
			[HideInInspector] 			public int 						_HighScore;
	
			[HideInInspector] 			public int 						_KicksLeft; 
						public float					_TimeLeft;

						public List<ScenarioData> 		_Scenarios;

						public int 						_KicksAdded;
						public int 						_TimeAdded;

						public int 						_NumberOfAdsViewed;

						public int 						_CashCollected;
						public int 						_CoinsCollected;
						public int 						_ExtraKicksUsedCount;

						public string 					_FailReason = string.Empty;

						private int 					mCollectedStarsCount;
						private int 					mCurrentCollectedStarsCount;

	[HideInInspector] 	public List<ScenarioData> 		pScenariosData = new List<ScenarioData>();
	[HideInInspector] 	public List<ScenarioData> 		pSuccessfulScenarios = new List<ScenarioData>();
	[HideInInspector] 	public List<ScenarioData> 		pFailedScenarios = new List<ScenarioData>();

	/// <summary>
	/// Retaken scenarios. GetRoundPowerUpsUsed reports them as extra Retake power-ups.
	/// </summary>
	private List<ScenarioScoreRecord> mMulliganScenarios = new List<ScenarioScoreRecord>();
	[HideInInspector] 	public List<ScenarioScoreRecord> 	pScenarioScores = new List<ScenarioScoreRecord>();	// These records are used for highscore etc.

	private QuestRoundData mRoundData;


	#region saga Properties 
	/// <summary>
	/// Every saga property indexes the current saga round, so SetRoudData must come first and
	/// pCurrentSagaRound must be within _SagaRound, or the access throws.
	/// </summary>
	public Quest_Type		     	_Type
	{
		get { return mRoundData._SagaRound[StageManager.pCurrentSagaRound]._Type; }
	}

	public int 			_NumberOfShots
	{
		get { return mRoundData._SagaRound[StageManager.pCurrentSagaRound]._NumberOfShots; }
	}
	
	public float 		_Timer
	{
		get { return mRoundData._SagaRound[StageManager.pCurrentSagaRound]._Timer; }
	}

	public int 			_Goals
	{
		get { return mRoundData._SagaRound[StageManager.pCurrentSagaRound]._Goals; }
	}

	public int 			_Score
	{
		get { return mRoundData._SagaRound[StageManager.pCurrentSagaRound]._Score; }
	}

	public int			_TotalSagaRound
	{
		get { return mRoundData._SagaRound.Count; }
	}
	
	public int 			_CollectStarsCount
	{
		get { return mRoundData._SagaRound[StageManager.pCurrentSagaRound]._CollectStarsCount; }
	}

	public int 			pCollecedtStarsCount
	{
		get { return mCollectedStarsCount; }
		set { mCollectedStarsCount = value; }
	}

	public int 			pCurrentCollectedStarsCount
	{
		get { return mCurrentCollectedStarsCount; }
		set { mCurrentCollectedStarsCount = value; }
	}

	public int 				_OutOfKickShots {
		get { return mRoundData._OutOfKickShots; }
	}

	public int 				_OutOfKickTime {
		get { return mRoundData._OutOfKickTime; }
	}

	public int 				_OutOfKickCost {
		get { return mRoundData._OutOfKickCost; }
	}
	
	public RoundBasedEnergy _EnergyData
	{
		get { return mRoundData._EnergyData; }
	}

	public List<QuestCollectData> 		_CollectData 
	{
		get { return mRoundData._SagaRound[StageManager.pCurrentSagaRound]._CollectData; }
	}

	public BonusCollectData 		_BonusCollectData
	{
		get { return mRoundData._SagaRound[StageManager.pCurrentSagaRound]._BonusData; }
	}

	#endregion

	
	/// <summary>
	/// Keeps the reference, so later changes to the QuestRoundData show through these properties.
	/// </summary>
	public void SetRoudData ( QuestRoundData inData ) 
	{
		mRoundData = inData;
	}
	
	public void AddRoundScenario ( ScenarioScoreRecord inScenario ) {
		if(pScenarioScores == null) {
			pScenarioScores = new List<ScenarioScoreRecord>(); 
		}
	
		pScenarioScores.Add(inScenario);
	}


	/// <summary>
	/// Fills only the success and failure lists; pScenarioScores, which the totals read, is not
	/// touched.
	/// </summary>
	public void AddScenario ( ScenarioData inData , bool inGoal ) 
	{
		if ( inGoal)
		{
			pSuccessfulScenarios.Add ( inData ); 
		}
		else 
		{
			pFailedScenarios.Add ( inData ); 
		}
	}

	/// <summary>
	/// If several records share the ID, only the last one found is removed.
	/// </summary>
	public void RemoveRoundScenario ( int inScenarioID ) {

		ScenarioScoreRecord tmp = null;
		foreach ( ScenarioScoreRecord ssR in pScenarioScores ) 
		{
			if ( ssR.scenarioID == inScenarioID ) 
			{
				tmp = ssR;
			}
		}

		if ( tmp != null )
		{
			pScenarioScores.Remove(tmp); 
		}
	}
	
	/// <summary>
	/// Clears only the score and retake records; the scenario lists and star counts keep their
	/// values.
	/// </summary>
	public void Clear () {
		if(pScenarioScores != null) {
			pScenarioScores.Clear(); 
		}
		
		mMulliganScenarios.Clear();
	}

	
	/// <summary>
	/// Counts each power-up occurrence across records. Records [Retake, X] and [X] plus one retake
	/// give X=2 and Retake=2.
	/// </summary>
	public Dictionary<PowerupType, int> GetRoundPowerUpsUsed () {
		Dictionary<PowerupType, int> powerUps = new Dictionary<PowerupType, int>();
		
		if(pScenarioScores != null && pScenarioScores.Count > 0) {
			foreach(ScenarioScoreRecord s in pScenarioScores) {
				foreach(PowerupType pType in s.powerupsUsed) {
					if(powerUps.ContainsKey(pType)) {
						powerUps[pType]++;
					} else { 
						powerUps.Add(pType, 1);
					}
				}
			}
		}

		if(mMulliganScenarios != null && mMulliganScenarios.Count > 0) 
		{
			if(powerUps.ContainsKey(PowerupType.Retake)) 
				powerUps[PowerupType.Retake] += mMulliganScenarios.Count;
			else
				powerUps.Add(PowerupType.Retake, mMulliganScenarios.Count);
		}

		return powerUps; 
	}

	public void RecordRoundsMulligan ( ScenarioScoreRecord inSsr) {
		mMulliganScenarios.Add ( inSsr );
	}

	public int GetMulliganRecordCount () 
	{
		if ( mMulliganScenarios != null ) 
		{
			return mMulliganScenarios.Count;
		}

		return 0;
	}
	
	public int GetRoundGoals () 
	{
		int goals = 0;
		if ( pScenarioScores != null && pScenarioScores.Count > 0) 
		{
			foreach (ScenarioScoreRecord s in pScenarioScores) 
			{
				if ( s.Goal ) 
				{
					goals++;
				}
			}
		}
		
		return goals;
	}

	/// <summary>
	/// Null entries are skipped.
	/// </summary>
	public int GetRoundMisses () 
	{
		int _miss = 0;

		foreach ( ScenarioScoreRecord s in pScenarioScores ) 
		{
			if ( s != null && s.miss) 
			{
					_miss++;
			}
		}
		
		return _miss;
	}
	

	public int GetRoundScore () 
	{
		int _score = 0;
		
		if ( pScenarioScores != null && pScenarioScores.Count > 0) 
		{
			foreach ( ScenarioScoreRecord s in pScenarioScores ) 
			{
					_score += s.score;
			}
		}
		
		return _score;
	}

	/// <summary>
	/// A target of 0 is met trivially. Every collect entry must also reach its _CollectCount.
	/// </summary>
	public bool IsRoundCompleted ()
	{
		bool roundComplete = false;

		if ( GetRoundGoals () >= _Goals && GetRoundScore () >= _Score && pCollecedtStarsCount >= _CollectStarsCount ) 
		{
			roundComplete = true;

			List<QuestCollectData> collctData = _CollectData;

			if ( collctData != null  && collctData.Count > 0 ) 
			{
				for (int i = 0; i < collctData.Count; i++) 
				{
					if ( collctData[i].GetCollectCount () < collctData[i]._CollectCount ) 
					{
						roundComplete = false;
					}
				}
			}
		}
		
		return roundComplete;
	}

	/// <summary>
	/// Returns 1 or 0. Each positive target must be exceeded by more than 75%, so 3 of 4 goals
	/// (exactly 0.75) gives 0. Targets of 0 are ignored, except collect entries, which are always
	/// checked.
	/// </summary>
	public int GetLevelProgression () 
	{
		int levelComplete = 1;
		float progPercent = 0;

		if ( _Goals > 0 ) 
		{
			progPercent = GetRoundGoals () / (float)_Goals;

			if ( progPercent <= 0.75f ) 
			{
				levelComplete = 0;
			}
		}

		if ( _Score > 0 ) 
		{
			progPercent = GetRoundScore () / (float)_Score;
			
			if ( progPercent <= 0.75f ) 
			{
				levelComplete = 0;
			}
		}

		if ( _CollectStarsCount > 0 ) 
		{
			progPercent = pCollecedtStarsCount / (float)_CollectStarsCount;
			
			if ( progPercent <= 0.75f ) 
			{
				levelComplete = 0;
			}
		}
		

		List<QuestCollectData> collctData = _CollectData;
		
		if ( collctData != null  && collctData.Count > 0 ) 
		{
			for (int i = 0; i < collctData.Count; i++) 
			{
				progPercent = collctData[i].GetCollectCount () / ( float ) collctData[i]._CollectCount;

				if ( progPercent <= 0.75f)
				{
					levelComplete = 0;
				}
			}
		}
		
		return levelComplete;
	}
}
