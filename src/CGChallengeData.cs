using System;
using SelneRa;

/// <summary>
/// One offline (asynchronous) challenge between two players, as sent to and read from the server
/// (WSChallengeSystem) and kept in PlayerPrefs (sent challenges, the host challenge). The owner is
/// the player who first played the match; Challenger is whoever sent the current version.
/// </summary>
[Serializable]
public class CGChallengeData
{
	/// <summary>
	/// Waiting: sent, no answer yet (the zero value, so a fresh challenge is waiting). Accepted:
	/// the receiver is playing it. Completed: both scores are in. Rejected: the receiver declined.
	/// Opponent_00_00: the opponent has not scored yet (shown on the match HUD).
	/// </summary>
	public enum ChallengeState
	{
		Waiting,
		Pending,
		Accepted,
		Rejected,
		Completed,
		Opponent_00_00
	}

	public string ChallengeID { get; set; }
	public string ChallengeOwnerUUID { get; set; }
	public string ChallengeOwnerCountry { get; set; }
	public string Challenger { get; set; }
	public string ChallengerName { get; set; }
	public string OpponentName { get; set; }
	public string[] Receivers { get; set; }
	public ChallengeState State { get; set; }
	public int ChallengerScore { get; set; }
	public int OpponentScore { get; set; }
	public float BetAmount { get; set; }
	public int RewardAmount { get; set; }
	public MultiplayerMatchData MatchData { get; set; }

	/// <summary>
	/// Lifetime the server keeps the challenge for, in seconds.
	/// </summary>
	public int ExpiryTime { get; set; }
	public DateTime ChallengeExpiryTime { get; set; }
	public DateTime ChallengeCompletionTime { get; set; }
	public DateTime BuzzExpireTime { get; set; }

	public bool HasExpired()
	{
		return ServerTime.pCurrentTime > ChallengeExpiryTime;
	}

	public bool HasBuzzExpired()
	{
		return ServerTime.pCurrentTime >= BuzzExpireTime;
	}

	public bool IsComplete()
	{
		return State == ChallengeState.Completed;
	}

	/// <summary>
	/// A finished, declined or expired challenge has nothing left to play and can be removed.
	/// </summary>
	public bool CanDelete()
	{
		return IsComplete() || State == ChallengeState.Rejected || HasExpired();
	}

	/// <summary>
	/// The owner played first and holds ChallengerScore; the other player holds OpponentScore.
	/// </summary>
	public bool HasLocalPlayerWonChallenge()
	{
		bool localIsOwner = ChallengeOwnerUUID == UserData.GetPlayerID() || ChallengeOwnerUUID == Utilities.GetUUID();
		return localIsOwner ? ChallengerScore > OpponentScore : OpponentScore > ChallengerScore;
	}

	public CGChallengeData Clone()
	{
		CGChallengeData copy = (CGChallengeData)MemberwiseClone();
		copy.Receivers = (Receivers != null) ? (string[])Receivers.Clone() : null;
		return copy;
	}

	public string ToJson()
	{
		return ExtensionMethods.ToJson(this);
	}
}
