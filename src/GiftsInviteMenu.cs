/*
 * Drives a scrolling two-column list of invitable friends with per-friend checkboxes, a select-all
 * checkbox, name search and invite sending. PopulateItems builds rows from the current list, and
 * SetNextItemInMenu rebinds recycled rows as the list scrolls. Both read check states from
 * mSelectedFriends, so a choice survives recycling and repopulation. HandelOnItemSelected and
 * OnSelectAll edit the selection, and SearchByText swaps the displayed list. OnClickSendInvites
 * subscribes to FacebookManager's invite event before sending, and OnInviteFriendsEvent
 * unsubscribes, drops the invited users and rebuilds the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelneRa;
using SelneRa.Facebook;

public class GiftsInviteMenu : CGUIMenu
{
    /// <summary>
    /// Select-all checkbox; it is handed to every row and is kept in step with the selection by
    /// HandelOnItemSelected.
    /// </summary>
    public UICheckbox       _CheckBox;
    
    /// <summary>
    /// The list currently shown, either FacebookManager's full invitable list or the latest search
    /// results; row i displays entries 2i and 2i+1.
    /// </summary>
    private List<User>      mInvitableUsers;
    /// <summary>
    /// Users chosen for invite; membership here decides each checkbox's state whenever a row is
    /// built or rebound.
    /// </summary>
    private List<User>      mSelectedFriends    = new List<User>();
    /// <summary>
    /// Receives the same additions and removals as mSelectedFriends; its count is compared with
    /// mInvitableUsers to decide whether select-all stays checked.
    /// </summary>
    private List<User>      mFilteredFriends    = new List<User>();
    private List<User>      mSearchedList       = new List<User>();
    
    // --------------------------------------------------------------------------------------------- PUBLIC METHODS
    public override UnityEngine.GameObject CreateWidget()
	{
		// Drag and scroll events that start on each row's checkboxes are routed to the menu's
		// OnDrag, OnDragOver and OnScroll handlers.
		UnityEngine.GameObject widget = base.CreateWidget();
		GiftsInviteItem item = widget.GetComponent<GiftsInviteItem>();

		if(item != null && item._InviteItems != null)
		{
			foreach (InviteFriendItem child in item._InviteItems)
			{
				UIEventListener.Get(child._CheckBox.gameObject).onDrag += OnDrag;
				UIEventListener.Get(child._CheckBox.gameObject).onDragEnd += OnDragOver;
				UIEventListener.Get(child._CheckBox.gameObject).onDragOut += OnDragOver;
				UIEventListener.Get(child._CheckBox.gameObject).onDragOver += OnDragOver;
				UIEventListener.Get(child._CheckBox.gameObject).onScroll += OnScroll;
			}
		}
		
		return widget;
	}
    
    // Populate the menu with rows in list
    public void PopulateItems (List<User> leaderboard)
    {
        // Clear old items from the page
        ClearMenu();

        if (leaderboard != null)
        {
            // Update max items
            mInvitableUsers = leaderboard;
            // Two users share a row, so the row count rounds up: 5 users give CeilToInt(2.5) = 3
            // rows, the last holding user 4 and an empty second slot.
            mMaxItems = UnityEngine.Mathf.CeilToInt(mInvitableUsers.Count / 2f);

            // populate the items in the menu
            if (_CheckBox.isChecked)
            {
                // While select-all is on, every user in the new list joins the selection; the
                // Contains checks keep both lists free of duplicates.
                foreach (var user in mInvitableUsers)
                {
                    if (!mSelectedFriends.Contains(user))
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

        // Only the visible rows plus a buffer are created, and later rows reuse these widgets
        // through SetNextItemInMenu. A null argument leaves the previous list in place and lays it
        // out again.
        for (int i = 0; i < mItemsInMenu + _BufferItemsCount; i++)
        {
            int itemIndex = i * 2;
            // Add friend only if available
            if (mInvitableUsers.Count > itemIndex)
            {
                // Create Item
                UnityEngine.GameObject go = AddTemplateWidget();
                GiftsInviteItem item = go.GetComponent<GiftsInviteItem>();
                User data = mInvitableUsers[itemIndex];
                // The second slot stays null when the list has an odd count and this is its last
                // row.
                User data2 = null;
                itemIndex++;
                if (mInvitableUsers.Count > itemIndex)
                {
                    data2 = mInvitableUsers[itemIndex];
                }

                bool isChecked1 = false;
                bool isChecked2 = false;

                if (data != null && mSelectedFriends.Contains(data)) { isChecked1 = true; }
                if (data2 != null && mSelectedFriends.Contains(data2)) { isChecked2 = true; }

                // Populate it with user data
                item.Init(data, isChecked1, data2, isChecked2, _CheckBox, HandleOnChecked);

                CGWidget widget = go.GetComponent<CGWidget>();
                if (widget != null)
                {
                    // SetNextItemInMenu reads this index back to pick the users for a recycled
                    // widget.
                    widget.SetIndex(i);
                }

                go.name = i.ToString();
                go.SetActive(true);
            }
        }
        
        // Arrange grid.
        _Grid.DelayedReposition();
        _ScrollView.ResetPosition();
    }
    
    private void HandleOnChecked(User inUser, bool inChecked)
    {
        
    }
    
    private void OnEnable()
    {
        PopulateItems(FacebookManager.Instance.InvitableFriends);
    }

    public void HandelOnItemSelected(InviteFriendItem inItem, bool inChecked)
    {
        if (inItem != null && inItem.mFacebookUser != null)
        {
            if (inChecked)
            {
                if (!mSelectedFriends.Contains(inItem.mFacebookUser))
                {
                    mSelectedFriends.Add(inItem.mFacebookUser);
                }

                if (!mFilteredFriends.Contains(inItem.mFacebookUser))
                {
                    mFilteredFriends.Add(inItem.mFacebookUser);
                }
            }
            else
            {
                if (mSelectedFriends.Contains(inItem.mFacebookUser)) 
                { 
                    mSelectedFriends.Remove(inItem.mFacebookUser); 
                }

                if (mFilteredFriends.Contains(inItem.mFacebookUser)) 
                { 
                    mFilteredFriends.Remove(inItem.mFacebookUser); 
                }
            }

            // Select-all is re-evaluated only when no search narrows the list, when the search
            // matched every invitable friend, or when the box is already checked and may need
            // clearing. Example: with 10 users shown and all 10 selected it stays checked;
            // unchecking one leaves 9 of 10 and clears it.
            if(mSearchedList.Count == 0 || 
               mSearchedList.Count == FacebookManager.Instance.InvitableFriends.Count || 
               _CheckBox.isChecked)
            {
                _CheckBox.isChecked = mFilteredFriends.Count == mInvitableUsers.Count;
            }
        }
    }
    
    protected override void SetNextItemInMenu(CGWidget inWidget)
    {
        base.SetNextItemInMenu(inWidget);
        
        if(inWidget != null)
        {
            GiftsInviteItem item = inWidget.GetComponent<GiftsInviteItem>();
            // Uses the same pairing as PopulateItems: a widget with index 3 shows users 6 and 7,
            // and either is null when it lies beyond the list.
            int index = inWidget.GetIndex() * 2;
            User user1 = null;
            User user2 = null;

            // find first user
            if(mInvitableUsers.Count > index)
            {
                user1 = mInvitableUsers[index];
            }
            
            index ++;

            // find second user
            if(mInvitableUsers.Count > index)
            {
                user2 = mInvitableUsers[index];
            }

            // populate item
            item.Reset();
            inWidget.name = inWidget.GetIndex().ToString();
            bool isChecked1 = false, isChecked2 = false;
            if (user1 != null && mSelectedFriends.Contains(user1)) { isChecked1 = true; }
            if (user2 != null && mSelectedFriends.Contains(user2)) { isChecked2 = true; }

            item.Init(user1, isChecked1, user2, isChecked2, _CheckBox, HandleOnChecked);
        }
    }
    
    public void OnFriendNameUpdate(string nameText)
    {
        StopCoroutine("SearchByText");
        StartCoroutine(SearchByText (nameText));
    }

    /// <summary>
    /// Waits 0.2 seconds, then keeps users whose first or last name contains the text, ignoring
    /// case; a null last name is skipped. Example: "an" matches Anna and Dan.
    /// </summary>
    IEnumerator SearchByText(string nameText)
    {
        yield return new UnityEngine.WaitForSeconds (0.2f);
        
        mSearchedList.Clear();
        
        if(!string.IsNullOrEmpty(nameText))
        {
            // Matching always runs against the full invitable list, not against the previous
            // results.
            mInvitableUsers = FacebookManager.Instance.InvitableFriends;
            
            foreach (User _user in mInvitableUsers)
            {
                if( _user.FirstName.ToLower().Contains(nameText.ToLower()) ||
                   (_user.LastName != null && _user.LastName.ToLower().Contains(nameText.ToLower())) )
                {
                    mSearchedList.Add(_user);
                }
            }
        }
        
        // Empty text restores the full list, while text with no match shows an empty one.
        if(nameText.Length == 0)
        {
            PopulateItems(FacebookManager.Instance.InvitableFriends);
        }
        else
        {
            PopulateItems(mSearchedList);
        }
        
        _Grid.Reposition();
        _ScrollView.ResetPosition();
    }

    /// <summary>
    /// Copies the select-all state to every checkbox on the built rows, then clears the selection
    /// or adds every user in the displayed list, so during a search only the matches are added.
    /// </summary>
    public void OnSelectAll()
    {
       
        foreach (CGWidget item in mChildWidgets)
        {
            UICheckbox[] boxes = item.GetComponentsInChildren<UICheckbox>();
            if(boxes != null && boxes.Length > 0)
            {
                for (int i = 0; i < boxes.Length; i ++)
                {
                    boxes[i].isChecked = _CheckBox.isChecked;    
                }
            }
        }

        if(!_CheckBox.isChecked)
        {
            mFilteredFriends.Clear();
            mSelectedFriends.Clear();
        }
        else
        {
            foreach (var user in mInvitableUsers)
            {
                if (!mSelectedFriends.Contains(user))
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

    public void OnClickSendInvites()
    {
        if (mSelectedFriends.Count > 0)
        {
            // Invites are capped by the FBAppRequestLimit config value, which is 50 when unset.
            int appRequestLimit = GameDataConfig.GetInt("FBAppRequestLimit", 50);

            FacebookManager.Instance.OnInviteFriend += OnInviteFriendsEvent;
            if(mSelectedFriends.Count <= appRequestLimit)
            {
                FacebookManager.Instance.InviteFriends(mSelectedFriends);
            }
            else
            {
                List<User> tmp = new List<User>();
                // Over the cap a random subset is sent: with 80 selected and a limit of 50, 50
                // shuffled users go out and the selection shrinks to them, so the success handler
                // removes only those.
                Utilities.ShuffleList<User>(mSelectedFriends);
                for (int i = 0; i < appRequestLimit; i++)
                {
                    tmp.Add(mSelectedFriends[i]);
                }
            
                mSelectedFriends = tmp;
                FacebookManager.Instance.InviteFriends(tmp);
            }
        }
    }
    
    /// <summary>
    /// On success the invited users leave the shared invitable list and the local lists, and the
    /// menu is rebuilt; on failure the selection stays as it was.
    /// </summary>
    private void OnInviteFriendsEvent(bool success, int count)
    {
        // stop listening to event.
        FacebookManager.Instance.OnInviteFriend -= OnInviteFriendsEvent;

        PopupData popData       = new PopupData();
        popData.title           = Localization.Get("fb_invite_sent_title");
        popData.showOk          = true;
        
        if(success)
        {
            foreach (User user in mSelectedFriends)
            {
                FacebookManager.Instance.InvitableFriends.Remove(user);
                mFilteredFriends.Remove(user);
            }

            mSelectedFriends.Clear();
            popData.message = Localization.Get("invite_friends_success");
            Singleton<GuiManager>.Instance.popupPanel.ShowPanel (popData);
            
            PopulateItems(FacebookManager.Instance.InvitableFriends);
        }
        else
        {
            popData.message = Localization.Get("invite_friends_failed");
            Singleton<GuiManager>.Instance.popupPanel.ShowPanel (popData);
        }
    }
    
}
