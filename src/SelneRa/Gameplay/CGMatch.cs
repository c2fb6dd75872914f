using System;
using System.Collections.Generic;
using SelneRa.Networking;
using UnityEngine;

namespace SelneRa.Gameplay
{
	/// <summary>
	/// One match between players. Its status follows the players' synced statuses, checked in
	/// OnUpdate every frame: everyone set up, entering gameplay, ready, countdown done, started,
	/// then ended (or tied, which replays as extra time among the tied players, or aborted when the
	/// others are gone). Every client runs the same steps from the same player data.
	/// </summary>
	public class CGMatch
	{
		/// <summary>
		/// Ordered: Idle to Countdown is a match not started yet, anything below Ended is still
		/// being played and Closed is a match no longer in use.
		/// </summary>
		public enum Status
		{
			Idle = 0,
			Waiting = 1,
			PlayersReadyForMatch = 2,
			BeginningMatch = 3,
			PlayersReadyToPlay = 4,
			Countdown = 5,
			Started = 6,
			Tied = 7,
			Ended = 8,
			Aborted = 9,
			Closed = 10,
		}

		private static CGMatch mCurrentMatch;

		public Action<CGMatch> OnMatchStatusChanged;
		public Action<Player> OnAddingPlayerToMatch;

		protected List<Player> mPlayers = new List<Player>();
		protected List<Player> mScoreTiedPlayers = new List<Player>();
		protected float mMatchStartedTime = -1f;
		protected float mMatchDuration;

		private Status mMatchStatus = Status.Idle;
		private Player mWinner;

		/// <summary>
		/// The match the local player is in (the last one it joined).
		/// </summary>
		public static CGMatch pCurrentMatch
		{
			get
			{
				return mCurrentMatch;
			}
		}

		public static void PrivateSetLocalMatch(CGMatch match)
		{
			mCurrentMatch = match;
		}

		public CGMatch()
		{
			mMatchStatus = Status.Waiting;
		}

		public int pPlayersCountInMatch
		{
			get
			{
				return mPlayers.Count;
			}
		}

		protected Status mStatus
		{
			get
			{
				return mMatchStatus;
			}
		}

		protected float mMatchElapsedTime
		{
			get
			{
				return mMatchStartedTime < 0f ? 0f : Time.time - mMatchStartedTime;
			}
		}

		/// <summary>
		/// Seats in the match; a match starts once this many players are in.
		/// </summary>
		protected virtual int MaxPlayersCount
		{
			get
			{
				return 2;
			}
		}

		public virtual void Init(params object[] initParams)
		{
			mMatchStartedTime = -1f;
			mScoreTiedPlayers.Clear();
			mWinner = null;
			mMatchStatus = Status.Waiting;
		}

		/// <summary>
		/// The match stops: no more status events. An ended match stays the current one, so the
		/// post-match screens can still read it.
		/// </summary>
		public void DeInit()
		{
			if (mCurrentMatch == this && mMatchStatus < Status.Ended)
			{
				mCurrentMatch = null;
			}
			mMatchStatus = Status.Closed;
			OnMatchStatusChanged = null;
			OnAddingPlayerToMatch = null;
		}

		public Status GetStatus()
		{
			return mMatchStatus;
		}

		public Player GetWinner()
		{
			return mWinner;
		}

		public List<T> GetPlayersInMatch<T>() where T : Player
		{
			return As<T>(mPlayers);
		}

		public List<T> GetTiedPlayersInMatch<T>() where T : Player
		{
			return As<T>(mScoreTiedPlayers);
		}

		public bool IsLocalPlayerTied()
		{
			return mScoreTiedPlayers.Exists(p => p.IsLocal);
		}

		public virtual void OnUpdate()
		{
			List<Player> players = GetActivePlayers();
			switch (mMatchStatus)
			{
				case Status.Waiting:
				case Status.Tied:
					if (players.Count > 0 && players.Count >= MaxPlayersCount && AllPlaying(players, p => p.pStatus == Player.Status.GamePlaySetupDone))
					{
						OnPlayersReadyForMatch();
					}
					return;
				case Status.PlayersReadyForMatch:
					// A match that does not enter gameplay on its own enters it a frame later.
					EnterGamePlay();
					break;
				case Status.BeginningMatch:
					if (AllPlaying(players, p => p.pStatus >= Player.Status.ReadyToPlay))
					{
						OnPlayersReadyToPlay();
					}
					break;
				case Status.PlayersReadyToPlay:
					if (AllPlaying(players, p => p.pStatus >= Player.Status.PlayerCountDownDone))
					{
						OnPlayersCountDownDone();
					}
					break;
				case Status.Countdown:
					// Likewise a match that does not start itself when the countdown is done.
					StartMatch();
					break;
				case Status.Started:
					if (AllPlaying(players, p => p.pStatus >= Player.Status.Exited))
					{
						FinishMatch();
						return;
					}
					break;
				default:
					return;
			}
			CheckForAbort(players);
		}

		protected virtual void OnPlayersReadyForMatch()
		{
			if (mMatchStartedTime < 0f)
			{
				// A new match (not extra time): the owners start their players from zero.
				foreach (Player player in GetActivePlayers())
				{
					if (IsOwned(player))
					{
						player.Reset();
					}
				}
			}
			SetStatus(Status.PlayersReadyForMatch);
		}

