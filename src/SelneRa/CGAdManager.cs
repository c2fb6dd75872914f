using System;
using System.Collections.Generic;
using UnityEngine;


namespace SelneRa {
    /// <summary>
    /// Callback for granting a reward; receives the reward type and the amount to credit.
    /// </summary>
    public delegate void RewardHanlder(VideoRewardTypes inRewardType, int inRewardAmount);

    /// <summary>
    /// Static facade over one instance that holds the parsed ads data and one iAds implementation
    /// per provider, keyed by the provider enum name.
    /// </summary>
    public class CGAdManager {


        private bool mIsInitialised;
        /// <summary>
        /// Static so that repeated Init calls subscribe to connectivity changes only once.
        /// </summary>
        private static bool mIsConnectionListenerAdded;
        /// <summary>
        /// Never reset to false, so the ads xml load is requested at most once through Init; the
        /// retry path in OnLoadingAdsData calls ResourceManager directly instead.
        /// </summary>
        private static bool mIsLoading;
        private static bool mHasRetriedLoad;
        private static CGAdManager Instance;

        private CGAdsData mAdsData;
        private CGInterstitialsTriggerRules mInterstitialsTriggerRule;

        public const string AdsCountInSessionKey = "AdsCountInSession";
        public const string AdsCountInDayKey = "AdsCountInDay";
        public const string LastInterstialTimeStampKey = "LastInterstialsTime";

        /// <summary>
        /// Counters compared against the trigger rule limits in CanShowInterstitals; this class
        /// only reads them, so other code has to advance and reset them.
        /// </summary>
        public static int pAdsWatchedInSession;
        public static int pAdsWatchedInDay;

        //Video rewards texts
        public static string pVideoRewardsText = "thanks_for_watching";

        private Dictionary<string, iAds> mAdsManager = new Dictionary<string, iAds>();

        public static bool pIsReady;

        /// <summary>
        /// Not invoked in this class; the offerwall's own reward callback is passed straight
        /// through in ShowOfferwall.
        /// </summary>
        public static RewardHanlder OnRewardingFromOfferwall;


        /// <summary>
        /// Initialisation of Ad mananger
        /// </summary>
        public static void Init() {
            // The instance is created on the first call only and kept by later calls, so the
            // connectivity listener and the load handler stay bound to it.
            if (Instance == null)
                Instance = new CGAdManager();
            if (!mIsConnectionListenerAdded) {
                mIsConnectionListenerAdded = true;
                ConnectivityMonitor.AddListener(Instance.OnConnectivityStatusChanged);
            }
            if (!mIsLoading) {
                mIsLoading = true;
                ResourceManager.Load("ads_data.xml", Instance.OnLoadingAdsData, ResourceManager.ResourceType.Text, null, true, true); // load data init
                CGDebug.Log("Initialising AdManager...", CGDebug.Mask.Ads, CGDebug.Priority.Low);
            }
        }

        /// <summary>
        /// After loading the Ads xml , its provider information and adapters are being created
        /// </summary>
        /// <param name="inEvent"></param>
        /// <param name="inURL"></param>
        /// <param name="inObject"></param>
        /// <param name="inUserdata"></param>
        private void OnLoadingAdsData(ResourceEvent inEvent, string inURL, object inObject, object inUserdata) {
            switch (inEvent) {
                case ResourceEvent.COMPLETE:
                    try {
                        CGDebug.Log("AdsData xml is loaded", CGDebug.Mask.Ads, CGDebug.Priority.Low);
                        mAdsData = Utilities.DeserializeFromXml<CGAdsData>(inObject as string, inURL, true);
                        CGDebug.Log("Initialising AdsProvider", CGDebug.Mask.Ads, CGDebug.Priority.Low);
                        InitializeAdsProvider();
                        // pIsReady means loading has finished, not that providers exist; with no
                        // internet InitializeAdsProvider returns early and the dictionary stays
                        // empty.
                        pIsReady = true;
                    } catch (Exception e) {
                        CGDebug.LogError("Failed to load : " + inURL + "\n" + e.Message, CGDebug.Mask.None, CGDebug.Priority.High);
                        // Retries the load once when parsing or provider setup throws, with a
                        // different last argument from the first load.
                        if (!mHasRetriedLoad) {
                            mHasRetriedLoad = true;
                            ResourceManager.Load("ads_data.xml", Instance.OnLoadingAdsData, ResourceManager.ResourceType.Text, null, true, false); // load data init
                        } else {
                            pIsReady = true;
                        }
                    }
                    break;

                case ResourceEvent.ERROR:
                    CGDebug.LogError("Failed to load the ads data xml" + inURL, CGDebug.Mask.Ads, CGDebug.Priority.High);
                    // Set even on failure so callers waiting on pIsReady do not wait forever;
                    // mAdsData stays null and every query falls back to its default.
                    pIsReady = true;
                    break;

            }
        }

