/*
 * Shows the gifting panel after hiding the panels currently on screen, and shows those panels
 * again when it closes. It also keeps a PlayerPrefs record, per gift type, of when each receiver
 * can next be sent a gift. ShowUI saves each hidden panel's _DestroyOnHide flag and counts down
 * their hidden callbacks before loading the asset bundle. OnGiftingUILoaded then instantiates and
 * shows the panel, and OnSelectClose restores the saved panels through OnHiding. The history sits
 * in static fields keyed by mCurrentGiftType, which both ShowUI and CanSendGift overwrite.
 */
using System;
using SelneRa;
using SelneRa.Facebook;
using System.Collections.Generic;
using UnityEngine;

public class GiftsPanel : GuiSingleton<GiftsPanel>
{
    /// <summary>
    /// Raised after the panel hides, with the number of gifts the inbox currently holds.
    /// </summary>
    public static Action<int>           OnClosingGiftPanel;

    public GiftsInbox   _GiftsInbox;
    public GiftsSendAndRequest _GiftsSendAndRequest;
    public GiftsInvite _GiftsInvite;

    public UIToggle _InboxTab;
    public UIToggle _SendAndReqTab;
    public UIToggle _InviteTab;


    private const string _AssetBundlePath   = "gifting.unity3d/Panel - Gifting";
    private static string mCurrentGiftType  = null; 
    /// <summary>
    /// Maps a receiver id to a time; once server time reaches it, CanSendGift allows a new gift.
    /// </summary>
    private static Dictionary<string, DateTime> mSentGiftHistory  = null;    
    /// <summary>
    /// Panels hidden by ShowUI, each paired with its original _DestroyOnHide value for restoring
    /// later.
    /// </summary>
    private static Dictionary<GuiPanel, bool> mPreviousActivePanels = new Dictionary<GuiPanel, bool>();
    private static int      mActivePanelsCount = 0;

    // ------------------------------------------------------------------------ PUBLIC
    public static string pCurrentGiftType { get { return mCurrentGiftType; } }
    public static Dictionary<string, DateTime> pSentGiftHistory { get { return mSentGiftHistory; } } 

    // ------------------------------------------------------------------------ METHODS    
    private static string pKey
    {
        get 
        {
            // History is stored separately per gift type, for example under "Sent-CASH" and
            // "Sent-ENERGY".
            return "Sent-" + pCurrentGiftType;
        }
    }
    
    protected override void Awake ()
    {
        base.Awake ();
        if(PlayerPrefs.HasKey(pKey))
        {
            mSentGiftHistory = PlayerPrefs.GetString(pKey).FromJson<Dictionary<string, DateTime>>();
            
            // Expired ids are collected first and removed in a second pass, because a dictionary
            // can't be modified while its keys are enumerated.
            List<string> toRemove = new List<string>();
            foreach (string key in mSentGiftHistory.Keys)
            {
                if(CanSendGift(key))
                    toRemove.Add(key);
            }
            
            foreach (string neededToRemove in toRemove)
            {
                mSentGiftHistory.Remove(neededToRemove);
            }
            
            toRemove = null;
        }
        else if(mSentGiftHistory != null)
        {
            mSentGiftHistory.Clear();
        }
    }
    
    public static bool CanSendGift(string uuid)
    {

        // The gift type comes from the current state machine state: CASH in MainMenu and ENERGY
        // elsewhere, which also switches the PlayerPrefs key read below.
        if(DalvarenFSM.pInstance.current.name == "MainMenu")
        {
            mCurrentGiftType = "CASH";
        }
        else
        {
            mCurrentGiftType = "ENERGY";
        }

        if(PlayerPrefs.HasKey(pKey))
        {
            mSentGiftHistory = PlayerPrefs.GetString(pKey).FromJson<Dictionary<string, DateTime>>();
        }
        else if(mSentGiftHistory != null)
        {
            mSentGiftHistory = new Dictionary<string, DateTime>();
        }
        
        // A receiver with no record can be sent a gift. Otherwise stored time minus server time
        // must be zero or less: a time 30 seconds ahead gives 30 and returns false.
        if(mSentGiftHistory != null && mSentGiftHistory.ContainsKey(uuid))
        {
            // check time.
            double seconds = (mSentGiftHistory[uuid] - ServerTime.pCurrentTime).TotalSeconds;
            
            if(seconds <= 0)
            {
                return true;
            }

            return false;
        }
        
        return true;
    }
    
