using System;
using System.Collections.Generic;
using UnityEngine;
using SelneRa;
using SelneRa.Gameplay;
using SelneRa.Networking;

/// <summary>
/// Play-with-friends mode, one object in the main scene. Starts live private matches with an
/// online friend (a Photon room named "myCode;friendCode;time"), spots such rooms made for the
/// local player, and runs offline challenges: the challenger plays a solo match whose score and
/// scenarios go to the friend (WSChallengeSystem), who later plays the same match to beat it.
/// The challenges the local player sent are kept in PlayerPrefs until answered.
/// </summary>
public class PWFModeManager : MonoBehaviour
{
	/// <summary>
	/// Where the player goes back to after a friends match.
	/// </summary>
	public enum MatchStartUI
	{
		PlayWithFriends,
		Inbox
	}

	public const string StateName = "ChallengeFriends";
	public const string ArenaSettingsPath = "onevsonedata.unity3d/OneVsOne";
	public const string SentChallengesKey = "SentChallenges";
	/// <summary>
	/// How long a sent challenge waits for an answer, in seconds.
	/// </summary>
	public const int ChallengeLifetime = 43200;

	public MatchStartUI _MatchStartUiType = MatchStartUI.PlayWithFriends;

	private static PWFModeManager mInstance;

	private CGMatchArenaSettings mArenaInfo;
	private PWFMatchManager mMatchManager;
	private CGMatchArenaSettings.CGMatchAreana mChallengeArena;
	private CGPlayerInfo[] mChallengedPlayers;
	private CGChallengeData mAcceptedChallenge;
	private readonly List<string> mNotifiedRooms = new List<string>();

	public static PWFModeManager pInstance
	{
		get
		{
			return mInstance;
		}
	}

	/// <summary>
	/// The friends-mode arenas (bet, reward, stage); null until loaded.
	/// </summary>
	public CGMatchArenaSettings pArenaInfo
	{
		get
		{
			return mArenaInfo;
		}
	}

	/// <summary>
	/// The manager of the current friends match; null when none runs.
	/// </summary>
	public PWFMatchManager pMatchManager
	{
		get
		{
			return mMatchManager;
		}
	}

	private void Awake()
	{
		mInstance = this;
	}

	private void Start()
	{
		ResourceManager.Load(ArenaSettingsPath, OnArenaSettingsLoaded, ResourceManager.ResourceType.Object);
	}

	private void OnDestroy()
	{
		if (mInstance == this)
		{
			mInstance = null;
		}
	}

	private void OnArenaSettingsLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
	{
		if (inEvent == ResourceEvent.COMPLETE)
		{
			mArenaInfo = inObject as CGMatchArenaSettings;
		}
		else if (inEvent == ResourceEvent.ERROR)
		{
			CGDebug.LogError("PWFModeManager: failed to load " + inURL, CGDebug.Mask.None, CGDebug.Priority.High);
		}
	}

	// ------------------------------------------------------------------------------------------ SENT CHALLENGES

	/// <summary>
	/// The challenges the local player sent that have no answer yet; null when none was ever saved.
	/// </summary>
	public static List<CGChallengeData> GetSavedChallenges()
	{
		string json = PlayerPrefs.GetString(SentChallengesKey, string.Empty);
		return string.IsNullOrEmpty(json) ? null : json.FromJson<List<CGChallengeData>>();
	}

	public static void SaveToSentChallenges(List<CGChallengeData> inChallenges)
	{
		PlayerPrefs.SetString(SentChallengesKey, (inChallenges ?? new List<CGChallengeData>()).ToJson());
		PlayerPrefs.Save();
	}

	// ------------------------------------------------------------------------------------------ LIVE MATCHES

