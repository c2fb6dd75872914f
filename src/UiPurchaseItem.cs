/*
 * One store item widget: SetupItem fills it from a market item, and OnClickingBuy acts on it
 * according to the spending currency. Real-money items pass the item back to the callback supplied
 * by the owner. Gift items open the gifts UI. Ad items play a reward ad or show the offerwall. Any
 * other spending type opens a confirmation popup or the mini store. Completed reward ads show a
 * reward popup, and its collect action grants the currency or energy.
 */
using UnityEngine;
using SelneRa;
using static PlayerIOManager;
using System.Collections.Generic;

public class UiPurchaseItem : MonoBehaviour
{
    /// <summary>
    /// Maps a spending currency type to the sprite name shown beside the price.
    /// </summary>
    [System.Serializable]
    public class CurrencyItemReference
    {
        public StorePurchaseCurrencyType _Type;
        public string _IconName;
    }

    public UITexture _IconTexture;
    public UILabel _Price;
    public UILabel _Value;
    public UILabel _Name;
    public GameObject _ExtraOffer;
    public UILabel _OfferValue;
    public Anim3D _IconAnim;
    public CurrencyItemReference[] _ItemReference;   
    public PurchasePopUp _PurchasePopUp;
    public UISprite _BuyCurrency;
    public UITable _Table;
    public UIWidget[] _FreeItemsHighlighter;
    public Color _FreeItemColor = Color.green;
    private CGMarkeItem mPurchaseInfo;
    private bool mResetTable;

    public event System.Action<CGMarkeItem> OnClickCallback;

    /// <summary>
    /// A price of 0 makes the item free. It then shows the "free" label, a highlight colour and no
    /// reward value. Real-money items prefer the store's localized price string. The icon loads
    /// asynchronously and is applied in OnIconLoaded.
    /// </summary>
    public void SetupItem(CGMarkeItem inPurchaseInfo, System.Action<CGMarkeItem> inClickCallback)
    {
        mPurchaseInfo = inPurchaseInfo;
        bool isFreeItem = inPurchaseInfo._Price == 0;
        if (inPurchaseInfo._SpendingCurrencyType == StorePurchaseCurrencyType.MarketCash)
        {
            string couponId = string.Empty;
            UnityEngine.Purchasing.Product price = CGPurchaseManager.GetItemsMetadata(inPurchaseInfo._ProductId);
            if (price != null)
            {
                couponId = price.metadata.localizedPriceString;
            }
            _BuyCurrency.gameObject.SetActive(false);
            // Without store metadata, the label falls back to "$" followed by the configured
            // price.
            _Price.text = !string.IsNullOrEmpty(couponId) ? couponId : "$" + inPurchaseInfo._Price;
        }
        else
        {
            _BuyCurrency.gameObject.SetActive(!isFreeItem);
            if(isFreeItem)
            {
                _Price.text = Localization.Get("free");
                for (int i = 0; i < _FreeItemsHighlighter.Length; i++)
                {
                    _FreeItemsHighlighter[i].color = _FreeItemColor;
                }
            }
            else
            {
                // Uses the first reference whose type matches. If none matches, the sprite name is
                // left unchanged.
                foreach (CurrencyItemReference currencyIcon in _ItemReference)
                {
                    if (currencyIcon._Type == inPurchaseInfo._SpendingCurrencyType)
                    {
                        _BuyCurrency.spriteName = currencyIcon._IconName;
                        break;
                    }
                }

                _Price.text = (inPurchaseInfo._Price).ToString();
            }
        }

        // The badge appears for an extra offer or a popular item. It shows "+N%" (for example
        // "+25%" when _ExtraOffer is 25) or, for a popular item with no offer, the localized
        // "hot".
        _ExtraOffer.SetActive((inPurchaseInfo._ExtraOffer > 0 || inPurchaseInfo._Popular));
        if (inPurchaseInfo._ExtraOffer > 0)
        {
            _OfferValue.text = "+" + inPurchaseInfo._ExtraOffer + "%";
        }
        else
        {
            _OfferValue.text = Localization.Get("hot");
        }
       
       _Value.gameObject.SetActive(!isFreeItem);
       _Value.text = Utilities.GetNumInUSFormat(inPurchaseInfo._RewardCount);
       _Name.text = Localization.Get(inPurchaseInfo._Name).ToUpper();
       // The name row is hidden when the localized name comes out empty.
       _Name.gameObject.SetActive(!string.IsNullOrEmpty(_Name.text));
       _Table.Reposition();
       Color temp = Color.white;
       mResetTable = true;
       _Value.color = temp;

       if (inPurchaseInfo._ExtraOffer > 0)
       {
           _IconAnim.PlayDefaultAnim();
       }

       ResourceManager.Load(inPurchaseInfo._IconPath, OnIconLoaded, ResourceManager.ResourceType.Object);

       // Plain assignment replaces any handler added earlier, so only the latest callback runs.
       OnClickCallback = inClickCallback;
    }

