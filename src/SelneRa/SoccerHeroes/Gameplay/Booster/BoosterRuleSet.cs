/*
 * XML-mapped rules for one booster: the string key behind its inventory entry, its power-up type,
 * whether it is active and used in saga mode, its cost options, its stat increase and a
 * description key.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace SelneRa.SoccerHeroes.Gameplay.Booster
{
    [System.Serializable]
    public class BoosterRuleSet
    {
        [XmlElementAttribute("Key")]
        public string _Key;

        /// <summary>
        /// Stays Undefined when the XML omits it, which is also the value GetBoosterType returns
        /// when no rule set matches.
        /// </summary>
        [XmlElementAttribute("BoosterType")]
        public PowerupType _Type = PowerupType.Undefined;
        
        /// <summary>
        /// Defaults to true when the element is absent.
        /// </summary>
        [XmlElementAttribute("IsActiveBooster")]
        public bool _IsActiveBooster = true;

        [XmlElementAttribute("ForSagaMode")]
        public bool _ForSagaMode;

        /// <summary>  cost details of this booster  </summary>
        [XmlElementAttribute("BoosterCostDetails")]
        public BoosterCostDetails _CostDetails;

        [XmlElementAttribute("PercentageIncreaseInStat")]
        public float _PercentageIncreaseInStat;
        
        [XmlElementAttribute("BoosterDescriptionKey")]
        public string _BoosterDescriptionKey;

    }
}
