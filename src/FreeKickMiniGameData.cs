/*
 * XML-serializable settings for a free-kick mini game: a consolation percentage, a retry cost, a
 * list of continue costs and a list of cards, each card holding per-stage reward data with a
 * probability list, amount, currency type and subtype. XmlElement on a list writes its items as
 * repeated elements with no wrapping element.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

[System.Serializable]
public class MiniGameStageData
{
    [XmlElement("Probability")]
    public List<int> Probability;
    [XmlElement("Reward")]
    public int Reward;
    [XmlElement("Type")]
    public CurrencyType Type;
    [XmlElement("SubType")]
    public string SubType;
}

[System.Serializable]
public class MiniGameRewardData
{
    [XmlElement("MiniGameStageData")]
    public List<MiniGameStageData> StageData;
}

[System.Serializable]
public class MiniGameContinueCost
{    
    public int Cost;
    public CurrencyType CurrencyType;

}

[System.Serializable]
[XmlRoot("FreeKickMiniGameData")]
public class FreeKickMiniGameData
{
    public float ConsolationPrecentage;
    public int RetryCost;
    
    [XmlElement("ContinueCost")]
    public List<MiniGameContinueCost> ContinueCost;
    [XmlElement("MiniGameCard")] //later when the number of cards change make sure to do it in the json as well
    public List<MiniGameRewardData> MiniGameCard;
}
