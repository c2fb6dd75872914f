/*
 * ScriptableObject describing one kick scenario: player, goalie and obstacle placement, kick type
 * and collectibles. Camera values come from a CamSettings entry chosen by GrabCamSettings. A
 * static lookup finds a scenario by match and index within the current stage.
 */
using System;
using System.Collections.Generic;
using SelneRa;
using UnityEngine;

public class ScenarioData : ScriptableObject {
	public bool positionFixed;
	public List<ObstacleData> obstacles;
	[Range(0, 1)]
	public float gestureDifficulty = 0.5f;
	public Vector3 playerPosition = new Vector3(0,0,-10);
	public KickType kickType = KickType.Volley;
	
	[Range(0, 10)]
	public int goalieDifficulty = 1;
	public Vector3 lookAt = new Vector3(0,0,0);
	
	public Vector3 goaliePos = new Vector3(0,0,0);
	
	/// <summary>
	/// Stays null until GrabCamSettings finds an entry for this kick type. The camera properties
	/// below dereference it, so they need that call to have succeeded first.
	/// </summary>
	private ScenarioCamSettings.CamSettings mCamSettings ;
	public string _PlatformAnimName;
		
	//Collectibles data 
	public List<CollectibleData> _CollectibleData = new List<CollectibleData>();

	public Vector3 _PlayerPlatformPosition = Vector3.zero;

	
	public bool HasBulletTimeGesture {
		get {
			return false;
		}
	}
	
	public float PlayerDistance {
		get {
			return Vector3.Distance(playerPosition,lookAt);
		}
	}
	
	public Vector3 pCamLookAt {
		get {
			return playerPosition + mCamSettings._CamLookAtFromPlayerPos;
		}
	}
	
	public Vector2 camZoomRange {
		get {
			return mCamSettings._AllowedCamZoomRange;
		}
	}
	
	public float camoffsetY {
		get {
			return mCamSettings._CamOffsetY;
		}
	}
	
	public ScenarioCamSettings.CamSettings pCamSettings {
		get {
			return mCamSettings;
		}
	}
	
	public void GrabCamSettings(ScenarioCamSettings.CamSettings[] inCamSettings) {
		if(inCamSettings != null) {
			for(int i=0;i<inCamSettings.Length;i++) {
				// The first entry with a matching kick type wins; with no match, the previous
				// value is kept.
				if(inCamSettings[i]._KickType == kickType) {
					mCamSettings = inCamSettings[i];
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Quest round data comes first. A scenarioID past the end of the scenario list in use falls
	/// back to 0.
	/// </summary>
	public static ScenarioData GetScenarioData(int matchID, int scenarioID){
		CGDebug.Log(matchID + " - " + scenarioID);
		CGDebug.Log(StageManager.currentStage.ToString());
		MatchData[] matches = StageManager.GetMatches(StageManager.currentStage);
		try {
			MatchData match = matches[matchID];
			if(match != null && match._QuestData != null && match._QuestData._RoundData != null 
                && match._QuestData._RoundData.Count > 0) {
				// Only the first round's scenarios are used. For example, with 3 scenarios, ID 5
				// is past the last index of 2.
				if(scenarioID > match._QuestData._RoundData[0]._Scenarios.Count-1) {
					scenarioID = 0;
				}
				// The as cast yields null if the stored entry is not a ScenarioData.
				return match._QuestData._RoundData[0]._Scenarios[scenarioID] as ScenarioData;
			}
			 if(scenarioID > matches[matchID].scenarios.Count-1) {
				scenarioID = 0;
			}
			return matches[matchID].scenarios[scenarioID];
		} catch(System.Exception e) {
			// Logs the match and scenario IDs, then reads the plain scenario list directly.
			CGDebug.LogException(e + "Match ID : "+matchID+" Scenario ID : "+scenarioID, CGDebug.Priority.High);
			return matches[matchID].scenarios[scenarioID];
		}
	}
	
	public override string ToString()
	{
		return string.Format ("[ScenarioData: Defender Count={0}, kickType={1}, goalieDifficulty={2}, playerPosition={3}]", obstacles.Count, kickType, goalieDifficulty, playerPosition);
	}
}