    /// <summary>
    /// Hands the item and its already-loaded icon texture to the confirmation popup. Nothing
    /// happens if no popup is assigned.
    /// </summary>
    private void SetupPopUp()
    {
        if (_PurchasePopUp != null)
        {
            _PurchasePopUp._MarketItem = mPurchaseInfo;
            _PurchasePopUp._IconTexture.mainTexture = _IconTexture.mainTexture;
            _PurchasePopUp.Show();
        }
    }

    private void OnIconLoaded(ResourceEvent inEvent, string inUrl, System.Object inObject, System.Object inData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            _IconTexture.mainTexture = inObject as Texture;
        }
        else if (inEvent == ResourceEvent.ERROR_FAILED_TO_LOAD)
        {
            CGDebug.LogError("Failed to apply the store icon" + inUrl);
        }
    }

    /// <summary>
    /// Chooses the action from the spending currency. Real money needs connectivity and goes to the
    /// owner's callback. Gift opens the gifts UI. Ads depend on the rewarded type. Anything else
    /// compares the hard-currency balance with the price.
    /// </summary>
    public void OnClickingBuy()
    {
        if (mPurchaseInfo._SpendingCurrencyType == StorePurchaseCurrencyType.MarketCash)
        {
            if (!ConnectivityMonitor.pIsInternetAvailable)
            {
                GuiManager.ShowNoInternetPopUp();
                return;
            }
            if (OnClickCallback != null)
            {
                OnClickCallback(mPurchaseInfo);
            }
        }
        else if (mPurchaseInfo._SpendingCurrencyType == StorePurchaseCurrencyType.Gift)
        {
            GiftsPanel.ShowUI("ENERGY");
        }
        else if (mPurchaseInfo._SpendingCurrencyType == StorePurchaseCurrencyType.Ads)
        {
            if (mPurchaseInfo._RewardingCurrencyType == StorePurchaseCurrencyType.Energy)
            {
                EnergyManager energyManager = EnergyManager.GetInstance();
                // An energy ad plays only if the energy manager allows ads and the ad limit has
                // not been reached. Otherwise the message is "energy full" when energy is
                // unlimited or full, and "limit reached" in every other case.
                if (energyManager.CanShowVideoAd() && !energyManager.HasAdsLimitReached())
                {
                    RenbevikAdManager.ShowRewardAds(VideoRewardTypes.Energy, VideoAdStateHandler, "UiShop");
                }
                else if (energyManager.pIsUnlimitedEnergyOn || energyManager.pHasFullEnergy)
                {
                    GuiManager.Instance.popupPanel.ShowPanel("energy_full");
                }
                else
                {
                    GuiManager.Instance.popupPanel.ShowPanel(string.Format(Localization.Get("video_limit_reached"),
                                 Localization.Get(mPurchaseInfo._RewardingCurrencyType.ToString().ToLower()).ToLower()));
                }
            }
            else if (mPurchaseInfo._RewardingCurrencyType == StorePurchaseCurrencyType.SoftCurrency)
            {
                VideoRewardTypes type = VideoRewardTypes.Coins;
                RenbevikAdManager.ShowRewardAds(type, VideoAdStateHandler, "UiShop");
            }
            else if (mPurchaseInfo._RewardingCurrencyType == StorePurchaseCurrencyType.HardCurrency)
            {
                // Hard currency uses the offerwall when it is enabled for the store location, and
                // a cash reward ad otherwise.
                if (CGAdManager.IsOfferwallEnabled("store"))
                {
                    CGAdManager.ShowOfferwall(string.Empty, AdsProvider.Fyber);
                }
                else
                {
                    VideoRewardTypes type = VideoRewardTypes.Cash;
                    RenbevikAdManager.ShowRewardAds(type, VideoAdStateHandler, "UiShop");
                }
            }
        }
        else
        {
            // The balance checked is always HardCurrency. Enough opens the confirmation popup; too
            // little opens the mini store.
            if (UserData.pInstance.HardCurrency >= mPurchaseInfo._Price)
            {
                SetupPopUp();
            }
            else
            {
                UiMiniStore.ShowUi();
            }
        }
    }

    protected void HandleOnConfirmation()
    {
    }

    /// <summary>
    /// Maps HardCurrency to Cash and SoftCurrency to Coins. Every other type becomes Energy.
    /// </summary>
    private VideoRewardTypes GetVideoRewardingType(StorePurchaseCurrencyType type)
    {
        VideoRewardTypes videoRewardingType = VideoRewardTypes.Cash;
        if (type == StorePurchaseCurrencyType.HardCurrency)
        {
            videoRewardingType = VideoRewardTypes.Cash;
        }
        else if (type == StorePurchaseCurrencyType.SoftCurrency)
        {
            videoRewardingType = VideoRewardTypes.Coins;
        }
        else
        {
            videoRewardingType = VideoRewardTypes.Energy;
        }
        return videoRewardingType;
    }

    /// <summary>
    /// When the ad closes, shows the reward popup with the value the ad manager gives for this
    /// reward type, and OnCollectRewards runs on collect. At the limit, a message appears only for
    /// soft or hard currency. Any other state is just logged.
    /// </summary>
    private void VideoAdStateHandler(System.Object inSender, AdState inState)
    {
        if (inState == AdState.AdCloseFinish)
        {
            VideoRewardTypes type = GetVideoRewardingType(mPurchaseInfo._RewardingCurrencyType);
            int rewardValue = CGAdManager.GetRewardValueForType(type);
            GuiManager.Instance._VideoRewardPopupPanel.ShowRewardPopup(type, rewardValue, Localization.Get(CGAdManager.pVideoRewardsText), OnCollectRewards);
        }
        else if (inState == AdState.ReachedMaxLimit)
        {
            if (mPurchaseInfo._RewardingCurrencyType == StorePurchaseCurrencyType.SoftCurrency || mPurchaseInfo._RewardingCurrencyType == StorePurchaseCurrencyType.HardCurrency)
            {
                GuiManager.Instance.popupPanel.ShowPanel(string.Format(Localization.Get("video_limit_reached"),
                                 Localization.Get(mPurchaseInfo._RewardingCurrencyType.ToString().ToLower()).ToLower()));
            }
        }
        else
        {
            CGDebug.Log("Failed to load the video ad");
        }
    }

    void Update()
    {
        if (mResetTable)
        {
            mResetTable = false;
        }
    }

    /// <summary>
    /// Sends the free-cash analytics event with the video_ad location and the amount earned.
    /// </summary>
    public void RecordEvent(int inCash)
    {
        Dictionary<string, object> eventParam = new Dictionary<string, object>();
        eventParam = new Dictionary<string, object>();
        eventParam.Add("location", "video_ad");
        eventParam.Add("amount", inCash);
        CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._FreeCashEarnedEvent, eventParam);
    }

    /// <summary>
    /// Recomputes the reward value and grants it by rewarded type. Soft currency is also recorded
    /// as an analytics event. Energy goes through the energy manager, and no save is made here.
    /// </summary>
    void OnCollectRewards()
    {
        VideoRewardTypes type = GetVideoRewardingType(mPurchaseInfo._RewardingCurrencyType);
        int rewardValue = CGAdManager.GetRewardValueForType(type);
        if (mPurchaseInfo._RewardingCurrencyType == StorePurchaseCurrencyType.SoftCurrency)
        {
            PlayerIOManager.UserData.AddCurrency(CurrencyType.SoftCurrency, rewardValue);
            RecordEvent(rewardValue);
            UserData.Save();
        }
        else if (mPurchaseInfo._RewardingCurrencyType == StorePurchaseCurrencyType.HardCurrency)
        {
            PlayerIOManager.UserData.AddCurrency(CurrencyType.HardCurrency, rewardValue);
            UserData.Save();
        }
        else if (mPurchaseInfo._RewardingCurrencyType == StorePurchaseCurrencyType.Energy)
        {
            EnergyManager energyManager = EnergyManager.GetInstance();
            energyManager.AddEnergyViaAd(rewardValue);
        }
    }
}
