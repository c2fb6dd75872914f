/*
 * Keeps one generated host challenge for the local player, cached in a static field and stored as
 * JSON in PlayerPrefs. Init reads the stored challenge and, when there is none or it reports
 * itself expired, starts an asynchronous load of arena settings. The load callback then builds a
 * new challenge from a chosen stage, a random host name, a generated score and generated match
 * data, and stores it. Static readers and an update method let other code read or replace the same
 * cached challenge without an instance.
 */
using System;
using UnityEngine;
using SelneRa;

public class HostChallengeSystem 
{
	
	public const string HostChallengeKey = "HostChallenge";
	public const string FirstHostChallengeKey = "FirstHostChallenge";
	public const string TotalHostChallengeMatchesKey = "TotalHostChallengeMatches";
	
	HostSettings mHostSettings;
	CGMatchArenaSettings mArenaSettings;
	
	/// <summary>
	/// Shared by all instances and static callers. Once filled, it is returned as is, so changes to
	/// PlayerPrefs are seen only when they are written through this class.
	/// </summary>
	private static CGChallengeData mHostChallenge;
	private const string PlayerStatsKey = "MultiplayerStatsKey";
	public HostChallengeSystem() { }
	
	public void Init(HostSettings hostSettings) {
		
		// Set before anything else because the posting callback reads the host ID, names and
		// stages from it.
		mHostSettings = hostSettings;
		
		//Check if there is already a challenge post
		CGChallengeData data = GetHostChallenge();
		bool shouldPost = false;
		if(data == null) {
			SelneRa.CGDebug.Log("key is missing, so post first challenge",CGDebug.Mask.None,CGDebug.Priority.Low);
			shouldPost = true;
		} 
		else if(data.HasExpired()) {
			SelneRa.CGDebug.Log("Host challenge is expired, so post new challenge",CGDebug.Mask.None,CGDebug.Priority.Low);
			shouldPost = true;
		}
		else {
			SelneRa.CGDebug.Log("HostChallenge is not yet expired Expiry time : "+data.ChallengeExpiryTime+"\t Server Time :"+ServerTime.pCurrentTime+"\t Status :"+data.State,CGDebug.Mask.None,CGDebug.Priority.Low);
		}
		if(shouldPost) {
			PreparePostingChallenge();
		}
		
	}
	
	private void PreparePostingChallenge() {
		// Posting continues only in the COMPLETE callback. On ERROR nothing is posted, and the old
		// or missing challenge stays.
		ResourceManager.Load("onevsonedata.unity3d/OneVsOne",OnLoadingPWFDataXML,ResourceManager.ResourceType.Object);
	}
	
	private void OnLoadingPWFDataXML(ResourceEvent inEvent, string inURL, object inObject, object inUserdata) {
		switch(inEvent) {
		case ResourceEvent.COMPLETE:
			mArenaSettings = inObject as CGMatchArenaSettings;
			PostChallenge();
			break;
		case ResourceEvent.ERROR:
			SelneRa.CGDebug.LogError("Failed to load the PWF data xml" + inURL,CGDebug.Mask.None,CGDebug.Priority.High);
			break;
		}
	}
	
