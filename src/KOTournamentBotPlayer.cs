/*
 * Drives a computer-controlled tournament player: the master client gives it a random identity,
 * medal level, outfit and profile stats, and stores them through SetProperty. Once the match
 * duration is known, the master plans the whole match up front as a list of timed shots aimed at a
 * target score, and stores it as JSON under "ScoringSequence". OnPropertiesUpdated caches that
 * list locally, and Update replays it against the match clock. Each shot goes through OnBotShot,
 * which feeds the ScoringSystem and, on the master, publishes the score. Coroutines handle emoji
 * chat, rematch decisions and the delayed disconnect after a match.
 */
using SelneRa;
using static SelneRa.EmojiData;
using SelneRa.Gameplay;
using SelneRa.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KOTournamentBotPlayer : KOTournamentPlayer
{
	/// <summary>
	/// One planned shot: _ScoringIndex indexes mScoringValues, where 0 is a miss, and _ScoreTime is
	/// the match-clock time after which Update fires the shot.
	/// </summary>
	[Serializable]
	public class BotScoringShot
	{
		public int _ScoringIndex;

		public float _ScoreTime;
	}

	public const string BotConfigPicked = "BotConfig";

	public const string BotProfilePageKey = "BotProfilePage";

	public const string ScoringSequenceKey = "ScoringSequence";

	public const string CurrentShotIndexKey = "BOT-ShotIdx";

	private const string GDATACONFIG_KEY_BotDisconnect = "BotDisconnectTime";

	public const string TotalMedalsKey = "BOT-TMDW";

	public const string TotalMatchesPlayedKey = "BOT-TMP";

	public const string TotalMatchesWonKey = "BOT-TMW";

	public const string WinningStreakKey = "BOT-WS";

	public const string TotalGoalsKey = "BOT-TG";

	public const string TournyCupsInfo = "BOT_TCI";

	private MultiplayerBotProfileConfiguration mBotProfileData;

	private float mBotScoreUpdateTimer;

	private BotScoringShot[] mScoringSequence;

	private int mCurrentShotIndex;

	/// <summary>
	/// Point values by scoring index. Index 0 is a miss worth nothing and indices 1 to 3 are the
	/// goal zones. Shot indices, ScoringSystem.OnGoal and score replay all rely on this order.
	/// </summary>
	private List<int> mScoringValues = new List<int>
	{
		0,
		ScenarioScoreRecord._InnerGoalScore,
		ScenarioScoreRecord._MidGoalScore,
		ScenarioScoreRecord._OuterGoalScore
	};

	/// <summary>
	/// The highest AvgScore among real players, floored by the stage minimum. GetTargetScore uses
	/// it as the base once bot matches are finished, so DecideBestScoreForMatch should run before
	/// the sequence is prepared.
	/// </summary>
	private int mBestAvgScoreOfPlayerInMatch;

	private ScoringSystem mScoringSystem = new ScoringSystem();

	[SerializeField]
	public float _MatchDuration;

	/// <summary>
	/// Number of player rematch requests the bot will still accept. It is decremented on each
	/// acceptance in DecideRematchRequest.
	/// </summary>
	private int mMaxRematchAccept;

	private bool mIsTournamentStarted;

	private IEnumerator mRematchRequestCoroutine;

	private IEnumerator mLeaveRoomCoroutine;

	private bool mIsScoringSequenceReady;

	/// <summary>
	/// Score held at the moment of a tie. GetPredictedCurrentScore adds it to the replayed
	/// sequence, so tie-break shots stack on top of it.
	/// </summary>
	private int mScoreOnMatchTied;

	private bool mCanChat = true;

	private List<EmojiItem> _Emojis = new List<EmojiItem>();

	private int mChatMessagesTriggered;

	/// <summary>
	/// The value -1 stops TriggerChatMessages, because the sent-message counter is never below 0.
	/// </summary>
	private int mMaxChatMessagesAllowed = -1;

	/// <summary>
	/// Stored as JSON under "BotConfig". Each get deserializes a fresh object, so changing the
	/// returned object does not change the stored property; assign it back instead.
	/// </summary>
	private MultiplayerXPLevelBotConfiguration mBotConfig
	{
		get
		{
			return JsonUtility.FromJson<MultiplayerXPLevelBotConfiguration>(GetProperty<string>("BotConfig"));
		}
		set
		{
			SetProperty("BotConfig", JsonUtility.ToJson(value));
		}
	}

	/// <summary>
	/// Published copy of mCurrentShotIndex for other clients. All local shot logic reads the field.
	/// </summary>
	private int CurrentShotIndex
	{
		get
		{
			return GetProperty<int>("BOT-ShotIdx");
		}
		set
		{
			SetProperty("BOT-ShotIdx", value);
		}
	}

	/// <summary>
	/// The getter returns the local cache and the setter only writes the property. The cache
	/// changes only when OnPropertiesUpdated sees "ScoringSequence", so a value set here is not
	/// readable until that callback runs.
	/// </summary>
	protected BotScoringShot[] ScoringSequence
	{
		get
		{
			return mScoringSequence;
		}
		set
		{
			SetProperty("ScoringSequence", JsonUtility.ToJson(value));
		}
	}

	public int TotalMedalsWon
	{
		get
		{
			return GetProperty<int>("BOT-TMDW");
		}
		set
		{
			SetProperty("BOT-TMDW", value);
		}
	}

	public int TotalMatchesPlayed
	{
		get
		{
			return GetProperty<int>("BOT-TMP");
		}
		set
		{
			SetProperty("BOT-TMP", value);
		}
	}

	public int TotalMatchesWon
	{
		get
		{
			return GetProperty<int>("BOT-TMW");
		}
		set
		{
			SetProperty("BOT-TMW", value);
		}
	}

	public int WinningStreak
	{
		get
		{
			return GetProperty<int>("BOT-WS");
		}
		set
		{
			SetProperty("BOT-WS", value);
		}
	}

	public int TotalGoals
	{
		get
		{
			return GetProperty<int>("BOT-TG");
		}
		set
		{
			SetProperty("BOT-TG", value);
		}
	}

	public KOBotTournamentStats TournamentStats
	{
		get
		{
			return JsonUtility.FromJson<KOBotTournamentStats>(GetProperty<string>("BOT_TCI"));
		}
		set
		{
			SetProperty("BOT_TCI", JsonUtility.ToJson(value));
		}
	}

	public override void Init()
	{
		base.Init();
		// Only the master invents the bot's identity and stats. Other clients skip this block and
		// only flag the player as a bot and set up scoring.
		if (CGMultiplayerManager.pIsMaster)
		{
			// The bot gets a guest-style name once the bot tutorial and the tutorial bot matches
			// are both done. Before that it uses a name from the tutorial flow.
			if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot") && SHBasicsTutorialFlowManager.FinishedBotMatches())
			{
				Name = Utilities.GetGuestName(false);
			}
			else
			{
				Name = SHBasicsTutorialFlowManager.GetRandomBotName();
			}
			BuddyCode = Utilities.GetUniqueKey(false);
			UserID = MultiplayerBotManager.pInstance.GetBotUUIDPrefix() + Guid.NewGuid().ToString();
			CustomisedAvatarData = (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot") ? GetRandomOutfit() : GetRandomOutfitFromDefaultSet());
			int minMedal = 0;
			// The room's medal bounds are clamped into the bot range. For example, room 50..500
			// with bot range 100..300 gives 100..300. If "MXSL" is missing, maxMedal stays 0.
			if (PhotonNetwork.room.CustomProperties.ContainsKey("MNSL"))
			{
				minMedal = (int)PhotonNetwork.room.CustomProperties["MNSL"];
			}
			int minMedalOfBot = MultiplayerBotManager.pInstance.GetMinMedalOfBot();
			if (minMedal < minMedalOfBot)
			{
				minMedal = minMedalOfBot;
			}
			int maxMedal = 0;
			if (PhotonNetwork.room.CustomProperties.ContainsKey("MXSL"))
			{
				maxMedal = (int)PhotonNetwork.room.CustomProperties["MXSL"];
			}
			int maxMedalOfBot = MultiplayerBotManager.pInstance.GetMaxMedalOfBot();
			if (maxMedal > maxMedalOfBot)
			{
				maxMedal = maxMedalOfBot;
			}
			// The integer Random.Range excludes its max, so bounds 100..300 pick a medal from 100
			// to 299.
			MultiplayerXPLevelBotConfiguration botConfigForMedal = MultiplayerBotManager.pInstance.GetBotConfigForMedal(UnityEngine.Random.Range(minMedal, maxMedal));
			mBotConfig = botConfigForMedal;
			if (botConfigForMedal != null)
			{
				int botMedals = 0;
				if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"))
				{
					int roomProperty = CGMultiplayerManager.GetRoomProperty<int>("realPlayersAvgMedals", 0);
					IntRange botMedalRangeAroundPlayersAvgMedals = MultiplayerBotManager.pInstance.GetBotMedalRangeAroundPlayersAvgMedals();
					// The bot's medals are centred on the real players' average. With an average
					// of 100 and a range of -20..20, the draw is 80..119, since the max is
					// exclusive.
					botMedals = UnityEngine.Random.Range(roomProperty + botMedalRangeAroundPlayersAvgMedals._Min, roomProperty + botMedalRangeAroundPlayersAvgMedals._Max);
				}
				else
				{
					// The +1 makes the tutorial max medal count inclusive.
					botMedals = UnityEngine.Random.Range(Singleton<SHBasicsTutorialFlowManager>.Instance._MinBotMedals, Singleton<SHBasicsTutorialFlowManager>.Instance._MaxBotMedals + 1);
				}
				if (botMedals < 0)
				{
					botMedals = 0;
				}
				// Integer division rounds down to an even count, for example 37 becomes 36.
				// Negative draws were already raised to 0.
				CurrentMedal = botMedals / 2 * 2;
				AvgScore = 0;
				string[] countries = GameDataConfig.GetString("MultiplayerBotCountries", "US,GB,AU").Split(',');
				CountryID = countries[UnityEngine.Random.Range(0, countries.Length)];
				// The profile stats are only set when a config was found for the drawn medal.
				SetBotProfilePageData(botConfigForMedal._ProfilePageData);
			}
		}
		IsBot = true;
		mScoringSystem.Init();
		mMaxRematchAccept = MultiplayerBotManager.pInstance.GetBotMaxRematchAllowed();
	}

	private void SetBotProfilePageData(MultiplayerBotProfilePageData profileData)
	{
		if (CGMultiplayerManager.pIsMaster)
		{
			// Medals won are rounded down to even, as CurrentMedal is in Init.
			TotalMedalsWon = UnityEngine.Random.Range(profileData._TotalMedalsWonRange._Min, profileData._TotalMedalsWonRange._Max) / 2 * 2;
			int matchesPlayed = UnityEngine.Random.Range(profileData._TotalMatchesPlayed._Min, profileData._TotalMatchesPlayed._Max);
			TotalMatchesPlayed = matchesPlayed;
			// Wins come from a win percentage with integer division: 150 matches at 40% gives
			// 150*40/100 = 60.
			TotalMatchesWon = matchesPlayed * UnityEngine.Random.Range(profileData._WinningPercentage._Min, profileData._WinningPercentage._Max) / 100;
			WinningStreak = UnityEngine.Random.Range(profileData._WinningStreak._Min, profileData._WinningStreak._Max);
			// Total goals equal matches played times a drawn goals-per-match figure.
			TotalGoals = matchesPlayed * UnityEngine.Random.Range(profileData._AverageGoalsPerMatch._Min, profileData._AverageGoalsPerMatch._Max);
			MultiplayerBotProfilePageData.TournamentProfileData[] tournamentData = profileData._TournamentProfileData.ToArray();
			for (int i = 0; i < tournamentData.Length; i++)
			{
				// Each tournament entry gets its total wins drawn from its own win range before
				// the whole set is stored as JSON.
				tournamentData[i]._TotalWins = UnityEngine.Random.Range(tournamentData[i]._WinRange._Min, tournamentData[i]._WinRange._Max);
			}
			KOBotTournamentStats tournamentStats = new KOBotTournamentStats();
			tournamentStats.TournamentProfileData = tournamentData;
			TournamentStats = tournamentStats;
		}
	}

	protected override void OnPropertiesUpdated(Dictionary<string, object> updatedproperties)
	{
		base.OnPropertiesUpdated(updatedproperties);
		if (updatedproperties.ContainsKey("ScoringSequence"))
		{
			// Refreshes the cache that the ScoringSequence getter returns. This runs on every
			// client that receives the property, the master included.
			mScoringSequence = GetProperty<string>("ScoringSequence").FromJson<BotScoringShot[]>();
		}
		// When the status comes back to InitCompleted, any pending rematch or leave coroutine is
		// stopped so the bot stays for the new session.
		if (updatedproperties.ContainsKey(PROPKEY_PlayerStatus) && pStatus == SelneRa.Gameplay.Player.Status.InitCompleted)
		{
			if (mRematchRequestCoroutine != null)
			{
				StopCoroutine(mRematchRequestCoroutine);
			}
			if (mLeaveRoomCoroutine != null)
			{
				StopCoroutine(mLeaveRoomCoroutine);
			}
			Log("Cancelling bot disconnection", CGDebug.Mask.Gameplay, "Player");
		}
	}

	protected override void OnStatusChanged()
	{
		base.OnStatusChanged();
		if (CGMultiplayerManager.pIsMaster)
		{
			// Once a tournament has started, the master moves the bot straight past gameplay setup
			// without waiting.
			if (mIsTournamentStarted && pStatus == SelneRa.Gameplay.Player.Status.WaitingGamePlaySetup)
			{
				pStatus = SelneRa.Gameplay.Player.Status.GamePlaySetupDone;
			}
			// The master plans shots once per match, in the window from ExpectedMatchDurationSet
			// up to StartedPlaying. The flag is cleared on Ended so the next match plans again.
			if (!mIsScoringSequenceReady && pStatus >= SelneRa.Gameplay.Player.Status.ExpectedMatchDurationSet && pStatus < SelneRa.Gameplay.Player.Status.StartedPlaying)
			{
				if (mBotConfig != null)
				{
					// Picks the profile data for the current mode and stage. PrepareScoreSequence
					// reads its shot range, score margin and kick times.
					mBotProfileData = MultiplayerBotManager.pInstance.GetBotConfigForMode(StageManager.pCurrentMode, pCurrentStage, mBotConfig);
				}
				PrepareScoreSequence();
			}
			if (pStatus == SelneRa.Gameplay.Player.Status.Ended)
			{
				mIsScoringSequenceReady = false;
			}
			if (pStatus == SelneRa.Gameplay.Player.Status.PostGamePlay)
			{
				// Only the second and third entries are read, as an integer range with the max
				// excluded. With the defaults, the delay is 4 or 5 seconds.
				int[] disconnectTimes = GameDataConfig.GetIntArray("BotDisconnectTime", new int[3]
				{
					12,
					4,
					6
				});
				float waitDelay = UnityEngine.Random.Range(disconnectTimes[1], disconnectTimes[2]);
				mLeaveRoomCoroutine = LeaveRoom(waitDelay);
				StartCoroutine(mLeaveRoomCoroutine);
			}
		}
		if (pStatus == SelneRa.Gameplay.Player.Status.GamePlaySetupDone)
		{
			// Set on every client. A rematch acceptance clears it again.
			mIsTournamentStarted = true;
		}
		if (pStatus == SelneRa.Gameplay.Player.Status.EnteringGamePlay && CGMultiplayerManager.pIsMaster)
		{
			// Any running chat is stopped first, so cutscene chat starts with a fresh emoji list
			// and count.
			StopChatMessages();
			StartCoroutine(StartCutsceneChat());
		}
	}

	public void OnPlayerRequestingForRematch()
	{
		StopChatMessages();
		StartCoroutine(DecideRematchRequest());
	}

	/// <summary>
	/// Answers a real player's rematch request after a configured delay. It cancels a pending
	/// leave, then accepts while mMaxRematchAccept stays above 0 and rejects after that. With a
	/// limit of 2, the third request is rejected and a leave is scheduled.
	/// </summary>
	private IEnumerator DecideRematchRequest()
	{
		if (mLeaveRoomCoroutine != null)
		{
			StopCoroutine(mLeaveRoomCoroutine);
		}
		yield return new WaitForSeconds(MultiplayerBotManager.pInstance.GetBotRematchDuration());
		if (mMaxRematchAccept > 0)
		{
			pStatus = SelneRa.Gameplay.Player.Status.RematchAccepted;
			mMaxRematchAccept--;
			// Clearing this stops OnStatusChanged from auto-skipping gameplay setup in the next
			// match.
			mIsTournamentStarted = false;
			yield break;
		}
		int[] disconnectTimes = GameDataConfig.GetIntArray("BotDisconnectTime", new int[3]
		{
			12,
			4,
			6
		});
		float waitDelay = UnityEngine.Random.Range(disconnectTimes[1], disconnectTimes[2]);
		pStatus = SelneRa.Gameplay.Player.Status.RematchRejected;
		mLeaveRoomCoroutine = LeaveRoom(waitDelay);
		StartCoroutine(mLeaveRoomCoroutine);
	}

	/// <summary>
	/// Counts the delay down frame by frame. The loop only exits at 0 or below, so the first check
	/// always holds. The bot asks for a rematch only if it is still master, in the room, online and
	/// not disconnected, and only from the Ended status.
	/// </summary>
	private IEnumerator RequestRematch(float inParam)
	{
		float waitDelay = inParam;
		while (waitDelay > 0f)
		{
			waitDelay -= Time.deltaTime;
			yield return null;
		}
		if (waitDelay <= 0f && CGMultiplayerManager.pIsMaster && CGMultiplayerManager.pIsInRoom && ConnectivityMonitor.pIsInternetAvailable && pAppStatus != SelneRa.Gameplay.Player.AppStatus.Disconnected)
		{
			StopChatMessages();
			if (pStatus == SelneRa.Gameplay.Player.Status.Ended)
			{
				pStatus = SelneRa.Gameplay.Player.Status.RematchAccepted;
			}
		}
	}

	public override void Reset()
	{
		base.Reset();
		// Clears per-match shot progress. The planned sequence and the tie score base are handled
		// separately, in PrepareScoreSequence and OnMatchTied.
		mCurrentShotIndex = 0;
		mBotScoreUpdateTimer = 0f;
		mScoringSystem.ResetToDefault();
		mScoreOnMatchTied = 0;
	}

	protected override void Update()
	{
		base.Update();
		// Shots are replayed on every client while the match runs, and stop when the planned
		// sequence is used up.
		if (pStatus >= SelneRa.Gameplay.Player.Status.StartedPlaying && pStatus < SelneRa.Gameplay.Player.Status.Ended && mCurrentShotIndex < ScoringSequence.Length)
		{
			mBotScoreUpdateTimer += Time.deltaTime;
			// At most one shot fires per frame, because OnBotShot advances the index. Shots
			// scheduled after _MatchDuration never fire.
			if (mBotScoreUpdateTimer < _MatchDuration && mBotScoreUpdateTimer > ScoringSequence[mCurrentShotIndex]._ScoreTime)
			{
				OnBotShot(ScoringSequence[mCurrentShotIndex]._ScoringIndex);
			}
		}
	}

	public override void OnMatchStarted()
	{
		base.OnMatchStarted();
		if (CGMultiplayerManager.pIsMaster && pStatus != SelneRa.Gameplay.Player.Status.Exited)
		{
			pStatus = SelneRa.Gameplay.Player.Status.StartedPlaying;
		}
	}

	public override void OnMatchTimeOver()
	{
		// Only acts if the bot's clock has run this match. Resetting the timer makes a second call
		// a no-op.
		if (mBotScoreUpdateTimer > 0f)
		{
			mBotScoreUpdateTimer = 0f;
			StartCoroutine(WaitAndSetEndStatus());
		}
	}

	private IEnumerator WaitAndSetEndStatus()
	{
		// Waits for internet, a connection and the room, so the final score and status are written
		// only when they can be published.
		yield return new WaitUntil(() => ConnectivityMonitor.pIsInternetAvailable && CGMultiplayerManager.pIsConnected && CGMultiplayerManager.pIsInRoom);
		if (CGMultiplayerManager.pIsMaster && pStatus == SelneRa.Gameplay.Player.Status.StartedPlaying)
		{
			// The score is recomputed from the sequence so the final value matches the shots
			// counted so far, even if a live update was skipped while offline.
			int predictedCurrentScore = GetPredictedCurrentScore();
			if (Score != predictedCurrentScore)
			{
				Score = predictedCurrentScore;
			}
			pStatus = SelneRa.Gameplay.Player.Status.Ended;
		}
	}

	public void RequestRematchOrLeaveRoom()
	{
		// Rematch-or-leave only applies on the master in PvP after the bot tutorial. Either
		// outcome cancels the other pending coroutine.
		if (!CGMultiplayerManager.pIsMaster || StageManager.pCurrentMode != StageManager.Mode.PvP || !Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"))
		{
			return;
		}
		int[] disconnectTimes = GameDataConfig.GetIntArray("BotDisconnectTime", new int[3]
		{
			12,
			4,
			6
		});
		float waitDelay = UnityEngine.Random.Range(disconnectTimes[1], disconnectTimes[2]);
		// A coin flip decides between asking for a rematch and leaving after the same delay.
		if (UnityEngine.Random.value > 0.5f)
		{
			if (mLeaveRoomCoroutine != null)
			{
				StopCoroutine(mLeaveRoomCoroutine);
			}
			mRematchRequestCoroutine = RequestRematch(waitDelay);
			StartCoroutine(mRematchRequestCoroutine);
		}
		else
		{
			if (mRematchRequestCoroutine != null)
			{
				StopCoroutine(mRematchRequestCoroutine);
			}
			mLeaveRoomCoroutine = LeaveRoom(waitDelay);
			StartCoroutine(mLeaveRoomCoroutine);
		}
		Log("Bot will disconnect in " + waitDelay + " sec", CGDebug.Mask.Gameplay, "Player");
	}

	public override void OnMatchTied()
	{
		base.OnMatchTied();
		if (CGMultiplayerManager.pIsMaster)
		{
			// The master restarts the shot clock and index, so the same planned sequence is
			// replayed for the tie-break.
			mBotScoreUpdateTimer = 0f;
			mCurrentShotIndex = 0;
		}
		// The current score becomes the base for GetPredictedCurrentScore. Set on all clients.
		mScoreOnMatchTied = Score;
		mScoringSystem.ResetToDefault();
	}

	private IEnumerator LeaveRoom(float waitDelay)
	{
		yield return new WaitForSeconds(waitDelay);
		// If a rematch was accepted, or a new match has started since the delay began, the bot
		// stays in the room.
		if (pStatus == SelneRa.Gameplay.Player.Status.RematchAccepted || pStatus < SelneRa.Gameplay.Player.Status.Ended)
		{
			yield return null;
			yield break;
		}
		StopChatMessages();
		DisconnectPermanently();
	}

	/// <summary>
	/// Builds the shot plan. It draws a shot count, then walks shot by shot. While the running
	/// average, with multipliers, is below the target average, it only allows values whose
	/// multiplied worth beats the current average, which rules out misses. Otherwise it only allows
	/// values below it. If nothing qualifies, it falls back to the highest or lowest value. For
	/// example, with a target of 600 over 10 shots the target average is 60, and each draw steers
	/// the running average back toward 60.
	/// </summary>
	private void PrepareScoreSequence()
	{
		int shotCount = 0;
		// Tutorial kick counts include the max because of the +1. Profile shot counts exclude it.
		shotCount = ((!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot")) ? UnityEngine.Random.Range(Singleton<SHBasicsTutorialFlowManager>.Instance._MinBotKickRange, Singleton<SHBasicsTutorialFlowManager>.Instance._MaxBotKickRange + 1) : UnityEngine.Random.Range(mBotProfileData._ShotsRange._Min, mBotProfileData._ShotsRange._Max));
		int targetScore = GetTargetScore();
		CGDebug.Log("Bot player" + Name + "\t with best average score:" + mBestAvgScoreOfPlayerInMatch + "and with score margin Min:" + mBotProfileData._ScoreMargin._Min + " Max:" + mBotProfileData._ScoreMargin._Max + " will play for target score :" + targetScore, CGDebug.Mask.None, CGDebug.Priority.Low);
		int targetAvgScore = targetScore / shotCount;
		List<int> candidateValues = new List<int>(mScoringValues);
		int totalScore = 0;
		List<int> shotValues = new List<int>();
		int shotsTaken = 0;
		// A throwaway ScoringSystem tracks multipliers during planning so the live scoring state
		// is not touched.
		ScoringSystem scoringSystem = new ScoringSystem();
		do
		{
			int index = UnityEngine.Random.Range(0, candidateValues.Count);
			int shotValue = candidateValues[index];
			shotsTaken++;
			if (shotValue > 0)
			{
				// The goal zone is passed as its index in mScoringValues, matching what OnBotShot
				// later passes for the same shot.
				scoringSystem.OnGoal(mScoringValues.FindIndex((int v) => v == shotValue), true);
				totalScore += shotValue * scoringSystem.pCurrentMultiplier;
			}
			else
			{
				scoringSystem.OnMiss();
			}
			shotValues.Add(shotValue);
			int currentAvgScore = totalScore / shotValues.Count;
			if (currentAvgScore < targetAvgScore)
			{
				candidateValues = new List<int>();
				int highestValue = 0;
				for (int i = 0; i < mScoringValues.Count; i++)
				{
					int value = mScoringValues[i];
					if (value > highestValue)
					{
						highestValue = value;
					}
					if (value * scoringSystem.pCurrentMultiplier > currentAvgScore)
					{
						candidateValues.Add(value);
					}
				}
				if (candidateValues.Count == 0)
				{
					candidateValues.Add(highestValue);
				}
			}
			else
			{
				candidateValues = new List<int>();
				int lowestValue = int.MaxValue;
				for (int j = 0; j < mScoringValues.Count; j++)
				{
					int value = mScoringValues[j];
					if (value < lowestValue)
					{
						lowestValue = value;
					}
					if (value * scoringSystem.pCurrentMultiplier < currentAvgScore)
					{
						candidateValues.Add(mScoringValues[j]);
					}
				}
				if (candidateValues.Count == 0)
				{
					candidateValues.Add(lowestValue);
				}
			}
		}
		while (shotsTaken < shotCount);
		List<BotScoringShot> shots = new List<BotScoringShot>();
		float scoreTime = 0f;
		// The match is split into count+1 slots, so the last shot's base time is one slot before
		// the end. With 60 s and 9 shots the slot is 6 s: shot 3 has base 18 s, and a kick range
		// of 1..3 puts it between 19 and 21 s.
		float timeSlot = _MatchDuration / (shotValues.Count + 1);
		for (int k = 0; k < shotValues.Count; k++)
		{
			scoreTime = (float)k * timeSlot;
			scoreTime = UnityEngine.Random.Range(mBotProfileData._KickTimeRange._Min + scoreTime, mBotProfileData._KickTimeRange._Max + scoreTime);
			BotScoringShot botScoringShot = new BotScoringShot();
			botScoringShot._ScoringIndex = mScoringValues.IndexOf(shotValues[k]);
			botScoringShot._ScoreTime = scoreTime;
			shots.Add(botScoringShot);
		}
		string json = shots.ToArray().ToJson();
		// Written as a raw property. The local cache fills in through OnPropertiesUpdated.
		SetProperty("ScoringSequence", json);
		mIsScoringSequenceReady = true;
	}

	/// <summary>
	/// Chooses the total score the bot aims for, rounded to a multiple of 10, by one of three
	/// paths: a margin over the best player average after all bot matches, a tier-based range for
	/// the second bot match, or the tutorial range.
	/// </summary>
	private int GetTargetScore()
	{
		int result = 0;
		if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"))
		{
			if (SHBasicsTutorialFlowManager.FinishedBotMatches())
			{
				// With a best average of 500 and a 12% margin, the result is 500 + 500*12/100 =
				// 560.
				result = mBestAvgScoreOfPlayerInMatch + mBestAvgScoreOfPlayerInMatch * UnityEngine.Random.Range(mBotProfileData._ScoreMargin._Min, mBotProfileData._ScoreMargin._Max) / 100;
				// Math.Round uses banker's rounding, so 565 gives 56.5, which rounds to 56, giving
				// 560.
				result = (int)(Math.Round((double)result / 10.0) * 10.0);
				CGDebug.Log("Finised all bot matches, assigning", CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
			}
			else
			{
				// The format is "tier|min-max" entries separated by commas. Only the first
				// character of each entry is read as its tier, so tiers must be single digits, and
				// exactly two entries are read.
				string scoreRangeConfig = GameDataConfig.GetString("SecondBotScoreRange", "0|600-1200,1|750-1200");
				string[] tierEntries = scoreRangeConfig.Split(',');
				int[] tournamentTiers = new int[2]
				{
					int.Parse(tierEntries[0][0].ToString()),
					int.Parse(tierEntries[1][0].ToString())
				};
				IntRange[] tierScoreRanges = new IntRange[2];
				string[] firstRangeValues = tierEntries[0].Split('|')[1].Split('-');
				tierScoreRanges[0] = new IntRange(int.Parse(firstRangeValues[0]), int.Parse(firstRangeValues[1]));
				string[] secondRangeValues = tierEntries[1].Split('|')[1].Split('-');
				tierScoreRanges[1] = new IntRange(int.Parse(secondRangeValues[0]), int.Parse(secondRangeValues[1]));
				// The first range is used only when the current tier equals the first tier. Any
				// other tier uses the second. With the defaults, tier 0 gives 600 to 1199 before
				// rounding.
				result = (((int)KOTournamentManager.CurrentTier != tournamentTiers[0]) ? ((int)(Math.Round((double)UnityEngine.Random.Range(tierScoreRanges[1]._Min, tierScoreRanges[1]._Max) / 10.0) * 10.0)) : ((int)(Math.Round((double)UnityEngine.Random.Range(tierScoreRanges[0]._Min, tierScoreRanges[0]._Max) / 10.0) * 10.0)));
				CGDebug.Log("Starting second bot match with range for Tier :" + tournamentTiers[0] + "\t min" + tierScoreRanges[0]._Min + " max " + tierScoreRanges[0]._Max + "\n Tier :" + tournamentTiers[1] + "\t min" + tierScoreRanges[1]._Min + " max " + tierScoreRanges[1]._Max + "\n And target score is " + result, CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
			}
		}
		else
		{
			result = (int)(Math.Round((double)UnityEngine.Random.Range(Singleton<SHBasicsTutorialFlowManager>.Instance._MinBotScoreRange, Singleton<SHBasicsTutorialFlowManager>.Instance._MaxBotScoreRange) / 10.0) * 10.0);
		}
		return result;
	}

	/// <summary>
	/// Applies one shot to the live ScoringSystem on every client. Only the master counts goals and
	/// publishes the shot index, the shot result and the score, and only while online and in the
	/// room.
	/// </summary>
	private void OnBotShot(int inScoreIndex)
	{
		if (inScoreIndex > 0)
		{
			mScoringSystem.OnGoal(inScoreIndex, true);
			if (CGMultiplayerManager.pIsMaster)
			{
				TotalGoals++;
			}
		}
		else
		{
			mScoringSystem.OnMiss();
		}
		mCurrentShotIndex++;
		if (CGMultiplayerManager.pIsMaster && ConnectivityMonitor.pIsInternetAvailable && CGMultiplayerManager.pIsInRoom)
		{
			CurrentShotIndex = mCurrentShotIndex;
			// Points for the shot are its zone value times the multiplier after the shot. A miss
			// gives 0.
			OnShotEnd(mScoringValues[inScoreIndex] * mScoringSystem.pCurrentMultiplier, mScoringSystem.pCurrentMultiplier, mScoringSystem.pMultiplierInProgress);
			int predictedCurrentScore = GetPredictedCurrentScore();
			if (Score != predictedCurrentScore)
			{
				Score = predictedCurrentScore;
			}
		}
	}

	/// <summary>
	/// Replays the first mCurrentShotIndex planned shots through a fresh ScoringSystem to rebuild
	/// the score with the same multiplier rules. It then adds the score held at a tie.
	/// </summary>
	private int GetPredictedCurrentScore()
	{
		ScoringSystem scoringSystem = new ScoringSystem();
		int score = 0;
		for (int i = 0; i < mCurrentShotIndex; i++)
		{
			if (ScoringSequence[i]._ScoringIndex > 0)
			{
				scoringSystem.OnGoal(ScoringSequence[i]._ScoringIndex, true);
			}
			else
			{
				scoringSystem.OnMiss();
			}
			score += mScoringValues[ScoringSequence[i]._ScoringIndex] * scoringSystem.pCurrentMultiplier;
		}
		return mScoreOnMatchTied + score;
	}

	/// <summary>
	/// Picks one random item per category from purchasable soft-currency articles. Before the bot
	/// tutorial is done, it also requires items shipped with the app. Skins skip that check.
	/// </summary>
	private KOPlayerAvatarData GetRandomOutfit()
	{
		KOPlayerAvatarData avatarData = new KOPlayerAvatarData();
		List<AbstractArticle> articles = new List<AbstractArticle>();
		avatarData._Gender = ((UnityEngine.Random.value > 0.5f) ? "Male" : "Female");
		foreach (Shirt shirt in LockerRoomLogic.articleCat.shirts)
		{
			if (shirt.purchaseable && shirt._CurrencyType == CurrencyType.SoftCurrency)
			{
				if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"))
				{
					articles.Add(shirt);
				}
				else if (shirt.isShippedWithApp)
				{
					articles.Add(shirt);
				}
			}
		}
		int index = UnityEngine.Random.Range(0, articles.Count);
		avatarData._ShirtId = articles[index].ID;
		articles.Clear();
		foreach (Shoes shoe in LockerRoomLogic.articleCat.shoes)
		{
			if (shoe.purchaseable && shoe._CurrencyType == CurrencyType.SoftCurrency)
			{
				if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"))
				{
					articles.Add(shoe);
				}
				else if (shoe.isShippedWithApp)
				{
					articles.Add(shoe);
				}
			}
		}
		index = UnityEngine.Random.Range(0, articles.Count);
		avatarData._ShoesId = articles[index].ID;
		articles.Clear();
		foreach (Shorts shorts in LockerRoomLogic.articleCat.shorts)
		{
			if (shorts.purchaseable && shorts._CurrencyType == CurrencyType.SoftCurrency)
			{
				if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"))
				{
					articles.Add(shorts);
				}
				else if (shorts.isShippedWithApp)
				{
					articles.Add(shorts);
				}
			}
		}
		index = UnityEngine.Random.Range(0, articles.Count);
		avatarData._ShortsId = articles[index].ID;
		articles.Clear();
		foreach (Socks sock in LockerRoomLogic.articleCat.socks)
		{
			if (sock.purchaseable && sock._CurrencyType == CurrencyType.SoftCurrency)
			{
				if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"))
				{
					articles.Add(sock);
				}
				else if (sock.isShippedWithApp)
				{
					articles.Add(sock);
				}
			}
		}
		index = UnityEngine.Random.Range(0, articles.Count);
		avatarData._SocksId = articles[index].ID;
		List<AbstractArticle> hairArticles = new List<AbstractArticle>();
		foreach (Hair hair in LockerRoomLogic.articleCat.hair)
		{
			if (hair.purchaseable && hair._CurrencyType == CurrencyType.SoftCurrency)
			{
				if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"))
				{
					hairArticles.Add(hair);
				}
				else if (hair.isShippedWithApp)
				{
					hairArticles.Add(hair);
				}
			}
		}
		index = UnityEngine.Random.Range(0, hairArticles.Count);
		avatarData._HairId = hairArticles[index].ID;
		// Clears the shared list for the remaining categories; hair was collected in its own list.
		articles.Clear();
		foreach (Skin skin in LockerRoomLogic.articleCat.skins)
		{
			if (skin.purchaseable && skin._CurrencyType == CurrencyType.SoftCurrency)
			{
				articles.Add(skin);
			}
		}
		index = UnityEngine.Random.Range(0, articles.Count);
		avatarData._SkinId = articles[index].ID;
		articles.Clear();
		foreach (BallData ball in LockerRoomLogic.articleCat.balls)
		{
			if (ball.purchaseable && ball._CurrencyType == CurrencyType.SoftCurrency)
			{
				if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"))
				{
					articles.Add(ball);
				}
				else if (ball.isShippedWithApp)
				{
					articles.Add(ball);
				}
			}
		}
		index = UnityEngine.Random.Range(0, articles.Count);
		avatarData._BallId = articles[index].ID;
		articles.Clear();
		foreach (Face facialStyle in LockerRoomLogic.articleCat.facialStyles)
		{
			if (facialStyle.purchaseable && facialStyle._CurrencyType == CurrencyType.SoftCurrency)
			{
				// A female bot only gets female faces. A male bot may get any face.
				if (avatarData._Gender == AbstractArticle.Gender.Female.ToString())
				{
					if (facialStyle._Gender == AbstractArticle.Gender.Female)
					{
						articles.Add(facialStyle);
					}
				}
				else
				{
					articles.Add(facialStyle);
				}
			}
		}
		index = UnityEngine.Random.Range(0, articles.Count);
		avatarData._FaceId = articles[index].ID;
		return avatarData;
	}

	/// <summary>
	/// Builds a tutorial outfit from a catalogue avatar set. The mannequin's current shirt and one
	/// event shirt are excluded. The same gender roll decides both the set and the recorded gender,
	/// so they match.
	/// </summary>
	private KOPlayerAvatarData GetRandomOutfitFromDefaultSet()
	{
		List<string> excludedIds = new List<string>
		{
			Singleton<Mannequin>.Instance.shirt.ID,
			"Event_Shirt_01"
		};
		float genderRoll = UnityEngine.Random.value;
		List<string> randomAvatarSet = CatalogueManager.GetRandomAvatarSet(genderRoll > 0.5f, excludedIds.ToArray());
		KOPlayerAvatarData avatarData = new KOPlayerAvatarData();
		avatarData._ShirtId = randomAvatarSet.Find((string id) => id.Contains("Shirt"));
		// Each matched ID is removed so later substring searches cannot pick it again.
		randomAvatarSet.Remove(avatarData._ShirtId);
		avatarData._ShoesId = randomAvatarSet.Find((string id) => id.Contains("Shoes"));
		randomAvatarSet.Remove(avatarData._ShoesId);
		avatarData._ShortsId = randomAvatarSet.Find((string id) => id.Contains("Shorts"));
		randomAvatarSet.Remove(avatarData._ShortsId);
		avatarData._SocksId = randomAvatarSet.Find((string id) => id.Contains("Socks"));
		randomAvatarSet.Remove(avatarData._SocksId);
		// The match is case-sensitive, so hair IDs must contain lowercase "hair".
		avatarData._HairId = randomAvatarSet.Find((string id) => id.Contains("hair"));
		avatarData._Gender = ((genderRoll > 0.5f) ? "Male" : "Female");
		List<AbstractArticle> articles = new List<AbstractArticle>();
		foreach (Skin skin in LockerRoomLogic.articleCat.skins)
		{
			if (skin.purchaseable && skin._CurrencyType == CurrencyType.SoftCurrency)
			{
				articles.Add(skin);
			}
		}
		int index = UnityEngine.Random.Range(0, articles.Count);
		avatarData._SkinId = articles[index].ID;
		articles.Clear();
		foreach (BallData ball in LockerRoomLogic.articleCat.balls)
		{
			if (ball.purchaseable && ball._CurrencyType == CurrencyType.SoftCurrency && ball.isShippedWithApp)
			{
				articles.Add(ball);
			}
		}
		index = UnityEngine.Random.Range(0, articles.Count);
		avatarData._BallId = articles[index].ID;
		articles.Clear();
		foreach (Face facialStyle in LockerRoomLogic.articleCat.facialStyles)
		{
			if (!facialStyle.purchaseable || facialStyle._CurrencyType != CurrencyType.SoftCurrency)
			{
				continue;
			}
			if (avatarData._Gender == AbstractArticle.Gender.Female.ToString())
			{
				if (facialStyle._Gender == AbstractArticle.Gender.Female)
				{
					articles.Add(facialStyle);
				}
			}
			else
			{
				articles.Add(facialStyle);
			}
		}
		index = UnityEngine.Random.Range(0, articles.Count);
		avatarData._FaceId = articles[index].ID;
		return avatarData;
	}

	/// <summary>
	/// Takes the highest AvgScore among non-bot players and raises it to the stage minimum if it
	/// falls below. The stage comes from the room's "SI" property and defaults to Street.
	/// </summary>
	public void DecideBestScoreForMatch(List<KOTournamentPlayer> matchPlayers)
	{
		mBestAvgScoreOfPlayerInMatch = 0;
		for (int i = 0; i < matchPlayers.Count; i++)
		{
			if (!matchPlayers[i].IsBot && mBestAvgScoreOfPlayerInMatch < matchPlayers[i].AvgScore)
			{
				mBestAvgScoreOfPlayerInMatch = matchPlayers[i].AvgScore;
			}
		}
		Stage inStage = Stage.Street;
		if (PhotonNetwork.room.CustomProperties.ContainsKey("SI"))
		{
			inStage = (Stage)PhotonNetwork.room.CustomProperties["SI"];
		}
		int minimumAvgScore = MultiplayerBotManager.pInstance.GetMinimumAvgScore(inStage);
		if (mBestAvgScoreOfPlayerInMatch < minimumAvgScore)
		{
			CGDebug.Log("Best avg score found was zero, Setting to minimum avg score from settings", CGDebug.Mask.None, CGDebug.Priority.Low);
			mBestAvgScoreOfPlayerInMatch = minimumAvgScore;
		}
		CGDebug.Log("Bot player" + Name + "\t found best average score to play the match is" + mBestAvgScoreOfPlayerInMatch, CGDebug.Mask.None, CGDebug.Priority.Low);
	}

	/// <summary>
	/// After a random gap, and only if the bot has not yet spawned in the stadium, loads cutscene
	/// emojis, draws a message limit (max excluded) and starts the chat loop.
	/// </summary>
	private IEnumerator StartCutsceneChat()
	{
		FloatRange timeRange = MultiplayerBotManager.pInstance.GetEmojisTimesGap();
		yield return new WaitForSeconds(UnityEngine.Random.Range(timeRange._Min, timeRange._Max));
		mChatMessagesTriggered = 0;
		if (pStatus < SelneRa.Gameplay.Player.Status.SpawnedInStadium)
		{
			MultiplayerBotEmojiData emojiData = MultiplayerBotManager.pInstance.GetEmojiItemsFor(MultiplayerBotEmojiLoc.CutScene);
			if (emojiData != null)
			{
				EmojiItem[] emojiItems = emojiData._Emojis;
				mMaxChatMessagesAllowed = UnityEngine.Random.Range(emojiData._MaxEmojisAllowed._Min, emojiData._MaxEmojisAllowed._Max);
				if (emojiItems == null)
				{
					_Emojis = new List<EmojiItem>();
				}
				else
				{
					// The list constructor copies the array, so removing sent emojis does not
					// change the configured array.
					_Emojis = new List<EmojiItem>(emojiItems);
				}
				// Started by name so that StopChatMessages can stop it with StopCoroutine by name.
				StartCoroutine("TriggerChatMessages");
			}
		}
	}

	public void EnablePostMatchChat(bool won)
	{
		mChatMessagesTriggered = 0;
		StartCoroutine(StartPostMatchChat(won));
	}

	private IEnumerator StartPostMatchChat(bool won)
	{
		// Enables chat first. A StopChatMessages call during the wait sets this false and stops
		// the loop from starting.
		mCanChat = true;
		FloatRange chatTime = MultiplayerBotManager.pInstance.GetEmojisTimesGap();
		yield return new WaitForSeconds(UnityEngine.Random.Range(chatTime._Min, chatTime._Max));
		MultiplayerBotEmojiData emojiData = MultiplayerBotManager.pInstance.GetEmojiItemsFor(MultiplayerBotEmojiLoc.CutScene);
		if (emojiData != null)
		{
			EmojiItem[] emojiItems = emojiData._Emojis;
			mMaxChatMessagesAllowed = UnityEngine.Random.Range(emojiData._MaxEmojisAllowed._Min, emojiData._MaxEmojisAllowed._Max);
			if (emojiItems == null)
			{
				_Emojis = new List<EmojiItem>();
			}
			else
			{
				_Emojis = new List<EmojiItem>(emojiItems);
			}
			if (mCanChat)
			{
				StartCoroutine("TriggerChatMessages");
			}
		}
	}

	/// <summary>
	/// Sends random emojis without repeats, since each sent one is removed. It waits a random gap
	/// between messages and stops when the app is no longer active, the list runs out or the limit
	/// is reached.
	/// </summary>
	private IEnumerator TriggerChatMessages()
	{
		while (pAppStatus == SelneRa.Gameplay.Player.AppStatus.Active && _Emojis != null && _Emojis.Count > 0 && mChatMessagesTriggered < mMaxChatMessagesAllowed)
		{
			int index = UnityEngine.Random.Range(0, _Emojis.Count);
			SendChatMessage(_Emojis[index]._ID);
			_Emojis.RemoveAt(index);
			mChatMessagesTriggered++;
			FloatRange chatTime = MultiplayerBotManager.pInstance.GetEmojisTimesGap();
			yield return new WaitForSeconds(UnityEngine.Random.Range(chatTime._Min, chatTime._Max));
		}
	}

	public void StopChatMessages()
	{
		// Setting -1 and emptying the list stop any loop iteration that is already waiting, even
		// if StopCoroutine misses it.
		mMaxChatMessagesAllowed = -1;
		_Emojis = new List<EmojiItem>();
		StopCoroutine("TriggerChatMessages");
		mCanChat = false;
	}

	private void OnDestroy()
	{
		// Stops every pending chat, rematch, leave and end-status coroutine when the object is
		// destroyed.
		StopAllCoroutines();
	}
}
