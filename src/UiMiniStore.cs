/*
 * A small store popup that lists selected hard-currency packs and buys them. The panel is loaded
 * once into a static instance, and later calls only show it. Items come from the market list,
 * filtered by a config string of pack names separated by semicolons. Each item is wired to
 * OnPurchaseItem, which either starts a store purchase or grants the reward directly. Store
 * callbacks for started, purchased, cancelled and failed purchases are subscribed after loading
 * and removed on close, both only when the shop's store tab is not active. These callbacks drive a
 * shared popup that shows progress, success or failure.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SelneRa;
using UnityEngine.Purchasing;

public class UiMiniStore : GuiPanel
{
    public GameObject _TemplateWidget;
    public UIGrid _Grid;
    /// <summary>
    /// Set once the prefab is loaded; until then ShowUi loads the prefab instead of showing.
    /// </summary>
    static UiMiniStore mInstance;
    /// <summary>
    /// Shared by PopulateItems and OnItemPurchased, which matches completed store products back to
    /// their rewards through it.
    /// </summary>
    CGMarkeItem[] mMarketItems = CGPurchaseManager.GetMarketItems();

    public static void ShowUi()
    {
        if (mInstance == null)
        {
            ResourceManager.Load("purchaseui.unity3d/Panel - MiniStore", OnPopUpLoaded, ResourceManager.ResourceType.Object);
        }
        else
        {
            mInstance.Show();
        }
    }

    static void OnPopUpLoaded(ResourceEvent inEvent, string inUrl, object inObject, object inData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            mInstance = Utilities.Instantiate<UiMiniStore>(inObject, "MiniStore", Singleton<GuiManager>.Instance._Root.transform);
            mInstance.Show();
            mInstance.PopulateItems();
            // This condition mirrors the one in OnClose, which removes the same four handlers.
            if(GuiSingleton<UiShop>.Instance == null || !GuiSingleton<UiShop>.Instance._StoreTab.value)
            {
               
                CGPurchaseManager.OnItemPurchaseStarted += mInstance.HandleOnItemPurchaseStarted;
                CGPurchaseManager.OnItemPurchased += mInstance.OnItemPurchased;
                CGPurchaseManager.OnItemPurchaseCancel += mInstance.OnItemPurchaseCancel;
                CGPurchaseManager.OnUnexpectedError += mInstance.OnPurchaseFailed;
            }
        }
        else if(inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogError("failed to load popup");
        }
    }

    private void PopulateItems()
    {
        // Filtering works on a cloned copy, so mMarketItems keeps its own order and content.
        List<CGMarkeItem> list = new List<CGMarkeItem>(mMarketItems.Clone() as CGMarkeItem[]);

        List<CGMarkeItem> list2 = list.FindAll((CGMarkeItem item) => 
        {
            return item._RewardingCurrencyType == StorePurchaseCurrencyType.HardCurrency;
        });

        // For example, a value of "p1;p2" allows only the packs named p1 and p2.
        string miniStoreItems_GDConfig = GameDataConfig.GetString("MiniStoreItems", "mini_gold_pack_name");
        List<string> cashPackItemIDs = new List<string>(miniStoreItems_GDConfig.Split(new char[] { ';' }));  

        if(list2 != null && list2.Count > 0)
        {
            for(int i = 0; i < list2.Count; i++)
            {
                // An item is kept only if its _Name matches a configured name exactly. Independent
                // items are skipped, and so are debug items unless the ShowDebugIAPItems pref
                // exists.
                if(list2[i] != null && cashPackItemIDs.Find((string p) => p == list2[i]._Name) != null )
                {
                    if (list2[i]._IsIndependentItem)
                        continue;

					if (list2[i]._DebugItem && !PlayerPrefs.HasKey("ShowDebugIAPItems"))
						continue;

                    UiPurchaseItem item = Utilities.Instantiate<UiPurchaseItem>(_TemplateWidget, "template", _Grid.transform);
                    item.gameObject.SetActive(true);
                    if (item != null)
                    {
                        item.SetupItem(list2[i], OnPurchaseItem);
                    }
                }
            }
            _Grid.DelayedReposition();
        }
    }

    protected void OnPurchaseItem(CGMarkeItem inMarketItem)
    {
        // Without connectivity nothing is bought or granted, and a no-internet popup replaces any
        // open popup.
        if (!ConnectivityMonitor.pIsInternetAvailable)
        {
            ShowNoInternetPopUp();
            return;
        }
        // Store path: a "connecting" popup with no OK button appears, and the store purchase
        // starts half a second later. Rewards then arrive only through OnItemPurchased.
        if (UiPurchase.pPurchaseThroughStore)
        {
            if (Singleton<GuiManager>.Instance.popupPanel.isShown)
            {
                Singleton<GuiManager>.Instance.popupPanel.HidePanel();
            }
            PopupData popupData = new PopupData();
            popupData.title = "iap_purchase_title";
            popupData.message = "connecting";
            popupData.showOk = false;
            Singleton<GuiManager>.Instance.popupPanel.ShowPanel(popupData);
            StartCoroutine(WaitForPurchasePopup(inMarketItem));
        }
        else if (inMarketItem._RewardingCurrencyType == StorePurchaseCurrencyType.Energy)
        {
            EnergyManager.GetInstance().SetUnlimitedEnergyStatus(true, EnergyManager.GetInstance()._UnlimitedEnergyDurationInMin);
            UserData.AddData(UiPurchase.InAppPurchasedKey, 1);
            UserData.Save();
        }
        else
        {
            UserData.pInstance.AddCurrency(inMarketItem._RewardingCurrencyType.GetUserDataCurrencyTypeFor(), inMarketItem._RewardCount);
            UserData.AddData(UiPurchase.InAppPurchasedKey, 1);
            UserData.Save();
        }
    }

    private IEnumerator WaitForPurchasePopup(CGMarkeItem inMarketItem)
    {
        yield return new WaitForSeconds(0.5f);
        CGPurchaseManager.BuyItem(inMarketItem._ProductId, string.Empty);
    }

    private void ShowNoInternetPopUp()
    {
        if (Singleton<GuiManager>.Instance.popupPanel.isShown)
        {
            Singleton<GuiManager>.Instance.popupPanel.HidePanel();
        }
        GuiManager.ShowNoInternetPopUp(null, true, true);
    }

    public void OnStoreClick()
    {
        OnClose();
        if (GuiSingleton<UiShop>.Instance == null)
        {
            UiPurchase._SubTab = CurrencyType.HardCurrency;
            UiShop.ShowUi("Store", string.Empty);
        }
        else
        {
            UiShop.ChangeTab("Store");
            UiPurchase.ChangeSubTab(CurrencyType.HardCurrency, false);
        }
    }

    public void OnClose()
    {
        Hide();
        if(GuiSingleton<UiShop>.Instance == null || !GuiSingleton<UiShop>.Instance._StoreTab.value)
        {
            CGPurchaseManager.OnItemPurchaseStarted -= HandleOnItemPurchaseStarted;
            CGPurchaseManager.OnItemPurchased -= OnItemPurchased;
            CGPurchaseManager.OnItemPurchaseCancel -= OnItemPurchaseCancel;
            CGPurchaseManager.OnUnexpectedError -= OnPurchaseFailed;
        }
    }

    /// <summary>
    /// Only changes the text of the popup that OnPurchaseItem already showed.
    /// </summary>
    void HandleOnItemPurchaseStarted (Product obj)
    {
        if (ConnectivityMonitor.pIsInternetAvailable)
        {
            Singleton<GuiManager>.Instance.popupPanel.lblInfo.text = Localization.Get("purchase_inprogress");
        }
    }
    
    private void OnItemPurchased(Product inItem, string inText)
    {
        // If there is no connectivity when the callback arrives, nothing is granted and no popup
        // appears.
        if (ConnectivityMonitor.pIsInternetAvailable)
        {
            foreach(CGMarkeItem item in mMarketItems)
            {
                // Only the first market item whose product id matches is rewarded. An unmatched
                // product grants nothing but still shows the success popup.
                if(item._ProductId == inItem.definition.id)
                {
                    SelneRa.PushNotifications.OneSignal.OneSignalWrapper.AddTag("PayingUsers", "1");
                    SelneRa.PushNotifications.OneSignal.OneSignalWrapper.AddTag("PayingStorePacks", "1");
                    UserData.AddData(UiPurchase.InAppPurchasedKey, 1);
                    UserData.pInstance.AddCurrency(item._RewardingCurrencyType.GetUserDataCurrencyTypeFor(), item._RewardCount);
                    UserData.Save();

                    CGAnalyticsManager.RecordIAP(inItem, item._RewardingCurrencyType.GetUserDataCurrencyTypeFor().ToString(), item._RewardCount);

                    if (item._RewardingCurrencyType == StorePurchaseCurrencyType.Energy)
                    {
                        // For energy rewards the reward count has already been passed to
                        // AddCurrency before unlimited energy is switched on.
                        EnergyManager.GetInstance().SetUnlimitedEnergyStatus(true, EnergyManager.GetInstance()._UnlimitedEnergyDurationInMin);
                    }
                    break;
                }
            }
            if (Singleton<GuiManager>.Instance.popupPanel.isShown)
            {
                Singleton<GuiManager>.Instance.popupPanel.HidePanel();
            }
            PopupData popupData = new PopupData();
            popupData.title = "iap_purchase_title";
            popupData.message = "purchase_success";
            popupData.showOk = true;
            Singleton<GuiManager>.Instance.popupPanel.ShowPanel(popupData);
        }
    }

    private void OnOkClick()
    {
        Singleton<GuiManager>.Instance.popupPanel.HidePanel();
    }

    void OnItemPurchaseCancel(Product obj)
    {
        // A cancel shows the same failure popup as an error, passing 0 as the code.
        OnPurchaseFailed(0);
    }

    /// <summary>
    /// The code is not used; every failure shows the same message.
    /// </summary>
    void OnPurchaseFailed(int obj)
    {
        if (Singleton<GuiManager>.Instance.popupPanel.isShown)
        {
            Singleton<GuiManager>.Instance.popupPanel.HidePanel();
        }
        PopupData popupData = new PopupData();
        popupData.title = "purchase_failed";
        popupData.message = "unexpected_error";
        popupData.showOk = true;
        Singleton<GuiManager>.Instance.popupPanel.ShowPanel(popupData);
    }
}