        /// <summary>
        /// Creating a particular ad provider's object 
        /// </summary>
        private void InitializeAdsProvider() {
            // Without internet nothing is set up and mIsInitialised stays false, so the next
            // Online event sets up the providers again.
            if (!ConnectivityMonitor.pIsInternetAvailable)
                return;
            if (mAdsData == null) {
                CGDebug.Log("Couldn't initialise AdManager, ads data xml is missing", CGDebug.Mask.None, CGDebug.Priority.Low);
                return;
            }
            for (int i = 0; i < mAdsData._AdsProviders.Length; i++) {
                // The first entry whose platform matches the current platform wins; providers with
                // no entry for this platform are skipped.
                CGAdsProviderData aProviderInfo = GetAdsProviderData(mAdsData._AdsProviders[i]);//alWays single data
                if (aProviderInfo != null) {
                    iAds anAdsManager = null;
                    switch (mAdsData._AdsProviders[i]._AdsProvider) {
                        case AdsProvider.Fyber:
                            anAdsManager = new CGFyber();
                            break;

                        case AdsProvider.Appodeal:
                            anAdsManager = new CGAppodeal();
                            break;

                        case AdsProvider.Vungle:
                            anAdsManager = new CGVungleAdManager();
                            break;
                        case AdsProvider.Domob:
                            anAdsManager = new CGDomobManager();
                            break;                     
                    }
                    // Reached for a provider value that has no case in the switch above.
                    if (anAdsManager == null) {
                        CGDebug.LogError("Ads implementation file is assigned properly for " + mAdsData._AdsProviders[i]._AdsProvider.ToString(), CGDebug.Mask.None, CGDebug.Priority.High);
                        continue;
                    }
                    CGDebug.Log("Initialising " + mAdsData._AdsProviders[i]._AdsProvider.ToString(), CGDebug.Mask.Ads, CGDebug.Priority.Low);
                    anAdsManager.Init(aProviderInfo._AppId, aProviderInfo._Key);
                    // Init runs before the duplicate check in RegisterManager, so a provider
                    // listed twice is initialised twice but only the first instance is kept.
                    RegisterManager(mAdsData._AdsProviders[i]._AdsProvider, anAdsManager);
                }
            }
            // Rules are chosen only after providers are set up, and only when the internet was
            // available.
            mIsInitialised = true;
            FindInterstitialsTriggerRules();
        }

        /// <summary>
        /// Find the interstitials trigger rule according to the ads aquisition sources 
        /// </summary>
        public static void FindInterstitialsTriggerRules() {
            if (Instance == null || Instance.mAdsData == null )
                return;
            // Unset source reads as 0. If no rule matches, the rule stays null and interstitial
            // placements report ReachedMaxLimit.
            CGAcquisitionSources anAquisitionSource = (CGAcquisitionSources)PlayerPrefs.GetInt("AcquisitionSource", 0);
            for (int i = 0; i < Instance.mAdsData._InterstitialsTriggerRules.Length; i++) {
                if (anAquisitionSource == Instance.mAdsData._InterstitialsTriggerRules[i].AquisitionSource) {
                    Instance.mInterstitialsTriggerRule = Instance.mAdsData._InterstitialsTriggerRules[i];
                    break;
                }
            }
        }

        /// <summary>
        /// Get Ads particular provider's data 
        /// </summary>
        /// <param name="adsProviderInfo"></param>
        /// <returns></returns>
        private CGAdsProviderData GetAdsProviderData(CGAdsProviderInfo adsProviderInfo) {
            PlatformUtilities.Platform anAppPlatform = PlatformUtilities.GetCurrentPlatform();
            foreach (CGAdsProviderData anAdsProviderData in adsProviderInfo._Data) {
                if (anAdsProviderData._Platform == anAppPlatform)
                    return anAdsProviderData;
            }

            return null;
        }

