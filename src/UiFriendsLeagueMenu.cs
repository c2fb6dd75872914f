/*
 * Renumbers friends leaderboard rows by display position before the base class fills each row.
 */
using UnityEngine;
using SelneRa;

public class UiFriendsLeagueMenu : UiGlobalLeagueMenu
{
	int mUpdatedLbItemsCount;

	protected override void UpdateLbItem (LBEntry lbEntry, CGWidget inWidget)
	{
		// Rows before the separator, or every row when there is none, get position+1; rows after
		// it get the raw count, so the separator slot is skipped. The counter is a field and grows
		// with every call.
		if(lbEntry.rank >= 0)
			lbEntry.rank = mUpdatedLbItemsCount < mRankSepartorIndex || mRankSepartorIndex == -1 ? mUpdatedLbItemsCount + 1 : mUpdatedLbItemsCount;
		
		base.UpdateLbItem (lbEntry, inWidget);
		mUpdatedLbItemsCount++;
	}
}
