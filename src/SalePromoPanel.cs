/*
 * Shows the currently selected sale pack and runs its purchase. ShowSalePromoPanel loads the
 * prefab, OnSalePromoLoaded instantiates and shows it, and Start fills the labels and reward slots
 * from SalePromoManager.pSalePromoItem. For store packs, Start also subscribes to
 * CGPurchaseManager events, and OnClose removes them again. AppStore packs are bought through the
 * store and InGame packs with hard currency; in both cases RewardSale grants the rewards before
 * SalePromoManager.SalePromoPurchased records the sale. The static pIsShowing flag is raised on
 * show and lowered, together with raising OnSalePromoClosed, when the hide tween finishes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SelneRa;
using SelneRa.Promotion.Sale;
using SelneRa.SoccerHeroes.UI.Bag;

/// <summary>
/// Sale promo panel.
/// Panel to show every sale item deals
/// </summary>
public class SalePromoPanel : GuiPanel
{
    #region Variables

    private const string PRIMARY_PREFAB_PATH = "salepromo.unity3d/Panel - SalePromo";
    private const string PRIMARY_PREFAB_NAME = "Panel - SalePromo";
    /// <summary>
    /// This must match the format in SalePromoManager, which parses the same end time for its own
    /// countdown.
    /// </summary>
    private const string DATETIME_FORMAT = "MM/dd/yyyy hh:mm tt";

    public UIButton _BuyButton = null;
	public UILabel _Title = null;
	public UILabel _Timer = null;
    public UILabel _Discount = null;
    public UILabel _OriginalPrice = null;
    public UILabel _OriginalValue = null;
    public UILabel _DiscountedPrice = null;
	public GameObject _LoadingGearTemplate = null;

	public GameObject _GoldBar = null;
    public SalePromoItem _Template = null;
	public UITable _Table = null;

    public GameObject _1ItemSet = null;
    public GameObject _2ItemSet = null;
    public GameObject _3ItemSet = null;
    
	private long mTimeRemaining = 0;
    private float mElapsedTime = 0;

    private string mOfferEendsText = string.Empty;

    #endregion

    #region Events

    /// <summary>
    /// The event is static, so subscribers outlive any one panel. It is raised from OnHideUI after
    /// the hide tween.
    /// </summary>
    public static event Action OnSalePromoClosed = null;

	#endregion

    #region Monobehaviour functions

    protected override void Awake()
    {
        base.Awake();
        // The localized prefix is cached once with a trailing space and placed before every timer
        // string.
        mOfferEendsText = Localization.Get("offer_ends_in") + " ";
    }

    public void Start()
    {	
		// The panel is made exclusive, so ShowSalePromoPanel refuses to open another panel until
		// OnHideUI removes it.
		CGUI.SetExclusive(this);
		
        if(_BackButton)
            UIEventListener.Get(_BackButton.gameObject).onClickBegin += (go) => OnClose();

        if(_BuyButton)
            UIEventListener.Get(_BuyButton.gameObject).onClickBegin += (go) => OnBuyItem();

        // OnHideUI unsubscribes itself, so this handler runs once per panel.
        OnTweenOutComplete += OnHideUI;

        if (SalePromoManager.pSalePromoItem != null)
        {
            SetupItem(SalePromoManager.pSalePromoItem);
            // Purchase events are only needed for store packs; InGame purchases finish inside
            // OnInGamePurchaseStarted.
            if (SalePromoManager.pSalePromoItem._PurchaseType == SalePromoItemData.PurchaseType.AppStore)
            {
                CGPurchaseManager.OnItemPurchaseStarted += HandleOnItemPurchaseStarted;
                CGPurchaseManager.OnItemPurchased += OnItemPurchased;
                CGPurchaseManager.OnItemPurchaseCancel += OnItemPurchaseCancel;
                CGPurchaseManager.OnUnexpectedError += OnPurchaseFailed;
            }
        }      
    }

    private void OnItemPurchaseCancel(UnityEngine.Purchasing.Product obj)
    {
        // A cancel shows the same failure popup as an unexpected error; the argument passed is
        // ignored.
        OnPurchaseFailed(0);
    }

    private void OnPurchaseFailed(int obj)
    {
        PopupData data = new PopupData();
        data.title = "purchase_failed";
        data.message = "unexpected_error";
        data.showOk = true;
        Singleton<GuiManager>.Instance.popupPanel.ShowPanel(data, true);
    }

    private void HandleOnItemPurchaseStarted(UnityEngine.Purchasing.Product obj)
    {
        // Without internet, the popup keeps the connecting text set in OnBuyItem.
        if (ConnectivityMonitor.pIsInternetAvailable)
        {
            Singleton<GuiManager>.Instance.popupPanel.lblInfo.text = Localization.Get("purchase_inprogress");
        }
    }


    /// <summary>
    /// Called when tween out is finished.
    /// </summary>
    void OnHideUI()
    {
        OnTweenOutComplete -= OnHideUI;
	
        // Exclusivity is released only after the tween, not in OnClose, so other panels stay out
        // until this one has left the screen.
        CGUI.RemoveExclusive(this);
		
        // Flag turn off
        pIsShowing = false;

        if (OnSalePromoClosed != null)
        {
            OnSalePromoClosed();
        }
    }

    /// <summary>
    /// On close, hide the UI.
    /// </summary>
    void OnClose()
    {
        // This also runs for InGame packs, which never subscribed; removing a handler that was
        // never added does nothing.
        CGPurchaseManager.OnItemPurchaseStarted -= HandleOnItemPurchaseStarted;
        CGPurchaseManager.OnItemPurchased -= OnItemPurchased;
        CGPurchaseManager.OnItemPurchaseCancel -= OnItemPurchaseCancel;
        CGPurchaseManager.OnUnexpectedError -= OnPurchaseFailed;
        Hide(true);
    }

    #endregion


    #region helper functions

    /// <summary>
    /// Setups the item and start the timer and calls UI distribution function.
    /// </summary>
    /// <param name="salePromoItem">Sale promo item.</param>
    private void SetupItem(SalePromoItemData salePromoItem)
    {
        try
        {
            if (salePromoItem != null)
            {
                // Get tiem remaining
                DateTime endTime = DateTime.ParseExact(salePromoItem._EndTime.Trim(), DATETIME_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
                // Whole seconds until the end time, clamped so that an expired pack shows a zero
                // timer and Update never counts it down.
                mTimeRemaining = (long) (endTime - ServerTime.pCurrentTime).TotalSeconds;

                // Just for sanity
                if (mTimeRemaining < 0)
                    mTimeRemaining = 0;

                _Timer.text = mOfferEendsText + TimeUtilities.GetTimerString(mTimeRemaining);
                _Title.text = salePromoItem.GetTitle();

                // Get pricing depending on Appstore or InGame type
                string price = string.Empty;

                _OriginalPrice.text = Localization.Get("original_value");

                // If App store type
                if (salePromoItem._PurchaseType == SalePromoItemData.PurchaseType.AppStore)
                {
                    _GoldBar.SetActive(false);

                    // The original value comes from the undiscounted store product and the
                    // discounted price from the sale product. Each falls back to "$" plus _Price
                    // when no localized string has been found; for example, a _Price of 4.99 shows
                    // "$4.99".
                    UnityEngine.Purchasing.Product productMetadata = CGPurchaseManager.GetItemsMetadata(salePromoItem._ProductIdOriginal);
                    if (productMetadata != null)
                    {
                        price = productMetadata.metadata.localizedPriceString;
                    }
                    Debug.Log("Original Item Price : " + price);
                    _OriginalValue.text = string.IsNullOrEmpty(price) ? "$" + salePromoItem._Price : price; 
                    productMetadata = CGPurchaseManager.GetItemsMetadata(salePromoItem._ProductId);
                    if (productMetadata != null)
                    {
                        price = productMetadata.metadata.localizedPriceString;
                    }
                    _DiscountedPrice.text = string.IsNullOrEmpty(price) ? "$" + salePromoItem._Price : price;
                }
                else if (salePromoItem._PurchaseType == SalePromoItemData.PurchaseType.InGame)
                {
                    // InGame packs show the gold bar and plain numbers, so an _OriginalPrice of
                    // 250 shows "250". The discount label below appends a percent sign, so 40
                    // becomes "40%".
                    _GoldBar.SetActive(true);
                    _OriginalValue.text = salePromoItem._OriginalPrice.ToString();
                    _DiscountedPrice.text = salePromoItem._SalePrice.ToString();
                }
                Debug.Log("Discounted Item Price : " + price);

                // Discount
                _Discount.text = salePromoItem._Discount + "%";

                // Rewards
                if (salePromoItem.PromoRewards != null)
                {
                    // The layout is chosen by reward count: 2 uses _2ItemSet, 3 uses _3ItemSet,
                    // and any other count, including 0 or 4, uses _1ItemSet.
                    GameObject set = _1ItemSet;

                    if (salePromoItem.PromoRewards.Length == 2)
                    {
                        set = _2ItemSet;
                    }
                    else if (salePromoItem.PromoRewards.Length == 3)
                    {
                        set = _3ItemSet;
                    }

                    // The set is activated before the lookup below because GetComponentsInChildren
                    // without arguments returns only components on active objects.
                    set.SetActive(true);

                    for (int i = 0; i < salePromoItem.PromoRewards.Length; i++)
                    {
                        SalePromoRewards promoReward = salePromoItem.PromoRewards[i];
                        if (promoReward != null)
                        {
                            SaleItemMappings[] mappingHolder = set.GetComponentsInChildren<SaleItemMappings>();
                            if (mappingHolder != null)
                            {
                                // Reward i goes to the slot whose _Index equals i, and that slot
                                // supplies the object prepared for the reward's type. If no object
                                // matches the type, nothing is activated for that reward.
                                SaleItemMappings mapping = Array.Find(mappingHolder, e => e._Index == i);

                                GameObject promoObjTemplate = mapping.GetObjectByRewardType(promoReward.RewardType);

                                if (promoObjTemplate != null)
                                {
                                    promoObjTemplate.gameObject.SetActive(true);

                                    SalePromoItem item = promoObjTemplate.GetComponent<SalePromoItem>();

                                    // Only the last reward hides its plus sign: with three
                                    // rewards, slots 0 and 1 keep it and slot 2 drops it. The
                                    // loading gear template is copied under each icon.
                                    item.Init(promoReward, i == salePromoItem.PromoRewards.Length - 1, _LoadingGearTemplate);
                                }
                            }
                        }
                    }

                    // Invoke calls the table's Reposition method by name after 0.1 s, so the
                    // layout runs after the slots activated above.
                    _Table.Invoke("Reposition", 0.1f);
                }

                UiLoadingCursor.Show(false);
            }
            else
            {
                UiLoadingCursor.Show(false);
                CGDebug.LogError("CGMarkeItem is null");
            }
        }
        catch (System.Exception e)
        {
            // Any exception, such as an end time in the wrong layout, hides the cursor and shows a
            // failure popup whose callback is HideAndAnimate.
            CGDebug.LogError("PromoSalePanel::SetupItem-> " + e.Message);
            UiLoadingCursor.Show(false);
            Singleton<GuiManager>.Instance.popupPanel.ShowPanel(Localization.Get("webservice_failed"), HideAndAnimate, false);
        }
    }

    /// <summary>
    /// Grants the current pack's rewards, so it must run before SalePromoManager.SalePromoPurchased
    /// clears pSalePromoItem. Currency and energy are applied at once, bags are collected and shown
    /// together in one ShowBags call at the end, and reward types not listed here are skipped.
    /// </summary>
    private void RewardSale()
    {
        List<QueueOfBags> listOfUniqueBags = null;
        for (int i = 0; i < SalePromoManager.pSalePromoItem.PromoRewards.Length; i++)
        {
            SalePromoRewards eachRewards = SalePromoManager.pSalePromoItem.PromoRewards[i];
            if (eachRewards != null)
            {
                if (eachRewards.RewardType == SalePromoItemData.SaleRewardType.SoftCurrency)
                {
                    PlayerIOManager.UserData.AddSoftCurrency(eachRewards.Count);
                }
                else if (eachRewards.RewardType == SalePromoItemData.SaleRewardType.HardCurrency)
                {
                    PlayerIOManager.UserData.AddHardCurrency(eachRewards.Count);
                }
                else if (eachRewards.RewardType == SalePromoItemData.SaleRewardType.Energy)
                {
                    if (EnergyManager.GetInstance() != null)
                    {
                        // Count is multiplied by 60 before being passed on: a Count of 2 passes
                        // 120.
                        EnergyManager.GetInstance().SetUnlimitedEnergyStatus(true, eachRewards.Count * 60f);
                    }
                }
                else if (eachRewards.RewardType == SalePromoItemData.SaleRewardType.Bag)
                {
                    if (listOfUniqueBags == null)
                    {
                        listOfUniqueBags = new List<QueueOfBags>();
                    }

                    // Adds one bag per unit of Count, all with the same rarity.
                    for (int j = 0; j < eachRewards.Count; j++)
                    {
                        string rarityType = "Common";
                        // The first matching substring wins, tested in this order, and no match
                        // means Common. A path containing both "Pro" and "Legend" gives Pro.
                        if (eachRewards.AssetPath.Contains("Rare"))
                        {
                            rarityType = "Rare";
                        }
                        else if (eachRewards.AssetPath.Contains("Premium"))
                        {
                            rarityType = "Premium";
                        }
                        else if (eachRewards.AssetPath.Contains("Pro"))
                        {
                            rarityType = "Pro";
                        }
                        else if (eachRewards.AssetPath.Contains("Champion"))
                        {
                            rarityType = "Champion";
                        }
                        else if (eachRewards.AssetPath.Contains("Legend"))
                        {
                            rarityType = "Legend";
                        }
                            
                        // Save them up until we have them all in a list
                        QueueOfBags bags = new QueueOfBags("Normal", rarityType);
                        listOfUniqueBags.Add(bags);
                    }
                }
            }
        }

        // Open Bags
        if(listOfUniqueBags != null && listOfUniqueBags.Count > 0)
            UIBagController.ShowBags(listOfUniqueBags, "Sale");
    }

    /// <summary>
    /// Raises the item purchased event.
    /// </summary>
    /// <param name="inItem">In item.</param>
    /// <param name="inText">In text.</param>
    private void OnItemPurchased(UnityEngine.Purchasing.Product inItem, string inText)
    {
        // Flag user as paid user
        UserData.AddData(UiPurchase.InAppPurchasedKey, 1);
        // The in-app purchase flag is saved first, so from now on FreeUser packs are skipped and
        // PaidUser packs can be chosen.
        UserData.Save();

        if (SalePromoManager.pSalePromoItem.PromoRewards != null)
        {
            // RewardSale reads pSalePromoItem, so it must run before SalePromoPurchased, which
            // clears and reselects that item.
            RewardSale();
            SalePromoManager.SalePromoPurchased(SalePromoManager.pSalePromoItem._SaleId);
            UserData.Save();
        }

        Singleton<GuiManager>.Instance.popupPanel.ShowPanel("purchase_success", false);
        // Closing removes the purchase handlers, so later store events no longer reach this panel.
        OnClose();

        // Record the purchase in analytics
        try
        {
            // Analytics runs last inside its own try block, so a failure there cannot block the
            // reward already granted.
            CGAnalyticsManager.RecordIAP(inItem, CurrencyType.Energy.ToString(), 1);
        }
        catch (System.Exception e)
        {
            CGDebug.LogError("Error occurred while recording IAP event " + inItem.metadata.localizedPriceString + "\t" + e.Message);
        }
    }

    private void OnInGamePurchaseStarted()
    {
        // The sale price is truncated to an int, so 99.9 costs 99.
        int price = (int)SalePromoManager.pSalePromoItem._SalePrice;

        // With too little hard currency, nothing is spent and the store opens instead, while the
        // panel stays open.
        if (UserData.pInstance.pHardCurrency >= price)
        {
            PlayerIOManager.UserData.SubtractHardCurrency(price);
            RewardSale();
            SalePromoManager.SalePromoPurchased(SalePromoManager.pSalePromoItem._SaleId);
            UserData.Save();
            Hide(true);
        }
        else
        {
            UiShop.ShowUi("Store", string.Empty);
        }
    }

    private void OnBuyItem()
    {
        // Store purchases first show a connecting popup with no OK button. Results arrive through
        // the handlers subscribed in Start.
        if (SalePromoManager.pSalePromoItem._PurchaseType == SalePromoItemData.PurchaseType.AppStore)
        {
            PopupData data = new PopupData();
            data.title = "iap_purchase_title";
            data.message = "connecting";
            data.showOk = false;
            Singleton<GuiManager>.Instance.popupPanel.ShowPanel(data, true);

            StartCoroutine(WaitForPurchasePopup());
        }
        else
        {
            OnInGamePurchaseStarted();
        }
    }

    private IEnumerator WaitForPurchasePopup()
    {
        // Waits half a second after the popup is shown before starting the store purchase.
        yield return new WaitForSeconds(0.5f);

        CGPurchaseManager.BuyItem(SalePromoManager.pSalePromoItem._ProductId, string.Empty);

        if (GuiSingleton<UiInbox>.Instance != null)
        {
            GuiSingleton<UiInbox>.Instance.UpdateMessagesCount(0);
        }
    }

    #endregion

    #region static functions

    public static bool pIsShowing = false;

    public static void ShowSalePromoPanel(bool bypassExclusive = false)
    {
        // Opens only when no exclusive UI is up, unless bypassed. pIsShowing is raised before the
        // asynchronous load, and the cursor shown here is hidden later by SetupItem or by a load
        // error.
        if (CGUI.pCurrentExclusiveUI == null || bypassExclusive == true)
        {
            // Flag On
            pIsShowing = true;

            // Show loading cursor
            UiLoadingCursor.Show(true);

            // Load the panel
            ResourceManager.Load(PRIMARY_PREFAB_PATH, OnSalePromoLoaded, ResourceManager.ResourceType.Object);
        }
        else
        {
            CGDebug.LogWarning("Trying to show a new popup when exclusive UI is on", CGDebug.Mask.None, CGDebug.Priority.Mid);
        }
    }

    /// <summary>
    /// Raises the sale promo load event.
    /// </summary>
    /// <param name="inEvent">In event.</param>
    /// <param name="inURL">In UR.</param>
    /// <param name="inObject">In object.</param>
    /// <param name="inUserData">In user data.</param>
    static void OnSalePromoLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            // The panel is parented under the GUI manager's overlay panels and shown; Start then
            // fills it.
            SalePromoPanel item = Utilities.Instantiate<SalePromoPanel>(inObject, PRIMARY_PREFAB_NAME, Singleton<GuiManager>.Instance._OverlayPanels);
            item.Show(true);
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogError("Failed to load Sale Promo : " + inURL);
            UiLoadingCursor.Show(false);
        }
    }

    #endregion

    /// <summary>
    /// Update this instance.
    /// </summary>
    public override void Update()
    {
        base.Update();

        mElapsedTime += Time.deltaTime;

        // Uses the same one-second countdown as SalePromoManager and redraws the timer label on
        // each tick. It stops at zero without raising any event.
        if (mTimeRemaining > 0 && mElapsedTime >= 1.0f)
        {
            mTimeRemaining--;
            mElapsedTime = 0;

            _Timer.text = mOfferEendsText + TimeUtilities.GetTimerString(mTimeRemaining);
        }
    }
}