    public static DateTime GetSendGiftTime(string uuid)
    {
        if(mSentGiftHistory != null && mSentGiftHistory.ContainsKey(uuid))
        {
            return mSentGiftHistory[uuid];
        }
        
        // Without a record the current server time is returned, which means the receiver can be
        // sent a gift now.
        return ServerTime.pCurrentTime;
    }
    
    public static void AddToHistory(GiftsData gd)
    {
        if(gd != null)
        {
            if(mSentGiftHistory == null)
            {
                mSentGiftHistory = new Dictionary<string, DateTime>();
            }
            
            foreach (string receiverFBId in gd.Receivers)
            {
                if(!mSentGiftHistory.ContainsKey(receiverFBId))
                {
                    mSentGiftHistory.Add(receiverFBId, gd.Time);
                }
                else
                {
                    mSentGiftHistory[receiverFBId] = gd.Time;
                }
            }
            
            // The whole dictionary is saved as JSON under the current type's key after each
            // update; a receiver already recorded gets its time replaced.
            PlayerPrefs.SetString(pKey, mSentGiftHistory.ToJson());
        }
    }
    
    protected override void OnShown ()
    {
        base.OnShown ();
        _GiftsInbox.Show();
        // When the career HUD is up, the map and HUD are hidden and the common background is shown
        // in their place.
        if(GuiSingleton<UICareerHud>.HasInstance() && GuiSingleton<UICareerHud>.Instance.isShown)
        {   
            CareerMap.HideMap();
            GuiSingleton<UICareerHud>.Instance.Hide();
            GuiSingleton<UiCommonBackground>.Instance.Show();
        }
    }
    
    // -------------------------------------------------------------------------------------------- INVITE
    public void OnSelectInviteFriends()
    {
        GameObject prefab = ResourceManager.LoadFromResources<GameObject> ("Panel - InviteFriends");
        if (prefab != null)
        {
            GameObject go = GameObject.Instantiate (prefab) as GameObject;
            go.transform.parent          = Singleton<GuiManager>.Instance._OverlayPanels;
            go.transform.localPosition   = Vector3.zero;
            go.transform.localScale      = Vector3.one;
            
            InviteFriends panel         = go.GetComponent<InviteFriends>();
            panel.Show();
            panel.OnHide                      += OnSendGiftsClosed;
            // This panel is deactivated while the invite panel is open, and OnSendGiftsClosed
            // reactivates it on the invite panel's OnHide.
            gameObject.SetActive(false);
        }       
    }

    private void OnSendAppInvitesCallback(bool status)
    {
        // A successful app invite awards hard currency from InviteFriendReward, 500 when unset.
        if(status)
            PlayerIOManager.UserData.AddCurrency(CurrencyType.HardCurrency, GameDataConfig.GetInt("InviteFriendReward", 500));
    }

    // -------------------------------------------------------------------------------------------- OVERRIDE
    public void OnSelectClose()
    {
        OnDidHide += OnHiding;
        Hide();
    }
    
    private void OnHiding (GuiPanel panel)
    {
        OnDidHide -= OnHiding;
        foreach (GuiPanel p in mPreviousActivePanels.Keys)
        {
            // Each saved panel gets back its own _DestroyOnHide value before it is shown again.
            p._DestroyOnHide = mPreviousActivePanels[p];
            p.Show();
        }
    }

    protected override void OnHidden ()
    {
        base.OnHidden ();
        if(OnClosingGiftPanel != null)
            OnClosingGiftPanel(_GiftsInbox.GetCurrentGiftsCount());
    }

