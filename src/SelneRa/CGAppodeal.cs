/*
 * Acts as an iAds ad adapter whose public on* callbacks log banner, interstitial and video events
 * through CGDebug at low priority. Only two events go further: interstitial closed and rewarded
 * video closed pass AdState.AdCloseFinish to AdEventCallback. AdEventCallback hands that state
 * once to the stored AdStateHandler and then clears it. Both availability checks return false for
 * every AdType.
 */
namespace SelneRa
{
    public class CGAppodeal : iAds
    {
        /// <summary>
        /// Handler that AdEventCallback invokes. It is cleared after each invocation, so a handler
        /// receives at most one state per assignment.
        /// </summary>
        private AdStateHandler mAdStateHandler = null;

        #region iAds Implementation

        public CGAppodeal()
        {

        }

        public void Init(string inAppId, string inKey)
        {
            
        }

        /// <summary>
        /// Returns false for every AdType, as IsAdAvailable below does, so a caller that polls
        /// before showing sees no ad ready.
        /// </summary>
        public bool IsAdLoaded(AdType inType)
        {
            return false;
        }

        public void FetchAds()
        {
            
        }

        public void ShowBannerAd(object inObject, AdStateHandler inBannerStateHandler)
        {
            
        }

        public void ShowVideoAd(AdStateHandler inVideoAdStateHandler)
        {
        }

        public void ShowInterstitialAd(object inObject, AdStateHandler inInsterstatialStateHandler)
        {
        }

        public void ShowPlacementAd(string placementId, AdStateHandler inPlacementAdHandler)
        {
        }

        public void ShowRewardVideo(string inCurrencyName, AdStateHandler inRewardAdStateHandler,
                                    RewardHanlder inRewardHandler, bool inShowNativeRewardMsg)
        {
        }

        public void ShowOfferwall(string inCurrencyName, AdStateHandler inOfferwallStateHandler, 
            RewardHanlder inRewardHandler)
        {

        }

        public void HideBannerAd()
        {

        }

        public void DestroyBanner()
        {
            
        }
        
        public void DestroyInterstitial()
        {
            
        }

        #endregion

        /// <summary>
        /// Passes the state to the stored handler with a null first argument, then drops the
        /// handler whether or not one was set.
        /// </summary>
        private void AdEventCallback(AdState inState)
        {
            if (mAdStateHandler != null)
            {
                mAdStateHandler(null, inState);
            }

            // Because the handler is cleared here, a second close event finds no handler and is
            // ignored. An example is an interstitial close followed by a rewarded video close.
            mAdStateHandler = null;
        }

        public bool IsAdAvailable(AdType inType)
        {
            return false;
        }

        #region Callbacks

        /// <summary>
        /// The banner callbacks only log. None of them calls AdEventCallback, so banner state never
        /// reaches a handler from this class.
        /// </summary>
        public void onBannerLoaded()
        {
            CGDebug.Log("Banner loaded", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        public void onBannerFailedToLoad()
        {
            CGDebug.Log("Banner failed", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        public void onBannerShown()
        {
            CGDebug.Log("Banner opened", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        public void onBannerClicked()
        {
            CGDebug.Log("banner clicked", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        public void onInterstitialLoaded()
        {
            CGDebug.Log("Interstitial loaded", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        public void onInterstitialFailedToLoad()
        {
            CGDebug.Log("Interstitial failed", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        public void onInterstitialShown()
        {
            CGDebug.Log("Interstitial opened", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        /// <summary>
        /// Close is the only interstitial event that is forwarded. Load, failure, show and click
        /// are only logged.
        /// </summary>
        public void onInterstitialClosed()
        {
            CGDebug.Log("Interstitial closed", CGDebug.Mask.None, CGDebug.Priority.Low);
            AdEventCallback(AdState.AdCloseFinish);
        }

        public void onInterstitialClicked()
        {
            CGDebug.Log("Interstitial clicked", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        /// <summary>
        /// The skippable and non-skippable video callbacks only log, including their closed and
        /// finished events.
        /// </summary>
        public void onSkippableVideoLoaded()
        {
            CGDebug.Log("Video loaded", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        public void onSkippableVideoFailedToLoad()
        {
            CGDebug.Log("Skippable Video failed", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        public void onSkippableVideoShown()
        {
            CGDebug.Log("Skippable Video opened", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        public void onSkippableVideoClosed()
        {
            CGDebug.Log("Skippable Video closed", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        public void onSkippableVideoFinished()
        {
            CGDebug.Log("Skippable Video finished", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        public void onNonSkippableVideoLoaded()
        {
            CGDebug.Log("NonSkippable Video loaded", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        public void onNonSkippableVideoFailedToLoad()
        {
            CGDebug.Log("NonSkippable Video failed", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        public void onNonSkippableVideoShown()
        {
            CGDebug.Log("NonSkippable Video opened", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        public void onNonSkippableVideoClosed()
        {
            CGDebug.Log("NonSkippable Video closed", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        public void onNonSkippableVideoFinished()
        {
            CGDebug.Log("NonSkippable Video finished", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        public void onRewardedVideoLoaded()
        {
            CGDebug.Log("Rewarded Video loaded", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        public void onRewardedVideoFailedToLoad()
        {
            CGDebug.Log("Rewarded Video failed", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        public void onRewardedVideoShown()
        {
            CGDebug.Log("Rewarded Video opened", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        /// <summary>
        /// Forwards the same AdCloseFinish state as the interstitial close. A handler therefore
        /// cannot tell from the state alone which kind of ad closed.
        /// </summary>
        public void onRewardedVideoClosed()
        {
            CGDebug.Log("Rewarded Video closed", CGDebug.Mask.None, CGDebug.Priority.Low);
            AdEventCallback(AdState.AdCloseFinish);
        }

        /// <summary>
        /// Logs completion only. The end-of-ad state reaches the handler through
        /// onRewardedVideoClosed, not here.
        /// </summary>
        public void onRewardedVideoFinished(int amount, string name)
        {
            CGDebug.Log("RewardVideoFinished", CGDebug.Mask.None, CGDebug.Priority.Low);
        }

        #endregion
    }
}
