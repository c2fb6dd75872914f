/*
 * Runs the add-friends panel: adding a friend by typed buddy code, a row of suggested random
 * players with one-tap add, and invite/share actions. Each time the panel is enabled it fires two
 * random-player requests; each reply adds to a shared pool and counts down mLoadCount, and the
 * last one lets Merge filter and sort the pool before RefreshList fills the slots. After a friend
 * request succeeds, that player leaves the pool and only their slot is refilled with someone not
 * already on screen. The panel is loaded once into the static _Instance and re-shown on later
 * calls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SelneRa.Facebook;
using static Data;
using SelneRa;
using SelneRa.UI;

public class UiAddFriends : GuiPanel
{
    public static UiAddFriends _Instance = null;
 
    public UIInput _Input;
    public UILabel _BuddyCode;
    public UiFriendItem[] _RandomPlayers;
    /// <summary>
    /// Number of random-player replies still outstanding; Merge does nothing until this reaches
    /// zero, so both lists are in the pool before it is sorted.
    /// </summary>
    private int mLoadCount = 2;
    /// <summary>
    /// Suggestion pool shared by the load callbacks, Merge, RefreshList and the
    /// replace-after-request path.
    /// </summary>
    private List<CGPlayerInfo> mGlobalRandomPlayers = new List<CGPlayerInfo>();
    /// <summary>
    /// Read position in the pool for RefreshList; it wraps to 0 and is not reset on enable, so each
    /// refresh continues where the last one stopped.
    /// </summary>
    private int mCurrentIndex;
    /// <summary>
    /// Set when Invite needs a Facebook login first, so the login callback knows to retry the
    /// invite.
    /// </summary>
    private bool mInvitePending;
    
    public UiAddFriends ()
    {
    }
    /// <summary>
    /// Rejects an empty code or the player's own code, then a code already in the friend list; only
    /// after both checks does it show the loading cursor and send the request.
    /// </summary>
    public void OnClickAdd (string buddyCode)
    {
        if (string.IsNullOrEmpty (buddyCode) || buddyCode == UserData.pInstance.BuddyCode)
        {
            ShowMessage ("invalid_buddy_code");
        } else
        if (FriendManager.IsFriendByBuddyCode (buddyCode))
        {
            ShowMessage ("existing_buddy_code");
        } else
        {
            UiLoadingCursor.Show (true);
            // The callback treats inUserData as the buddy code, which it uses to find and replace
            // the matching suggestion slot.
            WSBuddySystem.SendBuddyRequest (OnFriendRequestSent, buddyCode, buddyCode);
        }
    }
    public void OnBuddyCodeChange (string inText)
    {
        // Compares before assigning, so the input value is written only when the text actually has
        // uppercase letters.
        if (_Input.value != inText.ToLower ())
        {
            _Input.value = inText.ToLower ();
        }
    }
    /// <summary>
    /// Any event other than PROGRESS counts as one finished request, including failures, so
    /// mLoadCount always reaches zero after both replies.
    /// </summary>
    private void OnGetGlobalRandomPlayers (WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.PROGRESS)
        {
            return;
        }
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            try
            {
                // A literal "false" body means no players; anything else is parsed as a JSON
                // array, and parse errors are logged without stopping the countdown.
                if (!(inData == "false"))
                {
                    mGlobalRandomPlayers.AddRange (new List <CGPlayerInfo> (ExtensionMethods.FromJson<CGPlayerInfo[]> (inData)));
                }
            } catch (Exception exception)
            {
                CGDebug.LogException (exception, CGDebug.Priority.High);
            }
        }
        mLoadCount--;
        Merge ();
    }
    private void Merge ()
    {
        // Waits for the second reply; with both replies empty the slots are left as they were.
        if (mLoadCount > 0 || mGlobalRandomPlayers.Count <= 0)
        {
            return;
        }
        // Drops existing friends and the player themself so suggestions are only strangers.
        mGlobalRandomPlayers = mGlobalRandomPlayers.FindAll (e => !FriendManager.IsFriendByBuddyCode (e._BuddyCode));
        mGlobalRandomPlayers.RemoveAll (e => e._UUID == UserData.GetPlayerID ());
        // Non-guests come first, newest check-in first; guests follow, oldest check-in first.
        // Example: non-guests A at 10 and B at 20, guests C at 5 and D at 15 sort as B, A, C, D.
        mGlobalRandomPlayers.Sort ((a, b) => 
            {
                if (!a._IsGuest && !b._IsGuest)
                {
                    return b._LastCheckinTime.CompareTo (a._LastCheckinTime);
                }
                if (!a._IsGuest && b._IsGuest)
                {
                    return -1;
                }
                if (!b._IsGuest && a._IsGuest)
                {
                    return 1;
                }
                return a._LastCheckinTime.CompareTo (b._LastCheckinTime);
            }
        );
        RefreshList ();
    }
    public static void ShowUi ()
    {
        if (_Instance == null)
        {
            // The cursor stays up until OnAddFriendsLoaded hides it on either completion or error.
            UiLoadingCursor.Show (true);
            ResourceManager.Load ("playwithfriendsgroup.unity3d/Panel - Addfriends", OnAddFriendsLoaded, ResourceManager.ResourceType.Object, null, true, false);
        } else
        {
            _Instance.Show (true);
        }
    }
    private static void OnAddFriendsLoaded (ResourceEvent inEvent, string inURL, object inObject, object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            _Instance = Utilities.Instantiate<UiAddFriends> (inObject, "AddFriends", Singleton<GuiManager>.Instance._StatePanels);
            _Instance.Show (true);
            UiLoadingCursor.Show (false);
        } else
        if (inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogError ("Failed to load AddFriendsPopUp", CGDebug.Mask.None, CGDebug.Priority.High);
            UiLoadingCursor.Show (false);
        }
    }
    /// <summary>
    /// Fills each slot from mCurrentIndex onward, wrapping at the end. Example: 3 slots, pool of 5,
    /// mCurrentIndex 4 gives pool entries 4, 0, 1 and leaves mCurrentIndex at 2.
    /// </summary>
    public void RefreshList ()
    {
        for (int i = 0; i < _RandomPlayers.Length; i++)
        {
            // With fewer players than slots, the remaining slots keep whatever they showed before.
            if (i >= mGlobalRandomPlayers.Count)
            {
                CGDebug.LogError ("RefreshList :: Could not find enough players to show", CGDebug.Mask.None, CGDebug.Priority.High);
                return;
            }
            if (mCurrentIndex >= mGlobalRandomPlayers.Count)
            {
                mCurrentIndex = 0;
            }
            _RandomPlayers[i].Init (mGlobalRandomPlayers[mCurrentIndex++]);
        }
    }
    private void ReplacePlayer (int index)
    {
        // The index comes from Array.FindIndex, so -1 (no slot showed the code) ends up here and
        // nothing is replaced.
        if (index < 0 || index >= mGlobalRandomPlayers.Count || mGlobalRandomPlayers.Count == 0)
        {
            CGDebug.Log ("ReplacePlayer:: Index out of range , index: " + index + ", Toatl Count : " + mGlobalRandomPlayers.Count
                , CGDebug.Mask.None );
            return;
        }
        _RandomPlayers[index].Init (GetUniquePlayer (index));
    }
    /// <summary>
    /// Returns the first pool entry whose buddy code is not shown in any slot other than
    /// indexToIgnore. Example: slots show X, Y, Z, replacing slot 1, pool [X, W, Z] gives W; null
    /// if every entry is already shown.
    /// </summary>
    private CGPlayerInfo GetUniquePlayer (int indexToIgnore)
    {
        for (int j = 0; j < mGlobalRandomPlayers.Count; j++)
        {
            bool notFound = true;
            for (int i = 0; i < _RandomPlayers.Length; i++)
            {
                if (i == indexToIgnore)
                {
                    continue;
                }
                if (_RandomPlayers[i].pFriendInfo._BuddyCode == mGlobalRandomPlayers[j]._BuddyCode)
                {
                    notFound = false;
                    break;
                }
            }
            if (notFound == true)
            {
                return mGlobalRandomPlayers[j];
            }
        }
        CGDebug.LogError ("IDEALLY we should never be here", CGDebug.Mask.None, CGDebug.Priority.High);
        return null;
    }

    /// <summary>
    /// When already logged in, it clears the pending flag, subscribes the result handler and sends
    /// invites; otherwise it logs in first and OnFBLogin calls back here.
    /// </summary>
    public void OnClickInvite ()
    {
        if (FacebookManager.pIsLoggedIn)
        {
            UiLoadingCursor.Show (true);
            mInvitePending = false;
            FacebookManager.Instance.OnSendAppInvites += OnInviteFriendsEvent;
            FacebookManager.Instance.SendAppInviteToFriends ();
        } else
        {
            mInvitePending = true;
            UiLoadingCursor.Show (true);
            FacebookManager.Instance.Login (OnFBLogin);
        }
    }
    private void OnInviteFriendsEvent (bool success)
    {
        UiLoadingCursor.Show (false);
        // Detaches itself so the next invite starts with a single subscription.
        FacebookManager.Instance.OnSendAppInvites -= OnInviteFriendsEvent;
        if (success)
        {
            NotificationPanel.ShowUI (Localization.Get ("invite_friends_success"));
            return;
        }
    }
    private void OnFBLogin (bool success)
    {
        FacebookManager.Instance.OnLogin -= OnFBLogin;
        UiLoadingCursor.Show (false);
        if (!success)
        {
            Singleton<GuiManager>.Instance.popupPanel.ShowPanel (Localization.Get ("fb_conn_failed"), string.Empty, null, string.Empty, null, false, false, true, null, false, Localization.Get ("tournament_title_info"));
        } else
        if (mInvitePending)
        {
            // Login has just succeeded, so this second call takes the logged-in branch and clears
            // mInvitePending.
            OnClickInvite ();
        }
    }
    private void OnFriendRequestSent (WebServiceEvent inEvent, string inData, object inUserData)
    {
        UiLoadingCursor.Show (false);
        if (inEvent == WebServiceEvent.ERROR)
        {
            ShowMessage ("invalid_buddy_code");
        } else
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            NotificationPanel.ShowUI (Localization.Get ("friend_request_sent"));
            string buddyCode = inUserData as string;
            // The code is removed from the pool before replacing, so GetUniquePlayer cannot hand
            // the same player back.
            mGlobalRandomPlayers.RemoveAll (e => e._BuddyCode == buddyCode);
            ReplacePlayer (Array.FindIndex (_RandomPlayers, e => e != null && e.pFriendInfo != null && e.pFriendInfo._BuddyCode == buddyCode));
            RecordFriendRequestEvent ();
        }
    }
    private void RecordFriendRequestEvent ()
    {
        Dictionary<string, object> dictionary = new Dictionary<string, object> ();
        dictionary.Add (CGAnalyticEventsData.pInstance._FriendRequestInvite_Params, "friend_request sent");
        CGAnalyticsManager.SendCustomEvent (CGAnalyticEventsData.pInstance._FriendRequestViaBuddyCode_Event, dictionary);
    }
    private void ShowMessage (string key)
    {
        Singleton<GuiManager>.Instance.popupPanel.ShowPanel (Localization.Get (key), string.Empty, null, string.Empty, null, false, false, true, null, false, "add_friends_info");
    }
    /// <summary>
    /// Runs every time the panel is shown: requests two random-player lists (the second with the
    /// extra false argument) and clears the input. The pool and mLoadCount are reset here first.
    /// </summary>
    private void OnEnable ()
    {
        // Pool size per request, from config with a default of 25.
        int playersToLoad = GameDataConfig.GetInt ("RandomGlobalPlayersToLoad", 25);
        // Counter and pool are reset before the requests go out, so the replies to this opening
        // count down from 2 into an empty pool.
        mLoadCount = 2;
        mGlobalRandomPlayers.Clear ();
        WSBuddySystem.GetGlobalRandomPlayers (OnGetGlobalRandomPlayers, playersToLoad);
        WSBuddySystem.GetGlobalRandomPlayers (OnGetGlobalRandomPlayers, playersToLoad, false);
        _Input.value = string.Empty;
        _BuddyCode.text = UserData.pInstance.BuddyCode;
    }
    public void OnClickAddRandom (UiFriendItem item)
    {
        OnClickAdd (item.pFriendInfo._BuddyCode);
    }

    public void OnClickShareBuddyCode ()
    {
        string shareMessage = string.Format (Localization.Get ("buddycode_share_msg"), UserData.pInstance.BuddyCode);
        NativeShare.CGSendAppInvite ("Share:", shareMessage);
    }

    /// <summary>
    /// Uses the same generic share sheet as the buddy-code share.
    /// </summary>
    public void OnClickShareOnWhatsApp ()
    {
        OnClickShareBuddyCode ();
    }
}
