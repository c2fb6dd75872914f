/*
 * Store screen that lists purchasable items grouped by the currency type each one rewards. Each
 * group has a header ribbon, an item grid and a toggle tab. Items are built once, the first time
 * the panel is shown. After layout, the requested sub-tab is selected. Scrolling keeps the tabs in
 * step with the visible header. A selected tab springs the scroll view to its header. Purchases go
 * through the store with progress, success and failure popups, or are granted directly when
 * pPurchaseThroughStore is false. Store events are subscribed only between OnShown and OnHidden.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SelneRa;
using static PlayerIOManager;
using UnityEngine.Purchasing;

public class UiPurchase : GuiPanel
{
    /// <summary>
    /// When false, OnPurchaseItem grants the reward at once without contacting the store.
    /// </summary>
    public static bool pPurchaseThroughStore = true;

    public Action OnClosed;

    public static string InAppPurchasedKey = "InAppPurchased";
    /// <summary>
    /// Sub-tab to select after population. Empty is treated as HardCurrency in OnShown.
    /// </summary>
    public static CurrencyType _SubTab;
    public GameObject _TemplateWidget;
    public GameObject _CategoryRibbonTemplate;
    public GameObject _TableTemplate;
    public GameObject _Blocker;
    public GameObject _ToggleTemplate;
    public GameObject _ToggleParent;
    public Anim3D _BannerAnim;
    public UIGrid _ToggleSubGroupGrid;
    public UIScrollView _ScrollView;
    public UITable _ParentTable;
    public UITable _GrandParentTable;
    public string _FreeCrownsIcon;
    public string _FreeCashIcon;
    public string _DefaultSubTab;
    /// <summary>
    /// Cached market items. OnItemPurchased also searches this array to find the reward for a
    /// completed product.
    /// </summary>
    private CGMarkeItem[] mMarketItems;
    private List<PurchaseCategory> mPurchaseCategory = new List<PurchaseCategory>();
    private List<UIGrid> mGrids = new List<UIGrid>();
    private UiPurchase mInstance;
    public string _CheckingStore = "connecting";
    public string _PurchaseStart = "purchase_inprogress";
    public string _PurchaseSucessful = "purchase_success";
    public string _PurchaseFailed = "purchase_failed";
    public string _UnexpectedError = "unexpected_error";
    private int mTabIndex;
    /// <summary>
    /// These indices are static, so they are shared by every instance. OnShown fills them and the
    /// static ChangeSubTab reads them.
    /// </summary>
    private static int mHardCurrencyIndex;
    private static int mSoftCurrencyIndex;
    private static int mEnergyIndex;
    /// <summary>
    /// Chooses the spring strength for the next OnTabChange. True gives a gentle scroll (8); false
    /// gives a near-instant jump (80). OnTabChange resets it to true.
    /// </summary>
    private bool mSpring = true;
    private Vector3 mLastDragPosition = Vector3.zero;

    public override void Update()
    {
        base.Update();
        if (_ScrollView.isDragging)
        {    
            // The scroll view is kept inside the panel only while it moves downward, meaning its y
            // dropped since the previous frame. Upward drags may overshoot.
            _ScrollView.restrictWithinPanel = ((mLastDragPosition - _ScrollView.transform.position).y > 0f);
            mLastDragPosition = _ScrollView.transform.position;
            CheckToggleStatus();
        }
    }

    private void Start()
    {
        _ScrollView.onMomentumMove += OnMomentumMove;
        _ScrollView.onStoppedMoving += OnStoppedMoving;
    }

    /// <summary>
    /// During momentum scrolling, if the last tab is selected and its header's top-left corner has
    /// left the visible area, the momentum is cleared and the view springs back to that header. The
    /// blocker stays on until OnStoppedMoving.
    /// </summary>
    private void OnMomentumMove()
    {
        CheckToggleStatus();

        if (mPurchaseCategory[mPurchaseCategory.Count - 1]._ToggleButton.value && 
            !_ScrollView.panel.IsVisible(mPurchaseCategory[mPurchaseCategory.Count - 1]._Widget.worldCorners[1]))
        {
            _ScrollView.currentMomentum = Vector3.zero;
            OnTabChange();
        }

        _Blocker.SetActive(true);
    }

    private void OnStoppedMoving()
    {
        // Same check as OnMomentumMove, but it tests the whole header widget once scrolling has
        // stopped.
        if (mPurchaseCategory[mPurchaseCategory.Count - 1]._ToggleButton.value &&
            !_ScrollView.panel.IsVisible(mPurchaseCategory[mPurchaseCategory.Count - 1]._Widget))
        {
            OnTabChange();
        }

        _Blocker.SetActive(false);
    }

    /// <summary>
    /// Selects the last category, in list order, whose header is above world y 0. For example,
    /// headers at y 1.2, 0.3 and -0.5 select the second one. If no header is above 0, no toggle
    /// changes.
    /// </summary>
    private void CheckToggleStatus()
    {
        PurchaseCategory purchaseCategory = null;
        for (int index = 0; index < mPurchaseCategory.Count; index++)
        {
            if (mPurchaseCategory[index]._CategoryHeader.transform.position.y > 0)
            {
                purchaseCategory = mPurchaseCategory[index];
            }
        }

        if (purchaseCategory != null && !purchaseCategory._ToggleButton.value)
        {
            purchaseCategory._ToggleButton.value = true;
        }
    }

    /// <summary>
    /// Builds the ribbon, grid and toggle for every currency type and fills each grid with item
    /// widgets. The loading cursor shown here is hidden in HandleOnItemsPopulated once the table
    /// has been laid out.
    /// </summary>
    void PopulateItems()
    {
        UiLoadingCursor.Show(true);
        if (mMarketItems == null)
        {
            mMarketItems = CGPurchaseManager.GetMarketItems();
        }
        // Works on a copy of the cached array, so the filtering below never changes mMarketItems.
        List<CGMarkeItem> items = new List<CGMarkeItem>((mMarketItems.Clone() as CGMarkeItem[]));
        StorePurchaseCurrencyType[] mTypes = CGPurchaseManager.GetAllCurrecyTypes();

        for (int typeIdx = 0; typeIdx < mTypes.Length; typeIdx++)
        {
            // This checks the full item list, not the per-type list. So every currency type gets a
            // ribbon and toggle whenever any items exist, even a type with no items of its own.
            if (items != null && items.Count > 0)
            {
                List<CGMarkeItem> categoryItems = items.FindAll(
                    (CGMarkeItem item) =>
                    {
                        return item._RewardingCurrencyType == mTypes[typeIdx];
                    }
                );

                CGWidget category = Utilities.Instantiate<CGWidget>(_CategoryRibbonTemplate,
                    Localization.Get(mTypes[typeIdx].ToString().ToLower()), _ParentTable.gameObject.transform);
                category.gameObject.SetActive(true);
                UIGrid grid = Utilities.Instantiate<UIGrid>(_TableTemplate, "Grid", _ParentTable.gameObject.transform);
                mGrids.Add(grid);
                UIToggle toggle = Utilities.Instantiate<UIToggle>(_ToggleTemplate,
                                    "Toggle-" + Localization.Get(mTypes[typeIdx].ToString().ToLower()), _ToggleSubGroupGrid.transform);
                toggle.gameObject.SetActive(true);
                PurchaseCategory purchaseCategory = new PurchaseCategory(mTypes[typeIdx], category, toggle);
                mPurchaseCategory.Add(purchaseCategory);

                for (int i = 0; i < categoryItems.Count; i++)
                {
                    if (categoryItems[i] != null)
                    {
                        if (categoryItems[i]._IsIndependentItem)
                        {
                            continue;
                        }
                        // Debug items appear only when the ShowDebugIAPItems preference key exists
                        // on the device.
                        if (categoryItems[i]._DebugItem && !PlayerPrefs.HasKey("ShowDebugIAPItems"))
                        {
                            continue;
                        }
                        UiPurchaseItem item = Utilities.Instantiate<UiPurchaseItem>(_TemplateWidget, "template", grid.gameObject.transform);
                        if (item != null)
                        {
                            item.SetupItem(categoryItems[i], OnPurchaseItem);
                        }
                        item.gameObject.SetActive(true);
                    }
                }
                grid.DelayedReposition();
                _ToggleSubGroupGrid.DelayedReposition();
            }
        }

        // Layout is deferred. HandleOnItemsPopulated runs after the table repositions, so the
        // sub-tab is selected only once header positions are valid.
        _ParentTable.DelayedReposition(HandleOnItemsPopulated);
        _ScrollView.onMomentumMove += OnMomentumMove;
        _ScrollView.onStoppedMoving += OnStoppedMoving;
    }

    /// <summary>
    /// Springs the scroll view to the first selected category's header and records it as mTabIndex.
    /// Nothing happens while the user is dragging.
    /// </summary>
    public void OnTabChange()
    {
		if (!_ScrollView.isDragging)
		{
            FriendManager.pCanShowNotification = true;
            // previous is the scroll view parent's local y plus the outer table's local y. It is
            // subtracted so the header lands at the top of the view.
            float previous = _ScrollView.transform.parent.localPosition.y + _GrandParentTable.transform.localPosition.y;
            for (int index = 0; index < mPurchaseCategory.Count; index++)
            {
                if (mPurchaseCategory[index] != null && mPurchaseCategory[index]._ToggleButton.value == true)
                {
                    mTabIndex = index;
                    float y;
                    if (SalePromoManager.IsSalePromoAvailable())
                    {
                       // When a sale promo is shown, only half of previous is subtracted. For
                       // example, a header at local y -400 with height 60 and previous 100 gives
                       // 400 - 60 - 50 = 290, against 240 without a promo.
                       y = ((mPurchaseCategory[index]._CategoryHeader.transform.localPosition.y) * -1f) - (mPurchaseCategory[index]._Widget.height) - (previous / 2);
                    }
                    else
                    {
                       y = ((mPurchaseCategory[index]._CategoryHeader.transform.localPosition.y) * -1f) - (mPurchaseCategory[index]._Widget.height) - previous;
                    }
                    Vector3 newPosition = new Vector3(0, y, 0);
                    if (mSpring)
                    {
                        SpringPanel.Begin(_ScrollView.gameObject, newPosition, 8f);
                    }
                    else
                    {
                        SpringPanel.Begin(_ScrollView.gameObject, newPosition, 80f);
                    }
                    mSpring = true;

                    mPurchaseCategory[index]._CategoryHeader.GetComponent<Anim3D>().PlayDefaultAnim();

                    // Friend notifications are allowed on every tab except HardCurrency.
                    if (mPurchaseCategory[index]._Type == StorePurchaseCurrencyType.HardCurrency)
                    {
                        FriendManager.pCanShowNotification = false;
                    }
                    break;
                }
            }
        
            mSpring = true;
        }
    }

    /// <summary>
    /// Replays the header animation of the tab last chosen by OnTabChange.
    /// </summary>
    public void OnTabButtonClicked()
    {
        mPurchaseCategory[mTabIndex]._CategoryHeader.GetComponent<Anim3D>().PlayDefaultAnim();
    }

    private void ShowNoInternetPopUp()
    {
        if (GuiManager.Instance.popupPanel.isShown)
        {
            GuiManager.Instance.popupPanel.HidePanel();
        }
        GuiManager.ShowNoInternetPopUp(null, true, true);     
    }

    /// <summary>
    /// Requires connectivity. In store mode, it shows a progress popup without an OK button and
    /// starts the store purchase. Otherwise it grants the item's reward directly and marks the user
    /// as having purchased.
    /// </summary>
    protected void OnPurchaseItem(CGMarkeItem inMarketItem)
    {
        if (!ConnectivityMonitor.pIsInternetAvailable)
        {
           ShowNoInternetPopUp();
           return;
        }

        if (pPurchaseThroughStore)
        {
            if (GuiManager.Instance.popupPanel.isShown)
            {
                GuiManager.Instance.popupPanel.HidePanel();
            }
            PopupData popupData = new PopupData();
            popupData.title = "iap_purchase_title";
            popupData.message = _CheckingStore;
            popupData.showOk = false;
            GuiManager.Instance.popupPanel.ShowPanel(popupData);
            StartCoroutine(WaitForPurchasePopup(inMarketItem));
        }
        else if(inMarketItem._RewardingCurrencyType == StorePurchaseCurrencyType.Energy)
        {
            // Energy items grant unlimited energy for the configured duration instead of adding a
            // currency amount.
            EnergyManager.GetInstance().SetUnlimitedEnergyStatus(true, EnergyManager.GetInstance()._UnlimitedEnergyDurationInMin);
            UserData.AddData(InAppPurchasedKey, 1);
            UserData.Save();
        }
        else
        {
            UserData.pInstance.AddCurrency(inMarketItem._RewardingCurrencyType.GetUserDataCurrencyTypeFor(), inMarketItem._RewardCount);
            UserData.AddData(InAppPurchasedKey, 1);
            UserData.Save();
        }
    }

    IEnumerator WaitForPurchasePopup(CGMarkeItem inMarketItem)
    {
        // The store purchase starts half a second after the progress popup is shown.
        yield return new WaitForSeconds(0.5f);
        CGPurchaseManager.BuyItem(inMarketItem._ProductId, string.Empty);
    }

    protected override void OnShown()
    {
        base.OnShown();

        // Empty means no sub-tab was requested, so HardCurrency is the default.
        if (_SubTab == CurrencyType.Empty)
        {
            _SubTab = CurrencyType.HardCurrency;
        }

        // Items are built only on the first show. Later shows reuse the existing categories.
        if (mPurchaseCategory.Count == 0)
        {
            mMarketItems = CGPurchaseManager.GetMarketItems();
            PopulateItems();
        }

        // Records which list position holds each currency type so ChangeSubTab can find it. If a
        // type is missing, its index keeps its earlier value.
        for (int index = 0 ; index < mPurchaseCategory.Count; index++)
        {
            if (mPurchaseCategory[index]._Type == StorePurchaseCurrencyType.HardCurrency)
            {
                mHardCurrencyIndex = index;
            }
            else if (mPurchaseCategory[index]._Type == StorePurchaseCurrencyType.SoftCurrency)
            {
                mSoftCurrencyIndex = index;
            }
            else if (mPurchaseCategory[index]._Type == StorePurchaseCurrencyType.Energy)
            {
                mEnergyIndex = index;
            }
        }

        // These subscriptions are paired with the removals in OnHidden. Handlers are active only
        // while the panel is shown and are not added twice across repeated shows.
        CGPurchaseManager.OnItemPurchaseStarted += HandleOnItemPurchaseStarted;
        CGPurchaseManager.OnItemPurchased += OnItemPurchased;
        CGPurchaseManager.OnItemPurchaseCancel += OnItemPurchaseCancel;
        CGPurchaseManager.OnUnexpectedError += OnPurchaseFailed;
    }

    private void HandleOnItemsPopulated()
    {
        // Passing false makes the first tab selection jump into place instead of scrolling slowly.
        ChangeSubTab(_SubTab, false);
        foreach (UIGrid grid in mGrids)
        {
            // Resets each grid's x to 0 and keeps its y.
            grid.transform.localPosition = new Vector3(0, grid.transform.localPosition.y, 0);
        }    
        if (SalePromoManager.IsSalePromoAvailable() && GuiSingleton<UiShop>.HasInstance())
        {
            ShopSalePromoItem.ShowSalePromoBanner(_GrandParentTable);
        }

        UiLoadingCursor.Show(false);
    }

    /// <summary>
    /// Selects the toggle for the given currency type on whichever store panel exists: the shop's
    /// panel if a UiShop instance exists, otherwise the purchase manager's. Types other than the
    /// three listed select nothing. HardCurrency also turns off friend notifications.
    /// </summary>
    public static void ChangeSubTab(CurrencyType type, bool spring = true)
    {
        UiPurchase store = GuiSingleton<UiShop>.HasInstance() ? GuiSingleton<UiShop>.Instance._StorePanel : Singleton<PurchaseManager>.Instance._PurchasePanel;
        store.mSpring = spring;
        FriendManager.pCanShowNotification = true;
        if (type == CurrencyType.HardCurrency)
        {
            FriendManager.pCanShowNotification = false;
            store.mPurchaseCategory[mHardCurrencyIndex]._ToggleButton.value = true;
        }
        else if (type == CurrencyType.SoftCurrency)
        {
            store.mPurchaseCategory[mSoftCurrencyIndex]._ToggleButton.value = true;
        }
        else if (type == CurrencyType.Energy)
        {
            store.mPurchaseCategory[mEnergyIndex]._ToggleButton.value = true;
        }
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        CGPurchaseManager.OnItemPurchaseStarted -= HandleOnItemPurchaseStarted;
        CGPurchaseManager.OnItemPurchased -= OnItemPurchased;
        CGPurchaseManager.OnItemPurchaseCancel -= OnItemPurchaseCancel;
        CGPurchaseManager.OnUnexpectedError -= OnPurchaseFailed;        
    }

    /// <summary>
    /// Replaces the message of the popup already open with the in-progress text.
    /// </summary>
    private void HandleOnItemPurchaseStarted(Product obj)
    {
        if (ConnectivityMonitor.pIsInternetAvailable)
        {            
               GuiManager.Instance.popupPanel.lblInfo.text = Localization.Get(_PurchaseStart);
        }
    }

    /// <summary>
    /// Grants the reward of the first market item whose product id matches the completed product.
    /// It also tags the user as paying, marks the purchase, saves and records analytics, then shows
    /// the success popup. If no item matches, nothing is granted but the popup still appears.
    /// Without connectivity, the handler does nothing.
    /// </summary>
    private void OnItemPurchased(Product inItem, string inText)
    {
        if (ConnectivityMonitor.pIsInternetAvailable)
        {
            foreach (CGMarkeItem item in mMarketItems)
            {
                if (item._ProductId == inItem.definition.id)
                {
                    SelneRa.PushNotifications.OneSignal.OneSignalWrapper.AddTag("PayingUsers", "1");
                    SelneRa.PushNotifications.OneSignal.OneSignalWrapper.AddTag("PayingStorePacks", "1");
                    UserData.AddData(InAppPurchasedKey, 1);
                    UserData.pInstance.AddCurrency(item._RewardingCurrencyType.GetUserDataCurrencyTypeFor(), item._RewardCount);
                    UserData.Save();
                    CGAnalyticsManager.RecordIAP(inItem, item._RewardingCurrencyType.GetUserDataCurrencyTypeFor().ToString(), item._RewardCount);
                    if (item._RewardingCurrencyType == StorePurchaseCurrencyType.Energy)
                    {
                        EnergyManager.GetInstance().SetUnlimitedEnergyStatus(true, EnergyManager.GetInstance()._UnlimitedEnergyDurationInMin);
                    }
                    break;
                }
            }
            if (GuiManager.Instance.popupPanel.isShown)
            {
                GuiManager.Instance.popupPanel.HidePanel();
            }
            PopupData popupData = new PopupData();
            popupData.title = "iap_purchase_title";
            popupData.message = _PurchaseSucessful;
            popupData.showOk = true;            
            GuiManager.Instance.popupPanel.ShowPanel(popupData);
        }   
    }

    private void OnOkClick()
    {
        GuiManager.Instance.popupPanel.HidePanel();
    }

    /// <summary>
    /// A cancelled purchase shows the same failure popup as an unexpected error.
    /// </summary>
    private void OnItemPurchaseCancel(Product obj)
    {
        OnPurchaseFailed(0);
    }

    private void OnPurchaseFailed(int obj)
    {
        if (GuiManager.Instance.popupPanel.isShown)
        {
            GuiManager.Instance.popupPanel.HidePanel();
        }
        PopupData popupData = new PopupData();
        popupData.title = _PurchaseFailed;
        popupData.message = _UnexpectedError;
        popupData.showOk = true;
        GuiManager.Instance.popupPanel.ShowPanel(popupData);  
    }

    /// <summary>
    /// Links one currency type to its header ribbon, the header's UIWidget (used for height and
    /// visibility checks) and its toggle tab. Both the header and the toggle are labelled with the
    /// localized lowercase type name.
    /// </summary>
    public class PurchaseCategory
    {
        public StorePurchaseCurrencyType _Type;
        public CGWidget _CategoryHeader;
        public UIToggle _ToggleButton;
        public UIWidget _Widget;

        public PurchaseCategory(StorePurchaseCurrencyType type, CGWidget categoryHeader, UIToggle toggle)
        {
            _Type = type;
            _ToggleButton = toggle;
            _CategoryHeader = categoryHeader;
            _Widget = _CategoryHeader.GetComponent<UIWidget>();
            categoryHeader.SetText(Localization.Get(_Type.ToString().ToLower()), true);
            toggle.GetComponent<CGWidget>()._Label.text = Localization.Get(_Type.ToString().ToLower());
        }
    }
}
