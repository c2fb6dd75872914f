using System.Xml.Serialization;
using UnityEngine;

namespace SelneRa.SoccerHeroes.Gameplay.Booster
{
    [System.Serializable]
    public class BoosterVideoAdReward
    {
        /// <summary>
        /// Read from the XML and handed to callers as the ad session count; nothing here checks
        /// that it is positive.
        /// </summary>
        [XmlElementAttribute("AdSessions")]
        public int _AdSessions;

        /// <summary> Amount of charges for this booster to be added to play in Award ad sessions  </summary>
        [XmlElementAttribute("ChargesToAward")]
        public int _ChargesToAward = 1;

        /// <summary>  Contains all booster in use  </summary>
        private PowerupType[] mPowerupTypesInUse = new PowerupType[]
        {
            PowerupType.FireBall,
            PowerupType.FreezeBall,
            PowerupType.MultiBall, // Multiball
            PowerupType.ComboBooster // Combo   
        };

        /// <summary> Gets the random powerup from list of powerups in use </summary>
        public PowerupType GetRandomPowerupType()
        {
            // The int overload of Random.Range excludes the upper bound, so every index from 0 to
            // Length - 1 can be picked, each with equal chance.
            return mPowerupTypesInUse[UnityEngine.Random.Range(0, mPowerupTypesInUse.Length)];
        }
    }
}
