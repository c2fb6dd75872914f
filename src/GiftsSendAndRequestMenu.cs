/*
 * Runs the friend list used to send gifts and requests, with two friends per row widget.
 * PopulateItems sorts the given players so those who can be sent a gift now come first, builds the
 * rows, and binds row i to players 2i and 2i+1; SetNextItemInMenu rebinds a row the same way.
 * Selection lives in mSelectedFriends and mFilteredFriends rather than in the rows, and each bind
 * copies it into the player's _IsChecked flag. The select-all box, the search box and the send
 * button all update these lists, and a successful send rebuilds the rows from mPlayers.
 */
using System;
using System.Collections.Generic;
using SelneRa;
using SelneRa.Gameplay.Achievements;
using UnityEngine;

public class GiftsSendAndRequestMenu : CGUIMenu
{
    public GiftsSendAndRequest _UI;
    public UIButton _SendAndRequestBtn;

    /// <summary>
    /// Players chosen to receive a gift. They stay selected through searches and row rebinding, and
    /// OnClickSendAndRequest sends to them even when no row shows them.
    /// </summary>
    private List<CGPlayerInfo> mSelectedFriends = new List<CGPlayerInfo>();
    private List<CGPlayerInfo> mPlayers;
    /// <summary>
    /// Players marked while a list is shown. During a search, select-all is on only when this list
    /// holds as many players as the shown list.
    /// </summary>
    private List<CGPlayerInfo> mFilteredFriends = new List<CGPlayerInfo>();
    /// <summary>
    /// Result of the last name search; it stays empty when the search text is empty.
    /// </summary>
    private List<CGPlayerInfo> mSearchedList = new List<CGPlayerInfo>();
    /// <summary>
    /// Number of players on rows that could be sent a gift when Start ran, lowered by one per
    /// receiver sent. Select-all compares the selected count with it.
    /// </summary>
    private int mSendableFriendsCount;

    public override GameObject CreateWidget()
    {
        GameObject widget = base.CreateWidget();

        // Every checkbox in the new row forwards its drag and scroll events to this menu's OnDrag,
        // OnDragOver and OnScroll handlers, so gestures that start on a checkbox still reach the
        // menu.
        GiftsSendAndRequestItem sItem = widget.GetComponent<GiftsSendAndRequestItem>();
        if(sItem != null && sItem._InviteItems != null)
        {
            foreach(GiftItem gItem in sItem._InviteItems)
            {
                UIEventListener.Get(gItem._CheckBox.gameObject).onDrag += OnDrag;
                UIEventListener.Get(gItem._CheckBox.gameObject).onDragEnd += OnDragOver;
                UIEventListener.Get(gItem._CheckBox.gameObject).onDragOut += OnDragOver;
                UIEventListener.Get(gItem._CheckBox.gameObject).onDragOver += OnDragOver;
                UIEventListener.Get(gItem._CheckBox.gameObject).onScroll += OnScroll;
            }
        }

        return widget;
    }