        /// <summary>
        /// Registering a particular ad manager
        /// </summary>
        /// <param name="inKey"></param>
        /// <param name="inAdManager"></param>
        private void RegisterManager(AdsProvider inKey, iAds inAdManager) {
            // Keys are enum names, so every lookup in this class must use AdsProvider.ToString()
            // as well.
            string key = inKey.ToString();
            if (mAdsManager.ContainsKey(key)) {
                CGDebug.LogError("Ad manager is already in the dictionary , Please check the Key :" + inKey, CGDebug.Mask.None, CGDebug.Priority.High);
                return;
            }
            mAdsManager.Add(key, inAdManager);
        }

        /// <summary>
        /// Fetch from the all added ads providers 
        /// </summary>
        public static void FetchAds() {
            if (Instance == null || Instance.mAdsManager == null)
                return;
            foreach (string anManagerKey in Instance.mAdsManager.Keys) {
                if (Instance.mAdsManager[anManagerKey] != null) {
                    Instance.mAdsManager[anManagerKey].FetchAds();
                }
            }
        }

        /// <summary> 
        /// Showing Banner Ads from the parricular provider 
        /// </summary>
        /// <param name="inAdProvider"></param>
        /// <param name="inBannerAdStateHandler"></param>
        /// <param name="inObject"></param>
        public static void ShowBannerAd(AdsProvider inAdProvider, AdStateHandler inBannerAdStateHandler, object inObject = null) {
            string key = "";
            if (CanShow(inAdProvider, out key) == true) {
                Instance.mAdsManager[key].ShowBannerAd(inObject, inBannerAdStateHandler);
            } else {
                if (inBannerAdStateHandler != null)
                    inBannerAdStateHandler(null, AdState.AdFailedToLoad);
            }
        }

        /// <summary>
        /// Showing Interstitial Ads from the Provider
        /// </summary>
        /// <param name="inAdProvider"></param>
        /// <param name="inInterstitialAdStateHandler"></param>
        /// <param name="inObject"></param>
        public static void ShowInterstitialAd(AdsProvider inAdProvider, AdStateHandler inInterstitialAdStateHandler, object inObject = null) {
            string key = string.Empty;
            if (CanShow(inAdProvider, out key) == true) {
                Instance.mAdsManager[key].ShowInterstitialAd(inObject, inInterstitialAdStateHandler);
            } else {
                if (inInterstitialAdStateHandler != null)
                    inInterstitialAdStateHandler(null, AdState.AdFailedToLoad);
            }
        }

        /// <summary>
        /// Showing Video Ads  
        /// </summary>
        /// <param name="inAdProvider"></param>
        /// <param name="inVideoAdStateHandler"></param>
        /// <param name="inObject"></param>
        public static void ShowVideoAd(AdsProvider inAdProvider, AdStateHandler inVideoAdStateHandler, object inObject = null) {
            string key = "";
            if (CanShow(inAdProvider, out key) == true) {
                Instance.mAdsManager[key].ShowVideoAd(inVideoAdStateHandler);
            } else {
                if (inVideoAdStateHandler != null)
                    inVideoAdStateHandler(null, AdState.AdFailedToLoad);
            }
        }

        /// <summary>
        /// Display Ads with particular framwork's placement provider 
        /// </summary>
        /// <param name="inAdProvider"></param>
        /// <param name="inPlacementAdStateHandler"></param>
        /// <param name="inPlacementType"></param>
        public static void ShowPlacementAd(AdsProvider inAdProvider, AdStateHandler inPlacementAdStateHandler, AdsPlacementType inPlacementType) {
            string key = "";
            if (CanShow(inAdProvider, out key) == true) {
                // Interstitial limits are checked only for placement ads; ShowInterstitialAd does
                // not check them.
                if (CanShowInterstitals()) {
                    string inPlacementId = Instance.GetPlacementId(inPlacementType);
                    if(string.IsNullOrEmpty(inPlacementId)) {
                        if (inPlacementAdStateHandler != null)
                            inPlacementAdStateHandler(null, AdState.NotEnabled);
                    } else {
                        Instance.mAdsManager[key].ShowPlacementAd(inPlacementId, inPlacementAdStateHandler);
                    } 
                } else {
                    if (inPlacementAdStateHandler != null)
                        inPlacementAdStateHandler(null, AdState.ReachedMaxLimit);       
                }
            } else {
                if (inPlacementAdStateHandler != null)
                    inPlacementAdStateHandler(null, AdState.AdFailedToLoad);
            }
        }