	/// <summary>
	/// Opens a private room for a live match with online friends; they see it as an online
	/// challenge (CheckForOnlineChallenge) and join it by name. The pre-match screen waits for them.
	/// </summary>
	public void CreatePrivateTournament(CGMatchArenaSettings.CGMatchAreana inArena, string inRoomName, CGPlayerInfo[] inPlayers)
	{
		mChallengedPlayers = inPlayers;
		mAcceptedChallenge = null;
		mChallengeArena = inArena;
		List<string> expected = new List<string>();
		if (inPlayers != null)
		{
			foreach (CGPlayerInfo player in inPlayers)
			{
				if (player != null)
				{
					expected.Add(player._BuddyCode);
				}
			}
		}
		CreateMatchManager().CreatePrivateTournament(inArena, inRoomName, expected.ToArray(), true);
		// The pre-match waits for the friends; when none came in time, its popup can send them an
		// offline challenge on the same arena instead.
		UiOneVsOnePreMatch.OnChallengeOffline = () => OnInitiatingAsyncChallenge(inArena, inPlayers);
		UiOneVsOnePreMatch.ShowPreMatch(inArena, expected.ToArray());
	}

	/// <summary>
	/// Joins the private room a friend opened for a live match with the local player.
	/// </summary>
	public void JoinPrivateTournament(string inRoomName, CGMatchArenaSettings.CGMatchAreana inArena)
	{
		mNotifiedRooms.Remove(inRoomName);
		mChallengedPlayers = null;
		mAcceptedChallenge = null;
		mChallengeArena = inArena;
		EnterState();
		CreateMatchManager().JoinPrivateTournament(inRoomName, inArena);
	}

	/// <summary>
	/// Looks for online friends sitting in a room made for the local player and queues an online
	/// challenge banner for each new one. Always closes the load the notification manager opened
	/// for this check.
	/// </summary>
	public void CheckForOnlineChallenge()
	{
		List<FriendInfo> friends = PhotonNetwork.Friends;
		string myCode = (UserData.pInstance != null) ? UserData.pInstance.BuddyCode : null;
		if (friends != null && !string.IsNullOrEmpty(myCode) && !CGMultiplayerManager.pIsInRoom
		    && Singleton<CGNotificationManager>.HasInstance())
		{
			List<string> openRooms = new List<string>();
			foreach (FriendInfo info in friends)
			{
				if (!info.IsOnline || !info.IsInRoom || string.IsNullOrEmpty(info.Room))
				{
					continue;
				}
				string[] parts = info.Room.Split(';');
				if (parts.Length < 2 || parts[1] != myCode)
				{
					continue;
				}
				openRooms.Add(info.Room);
				CGPlayerInfo challenger = FriendManager.GetFriendByBuddyCode(parts[0]);
				if (challenger == null || challenger.pIsBlocked || mNotifiedRooms.Contains(info.Room))
				{
					continue;
				}
				mNotifiedRooms.Add(info.Room);
				Notification notification = new Notification();
				notification._Type = NotificationType.ONLINE_CHALLENGE;
				notification._RoomToJoin = new RoomInfo(info.Room);
				notification._Arena = GetDefaultArena();
				notification._Players = new List<CGPlayerInfo>() { challenger };
				notification._IgnoreNoShowZone = true;
				notification._Priority = 100;
				Singleton<CGNotificationManager>.Instance.AddToNotificationQueue(notification);
			}
			mNotifiedRooms.RemoveAll(room => !openRooms.Contains(room));
		}
		if (Singleton<CGNotificationManager>.HasInstance())
		{
			Singleton<CGNotificationManager>.Instance.pLoadingCount--;
		}
	}

	// ------------------------------------------------------------------------------------------ OFFLINE CHALLENGES

	/// <summary>
	/// The local player plays the arena's match alone; its score then goes to the players as a
	/// new challenge.
	/// </summary>
	public void OnInitiatingAsyncChallenge(CGMatchArenaSettings.CGMatchAreana inArena, CGPlayerInfo[] inPlayers)
	{
		mChallengedPlayers = inPlayers;
		mAcceptedChallenge = null;
		mChallengeArena = inArena;
		CGPlayerInfo opponent = (inPlayers != null && inPlayers.Length > 0) ? inPlayers[0] : null;
		if (opponent != null)
		{
			// The HUD's other seat: the challenged friend, yet to play.
			UiHudOneVsOne.mChallengerInfo = new UiHudOneVsOne.ChallengerInfo { _Name = opponent.Name, _Country = opponent._Country, _UUID = opponent._UUID, _ChallengeState = CGChallengeData.ChallengeState.Opponent_00_00 };
		}
		EnterState();
		CreateMatchManager().CreatePrivateTournament(AsyncArena(inArena), NewAsyncRoomName(), new string[0], false);
	}