    public void PopulateItems(List<CGPlayerInfo> inPlayers)
    {
        ClearMenu();

        mFilteredFriends.Clear();
        if(inPlayers != null)
        {
            // Players with no gift from them waiting in the inbox who can be sent one now are
            // ordered first, because true compares greater than false and p2 is compared with p1.
            // List.Sort is not stable, so the order within each group may change between calls.
            inPlayers.Sort((p1, p2) => {
                bool p1CanSend = (GuiSingleton<GiftsPanel>.Instance._GiftsInbox.pAllGifts.Find( e => e.SenderUUID == p1._UUID) == null && GiftsPanel.CanSendGift(p1._UUID));
                bool p2CanSend = (GuiSingleton<GiftsPanel>.Instance._GiftsInbox.pAllGifts.Find( e => e.SenderUUID == p2._UUID) == null && GiftsPanel.CanSendGift(p2._UUID));
                return p2CanSend.CompareTo(p1CanSend);
            } );

            mPlayers = inPlayers;
            // Two players share one row, so 10 players give 5 and 9 give 4.
            mMaxItems = Mathf.FloorToInt(mPlayers.Count / 2f);

            // With select-all on, a newly shown list is selected at once: sendable players without
            // a waiting gift join mSelectedFriends, and every player joins mFilteredFriends.
            if (_UI._SelectAll.isChecked)
            {
                foreach (CGPlayerInfo user in mPlayers)
                {
                    if (!mSelectedFriends.Contains(user) && 
                        GuiSingleton<GiftsPanel>.Instance._GiftsInbox.pAllGifts.Find(e => e.SenderUUID == user._UUID) == null && GiftsPanel.CanSendGift(user._UUID))
                    {
                        mSelectedFriends.Add(user);
                    }
                    if (!mFilteredFriends.Contains(user))
                    {
                        mFilteredFriends.Add(user);
                    }
                }
            }
        }

        // Row index i shows players 2i and 2i+1. With 7 players, row 3 gets player 6 and an empty
        // second slot; indexes past the player count add no row.
        for (int index = 0; index < mItemsInMenu + _BufferItemsCount; index++)
        {
            int player1ID = index * 2;
            if (mPlayers.Count > player1ID)
            {
                GameObject child = AddTemplateWidget();
                GiftsSendAndRequestItem sendAndRequestItem = child.GetComponent<GiftsSendAndRequestItem>();

                CGPlayerInfo player1 = mPlayers[player1ID];
                CGPlayerInfo player2 = null;
                player1ID++;
                if (mPlayers.Count > player1ID)
                {
                    player2 = mPlayers[player1ID];
                }

                if(player1 != null)
                {
                    // The _IsChecked flag is rewritten from mSelectedFriends on every bind, so the
                    // list, not the player object, decides the check.
                    if (mSelectedFriends.Contains(player1))
                    {
                        player1._IsChecked = true;
                    }
                    else
                    {
                        player1._IsChecked = false;
                    }
                }

                if (player2 != null)
                {
                    if (mSelectedFriends.Contains(player2))
                    {
                        player2._IsChecked = true;
                    }
                    else
                    {
                        player2._IsChecked = false;
                    }
                }
                sendAndRequestItem.Reset();
                sendAndRequestItem.Init(player1, player2, _UI._SelectAll, HandleOnChecked);

                CGWidget widget = child.GetComponent<CGWidget>();
                if(widget != null)
                {
                    // This stored index is what SetNextItemInMenu later turns back into player
                    // positions.
                    widget.SetIndex(index);
                }
                child.name = index.ToString();
                child.SetActive(true);
            }

        }

        _Grid.Reposition();
        _ScrollView.ResetPosition();

        // The send button state depends on the rows just built, so it is computed last.
        UpdateButtonStatus();
    }

    public void HandelOnItemSelected(GiftItem inItem, bool inChecked)
    {
        if (inItem != null && inItem._Player != null)
        {
            // Checking adds the player to both lists at most once; unchecking removes the player
            // from both.
            if (inChecked)
            {
                if (!mSelectedFriends.Contains(inItem._Player))
                {
                    mSelectedFriends.Add(inItem._Player);
                }

                if (!mFilteredFriends.Contains(inItem._Player))
                {
                    mFilteredFriends.Add(inItem._Player);
                }
            }
            else if (!inChecked)
            {
                if (mSelectedFriends.Contains(inItem._Player))
                {
                    mSelectedFriends.Remove(inItem._Player);
                }

                if (mFilteredFriends.Contains(inItem._Player))
                {
                    mFilteredFriends.Remove(inItem._Player);
                }
            }
        }

        // The button is enabled as soon as any player is selected, including players not on
        // screen.
        _SendAndRequestBtn.isEnabled = mSelectedFriends.Count > 0;

        // Without a search, when the search matched every sendable friend, or while select-all is
        // on, select-all tracks the selected count against mSendableFriendsCount: 4 selected of 4
        // sendable keeps it on, and unchecking one turns it off. Otherwise it tracks whether every
        // shown player is in mFilteredFriends.
        if (mSearchedList.Count == 0 || mSearchedList.Count == mSendableFriendsCount || _UI._SelectAll.isChecked)
        {
            _UI._SelectAll.isChecked = mSelectedFriends.Count == mSendableFriendsCount;
        }
        else
        {
            _UI._SelectAll.isChecked = mFilteredFriends.Count == mPlayers.Count;
        }
    }

    public void OnFriendNameUpdate(string nameText)
    {
        mSearchedList.Clear();
        // Matching ignores case and finds the text anywhere in the name, so "an" matches "Daniel"
        // and "ANA". The search always runs over _UI.mRequestableFriends, not over an earlier
        // result.
        if (!string.IsNullOrEmpty(nameText))
        {
            mPlayers = _UI.mRequestableFriends;
            foreach (CGPlayerInfo user in mPlayers)
            {
                if (user.Name.ToLower().Contains(nameText.ToLower()))
                {
                    mSearchedList.Add(user);
                }
            }
            
        }

        // Empty text shows the full requestable list again; PopulateItems then replaces mPlayers
        // with whichever list it is given.
        if(nameText.Length == 0)
        {
            PopulateItems(_UI.mRequestableFriends);
        }
        else
        {
            PopulateItems(mSearchedList);
        }
    }