        /// <summary>
        /// Show Rewards Ads ( Video ) 
        /// </summary>
        /// <param name="inRewardType"></param>
        /// <param name="inAdProvider"></param>
        /// <param name="inRewardAdStateHandler"></param>
        /// <param name="inRewardHandler"></param>
        /// <param name="inShowNativeRewardMsg"></param>
        public static void ShowRewardAd(VideoRewardTypes inRewardType, AdsProvider inAdProvider, AdStateHandler inRewardAdStateHandler, RewardHanlder inRewardHandler = null, bool inShowNativeRewardMsg = false) {
            string key = "";
            // Reward videos never play in the editor; callers get AdFailedToLoad there.
            if (Application.isEditor == false && CanShow(inAdProvider, out key) == true && IsRewardsEnabled(inRewardType)) {
                // An empty currency name is passed on purpose, as the trailing comment says.
                Instance.mAdsManager[key].ShowRewardVideo(string.Empty, inRewardAdStateHandler, inRewardHandler, inShowNativeRewardMsg); //not to use currency  
            } else {
                if (inRewardAdStateHandler != null)
                    inRewardAdStateHandler(null, AdState.AdFailedToLoad);
            }
        }

        /// <summary>
        /// Show offerwall
        /// </summary>
        /// <param name="inCurrencyName"></param>
        /// <param name="inAdProvider"></param>
        /// <param name="inOfferwallStateHandler"></param>
        /// <param name="inRewardHandler"></param>
        public static void ShowOfferwall(string inCurrencyName, AdsProvider inAdProvider, AdStateHandler inOfferwallStateHandler = null, RewardHanlder inRewardHandler = null) {
            string key = "";
            if (CanShow(inAdProvider, out key)) {
                Instance.mAdsManager[key].ShowOfferwall(inCurrencyName, inOfferwallStateHandler, inRewardHandler);
            } else {
                if (inOfferwallStateHandler != null) {
                    inOfferwallStateHandler(null, AdState.AdFailedToLoad);
                }
            }
        }

        /// <summary>
        /// Hide the Shown banner Ads
        /// </summary>
        /// <param name="inAdProvider"></param>
        public static void HideBannedAd(AdsProvider inAdProvider) {
            string key = inAdProvider.ToString();
            if (Instance != null  && Instance.mAdsManager.ContainsKey(key)) {
                Instance.mAdsManager[key].HideBannerAd();
            }
        }

       

        /// <summary>
        ///Destroying the banner Ads
        /// </summary>
        /// <param name="inAdProvider"></param>
        public static void DestroyBannerAd(AdsProvider inAdProvider) {
            string key = inAdProvider.ToString();
            if (Instance != null && Instance.mAdsManager.ContainsKey(key)) {
                Instance.mAdsManager[key].DestroyBanner();
            }
        }

        /// <summary>
        ///Destroying the Interstatial Ad
        /// </summary>
        /// <param name="inAdProvider"></param>
        public static void DestroyInterstatialAd(AdsProvider inAdProvider) {
            string key = inAdProvider.ToString();
            if (Instance != null && Instance.mAdsManager.ContainsKey(key)) {
                Instance.mAdsManager[key].DestroyInterstitial();
            }
        }

        /// <summary>
        /// Is the particular type of ad is loaded 
        /// </summary>
        /// <param name="inAdProvider"></param>
        /// <param name="inType"></param>
        /// <returns></returns>
        public static bool IsAdLoaded(AdsProvider inAdProvider, AdType inType) {
            string key = inAdProvider.ToString();
            if (Instance != null && Instance.mAdsManager.ContainsKey(key)) {
                return Instance.mAdsManager[key].IsAdLoaded(inType);
            }
            return false;
        }


        /// <summary>
        /// Returns the ads data 
        /// </summary>
        /// <returns></returns>
        public static CGAdsData GetAdsData() {
            if (Instance == null) {
                Debug.Log("Ads manager instance is not found ");
                return null;
            }
            return Instance.mAdsData;
        }

        /// <summary>
        /// Retrun the Ads provider key for the offerwall
        /// </summary>
        /// <returns></returns>
        public static AdsProvider GetOfferwallProvider() {
            if (Instance != null && Instance.mAdsData != null && Instance.mAdsData._OfferwallSettings != null && Instance.mAdsData._OfferwallSettings._OfferwallEnabled) {
                return Instance.mAdsData._OfferwallSettings._AdsProvider;
            }
            // Falls back to Fyber when the offerwall is off or settings are missing, so the result
            // alone does not tell whether the offerwall is enabled.
            return AdsProvider.Fyber;
        }


