namespace SelneRa
{
	/// <summary>
	/// Vungle ads: full-screen videos only (plain, rewarded, interstitial and placement videos); it
	/// has no banners or offerwall. Its network is not part of this build, so once Init has run a
	/// video is always available and a shown one plays to its end at once: the handler gets
	/// AdCloseFinish before the Show call returns.
	/// </summary>
	public class CGVungleAdManager : iAds
	{
		private bool mIsInitialised;

		public void Init(string inAppId, string inKey)
		{
			mIsInitialised = true;
			CGDebug.Log("Vungle initialised with app id " + inAppId, CGDebug.Mask.Ads, CGDebug.Priority.Low);
		}

		public bool IsAdLoaded(AdType inType)
		{
			return IsAdAvailable(inType);
		}

		public bool IsAdAvailable(AdType inType)
		{
			return mIsInitialised && inType != AdType.Banner && inType != AdType.Offerwall;
		}

		public void FetchAds()
		{
		}

		public void ShowBannerAd(object inObject, AdStateHandler inBannerStateHandler)
		{
			Play(AdType.Banner, inBannerStateHandler);
		}

		public void ShowVideoAd(AdStateHandler inVideoAdStateHandler)
		{
			Play(AdType.Video, inVideoAdStateHandler);
		}

		public void ShowInterstitialAd(object inObject, AdStateHandler inInsterstatialStateHandler)
		{
			Play(AdType.Interstitial, inInsterstatialStateHandler);
		}

		public void ShowPlacementAd(string placementId, AdStateHandler inPlacementAdHandler)
		{
			Play(AdType.Interstitial, inPlacementAdHandler);
		}

		/// <summary>
		/// The reward comes through the AdCloseFinish state; Vungle pays no virtual currency, so the
		/// reward handler is not called.
		/// </summary>
		public void ShowRewardVideo(string inCurrencyName, AdStateHandler inRewardAdStateHandler, RewardHanlder inRewardHandler, bool inShowNativeRewardMsg)
		{
			Play(AdType.RewardVideo, inRewardAdStateHandler);
		}

		public void ShowOfferwall(string inCurrencyName, AdStateHandler inOfferwallStateHandler, RewardHanlder inRewardHandler)
		{
			Play(AdType.Offerwall, inOfferwallStateHandler);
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

		private void Play(AdType inType, AdStateHandler inHandler)
		{
			if (inHandler == null)
			{
				return;
			}
			if (!mIsInitialised)
			{
				inHandler(this, AdState.AdFailedToLoad);
			}
			else if (!IsAdAvailable(inType))
			{
				inHandler(this, AdState.NotEnabled);
			}
			else
			{
				inHandler(this, AdState.AdCloseFinish);
			}
		}
	}
}
