/*
 * Builds the league leaderboard list. It trims the entries to a configured maximum and inserts a
 * promotion-zone marker after the players whose score meets the current league's threshold for
 * advancing. It then drops rows between that zone and the local player's neighbours, and appends a
 * gap marker plus the local player if they are not in the list. Each entry becomes a template
 * widget, and after the grid repositions, the view scrolls so the local player's row is centred.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;

public class UiMyLeagueMenu : CGUIMenu 
{
	protected CGWidget mLocalPlayerWidget;
	private List<LBEntry> mLbEntries = new List<LBEntry>();

	public void PopulateItems(List<LBEntry> lbEntries)
	{
		ClearMenu();

		// Trimming changes the caller's list in place.
		int chunk = GameDataConfig.GetInt("LbMaxEntriesToProcess", 100);
		if(lbEntries.Count > chunk)
		{
			lbEntries.RemoveRange(chunk, lbEntries.Count - chunk);
		}

		int promotionRange = GameDataConfig.GetInt("LBPlayerCountAroundLoc", 1);

		//promotionrange finding
		int promotionZoneIndex = -1;
		string leagueNamesStr = GameDataConfig.GetString("LeagueNames", "Beginner,Novice");
		List<string> leagueNames = new List<string>(leagueNamesStr.Split(';'));
		string leagueMinScoreToAdvanceStr = GameDataConfig.GetString("LeagueMinScoreToAdvance", "5,1000");
		List<string> lbMinScoreToAdvance = new List<string>(leagueMinScoreToAdvanceStr.Split(';'));

		// The position of the player's zone in the league-name list picks the matching score
		// threshold in the second list.
		int idx = leagueNames.FindIndex((lbName) => lbName == UserData.pInstance.Zone);
		if(idx >=0 && idx < lbMinScoreToAdvance.Count)
		{
			// The last entry that meets the threshold marks the end of the zone. For example, with
			// a zone count of 3, a last qualifying index of 1 puts the marker at index 2, while a
			// last qualifying index of 5 caps it at 3.
			int lastUiMyLeagueItemIndexGTMinforUpgrade = lbEntries.FindLastIndex((en) => en.score >= long.Parse(lbMinScoreToAdvance[idx]));
			int lbPromotionZoneCount = GameDataConfig.GetInt("LBPromotionZoneCount", 3);
			if(lastUiMyLeagueItemIndexGTMinforUpgrade >= lbPromotionZoneCount)
				promotionZoneIndex = lbPromotionZoneCount;
			else if(lastUiMyLeagueItemIndexGTMinforUpgrade >= 0)
				promotionZoneIndex = lastUiMyLeagueItemIndexGTMinforUpgrade + 1;
		}
	

		if(promotionZoneIndex >= 0)
		{
			//Insert promotion zone
			LBEntry promotionEntry = new LBEntry();
			promotionEntry.rank = -1;
			promotionEntry.member = Localization.Get("lb_promotion_zone");
			promotionEntry.score = long.Parse(lbMinScoreToAdvance[idx]);
			lbEntries.Insert(promotionZoneIndex, promotionEntry);
		}

		//find and remove players which are far from local player
		int localPlayerIndex = lbEntries.FindIndex((p) => p != null && Utilities.IsLocalPlayerID(p.member));
		// For example, with the marker at 3, a range of 1 and the local player at 10, entries 4 to
		// 8 are removed, which leaves one neighbour above the player. With no zone, an index of -1
		// makes this trim from the top.
		if(localPlayerIndex > promotionZoneIndex + promotionRange)
		{
			lbEntries.RemoveRange(promotionZoneIndex + 1, localPlayerIndex - promotionRange - (promotionZoneIndex + 1));
		}

		//add local player at the end if he is not exists in top 100. 
		localPlayerIndex = lbEntries.FindIndex((p) => p != null && Utilities.IsLocalPlayerID(p.member));
		if(localPlayerIndex == -1)
		{
			// A missing stored rank counts as int.MaxValue, so the player is appended. An absent
			// player ranked 100 or better is not added; for example, rank 150 puts 49 into the gap
			// text.
			int playerLBRank = PlayerPrefs.GetInt("PlayerLBRank", int.MaxValue);
			if(playerLBRank > 100)
			{
				LBEntry rankGapEntry = new LBEntry();
				rankGapEntry.rank = -2;
				rankGapEntry.member = string.Format(Localization.Get("lb_positions"), playerLBRank - 101);
				lbEntries.Add(rankGapEntry);

				LBEntry playerLBEntry = new LBEntry();
				playerLBEntry.member = UserData.GetPlayerID();
				playerLBEntry.rank = playerLBRank;
				playerLBEntry.score = UserData.pInstance.TotalWinningsLB;
				playerLBEntry.member_data = new MemberData();
				playerLBEntry.member_data.country = UserData.pInstance.Country;
				lbEntries.Add(playerLBEntry);

				localPlayerIndex = lbEntries.Count - 1;
			}
		}

		mMaxItems = lbEntries.Count;
		mLbEntries = lbEntries;

		for(int i = 0; i < mLbEntries.Count; ++i)
		{
			GameObject go = AddTemplateWidget();
			LBEntry lbEntry = mLbEntries[i];
			UiMyLeagueItem uiMyLeagueItem = go.GetComponent<UiMyLeagueItem>();
			// promotionZoneIndex also equals the number of player rows above the marker, so rows
			// ranked at or below it get a shield.
			uiMyLeagueItem.Init(lbEntry, promotionZoneIndex);
		
			CGWidget widget = go.GetComponent<CGWidget>();
			if(widget != null) widget.SetIndex(i);
			go.SetActive(true);

			if(i == localPlayerIndex)
				mLocalPlayerWidget = widget;
		}

		_Grid.onReposition = HandleOnReposition;
		_Grid.Reposition();
	}

	private void HandleOnReposition()
	{
		if(mLocalPlayerWidget == null)
			return;

		// Get amount of items we are allowed to display
		int totalViewableItems = (int)(_ScrollView.panel.finalClipRegion.w / _Grid.cellHeight);

		// If they index is out of range, scroll to that position and center it
		// we have to center it because it might be at the very bottom or very top

		if(mLocalPlayerWidget.GetIndex() >= totalViewableItems)
		{
			// Scrolls by the row index minus half the visible rows, in cell heights; for example,
			// index 20 with 6 visible rows moves 17 cells.
			Vector3 moveVector = ((mLocalPlayerWidget.GetIndex() - totalViewableItems / 2) * new Vector3(0, _Grid.cellHeight, 0));
			_ScrollView.MoveRelative(moveVector);
		}
	}
}
