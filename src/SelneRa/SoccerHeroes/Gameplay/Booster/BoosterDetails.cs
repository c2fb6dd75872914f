using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelneRa.SoccerHeroes.Gameplay.Booster
{
    /// <summary>
    /// Root of the booster XML; the root element name must match the file exactly as spelled here
    /// or deserialization fails.
    /// </summary>
    [System.Serializable]
    [XmlRootAttribute("BoosterDetals")]
    public class BoosterDetails
    {
        [XmlElementAttribute("BoosterRuleSet")]
        public List<BoosterRuleSet> _RuleSet;
        
        [XmlElementAttribute("BoosterVideoAdRewardRule")]
        public BoosterVideoAdReward _BoosterVideoAdRewardRule;


        //
        // Method to get rule set for key
        //
        public BoosterRuleSet GetRuleSet(string key)
        {
            BoosterRuleSet res = null;

            // _RuleSet stays null when the XML has no BoosterRuleSet elements, so every lookup
            // guards it and returns null.
            if (_RuleSet != null)
            {
                // Find returns the first match only, so a duplicate key in the XML hides later
                // rule sets.
                res = _RuleSet.Find(b => b._Key == key);
            }

            if (res == null)
                CGDebug.LogError("Failed to get booster rule set for key " + key, CGDebug.Mask.None, CGDebug.Priority.High);

            return res;
        }

        //
        // Method to get Rule set for PowerupType
        //
        public BoosterRuleSet GetRuleSet(PowerupType type)
        {
            BoosterRuleSet res = null;

            if (_RuleSet != null)
            {
                // Lookup by type also returns only the first rule set with that type.
                res = _RuleSet.Find(b => b._Type == type);
            }

            if (res == null)
                CGDebug.LogError("Failed to get booster rule set for " + type, CGDebug.Mask.None, CGDebug.Priority.High);
            
            return res;
        }
        
        //
        // Returns Boolean based on if the booster is applicable to saga mode or not
        // 
        public bool IsBoosterUsedForSagaMode(PowerupType type)
        {
            var ruleSet = GetRuleSet(type);

            bool res = false;

            // A missing rule set counts as not usable in saga mode.
            if (ruleSet != null)
            {
                res = ruleSet._ForSagaMode;
            }

            return res;
        }

        //
        // Method to get rule set for saga mode
        //
        public BoosterRuleSet GetRuleSetForSagaMode(PowerupType type)
        {
            BoosterRuleSet ruleSet = null;

            if (_RuleSet != null)
            {
                // Returns the first rule set of the given type that is flagged for saga mode.
                ruleSet = _RuleSet.Find(p => p._ForSagaMode && p._Type == type);
            }

            return ruleSet;
        }


        //
        // Function to find boosters type
        //
        public PowerupType GetBoosterType(string id)
        {
            PowerupType res = PowerupType.Undefined;

            var rule = GetRuleSet(id);

            if (rule != null)
                res = GetRuleSet(id)._Type;

            return res;
        }

        //
        // Function to cost details (Booster is for specified ID)
        //
        public BoosterCostDetails GetCostDetails(string id)
        {
            // Throws when the id has no rule set, because GetRuleSet then returns null.
            return GetRuleSet(id)._CostDetails;
        }

        //
        // Method to check if the booster is active booster or not
        //
        public bool IsActiveBooster(string id)
        {
            var ruleSet = GetRuleSet(id);

            // A missing rule set counts as active, the same default a rule set gets when the XML
            // omits IsActiveBooster.
            var res = true;

            if (ruleSet != null)
            {
                res = ruleSet._IsActiveBooster;
            }

            return res;
        }

        //
        // Method to get percentage increase for a booster's type
        //
        public float GetPercentageIncreaseInStatFor(PowerupType Type)
        {
            var rule = GetRuleSet(Type);

            var result = 0.0f;

            // Without a rule set the stat gets no increase (0).
            if (rule != null)
                result = rule._PercentageIncreaseInStat;

            return result;
        }
    }
}
