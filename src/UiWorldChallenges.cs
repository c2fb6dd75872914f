/*
 * Shows how many friends are online and fills a row of slots with random global players. Start
 * subscribes to friend status changes and requests two batches of global players. Each response
 * lowers mLoadCount, and after both have ended Merge drops friends and the local player, sorts the
 * rest and fills the slots. RefreshList walks the list cyclically through mCurrentIndex, so
 * calling it again shows the next players.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;


public class UiWorldChallenges : MonoBehaviour
{

    public CGWidget _OnlineFriend;
    public UiFriendItem[] _RandomPlayers;

    List<CGPlayerInfo> mGlobalRandomPlayers = new List<CGPlayerInfo>();
    int mLoadCount = 2;

    int mCurrentIndex;
    
    private void Start()
    {
        FriendManager.OnFriendStatusChangedEvent += OnFriendListUpdated;

        int playerCount = GameDataConfig.GetInt("RandomGlobalPlayersToLoad", 25);
        WSBuddySystem.GetGlobalRandomPlayers(OnGetGlobalRandomPlayers, playerCount, true);
        WSBuddySystem.GetGlobalRandomPlayers(OnGetGlobalRandomPlayers, playerCount, false);
    }

    public void OnClickPlayWithFriends()
    {
        // Switches the parent panel to its Friends tab and lets OnTabChange update the visible
        // sections.
        GuiSingleton<UiPlayWithFriends>.Instance._FriendsBtn.value = true;
        GuiSingleton<UiPlayWithFriends>.Instance.OnTabChange();
    }

    private void OnDestroy()
    {
        FriendManager.OnFriendStatusChangedEvent -= OnFriendListUpdated;
    }

    void OnFriendListUpdated()
    {
        _OnlineFriend.gameObject.SetActive(FriendManager.pInstance.pOnlineFriends > 0);
        // Exactly one online friend uses the singular text.
        if (FriendManager.pInstance.pOnlineFriends == 1)
        {
            _OnlineFriend.SetText(string.Format(Localization.Get("active_player"), FriendManager.pInstance.pOnlineFriends));
        }
        else
        {
            _OnlineFriend.SetText(string.Format(Localization.Get("friends_online"), FriendManager.pInstance.pOnlineFriends));
        }
    }

    private void OnEnable()
    {
        OnFriendListUpdated();
    }



    void OnGetGlobalRandomPlayers(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.PROGRESS)
        {
            return;
        }

        // A failed request adds nothing but still counts as finished below.
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            try
            {
                if (Utilities.Equals(inData, "false") == false)
                {
                    mGlobalRandomPlayers.AddRange(new List<CGPlayerInfo>(inData.FromJson<CGPlayerInfo[]>()));
                }
            }
            catch (System.Exception e)
            {
                CGDebug.LogException(e, CGDebug.Priority.High);
            }
        }
        mLoadCount--;
        Merge();
    }

    void Merge()
    {

        // Waits for both requests and does nothing if no players came back, so the slots stay as
        // they were.
        if (mLoadCount <= 0 && mGlobalRandomPlayers.Count > 0)
        {
            // Remove the list of friends.
            mGlobalRandomPlayers = mGlobalRandomPlayers.FindAll(e => FriendManager.IsFriendByBuddyCode(e._BuddyCode) == false);
            mGlobalRandomPlayers.RemoveAll(e => (e._UUID == UserData.GetPlayerID()));

            // Non-guests come before guests; within each group the most recent check-in comes
            // first.
            mGlobalRandomPlayers.Sort((a,b)=>
                {
                    if (a._IsGuest == false && b._IsGuest == false)
                    {
                        return b._LastCheckinTime.CompareTo(a._LastCheckinTime);
                    }
                    else if (a._IsGuest == false && b._IsGuest == true)
                    {
                        return -1;
                    }
                    else if (b._IsGuest == false && a._IsGuest == true)
                    {
                        return 1;
                    }
                    else
                    {
                        return b._LastCheckinTime.CompareTo(a._LastCheckinTime);
                    }
                });

            RefreshList();
        }
    }

    public void RefreshList()
    {
        
        for (int i = 0; i < _RandomPlayers.Length; ++i)
        {

            // Fewer players than slots stops filling, and the remaining slots keep their previous
            // content.
            if (i >= mGlobalRandomPlayers.Count)
            {
                CGDebug.LogError("RefreshList :: Could not find enough players to show", CGDebug.Mask.None, CGDebug.Priority.High);
                break;
            }

            // Wraps around. With 25 players, 4 slots and the index at 24, slot 0 gets player 24
            // and slots 1–3 get players 0–2.
            if (mCurrentIndex >= mGlobalRandomPlayers.Count)
            {
                mCurrentIndex = 0;
            }

            _RandomPlayers[i].Init(mGlobalRandomPlayers[mCurrentIndex++]);
        }

        // Frees unused assets 5 seconds after each refresh; the method is called by name.
        Invoke("UnloadUnusedAssets", 5);

    }

    void UnloadUnusedAssets()
    {
        ResourceManager.UnloadUnusedAssets();
    }

}
