using System;
using UnityEngine;

/// <summary>
/// The arenas (tiers) of a multiplayer mode, loaded from the bundles onevsonedata.unity3d
/// (OneVsOne, OneVsThree) and tournamentsettings.unity3d (KOTournament2Rounds, 3Rounds).
/// </summary>
public class CGMatchArenaSettings : ScriptableObject
{
	[Serializable]
	public class CGMatchAreana
	{
		public int _Id;
		public string _Name;
		public string _IconPath;
		public bool _IsAvailableToPlay = true;

		/// <summary>
		/// Players in the whole tournament and in one match: 2/2 is a 1v1, 4/4 a 1v3, 4/2 a
		/// two-round knockout.
		/// </summary>
		public int _PlayersCount = 2;
		public int _PlayersPerMatch = 2;

		public int _BetAmount;
		public int _WinnerAmount;
		public int _RunnerUpAmount;

		/// <summary>
		/// Seconds: the wait after everyone joined, the countdown, the match and each extra time.
		/// </summary>
		public float _PreMatchDuration;
		public float _CountDownTime;
		public float _PlayDuration;
		public float _ExtraTimeOnMatchTie;
		public int _MaxExtraTimeAllowed;

		/// <summary>
		/// Seconds a bot waits before it takes a free seat.
		/// </summary>
		public FloatRange _BotJoinFrequency;

		public int _MinOnlinePlayers;
		public int _MaxOnlinePlayers;

		public Color _NormalColor = Color.white;
		public Color _HoverColor = Color.white;
		public Color _PressedColor = Color.white;
	}

	public CGMatchAreana[] _Arena;

	public double _RefreshOnlinePlayersTimerInSeconds;
}