	/// <summary>
	/// The local player answers a challenge: plays the challenge's match to beat its score. The
	/// result goes back to the challenger when the match ends.
	/// </summary>
	public void OnAcceptingAsyncChallenge(CGChallengeData inResponse)
	{
		mChallengedPlayers = null;
		mAcceptedChallenge = inResponse;
		int stage = (inResponse.MatchData != null) ? inResponse.MatchData._Stage : 0;
		mChallengeArena = FindArena(stage);
		// The HUD's other seat: the challenger and the score to beat.
		UiHudOneVsOne.mChallengerInfo = new UiHudOneVsOne.ChallengerInfo { _Name = inResponse.ChallengerName, _Country = inResponse.ChallengeOwnerCountry, _UUID = inResponse.ChallengeOwnerUUID, _ScoreToBeat = inResponse.ChallengerScore, _ChallengeState = inResponse.State };
		EnterState();
		PWFMatchManager manager = CreateMatchManager();
		manager.SetChallengedMatchData(inResponse);
		manager.CreatePrivateTournament(AsyncArena(mChallengeArena), NewAsyncRoomName(), new string[0], false);
	}

	private void OnAsyncMatchEnded(KOTournamentStageMatch inMatch)
	{
		KOTournamentPlayer local = PlayerManager.GetLocalPlayer<KOTournamentPlayer>();
		int score = (local != null) ? local.Score : 0;
		if (mAcceptedChallenge != null)
		{
			SendResult(mAcceptedChallenge, score);
			mAcceptedChallenge = null;
		}
		else if (mChallengedPlayers != null && inMatch != null)
		{
			foreach (CGPlayerInfo player in mChallengedPlayers)
			{
				if (player != null)
				{
					SendNewChallenge(player, inMatch.GetGeneratedMatchData(), score);
				}
			}
			mChallengedPlayers = null;
		}
	}

	private void SendResult(CGChallengeData inChallenge, int inScore)
	{
		inChallenge.OpponentScore = inScore;
		inChallenge.State = CGChallengeData.ChallengeState.Completed;
		inChallenge.ChallengeCompletionTime = ServerTime.pCurrentTime;
		if (inChallenge.ChallengeOwnerUUID == HostSystem.GetHostUserID())
		{
			HostChallengeSystem.UpdateHostChallengeRespone(inChallenge);
			ContinueAfterMatch();
		}
		else
		{
			WSChallengeSystem.SendChallenge(OnChallengeSent, inChallenge.ToJson(), null);
		}
	}

	private void SendNewChallenge(CGPlayerInfo inOpponent, MultiplayerMatchData inMatchData, int inScore)
	{
		DateTime now = ServerTime.pCurrentTime;
		int[] buzzTimer = GameDataConfig.GetIntArray("BuzzResetTimer", new int[] { });
		CGChallengeData data = new CGChallengeData();
		data.ChallengeID = Guid.NewGuid().ToString();
		data.ChallengeOwnerUUID = UserData.GetPlayerID();
		data.ChallengeOwnerCountry = UserData.pInstance.Country;
		data.Challenger = UserData.GetPlayerID();
		data.ChallengerName = UserData.GetName();
		data.OpponentName = inOpponent.Name;
		data.Receivers = new string[] { inOpponent._UUID };
		data.ChallengerScore = inScore;
		data.State = CGChallengeData.ChallengeState.Waiting;
		data.MatchData = inMatchData;
		if (mChallengeArena != null)
		{
			data.BetAmount = mChallengeArena._BetAmount;
			data.RewardAmount = mChallengeArena._WinnerAmount;
		}
		data.ExpiryTime = ChallengeLifetime;
		data.ChallengeExpiryTime = now.AddSeconds(ChallengeLifetime);
		data.BuzzExpireTime = now.AddMinutes(buzzTimer.Length > 0 ? buzzTimer[0] : 60);
		WSChallengeSystem.SendChallenge(OnChallengeSent, data.ToJson(), data);
	}

