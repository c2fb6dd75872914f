/*
 * Send-and-request tab of the gifting panel. On Start it sorts FriendManager's friends, copies the
 * unblocked ones into mRequestableFriends and hands them to _Menu. Show activates _ActiveGroup
 * before the base show, and Hide deactivates it after the base hide.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;
using SelneRa.Facebook;

public class GiftsSendAndRequest : GuiPanel
{
    public GameObject       _ActiveGroup;
    public GameObject       _Template;
    public GameObject       _WithFriendsGroup;
    public GameObject       _NoFriendsGroup;
    
    public GiftsSendAndRequestMenu   _Menu;     
    public UICheckbox       _SelectAll;
    
    [HideInInspector]public List<CGPlayerInfo> mRequestableFriends  = new List<CGPlayerInfo>();

    // ------------------------------------------------------------------------ METHODS
    void Start ()
    {
        AddFriends();
    }

    public override void Show(bool animate = true)
    {
        _ActiveGroup.SetActive(true);
        base.Show(animate);
    }
    
    public override void Hide(bool animate = true)
    {
        base.Hide(animate);
        _ActiveGroup.SetActive(false);
    }
    
    // ------------------------------------------------------------------------ FRIENDS METHODS
    private void AddFriends()
    {
        FriendManager.pInstance.pFriends.Sort();
        
        // Cleared first so that a repeated call doesn't append the friends twice.
        mRequestableFriends.Clear();

        for (int i = 0; i < FriendManager.pInstance.pFriends.Count; i ++)
        {
            if(FriendManager.pInstance.pFriends[i].pIsBlocked){ continue; }
            mRequestableFriends.Add(FriendManager.pInstance.pFriends[i]);
        }
        
        // The no-friends group appears only when the friend list itself is empty; if every friend
        // is blocked, the friends group still shows, with an empty menu.
        bool pFriendsAreEmpty = (FriendManager.pInstance.pFriends.Count == 0 && mRequestableFriends.Count == 0);
        _WithFriendsGroup.SetActive(!pFriendsAreEmpty);
        _NoFriendsGroup.SetActive(pFriendsAreEmpty);
        
        _Menu.PopulateItems(mRequestableFriends);

        CacheAnims();
    }

}
