/*
 * On Awake, shows the no-friends object when the friend list is empty and displays the loading
 * cursor. It then requests the friends all-time leaderboard. A completed response is deserialized,
 * sorted by ascending rank and passed to the menu flagged as a friends league; both outcomes hide
 * the cursor.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;
using Pathfinding.Serialization.JsonFx;

public class UiFriendsLeague : GuiPanel
{
	public UiFriendsLeagueMenu _Menu;
	public GameObject _NoFriends;

	protected override void Awake()
	{
		base.Awake();
		_NoFriends.SetActive(FriendManager.pInstance.pFriends.Count == 0);
		UiLoadingCursor.Show(true);
		WSLeague.GetFriendsGlobalLeaderboard(OnGetGlobalLeaderboardLeaders, WSLeague.pAllTimeLeaderboard, 1);
	}

	void OnGetGlobalLeaderboardLeaders(WebServiceEvent inEvent, string inData, object inUserData) 
	{
		if(inEvent == WebServiceEvent.COMPLETE)
		{
			List<LBEntry> lbEntries = JsonReader.Deserialize<List<LBEntry>>(inData);
			// The menu renumbers friends by display position, so this order decides the shown
			// ranks.
			lbEntries.Sort((LBEntry a, LBEntry b) => { return a.rank.CompareTo(b.rank); });
			_Menu.PopulateItems(lbEntries, true);
			UiLoadingCursor.Show(false);
		}
		else if(inEvent == WebServiceEvent.ERROR)
		{
			CGDebug.Log("Failed to load the leadboard leaders");
			// On error the cursor is hidden.
			UiLoadingCursor.Show(false);
		}
	}
}
