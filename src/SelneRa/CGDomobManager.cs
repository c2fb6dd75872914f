using UnityEngine;


namespace SelneRa {
    /// <summary>
    /// Domob ads manager to handle all ads
    /// </summary>
    public class CGDomobManager : iAds {



        /// <summary>
        /// Every member here does nothing. Ad requests reach no handler, so callers that wait for a
        /// state callback get none.
        /// </summary>
        public void Init(string inAppId, string inKey) {
        }

        /// <summary>
        /// is the type of Ads is Loaded 
        /// </summary>
        /// <param name="inType"></param>
        /// <returns></returns>
        public bool IsAdLoaded( AdType inType ) {
            bool anIsLoaded = false;
            // Always false, so IsAdLoaded reports nothing loaded for this provider.
            return anIsLoaded;
        }

        /// <summary>
        /// Show banner Ads
        /// </summary>
        /// <param name="inObject"></param>
        /// <param name="inBannerStateHandler"></param>
        public void ShowBannerAd( object inObject, AdStateHandler inBannerStateHandler ) {
        }

        /// <summary>
        /// Show Video ads
        /// </summary>
        /// <param name="inVideoAdStateHandler"></param>
        public void ShowVideoAd( AdStateHandler inVideoAdStateHandler ) {
        }

        /// <summary>
        /// Show Interstitals Ad
        /// </summary>
        /// <param name="inObject"></param>
        /// <param name="inInsterstatialStateHandler"></param>
        public void ShowInterstitialAd( object inObject, AdStateHandler inInsterstatialStateHandler ) {
        }



        /// <summary>
        /// Show Placement Ads
        /// </summary>
        /// <param name="placementId"></param>
        /// <param name="inBannerStateHandler"></param>
        public void ShowPlacementAd(string placementId, AdStateHandler inBannerStateHandler ) {
        }


         
     
        /// <summary>
        /// show Reward Ads ( Video ) 
        /// </summary>
        /// <param name="inCurrencyName"></param>
        /// <param name="inRewardAdStateHandler"></param>
        /// <param name="inRewardHandler"></param>
        /// <param name="inShowNativeRewardMsg"></param>
        public void ShowRewardVideo( string inCurrencyName, AdStateHandler inRewardAdStateHandler, RewardHanlder inRewardHandler, bool inShowNativeRewardMsg) {
            
        }

        /// <summary>
        /// Show Offerwall
        /// </summary>
        /// <param name="inCurrencyName"></param>
        /// <param name="inOfferwallStateHandler"></param>
        /// <param name="inRewardHandler"></param>
        public void ShowOfferwall(string inCurrencyName, AdStateHandler inOfferwallStateHandler, RewardHanlder inRewardHandler) {
        }

        /// <summary>
        /// Hide the Previously shown Banner Ads
        /// </summary>
        public void HideBannerAd() {
        }

        /// <summary>
        /// Destroy the Banner Ads
        /// </summary>
        public void DestroyBanner() {
        }

        /// <summary>
        /// Destroy the Interstatials Ads
        /// </summary>
        public void DestroyInterstitial() {
        }

        /// <summary>
        /// Fetch All the ads 
        /// </summary>
        public void FetchAds() {
        }

        /// <summary>
        /// returns is particular Ads is Availbale or not 
        /// </summary>
        /// <param name="inType"></param>
        /// <returns></returns>
        public bool IsAdAvailable( AdType inType ) {
            // Always false, so IsAdsAvailable reports no ads for this provider.
            return false;
        }
    }
}
