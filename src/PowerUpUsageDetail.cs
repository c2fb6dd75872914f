/*
 * Data classes for boosters, read through XmlSerializer and Unity serialization.
 * BoosterPricingData is the XML root: it holds a countdown hold time and a list of
 * PowerUpUsageDetail. Each PowerUpUsageDetail carries display data, a stat increase and its
 * PowerUpCostDetail price options. The private use counter is neither serialized nor saved.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SelneRa.SoccerHeroes.Gameplay.Booster;
using UnityEngine;

#endregion

[Serializable]
public class PowerUpCostDetail
{
    #region Public Varaibles

    [XmlElement("CurrencyType")] public CurrencyType _CurrencyType;

    [XmlElement("Cost")] public int _Cost;

    [XmlElement("NumOfCharges")] public int _NumberOfCharges;

    [XmlElement("Duration")] public float _Duration;

    #endregion
}

[Serializable]
public class PowerUpIconDetail
{
    #region Public Varaibles

    public PowerupType _Type;
    public string _SpriteName;

    #endregion
}

[XmlRoot("BoosterPricingData")]
public class BoosterPricingData
{
    /// <summary>
    /// This default of 10 applies when the element is absent from the XML.
    /// </summary>
    [XmlElement("CountDownHoldTime")] public float _CountDownHoldTime = 10;

    [XmlElement("BoosterData")] public List<PowerUpUsageDetail> _BoosterData;
}

[Serializable]
public class PowerUpUsageDetail
{
    #region Public Varaibles

    [XmlElement("PowerupType")] public PowerupType _Type = PowerupType.Undefined;

    [XmlElement("SpriteName")] public string _SpriteName;

    [XmlElement("Description")] public string _Description;

    [XmlElement("PercentageIncreaseInStat")]
    public float _PercentageIncreaseInStat;

    [XmlElement("ShowInShop")] public bool _ShowInShop = true;

    [XmlElement("IsActiveBooster")] public bool _IsActiveBooster = true;

    /// <summary>
    /// Each entry is one purchase option, combining currency, cost, charges and duration.
    /// </summary>
    [XmlElement("PowerUpCostDetail")] public List<PowerUpCostDetail> _CostDetail;

    /// <summary>
    /// Starts at 0 on each instance, goes up by one per PowerUpUsed call and goes back to 0 on
    /// ResetUses.
    /// </summary>
    private int mUsed;

    #endregion

    #region Public Methods

    public void PowerUpUsed()
    {
        mUsed++;
    }

    public int GetUsedCount()
    {
        return mUsed;
    }

    public void ResetUses()
    {
        mUsed = 0;
    }

    #endregion
}