	/// <summary>
	/// A new challenge the server took is remembered until its answer arrives. Once the server has
	/// answered, the match is over for the player.
	/// </summary>
	private void OnChallengeSent(WebServiceEvent inEvent, string inData, object inUserData)
	{
		if (inEvent == WebServiceEvent.PROGRESS)
		{
			return;
		}
		CGDebug.Log("PWFModeManager: challenge sent : " + inEvent + " : " + inData, CGDebug.Mask.Friends, CGDebug.Priority.Low);
		CGChallengeData sent = inUserData as CGChallengeData;
		if (inEvent == WebServiceEvent.COMPLETE && sent != null)
		{
			List<CGChallengeData> saved = GetSavedChallenges() ?? new List<CGChallengeData>();
			saved.Add(sent);
			SaveToSentChallenges(saved);
		}
		ContinueAfterMatch();
	}

	/// <summary>
	/// An async match has no post-match screen: its manager's continue leaves the match for the
	/// challenges list, where the sent challenge waits for its answer.
	/// </summary>
	private void ContinueAfterMatch()
	{
		if (mMatchManager != null && DalvarenFSM.pInstance != null && DalvarenFSM.pInstance.current != null && DalvarenFSM.pInstance.current.name == StateName)
		{
			mMatchManager.OnContinueClicked();
		}
	}

	// ------------------------------------------------------------------------------------------ HELPERS

	private PWFMatchManager CreateMatchManager()
	{
		KOTournamentManager.CurrentGameType = GameType.WithFriends;
		if (mMatchManager == null)
		{
			mMatchManager = new GameObject("PWFMatchManager").AddComponent<PWFMatchManager>();
			mMatchManager.OnAsyncMatchEnds += OnAsyncMatchEnded;
		}
		mMatchManager.Init();
		return mMatchManager;
	}

	private static void EnterState()
	{
		if (DalvarenFSM.pInstance != null && (DalvarenFSM.pInstance.current == null || DalvarenFSM.pInstance.current.name != StateName))
		{
			DalvarenFSM.pInstance.ChangeState(StateName);
		}
	}

	/// <summary>
	/// An offline challenge is played alone: the arena's match for one player (its fee, prizes and times).
	/// </summary>
	private static CGMatchArenaSettings.CGMatchAreana AsyncArena(CGMatchArenaSettings.CGMatchAreana inArena)
	{
		CGMatchArenaSettings.CGMatchAreana arena = inArena.ToJson().FromJson<CGMatchArenaSettings.CGMatchAreana>();
		arena._PlayersCount = 1;
		arena._PlayersPerMatch = 1;
		return arena;
	}

	private string NewAsyncRoomName()
	{
		string code = (UserData.pInstance != null) ? UserData.pInstance.BuddyCode : string.Empty;
		return code + ";;" + Guid.NewGuid().ToString("N");
	}

	private CGMatchArenaSettings.CGMatchAreana FindArena(int inStage)
	{
		if (mArenaInfo != null && mArenaInfo._Arena != null)
		{
			foreach (CGMatchArenaSettings.CGMatchAreana arena in mArenaInfo._Arena)
			{
				if (arena._Id == inStage)
				{
					return arena;
				}
			}
		}
		return GetDefaultArena();
	}

	private CGMatchArenaSettings.CGMatchAreana GetDefaultArena()
	{
		return (mArenaInfo != null && mArenaInfo._Arena != null && mArenaInfo._Arena.Length > 0) ? mArenaInfo._Arena[0] : null;
	}
}
