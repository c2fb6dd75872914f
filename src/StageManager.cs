/*
 * Holds the match lists for each stage, loaded from numbered asset bundles, and the stage unlock
 * database parsed from XML; IsReady turns true only once both have arrived. Static accessors
 * forward the current mode, stage, match, round and match type to the single Instance set in
 * Awake, so they all need Awake to have run first. Earned balls and high scores are read from
 * PlayerIOManager's stage data, a flat array with one record per match in stage order, so a
 * stage's records start at the running match total of the stages before it. Unlocked gates are
 * saved as JSON in UserData.
 */
using UnityEngine;
using SelneRa;
using System.Collections.Generic;

public class StageManager : WaitList
{
		/// <summary>
		/// Keyed by zero-based stage index, taken from the user data passed in Awake; each list is
		/// sorted by match id. The dictionary is created on the first successful stage load.
		/// </summary>
		public Dictionary<int, List<MatchData>> mMatches; // Stage wise match data

		public MatchStateData _matchStateData;
		
		/// <summary>
		/// The '#' is replaced with the one-based stage number, so stage index 0 loads
		/// "stage1.unity3d".
		/// </summary>
		public string _StageAssetBundles = "stage#.unity3d";
		/// <summary>
		/// Sets both how many bundles Awake requests and how many successful loads IsReady waits
		/// for.
		/// </summary>
		public int _NumStages = 4;

		// Climax scenario data given in each stage
		public List<ScenarioData> _ClimaxScenarioData;
		
		public bool[] oldMatchBalls;
		/// <summary>
		/// Only bytes equal to 1 count as earned in CurrentMatchBalls; any other value counts as
		/// not earned.
		/// </summary>
		public byte[] newMatchBalls;
		
		public List<PostBlitzUserData> postBlitzUserData;
		public BlitzData blitzData;
		
		private bool _unlockAllMatches;
		/// <summary>
		/// Counts the true entries in the snapshot that UpdateOldMatchBalls fills.
		/// </summary>
		public static int OldMatchBalls {
			get {
				int boolCount=0;
				foreach(var curBalls in Instance.oldMatchBalls)
				{
					if(curBalls)
					{
						boolCount+=1;
					}
				}
				return boolCount;
			}
		}
		
		/// <summary>
		/// Example: {1, 0, 2} counts as 1.
		/// </summary>
		public static int CurrentMatchBalls {
			get {
				int boolCount=0;
				foreach(var curBalls in Instance.newMatchBalls)
				{
					if(curBalls==1)
						boolCount+=1;
				}
				return boolCount;
			}
		}
		
		public static MatchStateData matchStateData {
			get{
				return Instance._matchStateData;
			}
			set{
				Instance._matchStateData = value;
			}
		}

    public static Stage currentStage
		{
			get { return Instance._currentStage; }
			set { Instance._currentStage = value; }
		}

		public static Mode pCurrentMode {
			get { return Instance.mCurrentMode; }
			// Private so that changes go through SetMode; each change is logged.
			private set { Instance.mCurrentMode = value; 
				CGDebug.Log (string.Format("Mode set to {0}", Instance.mCurrentMode), CGDebug.Mask.Gameplay);}
		}

		static int mCurrentScenarioCount;

		public static int currentMatch
		{
			get { return Instance._currentMatch; }
			set { Instance._currentMatch = value; }
		}

		public static int pCurrentScenarioCount
		{
			get { return mCurrentScenarioCount; }
			set { mCurrentScenarioCount = value; }
		}

		/// <summary>
		/// Assigning a round also resets the scenario count to zero, even when the round number is
		/// unchanged.
		/// </summary>
		public static int pCurrentRound {
			get {return Instance.mCurrentRound;}
			set {		Instance.mCurrentRound = value;
						mCurrentScenarioCount = 0; // reset scenarios only on a round finish.
			}
		}

		public static int pCurrentSagaRound{
			get { return Instance.mCurrentSagaRound; }
			set { Instance.mCurrentSagaRound = value; }
		}

		public static bool shouldIntroduceStage {
			get { return Instance._shouldIntroduceStage; }
			set { Instance._shouldIntroduceStage = value; }
		}

