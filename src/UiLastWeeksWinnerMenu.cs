/*
 * Fills a scrolling menu with leaderboard entries. PopulateItems stores the list and creates one
 * template widget per entry, up to the menu's visible-plus-buffer count, tagging each widget with
 * its list index. SetNextItemInMenu later rebinds a recycled widget to the entry at that widget's
 * index.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;
using System;

/// <summary>
/// Handles the Tournament LastWinners Menu and its Items.
/// </summary>
public class UiLastWeeksWinnerMenu : CGUIMenu
{
    public LastWeeksWinnerPanel _UI = null;
    /// <summary>
    /// Kept so that recycled widgets can still look up their entry by index after PopulateItems
    /// returns.
    /// </summary>
    private List<LBEntry> mLeaderboardList = null;

    /// <summary>
    /// Set the Winners List from LeaderBoard
    /// </summary>
    /// <param name="leaderboard"></param>
    public void PopulateItems(List<LBEntry> leaderboard)
    {
        if (leaderboard != null)
        {
            mLeaderboardList = leaderboard;
            mMaxItems = mLeaderboardList.Count;
        }

        // Only indexes that exist in the list get a widget; with 3 entries and a bound of 10,
        // widgets 0 to 2 are created.
        for (int i = 0; i < (mItemsInMenu + _BufferItemsCount); i++ )
        {
            if (leaderboard.Count > i)
            {
                GameObject lGO = null;                
                lGO = AddTemplateWidget();

                UiLeaderboardItem lItem = lGO.GetComponent<UiLeaderboardItem>();
                lItem.SetupItem(leaderboard[i]);

                CGWidget lWidget = lGO.GetComponent<CGWidget>();
                if (lWidget != null)
                {
                    lWidget.SetIndex(i);
                }
                lGO.SetActive(true);
            }
        }

        _Grid.Invoke("Reposition", 1.0f);
    }

    /// <summary>
    /// Sets up entry item in Winner List
    /// </summary>
    /// <param name="inWidget"></param>
    protected override void SetNextItemInMenu(CGWidget inWidget)
    {
        base.SetNextItemInMenu(inWidget);
        if (inWidget != null)
        {
            UiLeaderboardItem lItem = inWidget.gameObject.GetComponent<UiLeaderboardItem>();
            try
            {
                // The index check leaves a widget whose index is past the end of the list
                // unchanged.
                if (lItem != null && mLeaderboardList != null && mLeaderboardList.Count > inWidget.GetIndex())
                {
                    lItem.Reset();
                    lItem.SetupItem(mLeaderboardList[inWidget.GetIndex()]);
                }
            }
            catch (Exception exc)
            {
				UnityEngine.Debug.LogError (exc.Message + " : " + inWidget.GetIndex());
            }
        }
    }

}
