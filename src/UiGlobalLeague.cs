/*
 * Builds the global all-time leaderboard around the player in up to four chained requests. It
 * first fetches the player's rank and derives a 100-entry page from it. Page 1 is always fetched,
 * and a page past 1 travels back in inUserData, adding one extra page when the player sits near a
 * page edge. Entries from every response accumulate in mLbEntries, and the menu is filled only
 * when a response arrives without user data.
 */
using UnityEngine;
using SelneRa;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

public class UiGlobalLeague : GuiPanel
{
	public UiGlobalLeagueMenu _Menu;

	int mPlayerRank;
	bool mLoadExtraPage;

	List<LBEntry> mLbEntries = new List<LBEntry>();

	protected override void Awake()
	{
		base.Awake();
		UiLoadingCursor.Show(true);
		WSLeague.GetGlobalLeaderboardRank(OnGetGlobalRank, WSLeague.pAllTimeLeaderboard);
	}

	void OnGetGlobalRank(WebServiceEvent inEvent, string inData, object inUserData) 
	{
		if(inEvent == WebServiceEvent.COMPLETE)
		{
			mPlayerRank = 0;
			int.TryParse(inData, out mPlayerRank);
			// Rank 250 gives page 3; an unparsable response leaves rank 0, so page 1 is requested
			// with no user data and the menu is filled at once.
			int page = mPlayerRank / 100 + 1;

			if(page > 1)
				WSLeague.GetGlobalLeaderboardLeaders(OnGetGlobalLeaderboardLeaders, WSLeague.pAllTimeLeaderboard, 1, page);
			else
				WSLeague.GetGlobalLeaderboardLeaders(OnGetGlobalLeaderboardLeaders, WSLeague.pAllTimeLeaderboard, page);
		}
		else if(inEvent == WebServiceEvent.ERROR)
		{
			CGDebug.Log("Failed to load the leadboard leaders");
			UiLoadingCursor.Show(false);
		}
	}

	void OnGetGlobalLeaderboardLeaders(WebServiceEvent inEvent, string inData, object inUserData) 
	{
		if(inEvent == WebServiceEvent.COMPLETE)
		{
			int currentPlayerRankOnPage = 0;
			int playerCountAroundlocPlayer = GameDataConfig.GetInt("GlobalLBPlayerCountAroundLoc", 1);
			List<LBEntry> lbEntries = JsonReader.Deserialize<List<LBEntry>>(inData);
			mLbEntries.AddRange(lbEntries);

			// Position within the target page; for example rank 200 on page 3 gives 200-100*2=0.
			if(inUserData != null)
				currentPlayerRankOnPage = mPlayerRank - (100 * ((int)inUserData - 1));

			if(inUserData == null)
			{
				_Menu.PopulateItems(mLbEntries);
			}
			else
			{
				int page = (int)inUserData;
				if(!mLoadExtraPage)
				{
					// A player within playerCountAroundlocPlayer of the page start pulls in the
					// previous page first. A player near the end compares against the count of the
					// response just received and pulls in the following page. In both cases the
					// extra page is marked for exactly one follow-up request.
					if(currentPlayerRankOnPage < playerCountAroundlocPlayer && page > 2)
					{
						WSLeague.GetGlobalLeaderboardLeaders(OnGetGlobalLeaderboardLeaders, WSLeague.pAllTimeLeaderboard, page - 1, page);
						mLoadExtraPage = true;
					}
					else if(currentPlayerRankOnPage > lbEntries.Count - playerCountAroundlocPlayer)
					{
						WSLeague.GetGlobalLeaderboardLeaders(OnGetGlobalLeaderboardLeaders, WSLeague.pAllTimeLeaderboard, page, page + 1);
						mLoadExtraPage = true;
					}
					else
					{
						WSLeague.GetGlobalLeaderboardLeaders(OnGetGlobalLeaderboardLeaders, WSLeague.pAllTimeLeaderboard, page);
					}
				}
				else
				{
					// Follow-up to an extra page: requests the page carried in inUserData without
					// user data, so the next response fills the menu.
					WSLeague.GetGlobalLeaderboardLeaders(OnGetGlobalLeaderboardLeaders, WSLeague.pAllTimeLeaderboard, page);
					mLoadExtraPage = false;
				}
			}
		}
		else if(inEvent == WebServiceEvent.ERROR)
		{
			CGDebug.Log("Failed to load the leadboard leaders");
			UiLoadingCursor.Show(false);
		}
	}

	public void OnClickAdd()
	{
		UiAddFriends.ShowUi();
	}
}
