/*
 * Loads achievement categories from a resources asset, reveals the first step of each, and tracks
 * progress per category in PlayerPrefs. Each category is a chain of steps. The stored value names
 * the step in progress and a running count. IncrementAchievement reports to the social service and
 * moves on to the next step when the count reaches that step's unlock value. Init must run first;
 * until the data is loaded, IncrementAchievement only logs and returns.
 */
using UnityEngine;
using SelneRa;

public class CGGooglePlayAchievementManager
{

    #region Singleton

    static CGGooglePlayAchievementManager mInstance;

    public static CGGooglePlayAchievementManager Instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new CGGooglePlayAchievementManager();
            }

            return mInstance;
        }
    }

    #endregion

    CGGooglePlayAchievementsData mAchievementsData;

    public static class Achievements
    {
        public const int REACH_RANK_1 = 18;
        public const int Achievement_first_emoji_sent = 19;
    }

    public CGGooglePlayAchievementManager() { }

    #region Implementation
    public static void Init()
    {
        // If this yields null, nothing is revealed and every later increment just logs and
        // returns.
        Instance.mAchievementsData = ResourceManager.LoadFromResources<CGGooglePlayAchievementsData>("CGGooglePlayAchievements");
        if (Instance.mAchievementsData != null)
        {
            foreach (CGGooglePlayAchievementsData.CGGooglePlayAchievements data in Instance.mAchievementsData._Achievements)
            {
                // Only the first step of each chain is revealed here; categories with no steps are
                // skipped.
                if (data._Steps.Count > 0)
                {
                    CGSocialPlayServices.RevealAchievement(data._Steps[0]._AchievementId);
                }
            }
        }
    }

    #endregion Implementation(Public)

    #region Implementation (Private)

    /// <summary>
    /// Increment or unlock an achievement by the given amount.
    /// </summary>
    public void IncrementAchievement(int indexInData, int increment)
    {
        if (Instance.mAchievementsData == null)
        {
            CGDebug.Log("Google Play Achievement data is null to update " + indexInData, CGDebug.Mask.Achievements);
            return;
        }

        // indexInData selects a category by its position in the asset's _Achievements list.
        if (indexInData >= Instance.mAchievementsData._Achievements.Count)
        {
            CGDebug.Log("Couldn't find the index " + indexInData, CGDebug.Mask.Achievements);
            return;
        }

        CGGooglePlayAchievementsData.CGGooglePlayAchievements achievementData = Instance.mAchievementsData._Achievements[indexInData];
        if (achievementData == null)
        {
            CGDebug.Log("Couldn't find the achievement for the category " + indexInData, CGDebug.Mask.Achievements);
            return;
        }

        // The key is the encoded category name and the value has the form "stepId;count"; with
        // nothing stored yet, it starts at the first step with a count of 0.
        string dataInPrefs = PlayerPrefs.GetString(achievementData._Category.EncryptAndEncode()
                                                                , achievementData._Steps[0]._AchievementId + ";0");

        string[] achAndValue = dataInPrefs.Split(';');
        int valueOfAchievement = 0;
        int.TryParse(achAndValue[1], out valueOfAchievement);
        // if -1; achievement is already unlocked; no need to update anything
        if (valueOfAchievement >= 0)
        {
            int currentValue = valueOfAchievement + increment;
            // The stored step id picks the step in progress; if it matches no step in the chain,
            // nothing is reported or stored.
            CGGooglePlayAchievementsData.CGGooglePlayAchievementsInfo achProgressingInfo = achievementData._Steps.Find((ach) => ach._AchievementId == achAndValue[0]);
            if (achProgressingInfo != null)
            {
                // Example: steps A (unlock 5) and B (unlock 10), stored "A;3", increment 2. The
                // count 5 reaches A, so A is reported complete and "B;5" is stored. The count
                // carries over, so B is compared against the running total, not a fresh count.
                if (currentValue >= achProgressingInfo._UnlockValue)
                {
                    // unlock current achievement 
                    // locate next achievement and update the playerprefs
                    CGSocialPlayServices.ReportAchievementProgress(achProgressingInfo._AchievementId, 100);
                    int indexOfAchInInfo = achievementData._Steps.FindIndex((ach) => ach == achProgressingInfo);
                    if (indexOfAchInInfo == achievementData._Steps.Count - 1)
                    {
                        // last achievement
                        // update it so it doesn't call the google play api again for unlocking it 
                        PlayerPrefs.SetString(achievementData._Category.EncryptAndEncode(), achProgressingInfo._AchievementId + ";-1");
                    }
                    else
                    {
                        PlayerPrefs.SetString(achievementData._Category.EncryptAndEncode(), achievementData._Steps[indexOfAchInInfo + 1]._AchievementId + ";" + currentValue);
                    }
                }
                else
                {
                    // Below the unlock value, only the increment is sent as steps, and the new
                    // total is stored under the same step id.
                    CGSocialPlayServices.ReportAchievementProgressSteps(achProgressingInfo._AchievementId, increment);
                    PlayerPrefs.SetString(achievementData._Category.EncryptAndEncode(), achProgressingInfo._AchievementId + ";" + currentValue);
                }
            }
        }
    }

    #endregion Implementation (Private)

    #region Implementation (RPC)

    #endregion Implementation(RPC)
}
