/*
 * Holds the ads settings that the ad manager deserializes from ads_data.xml, with AdsData as the
 * root element. Each provider lists app id and key per platform, and the manager sets up a
 * provider only for the entry matching the current platform. Interstitial trigger rules are chosen
 * by acquisition source and limit placement ads. Reward and offerwall settings answer the
 * manager's reward and offerwall queries.
 */
using System.Xml.Serialization;


namespace SelneRa {
    [XmlRoot("AdsData")]
    public class CGAdsData {

        [XmlElement("AdsProviderInfo")]
        public CGAdsProviderInfo[] _AdsProviders;

        /// <summary>
        /// The manager keeps the first rule whose AquisitionSource equals the one stored in
        /// PlayerPrefs; with no match, placement ads report ReachedMaxLimit.
        /// </summary>
        [XmlElement("InterstitialsTriggerRules")]
        public CGInterstitialsTriggerRules[] _InterstitialsTriggerRules;


        [XmlElement("RewardAdsInfo")]
        public CGRewardAdsInfo _RewardAdsInfo;

        [XmlElement("OfferwallSettings")]
        public CGOfferwallSettings _OfferwallSettings;
    }

    public class CGAdsProviderInfo {
        [XmlElement("AdsProvider")]
        public AdsProvider _AdsProvider;

        [XmlElement("AdsProviderData")]
        public CGAdsProviderData[] _Data;
    }

    public class CGAdsProviderData {

        [XmlElement("Platform")]
        public PlatformUtilities.Platform _Platform;

        [XmlElement("AppId")]
        public string _AppId;

        [XmlElement("Key")]
        public string _Key;
    }


    public class CGInterstitialsTriggerRules {

        [XmlElement("AquisitionSource")]
        public CGAcquisitionSources AquisitionSource;

        [XmlElement("Placements")]
        public CGAdsPlacementInfo[] _Placements;

        [XmlElement("MinLevelToShowInterstitials")]
        public int _MinLevelToShowInterstitials;

        [XmlElement("MaxInterstialsPerSession")]
        public int _MaxInterstialsPerSession;

        /// <summary>
        /// Zero turns off both the per-day and per-session caps, since CanShowInterstitals returns
        /// true before checking either.
        /// </summary>
        [XmlElement("MaxInterstialsPerDay")]
        public int _MaxInterstialsPerDay;

        /// <summary>
        /// Interstitials need a session count above this, so with 3 the fourth session is the
        /// first.
        /// </summary>
        [XmlElement("SessionToStartShowing")]
        public int _SessionToStartShowing;

        [XmlElement("InsterstitialStatus")]
        public bool _InsterstitialStatus;
    }

    public class CGAdsPlacementInfo {

        [XmlElement("PlacementType")]
        public AdsPlacementType _Type;

        [XmlElement("PlacementId")]
        public string _Id;

        [XmlElement("Frequency")]
        public int _Frequency;

        /// <summary>
        /// Only the first placement of a type is read; when disabled it gives an empty id and zero
        /// frequency.
        /// </summary>
        [XmlElement("IsEnabled")]
        public bool _IsEnabled;
    }

    public class CGRewardAdsInfo {

        [XmlElement("VideoRewards")]
        public CGVideoRewards[] _Rewards;
    }

    public class CGVideoRewards {

        [XmlElement("RewardType")]
        public VideoRewardTypes _Type;


        /// <summary>
        /// Used when the stored in-app purchase flag is above zero.
        /// </summary>
        [XmlElement("MaxAdsPerDayPaying")]
        public int _MaxAdsPerDayForPaying;

        [XmlElement("MaxAdsPerDayNonPaying")]
        public int _MaxAdsPerDayForNonPaying;

        [XmlElement("RewardAmount")]
        public int _RewardAmount;

        [XmlElement("IsEnabled")]
        public bool _IsEnabled;
    }

    public class CGOfferwallSettings {

        [XmlElement("AdsProvider")]
        public AdsProvider _AdsProvider;

        [XmlElement("OfferwallEnabled")]
        public bool _OfferwallEnabled;

        [XmlElement("PlacementName")]
        public string _PlacementName;
        
    }

}
