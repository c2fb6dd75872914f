/*
 * Builds the achievement list for the achievements panel and passes it to the menu once two server
 * lookups have both answered. Awake copies every configured achievement into an AchievementData
 * entry, then asks for completed and for running achievements. Each callback merges its results
 * into the entry with the matching ID and decrements a shared counter. Only when that counter
 * reaches zero does PopulateItems refresh the unclaimed-reward badge and the unlocked-tier label
 * and hand the list to the menu.
 */
using System.Collections.Generic;
using SelneRa;
using SelneRa.Gameplay.Achievements;
using UnityEngine;

public class UiAchievements : GuiPanel
{
 #region Variables


 /// <summary>
 /// Per-achievement view state; Rewards starts as the configured rewards and is replaced by the
 /// server's list for completed achievements.
 /// </summary>
 public class AchievementData
 {
  public string Name;
  public string Description;
  public string IconPath;
  public int ID;
  public int Index;
  public bool IsCompleted;
  public int CurrentCount;
  public int ThresholdValue;
  public CGAchievementRewards[] Rewards;
 }

 /// <summary>
 /// Callbacks still pending; Awake sets it to WebServicesCountToGetCompleteData and each callback
 /// decrements it.
 /// </summary>
 private int mWebservicesCount = 0;
 private const int WebServicesCountToGetCompleteData = 2;

 /// <summary>
 /// Sum of reward counts from completed achievements; minus _ClaimedRewardsCount it gives the badge
 /// number.
 /// </summary>
 private int mInitialCount;
 private int mTotalUnlocked;

 private List<AchievementData> mAchievements = new List<AchievementData>();

 public UiAchievementsMenu _Menu;
 public CGWidget _CompleatedAchievementsCount;
 public int _ClaimedRewardsCount;
 public UILabel _AchievementsUnlocked;

 #endregion

 #region MonoBehaviorMethods

 protected override void Awake()
 {
  base.Awake();

  mInitialCount = 0;
  _ClaimedRewardsCount = 0;
  // If pAchievements is null no request is made, the counter stays at 2 and the menu is never
  // populated.
  mWebservicesCount = WebServicesCountToGetCompleteData;
  if (CGAchievementManager.pAchievements != null)
  {
   foreach (CGAchievementConfig achievement in CGAchievementManager.pAchievements)
   {
    AchievementData data = new AchievementData();
    data.Name = achievement.name;
    data.Description = achievement.description;
    data.ID = achievement.id;
    // Starts at the first tier's target; the callbacks may move it to a later tier.
    data.ThresholdValue = achievement.count[0];
    data.Rewards = achievement.rewards;
    data.IsCompleted = false;
    data.Index = 0;
    data.IconPath = achievement.icon;
    mAchievements.Add(data);
   }
   UiLoadingCursor.Show(true);
   CGAchievementManager.GetCompletedAchievements(OnCompletedAchievementListLoaded);
   CGAchievementManager.GetRunningAchievements(OnRunningAchievementListLoaded);
  }
 }

 #endregion

 #region ClassMethods

 private void OnCompletedAchievementListLoaded(CGAchievementData[] achievementsCompleted)
 {
  CGAchievementConfig config = null;
  if (achievementsCompleted != null)
  {
   foreach (CGAchievementData ach in achievementsCompleted)
   {
    AchievementData data = mAchievements.Find((AchievementData a) => { return a.ID == ach.id; });
    config = CGAchievementManager.GetAchievementConfig(ach.id);
    // A missing config stops the loop, so later entries are left unmerged.
    if (config == null)
     break;
    data.CurrentCount = ach.count;
    // Completed once the reached tier index runs past the configured tiers: count [5,10,20] with
    // index 3 is completed with threshold 20, while index 1 keeps threshold 10.
    data.IsCompleted = ach.index >= config.count.Length;
    if(data.IsCompleted)
    {
     data.ThresholdValue = config.count[config.count.Length - 1];
    }
    else if(ach.index > ach.rewards.Length && config.count.Length > ach.index)
    {
     data.ThresholdValue = config.count[ach.index];
    }
    else
    {
     data.ThresholdValue = ach.index >= config.count.Length ? config.count[config.count.Length - 1] : config.count[ach.index];
    }
    data.Rewards = ach.rewards;
    // Reached tier minus rewards already returned, e.g. index 3 with 2 rewards gives 1.
    data.Index = ach.index - ach.rewards.Length;
    mInitialCount += data.Rewards.Length;
    // Counts each tier whose target CurrentCount meets: a count of 12 against [5,10,20] adds 2.
    for(int i = 0; i < config.count.Length; i++)
    {
     if(data.CurrentCount >= config.count[i])
      mTotalUnlocked++;
    }
   }
  }
  mWebservicesCount--;
  PopulateItems();
 }

 private void OnRunningAchievementListLoaded(CGAchievementProgress[] achProgressed)
 {
  if (achProgressed != null)
  {
   foreach (CGAchievementProgress ach in achProgressed)
   {
    AchievementData data = mAchievements.Find((AchievementData a) => { return a.ID == ach.id; });
    if (data != null)
    {
     data.CurrentCount = ach.count;
     data.Index = ach.index;
    }
   }
  }
  mWebservicesCount--;
  PopulateItems();
 }

 private void PopulateItems()
 {
  // Only the second callback to arrive gets past this check; the first only logs.
  if (mWebservicesCount == 0)
  {
   UpdateCompleatedAchievementsCount();
   _Menu.PopulateAchievements(mAchievements);
  }
  else
  {
   CGDebug.LogError("Waiting for web service to complete", CGDebug.Mask.WebService);
  }
 }

 public void UpdateCompleatedAchievementsCount()
 {
  int totalAchievements = 0;
  int remainingRewards = mInitialCount - _ClaimedRewardsCount;

  // The badge hides at zero or below; 5 rewards with 2 claimed shows 3.
  _CompleatedAchievementsCount.gameObject.SetActive(remainingRewards > 0);
  _CompleatedAchievementsCount._Label.text = remainingRewards.ToString();

  for (int i = 0; i < mAchievements.Count; i++)
  {
   // Sums tiers across all achievements, so the label reads as tiers unlocked out of tiers
   // configured.
   totalAchievements += CGAchievementManager.GetAchievementConfig(mAchievements[i].ID).count.Length;
  }
  _AchievementsUnlocked.text = mTotalUnlocked + "/" + totalAchievements;
 }

 #endregion
}