        /// <summary>
        /// Returns is offwerwall is enabled or not 
        /// </summary>
        /// <param name="placement"></param>
        /// <returns></returns>
        public static bool IsOfferwallEnabled(string placement) {
            if (Instance != null && Instance.mAdsData != null && Instance.mAdsData._OfferwallSettings != null &&
                Instance.mAdsData._OfferwallSettings._PlacementName == placement) {
                return Instance.mAdsData._OfferwallSettings._OfferwallEnabled;
            }
            return false;
        }

        /// <summary>
        /// returns the key ia ads manage is available or not 
        /// </summary>
        /// <param name="inAdProviderKey"></param>
        /// <returns></returns>
        private static bool CanShow(AdsProvider inAdProviderKey, out string key) {
            // Key is empty whenever false is returned; callers use it only on success.
            key = string.Empty;
            if (ConnectivityMonitor.pIsInternetAvailable) {
                if (Instance == null) {
                    Debug.Log("Ads manager instance is not found ");
                    return false;
                }
                key = inAdProviderKey.ToString();
                if (Instance.mAdsManager.ContainsKey(key)) {
                    return true;
                } else {
                    Debug.Log(inAdProviderKey + "Ad provider is not added, please check the key");
                }
            } else {
                Debug.Log("No internet connection");
            }
            return false;
        }


        /// <summary>
        /// Can show the interstitals Ad 
        /// </summary>
        /// <returns></returns>
        private static bool CanShowInterstitals() {
            if (Instance.mInterstitialsTriggerRule == null || Instance.mInterstitialsTriggerRule._InsterstitialStatus == false)
                return false;
            // Session count must be strictly above the threshold. Example: a threshold of 3 first
            // allows interstitials in session 4.
            if( UserData.pInstance != null &&  UserData.pInstance.SessionCount <= Instance.mInterstitialsTriggerRule._SessionToStartShowing)
                return false;
            // A per-day limit of 0 means no limit and also skips the per-session check.
            if (Instance.mInterstitialsTriggerRule._MaxInterstialsPerDay == 0)
                return true;
            // With a daily limit set, a per-session limit of 0 blocks every interstitial.
            if (pAdsWatchedInSession >= Instance.mInterstitialsTriggerRule._MaxInterstialsPerSession || pAdsWatchedInDay >= Instance.mInterstitialsTriggerRule._MaxInterstialsPerDay)
                return false;
            return true;
        }

        /// <summary>
        /// After the internet connectivity status changed , this method is called 
        /// </summary>
        /// <param name="status"></param>
        private void OnConnectivityStatusChanged(ConnectivityMonitor.Status status) {
            // It retries only while the instance never finished setting up providers; with the
            // data already loaded, only the providers are set up again.
            if (status == ConnectivityMonitor.Status.Online && mIsInitialised == false) {
                if (mAdsData != null)
                    InitializeAdsProvider();
                else
                    Init();
            }
        }

