/*
 * Serializable per-player state: flags, credentials, counters, clothing history and per-level
 * attempt lists indexed by level ID. Tutorial completion is kept in UserData's tutorial history,
 * not here.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
using JsonFx.Json;

[System.Serializable]
public class PersistentData
{
	public string sampleData = "sample";

	public bool ofAge = false;
	public bool pastDue = false;

	private UserTypes _userType;
	public UserTypes userType {
		get { return _userType; }
		set { _userType = value; }
	}
	
	public List<string> clothingHistory = new List<string>();
    public List<Articles> _Articles = new List<Articles>();
	public string username;
	public string password;

	public bool showDebugOverlays;
	public bool hardGoalies;
	public bool hasFinishedFTUE;
	public int numTimesEnteringTheHomeMenu;
	public string lastClothingAlert;
	public int currentAdInterval;
	[XmlIgnore] // We don't want to store this permanently
	[JsonIgnore]
	public int score;
	public int challengerScore;
	public int challengeScore;
	public int challengeCrownsDelta;
	public int articlesUnlockedSinceLastLockerRoomVisit;

	public bool IsTutorialComplete(string tutorialName)
	{
		return UserData.pInstance.tutorialHistory.Contains (tutorialName);
	}

	public void MarkTutorialComplete(string tutorialName)
	{
		// Checking first keeps each tutorial name in the list at most once, and the save happens
		// only when a name was added.
		if (!UserData.pInstance.tutorialHistory.Contains (tutorialName)) {
			UserData.pInstance.tutorialHistory.Add(tutorialName);
			UserData.Save();
		}
	}

	#region Level Attempts && Success
    public int adInterval = -1;
	
	public List<int> _LevelAttempts = new List<int>();
	public List<int> _LevelSuccessAttempts = new List<int>();
	public List<int> _LevelFailedAttempts = new List<int>();
    

	public int GetAttempts(int inLevelId)
	{
		// A level ID past the end of the list reads as 0 attempts.
		if (_LevelAttempts.Count > inLevelId)
			return _LevelAttempts[inLevelId];
		return 0;
	
	}
	
	public int GetSuccessAttempts(int inLevelID)
	{
		if (_LevelSuccessAttempts.Count > inLevelID)
		{
			// Reading increments the stored count first, so each call returns one more than the
			// last: a stored 2 returns 3 and stays 3. The failed-attempt getter works the same
			// way.
			_LevelSuccessAttempts[inLevelID]++;
			return _LevelSuccessAttempts[inLevelID];
		}
		return 0;
	}
	
	public int GetFailedAttempts(int inlevelID)
	{
		if (_LevelFailedAttempts.Count > inlevelID)
		{
			_LevelFailedAttempts[inlevelID]++;
			return _LevelFailedAttempts[inlevelID];
		}
		return 0;
	}
	#endregion
}
