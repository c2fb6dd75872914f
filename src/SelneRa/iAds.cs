namespace SelneRa
{
	/// <summary>
	/// One ad network as CGAdManager drives it: set up with the network's app id and key, then asked
	/// to show ads; the outcome comes back through the AdStateHandler given to each Show call.
	/// </summary>
	public interface iAds
	{
		void Init(string inAppId, string inKey);
		bool IsAdLoaded(AdType inType);
		bool IsAdAvailable(AdType inType);
		void FetchAds();
		void ShowBannerAd(object inObject, AdStateHandler inBannerStateHandler);
		void ShowVideoAd(AdStateHandler inVideoAdStateHandler);
		void ShowInterstitialAd(object inObject, AdStateHandler inInsterstatialStateHandler);
		void ShowPlacementAd(string placementId, AdStateHandler inPlacementAdHandler);
		void ShowRewardVideo(string inCurrencyName, AdStateHandler inRewardAdStateHandler, RewardHanlder inRewardHandler, bool inShowNativeRewardMsg);
		void ShowOfferwall(string inCurrencyName, AdStateHandler inOfferwallStateHandler, RewardHanlder inRewardHandler);
		void HideBannerAd();
		void DestroyBanner();
		void DestroyInterstitial();
	}
}