        /// <summary>
        /// Return the placement id according to the placemnt type 
        /// </summary>
        /// <param name="inPlacementType"></param>
        /// <returns></returns>
        private string GetPlacementId(AdsPlacementType inPlacementType) {
            if (mInterstitialsTriggerRule == null || mInterstitialsTriggerRule._Placements.Length <= 0)
                return string.Empty;
            foreach (CGAdsPlacementInfo aPlacement in mInterstitialsTriggerRule._Placements) {
                // The first placement of the given type decides; a disabled first match is not
                // overridden by later ones.
                if (aPlacement._Type == inPlacementType) {
                    if (aPlacement._IsEnabled) {
                        return aPlacement._Id;
                    } else {
                        return string.Empty;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Return Max  ads per day for a paticular reward
        /// </summary>
        /// <param name="inRewardtype"></param>
        /// <returns></returns>
        public static int GetMaxRewardsAdsPerDay(VideoRewardTypes inRewardtype) {
            // Methods from here on dereference Instance without a null check, so they must only be
            // called after Init.
            if (Instance.mAdsData == null || Instance.mAdsData._RewardAdsInfo == null)
                return 0;
            for (int i = 0; i < Instance.mAdsData._RewardAdsInfo._Rewards.Length; i++) {
                if (Instance.mAdsData._RewardAdsInfo._Rewards[i]._Type == inRewardtype) {
                    // Any positive purchase flag selects the paying limit.
                    int anIsPaying = UserData.GetInt(UiPurchase.InAppPurchasedKey, 0);
                    if (anIsPaying > 0) {
                        return Instance.mAdsData._RewardAdsInfo._Rewards[i]._MaxAdsPerDayForPaying;
                    } else {
                        return Instance.mAdsData._RewardAdsInfo._Rewards[i]._MaxAdsPerDayForNonPaying;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the particluar reward type amount 
        /// </summary>
        /// <param name="inRewardType"></param>
        /// <returns></returns>
        public static int GetRewardValueForType(VideoRewardTypes inRewardType) {
            if (Instance.mAdsData == null || Instance.mAdsData._RewardAdsInfo == null)
                return 0;
            for (int i = 0; i < Instance.mAdsData._RewardAdsInfo._Rewards.Length; i++) {
                if (Instance.mAdsData._RewardAdsInfo._Rewards[i]._Type == inRewardType) {
                    return Instance.mAdsData._RewardAdsInfo._Rewards[i]._RewardAmount;
                }
            }
            return 0;
        }


        /// <summary>
        /// Returns the maximum interstitals ad per session 
        /// </summary>
        /// <returns></returns>
        public static int GetMaxInterstialsAdPerSession() {
            if (Instance.mInterstitialsTriggerRule == null)
                return 0;
            return Instance.mInterstitialsTriggerRule._MaxInterstialsPerSession;
        }
        /// <summary>
        /// Return the maximum interstitials per day
        /// </summary>
        /// <returns></returns>
        public static int GetMaxInterstialsAdPerDay() {
            if (Instance.mInterstitialsTriggerRule == null)
                return 0;
            return Instance.mInterstitialsTriggerRule._MaxInterstialsPerDay;
        }

        /// <summary>
        /// Returns if reward is available or not 
        /// </summary>
        /// <param name="inRewardType"></param>
        /// <returns></returns>
        public static bool IsRewardsEnabled(VideoRewardTypes inRewardType) {
            if (Instance.mAdsData == null || Instance.mAdsData._RewardAdsInfo == null)
                return false;
            for (int i = 0; i < Instance.mAdsData._RewardAdsInfo._Rewards.Length; i++) {
                if (Instance.mAdsData._RewardAdsInfo._Rewards[i]._Type == inRewardType) {
                    return Instance.mAdsData._RewardAdsInfo._Rewards[i]._IsEnabled;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the ads frequency details for Ads info
        /// </summary>
        /// <param name="inPlacement"></param>
        /// <returns></returns>
        public static int GetInterstitialsFrequency(AdsPlacementType inPlacement) {
            if (Instance.mInterstitialsTriggerRule == null || Instance.mInterstitialsTriggerRule._Placements.Length <= 0)
                return 0;
            foreach (CGAdsPlacementInfo aPlacement in Instance.mInterstitialsTriggerRule._Placements) {
                if (aPlacement._Type == inPlacement) {
                    if (aPlacement._IsEnabled) {
                        return aPlacement._Frequency;
                    } else {
                        return 0;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// GET MINIMUM LEVEL TO SHOW INTERSTITIALS
        /// </summary>
        /// <returns></returns>
        public static int GetMinLevelToShowInterstitials() {
            // Returns -1 when no rule is set or it has no placements, even if the rule sets a
            // minimum level.
            if (Instance.mInterstitialsTriggerRule == null || Instance.mInterstitialsTriggerRule._Placements.Length <= 0)
                return -1;
            return Instance.mInterstitialsTriggerRule._MinLevelToShowInterstitials;
        }


        /// <summary>
        /// TO CHECK IF ADS IS AVAILABLE
        /// </summary>
        /// <returns></returns>
        public static bool IsAdsAvailable(AdsProvider inAdsProvider, AdType inType) {
            if (Instance == null || Instance.mAdsManager == null)
                return false;
            foreach (string anAdsProvider in Instance.mAdsManager.Keys) {
                if (anAdsProvider == inAdsProvider.ToString()) {
                    return Instance.mAdsManager[anAdsProvider].IsAdAvailable(inType);
                }
            }
            return false;
        }
    }

}