    protected override void SetNextItemInMenu(CGWidget inWidget)
    {
        // The base class runs first, then the row is rebound from its own index: index 2 shows
        // players 4 and 5, and a slot past the end gets null.
        base.SetNextItemInMenu(inWidget);
        if (inWidget != null)
        {
            GiftsSendAndRequestItem sendAndRequestItem = inWidget.GetComponent<GiftsSendAndRequestItem>();
             
            int index = inWidget.GetIndex() * 2;
            CGPlayerInfo player1 = null;
            CGPlayerInfo player2 = null;

            if (mPlayers.Count > index)
            {
                player1 = mPlayers[index ];
            }
            index++;

            if (mPlayers.Count > index)
            {
                player2 = mPlayers[index];
            }

            if (player1 != null)
            {
                if (mSelectedFriends.Contains(player1))
                {
                    player1._IsChecked = true;
                }
                else
                {
                    player1._IsChecked = false;
                }
            }

            if (player2 != null)
            {
                if (mSelectedFriends.Contains(player2))
                {
                    player2._IsChecked = true;
                }
                else
                {
                    player2._IsChecked = false;
                }
            }
            sendAndRequestItem.Reset();
            inWidget.name = inWidget.GetIndex().ToString();
            sendAndRequestItem.Init(player1, player2, _UI._SelectAll, HandleOnChecked);
        }
    }

    /// <summary>
    /// Rows receive this callback when bound. Its body is empty, so a check made in a row changes
    /// no list through it.
    /// </summary>
    private void HandleOnChecked(CGPlayerInfo inplayer, bool inStatus)
    {
    }

    public void OnClickSelectAll()
    {
        // Only rows that currently exist are updated. A box is checked only if select-all is on,
        // the player can be sent a gift now, and the item reports itself enabled.
        foreach (CGWidget widget in mChildWidgets)
        {
            GiftsSendAndRequestItem sendAndRequestItem = widget.GetComponent<GiftsSendAndRequestItem>();
            for (int i = 0; i < sendAndRequestItem._InviteItems.Count; i++)
            {
                sendAndRequestItem._InviteItems[i]._CheckBox.isChecked = _UI._SelectAll.isChecked && GiftsPanel.CanSendGift(sendAndRequestItem._InviteItems[i]._Player._UUID) && sendAndRequestItem._InviteItems[i].IsEnabled();
            }
        }

        // Turning select-all off clears both lists, dropping selections on rows not shown as well.
        // Turning it on adds every sendable player in mPlayers without a waiting gift to
        // mSelectedFriends, and every player to mFilteredFriends.
        if (!_UI._SelectAll.isChecked)
        {
            mFilteredFriends.Clear();
            mSelectedFriends.Clear();
        }
        else
        {
            foreach (CGPlayerInfo user in mPlayers)
            {
                if (!mSelectedFriends.Contains(user) && 
                    GuiSingleton<GiftsPanel>.Instance._GiftsInbox.pAllGifts.Find(e => e.SenderUUID == user._UUID) == null && GiftsPanel.CanSendGift(user._UUID))
                {
                    mSelectedFriends.Add(user);
                }
                if (!mFilteredFriends.Contains(user))
                {
                    mFilteredFriends.Add(user);
                }
            }
        }

        UpdateButtonStatus();
    }

