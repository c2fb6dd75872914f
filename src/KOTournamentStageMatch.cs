/*
 * Runs one knockout-tournament match for humans and bots that share a Photon room. The master
 * client generates the match data and publishes it as a JSON room property, and other clients read
 * it back in Init. Once players are ready, OnPlayersReadyForMatch picks the regular or extra-time
 * duration and primes the bots, and the master publishes up to three random winner candidates.
 * OnUpdate advances the master's bot timers and counts the remaining time down to OnTimeOver,
 * which processes results only when there is no tie. IdentifyWinner breaks ties with another
 * extra-time round, goals scored or the published candidates, and OnMatchEnded then settles medals
 * and achievements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelneRa;
using SelneRa.Gameplay;
using SelneRa.Gameplay.Achievements;
using SelneRa.Networking;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using ExitGames.Client.Photon;
using UnityEngine;
using Player = SelneRa.Gameplay.Player;
using Random = UnityEngine.Random;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class KOTournamentStageMatch : CGKOTournamentStageMatch
{
	private const string LogIdentity = "[KOTournamentStageMatch] -";

	/// <summary>
	/// Prefixes for room property keys, each suffixed with stage and group id so every stage and
	/// group has its own slots. DecideRandomWinner writes them and IdentifyWinner reads them in the
	/// order I, II, III as fallbacks.
	/// </summary>
	public const string PropKeyRandomWinnerUserId = "RndWnr";
	public const string PropKeyRandomWinnerUserIdII = "RndWnrII";
	public const string PropKeyRandomWinnerUserIdIII = "RndWnrIII";

	/// <summary>
	/// Raised after each shot with _PlayerScores rebuilt in descending score order, so the first
	/// entry is the current leader.
	/// </summary>
	public Action<Dictionary<KOTournamentPlayer, int>> OnLeadingPlayerScoreChange;

	public Action OnMatchTimeOver;

	private MultiplayerMatch mMultiplayerMatchData = new MultiplayerMatch();

	protected float mDefaultMatchDuration;
	protected float mExtraTimeDuration;

	private float mCountdownDuration;

	/// <summary>
	/// Set to the full period length in OnPlayersReadyForMatch and recomputed in OnUpdate only
	/// while positive, so reaching 0 triggers OnTimeOver once per period.
	/// </summary>
	protected double mRemainingTime;

	public float pCurrentMatchCountDownDuration
	{
		get
		{
			return mCountdownDuration;
		}
	}

	private bool mIsPlayingExtraTime;

	private CGMatchArenaSettings.CGMatchAreana mArena;

	List<KOTournamentBotPlayer> mBotPlayers = new List<KOTournamentBotPlayer>();

	/// <summary>
	/// One entry per player, added in OnMatchStart together with the shot subscription.
	/// HandleOnShotCompleted only updates keys that already exist, so a player missing at match
	/// start is never ranked.
	/// </summary>
	public Dictionary<KOTournamentPlayer, int> _PlayerScores = new Dictionary<KOTournamentPlayer, int>();
	/// <summary>
	/// Extra-time rounds granted by IdentifyWinner. When it equals _MaxExtraTimeAllowed, the tie is
	/// settled by goals or stored candidates instead of another round.
	/// </summary>
	int mExtraTimeRoundCount = 0;

	protected override int MaxPlayersCount
	{
		get
		{
			// During a tie-break only the tied players take part, so capacity shrinks to their
			// count. For example, two tied players in a four-player arena gives 2.
			return mScoreTiedPlayers != null &&
				mScoreTiedPlayers.Count > 0 ? mScoreTiedPlayers.Count : mArena._PlayersPerMatch;
		}
	}

	public KOTournamentStageMatch()
	{
		mMultiplayerMatchData.Init(MatchData.Type.RealTimeMultiplayer);
	}

	public override void Init(params object[] initParams)
	{
		base.Init(initParams);

		mArena = (CGMatchArenaSettings.CGMatchAreana)initParams[0];

		mDefaultMatchDuration = mArena._PlayDuration;
		mCountdownDuration = mArena._CountDownTime;
		mExtraTimeDuration = mArena._ExtraTimeOnMatchTie;

		Hashtable customProperties = PhotonNetwork.room.CustomProperties;
		// Stage, group id and "md" together form the key, so matches for different stages or
		// groups keep separate data in the same room.
		string propertyKey = pStage.ToString() + pGroupId + "md";
		if (CGMultiplayerManager.pIsMaster)
		{
			MultiplayerMatch mpMatch = new MultiplayerMatch();
			mpMatch.Init(MatchData.Type.RealTimeMultiplayer);
			// The master generates 60 scenarios and publishes them as JSON so that every
			// non-master client sets up the same match.
			MultiplayerMatchData _data = mpMatch.GenerateRandomMatchData(stageId: mArena._Id, scenariosCount: 60);

			CGMultiplayerManager.SetRoomProperty(propertyKey, JsonUtility.ToJson(_data));

			SetMatchData(_data);
		}
		else
		{
			// If the property is not present yet, no match data is set on this client here.
			string matchData = CGMultiplayerManager.GetRoomProperty(propertyKey, string.Empty);
			if (!string.IsNullOrEmpty(matchData))
			{
				SetupMatchDataFor(matchData);
			}
		}
	}

	private void HandleOnShotCompleted(KOTournamentPlayer _inPlayer, int _inScore)
	{
		if (_PlayerScores.ContainsKey(_inPlayer))
		{
			// The stored value is taken from the player's Score, not from the _inScore argument.
			_PlayerScores[_inPlayer] = _inPlayer.Score;
		}

		_PlayerScores = _PlayerScores.OrderByDescending(s => s.Key.Score)
			.ToDictionary(p => p.Key, p => p.Value);

		if (OnLeadingPlayerScoreChange != null)
		{
			OnLeadingPlayerScoreChange.Invoke(_PlayerScores);
		}
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		if (CGMultiplayerManager.pIsMaster)
		{
			// Master-only bot timers. After the booster hold time, bots are marked ReadyToPlay.
			// After the arena countdown, they are marked CountDownDone. Each timer fires once,
			// because it stops being positive.
			if (mStatus == Status.BeginningMatch)
			{
				if (mBotPowerupSelectionCountdown > 0)
				{
					mBotPowerupSelectionCountdown -= Time.deltaTime;
					if (mBotPowerupSelectionCountdown <= 0)
					{
						mBotPlayers.ForEach(bot =>
						{
							SetStatusReadyToPlay(bot);
						});
					}
				}
			}
			else if (mStatus == Status.PlayersReadyToPlay)
			{
				if (mBotFinalCountdown > 0)
				{
					mBotFinalCountdown -= Time.deltaTime;
					if (mBotFinalCountdown <= 0)
					{
						mBotPlayers.ForEach(bot =>
						{
							SetStatusCountDownDone(bot);
						});
					}
				}
			}
		}

		if (mStatus == Status.Started)
		{
			if (!ConnectivityMonitor.pIsInternetAvailable && mPlayers.Count == 1)
			{
				mMatchStartedTime += Time.deltaTime;
			}

			if (mRemainingTime > 0)
			{
				// For example, a duration of 60 with 61.2 elapsed gives -1.2, which is clamped to
				// 0 before OnTimeOver runs. The outer > 0 check prevents repeat calls.
				mRemainingTime = mMatchDuration - mMatchElapsedTime;
				if (mRemainingTime <= 0)
				{
					mRemainingTime = 0;
					OnTimeOver();
				}
			}
		}
	}

	public override void AddPlayersToMatch<T>(T inPlayer)
	{
		base.AddPlayersToMatch<T>(inPlayer);

		// Bots are also listed separately so the master's timers in OnUpdate can advance their
		// statuses.
		if (inPlayer.IsBot)
		{
			KOTournamentBotPlayer bot = inPlayer as KOTournamentBotPlayer;
			mBotPlayers.Add(bot);
		}
	}

	private float mBotPowerupSelectionCountdown;
	private float mBotFinalCountdown;

	public float pWaitTimeForBoosterSelection
	{
		get
		{
			return GameDataConfig.GetFloat("BallSelectionHoldTime", 10f);
		}
	}

	protected override void OnPlayersReadyForMatch()
	{
		base.OnPlayersReadyForMatch();

		// A start time other than -1 marks a later period after a tie, which is treated as extra
		// time.
		mIsPlayingExtraTime = mMatchStartedTime != -1.0f;

		mMatchDuration = mIsPlayingExtraTime ? mExtraTimeDuration : mDefaultMatchDuration;
		// In extra time, bots are marked ready after 0.1 s instead of waiting the configured
		// booster hold time, which defaults to 10 s.
		mBotPowerupSelectionCountdown = mIsPlayingExtraTime ? 0.1f : pWaitTimeForBoosterSelection;
		mBotFinalCountdown = mArena._CountDownTime;

		mRemainingTime = mMatchDuration;

		int number_of_bots = 0;
		for (int i = 0; i < mPlayers.Count; i += 1)
		{
			if (mPlayers[i].IsBot)
			{
				KOTournamentBotPlayer bot = mPlayers[i] as KOTournamentBotPlayer;
				// Bots always receive the arena's regular duration, even during extra time.
				bot._MatchDuration = mArena._PlayDuration;
				// Only the first bot receives the full player list. Every later bot gets an empty
				// list.
				bot.DecideBestScoreForMatch(number_of_bots == 0 ? GetPlayersInMatch<KOTournamentPlayer>() : new List<KOTournamentPlayer>());
				number_of_bots += 1;
			}
		}

		EnterGamePlay();

		if (CGMultiplayerManager.pIsMaster)
		{
			// Candidates are drawn from all players up front so they exist if the match ends in a
			// tie between two bots or after the last allowed extra time.
			DecideRandomWinner(mPlayers);
		}
	}

	public override void OnPlayersReadyToPlay()
	{
		base.OnPlayersReadyToPlay();

		if (CGMultiplayerManager.pIsMaster)
		{
			for (int i = 0; i < mPlayers.Count; i += 1)
			{
				if (mPlayers[i].IsBot)
				{
					KOTournamentBotPlayer bot = mPlayers[i] as KOTournamentBotPlayer;
					// Once everyone is ready to play, the master stops the bots' chat messages.
					bot.StopChatMessages();
				}
			}
		}
	}

	protected override void OnMatchStart()
	{
		base.OnMatchStart();

		mPlayers.ForEach(p =>
		{
			KOTournamentPlayer _player = p as KOTournamentPlayer;
			// This guard keeps extra-time rounds from re-adding players or subscribing the same
			// handler twice.
			if (!_PlayerScores.ContainsKey(_player))
			{
				_PlayerScores.Add(_player, 0);
				_player.OnShotCompleted += HandleOnShotCompleted;
			}
		});
	}

	protected override void OnMatchEnded()
	{
		Player winner = GetWinner();

		// Medal accounting applies only outside games with friends. Friend games only grant the
		// win achievement.
		if (KOTournamentManager.CurrentGameType != GameType.WithFriends)
		{
			int WinMedalsForMatch = 0;
			// One-vs-one and one-vs-three take amounts from the medal system for the current
			// stage. Other game types use the tournament's configured amounts.
			if (KOTournamentManager.CurrentGameType == GameType.OneVsOne || KOTournamentManager.CurrentGameType == GameType.OneVsThree)
			{
				WinMedalsForMatch = MedalSystemManager.GetAmountOnWinForMode(KOTournamentManager.CurrentGameType, (int)StageManager.currentStage);
			}
			else
			{
				WinMedalsForMatch = RealTimeTournamentManager._Tournament.pWinMedals;
			}

			int loseMedalsForMatch = 0;
			if (KOTournamentManager.CurrentGameType == GameType.OneVsOne || KOTournamentManager.CurrentGameType == GameType.OneVsThree)
			{
				loseMedalsForMatch = MedalSystemManager.GetAmountOnLoseForMode(KOTournamentManager.CurrentGameType, (int)StageManager.currentStage);
			}
			else
			{
				loseMedalsForMatch = RealTimeTournamentManager._Tournament.pLoseMedals;
			}

			for (int i = 0; i < mPlayers.Count; ++i)
			{
				if (mPlayers[i].IsBot)
				{
					// Only the master updates bot statistics, so each change is applied once per
					// match.
					if (CGMultiplayerManager.pIsMaster)
					{
						KOTournamentBotPlayer _bot = mPlayers[i] as KOTournamentBotPlayer;

						// When there is no winner, bot statistics stay unchanged.
						if (winner != null)
						{
							if (winner.UserID == _bot.UserID)
							{
								//Winner
								if (pStage == TournamentStages.Final)
								{
									_bot.TotalMatchesPlayed += 1;
									_bot.TotalMatchesWon += 1;

									_bot.WinningStreak += 1;

									_bot.TotalMedalsWon += WinMedalsForMatch;

									_bot.CurrentMedal += WinMedalsForMatch;
								}
							}
							else
							{
								_bot.TotalMatchesPlayed += 1;
								int calculatedMedal = _bot.CurrentMedal - loseMedalsForMatch;

								_bot.CurrentMedal = calculatedMedal < 0 ? 0 : calculatedMedal;

								_bot.WinningStreak = 0;
							}
						}
					}
				}
				else if (mPlayers[i].IsLocal)
				{
					KOTournamentPlayer myPlayer = mPlayers[i] as KOTournamentPlayer;
					// A null winner counts as a loss for the local player, unlike for bots.
					if (winner != null && winner.IsLocal)
					{

						if (pStage == TournamentStages.Final)
						{
							myPlayer.CurrentMedal += WinMedalsForMatch;
						}
					}
					else
					{
						int calculatedMedal = myPlayer.CurrentMedal - loseMedalsForMatch;

						myPlayer.CurrentMedal = calculatedMedal < 0 ? 0 : calculatedMedal;
					}
				}
				else if (FriendManager.IsFriendByUUID(mPlayers[i].UserID))
				{
					if (winner != null && winner.IsLocal)
					{
						CGAchievementManager.SetAchievement(AchievementType.WinAgainstFriends, 1);
					}
				}
			}
		}
		else
		{
			if (winner != null)
			{
				if (winner.IsLocal)
				{
					CGAchievementManager.SetAchievement(AchievementType.WinAgainstFriends, 1);
				}
			}
		}

		// The base is called last so that medals and statistics are already updated when it runs.
		base.OnMatchEnded();
	}

	public override void OnPlayersCountDownDone()
	{
		base.OnPlayersCountDownDone();

		Log("Both players count down done >> " + pStage + "\t" + pGroupId);

		StartMatch();
	}

	void SetMatchData(MultiplayerMatchData _data)
	{
		mMultiplayerMatchData.SetMatchData(_data);
	}


	public MatchData GetMatchDataToSetup()
	{
		// Until the "TutorialvsBot" tutorial is complete, tutorial match data replaces the
		// generated data.
		if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"))
		{
			return mMultiplayerMatchData.GetMatchDataToSetup();
		}
		else
		{
			return SHBasicsTutorialFlowManager.GetFTUEMatchData();
		}
	}

	public MultiplayerMatchData GetGeneratedMatchData()
	{
		return mMultiplayerMatchData.GetGeneratedMatchData();
	}

	void SetupMatchDataFor(string matchDataJson)
	{
		MultiplayerMatchData _data = JsonUtility.FromJson<MultiplayerMatchData>(matchDataJson);

		SetMatchData(_data);
	}

	public float GetMatchDuration()
	{
		return mMatchDuration;
	}

	public double GetRemainingTime()
	{
		return mRemainingTime;
	}

	public float GetDuration()
	{
		return mDefaultMatchDuration;
	}

	protected void OnTimeOver()
	{
		// During a tie-break period, only the tied players are considered.
		List<KOTournamentPlayer> ListpPlayersToConsider = new List<KOTournamentPlayer>(mScoreTiedPlayers.Count > 0 ?
			GetTiedPlayersInMatch<KOTournamentPlayer>() : GetPlayersInMatch<KOTournamentPlayer>());

		foreach (KOTournamentPlayer p in ListpPlayersToConsider)
		{
			p.OnMatchTimeOver();
		}

		if (OnMatchTimeOver != null)
		{
			OnMatchTimeOver.Invoke();
		}

		// The top score is taken only from players whose app status is None, but the tie check
		// counts every considered player. For example, scores 3, 3 and 1 are a tie, and so are two
		// players who both have 0.
		int highestScore = 0;
		foreach (Player p in ListpPlayersToConsider)
		{
			if (p.pAppStatus == Player.AppStatus.None)
			{
				if (p.Score > highestScore)
				{
					highestScore = p.Score;
				}
			}
		}

		bool istied = ListpPlayersToConsider.FindAll(x => (x.Score == highestScore)).Count > 1;

		// On a tie, no result processing starts here, and IdentifyWinner's tie handling decides
		// the outcome.
		if (!istied)
		{
			UtBehaviour.RunCoroutine(WaitAndProcessMatchResults());
		}
	}

	IEnumerator WaitAndProcessMatchResults()
	{
		WaitForSeconds wait = new WaitForSeconds(0.5f);
		// Polls every 0.5 s. The wait ends when the match has ended, or when the local player is
		// active while another player reports an app status above None.
		List<Player> playersRef = mScoreTiedPlayers.Count == 0 ? mPlayers : mScoreTiedPlayers;

		Player localPlayer = playersRef.Find(p => p.IsLocal);
		while (mStatus != Status.Ended &&
			(localPlayer == null || !(localPlayer.pAppStatus == Player.AppStatus.None && playersRef.Find(p =>
				p.pAppStatus > Player.AppStatus.None) != null)))
		{
			yield return wait;
		}

		yield return new WaitForSeconds(3f);

		// After the 3 s pause, results are processed only if the match is still running. The
		// winner is identified only when more than one player remains.
		if (mStatus == Status.Started)
		{
			if (playersRef.Count > 1)
			{
				IdentifyWinner(false);
			}

			SetStatus(Status.Ended);
		}
	}

	public bool IsPlayingUnderExtraTime()
	{
		return mIsPlayingExtraTime;
	}

	public int GetRewardAmount()
	{
		return mArena._WinnerAmount;
	}

	public int GetBetAmount()
	{
		return mArena._BetAmount;
	}

	public int GetStage()
	{
		return mArena._Id;
	}

	protected override void IdentifyWinner(bool isMatchAborted)
	{
		base.IdentifyWinner(isMatchAborted);

		Log("Identify winner" + isMatchAborted + "\t" + mScoreTiedPlayers.Count);

		// True when the tied list is non-empty and every tied player has the same score as the
		// first one.
		bool isSpecialCaseTieMatch = mScoreTiedPlayers != null && mScoreTiedPlayers.Count > 0 && mScoreTiedPlayers.Find(x => (mScoreTiedPlayers[0].Score != x.Score)) == null;

		Log("Is special cas match tied" + isSpecialCaseTieMatch);

		if (isSpecialCaseTieMatch && !isMatchAborted)
		{
			List<KOTournamentPlayer> playersInMatch = GetPlayersInMatch<KOTournamentPlayer>();

			List<KOTournamentPlayer> tiedPlayersInMatch = GetTiedPlayersInMatch<KOTournamentPlayer>();

			Player _humanPlayer = tiedPlayersInMatch.Find(p => !p.IsBot);

			Log("Is only bot player tied" + (_humanPlayer == null));

			// With two players in the match and only bots tied, the first candidate key decides.
			// If its id is not among the tied players, Find returns null and no player is set as
			// winner.
			if (playersInMatch.Count == 2 && _humanPlayer == null)//if match between 2 bot player, then ask master to select winner
			{
				SetWinner(tiedPlayersInMatch.Find(player =>
					player.UserID ==
					CGMultiplayerManager.GetRoomProperty<string>(PropKeyRandomWinnerUserId +
						pStage.ToString() + pGroupId, string.Empty)));
			}
			else if (mExtraTimeRoundCount == mArena._MaxExtraTimeAllowed)
			{
				// At the extra-time limit, the most goals wins. Goals of 4 and 2 pick the player
				// with 4. Goals of 3 and 3 fall back to candidates I, II and III in order, and the
				// first one found among the tied players wins.
				int highestGoalsScored = tiedPlayersInMatch.Max(player => player.GoalsScored);

				List<KOTournamentPlayer> toppers = tiedPlayersInMatch.FindAll(player =>
					player.GoalsScored == highestGoalsScored);

				Log("Extra time count " + toppers.Count);

				if (toppers.Count == 1)//update winner based on goal scored
				{
					SetWinner(tiedPlayersInMatch.Find(player =>
						player.GoalsScored == highestGoalsScored));
				}
				else
				{
					Player _player = tiedPlayersInMatch.Find(player =>
						player.UserID ==
						CGMultiplayerManager.GetRoomProperty<string>(PropKeyRandomWinnerUserId +
							pStage.ToString() + pGroupId, string.Empty));

					if (_player == null)
					{
						_player = tiedPlayersInMatch.Find(player =>
							player.UserID ==
							CGMultiplayerManager.GetRoomProperty<string>(PropKeyRandomWinnerUserIdII +
								pStage.ToString() + pGroupId, string.Empty));
					}

					if (_player == null)
					{
						_player = tiedPlayersInMatch.Find(player =>
							player.UserID ==
							CGMultiplayerManager.GetRoomProperty<string>(PropKeyRandomWinnerUserIdIII +
								pStage.ToString() + pGroupId, string.Empty));
					}

					Log("Winner is null?" + (_player == null));

					SetWinner(_player);
				}
			}
			else
			{
				// Grants another extra-time round. The master marks every player below the top
				// active score as Exited and redraws candidates from the tied set. Every client
				// increments the round counter.
				if (CGMultiplayerManager.pIsMaster)
				{
					int highestScore = 0;
					foreach (Player p in mPlayers)
					{
						if (p.pAppStatus == Player.AppStatus.None)
						{
							if (p.Score > highestScore)
							{
								highestScore = p.Score;
							}
						}
					}
					// For example, scores of 5, 5 and 2 leave out the player with 2.
					List<Player> nonTiedPlayers = mPlayers.FindAll(player => player.Score < highestScore);

					Log("NON tied players list count" + nonTiedPlayers.Count);

					for (int i = 0; i < nonTiedPlayers.Count; i += 1)
					{
						Log("Non tied player " + nonTiedPlayers[i]);

						if (nonTiedPlayers[i].pStatus != Player.Status.Exited)
						{
							nonTiedPlayers[i].pStatus = Player.Status.Exited;
						}
					}

					DecideRandomWinner(mScoreTiedPlayers);
				}
				mExtraTimeRoundCount += 1;
			}
		}
	}

	private void SetStatusCountDownDone(Player player)
	{
		UtBehaviour.RunCoroutine(
			WaitAndDoWhenConnectionIsAvailable(0.5f,
				x =>
				{
					// Using the status enum's order, this only raises the status. A player already
					// past the target status is not moved back.
					if (player.pStatus <= Player.Status.PlayerCountDownDone)
					{
						player.pStatus = (Player.Status)x[0];
					}
				}, Player.Status.PlayerCountDownDone));
	}

	private void SetStatusReadyToPlay(Player player)
	{
		UtBehaviour.RunCoroutine(
			WaitAndDoWhenConnectionIsAvailable(0.5f,
				x =>
				{
					if (player.pStatus <= Player.Status.ReadyToPlay)
					{
						player.pStatus = (Player.Status)x[0];
					}
				}, Player.Status.ReadyToPlay));
	}

	/// <summary>
	/// Polls every updateEvery seconds until internet, connection and room membership are all
	/// present. If any was missing at the start, it waits another 0.5 s before calling function
	/// with parameters.
	/// </summary>
	protected IEnumerator WaitAndDoWhenConnectionIsAvailable(float updateEvery, Action<object[]> function,
		params object[] parameters)
	{
		WaitForSeconds wait = new WaitForSeconds(updateEvery);

		float sync_delay = (ConnectivityMonitor.pIsInternetAvailable &&
												CGMultiplayerManager.pIsConnected &&
												CGMultiplayerManager.pIsInRoom)
			? 0f
			: 0.5f;

		while (!ConnectivityMonitor.pIsInternetAvailable || !CGMultiplayerManager.pIsConnected ||
					!CGMultiplayerManager.pIsInRoom)
		{
			yield return wait;
		}
		if (sync_delay > 0)
		{
			yield return new WaitForSeconds(sync_delay);
		}

		if (function != null)
		{
			function(parameters);
		}
	}

	void DecideRandomWinner(List<Player> playersToConsider)
	{
		// The integer Random.Range excludes its upper bound, giving an index from 0 to Count-1, so
		// the list must not be empty.
		int randomPlayer = Random.Range(0, playersToConsider.Count);

		CGMultiplayerManager.SetRoomProperty(PropKeyRandomWinnerUserId + pStage.ToString() + pGroupId,
			playersToConsider[randomPlayer].UserID);

		// Redraws until the second index differs from the first. With a single player, both keys
		// receive the same id.
		int sencondRandomPlayer = -1;
		do
		{
			sencondRandomPlayer = Random.Range(0, playersToConsider.Count);
		} while (sencondRandomPlayer == randomPlayer && playersToConsider.Count > 1);

		CGMultiplayerManager.SetRoomProperty(PropKeyRandomWinnerUserIdII + pStage.ToString() + pGroupId,
			playersToConsider[sencondRandomPlayer].UserID);

		// The third candidate is written only when there are three or more players. Otherwise that
		// key keeps its previous value.
		if (playersToConsider.Count > 2)
		{
			int thirdRandomPlayer = -1;
			do
			{
				thirdRandomPlayer = Random.Range(0, playersToConsider.Count);
			} while (thirdRandomPlayer == randomPlayer || thirdRandomPlayer == sencondRandomPlayer);

			CGMultiplayerManager.SetRoomProperty(PropKeyRandomWinnerUserIdIII + pStage.ToString() + pGroupId,
				playersToConsider[thirdRandomPlayer].UserID);
		}
	}

	void Log(string inLog)
	{
		CGDebug.Log(LogIdentity + inLog, CGDebug.Mask.KOTournament, CGDebug.Priority.Low);
	}
}
