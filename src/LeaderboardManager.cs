/*
 * Keeps a static, in-memory copy of per-player level results fetched from a web service, keyed by
 * player ID, for the friend list plus the local player. LoadLeaderboard() starts the chain:
 * OnGetFriends sends the IDs, and OnLevelLeaderboardEvent deserializes the reply, builds a map
 * from each friend's last-listed level index to the friends at that index, then raises the loaded
 * event. LoadLeaderboard with a level index ranks the players holding that level by descending
 * high score and hands the result to a callback synchronously. UpdateRecord patches the local
 * player's list in place after a match, so rankings change without a new fetch.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SelneRa;
using SelneRa.Facebook;
using Pathfinding.Serialization.JsonFx;

public class LeaderboardManager {
  public delegate void LeaderboardLoadDelegate(LeaderboardVO leaderboard);

  /// <summary>
  /// Level index to the IDs of friends whose last stored entry has that index; built on the first
  /// successful load and not rebuilt by later loads.
  /// </summary>
  private static Dictionary<int, List<string>> mLevelLeaders;
  /// <summary>
  /// Player ID to that player's level results as deserialized from the reply; set to an empty
  /// dictionary when the request fails.
  /// </summary>
  private static Dictionary<string, List<LBMatchInfo>> mLevelLeaderboard;
  static Action OnLevelLeaderbardLoaded = null;
  
  public static bool pIsReady {
    get {
      return (mLevelLeaders != null && mLevelLeaderboard != null);
    }
  }
  
  /// <summary>
  /// The callback always runs at once, even before data arrives. It is also added to the event only
  /// while the leaderboard is not loaded, so it runs again after the next successful load; once
  /// data exists, later reloads do not call it.
  /// </summary>
  public static void RegisterOnLevelLeaderbardLoaded(Action inEvent) {
    if (inEvent != null) {
      if (mLevelLeaderboard != null) {
        inEvent();
      } else {
        OnLevelLeaderbardLoaded += inEvent;
        inEvent();
      }
    }
  }
  
  public static void UnRegisterOnLevelLeaderbardLoaded(Action inEvent) {
    if (inEvent!= null) {
      OnLevelLeaderbardLoaded -= inEvent;
    }
  }

  /// <summary>
  /// Builds the map only if it does not exist yet. Each friend is filed under the index of the last
  /// entry in their list, as returned by GetMaxLevel, and friends with no entries (-1) are skipped.
  /// Example: a friend whose list holds indices 0, 1 and 4 lands in mLevelLeaders[4].
  /// </summary>
  private static void OnLeadeboardLeaded() {
    if(mLevelLeaders == null) {
      List<CGPlayerInfo> friends = FriendManager.pInstance.pFriends;
      mLevelLeaders = new Dictionary<int, List<string>>();
      for (int i = 0; i < friends.Count; i++) {
        int maxLevel = GetMaxLevel(friends[i]._UUID);
        if(maxLevel != -1) {
          if (!mLevelLeaders.ContainsKey(maxLevel)) {
            mLevelLeaders.Add(maxLevel, new List<string>());
          }
          mLevelLeaders[maxLevel].Add(friends[i]._UUID);
        }
      }
    }
  }
  
  /// <summary>
  /// Returns null when the map is not built or no friend is filed under that level.
  /// </summary>
  public static List<string> GetLeadersForLevel(int levelId) {
    if(mLevelLeaders != null) {
      if(mLevelLeaders.ContainsKey(levelId)) {
        return mLevelLeaders[levelId];
      }
    }
    return null;
  }
  
  /// <summary>
  /// Builds a fresh ranking for one level index from every player's entries. The handler is still
  /// called, with null, when nothing is loaded or nobody has that index.
  /// </summary>
  public static void LoadLeaderboard(int levelIndex, LeaderboardLoadDelegate handler) {
    LeaderboardVO leaderboard = null;
    if (mLevelLeaderboard != null) {
      foreach (string leaderId in mLevelLeaderboard.Keys) {
        foreach (LBMatchInfo info in mLevelLeaderboard[leaderId]) {
          if (info.index == levelIndex)
          {
            if(leaderboard == null) {
              leaderboard = new LeaderboardVO();
              leaderboard.leaders = new List<LeaderboardEntryVO>();
            }
            // Only the first matching entry per player is kept, so a player listed twice for the
            // same index appears once.
            if(leaderboard.leaders.Find(p => p.facebookId == leaderId) == null) {
              LeaderboardEntryVO newLeader = new LeaderboardEntryVO();
              newLeader.facebookId = leaderId;
              newLeader.firstName = Utilities.IsGuestUser(leaderId) ? leaderId : Utilities.GetFirstName(FacebookManager.Instance.GetFBNameByID(leaderId));
              newLeader.highScore = info.highScore;
              newLeader.matchID = info.matchID;
              newLeader.stageID = info.stageID;
              newLeader.index = info.index;
              newLeader.matchBalls = info.matchBalls;
              leaderboard.leaders.Add(newLeader);
            }
          }
        }
      }
    }
    if (leaderboard != null) {
      // Descending by high score because the arguments are swapped in CompareTo: scores 300 and
      // 500 sort as 500, 300.
      leaderboard.leaders.Sort((leaderEntry1, leaderEntry2) => leaderEntry2.highScore.CompareTo(leaderEntry1.highScore));
    }
    if (handler != null) {
      handler(leaderboard);
    }
  }

  /// <summary>
  /// Like the ranking above, but skips the current Facebook user, keeps every matching entry, and
  /// returns the top scorer's ID, or null when no other player has the level.
  /// </summary>
  private string GetLevelLeader(int levelIndex) {
    LeaderboardVO leaderboard = null;
    if (mLevelLeaderboard != null) {
      foreach (string leaderId in mLevelLeaderboard.Keys) {
        if(leaderId == FacebookManager.pCurrentUser.ID) {
          continue;
        }
        foreach (LBMatchInfo info in mLevelLeaderboard[leaderId]) {
          if (info.index == levelIndex)
          {
            if(leaderboard == null) {
              leaderboard = new LeaderboardVO();
              leaderboard.leaders = new List<LeaderboardEntryVO>();
            }
            LeaderboardEntryVO newLeader = new LeaderboardEntryVO();
            newLeader.facebookId = leaderId;
            newLeader.firstName = leaderId;
            newLeader.index = info.index;
            newLeader.highScore = info.highScore;
            newLeader.matchID = info.matchID;
            newLeader.stageID = info.stageID;
            newLeader.matchBalls = info.matchBalls;
            leaderboard.leaders.Add(newLeader);
          }
        }
      }
    }
    if (leaderboard != null) {
      leaderboard.leaders.Sort((leaderEntry1, leaderEntry2) => leaderEntry2.highScore.CompareTo(leaderEntry1.highScore));
      return leaderboard.leaders[0].facebookId;
    }
    return null;
  }

  /// <summary>
  /// Reads the index field of the last entry in the player's list rather than searching for the
  /// largest; -1 when there is no data or the list is empty.
  /// </summary>
  static int GetMaxLevel(string fbUserID) {
    int maxLevel = -1;
    if (mLevelLeaderboard != null && mLevelLeaderboard.ContainsKey(fbUserID)) {
      int index = mLevelLeaderboard[fbUserID].Count - 1;
      if (index >= 0) {
        maxLevel = mLevelLeaderboard[fbUserID][index].index;
      }
    }
    return maxLevel;
  }

  /// <summary>
  /// One line per level, for example "(3) : Name(id), " and a newline. It reads mLevelLeaders
  /// directly, so it needs a completed load.
  /// </summary>
  public static string DumpLevelLeaders() {
    string dump = string.Empty;
    foreach (int levelIndex in mLevelLeaders.Keys) {
      dump += "(" + levelIndex + ") : ";
      foreach (string facebookID in mLevelLeaders[levelIndex]) {
        dump += FacebookManager.Instance.GetFBNameByID(facebookID) + "(" + facebookID +"), ";
      }
      dump += "\n";
    }
    return dump;
  }

  #region Leaderboard loading

  public static void LoadLeaderboard() {
    OnGetFriends(true);
  }

  /// <summary>
  /// Sends every friend UUID plus the local player ID as one JSON array; the reply arrives in
  /// OnLevelLeaderboardEvent.
  /// </summary>
  private static void OnGetFriends(bool status) {
    List<string> levelIDList = new List<string>();
    for (int i = 0; i < FriendManager.pInstance.pFriends.Count; i++) {
      levelIDList.Add(FriendManager.pInstance.pFriends[i]._UUID);
    }
    levelIDList.Add(UserData.GetPlayerID());
    WSFacebook.LevelLeaderboard(OnLevelLeaderboardEvent, levelIDList.ToJson<List<string>>());
  }

  private static void OnLevelLeaderboardEvent(WebServiceEvent inEvent, string inData, object inUserData) {
    if (inEvent == WebServiceEvent.COMPLETE) {
      try {
        // Strips double-quote characters from both ends of the reply before parsing it as player
        // ID to results.
        inData = inData.Trim(new char[] { '\"' });
        mLevelLeaderboard = JsonReader.Deserialize<Dictionary<string, List<LBMatchInfo>>>(inData);
        // The map is built before the event fires, so listeners can already use
        // GetLeadersForLevel.
        OnLeadeboardLeaded();
        if(OnLevelLeaderbardLoaded != null) {
          OnLevelLeaderbardLoaded();
        }
      }
      catch(Exception exception) {
        Debug.LogError("Error: Failed to load leaderboard, Message : " + exception.Message + ", inData : " + inData);
      }
    } else if (inEvent == WebServiceEvent.ERROR) {
      // An empty dictionary lets UpdateRecord still record local results; the loaded event is not
      // raised and mLevelLeaders stays unbuilt.
      mLevelLeaderboard = new Dictionary<string, List<LBMatchInfo>>();
      Debug.LogError("OnLevelLeaderboardEvent : Failed to get Level Leaderboard");
    }
  }

  #endregion

  #region FacebookUpdate
  /// <summary>
  /// Does nothing before a reply has set mLevelLeaderboard or when there is no player ID.
  /// </summary>
  public static void UpdateRecord(MatchInfo levelSave) {
    string playerID = UserData.GetPlayerID();
    if (mLevelLeaderboard != null && !string.IsNullOrEmpty(playerID)) {
      if (!mLevelLeaderboard.ContainsKey(playerID)) {
        mLevelLeaderboard.Add(playerID, new List<LBMatchInfo>());
      }
      LBMatchInfo leaderboardEntryInfo = mLevelLeaderboard[playerID].Find(e => e.index == levelSave.index);
      if (leaderboardEntryInfo == null) {
        leaderboardEntryInfo = new LBMatchInfo();
        leaderboardEntryInfo.index = levelSave.index;
        // A new entry goes to position index when the list is longer than that, otherwise to the
        // end. Example: with 5 entries a missing level 3 is inserted at position 3; with 2 entries
        // it is appended.
        if (levelSave.index < mLevelLeaderboard[playerID].Count) {
          mLevelLeaderboard[playerID].Insert(levelSave.index, leaderboardEntryInfo);
        }
        else {
          mLevelLeaderboard[playerID].Add(leaderboardEntryInfo);
        }
      }
      // Only a strictly higher score replaces the stored one, and the ball count changes with it;
      // an equal score changes nothing.
      if (leaderboardEntryInfo.highScore < levelSave.highScore) {
        leaderboardEntryInfo.highScore = (int)levelSave.highScore;
        leaderboardEntryInfo.matchBalls = levelSave.matchBalls;
      }
    }
  }

  /// <summary>
  /// Requests the friend list only when none is known; that callback then starts the leaderboard
  /// request.
  /// </summary>
  public static void OnFBUserInfoLoaded(User user) {
    if (FacebookManager.Instance.GameFriends == null || FacebookManager.Instance.GameFriends.Count == 0) {
      FacebookManager.Instance.GetFriends(OnGetFriends);
    }
  }
  #endregion
}
