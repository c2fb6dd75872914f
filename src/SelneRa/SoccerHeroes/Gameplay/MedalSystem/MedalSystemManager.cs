/*
 * Medal bookkeeping for game tiers. A static manager loads a medal rule set from XML and combines
 * it with per-tier medal counts kept in UserData. From these it answers what a win or loss pays,
 * what unlocks a mode, tier or bag, and whether a bag can be rewarded. Init starts the load and
 * registers ReInit with UpdateManager, so an updated file reloads through the same handler, which
 * replaces the current rule set. Until a load succeeds, pIsReady is false, and rule-set lookups
 * log an error and return 0. The "OneVsOne" state pools OneVsOne and OneVsThree counts, and
 * "KOTournament" pools TwoRounds and ThreeRounds.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using static SelneRa.SoccerHeroes.XML.Bag.BagDrop.Multiplayer.Drop;

namespace SelneRa.SoccerHeroes.Gameplay.MedalSystem
{
    using Bag = SelneRa.SoccerHeroes.XML.Bag.BagDrop.Multiplayer.Drop.Bag;
    public class MedalSystemManager
    {
        /// <summary>
        /// Read path for the rule set that logs a high-priority error when nothing has loaded;
        /// pIsReady reads the field directly and so stays silent.
        /// </summary>
        private static MedalSystemRuleSet pMedalSystemRuleSet {
            get
            {
                if (mMedalSystemRuleSet != null)
                {
                return mMedalSystemRuleSet;
                }
                CGDebug.LogError("Error, [MedalSystemRuleSet] is null!!",CGDebug.Mask.None, CGDebug.Priority.High);
                return null;
            }
        }
        private static MedalSystemRuleSet mMedalSystemRuleSet = null;
            
        public static bool _OverrideMedalsCountForMode = false;
        public static bool _OverrideMedalsCountForTiers = false;

        public static bool pIsReady
        {
        get
        {
          return mMedalSystemRuleSet != null;
        }
        }

        public static void Init()
        {
            // Load the RuleSet XML
            ResourceManager.Load("medal_system_rule_set.xml", OnLoadingRuleSet, ResourceManager.ResourceType.Text, null, true, true);

            // On every update / game login, check for an updated set, and then re intilaize the data.
            // Which is loaded by OnLoadRuleSet handler
            UpdateManager.AddUpdateListener("medal_system_rule_set.xml", ReInit);
        }

        /// <summary>
        /// UpdateManager callback; reloads whatever asset name it receives through the same
        /// completion handler as Init.
        /// </summary>
        static void ReInit(string inAssetName)
        {
            ResourceManager.Load(inAssetName, OnLoadingRuleSet, ResourceManager.ResourceType.Text, null, true, true);
        }

        /// <summary>
        /// Only COMPLETE and ERROR events are acted on; any other event falls through with no
        /// effect.
        /// </summary>
        static void OnLoadingRuleSet(ResourceEvent inEvent, string inURL, object inObject, object inUserdata)
        {
            if(inEvent == ResourceEvent.COMPLETE)
            {           
                try
                {     
                    // If deserialization throws, the exception is only logged and any previously
                    // loaded rule set stays in place.
                    mMedalSystemRuleSet = Utilities.DeserializeFromXml<MedalSystemRuleSet>(inObject as string, inURL, true);
                }
                catch (Exception e) 
                {     
                    CGDebug.LogException("Failed to deseriazlie [medal_system_rule_set.xml] with error " + e.Message,CGDebug.Priority.High);
                }

            }
            else if(inEvent == ResourceEvent.ERROR)
            {
                CGDebug.LogError("Failed to load " + inURL,CGDebug.Mask.None, CGDebug.Priority.High);
            }

            return;
        }
            
    public static int GetTotalAmountWonForTier(int inTierNo, GameType inGameType)
    {
      // Raw medal count stored in the player's tier record for this mode.
      UserData.GameMode.Tier tier = UserData.pInstance.GetTierInfoForMode(inTierNo,inGameType);
      return tier._mMedalsWon;
    }

    /// <summary>
    /// True only when the bag cost is positive, the stored count has reached it, and a win in this
    /// mode and tier pays medals. For example, cost 10, won 12 and a win reward of 3 gives true. A
    /// cost of 0, from a missing bag or no rules, gives false.
    /// </summary>
    public static bool CanRewardBagForTier(int inTierNo, GameType inGameType)
    {
      int medalsToGetBag = MedalSystemManager.GetRequiredAmountToUnlockBagForTier(inTierNo, inGameType);
      int medalsWon = MedalSystemManager.GetTotalAmountWonForTier(inTierNo, inGameType);
      bool canReward = false;
      if (medalsToGetBag > 0 && medalsToGetBag <= medalsWon)
      {
        canReward = true;
      }
      else
      {
        canReward = false;
      }
      canReward &= (MedalSystemManager.GetAmountOnWinForMode(inGameType, inTierNo) > 0);
      return canReward;
    }

    /// <summary>
    /// Pools the state's two modes and compares the sum against the bag cost for OneVsOne, or
    /// TwoRounds for "KOTournament". For example, OneVsOne 6 plus OneVsThree 5 against a cost of 10
    /// gives 11 ≥ 10, so true. An empty or unknown state keeps medalsWon at 0 and uses the OneVsOne
    /// cost, so it passes only when that cost is 0 or less. Unlike the per-tier check, a cost of 0
    /// passes here. Games where KOTournamentManager.CurrentGameType is WithFriends always give
    /// false.
    /// </summary>
    public static bool CanRewardBagForState(string inState, int inTierNo)
    {
      int medalsWon = 0;
      int tier1Wins = MedalSystemManager.GetTotalAmountWonForTier(inTierNo, GameType.OneVsOne);
      int tier2Wins = MedalSystemManager.GetTotalAmountWonForTier(inTierNo, GameType.OneVsThree);
      int tierKO1Wins = MedalSystemManager.GetTotalAmountWonForTier(inTierNo, GameType.TwoRounds);
      int tierKO2Wins = MedalSystemManager.GetTotalAmountWonForTier(inTierNo, GameType.ThreeRounds);
      GameType gameMode = GameType.OneVsOne;
      if (!string.IsNullOrEmpty(inState))
      {
        if (inState == "OneVsOne")
        {
          medalsWon = tier1Wins + tier2Wins;
        }
        else if (inState == "KOTournament")
        {
          gameMode = GameType.TwoRounds;
          medalsWon = tierKO1Wins + tierKO2Wins;
        }
      }
      int medalsToGetBag = MedalSystemManager.GetRequiredAmountToUnlockBagForTier(inTierNo, gameMode);
      return (medalsToGetBag <= medalsWon && MedalSystemManager.GetTotalAmountWonForState(inState, inTierNo) >= 0 && KOTournamentManager.CurrentGameType != GameType.WithFriends);
    }

    /// <summary>
    /// Progress toward the next bag: the medals beyond the cost once the cost is reached, otherwise
    /// the raw count. Won 13 against cost 10 gives 3; won 7 against cost 10 gives 7.
    /// </summary>
    public static int GetAmountWonForTier(int inTierNo, GameType inGameType)
    {
      int medalsWon = GetTotalAmountWonForTier(inTierNo, inGameType);
      int medalsToGetBag = GetRequiredAmountToUnlockBagForTier(inTierNo, inGameType);
      int currentAmount = medalsWon - medalsToGetBag;
      int amountToReturn = currentAmount >= 0 ? currentAmount : medalsWon;
      return amountToReturn;
    }

    /// <summary>
    /// Sum of the raw counts for the state's two modes; an empty or unknown state gives 0.
    /// </summary>
    public static int GetTotalAmountWonForState(string inState, int inTier)
    {
      int medalsWon = 0;
      if (!string.IsNullOrEmpty(inState))
      {
        if (inState == "OneVsOne")
        {
          medalsWon = GetTotalAmountWonForTier(inTier, GameType.OneVsOne) + GetTotalAmountWonForTier(inTier, GameType.OneVsThree);
        }
        else if (inState == "KOTournament")
        {
          medalsWon = GetTotalAmountWonForTier(inTier, GameType.TwoRounds) + GetTotalAmountWonForTier(inTier, GameType.ThreeRounds);
        }
      }
      return medalsWon;
    }

    /// <summary>
    /// Same pairing, but each mode's progress is measured against its own bag cost, and OneVsThree
    /// uses OneVsOne's cost.
    /// </summary>
    public static int GetAmountWonForState(string inState, int inTier)
    {
        int medalsWon = 0;
        if (!string.IsNullOrEmpty(inState))
        {
            if (inState == "OneVsOne")
            {
                medalsWon = GetAmountWonForTier(inTier, GameType.OneVsOne) + GetAmountWonForTier(inTier, GameType.OneVsThree);
            }
            else if (inState == "KOTournament")
            {
                medalsWon = GetAmountWonForTier(inTier, GameType.TwoRounds) + GetAmountWonForTier(inTier, GameType.ThreeRounds);
            }
        }
        return medalsWon;
    }

    /// <summary>
    /// This wrapper and the ones below return 0 when no rule set is loaded, after the getter has
    /// logged.
    /// </summary>
    public static int GetAmountOnWinForMode(GameType inMode, int inTierNo)
    {
      if (pMedalSystemRuleSet != null)
      {
        return pMedalSystemRuleSet.GetAmountOnWinForMode(inMode, inTierNo);
      }
      return 0;

    }

    public static int GetAmountOnLoseForMode(GameType inMode, int inTierNo)
    {
      if (pMedalSystemRuleSet != null)
      {
        return pMedalSystemRuleSet.GetAmountOnLoseForMode(inMode, inTierNo);
      }
      return 0;
    }

    public static int GetRequiredQuanitityToUnlockMode(GameType inGameType)
    {
      if (pMedalSystemRuleSet != null)
      {
        return pMedalSystemRuleSet.GetRequiredQuantityToUnlockMode(inGameType);
      }
      return 0;
    }

    public static int GetRequiredQuantityToUnlockGameMode(string inGameMode)
    {
        int amount = 0;
        if(pMedalSystemRuleSet != null)
        {
            amount = pMedalSystemRuleSet.GetRequiredAmountToUnlockGameMode(inGameMode);
        }
        return amount;
    }

    /// <summary>
    /// OneVsThree shares OneVsOne's bag and rules. The cost is looked up by the ID of the bag
    /// UserData currently assigns to this tier and mode. A missing bag is logged; a missing bag or
    /// rule set yields 0.
    /// </summary>
    public static int GetRequiredAmountToUnlockBagForTier(int inTierNo, GameType inGameMode)
    {
      if (inGameMode == GameType.OneVsThree)
      {
        inGameMode = GameType.OneVsOne;
      }
      Bag tierBag = UserData.pInstance.GetTierBagForMode(inTierNo, inGameMode);
      if (tierBag != null)
      {
        if (pMedalSystemRuleSet != null)
          return pMedalSystemRuleSet.GetAmountToWinBagForTier(inTierNo, inGameMode, tierBag.ID);
      }
      else
      {
        CGDebug.LogError("Failed to get tier bag for mode " + inGameMode + " and for tier " + inTierNo,CGDebug.Mask.None, CGDebug.Priority.High);
      }
      return 0;
    }

    public static int GetTotalAmountToUnlockTier(int inTierNo, GameType inGameType)
    {
      if (pMedalSystemRuleSet != null)
      {
        return pMedalSystemRuleSet.GetTotalAmountToUnlockTier(inTierNo, inGameType);
      }
      return 0;
    }

    /// <summary>
    /// Current and lifetime medal counts are separate UserData values, updated on their own by
    /// AddOrDeductCurrentAmount and AddTotalAmount.
    /// </summary>
    public static int GetCurrentMedalCount()
    {
      return UserData.pInstance.CurrentMedals;
    }

    public static int GetPlayersTotalMedals()
    {
      return UserData.pInstance.GetTotalMedals();
    }

    public static void AddOrDeductCurrentAmount(int amount, bool add)
    {
      UserData.UpdateCurrentMedalCount(amount, add);
    }

    public static void AddTotalAmount(int amount)
    {
      UserData.UpdateTotalMedals(amount);
    }

    /// <summary>
    /// Credits this mode's win reward and saves; with no rules loaded the reward is 0.
    /// </summary>
    public static void AddAmountForTier(int tier, GameType gameType)
    {
      UserData.GameMode.Tier tierInfoForMode = UserData.pInstance.GetTierInfoForMode(tier, gameType);
      tierInfoForMode.AddMedals(GetAmountOnWinForMode(gameType, tier));
      UserData.Save();
    }

    public static void AddAmountForTier(int tier, int amount, GameType gameType)
    {
      UserData.GameMode.Tier tierInfoForMode = UserData.pInstance.GetTierInfoForMode(tier, gameType);
      tierInfoForMode.AddMedals(amount);
      UserData.Save();
    }

    /// <summary>
    /// Once the pooled count reaches the bag cost, both modes are reset and the excess goes back on
    /// whichever mode holds more, with ties going to OneVsThree or ThreeRounds. For example,
    /// OneVsOne 8 and OneVsThree 5 against cost 10 gives excess 3; both reset, then OneVsOne gets
    /// 3. Exactly reaching the cost leaves both at zero, and below the cost nothing changes.
    /// </summary>
    public static void AddExcessMedalsForState(string inState, int inTierNo)
    {
      int medalsWon = 0;
      int tier1Wins = MedalSystemManager.GetTotalAmountWonForTier(inTierNo, GameType.OneVsOne);
      int tier2Wins = MedalSystemManager.GetTotalAmountWonForTier(inTierNo, GameType.OneVsThree);
      int tierKO1Wins = MedalSystemManager.GetTotalAmountWonForTier(inTierNo, GameType.TwoRounds);
      int tierKO2Wins = MedalSystemManager.GetTotalAmountWonForTier(inTierNo, GameType.ThreeRounds);
      GameType gameMode = GameType.OneVsOne;
      if (!string.IsNullOrEmpty(inState))
      {
        if (inState == "OneVsOne")
        {
          medalsWon = tier1Wins + tier2Wins;
        }
        else if (inState == "KOTournament")
        {
          gameMode = GameType.TwoRounds;
          medalsWon = tierKO1Wins + tierKO2Wins;
        }
      }
      int medalsNeeded = MedalSystemManager.GetRequiredAmountToUnlockBagForTier(inTierNo, gameMode);
      int excessMedals = medalsWon - medalsNeeded;
      if (excessMedals >= 0)
      {
        // Resetting before the add-back is required; in the other order the reset would wipe the
        // carried excess.
        ResetMedalsForState(inState, inTierNo);
      }
      if (gameMode == GameType.OneVsOne)
      {
        if (excessMedals > 0)
        {
          if (tier1Wins > tier2Wins)
          {
            AddAmountForTier(inTierNo, excessMedals, gameMode);
          }
          else
          {
            AddAmountForTier(inTierNo, excessMedals, GameType.OneVsThree);
          }
        }
      }
      else if (gameMode == GameType.TwoRounds && excessMedals > 0)
      {
        if (tierKO1Wins > tierKO2Wins)
        {
          AddAmountForTier(inTierNo, excessMedals, gameMode);
        }
        else
        {
          AddAmountForTier(inTierNo, excessMedals, GameType.ThreeRounds);
        }
      }
    }

    /// <summary>
    /// Single-mode version: at or above the cost, the count is reset and the excess re-added to the
    /// same mode, so 12 against a cost of 10 leaves 2.
    /// </summary>
    public static void AddExcessMedalsForMode(GameType inType, int inTierNo)
    {
      int medalsWon = MedalSystemManager.GetTotalAmountWonForTier(inTierNo, inType);
      int medalsNeeded = MedalSystemManager.GetRequiredAmountToUnlockBagForTier(inTierNo, inType);
      int excessMedals = medalsWon - medalsNeeded;
      if (excessMedals >= 0)
      {
        ResetMedalsForMode(inTierNo, inType);
      }
      if (excessMedals > 0)
      {
        AddAmountForTier(inTierNo, excessMedals, inType);
      }
    }

    /// <summary>
    /// Saves after every reset, so resetting a state saves twice.
    /// </summary>
    public static void ResetMedalsForMode(int inTierNo, GameType inGameType)
    {
      UserData.pInstance.GetTierInfoForMode(inTierNo, inGameType).ResetMedals();
      UserData.Save();
    }

    /// <summary>
    /// States other than the two known names reset nothing.
    /// </summary>
    public static void ResetMedalsForState(string inState, int inTierNo)
    {
      if (inState == "OneVsOne")
      {
        ResetMedalsForMode(inTierNo, GameType.OneVsOne);
        ResetMedalsForMode(inTierNo, GameType.OneVsThree);
      }
      else if (inState == "KOTournament")
      {
        ResetMedalsForMode(inTierNo, GameType.TwoRounds);
        ResetMedalsForMode(inTierNo, GameType.ThreeRounds);
      }
    }
  }


  #region RuleSet Class

  #region RuleSet class holder
  // This is the class that will hold all the data. It will be inside a root tag when is will be serialized
  [Serializable()]
  [XmlRoot("MedalSystemRuleSet")]
  public class MedalSystemRuleSet
  {
      /// <summary>
      /// One entry per game mode; lookups take the first RuleSet whose Mode key matches.
      /// </summary>
      [XmlElement("RuleSet")]
      public List<RuleSet> _RuleSet;

      /// <summary>
      /// When this element is absent, game-mode unlock lookups log at low priority and return 0.
      /// </summary>
      [XmlElement("GameModeUnlockInfo")]
      public GameModeUnlockInfo _GameModeUnlockInfo;

      #region API Helper Methods

      /// <summary>
      /// Resolves the mode, then the tier number, then reads MedalsOnWin; a missing mode or tier is
      /// logged by the helpers and yields 0.
      /// </summary>
      public int GetAmountOnWinForMode(GameType inGameMode, int inTierNo)
        {
            Tiers.Tier tierRuleSet = GetTierRuleSet(GetRuleSetForMode(inGameMode),inTierNo);
          if(tierRuleSet !=null)
          {
            return GetTierAmountOnWinOrLose(tierRuleSet, inTierNo,true);
          }
           return 0;
        }

        public int GetAmountOnLoseForMode(GameType inGameMode, int inTierNo)
        {
            Tiers.Tier tierRuleSet = GetTierRuleSet(GetRuleSetForMode(inGameMode),inTierNo);
          if(tierRuleSet !=null)
          {
            return GetTierAmountOnWinOrLose(tierRuleSet,inTierNo,false);
          }

          return 0;
        }

        /// <summary>
        /// Logs and returns null when no RuleSet has this key; the tier helpers pass that null
        /// along and return null or 0.
        /// </summary>
        public RuleSet GetRuleSetForMode(GameType inMode)
        {
          var ruleSet = _RuleSet.Find(p => p._Mode._Key == inMode);
          if(ruleSet == null)
          {
            CGDebug.LogError("Rule Set is null, cant fetch the set for mode " + inMode,CGDebug.Mask.None, CGDebug.Priority.High);
          }

          return ruleSet;
        }

        public int GetRequiredQuantityToUnlockMode(GameType inGameMode)
        {
          RuleSet ruleSet = GetRuleSetForMode(inGameMode);
          if(ruleSet !=null)
          {
            return ruleSet._Mode._MedalsRequiredToUnlockMode;
          }

          return 0;
        }

        public Tiers GetTiersForRuleSet(RuleSet inRuleSet)
        {
            Tiers tiers = null;
          if(inRuleSet !=null)
          {
            tiers = inRuleSet._Mode._Tiers;
          }
          else
          {
            CGDebug.LogError("Cant get the tiers, Rule Set is null",CGDebug.Mask.None, CGDebug.Priority.High);
          }
          return tiers;

        }

        /// <summary>
        /// Matches by the TierNo value, not by list position, and logs when no tier carries that
        /// number.
        /// </summary>
        public Tiers.Tier GetTierRuleSet(RuleSet inRuleSet, int inTierNo)
        {
            Tiers.Tier tierToReturn = null;
          if(inRuleSet !=null)
          {
            Tiers tiers = GetTiersForRuleSet(inRuleSet);
             tierToReturn = tiers._Tier.Find(t =>t._TierNo == inTierNo);
            if(tierToReturn == null)
            {
              CGDebug.LogError("Failed to get the tier rule set for tier " + inTierNo,CGDebug.Mask.None, CGDebug.Priority.High);        
            }
          }
          return tierToReturn;
        }

        /// <summary>
        /// A win selects MedalsOnWin and a loss MedalsOnLose; a null tier is logged and gives 0.
        /// </summary>
        public int GetTierAmountOnWinOrLose(Tiers.Tier inTier, int inTierNo, bool Won)
        {
            int amountToReturn = 0;
          if(inTier !=null)
          {
             amountToReturn = Won ? inTier._MedalsOnWin : inTier._MedalsOnLose;
          }
          else
          {
            CGDebug.LogError("Failed to get amount of medals since tier is null",CGDebug.Mask.None, CGDebug.Priority.High);
          }
          return amountToReturn;
        }
    
        /// <summary>
        /// A negative tier number or missing mode returns 0 without the bag-ID log.
        /// </summary>
        public int GetAmountToWinBagForTier(int inTierNo, GameType inGameMode, string inBagId)
        {
            int bagAmount = 0;
          Tiers tierSet = GetTiersForRuleSet(GetRuleSetForMode(inGameMode));
          if(inTierNo >=0 && tierSet !=null)
          {
              // A missing tier or bag ID only logs and yields 0.
              Tiers.Tier tier = tierSet._Tier.Find(t =>t._TierNo == inTierNo);
              Tiers.Tier.BagUnlockInfo bagInfo = tier != null ? tier._BagUnlockInfo.Find(p =>p._BagID == inBagId) : null;
              if(bagInfo != null)
              {
                bagAmount =  bagInfo._MedalsToUnlockBag;
              }
              else
              {
                CGDebug.LogError("Failed to get unlock info of bag for bag id " +inBagId + " for tier: " +inTierNo + " and for mode: " + inGameMode.ToString(),CGDebug.Mask.None, CGDebug.Priority.High);
              }                      
          }
          return bagAmount;
        }

        /// <summary>
        /// Finds the tier by TierNo and returns its TotalMedalsToUnlockTier; negative tier numbers
        /// give 0.
        /// </summary>
        public int GetTotalAmountToUnlockTier(int inTierNo, GameType inGameMode)
        {
            int totalMedalsToUnlockTier = 0;
          Tiers tierSet = GetTiersForRuleSet(GetRuleSetForMode(inGameMode));
          if(inTierNo >=0 && tierSet !=null)
          {
            totalMedalsToUnlockTier = tierSet._Tier.Find(t =>t._TierNo == inTierNo)._TotalMedalsToUnlockTier;
          }
          return totalMedalsToUnlockTier;
        }

        /// <summary>
        /// Keyed by the mode's name string rather than GameType, so the name must equal the XML
        /// GameMode text exactly, including case.
        /// </summary>
        public int GetRequiredAmountToUnlockGameMode(string inGameMode)
        {
            int medalsToUnlockGameMode = 0;
            if(_GameModeUnlockInfo != null && _GameModeUnlockInfo._UnlockInfo != null)
            {
                medalsToUnlockGameMode = _GameModeUnlockInfo.GetMedalsRequiredToUnlockGameMode(inGameMode);
            }
            else
            {
                CGDebug.Log("Failed to fetch unlock info for game mode " + inGameMode + ", because info isnt populated in rule set", CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
            }
            return medalsToUnlockGameMode;
        }

        #endregion  
    }

    [Serializable()]
    public class RuleSet
    {
      [XmlElement("Mode")]
      public Mode _Mode;
    }

    /// <summary>
    /// One mode's rules. XmlSerializer matches the Key text to a GameType member name.
    /// </summary>
    [Serializable()]
    public class Mode
    {
        [XmlElement("Key")]
        public GameType _Key;

        [XmlElement("MedalsRequiredToUnlockMode")]
        public int _MedalsRequiredToUnlockMode;

        [XmlElement("Tiers")]
        public Tiers _Tiers;
    }

     [Serializable()]
    public class Tiers
    {
        [XmlElement("Tier")]
        public List<Tier> _Tier;

        /// <summary>
        /// Per-tier rules: win and loss rewards, the total needed to unlock the tier, and the medal
        /// cost of each bag by ID.
        /// </summary>
        [Serializable()]
        public class Tier
        {
            [XmlElement("TierNo")]
            public int _TierNo;

            [XmlElement("MedalsOnWin")]
            public int _MedalsOnWin;

            [XmlElement("MedalsOnLose")]
            public int _MedalsOnLose;

            [XmlElement("TotalMedalsToUnlockTier")]
            public int _TotalMedalsToUnlockTier;

            [XmlElement("BagUnlockInfo")]
            public List<BagUnlockInfo> _BagUnlockInfo;

            /// <summary>
            /// Links a bag ID to the medals needed to earn it; the ID stays empty when the XML has
            /// no BagID.
            /// </summary>
            [Serializable()]
            public class BagUnlockInfo
            {
                [XmlElement("MedalsToUnlockBag")]
                public int _MedalsToUnlockBag;

                [XmlElement("BagID")]
                public string _BagID = string.Empty;
            }     
        }
    }

    /// <summary>
    /// Medal costs for unlocking game modes, looked up by mode name.
    /// </summary>
    public class GameModeUnlockInfo
    {
        [XmlElement("UnlockInfo")]
        public List<UnlockInfo> _UnlockInfo;

        /// <summary>
        /// Returns the cost of the first entry whose name equals inGameMode, or 0 when the list is
        /// absent.
        /// </summary>
        public int GetMedalsRequiredToUnlockGameMode(string inGameMode)
        {
            int medalsToUnlockGameMode = 0;
            if(_UnlockInfo != null)
            {
                medalsToUnlockGameMode = _UnlockInfo.Find(ui => ui._ModeName == inGameMode)._MedalsToUnlockGameMode;
            }
            return medalsToUnlockGameMode;
        }

        public class UnlockInfo
        {
            [XmlElement("GameMode")]
            public string _ModeName;

            [XmlElement("MedalsToUnlockGameMode")]
            public int _MedalsToUnlockGameMode;
        }
    }

    #endregion
    #endregion
}
