/*
 * Static entry point for boosters. Init loads booster_data.xml through ResourceManager, and the
 * callback deserializes it into one shared BoosterDetails that every lookup reads through
 * pBoosterDetails. Each booster's stock lives in UserData's owned items under a key made of the
 * Booster_ prefix and a rule set key, so adding, reading and consuming stock all go through
 * GetKey. Init also subscribes to PowerupManager activations, and each activation spends one
 * charge and updates achievements. Until the load completes pBoosterDetails is null, and the
 * methods here that read it throw.
 */
using System.Collections.Generic;
using SelneRa.Gameplay.Achievements;
using UnityEngine;

namespace SelneRa.SoccerHeroes.Gameplay.Booster
{
    public class BoosterManager
    {
        #region MEMBER VARIABLES

        /// <summary>
        /// Both GetKey overloads prepend this prefix, so stock written by ID and stock read by type
        /// land on the same inventory entry.
        /// </summary>
        public const string _Prefix = "Booster_";

        /// <summary>
        /// Only the load callback sets this field, so it stays null until booster_data.xml has been
        /// loaded and parsed.
        /// </summary>
        private static BoosterDetails mBoosterDetals;

        /// <summary>
        /// Every read made before loading finishes logs an error and returns null.
        /// </summary>
        public static BoosterDetails pBoosterDetails
        {
            get
            {
                if (mBoosterDetals != null)
                    return mBoosterDetals;

                CGDebug.LogError("Cant fetch booster details, its null!!!", CGDebug.Mask.None, CGDebug.Priority.High);

                return null;
            }
        }

        #endregion MEMBER VARIABLES


        //
        // Initializing booster data
        //
        public static void Init()
        {
            // The load is asynchronous: OnLoadingBoosterData fills the details later, not before
            // Init returns.
            ResourceManager.Load("booster_data.xml", OnLoadingBoosterData, ResourceManager.ResourceType.Text, null, true, true);

            // Each Init call adds another handler, so calling Init twice would spend two charges
            // per activation.
            PowerupManager.OnPowerupActivated += HandleOnPowerupActivated;
        }

        //
        // Callback for loading booster details
        //
        private static void OnLoadingBoosterData(ResourceEvent inEvent, string inURL, object inObject, object inUserdata)
        {
            if (inEvent == ResourceEvent.COMPLETE)
            {
                try
                {
                    // On any exception this assignment doesn't happen, so the details keep their
                    // previous value.
                    mBoosterDetals = Utilities.DeserializeFromXml<BoosterDetails>(inObject as string, inURL,
                        forDecompression: true);
                }
                catch (System.Exception e)
                {
                    CGDebug.LogError("Failed to deseriazlie " + inURL + " with error " + e.Message, CGDebug.Mask.None, CGDebug.Priority.High);
                    // The retry passes false as the last argument, where Init passes true.
                    ResourceManager.Load("booster_data.xml", OnLoadingBoosterData, ResourceManager.ResourceType.Text, null, true, false);
                }
            }
            else if (inEvent == ResourceEvent.FAIL)
            {
                // A FAIL event only logs and doesn't retry, so the details are left unchanged.
                CGDebug.LogError("Failed to load " + inURL , CGDebug.Mask.None, CGDebug.Priority.High);
            }
        }

        //
        // Method called in response to action dispatched by PowerupManager signifying
        // that the powerup has been activated
        //
        private static void HandleOnPowerupActivated(PowerupType type)
        {
            // One charge is spent per activation, and ConsumeQuantityFor skips types that
            // PowerupManager lists as free.
            ConsumeQuantityFor(type, 1);

            CGAchievementManager.SetAchievement(AchievementType.FirstTimeBoosterUse, 1);

            CGAchievementManager.pInstance.SetAcquiredBooster(type);

            // UseAllBoosters is set once the number of used boosters equals the number of rule
            // sets, for example four recorded boosters against four rule sets.
            if (CGAchievementManager.pInstance._UsedBoosters.Count == GetRulesList().Count)
            {
                CGAchievementManager.SetAchievement(AchievementType.UseAllBoosters, 1);
            }
        }

        //
        // Method to return if the item is already owned or not
        //
        public static bool IsItemOwend(PowerupType type)
        {
            return UserData.pInstance.IsItemOwned(GetKey(type));
        }

        //
        // Method to return the rule set of boosters for specified Type
        //
        public static BoosterRuleSet GetRuleSetFor(PowerupType type)
        {
            return pBoosterDetails.GetRuleSet(type);
        }

