using System;
using UnityEngine;

/// <summary>
/// The tournaments offered on the tournament selection screen (tournamentsettings.unity3d/Tournaments).
/// _TournamentIdsHistory names every tournament that was ever offered, so the profile still shows
/// trophies of retired ones.
/// </summary>
public class CGTournamentsList : ScriptableObject
{
	/// <summary>
	/// A tournament is an arena (players, fee, rewards, duration) with an id for its trophy and
	/// stats, an unlock rule and the medals a match win or loss gives.
	/// </summary>
	[Serializable]
	public class CGTournament : CGMatchArenaSettings.CGMatchAreana
	{
		public string _TournamentID;
		public TournamentUnlockType _UnlockType = TournamentUnlockType.MEDALS;
		public int _UnlockValue;
		public int _WinMedals;
		public int _LoseMedals;

		public int pUnlockValue
		{
			get { return _UnlockValue; }
		}

		public int pWinMedals
		{
			get { return _WinMedals; }
		}

		public int pLoseMedals
		{
			get { return _LoseMedals; }
		}
	}

	public CGTournament[] _Tournaments = new CGTournament[0];
	public string[] _TournamentIdsHistory = new string[0];
}