    private void OnSendGiftsClosed()
    {
        gameObject.SetActive(true);
    }
    
    protected override void OnDestroy ()
    {
        base.OnDestroy ();
        // Releases the gifting asset bundle that ShowUI loaded.
        ResourceManager.Unload(_AssetBundlePath);
    }

    // --------------------------------------------------------------------------------------------- TABS
    public void OnTabChange()
    {
        _GiftsInbox.Hide();
        _GiftsSendAndRequest.Hide();
        _GiftsInvite.Hide();


        // All tabs are hidden first. Then the first tab whose toggle is on is shown, checked in
        // the order inbox, send-and-request, invite.
        if(_InboxTab.value)
        {
            _GiftsInbox.Show();
        }
        else if(_SendAndReqTab.value)
        {
            _GiftsSendAndRequest.Show();
        }
        else if(_InviteTab.value)
        {
            _GiftsInvite.Show();
        }
    }
     
    // --------------------------------------------------------------------------------------------- STATIC
    public static void ShowUI(string giftType)
    {
        mCurrentGiftType    = giftType;
            
        mPreviousActivePanels = new Dictionary<GuiPanel, bool>();
        List<GuiPanel> tmp = new List<GuiPanel>(GuiPanel.activePanels);
        // The snapshot leaves out null, inactive and unshown panels, along with the transition
        // panel, common background and top bar, which stay on screen.
        tmp.RemoveAll(panel => panel == null || 
                               !panel.gameObject.activeInHierarchy ||
                               panel == Singleton<GuiManager>.Instance._TransitionPanel ||
                               panel == GuiSingleton<UiCommonBackground>.Instance ||
                               panel == GuiSingleton<UiTopBar>.Instance ||
                               !panel.isShown || !panel.gameObject.activeInHierarchy);

        mActivePanelsCount = tmp.Count;
        // With nothing to hide, the bundle loads at once because no hidden callback will arrive.
        if(tmp.Count == 0)
        {
            ResourceManager.Load(_AssetBundlePath, OnGiftingUILoaded, ResourceManager.ResourceType.Object);
        }
        for (int i = 0; i < tmp.Count; i ++)
        {
            mPreviousActivePanels.Add(tmp[i], tmp[i]._DestroyOnHide);
            tmp[i].OnDidHide += OnActivePanelsHidden;
            // Destroy-on-hide is switched off so the panel survives being hidden and can be shown
            // again on close. Example: hiding two panels sets the count to 2, and the second
            // OnDidHide brings it to 0 and starts the load.
            tmp[i]._DestroyOnHide = false;
            tmp[i].Hide();
        }
    }
    
    private static void OnActivePanelsHidden(GuiPanel panelHidden)
    {
        mActivePanelsCount --;
        panelHidden.OnDidHide -= OnActivePanelsHidden;
        if(mActivePanelsCount == 0)
        {
            // If no panels were active the count starts at zero, this handler never runs, and
            // ShowUI loads the panel itself.
            ResourceManager.Load(_AssetBundlePath, OnGiftingUILoaded, ResourceManager.ResourceType.Object);
        }
    }
    
    private static void OnGiftingUILoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
    {
        if(inEvent == ResourceEvent.COMPLETE)
        {
            GiftsPanel panel                    = Utilities.Instantiate<GiftsPanel>(inObject, "Panel - Gifting", 
                                                                                    Singleton<GuiManager>.Instance._Root.transform);

            panel.Show();

            // The loading cursor is cleared on both completion and error.
            UiLoadingCursor.Show(false);
        }
        else if(inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogError("Failed to load : " + inURL);
            UiLoadingCursor.Show(false);
        }
    }

    public void OnRequestGift()
    {
        // Switches to the send-and-request tab unless it is already selected.
        if(_SendAndReqTab.value == false)
            _SendAndReqTab.value = true;
    }
}