		/// <summary>
		/// Awake overwrites this with each new instance; nothing checks for a second one.
		/// </summary>
		public static StageManager Instance = null;
		public static bool pReduceEnergyForRound;

		private void Awake()
		{
		Instance = this;
				// Each request passes its zero-based index as user data, and OnStageLoaded uses it
				// as the dictionary key.
				for(int i=0;i < _NumStages; i++)
				{
					string path = _StageAssetBundles.Replace("#", (i+1).ToString());
					ResourceManager.Load( path, OnStageLoaded, ResourceManager.ResourceType.AssetBundle, i );
				}
				ResourceManager.Load("stage_unlock_data.xml", StageUnlockDataLoaded, ResourceManager.ResourceType.Text);
			// Created here so that LoadSavedGates can clear it.
			unlockedStageGates = new List<string>();
		}

		public static void OnFacebookLogin()
		{
		CurrentStageMatchInfo= PlayerIOManager.Database.GetStageData();
		}
		
		/// <summary>
		/// A parse failure requests the same file again with this same callback; an ERROR event
		/// only logs, leaving database null and IsReady false.
		/// </summary>
		private void StageUnlockDataLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserdata)
		{
			switch(inEvent)
			{
				
			case ResourceEvent.COMPLETE:				
				try
				{
          database = (StageDatabase)Utilities.DeserializeFromXml<StageDatabase>((string)inObject, inURL);
				}catch(System.Exception e)
				{
					CGDebug.LogError("Failed to load : " + inURL + "\n" + e.Message, CGDebug.Mask.None);
					ResourceManager.Load("stage_unlock_data.xml", StageUnlockDataLoaded, ResourceManager.ResourceType.Text);
				}
				break;

			case ResourceEvent.ERROR:		
				CGDebug.LogError("Failed to load the stageunlock data xml" + inURL, CGDebug.Mask.None);
				break;
			}
		}
		
		/// <summary>
		/// A null bundle or one with no MatchData assets adds nothing, so that stage is not counted
		/// toward IsReady.
		/// </summary>
		private void OnStageLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
		{
			if(inEvent == ResourceEvent.COMPLETE)
			{
				AssetBundle bundle = inObject as AssetBundle;
				
				List<MatchData> matches = new List<MatchData>();
				
				if(bundle != null)
				{
					matches.AddRange(bundle.LoadAllAssets<MatchData>());
				}
				
				if(matches.Count > 0)
				{
					// Sorting by id makes list position follow id order, which GetMatch(int)
					// relies on when it indexes by position.
					matches.Sort((MatchData match1, MatchData match2)=>{ return match1.id.CompareTo(match2.id); });

					if(mMatches == null)
					{
						mMatches = new Dictionary<int, List<MatchData>>();
					}
					
					int stage = (int)inUserData;
					// Dictionary.Add throws if the same stage key arrives twice.
					mMatches.Add(stage, matches);
					
					mLoadeStages ++;
					mTotalMatches += matches.Count;
					
					if(mLoadeStages >= _NumStages)
					{
						CGDebug.Log("Loaded all stages. Total Matches : " + mTotalMatches, CGDebug.Mask.None);
					}

					//Optimisation -- free unloaded asset.
					ResourceManager.ReleaseBundleData(inURL);
				}

			}
		}

		public override bool IsReady()
		{
			// Needs every requested stage to have loaded at least one match and the unlock XML to
			// have deserialized.
			return mLoadeStages >= _NumStages && database != null;
		}
		
		//Get the fictional balls he has earned. that means the balls he has earned in the game.
		public int GetBallsEarned(Stage stage)
		{
			// Counts the first three flags of every stored record; a record with null matchBalls
			// is given a new three-flag array and adds nothing.
			int boolCount=0;
			MatchInfo[] databaseMatchInfo = PlayerIOManager.Database.GetStageData ();
			foreach (MatchInfo curMatch in databaseMatchInfo)
			{
				MatchInfo matchInfo=curMatch;
				if (matchInfo.matchBalls == null) {
					matchInfo.matchBalls = new bool[3];
				}
				else{
					for (int i=0; i < 3; i++) {
						boolCount += matchInfo.matchBalls [i] ? 1 : 0;
					}
				}
			}
			return boolCount;
		}
		
		
		//Number of balls he has earned in this stage
		public int GetBallsEarnedInStage(Stage inStage)
		{
			int boolCount=0;
			if(inStage!= Stage.Street)
			{
				// Stages other than Street are counted over their own slice of records by
				// GetEarnedBallsForStage.
				boolCount = GetEarnedBallsForStage(inStage);
			}else{
				// For Street, records 0 up to the running match total through Street are counted,
				// stopping early if fewer records are stored.
				int totalMatches = GetMatchesTillStage((int)inStage);
				MatchInfo[] databaseMatchInfo = PlayerIOManager.Database.GetStageData();
				for (int i=0; i<totalMatches; i++) {
					if(databaseMatchInfo.Length > i)
					{
					MatchInfo databaseMatchInfoO = databaseMatchInfo [i];
					if (databaseMatchInfoO.matchBalls == null) {
							databaseMatchInfoO.matchBalls = new bool[3];
					} else {
						for (int j=0; j < 3; j++) {
								boolCount += databaseMatchInfoO.matchBalls [j] ? 1 : 0;
						}
					}
					}
					else break;
				}
			}
			return boolCount;
		}
		
		
		
		//Number of balls that have been earned in the given stage
		public int GetEarnedBallsForStage(Stage inStage)
		{
			int boolCount = 0;
			// Offset of this stage's first record is the match total through the previous stage.
			// Example: with stages of 20 and 25 matches, stage index 1 gives offset 20 and length
			// 25, so records 20 to 44 are read; stage index 0 passes -1, whose loop adds nothing
			// and gives offset 0.
			int matches = GetMatchesTillStage((int)inStage-1);
			int lengthOfStage = GetMatches(inStage).Length;
			MatchInfo[] databaseMatchInfo = PlayerIOManager.Database.GetStageData();

			// If no record exists past the offset, the player has none in this stage and the
			// result is 0.
			if(databaseMatchInfo.Length > matches) //Just to make sure the index does not overflow
			{
				for (int i=matches; i<(matches+lengthOfStage); i++) {
					if(databaseMatchInfo.Length > i)
					{
						MatchInfo matchInfo = databaseMatchInfo [i];
						
						if (matchInfo.matchBalls == null) {
							matchInfo.matchBalls = new bool[3];
						}
						else{
							for (int j=0; j < 3; j++) {
								boolCount += matchInfo.matchBalls [j] ? 1 : 0;
							}
						}
					}
					else break;
				}
			}
			return boolCount;
		}
		
		
		/// <summary>
		/// A stage counts as complete when the number of stored match records equals the running
		/// match total through this stage, inclusive. International is never complete.
		/// </summary>
		public bool IsStageCompleted(Stage stage)
		{
			if(stage == Stage.International){ return false;}
			int matches = GetMatchesTillStage((int)stage);
			
			MatchInfo[] databaseMatchInfo = PlayerIOManager.Database.GetStageData();
			// Equality rather than at-least: storing more records than this total returns false,
			// whereas IsStagePassed uses at-least.
			return(matches == databaseMatchInfo.Length);
			
		}
		
		public static void SetMode(Mode mode)
		{
			pCurrentMode = mode;
		}
		#region Get match stuff
		
		public static MatchData[] GetMatches()
		{

			// Career matches outside FTUE always come from Stage.Career's list, whatever
			// currentStage holds.
			if (CurrentMatchType == MatchData.Type.Career && currentStage != Stage.FTUE) {
				return GetMatches(Stage.Career);
			} else {
				return GetMatches(currentStage);
			}
		}


		public static MatchData[] GetMatches(Stage stage)
		{
			if(GetMatches((int)stage) != null)
			{
				// Returns a new array copy of the stage's list, or null when the stage key is
				// missing.
				return GetMatches((int)stage).ToArray();
			}
			return null;
		}
		
		/// <summary>
		/// Adds up match counts for stage indexes 0 through stage. Example: stages of 20 and 25
		/// with stage 1 give 45. A negative stage gives 0, 100 gives 0, and a stage without a
		/// loaded key throws.
		/// </summary>
		public static int GetMatchesTillStage(int stage)
		{
			if(stage != 100)//As we are sorting based on the stage for now counting it to be 0
			{
				List<MatchData> matches = new List<MatchData> ();
				for(int i = 0; i <= stage; i ++)
				{
					matches.AddRange(Instance.mMatches[i]);
				}
				return matches.Count;
			}
			else return 0;
		}
		
		public static List<MatchData> GetMatches(int stage)
		{
			// Concatenates stages 0 to _NumStages - 1 in order into a new list.
			if(stage == 100)//if it is 100 we will send all matches
			{
				List<MatchData> matches = new List<MatchData> ();
				for(int i = 0; i < Instance._NumStages; i ++)
				{
					matches.AddRange(Instance.mMatches[i]);
				}
				return matches;
			}
			if(Instance.mMatches.ContainsKey(stage))
				return Instance.mMatches [stage];
			CGDebug.LogError("Given key " + stage + " is not present in the dictionary", CGDebug.Mask.None);
			return null;
		}
		
		
    /// <summary>
    /// Career indexes the match list by _currentMatch; real-time and turn-based multiplayer, free
    /// kick and FTUE use the custom match data; every other type uses the blitz data.
    /// </summary>
    public static MatchData GetMatch()
    {
			if (CurrentMatchType == MatchData.Type.Career) {
				return GetMatch (Instance._currentMatch);
			} else if (CurrentMatchType == MatchData.Type.RealTimeMultiplayer || CurrentMatchType == MatchData.Type.TurnBasedMultiplayer || CurrentMatchType == MatchData.Type.FREEKICK || CurrentMatchType == MatchData.Type.FTUE) {
				return GetCustomMatchData ();
			} else {
				return GetBlitzMatchData ();
			}
    }

    public static MatchData GetMatch(int match)
    {
			if (CurrentMatchType == MatchData.Type.Career) {
				// An index outside the list throws.
				return GetMatches ()[match];
			} else if (CurrentMatchType == MatchData.Type.RealTimeMultiplayer || CurrentMatchType == MatchData.Type.TurnBasedMultiplayer || CurrentMatchType == MatchData.Type.FREEKICK || CurrentMatchType == MatchData.Type.FTUE) {
				return GetCustomMatchData ();
			} else {
				return GetBlitzMatchData ();
			}
    }

		public static MatchData GetMatch(Stage stage, int match)
		{
			if (CurrentMatchType == MatchData.Type.Career) {
				// In career mode this indexes Stage.Career's list by match.
				return GetMatches (Stage.Career)[match];
			} else if (CurrentMatchType == MatchData.Type.RealTimeMultiplayer || CurrentMatchType == MatchData.Type.TurnBasedMultiplayer || CurrentMatchType == MatchData.Type.FREEKICK || CurrentMatchType == MatchData.Type.FTUE) {
				return GetCustomMatchData ();
			} else {
				return GetBlitzMatchData ();
			}
		}

		/// <summary>
		/// Both stay null until set through the static setters below, and the clear methods return
		/// them to null.
		/// </summary>
		private MatchData blitzMatchData;
		private MatchData mCustomMatchData;
		
		public static void SetBlitzMatchData(MatchData md)
		{
			Instance.blitzMatchData = md;
		}
		public static void ClearBlitzMatchData()
		{
			Instance.blitzMatchData = null;
		}
		
		public static MatchData GetBlitzMatchData()
		{
			return Instance.blitzMatchData;
		}
		
		public static MatchData GetMatch(MatchData.Type type)
		{
		// An existing QuickPlay instance takes priority over the requested type.
		if(QuickPlay.pInstance!=null)
		{
			return QuickPlay.pInstance._MatchData;
		}
		if (type == MatchData.Type.Career) {
						return GetMatch ();
				} else if (type == MatchData.Type.RealTimeMultiplayer || type == MatchData.Type.TurnBasedMultiplayer || type == MatchData.Type.FREEKICK || type == MatchData.Type.FTUE) {
						return GetCustomMatchData ();
				} else {
						return Instance.blitzMatchData;
				}
		}
		
		public static MatchData GetCustomMatchData()
		{
			return Instance.mCustomMatchData;
		}
		
		public static void SetCustomMatchData(MatchData md)
		{
			Instance.mCustomMatchData = md;
		}
		public static void ClearCustomMatchData()
		{
			Instance.mCustomMatchData = null;
		}
		
		/* This function is made for getting the scenariodata 
		* based on the type. as earlier it was retrived from the int pCurrentScenario value.
		* But now as Fre and Free kick has only one scenario the int pCurrentScenario is not getting
		* set. so the GetScenario data returns null due to this. Hence used the Mathstatedata -MG
		*/
		public ScenarioData GetScenarioData()
		{ 
			// Career takes its match from QuickPlay when one exists and otherwise from GetMatch,
			// then picks the scenario by current round and matchStateData.currentScenario.
			if (CurrentMatchType == MatchData.Type.Career) {
				MatchData matchRef=null;
				if(QuickPlay.pInstance== null)
				matchRef=GetMatch();
				else
				matchRef=QuickPlay.pInstance._MatchData;

			if (matchRef != null && matchRef._QuestData!=null )
			{                       
				List<RoundData> rounds = matchRef._QuestData._RoundData;
				if(rounds!=null)
				{
					// Both indexes are bounds-checked. Example: with 3 rounds, round 1 and 4
					// scenarios in it, a currentScenario of 4 fails the check, is logged and gives
					// null.
					if(rounds.Count> Instance.mCurrentRound && rounds[Instance.mCurrentRound].pScenariosData.Count > matchStateData.currentScenario)
					{
				            return rounds[Instance.mCurrentRound].pScenariosData[matchStateData.currentScenario];
					}
					CGDebug.LogException("TotalRounds :" + rounds.Count  + " : Round# :" + Instance.mCurrentRound + " : CurrentScenario#: " + matchStateData.currentScenario);
				        return null;
				}//Rounds
			}//MatchStateData
			}else if (CurrentMatchType == MatchData.Type.Blitz || CurrentMatchType == MatchData.Type.Challenge) {
				if(GetBlitzMatchData()!= null && GetBlitzMatchData().scenarios.Count > matchStateData.currentScenario)
				{
					return GetBlitzMatchData().scenarios[matchStateData.currentScenario];
				}
			} else if (CurrentMatchType == MatchData.Type.RealTimeMultiplayer || CurrentMatchType == MatchData.Type.TurnBasedMultiplayer || CurrentMatchType == MatchData.Type.FREEKICK || CurrentMatchType == MatchData.Type.FTUE) {
				if(GetCustomMatchData()!= null && GetCustomMatchData().scenarios.Count > matchStateData.currentScenario)
				{
					return GetCustomMatchData().scenarios[matchStateData.currentScenario];
				}
			}
        return null;
    }
		
		#endregion
		
		#region Get progress
		
		public void GetCarreerProgress(out int numTotalBalls,out int numEarnedBalls)
		{
			numEarnedBalls = GetBallsEarned();
			// Every match can earn three balls. Example: 60 loaded matches give 180.
			numTotalBalls = pTotalMatches * 3;
		}
		
		/// <summary>
		/// Skips null records and null ball arrays, and counts every flag whatever the array
		/// length.
		/// </summary>
		public int GetBallsEarned()
		{
			int boolCount=0;
			MatchInfo[] databaseMatchInfo = PlayerIOManager.Database.GetStageData ();
			foreach (MatchInfo curMatch in databaseMatchInfo)
			{
				if(curMatch!=null)
				{
					if(curMatch.matchBalls!=null)
					{
						foreach (bool curBall in curMatch.matchBalls)
						{
							boolCount += curBall ? 1 : 0;
						}
					}
				}
			}
			return boolCount;
		}
		
		
		public static void UpdateOldMatchBalls()
		{
			bool[] boxedBalls=new bool[3];
			// The snapshot is a fresh three-flag array, filled from the current match's stored
			// flags.
			Instance.oldMatchBalls = new bool[3];
			// Covers a record whose stored matchBalls is null.
			boxedBalls = Instance.GetMatchBalls (currentStage, currentMatch) ?? new bool[3];
		for (int i = 0; i < boxedBalls.Length; i++)
			{
				Instance.oldMatchBalls [i] = boxedBalls [i];
			}
		}

		/// <summary>
		/// matchId is a position in the flat record array. Any exception while reading it, such as
		/// an index past the stored records, gives three false flags.
		/// </summary>
		public bool[] GetMatchBalls(Stage stage, int matchId)
		{
			MatchInfo[] databaseMatchInfo = 	PlayerIOManager.Database.GetStageData ();
			try{
				MatchInfo matchStats = databaseMatchInfo[matchId];
				return(matchStats.matchBalls);
			}
			catch(System.Exception){
				return(new bool[3]);
			}
		}

		/// <summary>
		/// Same lookup as GetMatchBalls, giving 0 on any exception.
		/// </summary>
		public uint GetMatchHighScore(int matchId)
		{
			MatchInfo[] databaseMatchInfo = PlayerIOManager.Database.GetStageData ();
			try{
				MatchInfo matchStats = databaseMatchInfo[matchId];
				return(matchStats.highScore);
			}
			catch(System.Exception){
				return(0);
			}
		}

		public int GetMatchBallHighScoreTarget()
		{
			MatchData match = GetMatch();
			// The stage comes from currentMatch divided by 20. Example: match 45 gives stage 2.
			int targetScore = match.GetMaxScore((Stage)(currentMatch/20), currentMatch, false);
			return(targetScore);
		}
	
		public float GetMatchBallHighScorePercent()
		{
			//Variability has to be purely based on stage. and not on match.
			float startingPercentage = 0.60f;
			int stageIndex = currentMatch / 20;
			// Example: match 45 gives stage index 2, so 0.60 + 2 × 0.065 = 0.73.
			float percent =  startingPercentage + (stageIndex * 0.065f);
			return percent;
		}

		#endregion
		
		#region Gate Unlock
		private List<string> unlockedStageGates;
		public List<string> UnlockedStageGates
		{
			get{ return(unlockedStageGates);}
			set{ unlockedStageGates = value;}
		}
		
		public void LoadSavedGates()
		{
			// Cleared first, so missing or empty saved data leaves no gates, and an empty saved
			// array keeps the list empty.
			UnlockedStageGates.Clear();
			
			if(UserData.HasKey("Gates"))
			{
				string json = UserData.GetString("Gates");
				if(!string.IsNullOrEmpty(json))
				{
					List<string> gates = new List<string>(JSONDeserializer.Get<string[]>(json));
					if(gates != null && gates.Count > 0)
					{
						UnlockedStageGates = gates;
					}
				}
			}
		}
		
		/// <summary>
		/// Writes the gate list as JSON under "Gates" and saves at once; an empty JSON result skips
		/// the write.
		/// </summary>
		public void SaveGates()
		{
			string json = JSONDeserializer.Set<List<string>>(UnlockedStageGates);
			if(!string.IsNullOrEmpty(json))
			{
				UserData.AddData("Gates", json);
				UserData.Save();
			}
		}
		#endregion
		#region HELPERS
		
		public StageDatabase database;
		public StageDatabase Database{
			get { return database; }
			set{ database = value;}
		}
		
		public bool IsStagePassed(Stage stage)
		{
			bool passed = false;
			MatchInfo[] databaseMatchInfo = PlayerIOManager.Database.GetStageData();
			// Passed once the stored record count is at least the match total through this stage.
			passed = (databaseMatchInfo.Length >= GetMatchesTillStage((int)stage));
			return passed;
		}
		
		public int pTotalMatches {
			get {
				return mTotalMatches;
			}
		}
		
		public int pNumberOfStages
		{
			get{
				// Counts the stage entries loaded so far, which can be below _NumStages while
				// bundles are still loading.
				return mMatches.Count;
			}
		}
		
		public int GetNumberOfMatchesInStage(int stage)
		{
			if(mMatches.ContainsKey(stage))
			{
				return mMatches[stage].Count;
			}else{
				CGDebug.LogError("No data exists for Given stage : " + stage, CGDebug.Mask.None);
				return 0;
			}
		}
		
		/// <summary>
		/// Count of stage bundles that loaded with at least one match.
		/// </summary>
		int mLoadeStages = 0;
		const string mLeaderboardKey = "Level";
    private Stage _currentStage;

    private int _currentMatch;

		private int mCurrentRound = 0;

		private int mCurrentSagaRound = 0;

		private int mTotalMatches = 0;
		
		private MatchData.Type currentMatchType;
		private bool _shouldIntroduceStage;
		private Mode mCurrentMode;
		
		public void OnUserLoggedIn()
		{
			LoadSavedGates();
		}

		public Stage GetStageByIndex(int index, MatchData.Type inStage)
		{
			return GetStageByIndex(index);
		}
		/// <summary>
		/// Walks the stages in index order, adding up their match counts to find which stage holds
		/// a global match index. Example: with counts 20 and 25, index 30 falls in 20 to 44 and
		/// gives stage 1. If nothing is loaded or the index is past the last stage, it gives
		/// Street. It looks up keys 0 to Count - 1, so every key in that range must be loaded.
		/// </summary>
		public Stage GetStageByIndex(int index)
		{
			int matches = 0;
			if(mMatches != null)
			{
				for(int i = 0 ; i < mMatches.Count; i++)
				{
					if(index >= matches && index < (matches + mMatches[i].Count))
					{
						return (Stage)i;
					}
					matches += mMatches[i].Count;
				}
			}
			return Stage.Street;
		}

    public static Stage GetNextStage(Stage inStage)
    {
        // Steps one value up by the enum's numeric value.
        return (Stage)((int)inStage + 1);
    }

    public static Stage GetPreviousStage(Stage inStage)
    {
        return (Stage)((int)inStage - 1);
    }

    #endregion

    public RoundBasedEnergy GetLivesForAllRounds(int inMatchID)
    {
        var energyData = new RoundBasedEnergy();
        var matchData = GetMatches();
        
        if (matchData != null && matchData.Length > inMatchID)
        {
            var quest = matchData[inMatchID]._QuestData;
            if (quest != null && quest._RoundData != null && quest._RoundData.Count > 0)
            {
                // Only round 0 is read: its lives deduction is added and its level-complete flag
                // copied. With no matches, no such match ID or no rounds, the default
                // RoundBasedEnergy is returned.
                for (int i = 0; i < 1; i++)
                {
                    if (quest._RoundData[i]._EnergyData != null)
                    {
                        energyData._LivesDeduction += quest._RoundData[i]._EnergyData._LivesDeduction;
                        energyData._ReduceLivesOnLevelComplete = quest._RoundData[i]._EnergyData._ReduceLivesOnLevelComplete;
                    }
                }
            }
        }

        return energyData;
    }

    public int GetLivesForCurrentRound(int inMatchID)
	{
	        RoundData roundData = null;
			// Reads the round QuestManager reports as current; with no QuestManager, round or
			// energy data, the result is 0.
			if(QuestManager.Instance != null)
	        	roundData = QuestManager.Instance.GetRoundData();
	
	        if (roundData != null && roundData._EnergyData != null)
	        {
	            return roundData._EnergyData._LivesDeduction;
	        }

        return 0;
    }

    public MatchInfo[] currentStageMatchInfo;

    public static MatchInfo[] CurrentStageMatchInfo {
    	get { return Instance.currentStageMatchInfo; }
    	set { Instance.currentStageMatchInfo = value; }
    }

    public bool UnlockAllMatches {
    	get{ return(_unlockAllMatches);}
    	set{ _unlockAllMatches = value;}
    }

		public static MatchData.Type CurrentMatchType {
			get {
			return Instance.currentMatchType;
			}
			set {
			Instance.currentMatchType = value;
			}
		}

    static public Stage pCurrentUnlockedStage;

		public ScenarioData GetClimaxShot()
		{
			if(_ClimaxScenarioData != null  && _ClimaxScenarioData.Count > 0)
			{
				// The integer form of Random.Range excludes its upper bound, so index stays within
				// the list; an empty or null list gives null.
				int index = UnityEngine.Random.Range(0, _ClimaxScenarioData.Count);
				return (_ClimaxScenarioData[index]);
			}
			return null;
		}

		public enum Mode
		{
			None,
			Saga,
			PvP,
			Tournament
		}
}
