/*
 * Trims a rank-ordered list to the top players, a separator row and a window around the local
 * player, then builds one widget per remaining entry. Friends leagues skip the trimming. After the
 * grid repositions, the view scrolls so the player's row is near the middle.
 */
using UnityEngine;
using SelneRa;
using System.Collections.Generic;

public class UiGlobalLeagueMenu : CGUIMenu
{
	protected int mTopUsersCount;
	protected int mPlayersCountAroundLocPlayer;
	List<LBEntry> mLbEntries = new List<LBEntry>();
	protected int mRankSepartorIndex = -1;
	protected int mLocalPlayerWidgetIndex = -1;

	public virtual void PopulateItems(List<LBEntry> lbEntries, bool isFriendsLeague = false)
	{
		ClearMenu();

		mPlayersCountAroundLocPlayer = GameDataConfig.GetInt("GlobalLBPlayerCountAroundLoc", 1);
		mTopUsersCount = GameDataConfig.GetInt("GlobalLBTopPlayers", 3);		
		int playerLocIndex = lbEntries.FindIndex(p=> p != null && Utilities.IsLocalPlayerID(p.member));

		// With 3 top players, 1 around and the player at index 10 (rank 11), 9>3, so a separator
		// (rank -1) saying 11-1-3-1=6 positions is inserted at index 3.
		if(playerLocIndex - mPlayersCountAroundLocPlayer > mTopUsersCount && !isFriendsLeague)
		{
			LBEntry positionSep = new LBEntry();
			positionSep.member = string.Format(Localization.Get("lb_positions"),
				lbEntries[playerLocIndex].rank - mPlayersCountAroundLocPlayer -mTopUsersCount - 1);
			positionSep.rank = -1;
			lbEntries.Insert(mTopUsersCount, positionSep);
		}

		playerLocIndex = lbEntries.FindIndex(p=> p != null && Utilities.IsLocalPlayerID(p.member));
		if(playerLocIndex > (mTopUsersCount + mPlayersCountAroundLocPlayer) && !isFriendsLeague)
		{
			// Continuing the example, the player moves to index 11, and 11-1-4=6 entries are
			// removed from index 4, leaving the top 3, the separator, rank 10 and the player.
			lbEntries.RemoveRange(mTopUsersCount + 1, playerLocIndex - mPlayersCountAroundLocPlayer - (mTopUsersCount + 1));
		}
		
		playerLocIndex = lbEntries.FindIndex(p=> p != null && Utilities.IsLocalPlayerID(p.member));
		if(playerLocIndex != -1 && lbEntries.Count > (playerLocIndex + mPlayersCountAroundLocPlayer) && !isFriendsLeague)
		{
			// Drops every entry more than mPlayersCountAroundLocPlayer rows below the player.
			lbEntries.RemoveRange(playerLocIndex + mPlayersCountAroundLocPlayer + 1, lbEntries.Count - (playerLocIndex + mPlayersCountAroundLocPlayer + 1));
		}

		playerLocIndex = lbEntries.FindIndex(p=> p != null && Utilities.IsLocalPlayerID(p.member));
		mMaxItems = lbEntries.Count;
		mLbEntries = lbEntries;
		// Index of the first separator row, or -1; the friends menu reads this when renumbering.
		mRankSepartorIndex = mLbEntries.FindIndex(p => p.rank == -1);

		for(int id = 0; id < mLbEntries.Count; id++)
		{
			GameObject item = AddTemplateWidget();
			
			LBEntry global = mLbEntries[id];
			CGWidget newWidget = item.GetComponent<CGWidget>();
			UpdateLbItem(global, newWidget);

			if(newWidget != null)
				newWidget.SetIndex(id);
			
			item.SetActive(true);

			if(id == playerLocIndex)
				mLocalPlayerWidgetIndex = id;
		}

		_Grid.onReposition = HandleOnReposition;
		_Grid.Reposition();
		UiLoadingCursor.Show(false);
	}

	void HandleOnReposition()
	{
		if(mLocalPlayerWidgetIndex == -1)
			return;

		int visibleItemsCount = (int)(_ScrollView.panel.finalClipRegion.w / _Grid.cellHeight);

		if(mLocalPlayerWidgetIndex >= visibleItemsCount)
		{
			// Scrolls by enough cells to put the player's row about half a view from the top.
			Vector3 moveDist = (mLocalPlayerWidgetIndex - (visibleItemsCount / 2)) * new Vector3(0, _Grid.cellHeight, 0);
			_ScrollView.MoveRelative(moveDist);
		}
	}
	
	/// <summary>
	/// Default row fill, passing 0 as the second argument; subclasses adjust the entry first.
	/// </summary>
	protected virtual void UpdateLbItem(LBEntry lbEntry, CGWidget inWidget)
	{
		UiMyLeagueItem item = inWidget.GetComponent<UiMyLeagueItem>();
		item.Init(lbEntry, 0);
	}
}
