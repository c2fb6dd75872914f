/*
 * Serializable tuning data for bot opponents: rematch timing, minimum average scores per tier,
 * emoji reactions and the gap between them, and medal-banded bot settings. The bands nest three
 * levels deep, medal range to mode to tournament stage, and MultiplayerBotManager walks them in
 * that order to pick one bot profile.
 */
using UnityEngine;
using System.Collections.Generic;
using static SelneRa.EmojiData;

public class MultiplayerBotConfiguration : ScriptableObject
{
	public FloatRange _RematchAcceptingDuration;
	public IntRange _MaxRematchAllowed;
	public MultiplayerBotMinAverageScore[] _MinScores;
	public MultiplayerBotEmojiData[] _Emojis;
	public FloatRange _TimeGapBetweenEmojis;
	public IntRange _BotMedalRangeAroundPlayersAvgMedals;
	/// <summary>
	/// GetMinMedalOfBot reads the first entry's _Min and GetMaxMedalOfBot the last entry's _Max, so
	/// these span every band only when entries are in ascending medal order.
	/// </summary>
	public List<MultiplayerXPLevelBotConfiguration> _BotConfiguration = new List<MultiplayerXPLevelBotConfiguration>();
	public string _BotUUIDPrefix = "SoccerHeroes-Bot";
}

[System.Serializable]
public class MultiplayerXPLevelBotConfiguration
{
	public IntRange  _Medals;
	public List<MultiplayerTierBotConfiguration> _Modes = new List<MultiplayerTierBotConfiguration>();
	public MultiplayerBotProfilePageData _ProfilePageData = new MultiplayerBotProfilePageData();
}

[System.Serializable]
public class MultiplayerTierBotConfiguration
{
	public StageManager.Mode _Mode;
	public List<MultiplayerBotProfileConfiguration> _BotProfiles = new List<MultiplayerBotProfileConfiguration>();
}

[System.Serializable]
public class MultiplayerBotProfileConfiguration
{
	public IntRange _ScoreMargin;
	public IntRange _ShotsRange;
	public FloatRange _KickTimeRange;
	/// <summary>
	/// GetBotConfigForMode matches profiles by exact stage equality, and the first profile with
	/// that stage in the list wins.
	/// </summary>
	public TournamentStages _Stage = TournamentStages.Final;
}

[System.Serializable]
public class MultiplayerBotProfilePageData
{
	public IntRange _TotalMedalsWonRange;
	public IntRange _TotalMatchesPlayed;
	public IntRange _WinningPercentage;
	public IntRange _WinningStreak;
	public IntRange _AverageGoalsPerMatch;
	public List<TournamentProfileData> _TournamentProfileData;

	[System.Serializable]
	public class TournamentProfileData
	{
		public string _TournamentID;
		public IntRange _WinRange;
		/// <summary>
		/// Not serialized, so it is not stored in the asset and starts at 0 whenever the data is
		/// loaded.
		/// </summary>
		[System.NonSerialized]
		public int _TotalWins;
	}
}

[System.Serializable]
public class MultiplayerBotMinAverageScore
{
	/// <summary>
	/// GetMinimumAvgScore returns the score of the first entry whose tier equals the requested one.
	/// </summary>
	public Stage _Tier;
	public int _Score;
}

[System.Serializable]
public class MultiplayerBotEmojiData
{
	public MultiplayerBotEmojiLoc _Placement;
	public EmojiItem[] _Emojis;
	public IntRange _MaxEmojisAllowed;
}