		public virtual void OnPlayersReadyToPlay()
		{
			SetStatus(Status.PlayersReadyToPlay);
		}

		public virtual void OnPlayersCountDownDone()
		{
			SetStatus(Status.Countdown);
		}

		protected virtual void OnMatchStart()
		{
		}

		protected virtual void OnMatchEnded()
		{
			foreach (Player player in mPlayers)
			{
				player.OnMatchEnded();
			}
		}

		/// <summary>
		/// The top scorer among the players still in (not exited or disconnected) wins. Equal top
		/// scores leave no winner and fill the tied list, except for an aborted match, which the
		/// first of them takes.
		/// </summary>
		protected virtual void IdentifyWinner(bool isMatchAborted)
		{
			List<Player> candidates = GetActivePlayers();
			List<Player> inGame = candidates.FindAll(p => !IsGone(p));
			if (inGame.Count == 0)
			{
				inGame = candidates;
			}
			mWinner = null;
			if (inGame.Count == 0)
			{
				mScoreTiedPlayers.Clear();
				return;
			}
			int topScore = int.MinValue;
			foreach (Player player in inGame)
			{
				topScore = Mathf.Max(topScore, player.Score);
			}
			List<Player> toppers = inGame.FindAll(p => p.Score == topScore);
			if (toppers.Count == 1 || isMatchAborted)
			{
				mScoreTiedPlayers.Clear();
				SetWinner(toppers[0]);
			}
			else
			{
				mScoreTiedPlayers = toppers;
			}
		}

		protected void SetWinner(Player player)
		{
			mWinner = player;
			if (player != null)
			{
				mScoreTiedPlayers.Clear();
				OnWinnerSet(player);
			}
		}

		protected virtual void OnWinnerSet(Player player)
		{
		}

		/// <summary>
		/// Moves every playing player (the owner sets each) into gameplay, then the match.
		/// </summary>
		protected void EnterGamePlay()
		{
			foreach (Player player in GetActivePlayers())
			{
				if (IsOwned(player) && !IsGone(player) && player.pStatus < Player.Status.EnteringGamePlay)
				{
					player.pStatus = Player.Status.EnteringGamePlay;
				}
			}
			SetStatus(Status.BeginningMatch);
		}

		protected void StartMatch()
		{
			mMatchStartedTime = Time.time;
			OnMatchStart();
			foreach (Player player in GetActivePlayers())
			{
				if (!IsGone(player))
				{
					player.OnMatchStarted();
				}
			}
			SetStatus(Status.Started);
		}

		/// <summary>
		/// Ended runs OnMatchEnded and Tied tells the tied players before the listeners hear it.
		/// </summary>
		protected void SetStatus(Status status)
		{
			if (mMatchStatus == status || mMatchStatus == Status.Closed)
			{
				return;
			}
			mMatchStatus = status;
			if (status == Status.Ended)
			{
				OnMatchEnded();
			}
			else if (status == Status.Tied)
			{
				foreach (Player player in mScoreTiedPlayers)
				{
					player.OnMatchTied();
				}
			}
			if (OnMatchStatusChanged != null)
			{
				OnMatchStatusChanged(this);
			}
		}

		/// <summary>
		/// The players of the current round: the tied ones during extra time, else everyone.
		/// </summary>
		protected List<Player> GetActivePlayers()
		{
			return new List<Player>(mScoreTiedPlayers.Count > 0 ? mScoreTiedPlayers : mPlayers);
		}

		protected static bool IsGone(Player player)
		{
			return player.pStatus == Player.Status.Exited || player.pAppStatus == Player.AppStatus.Disconnected;
		}

		/// <summary>
		/// Only the client that owns a player writes its status: the player itself, or the
		/// master for bots.
		/// </summary>
		protected static bool IsOwned(Player player)
		{
			return player.IsLocal || (player.IsBot && CGMultiplayerManager.pIsMaster);
		}

		private void FinishMatch()
		{
			IdentifyWinner(false);
			if (mMatchStatus != Status.Started)
			{
				return;
			}
			SetStatus(mWinner == null && mScoreTiedPlayers.Count > 1 ? Status.Tied : Status.Ended);
		}

		/// <summary>
		/// A running match is aborted when fewer than two of its players are left, or when the
		/// local player has gone; the players left then finish it at once.
		/// </summary>
		private void CheckForAbort(List<Player> players)
		{
			if (players.Count < 2)
			{
				return;
			}
			List<Player> inGame = players.FindAll(p => !IsGone(p));
			bool localGone = players.Exists(p => p.IsLocal && IsGone(p));
			if (inGame.Count >= 2 && !localGone)
			{
				return;
			}
			SetStatus(Status.Aborted);
			if (mMatchStatus != Status.Aborted)
			{
				return;
			}
			IdentifyWinner(true);
			SetStatus(Status.Ended);
		}

		private static bool AllPlaying(List<Player> players, Predicate<Player> done)
		{
			return players.TrueForAll(p => IsGone(p) || done(p));
		}

		private static List<T> As<T>(List<Player> players) where T : Player
		{
			List<T> result = new List<T>();
			foreach (Player player in players)
			{
				T typed = player as T;
				if (typed != null)
				{
					result.Add(typed);
				}
			}
			return result;
		}
	}
}
