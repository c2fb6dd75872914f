/*
 * Opens the shop by first hiding the other visible panels and counting them down through their
 * OnDidHide events. When the last one has hidden, the shop asset is loaded with the default tab
 * list as user data. OnShopUiLoaded creates the shop once, stores the main tab and optional sub
 * tab, and ChangeTab sets the matching tab toggle. The public On...TabLoaded handlers read the
 * toggle values and call ShowSelectedTab, which destroys the previous tab panel and then loads the
 * selected panel or reuses it. OnBack restores and re-shows the panels that were hidden. The
 * static fields carry this state across calls made before the shop instance exists.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;
using SelneRa.UI;
using SelneRa.SoccerHeroes;
using SelneRa.SoccerHeroes.ItemsHistory;
using SelneRa.SoccerHeroes.UI.Bag;

public class UiShop : GuiSingleton<UiShop>
{
    #region Public Members
    /// <summary>
    /// Tab keys compared against _SelectedTab and against the first entry of the default tab list.
    /// </summary>
    public const string _Store = "Store";
    public const string _Balls = "Balls";
    public const string _Bags = "Bags";
    public const string _Booster = "Boosters";
    public const string _HardCurrency = "HardCurrency";
    public const string _SoftCurrency = "SoftCurrency";
    /// <summary>
    /// Set when the store asset is instantiated, and cleared when DisablePreviousPanels destroys
    /// it.
    /// </summary>
    [HideInInspector]
    public UiPurchase _StorePanel;
    public UIToggle _StoreTab;
    public UIToggle _BallsTab;
    public UIToggle _BagsTab;
    public UIToggle _BoosterTab;
    public Transform _MainContainer;
    /// <summary>
    /// Current main tab key; it stays empty until OnShopUiLoaded or a tab handler sets it.
    /// </summary>
    [HideInInspector]
    public string _SelectedTab = string.Empty;
    /// <summary>
    /// Invoked when the shop object is destroyed, not when it is only hidden.
    /// </summary>
    public static System.Action OnClose;
    #endregion

    #region Private Members
    /// <summary>
    /// Passed as user data to each tab panel load. For balls it can hold a rarity taken from item
    /// history for a single call.
    /// </summary>
    string mSubTabSelected = string.Empty;
    /// <summary>
    /// Panels hidden to make room for the shop, each mapped to its original _DestroyOnHide flag so
    /// OnHiding can restore it. It is static so it is filled before any shop instance exists.
    /// </summary>
    static Dictionary<GuiPanel, bool> mPreviousActivePanels = new Dictionary<GuiPanel, bool>();
    /// <summary>
    /// Number of hidden panels still waiting to report OnDidHide; the shop asset loads when it
    /// reaches zero.
    /// </summary>
    static int mActivePanelsCount = 0;
    /// <summary>
    /// Main tab first and optional sub tab second; handed to OnShopUiLoaded as user data.
    /// </summary>
    static List<string> mDefaultTabs = new List<string>();
    UiPurchaseBalls mBallsPanel;
    UiPurchaseBags mBagsPanel;
	UiPurchaseBoosters mBoosterPanel;
    #endregion

    #region Paths
    const string mShopUiPath = "purchaseui.unity3d/Panel-Shop";
    const string mPurchasePanel = "purchaseui.unity3d/Panel - Purchase";
    #endregion
    /// <summary>
    /// When true, the next ChangeTab hides every tab toggle except the selected one and then resets
    /// this to false.
    /// </summary>
    [HideInInspector]
    public static bool _DisableOtherTabs = false; // default value

    /// <summary>
    /// Holds FriendManager's notification flag from before the shop was created; OnHidden writes it
    /// back.
    /// </summary>
    public static bool mCanShowNotification = false;

    #region Public Methods
    /// <summary>
    /// Rebuilds the default tab list on every call. When no shop exists, it hides every other
    /// shown, active panel except the transition, tutorial, common background, rewards bag and free
    /// kick mini game panels, and loads the shop after the last of them reports hidden. When a shop
    /// already exists, it skips loading and applies the tabs directly.
    /// </summary>
    public static void ShowUi(string defaultMainTab, string subTab = "")
    {
        mDefaultTabs = new List<string>();
        mDefaultTabs.Add(defaultMainTab);
        if (!string.IsNullOrEmpty(subTab))
        {
            mDefaultTabs.Add(subTab);
        }
        HideRelevant();
        if (GuiSingleton<UiShop>.Instance == null)
        {
            UiLoadingCursor.Show(false);
            mPreviousActivePanels = new Dictionary<GuiPanel, bool>();
            List<GuiPanel> _activePanels = new List<GuiPanel>(GuiPanel.activePanels);
            _activePanels.RemoveAll((GuiPanel panel) =>
            panel == null ||
            panel == Singleton<GuiManager>.Instance._TransitionPanel ||
            panel == Singleton<GuiManager>.Instance.tutorialPanel ||
            panel == GuiSingleton<UiCommonBackground>.Instance ||
            !panel.isShown ||
            panel == GuiSingleton<SelneRa.SoccerHeroes.UI.Bag.UiRewardsBagScreen>.Instance ||
            !panel.gameObject.activeInHierarchy
            );
            if (FreeKickManager.Instance != null)
            {
                _activePanels.Remove(FreeKickManager.Instance._MiniGamePanel);
            }
            // If no panel qualifies, the count is 0 and OnActivePanelsHidden never runs, so the
            // shop asset is loaded directly here.
            mActivePanelsCount = _activePanels.Count;
            if (mActivePanelsCount == 0)
            {
                ResourceManager.Load(mShopUiPath, OnShopUiLoaded, ResourceManager.ResourceType.Object, mDefaultTabs);
            }
            for (int i = 0; i < _activePanels.Count; ++i)
            {
                // The original flag is saved before it is cleared, so the panel is kept alive
                // through its hide and OnHiding can show it again. The handler is attached before
                // Hide so that it is in place however soon Hide raises OnDidHide.
                mPreviousActivePanels.Add(_activePanels[i], _activePanels[i]._DestroyOnHide);
                _activePanels[i].OnDidHide += OnActivePanelsHidden;
                _activePanels[i]._DestroyOnHide = false;
                _activePanels[i].Hide();
            }
        }
        else
        {
            // For an existing shop the callback runs at once with a null object; the branch that
            // would instantiate from that object is skipped because Instance is set.
            OnShopUiLoaded(ResourceEvent.COMPLETE, string.Empty, null, mDefaultTabs);
        }
    }

    /// <summary>
    /// Notifies OnClose listeners and unloads both shop assets if they are still loaded. The common
    /// background is hidden only in the Single Player state or while the free kick state is above
    /// zero.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (OnClose != null)
        {
            OnClose();
        }
        if (ResourceManager.IsAssetLoaded(mShopUiPath))
        {
            ResourceManager.Unload(mShopUiPath, false, true);
        }
        if (ResourceManager.IsAssetLoaded(mPurchasePanel))
        {
            ResourceManager.Unload(mPurchasePanel, false, true);
        }
        // Hides the shared background in single player or while the free kick state is above zero.
        // The free kick manager is optional and is only read when it exists.
        if (DalvarenFSM.pInstance.current.name == "Single Player" || (FreeKickManager.Instance != null && FreeKickManager.Instance.pFreeKickState > 0))
        {
            GuiSingleton<UiCommonBackground>.Instance.Hide();
        }
    }

    /// <summary>
    /// Shows the common background when it exists but is inactive, and closes an open popup. It
    /// also subscribes to FSM state changes so that any state change hides the shop; OnHidden
    /// removes that subscription.
    /// </summary>
    protected override void OnShown()
    {
        base.OnShown();
        if (GuiSingleton<UiCommonBackground>.HasInstance() && !GuiSingleton<UiCommonBackground>.Instance.isActiveAndEnabled)
        {
            GuiSingleton<UiCommonBackground>.Instance.Show();
        }
        if (Singleton<GuiManager>.Instance.Popup.isShown)
        {
            Singleton<GuiManager>.Instance.Popup.Hide();
        }
        DalvarenFSM.pInstance.OnStateChange += OnStateChange;
    }
    #endregion

    #region Private Methods
    #region Tab control methods
    /// <summary>
    /// DisablePreviousPanels runs first and clears at most one panel field, so whether a tab reuses
    /// its panel or reloads it depends on which fields were set. The sub tab travels as user data
    /// into each load callback.
    /// </summary>
    void ShowSelectedTab()
    {
        DisablePreviousPanels();
        if (_SelectedTab == _Store)
        {
            UiLoadingCursor.Show();
            if (GuiSingleton<UiShop>.Instance._StorePanel == null)
            {
                // The sub tab becomes the store panel's default sub tab in OnStoreUiLoaded.
                ResourceManager.Load(mPurchasePanel, OnStoreUiLoaded, ResourceManager.ResourceType.Object, mSubTabSelected);
            }
            else
            {
                OnStoreUiLoaded(ResourceEvent.COMPLETE, string.Empty, string.Empty, mSubTabSelected);
            }
        }
        else if (_SelectedTab == _Balls)
        {
            UiLoadingCursor.Show();
            if (GuiSingleton<UiShop>.Instance.mBallsPanel == null)
            {
                ResourceManager.Load("purchaseballs.unity3d/Panel-PurchaseBalls", OnBallsUiLoaded, ResourceManager.ResourceType.Object, mSubTabSelected);
            }
            else
            {
                OnBallsUiLoaded(ResourceEvent.COMPLETE, string.Empty, string.Empty, mSubTabSelected);
            }
        }
        else if (_SelectedTab == _Bags)
        {
            if (GuiSingleton<UiShop>.Instance.mBagsPanel == null)
            {
                ResourceManager.Load("purchaseui.unity3d/Panel - PurchaseBags", OnBagsUiLoaded, ResourceManager.ResourceType.Object, mSubTabSelected);
            }
            else
            {
                OnBagsUiLoaded(ResourceEvent.COMPLETE, string.Empty, string.Empty, mSubTabSelected);
            }
        }
        else if (_SelectedTab == _Booster)
        {
            UiLoadingCursor.Show();
            if (GuiSingleton<UiShop>.Instance.mBoosterPanel == null)
            {
             	ResourceManager.Load("purchaseboosters.unity3d/Panel-PurchaseBooster", OnBoostersUiLoaded, ResourceManager.ResourceType.Object, mSubTabSelected);
            }
            else
            {
                OnBoostersUiLoaded(ResourceEvent.COMPLETE, string.Empty, string.Empty, mSubTabSelected);
            }
        }
        RefreshBallsCount();
    }

    /// <summary>
    /// Destroys only the first non-null panel in the order store, balls, booster, bags, and clears
    /// that field.
    /// </summary>
    void DisablePreviousPanels()
    {
        if (_StorePanel != null)
        {
            Destroy(_StorePanel.gameObject);
            _StorePanel = null;
        }
        else if (mBallsPanel != null)
        {
            Destroy(mBallsPanel.gameObject);
            mBallsPanel = null;
        }
        else if (mBoosterPanel != null)
        {
            Destroy(mBoosterPanel.gameObject);
            mBoosterPanel = null;
        }
        else if (mBagsPanel != null)
        {
            Destroy(mBagsPanel.gameObject);
            mBagsPanel = null;
        }
    }

    /// <summary>
    /// Leaves only the selected tab's toggle visible, then clears _DisableOtherTabs so the
    /// restriction covers this single ChangeTab call.
    /// </summary>
    void DisableNonSelectedTabs()
    {
        _BagsTab.gameObject.SetActive(_SelectedTab == _Bags);
        _BallsTab.gameObject.SetActive(_SelectedTab == _Balls);
        _BoosterTab.gameObject.SetActive(_SelectedTab == _Booster);
        _StoreTab.gameObject.SetActive(_SelectedTab == _Store);
        _DisableOtherTabs = false;
    }
    #endregion

    #region View load Methods
    /// <summary>
    /// Creates the balls panel under _MainContainer on first load and reuses it afterwards, passing
    /// inData as the sub tab string. On error it releases UIToggle.pBlockEvents and hides the
    /// loading cursor.
    /// </summary>
    static void OnBallsUiLoaded(ResourceEvent inEvent, string inUrl, object inObject, object inData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            if (GuiSingleton<UiShop>.Instance.mBallsPanel == null)
            {
                GuiSingleton<UiShop>.Instance.mBallsPanel = Utilities.Instantiate<UiPurchaseBalls>(inObject, "UiPurchaseBalls", GuiSingleton<UiShop>.Instance._MainContainer);
            }
            GuiSingleton<UiShop>.Instance.mBallsPanel.ShowBallsUi(inData as string);
            UiLoadingCursor.Show(false);
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogError("Ball Purchase Panel failed to load");
            UIToggle.pBlockEvents = false;
            UiLoadingCursor.Show(false);
        }
    }

    /// <summary>
    /// Uses the same load-or-reuse pattern for the store. The sub tab is written to _DefaultSubTab
    /// before Show so the panel can open on it.
    /// </summary>
    static void OnStoreUiLoaded(ResourceEvent inEvent, string inUrl, object inObject, object inData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            if (GuiSingleton<UiShop>.Instance._StorePanel == null)
            {
                GuiSingleton<UiShop>.Instance._StorePanel = Utilities.Instantiate<UiPurchase>(inObject, "UiPurchase", GuiSingleton<UiShop>.Instance._MainContainer);
            }
            GuiSingleton<UiShop>.Instance._StorePanel._DefaultSubTab = inData as string;
            GuiSingleton<UiShop>.Instance._StorePanel.Show();
            UiLoadingCursor.Show(false);
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogError("Store failed to load");
            UIToggle.pBlockEvents = false;
            UiLoadingCursor.Show(false);
        }
    }

    /// <summary>
    /// Instantiates the shop only when none exists, saving FriendManager's notification flag first
    /// so OnHidden can restore it. inData must be a non-empty List&lt;string&gt; with the main tab
    /// at index 0 and the optional sub tab at index 1. For example, ShowUi("Store", "HardCurrency")
    /// yields _SelectedTab "Store" and mSubTabSelected "HardCurrency". With a single entry,
    /// mSubTabSelected keeps its previous value.
    /// </summary>
    static void OnShopUiLoaded(ResourceEvent inEvent, string inUrl, object inObject, object inData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            if (GuiSingleton<UiShop>.Instance == null)
            {
                mCanShowNotification = FriendManager.pCanShowNotification;
                Utilities.Instantiate<UiShop>(inObject, "UiShop", Singleton<GuiManager>.Instance._Root.transform).Show();
                GuiSingleton<UiTopBar>.Instance.Show();
            }
            List<string> _tabList = (inData as List<string>);
            GuiSingleton<UiShop>.Instance._SelectedTab = _tabList[0];
            if (_tabList.Count > 1)
            {
                GuiSingleton<UiShop>.Instance.mSubTabSelected = _tabList[1];
            }
            ChangeTab(GuiSingleton<UiShop>.Instance._SelectedTab);
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            UiLoadingCursor.Show(false);
            CGDebug.LogError("Shop failed to load");
        }
    }

    /// <summary>
    /// Same load-or-reuse pattern for bags; the sub tab user data is not read here.
    /// </summary>
    static void OnBagsUiLoaded(ResourceEvent inEvent, string inUrl, object inObject, object inData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            if (GuiSingleton<UiShop>.Instance.mBagsPanel == null)
            {
                GuiSingleton<UiShop>.Instance.mBagsPanel = Utilities.Instantiate<UiPurchaseBags>(inObject, "Panel - PurchaseBags", GuiSingleton<UiShop>.Instance._MainContainer);
            }
            GuiSingleton<UiShop>.Instance.mBagsPanel.Show();
            UiLoadingCursor.Show(false);
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogError("Failed to load " + inUrl);
            UiLoadingCursor.Show(false);
        }
    }

    /// <summary>
    /// Same load-or-reuse pattern for boosters; the sub tab user data is not read here.
    /// </summary>
    static void OnBoostersUiLoaded(ResourceEvent inEvent, string inUrl, object inObject, object inData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            if (GuiSingleton<UiShop>.Instance.mBoosterPanel == null)
            {
                GuiSingleton<UiShop>.Instance.mBoosterPanel = Utilities.Instantiate<UiPurchaseBoosters>(inObject, "Panel - PurchaseBoosters", GuiSingleton<UiShop>.Instance._MainContainer);
            }
            GuiSingleton<UiShop>.Instance.mBoosterPanel.Show();
            UiLoadingCursor.Show(false);
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogError("Failed to load " + inUrl);
            UiLoadingCursor.Show(false);
        }
    }

    /// <summary>
    /// Acts only while the career map is active: it notifies the map, hides the career HUD and
    /// shows the common background behind the shop.
    /// </summary>
    static void HideRelevant()
    {
        if (CareerMap.pInstance != null && CareerMap.pInstance.gameObject.activeInHierarchy)
        {
            CareerMap.OnCareerMapShopOpen();
            GuiSingleton<UICareerHud>.Instance.Hide();
            GuiSingleton<UiCommonBackground>.Instance.Show();
        }
    }
    #endregion

    /// <summary>
    /// Counts down the hidden panels and unhooks itself so each panel is counted once. For example,
    /// with three panels the shop asset loads on the third call.
    /// </summary>
    static void OnActivePanelsHidden(GuiPanel panelHidden)
    {
        mActivePanelsCount--;
        panelHidden.OnDidHide -= OnActivePanelsHidden;
        if (mActivePanelsCount == 0)
        {
            ResourceManager.Load(mShopUiPath, OnShopUiLoaded, ResourceManager.ResourceType.Object, mDefaultTabs);
        }
    }

    /// <summary>
    /// Runs once after the shop finishes hiding through OnBack. It restores each saved panel's
    /// _DestroyOnHide flag and shows the panel again.
    /// </summary>
    void OnHiding(GuiPanel panel)
    {
        OnDidHide -= OnHiding;
        foreach (GuiPanel _panel in mPreviousActivePanels.Keys)
        {
            _panel._DestroyOnHide = mPreviousActivePanels[_panel];
            _panel.Show();
        }
    }

    /// <summary>
    /// OnHiding is subscribed before Hide so the saved panels reappear; closing through HideUi or a
    /// state change does not restore them.
    /// </summary>
    public void OnBack()
    {
        GuiSingleton<UiTopBar>.Instance.Hide();
        OnDidHide += OnHiding;
        Hide();
    }

    /// <summary>
    /// Hides only the first existing tab panel, in the order balls, bags, booster, store.
    /// </summary>
    protected override void OnAnimOutComplete()
    {
        base.OnAnimOutComplete();
        if (mBallsPanel != null)
        {
            mBallsPanel.Hide();
        }
        else if (mBagsPanel != null)
        {
            mBagsPanel.Hide();
        }
        else if (mBoosterPanel != null)
        {
            mBoosterPanel.Hide();
        }
        else if (_StorePanel != null)
        {
            _StorePanel.Hide();
        }
    }

    /// <summary>
    /// Restores the notification flag saved when the shop was created and removes the state change
    /// subscription added in OnShown.
    /// </summary>
    protected override void OnHidden()
    {
        base.OnHidden();
        FriendManager.pCanShowNotification = mCanShowNotification;
        DalvarenFSM.pInstance.OnStateChange -= OnStateChange;
    }

    public static void HideUi()
    {
        if (GuiSingleton<UiShop>.Instance != null)
        {
            GuiSingleton<UiShop>.Instance.Hide();
        }
    }

    /// <summary>
    /// Turns notifications on, except on the store tab while the store sub tab is hard currency.
    /// The only tab change made here is setting a toggle's value; the On...TabLoaded handlers read
    /// toggle values to show panels. An unknown tab key changes no toggle.
    /// </summary>
    public static void ChangeTab(string tab)
    {
        FriendManager.pCanShowNotification = true;
        if (tab == _Store)
        {
            GuiSingleton<UiShop>.Instance._StoreTab.value = true;
            if (UiPurchase._SubTab == CurrencyType.HardCurrency)
            {
                FriendManager.pCanShowNotification = false;
            }
        }
        else if (tab == _Balls)
        {
            GuiSingleton<UiShop>.Instance._BallsTab.value = true;
        }
        else if (tab == _Bags)
        {
            GuiSingleton<UiShop>.Instance._BagsTab.value = true;
        }
        else if (tab == _Booster)
        {
            GuiSingleton<UiShop>.Instance._BoosterTab.value = true;
        }
        if (_DisableOtherTabs)
        {
            GuiSingleton<UiShop>.Instance.DisableNonSelectedTabs();
        }
    }

    public static void RefreshBallsCount()
    {
        if (!GuiSingleton<UiShop>.HasInstance())
        {
            return;
        }

    }

    /// <summary>
    /// Stores the sub tab type first so the store picks it up. With an open shop on another tab it
    /// switches to the store, and when the shop is already on the store it changes the sub tab
    /// directly. With no shop open, it opens one on the store tab.
    /// </summary>
    public static void LoadStoreWithType(CurrencyType type, bool spring = true)
    {
        UiPurchase._SubTab = type;
        if (GuiSingleton<UiShop>.Instance != null)
        {
            if (GuiSingleton<UiShop>.Instance._SelectedTab != _Store)
            {
                ChangeTab(_Store);
            }
            else
            {
                UiPurchase.ChangeSubTab(type, spring);
            }
        }
        else
        {
            ShowUi(_Store);
        }
    }

    /// <summary>
    /// With no requested sub tab and some ball card history, the rarity of the last history entry's
    /// article is used as the sub tab for this single ShowSelectedTab call and then cleared. This
    /// keeps later opens from being pinned to it. When the toggle is off, the balls panel is only
    /// hidden.
    /// </summary>
    public void OnBallsTabLoaded()
    {
        if (_BallsTab.value)
        {
            _SelectedTab = _Balls;
            List<ItemHistory.ItemHistoryInfo> _ballsItemHistory = CGItemsHistoryManager.GetAllItemsForType("IH_BallCards");
            bool _fromHistory = string.IsNullOrEmpty(mSubTabSelected) && _ballsItemHistory.Count > 0;
            if (_fromHistory)
            {
                mSubTabSelected = CatalogueManager.GetArticleByID(_ballsItemHistory[_ballsItemHistory.Count - 1]._Id)._RarityType;
            }
            ShowSelectedTab();
            if (_fromHistory)
            {
                mSubTabSelected = string.Empty;
            }
        }
        else if (mBallsPanel != null && !_BallsTab.value)
        {
            mBallsPanel.Hide();
        }
    }

    /// <summary>
    /// Shows the store when its toggle is on; otherwise an existing store panel is only hidden, not
    /// destroyed.
    /// </summary>
    public void OnStoreTabLoaded()
    {
        if (_StoreTab.value)
        {
            _SelectedTab = _Store;
            ShowSelectedTab();
        }
        else if (_StorePanel != null && !_StoreTab.value)
        {
            _StorePanel.Hide();
        }
    }

    public void OnBagsTabLoaded()
    {
        if (_BagsTab.value)
        {
            _SelectedTab = _Bags;
            ShowSelectedTab();
        }
        else if (mBagsPanel != null && !_BagsTab.value)
        {
            mBagsPanel.Hide();
        }
    }

    public void OnBoosterTabLoaded()
    {
        if (_BoosterTab.value)
        {
            _SelectedTab = _Booster;
            ShowSelectedTab();
        }
        else if (mBoosterPanel != null && !_BoosterTab.value)
        {
            mBoosterPanel.Hide();
        }
    }

    /// <summary>
    /// Any FSM state change while the shop exists closes it without the panel restore that OnBack
    /// performs.
    /// </summary>
    void OnStateChange()
    {
        if (GuiSingleton<UiShop>.Instance != null)
        {
            Hide();
        }
    }
    #endregion
}
