/*
 * Loads the leaderboard snapshot panel from an asset bundle and instantiates it under the GUI
 * root, storing the requested type on it. It then shows the panel, which sets titles and fetches
 * the matching leaderboard. The response is cut to a window of rows around the local player, that
 * row is highlighted, and the rows after it animate in. OnFinishedDisplaying hides the panel and
 * raises the static OnHiding.
 */
using UnityEngine;
using SelneRa;
using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

public class UiLBProgressPopup : GuiPanel
{
	public const string BundlePath = "leaderboard.unity3d/Panel - LB_SnapShot";
	/// <summary>
	/// Static hook invoked each time any instance finishes displaying.
	/// </summary>
	public static Action OnHiding;

	public UILabel _Title;
	public UILabel _Total;
	public GameObject _Template;
	public UIGrid _Grid;
	public int _MaxDisplayCount = 8;
	LBType mType;
	UiLBProgressPopupItem mPlayerItem;

	public enum LBType
	{
		MyLeague,
		FriendsLeague,
		GlobalLeague
	}

	public static void ShowPopUp(LBType type)
	{
		UiLoadingCursor.Show(true);
		// The league type is passed through the load call and read back as inUserData in
		// OnUILoaded.
		ResourceManager.Load(BundlePath, OnUILoaded, ResourceManager.ResourceType.Object, type, true, false);
	}

	static void OnUILoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
	{
		if(inEvent == ResourceEvent.COMPLETE)
		{
			UiLBProgressPopup ui = Utilities.Instantiate<UiLBProgressPopup>(inObject, "Panel-LeaderboardPopupProgress", Singleton<GuiManager>.Instance._Root.transform);
			// mType must be set before Show, because Show picks the title and request from it.
			ui.mType = (LBType)inUserData;			
			ui.Show(true);
		}
		else if(inEvent == ResourceEvent.ERROR)
		{
			CGDebug.LogError("Failed to load : " + inURL);
			UiLoadingCursor.Show(false);
		}
	}

	public override void Show(bool animate = true)
	{
		base.Show(animate);
		// GlobalLeague matches neither branch, so Show sets no text and makes no request for it.
		if(mType == LBType.MyLeague)
		{
			_Title.text = Localization.Get("my_league");
			_Total.text = Localization.Get("total_winnings");
			WSLeague.GetZonedLeaderboardLeaders(OnGetGlobalLeaderboardLeaders, WSLeague.pWeeklyLeaderboard, 1, UserData.pInstance.Zone);
		}
		else if(mType == LBType.FriendsLeague)
		{
			_Title.text = Localization.Get("friends");
			_Total.text = Localization.Get("total_medals");
			WSLeague.GetFriendsGlobalLeaderboard(OnGetGlobalLeaderboardLeaders, WSLeague.pAllTimeLeaderboard);
		}
	}

	void OnGetGlobalLeaderboardLeaders(WebServiceEvent inEvent, string inData, object inUserData) 
	{
		if(inEvent == WebServiceEvent.COMPLETE)
		{
			List<LBEntry> lbEntries = new List<LBEntry>();

			if(mType == LBType.MyLeague)
			{
				// My-league data arrives encoded and is used in server order; friends data is
				// sorted by ascending rank.
				lbEntries = JsonReader.Deserialize<List<LBEntry>>(Utilities.DecryptAndDecode(inData));				
			}
			else
			{
				lbEntries = JsonReader.Deserialize<List<LBEntry>>(inData);
				lbEntries.Sort((LBEntry a, LBEntry b) => { return a.rank.CompareTo(b.rank); });
			}
			
			PopulateItems(lbEntries);
			UiLoadingCursor.Show(false);
		}
		else if(inEvent == WebServiceEvent.ERROR)
		{
			CGDebug.Log("Failed to load the leadboard leaders");
			// On error the cursor is hidden.
			UiLoadingCursor.Show(false);
		}
	}

	public void PopulateItems(List<LBEntry> lbEntries)
	{
		if(mType == LBType.FriendsLeague)
		{
			// Friends ranks are replaced with their 1-based position in the sorted list.
			for(int i = 0; i < lbEntries.Count; i++)
			{
				lbEntries[i].rank = i + 1;
			}
		}

		List<LBEntry> localPlayers = new List<LBEntry>();
		int playerLocIndex = lbEntries.FindIndex(p=> p != null && Utilities.IsLocalPlayerID(p.member));
		// The window starts half the display count above the player, floored at 0, and also starts
		// at 0 when the player is absent (-1).
		int start = (playerLocIndex - (_MaxDisplayCount / 2)) > 0 ? (playerLocIndex - (_MaxDisplayCount / 2)) : 0;
		// The loop continues while the count is at most _MaxDisplayCount, so it can take one extra
		// entry; with 20 entries, the player at 10 and 8 shown, indices 6 through 14 are taken.
		for(; start < lbEntries.Count && localPlayers.Count <= _MaxDisplayCount; start++)
		{
			localPlayers.Add(lbEntries[start]);
		}

		if(localPlayers.Count < _MaxDisplayCount)
		{
			// start is one past the last entry taken, so this points just before the first; with
			// 10 entries and the player at 9, indices 5 through 9 are taken, and then 4, 3, 2 and
			// 1 are prepended.
			start -= localPlayers.Count + 1;
			for(; start >= 0 && localPlayers.Count <= _MaxDisplayCount; start--)
			{				
				localPlayers.Insert(0, lbEntries[start]);
			}
		}

		List<UiLBProgressPopupItem> list = new List<UiLBProgressPopupItem>();	
		for(int id = 0; id < localPlayers.Count; id++)
		{
			UiLBProgressPopupItem item = Utilities.Instantiate<UiLBProgressPopupItem>(_Template, localPlayers[id].member, _Grid.transform);
			item.Init(localPlayers[id], mType != LBType.MyLeague, mType); 			
			item.gameObject.SetActive(true);

			// Collects the local player's row and every row after it, so list[0] is always the
			// player.
			if(Utilities.IsLocalPlayerID(localPlayers[id].member) || list.Count > 0)
				list.Add(item);
		}
		
		_Grid.Reposition();

		if(list.Count > 0)
		{
			list[0]._LocalPlayerHighlighter.SetActive(true);
			list[0]._Name.text = Localization.Get("you");
			if(list.Count > 1)
			{
				for(int i = 1; i < list.Count; i++)
				{	
					list[i]._MoveInAnim3d.Play("MoveIn");		
				}
			}
		}
	}	

	public void OnFinishedDisplaying()
	{
		// Hides without animation before notifying listeners.
		Hide(false);

		if(OnHiding != null)
			OnHiding();
	}
}
