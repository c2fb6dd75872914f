using System;
using System.Xml.Serialization;

/// <summary>
/// Ranges a multiplayer tier's bots draw their shots, score, kick times and profile stats from.
/// </summary>
[Serializable]
public class MultiplayerBotProfileData
{
	[XmlElement("ShotsRange")]
	public IntRange _ShotsRange;

	[XmlElement("ScoreRange")]
	public IntRange _ScoreRange;

	[XmlElement("KickTimeRange")]
	public FloatRange _KickTimeRange;

	[XmlElement("LevelPlayedRange")]
	public IntRange _LevelPlayedRange;

	[XmlElement("MatchesPlayedRange")]
	public IntRange _MatchesPlayedRange;

	[XmlElement("WinPercentageRange")]
	public IntRange _WinPercentageRange;

	[XmlElement("WinningStreakRange")]
	public IntRange _WinningStreakRange;
}
