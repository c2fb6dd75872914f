/*
 * Builds and grants bag rewards from three XML data sets. The first is a rule set of bag
 * declarations and per-type probabilities, keyed by rule. The second is a reward catalogue of
 * items by bag, group and tier, with a group unlock order. The third is a drop table that maps
 * saga levels and multiplayer games and tiers to bags. Init creates the single instance and loads
 * each file asynchronously, and the static accessors need all three data sets deserialised first.
 * Generating a bag sets its size from what is available, fills guaranteed types first, then rolls
 * types by chance and picks an item from the first group in unlock order, borrowing from later
 * groups when that group's pool is thin. Awarding sends each reward to the currency, energy, card,
 * booster or avatar store.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using SelneRa.SoccerHeroes.XML;
using SelneRa.SoccerHeroes.XML.Bag;
using static SelneRa.SoccerHeroes.XML.Bag.Rewards;
using static SelneRa.SoccerHeroes.XML.Bag.BagDrop.Multiplayer;
using static SelneRa.SoccerHeroes.XML.Bag.ProbabilityRule.Rule.Declaration;
using static SelneRa.SoccerHeroes.XML.Bag.ProbabilityRule.Rule.TypeProbability;
using SelneRa.Gameplay.Achievements;
using SelneRa.SoccerHeroes.ItemsHistory;
using SelneRa.SoccerHeroes.Gameplay.Cards;
using SelneRa.SoccerHeroes.Gameplay.Booster;

namespace SelneRa.SoccerHeroes.Gameplay.Bag
{
    /// <summary>
    /// Known issues:
    /// Setting the Default probability to 0 may cause the bag to have 0 quantity for rewards
    /// Specifying the minimum number of quantity as 0 in probability rule file, residing in bag declaration
    /// 	setting in ProbabiltyRule file for bag declaration > bag list might get ignored
    /// Borrow threshold count wont decrement bag count
    /// 
    /// </summary>

    public class BagManager
    {
        /// <summary>
        /// These names also act as keys: OnLoadingXML compares the loaded URL with them, so a file
        /// passed to Init that matches none of them is loaded but never stored.
        /// </summary>
        public const string XMLName_BagRuleSet = "bag_rule_set.xml";
        public const string XMLName_BagReward = "bag_rewards.xml";
        public const string XMLName_BagDrop = "bag_drops.xml";

        /// <summary>
        /// Rule key that GetRewardSaga always uses; other public entry points take the rule key
        /// from the caller.
        /// </summary>
        public const string Prob_RuleKey_Default = "Normal";

        public const string BagID_Free = "Free";
        public const string BagID_FTUE = "FTUE";
        public const string BagID_Common = "Common";
        public const string BagID_Rare = "Rare";
        public const string BagID_Premium = "Premium";
        public const string BagID_National = "National";
        public const string BagID_Pro = "Pro";
        public const string BagID_Champion = "Champion";
        public const string BagID_Legend = "Legend";

        /// <summary>
        /// Group returned by GetAvailableGroupFor for every type except BallCard and AvatarItem;
        /// GetAvailableReward never borrows from other groups for it.
        /// </summary>
        public const string Group_Default = "Default";

        /// <summary>
        /// Only ones which should be here as mentioned in GDD LOS-438
        /// </summary>
        public const string SpecialKey_Energy_ID = "ENERGY";

        public const string UserData_Key_LastBonusDateTime = "BAG_BonusTimer";
        #region Private variables

        /// <summary>
        /// Each field stays null until its file's load completes and deserialises; pIsReady needs
        /// all three.
        /// </summary>
        private XMLBagRules mDataRuleSet;
        private XMLBagRewards mDataRewards;
        private XMLBagDrop mDataDrops;

        #endregion

        /// <summary>
        /// Created once by Init; later Init calls return early, so it is never replaced.
        /// </summary>
        private static BagManager mInstance;

        #region Properties

        /// <summary>
        /// Loading goes through ResourceManager callbacks, so this can still be false for a while
        /// after Init returns.
        /// </summary>
        public static bool pIsReady
        {
            get
            {
                return mInstance != null &&
                       mInstance.mDataRuleSet != null &&
                       mInstance.mDataRewards != null &&
                       mInstance.mDataDrops != null;
            }
        }

        #endregion

        public static void Init(params string[] filenames)
        {
            LogVital("Initialising");

            if (mInstance != null)
            {
                LogError("Bag.Manager is already initialised, ignoring call");
                return;
            }
            // The instance is assigned before any file is loaded, so callers must check pIsReady
            // rather than relying on Init having returned.
            mInstance = new BagManager();

            foreach(var file in filenames)
            {
                pInstance.LoadXML(file);
                // Registering the same LoadXML for updates means a refreshed file is loaded again
                // and overwrites the matching data field.
                UpdateManager.AddUpdateListener(file, pInstance.LoadXML);
            }
        }

        public static void AwardPlayersReward(List<Reward> rewards)
        {
            pInstance.ImplAwardRewards(rewards);
        }

        /// <summary>
        /// Wraps the single reward in a one-element list so both overloads share ImplAwardRewards.
        /// </summary>
        public static void AwardPlayersReward(Reward reward)
        {
            List<Reward> lRewards = new List<Reward>() {reward};
            pInstance.ImplAwardRewards(lRewards);
        }

        public static List<Reward> GetRewardSaga(int levelIndex)
        {
            // Returns an empty list when no saga bag is mapped to the level; no items are excluded
            // and no tier is applied (-1).
            return pInstance.ImplGetSagaRewardFor(levelIndex, Prob_RuleKey_Default);
        }

        public static List<Reward> GetRewardsFor(string ruleKey, string bagID, int tier = -1)
        {
            // Passes an empty array rather than null, because ImplGetRewardFor reads
            // excludeItems.Length directly.
            return pInstance.ImplGetRewardFor(ruleKey, bagID, new string[] { }, tier);
        }

        public static List<Reward> GetRewardsFor(string ruleKey, string bagID, string [] excludeItems, int tier = -1)
        {
            return pInstance.ImplGetRewardFor(ruleKey, bagID, excludeItems, tier);
        }

        /// <summary>
        /// Sends in item types which could come in given available bag id, within specified rule
        /// </summary>
        /// <param name="ruleKey"></param>
        /// <param name="bagID"></param>
        /// <returns></returns>
        public static List<ItemType> GetItemTypes(string ruleKey, string bagID)
        {
            return pInstance.GetItemTypesInBag(ruleKey, bagID);
        }

        public static Drop GetMultiplayerDrop(string gameID, int tier)
        {
            return pInstance.ImplGetMultiplayerDrop(gameID, tier);
        }

        public static string GetSagaBagFor(int levelIndex)
        {
            return pInstance.GetSagaDrop(levelIndex);
        }

        /// <summary>
        /// Searches the whole reward catalogue by item ID and returns the first match's bag; an
        /// unknown ID gives an empty string, not null.
        /// </summary>
        public static string GetBagIdForReward(string id)
        {
            string lID = string.Empty;
            Item item = pInstance.mDataRewards._Rewards._Items.Find(x => x.ID == id);
            if (item != null)
            {
                lID = item.BagID;
            }
            return lID;
        }

        /// <summary>
        /// Sends all bag ids within specified rule
        /// </summary>
        /// <param name="ruleKey"></param>
        /// <returns></returns>
        public static List<string> GetAllBagIDs(string ruleKey)
        {
            return GetAllBags(ruleKey).Select(x => x.ID).ToList();
        }

        /// <summary>
        /// Sends all bags within specified rule
        /// </summary>
        /// <param name="ruleKey"></param>
        /// <returns></returns>
        public static List<SelneRa.SoccerHeroes.XML.Bag.ProbabilityRule.Rule.Declaration.Bag> GetAllBags(string ruleKey)
        {
            return pInstance.GetRule(ruleKey)._Declaration._Bags;
        }

        /// <summary>
        /// Sends bag specified by id, within specified rule
        /// </summary>
        /// <param name="ruleKey"></param>
        /// <param name="bagID"></param>
        /// <returns></returns>
        public static SelneRa.SoccerHeroes.XML.Bag.ProbabilityRule.Rule.Declaration.Bag GetBag(string ruleKey, string bagID)
        {
            return pInstance.GetBagWith(ruleKey, bagID);
        }
        
        /// <summary>
        /// Sends all items defined for a given bag.
        /// Useful for visual display
        /// no overrides
        /// </summary>
        /// <param name="bagID"></param>
        /// <returns></returns>
        public static List<Item> GetAllRewards(string bagID)
        {
            // Filters the raw catalogue by bag only, with no tier, ownership, card-completion or
            // exclusion checks, unlike GetAvailableRewards.
            return pInstance.mDataRewards._Rewards._Items.FindAll(x => x.BagID == bagID);
        }

        /// <summary>
        /// Sends items of type defined for a given bag. 
        /// Useful for visual display
        /// no override
        /// </summary>
        /// <param name="ruleKey"></param>
        /// <param name="bagID"></param>
        /// <param name="itemType"></param>
        /// <returns></returns>
        public static List<Item> GetRewardItemsOfType(string ruleKey, string bagID, Item.Type itemType)
        {
            return pInstance.ImplGetItemsOfType(ruleKey, bagID, itemType);
        }

        /// <summary>
        /// Checks whether the supplied bag is rewardable
        /// </summary>
        /// <param name="availableGold"></param>
        /// <param name="ruleKey"></param>
        /// <param name="bagID"></param>
        /// <returns></returns>
        public static bool CanRewardBag(string ruleKey, string bagID, int availableGold)
        {
            return pInstance.ImplCanRewardBag(ruleKey, bagID, availableGold);
        }

        #region Impl

        /// <summary>
        /// Logs an error when Init has not run but still returns null, so a member access through
        /// it then throws NullReferenceException.
        /// </summary>
        protected static BagManager pInstance
        {
            get
            {
                if (mInstance == null)
                {
                    LogError("ERROR!!! Bag.Manager not initialised, initialize before accessing it");
                }
                return mInstance;
            }
        }

        private void LoadXML(string filename)
        {
            Log("Loading XML, " + filename);
            // The text is not available when this returns; it arrives later in OnLoadingXML. A
            // callback for one file never touches the other two fields.
            ResourceManager.Load(filename, pInstance.OnLoadingXML, ResourceManager.ResourceType.Text);
        }

        /// <summary>
        /// A load error throws FileNotFoundException out of the callback. A completed load is
        /// stored in the field whose file name equals the URL. If deserialising throws, the
        /// exception is logged and the assignment never happens, so the field keeps its previous
        /// value (null on first load).
        /// </summary>
        private void OnLoadingXML(ResourceEvent inEvent, string inURL, object inObject, object inUserdata)
        {
            switch (inEvent)
            {
                case ResourceEvent.ERROR:
                    throw new FileNotFoundException("BagManager::FATAL ERROR!!! Failed to load the Gameplay data, " + inURL);
                case ResourceEvent.COMPLETE:
                    try
                    {
                        Log(inURL + " loaded");

                        switch (inURL)
                        {
                            case BagManager.XMLName_BagRuleSet:
                                this.mDataRuleSet = Utilities.DeserializeFromXml<XMLBagRules>(inObject as string, inURL);
                                break;

                            case BagManager.XMLName_BagReward:
                                this.mDataRewards = Utilities.DeserializeFromXml<XMLBagRewards>(inObject as string, inURL);
                                break;

                            case BagManager.XMLName_BagDrop:
                                this.mDataDrops = Utilities.DeserializeFromXml<XMLBagDrop>(inObject as string, inURL);
                                break;
                        }
                    }
                    catch(Exception e)
                    {
                        LogError("Failed to deserialise : " + inURL + " \n " + e.Message);
                    }
                    finally
                    {
                        Log(inURL + " deserialised successfully");
                    }
                    break;
            }
        }

        /// <summary>
        /// Rewards are applied in list order. Gold goes to hard currency and Cash to soft currency;
        /// a type with no case here is passed over.
        /// </summary>
        private void ImplAwardRewards(List<Reward> rewards)
        {
            foreach (var item in rewards)
            {
                switch (item.Type)
                {
                    case Item.Type.Gold:
                        UserData.pInstance.AddHardCurrency(item.Quantity);
                        break;
                    case Item.Type.Energy:
                        if (EnergyManager.GetInstance().MaxRewardableEnergy() > 0)
                        {
                            // Energy is capped by MaxRewardableEnergy: with 3 rewardable and a
                            // reward of 5, only 3 is added. When the cap is 0 or less, nothing is
                            // added.
                            int quantity = Mathf.Min(EnergyManager.GetInstance().MaxRewardableEnergy(), item.Quantity);
                            EnergyManager.GetInstance().AddEnergy(quantity);
                        }
                        break;
                    case Item.Type.Cash:
                        UserData.pInstance.AddSoftCurrency(item.Quantity);
                        break;
                    case Item.Type.BallCard:
                        CardManager.AddQuanitityForItem(item.ID, item.Quantity);
                        break;
                    case Item.Type.Booster:
                        BoosterManager.AddQuantityToInventory(item.Quantity, item.ID);
                        // Boosters and avatar items are also recorded in the item history, each
                        // under its own category key.
                        CGItemsHistoryManager.AddItem("IH_Boosters", item.ID, item.Quantity);
                        break;
                    case Item.Type.AvatarItem:
                        UserData.pInstance.AddToOwnedItems(item.ID, item.Quantity);
                        CGItemsHistoryManager.AddItem("IH_AvatarItems", item.ID, item.Quantity);
                        // Passes 1 to the achievement call for each avatar reward, whatever its
                        // quantity.
                        CGAchievementManager.SetAchievement(AchievementType.CollectAvatarItems, 1);
                        break;
                }
            }
        }

        private List<Reward> ImplGetSagaRewardFor(int levelIndex, string ruleKey)
        {
            List<Reward> rewards = null;
            string sagaDropBag= GetSagaDrop(levelIndex);
            if (string.IsNullOrEmpty(sagaDropBag))
            {
                Log("ImplGetSagaRewardFor, No bags found for levelIndex = " + levelIndex);
                rewards = new List<Reward>();
            }
            else
            {
                Log("ImplGetSagaRewardFor, Generating rewards from Bag, ID: " + sagaDropBag);
                rewards = ImplGetRewardFor(ruleKey, sagaDropBag, new string[] { }, -1);
            }
            return rewards;
        }

        /// <summary>
        /// Draws a reward count, then fills each slot with a type (guarantees first), a group and
        /// an item. The exclusion list grows with every chosen ID, so no item repeats within one
        /// bag. The tier passed in filters every item lookup, and -1 is passed through unchanged.
        /// </summary>
        private List<Reward> ImplGetRewardFor(string ruleKey, string bagID, string [] excludeItems, int tier = -1)
        {
            List<Reward> rewards = new List<Reward>();

            var bag = GetBagWith(ruleKey, bagID);
            var types = GetItemTypesInBag(ruleKey, bagID);

            if (bag.MaxQuantity > types.Count)
            {
                // This only logs; generation continues, and the count is capped by the available
                // quantity computed below.
                LogError("Check your bag rule xml, items defined in bag rules for bag: " + bagID + " (in rule: " + ruleKey + ") are less than max quantity defined in bag declaration");
            }

            //Finalise quantity bag reward
            int finalMinBound = bag.MinQuantity;
            int availableCount = GetAvailableQuantityForItemTypes(types, tier);
            availableCount = bag.MaxQuantity < availableCount ? bag.MaxQuantity : availableCount;
            finalMinBound = (availableCount) < finalMinBound ? (availableCount) : finalMinBound;
            // Example: MinQuantity 2, MaxQuantity 4 and 3 available give a cap of 3 with the
            // minimum still 2, so Random.Range(2, 4) returns 2 or 3; the int overload excludes its
            // upper bound, hence the +1. With 1 available the minimum drops to 1, and with 0
            // available the count is 0 and the list comes back empty.
            int quantity = UnityEngine.Random.Range(finalMinBound, availableCount + 1);

            //Get Guaranties, sanitize those for rewards available
            List<ItemType> guarantees = new List<ItemType>();
            // A guaranteed type is kept only if its first available group still has an item, so a
            // guarantee the bag cannot supply is dropped here instead of being tried in the loop.
            foreach (var item in GetGuarantiedItems(ruleKey, bagID))
            {
                string group = GetAvailableGroupFor(bagID, item._Type);
                if (!string.IsNullOrEmpty(group))
                {
                    if (GetAvailableRewards(bagID, item._Type, tier, group).Count > 0)
                    {
                        guarantees.Add(item);
                    }
                }
            }
            Log("Guarantied items types (rewards available):\n\t" + string.Join(",\n\t", guarantees.Select(x => x.ToStringFull()).ToArray()));

            //Finalise Rewards
            List<Item.Type> failedTypes = new List<Item.Type>();
            for (int cnt = 1; cnt <= quantity; cnt++)
            {
                Item currentReward = null;
                int currentQuantity = 0;

                //Ensure the previously selected item never comes again
                string[] excludeItemsN = excludeItems;
                // Each slot rebuilds the exclusions as the caller's IDs plus every ID already
                // rewarded. Array.Resize assigns a new array to excludeItemsN, so the caller's
                // array is left unchanged.
                string[] prevSelected = rewards.Select(x => x.ID).ToArray();
                Array.Resize(ref excludeItemsN, excludeItems.Length + prevSelected.Length);
                Array.Copy(prevSelected, 0, excludeItemsN, excludeItems.Length, prevSelected.Length);

                // When the chosen type has nothing left to give, the loop picks a type again. Once
                // every type the roll can pick has been tried without an item, no further rewards
                // are added.
                while (currentReward == null)
                {
                    ItemType item_type = null;

                    //Get Type (Guaranties first)
                    if(guarantees.Count > 0)
                    {
                        // Guarantees are used in list order, one per attempt, before any chance
                        // roll; a guaranteed type skips the already-rewarded check applied to
                        // rolled types.
                        item_type = guarantees[0];
                        guarantees.RemoveAt(0);
                    }
                    else
                    {
                        // Stops when every type has zero probability, has already failed, or has
                        // already given a reward; otherwise the do-while below would reject every
                        // type it could draw.
                        if (types.All(t => t._Probabilty <= 0 || failedTypes.Contains(t._Type) || rewards.Exists(x => x.Type == t._Type)))
                        {
                            break;
                        }
                        //Check whether the type is already selected
                        do
                        {
                            // Rerolls until it draws a type that has not yet given a reward and
                            // has not failed in this bag.
                            item_type = GetItemTypeByChance(ruleKey, bagID);
                        }
                        while (rewards.Find(x => x.Type == item_type._Type) != null || failedTypes.Contains(item_type._Type));
                    }                    

                    //Get quantity for given Type
                    currentQuantity = item_type.GetQuantityByChance();

                    //Get Group based on priority
                    string group = GetAvailableGroupFor(bagID, item_type._Type);
                    // A null group means no group in the unlock order still holds an item of this
                    // type. The type then fails, just as it does when its group yields nothing
                    // after exclusions.
                    currentReward = group == null ? null :
                        GetAvailableReward(bagID, item_type._Type, tier, group, item_type._BorrowThreshold, excludeItemsN);

                    if (currentReward == null)
                    {
                        LogVital("Re-throwing type selection. No item was available for type: " + item_type._Type + " found.");
                        // A failed type stays out of the rolls for every remaining slot of this
                        // bag, not just the current one.
                        failedTypes.Add(item_type._Type);
                    }
                }

                // Reached only through the break above, when no type could supply an item. The
                // remaining slots are abandoned, so fewer rewards than the drawn count can be
                // returned.
                if (currentReward == null)
                {
                    break;
                }

                // The amount comes from the type's quantity roll, while ID, type and bag come from
                // the chosen item.
                Reward reward = new Reward(currentReward.ID, currentQuantity, currentReward._Type, currentReward.BagID);
                rewards.Add(reward);
            }

            Log("Finalised rewards:\n\t" + string.Join(",\n\t", rewards.Select(x => x.ToString()).OrderBy(x=>x.Length).ToArray()));

            return rewards;
        }

        private List<Item> ImplGetItemsOfType(string ruleKey, string bagID, Item.Type itemType)
        {
            return mDataRewards._Rewards.GetItemsOfType(bagID, itemType);
        }

        /// <summary>
        /// Counts how many distinct items the listed types can supply. Each entry contributes at
        /// most as many items as it appears in the list, capped by the available items in its first
        /// available group. Example: an entry listed twice with 5 items available adds 2, and one
        /// with none available adds 0. Currency and energy types expose a single fixed item, so
        /// each adds at most 1.
        /// </summary>
        private int GetAvailableQuantityForItemTypes(List<ItemType> types, int tier = -1)
        {
            Dictionary<ItemType, int> typeCount = new Dictionary<ItemType, int>();
            foreach (var type in types)
            {
                if(!typeCount.ContainsKey(type))
                {
                    typeCount.Add(type, 0);
                }
                typeCount[type] += 1;
            }

            int quantityAvailable = 0;
            foreach (var key in typeCount.Keys)
            {
                string bagID = key.BagID;
                Item.Type type = key._Type;
                int quantity = typeCount[key];

                string group = GetAvailableGroupFor(bagID, type);
                int available = group == null ? 0 : GetAvailableRewards(bagID, type, tier, group).Count();
                int canadd = available < quantity ? available : quantity;
                quantityAvailable += canadd;
            }
            return quantityAvailable;
        }

        /// <summary>
        /// For BallCard and AvatarItem, returns the first group in unlock order, skipping excluded
        /// ones, that still has an available item of that type in the bag, or null if none does.
        /// Every other type gets Group_Default. The group check always passes tier -1, whatever
        /// tier the caller uses.
        /// </summary>
        private string GetAvailableGroupFor(string bagID, Item.Type type, string[] excludeGroups = null)
        {
            string group = null;

            excludeGroups = excludeGroups != null ? excludeGroups : new string[] { };
            switch (type)
            {
                case Item.Type.BallCard:
                    group = mDataRewards._Rewards.pUnlockOrder.Find(x => {
                        return (!excludeGroups.Contains(x) && GetAvailableRewards(bagID, Item.Type.BallCard, -1, x).Count > 0);
                    });
                    break;
                case Item.Type.AvatarItem:
                    group = mDataRewards._Rewards.pUnlockOrder.Find(x => {
                        return (!excludeGroups.Contains(x) && GetAvailableRewards(bagID, Item.Type.AvatarItem, -1, x).Count > 0);
                    });
                    break;
                default:
                    group = Group_Default;
                    break;
            }

            return group;
        }

        private bool ImplCanRewardBag(string ruleKey, string bagID, int availableGold)
        {
            // A cost equal to the available gold counts as affordable.
            return GetBag(ruleKey, bagID).Cost <= availableGold;
        }

        private Drop ImplGetMultiplayerDrop(string gameid, int tier)
        {
            // Resolves the game's entry first, then the drop for the given tier.
            return mDataDrops._Drop._Multiplayer.GetGame(gameid).GetDrop(tier);
        }

        private string GetSagaDrop(int levelIndex)
        {
            // ImplGetSagaRewardFor treats a null or empty result as no bag for the level.
            return mDataDrops._Drop._SagaDrop.GetBagFor(levelIndex);
        }

        #endregion

        #region Data Extraction

        private List<ItemType> GetGuarantiedItems(string ruleKey, string bagID)
        {
            return GetRule(ruleKey)._TypeProbability.GetGuarantiedItemTypes(bagID);
        }

        private ItemType GetItemTypeByChance(string ruleKey, string bagID)
        {
            return  GetRule(ruleKey)._TypeProbability.GetItemTypeByChance(bagID);
        }

        private List<ItemType> GetItemTypesInBag(string ruleKey, string bagID)
        {
            return GetRule(ruleKey)._TypeProbability.GetItemTypesInBag(bagID);
        }

        private SelneRa.SoccerHeroes.XML.Bag.ProbabilityRule.Rule.Declaration.Bag GetBagWith(string ruleKey, string bagID)
        {
            return GetRule(ruleKey)._Declaration.GetBag(bagID);
        }

        private XML.Bag.ProbabilityRule.Rule GetRule(string ruleKey)
        {
            return mDataRuleSet._Rules.Get(ruleKey);
        }

        /// <summary>
        /// Picks one item at random from the group's pool. For any group other than Default, if the
        /// pool is smaller than borrowThreshold, it steps forward through the unlock order and adds
        /// at most one random item from each later group. This stops at the threshold or at the
        /// last group. Example: threshold 3, one item in group 0 of four: groups 1, 2 and 3 are
        /// tried in turn until the pool holds 3.
        /// </summary>
        private Item GetAvailableReward(string bagID, Item.Type type, int tier, string group, int borrowThreshold, string [] excludeItems = null)
        {
            Item currentReward = null;

            List <Item> available = GetAvailableRewards(bagID, type, tier, group, excludeItems);

            if (group != Group_Default)
            {
                var unlockorder = mDataRewards._Rewards.pUnlockOrder;
                int maxGroupReached = unlockorder.Count - 1;
                // An unknown group gets index -1; borrowing is then skipped and only the group's
                // own pool is used.
                int groupIndex = unlockorder.FindIndex(x => x == group);

                if (groupIndex == -1)
                {
                    LogError("Unable to find groups index. Check if Group: " + group + " exists in XML or check for typo");
                }
                else
                {
                    while (available.Count < borrowThreshold && groupIndex < maxGroupReached)
                    {
                        ++groupIndex;
                        string []ids = available.Select(x => x.ID).Concat(excludeItems ?? new string[] { }).ToArray();
                        // IDs already in the pool and the caller's exclusions are both excluded
                        // when borrowing.
                        var avaTemp = GetAvailableRewards(bagID, type, tier, unlockorder[groupIndex], ids);
                        if (avaTemp.Count > 0)
                        {
                            // Borrowed items join the pool with the same weight as the group's
                            // own, so each one borrowed raises the chance of drawing from a later
                            // group.
                            int _rIndex = UnityEngine.Random.Range(0, avaTemp.Count);
                            Item dup = avaTemp[_rIndex];
                            available.Add(dup);
                        }
                    }
                    if(available.Count < borrowThreshold)
                    {
                        LogError("Unable to borrow required items, pending count " + (borrowThreshold - available.Count));
                    }
                }
            }

            // An empty pool returns null, which ImplGetRewardFor records as a failed type.
            if (available.Count > 0)
            {
                int _rIndex = UnityEngine.Random.Range(0, available.Count);
                currentReward = available[_rIndex];
            }

            Log(currentReward == null ? "No rewards for type: " + type 
                + " available, in bag: " + bagID + " group: " + group + " tier: " + tier + ", returning null" :
                "Reward selected: " + currentReward + ".\n\nSelected from pool:\n\t" + string.Join(",\n\t", available.Select(x => x.ToString()).ToArray()) +
                "\n\nBorrowed items:\n\t" + string.Join(",\n\t", available.FindAll(x=> x.Group != group).Select(x => x.ToString()).ToArray()) +
                "\n\nExcluded items:\n\t" + (excludeItems != null ? string.Join(",\n\t", excludeItems) + "\n" : string.Empty) +
                "\n");

            return currentReward;
        }

        /// <summary>
        /// Energy, Cash and Gold each yield one item with a fixed ID unless that ID is excluded, so
        /// each is rewarded at most once per bag. Cards whose collection is complete are dropped.
        /// In the default branch, AvatarItem and other types drop items the player already owns.
        /// Both of those branches honour exclusions, while Booster returns the group's items
        /// unfiltered.
        /// </summary>
        private List<Item> GetAvailableRewards(string bagID, Item.Type type, int tier, string group, string [] excludeItems = null)
        {
            List<Item> available = new List<Item>();

            excludeItems = excludeItems == null ? new string[] { } : excludeItems;

            switch (type)
            {
                case Item.Type.Energy:
                    if (!excludeItems.Contains(SpecialKey_Energy_ID))
                    {
                        Item energy = new Item(SpecialKey_Energy_ID, type);
                        available.Add(energy);
                    }
                    break;

                case Item.Type.Cash:
                    if (!excludeItems.Contains("SoftCurrency"))
                    {
                        Item energy = new Item("SoftCurrency", type);
                        available.Add(energy);
                    }
                    break;

                case Item.Type.Gold:
                    if (!excludeItems.Contains("HardCurrency"))
                    {
                        Item energy = new Item("HardCurrency", type);
                        available.Add(energy);
                    }
                    break;

                case Item.Type.BallCard:
                    available = mDataRewards._Rewards.GetItemsInGroup(bagID, group, type, tier);
                    available = available.FindAll(x =>
                    {                        
                        return !IsCardCollectionComplete(x.ID) && !excludeItems.Contains(x.ID);
                    });
                    break;

                case Item.Type.Booster:
                    available = mDataRewards._Rewards.GetItemsInGroup(bagID, group, type, tier);
                    break;

                default:
                    available = mDataRewards._Rewards.GetItemsInGroup(bagID, group, type, tier);
                    available = available.FindAll(x =>
                    {
                        return !IsItemOwned(x.ID) && !excludeItems.Contains(x.ID);
                    });
                    break;
            }            
            return available;
        }

        /// <summary>
        ///  Checks whether the player already owns the item, to ensure the player is not given any rewards
        ///  of the same type, and the same id
        /// </summary>
        /// <param name="id">Item ID, corresponding to the item owned at Player Data</param>
        /// <returns></returns>
        private bool IsItemOwned(string id)
        {
            // Any owned count above zero counts as owned.
            return UserData.pInstance.GetOwnedItemCount(id) > 0;
        }

        private bool IsCardCollectionComplete(string id)
        {
            // Complete once the owned count reaches the required count: 10 owned of 10 required is
            // complete, and 9 is not.
            return CardManager.GetOwnedForItem(id) >= CardManager.GetRequiredQuantityForItem(id);
        }

        /// <summary>
        /// Evaluates whether there are rewards at hand, for an item id, if the quantity is to be rewarded, wont come over satruation
        /// </summary>
        /// <param name="rewards"></param>
        /// <param name="itemID"></param>
        /// <param name="quantity"></param>
        /// <returns></returns>
        private bool WillExceedSaturation(List<Reward> rewards, string itemID, int quantity)
        {
            bool saturated = false;

            var sew = rewards.FindAll(x => x.ID == itemID);
            if (sew.Count > 0)
            {
                int prevq = 0;
                foreach (var a in sew)
                {
                    prevq += a.Quantity;
                }
                switch (sew[0].Type)
                {
                    case Item.Type.BallCard:
                        saturated = (CardManager.GetRemainingQuantityForItem(itemID)) < prevq + quantity;
                        break;
                    case Item.Type.AvatarItem:
                        saturated = prevq != 0;
                        break;
                    default:
                        break;
                }
            }

            return saturated;
        }

        #endregion

        #region Debugging

        private static void LogError(string message, CGDebug.Mask mask = CGDebug.Mask.Gameplay)
        {
            // LogError and Log both go through CGDebug with the Gameplay mask by default, at high
            // and low priority respectively.
            CGDebug.LogError("Bag Manager Log: " + message + " ", mask, CGDebug.Priority.High);
        }

        private static void Log(string message, CGDebug.Mask mask = CGDebug.Mask.Gameplay)
        {
            CGDebug.Log("Bag Manager Log: " + message + " ", mask, CGDebug.Priority.Low);
        }

        private static void LogVital(string message)
        {
            // Writes straight to Unity's log, bypassing CGDebug's mask and priority.
            UnityEngine.Debug.Log("Bag Manager Log: " + message + " ");
        }

        #endregion

        /// <summary>
        /// One granted item: ImplAwardRewards dispatches on Type and uses ID and Quantity, while
        /// ImplGetRewardFor reads ID and Type to avoid repeats.
        /// </summary>
        public class Reward
        {
            public string ID;
            public int Quantity;
            public Item.Type Type;
            public string BagID;

            public Reward(string id, int quantity, Item.Type type, string bagID)
            {
                ID = id;
                Quantity = quantity;
                Type = type;
                BagID = bagID;
            }

            public override string ToString()
            {
                // A null or empty BagID prints as "-".
                return "Type: " + Type.ToString() + ",\tID: " + ID + " x " + Quantity + ",\tBagID: " + (string.IsNullOrEmpty(BagID) ? "-" : BagID);
            }
        }
    }
}
