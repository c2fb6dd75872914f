using System;

namespace SelneRa
{
	/// <summary>
	/// Fyber ads (videos, interstitials, placements, offerwall, banners). Its network is not part of
	/// this build, so once Init has run every kind of ad is available and a shown ad plays to its end
	/// at once: the handler gets AdCloseFinish before the Show call returns.
	/// </summary>
	public class CGFyber : iAds
	{
		private bool mIsInitialised;

		public void Init(string inAppId, string inKey)
		{
			mIsInitialised = true;
			CGDebug.Log("Fyber initialised with app id " + inAppId, CGDebug.Mask.Ads, CGDebug.Priority.Low);
		}

		public bool IsAdLoaded(AdType inType)
		{
			return mIsInitialised;
		}

		public bool IsAdAvailable(AdType inType)
		{
			return mIsInitialised;
		}

		public void FetchAds()
		{
		}

		public void ShowBannerAd(object inObject, AdStateHandler inBannerStateHandler)
		{
			Finish(inBannerStateHandler);
		}

		public void ShowVideoAd(AdStateHandler inVideoAdStateHandler)
		{
			Finish(inVideoAdStateHandler);
		}

		public void ShowInterstitialAd(object inObject, AdStateHandler inInsterstatialStateHandler)
		{
			Finish(inInsterstatialStateHandler);
		}

		public void ShowPlacementAd(string placementId, AdStateHandler inPlacementAdHandler)
		{
			CGDebug.Log("Fyber placement " + placementId, CGDebug.Mask.Ads, CGDebug.Priority.Low);
			Finish(inPlacementAdHandler);
		}

		/// <summary>
		/// The reward handler is called only when the currency name names a VideoRewardTypes
		/// member, with the amount ads_data.xml gives it; CGAdManager passes an empty name and
		/// rewards through the AdCloseFinish state instead.
		/// </summary>
		public void ShowRewardVideo(string inCurrencyName, AdStateHandler inRewardAdStateHandler, RewardHanlder inRewardHandler, bool inShowNativeRewardMsg)
		{
			VideoRewardTypes aRewardType;
			if (mIsInitialised && inRewardHandler != null && Enum.TryParse(inCurrencyName, out aRewardType))
			{
				inRewardHandler(aRewardType, CGAdManager.GetRewardValueForType(aRewardType));
			}
			Finish(inRewardAdStateHandler);
		}

		/// <summary>
		/// The offerwall opens and is closed at once; offers pay out from Fyber's servers, so
		/// nothing is earned and the reward handler is not called.
		/// </summary>
		public void ShowOfferwall(string inCurrencyName, AdStateHandler inOfferwallStateHandler, RewardHanlder inRewardHandler)
		{
			Finish(inOfferwallStateHandler);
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

		private void Finish(AdStateHandler inHandler)
		{
			if (inHandler != null)
			{
				inHandler(this, mIsInitialised ? AdState.AdCloseFinish : AdState.AdFailedToLoad);
			}
		}
	}
}