    public void OnClickSendAndRequest()
    {
        GiftsData giftData = new GiftsData();
        giftData.ID = System.Guid.NewGuid().ToString();
        giftData.SenderUUID = Utilities.GetUUID();
        giftData.SenderName = UserData.GetName();
        giftData.RequestType = GiftsData.GiftRequestType.Sent;
        giftData.Data = GiftsPanel.pCurrentGiftType;
        giftData.Receivers = new List<string>();
        // The next send time is server time plus a wait in minutes from the game config. CASH uses
        // GiftCashWaitTime and any other type uses GiftEnergyWaitTime; the default is 1440
        // minutes, one day.
        giftData.Time = SelneRa.ServerTime.pCurrentTime.AddMinutes(SelneRa.GameDataConfig.GetInt(GiftsPanel.pCurrentGiftType == "CASH" ? "GiftCashWaitTime" : "GiftEnergyWaitTime", 1440));

        foreach (CGWidget widget in mChildWidgets)
        {
            // Receivers are gathered first from the visible widgets; selected friends that are not
            // bound to a row are added from mSelectedFriends after this loop.
            GiftItem[] items = widget.GetComponentsInChildren<GiftItem>();
            if (items != null && items.Length > 0)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    if (items[i]._CheckBox.isChecked && items[i].IsEnabled())
                    {
                        if (mSelectedFriends.Contains(items[i]._Player))
                        {
                            mSelectedFriends.Remove(items[i]._Player);
                        }

                        if (mFilteredFriends.Contains(items[i]._Player))
                        {
                            mFilteredFriends.Remove(items[i]._Player);
                        }
                        // Each receiver taken lowers the sendable count that select-all compares
                        // against.
                        mSendableFriendsCount--;

                        giftData.Receivers.Add(items[i]._Player._UUID);
                    }
                }
            }
                
        }

        // Selected players not found on a visible checked row are added here. UUIDs already listed
        // are skipped, so this loop adds no UUID twice.
        foreach (CGPlayerInfo player in mSelectedFriends)
        {
            if (player != null && !giftData.Receivers.Contains(player._UUID))
            {
                mFilteredFriends.Remove(player);
                mSendableFriendsCount--;
                giftData.Receivers.Add(player._UUID);
            }
        }
        // Clears every player just sent to from the selection.
        mSelectedFriends.RemoveAll(p => p != null && giftData.Receivers.Contains(p._UUID));

        // With no receivers, nothing is sent, no transition panel shows and no achievement counts.
        if (giftData.Receivers.Count > 0)
        {
            GuiManager.ShowTransitionPanel("sending", UiTransitionPanel.TextPriority.Overridable);
            WSGiftingSystem.SendGiftRequest(OnSendGift, giftData.ToJson(), giftData);
            if (GiftsPanel.pCurrentGiftType == "CASH")
                CGGooglePlayAchievementManager.Instance.IncrementAchievement(GooglePlayAchievements.EmpireOfCashSentGifts, giftData.Receivers.Count);
            else if(GiftsPanel.pCurrentGiftType == "ENERGY")
                CGGooglePlayAchievementManager.Instance.IncrementAchievement(GooglePlayAchievements.LordOfTheFieldSendEnergyGift, giftData.Receivers.Count);
            // Achievements count one per receiver, so three friends add 3.
            CGAchievementManager.SetAchievement(AchievementType.SendGifts, giftData.Receivers.Count);
        }
    }

    private void OnSendGift(SelneRa.WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == SelneRa.WebServiceEvent.COMPLETE)
        {
            GuiManager.HideTransitionPanel();
            // The service signals success by answering the text "true". Any other answer shows the
            // failure text, whose key is "send_failed" joined directly to the gift type, e.g.
            // "send_failedCASH".
            if (Utilities.Equals(inData, "true"))
            {
                NotificationPanel.ShowUI(Localization.Get("sent_" + GiftsPanel.pCurrentGiftType));
                GiftsPanel.AddToHistory(inUserData as GiftsData);
                // BroadcastMessage calls OnGiftSent on this object and its children;
                // DontRequireReceiver lets the call pass where no component has that method.
                gameObject.BroadcastMessage("OnGiftSent", SendMessageOptions.DontRequireReceiver);
                UpdateButtonStatus();
                // Rebuilding from mPlayers rebinds every row to the now smaller selection.
                PopulateItems(mPlayers);
            }
            else
            {
                NotificationPanel.ShowUI(Localization.Get("send_failed" + GiftsPanel.pCurrentGiftType));
            }

        }
        else if (inEvent == SelneRa.WebServiceEvent.ERROR)
        {
            // On a service error only the transition panel is hidden; no message is shown.
            GuiManager.HideTransitionPanel();
        }
    }

    private void UpdateButtonStatus()
    {
        bool sendable = false;
        // The button turns on only if some player in mPlayers can be sent a gift now and some
        // visible row has a checked, enabled item; the first such item returns early. In every
        // other case the button ends disabled.
        for(int i = 0; i < mPlayers.Count ; i++)
        {
            if (GiftsPanel.CanSendGift(mPlayers[i]._UUID))
            {
                sendable = true;
                break;
            }
        }

        if (sendable)
        {
            foreach (CGWidget widget in mChildWidgets)
            {
                GiftItem[] items = widget.GetComponentsInChildren<GiftItem>();
                if (items != null && items.Length > 0)
                {
                    for (int i = 0; i < items.Length; i++)
                    {
                        if (items[i]._CheckBox.isChecked && items[i].IsEnabled())
                        {
                            _SendAndRequestBtn.isEnabled = true;
                            return;
                        }
                    }
                }

            }
        }

        _SendAndRequestBtn.isEnabled = false;
    }

    private void Start()
    {
        // Counts, once at Start, the items on the rows that exist then which are enabled and whose
        // player has no gift waiting in the inbox. Players on rows not yet built are not counted.
        mSendableFriendsCount = 0;
        foreach (CGWidget widget in mChildWidgets)
        {
            GiftsSendAndRequestItem sarItem = widget.GetComponent<GiftsSendAndRequestItem>();
            for (int i=0; i< sarItem._InviteItems.Count ; i++)
            {
                bool sendable = sarItem._InviteItems[i].IsEnabled();
                GiftsData pastSentGift = GuiSingleton<GiftsPanel>.Instance._GiftsInbox.pAllGifts.Find( e => e.SenderUUID == sarItem._InviteItems[i]._Player._UUID);
                if (pastSentGift != null)
                {
                    sendable = false;
                }
                if (sendable)
                {
                    mSendableFriendsCount++;
                }
            }
        }
    }

    public void OnClickAddFriends()
    {
        UiAddFriends.ShowUi();
    }
}
