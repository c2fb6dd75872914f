using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Multiplayer tier contains the following data of the tier level:
/// 
/// Name - The name representing the tier level.
/// BetAmount - The amount to be waged. This is a static amount which players have to bid for starting a match with given opponent.
/// Duration - The amount of time a player have in making goals contributing to his final points.
/// Reward - The amount which would be rewarded for winning a match on the given tier level.
/// Icon - The icon representing the tier level.
/// 
/// Each tier level is child of multiplayer strata which is basically contains all the supported tier levels and their position in a
/// sequential manner.
/// </summary>
public class MultiplayerTier
{
	[XmlElement("Name")]
	public string _Name;

	[XmlElement("Id")]
	public int _Id;
	
	[XmlElement("BetAmount")]
	public int _BetAmount;
	
	[XmlElement("Duration")]
	public float _Duration;
	
	[XmlElement("Reward")]
	public int _Reward;
	
	[XmlElement("Icon")]
	public string _Icon;

	[XmlElement("BKGTexture")]
	public string _Background;

	[XmlElement("BotProfileData")]
	public MultiplayerBotProfileData[] _BotProfileData;

	/// <summary>
	/// Range read from XML; its use is not shown in this class.
	/// </summary>
	[XmlElement("AvailableRoomsCount")]
	public IntRange _AvailableRoomsCount;
}
