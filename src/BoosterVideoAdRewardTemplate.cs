/*
 * Counts rewarded video ads toward a free booster and saves the count in PlayerPrefs under
 * "BoosterVideoAdsWatched", so progress survives a restart. Start loads the count and shows it on
 * the label as "watched/needed". A click either explains the offer first, when nothing is counted
 * yet, or starts an ad straight away, and the ad system reports back through VideoAdStateHandler.
 * Each finished ad goes to OnAdsWatched, which either awards a booster through the reward popup or
 * asks the player to watch the next ad.
 */
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Booster;
using UnityEngine;

public class BoosterVideoAdRewardTemplate : MonoBehaviour
{
    int mTotalVideoAdsWatched = 0;
    
    public System.Action OnBoosterAwarded;
        
    public UILabel _TotalVideosWatched;
    public BoosterVideoRewardPopup _RewardVideoPopup;

    private void Start()
    {
        mTotalVideoAdsWatched = PlayerPrefs.GetInt("BoosterVideoAdsWatched", 0);
        _TotalVideosWatched.text = mTotalVideoAdsWatched.ToString() + "/" + BoosterManager.GetAdSessionsToAward();
    }

    public void HandleOnWatchVideoAdClick()
    {
        // With zero ads counted, the popup states how many ads are needed, and its OK button
        // starts the first ad through OnOkayClicked.
        if(mTotalVideoAdsWatched == 0)
        {
            Singleton<GuiManager>.Instance.popupPanel.ShowPanel(string.Format(Localization.Get("booster_rewards_popup_msg"),BoosterManager.GetAdSessionsToAward()), Localization.Get("ok"), OnOkayClicked , string.Empty, null, false, false, true,null, true, Localization.Get("free_booster").ToUpper());
        }
        else
        {
            RenbevikAdManager.ShowRewardAds(VideoRewardTypes.FreeBooster, VideoAdStateHandler, "UiPurchaseBooster");
        }
    }

    private void OnOkayClicked()
    {
        RenbevikAdManager.ShowRewardAds(VideoRewardTypes.FreeBooster, VideoAdStateHandler, "UiPurchaseBooster");
    }

    void VideoAdStateHandler(object inSender, AdState inState)
    {

        // Only AdCloseFinish counts as a watched ad; any state other than the two checked here is
        // only logged.
        if (inState == AdState.AdCloseFinish)
            OnAdsWatched();
        else if (inState == AdState.ReachedMaxLimit)
            Singleton<GuiManager>.Instance.popupPanel.ShowPanel("Max limit reached", Localization.Get("ok"), null, string.Empty, null, false, false, true, null, false, "MAX LIMIT");
        else
            CGDebug.Log("Failed to load the video ad", CGDebug.Mask.None, CGDebug.Priority.Low);
    }

    private void OnAdsWatched()
    {
        mTotalVideoAdsWatched++;
        _TotalVideosWatched.text = mTotalVideoAdsWatched.ToString()+"/"+ BoosterManager.GetAdSessionsToAward();
        PlayerPrefs.SetInt("BoosterVideoAdsWatched", mTotalVideoAdsWatched);
        // The award comes when the count reaches a multiple of the needed number. With 3 needed,
        // the third ad gives 3 % 3 == 0, so a random booster is awarded and the count is saved
        // back as 0.
        if (mTotalVideoAdsWatched % BoosterManager.GetAdSessionsToAward() == 0)
        {
            _RewardVideoPopup.ShowRewardPopup(BoosterManager.AwardRandomBooster(), 1, Localization.Get(CGAdManager.pVideoRewardsText), OnCollectRewards);
            mTotalVideoAdsWatched = 0;
            PlayerPrefs.SetInt("BoosterVideoAdsWatched", mTotalVideoAdsWatched);
        }
        else
        {
            // With 3 needed and 1 watched, 2 remain, so the plural message key is used; at exactly
            // 1 remaining the singular key is used. The popup's OK starts the next ad.
            int remainingBoosters = BoosterManager.GetAdSessionsToAward() - mTotalVideoAdsWatched;
            string popupMessageKey = remainingBoosters > 1 ? "booster_videos_remaining_popup_msg" : "booster_video_remaining_popup_msg";
            Singleton<GuiManager>.Instance.popupPanel.ShowPanel(string.Format(Localization.Get(popupMessageKey), remainingBoosters) , Localization.Get("ok"), OnOkayClicked, string.Empty, null, false, false, true,null, true, Localization.Get("free_booster").ToUpper());
        }
    }
    

    private void OnCollectRewards()
    {
        // Runs when the reward is collected; the label, which showed e.g. 3/3 after the award, now
        // shows the reset count 0/3.
        _TotalVideosWatched.text = mTotalVideoAdsWatched.ToString() + "/" + BoosterManager.GetAdSessionsToAward();
        if (OnBoosterAwarded != null)
        {
            OnBoosterAwarded();
        }
    }   
}