	private void PostChallenge() {
		if(mArenaSettings != null) {
			
			SelneRa.CGDebug.Log("Posting challenge",CGDebug.Mask.None,CGDebug.Priority.Low);
			
			int stageId = 0;
			// A count of -1 means none was stored, and stageId then stays 0. Counts 0 to 2 use the
			// first allowed stage. Counts 3 to 10 pick index 0 or 1, because the int Range
			// excludes its upper bound. Counts of 11 or more pick from the whole array.
			int totalMatchPlayed = PlayerPrefs.GetInt(TotalHostChallengeMatchesKey,-1);
			if(totalMatchPlayed >= 0) {
				if(totalMatchPlayed <= 2) {
					stageId = (mHostSettings.Challenge.AllowedStages[0]);
				} else 
				if(totalMatchPlayed >= 3 && totalMatchPlayed < 11) {
					stageId = (mHostSettings.Challenge.AllowedStages[UnityEngine.Random.Range(0,2)]);
				} else {
					stageId = (mHostSettings.Challenge.AllowedStages[UnityEngine.Random.Range(0,mHostSettings.Challenge.AllowedStages.Length)]);
				}
			}
			
			CGChallengeData data = new CGChallengeData();
			data.ChallengeID = Guid.NewGuid().ToString();
			data.ChallengeOwnerUUID = mHostSettings.HostUserID;
			data.Challenger = mHostSettings.HostUserID;
			int challengerID = UnityEngine.Random.Range(0,mHostSettings.HostNames.Count);
			data.ChallengerName = mHostSettings.HostNames[challengerID];
			data.OpponentName = UserData.GetName();
			data.Receivers = new string[]{UserData.GetPlayerID()};
			int generatedScore = 0;
			// Only the else branch writes this flag. The first post therefore uses the configured
			// range, and every later post is scaled from the player's average score.
			if(PlayerPrefs.HasKey(FirstHostChallengeKey)) {
				MultiplayerXPLevelBotConfiguration botConfig = MultiplayerBotManager.pInstance.GetBotConfigForMedal(UnityEngine.Random.Range(UserData.pInstance.CurrentMedals,UserData.pInstance.CurrentMedals));
				MultiplayerBotProfileConfiguration mbc = MultiplayerBotManager.pInstance.GetBotConfigForMode(StageManager.Mode.PvP,TournamentStages.Final,botConfig);
				int myScore = UserData.pInstance.GetMultiplayerAvgScore(mArenaSettings._Arena[stageId]._Name);
				int minAi = MultiplayerBotManager.pInstance.GetMinimumAvgScore((Stage)mArenaSettings._Arena[stageId]._Id);
				if(myScore < minAi) {
					myScore = minAi;
				}
				// This is integer arithmetic: with myScore 200 and a margin draw of 15, the score
				// is 200 + 3000/100 = 230.
				generatedScore = myScore + (myScore * UnityEngine.Random.Range(mbc._ScoreMargin._Min,mbc._ScoreMargin._Max))/100;
			} else {
				//First time Host Challenge score is taken from the configured range (300-400 by default)
				string[] r = GameDataConfig.GetString("FirstHostChallengeScoreRange","300-400").Split('-');
				// The +1 makes the upper bound reachable, so "300-400" yields 300 to 400
				// inclusive.
				generatedScore = UnityEngine.Random.Range(int.Parse(r[0]),int.Parse(r[1])+1);
				PlayerPrefs.SetInt(FirstHostChallengeKey,1);
				PlayerPrefs.Save();
			}
			
			// Rounds to a multiple of ten using Math.Round's default round-to-even rule. For
			// example, 347 gives 34.7, which rounds to 35 for 350, while 345 gives 34.5, which
			// rounds to 34 for 340.
			generatedScore = (int)System.Math.Round(generatedScore/10.0)*10; 
			
			data.ChallengerScore = generatedScore;
			// ExpiryTime keeps the raw minute count, while ChallengeExpiryTime below turns the
			// same config value into an absolute server time.
			data.ExpiryTime = GameDataConfig.GetInt("HostChallengeExpiryTime",mHostSettings.Challenge.ChallengesFrequency);
			
			MultiplayerMatch mMatch = new MultiplayerMatch();
			mMatch.Init(MatchData.Type.Challenge);
			mMatch.GenerateRandomMatchData(stageId,40);
			
			data.MatchData = mMatch.GetGeneratedMatchData();
			data.BetAmount = mArenaSettings._Arena[stageId]._BetAmount;
			data.RewardAmount = mArenaSettings._Arena[stageId]._WinnerAmount;
			data.ChallengeExpiryTime = ServerTime.pCurrentTime.AddMinutes(GameDataConfig.GetInt("HostChallengeExpiryTime",mHostSettings.Challenge.ChallengesFrequency));
			
			mHostChallenge = data;
			PlayerPrefs.SetString(HostChallengeKey,JSONDeserializer.Set<CGChallengeData>(data));
			PlayerPrefs.Save();
			
		}
	}
	
	/// <summary>
	/// Deserializes from PlayerPrefs only while the cache is empty, and returns null when nothing
	/// was ever stored.
	/// </summary>
	public static CGChallengeData GetHostChallenge() {
		string data = PlayerPrefs.GetString(HostChallengeKey,string.Empty);
		if(mHostChallenge == null && !string.IsNullOrEmpty(data)) {
			mHostChallenge = JSONDeserializer.Get<CGChallengeData>(data);
		}
		return mHostChallenge;
	}
	
	/// <summary>
	/// Replaces both the stored JSON and the cache, so later GetHostChallenge calls return this
	/// response.
	/// </summary>
	public static void UpdateHostChallengeRespone(CGChallengeData response) {
		PlayerPrefs.SetString(HostChallengeKey,JSONDeserializer.Set<CGChallengeData>(response));
		PlayerPrefs.Save();
		mHostChallenge = response;
	}
}