        //
        // Method to return cost details of boosters for specified Type
        //
        public static BoosterCostDetails GetCostDetailsFor(PowerupType type)
        {
            return pBoosterDetails.GetRuleSet(type)._CostDetails;
        }

        //
        // Method to get min priced cost detail
        //
        public static BoosterCostDetails.Details GetMinCostDetailsFor(PowerupType type)
        {
            if (pBoosterDetails.GetRuleSet(type) != null)
            {
                var Details = pBoosterDetails.GetRuleSet(type)._CostDetails._Details;

                // The stored list is sorted in place by ascending amount, so the rule set keeps
                // the new order for later readers. Details[0] is then the cheapest option: amounts
                // 50, 20 and 80 return the 20 entry. At least one cost entry is required.
                Details.Sort((x, y) => x._Amount.CompareTo(y._Amount));

                return Details[0];
            }

            return null;
        }

        //
        // Method to return list of all rules
        //
        public static List<BoosterRuleSet> GetRulesList()
        {
            return pBoosterDetails._RuleSet;
        }

        //
        // Method to get the quantity in inventory for the specified
        // booster Type
        //
        public static int GetQuantityForItem(PowerupType type)
        {
            int quantity = 0;

            // A type that isn't owned reports 0 and only logs at low priority.
            if (IsItemOwend(type))
            {
                quantity = UserData.pInstance.GetOwnedItemCount(GetKey(type));
            }
            else
            {
                CGDebug.Log("Cant get quantity for item that isn't owned " + type, CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
            }

            return quantity;
        }

        //
        // Method to GetPowerupType by ID
        //
        public static PowerupType GetPowerupTypeByID(string ID)
        {
            PowerupType type = PowerupType.Undefined;

            // Returns Undefined when no rule set has this key, and GetRuleSet logs the miss.
            BoosterRuleSet ruleSet = pBoosterDetails.GetRuleSet(ID);

            if (ruleSet != null)
            {
                type = ruleSet._Type;
            }

            return type;
        }
        //
        // Method to get The positive Ad sessions Count
        //
        public static int GetAdSessionsToAward()
        {
            // The number of ad sessions comes from the video ad rule in the loaded XML.
            return pBoosterDetails._BoosterVideoAdRewardRule._AdSessions;
        }

        //
        // Method to modify the quantity of a booster
        //
        public static void AddQuantityToInventory(int quantity, PowerupType type, bool inSave = true)
        {
            // A negative quantity subtracts stock, and ConsumeQuantityFor relies on that.
            UserData.pInstance.AddToOwnedItems(GetKey(type), quantity, inSave);
        }
        //
        // Method to modify the quantity of a booster By ID
        //
        public static void AddQuantityToInventory(int quantity, string ID)
        {
            // The ID is used as the key directly, so it must equal the rule set _Key for reads by
            // type to find this stock.
            UserData.pInstance.AddToOwnedItems(GetKey(ID), quantity, true);
        }

        //
        // Method to Award Payer with random booster
        //
        public static PowerupType AwardRandomBooster()
        {
            // The type is picked from the fixed list in BoosterVideoAdReward, not from the loaded
            // rule sets, and it gets _ChargesToAward charges, which default to 1.
            PowerupType poweUpType = pBoosterDetails._BoosterVideoAdRewardRule.GetRandomPowerupType();

            AddQuantityToInventory(pBoosterDetails._BoosterVideoAdRewardRule._ChargesToAward, poweUpType);

            return poweUpType;
        }


        //
        // Method to consume the quantity
        //
        public static void ConsumeQuantityFor(PowerupType type, int quantity)
        {
            if (IsItemOwend(type) && !PowerupManager.Instance.freePowerUps.ContainsKey(type))
            {
                int value = GetQuantityForItem(type) - quantity;

                // With a stock of 3, consuming 1 leaves 2 through a negative add. With a stock of
                // 1, consuming 1 gives 0, so the entry is removed and the type no longer counts as
                // owned.
                if (value > 0)
                {
                    AddQuantityToInventory(-quantity, type, inSave: true);
                }
                else
                {
                    UserData.pInstance.PlayerOwnedItems.Remove(GetKey(type));

                    UserData.Save();
                }
            }
            else
            {
                CGDebug.Log("Failed to consume quantity, item " + type + " isn't present in inventory", CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
            }
        }

        private static string GetKey(PowerupType type)
        {
            // The type is resolved to its rule set's _Key, so a rule set keyed K maps to
            // Booster_K.
            return (_Prefix + pBoosterDetails.GetRuleSet(type)._Key);
        }

        private static string GetKey(string ID)
        {
            return (_Prefix + ID);
        }

    }
}
