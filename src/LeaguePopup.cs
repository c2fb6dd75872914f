/*
 * Shows a scrollable list of league rows, built only on the first call to ShowLeagueNames and left
 * unchanged on later calls. One widget is created per name, and the row whose name matches the
 * player's zone is marked. The list is then scrolled so that row falls inside the visible clip
 * area.
 */
using UnityEngine;
using System.Collections.Generic;

public class LeaguePopup : GuiPanel
{
	public GameObject _TemplateWidget;
	public UIGrid _Grid;
	public UIScrollView _ScrollView;
	public List<LeagueTemplate> _Leagues = new List<LeagueTemplate>();	
	bool mIsPopulated = false; 	
	int mLocalPlayerIndex = 0;
	int mLeagueCount = 0;

	public void ShowLeagueNames(string[] leagueNames)
	{
		Show(true);
		mLeagueCount = leagueNames.Length;
		if(!mIsPopulated)
		{
			// Widgets are created from the last name back to the first, so _Leagues holds them in
			// reversed order; each gets its 1-based position, and the last name is treated as the
			// top league.
			for (int i = leagueNames.Length - 1; i >= 0; i--)
			{
				LeagueTemplate obj = Utilities.Instantiate<LeagueTemplate>(_TemplateWidget, leagueNames[i], _Grid.transform);
				_Leagues.Add(obj);
				obj.Init(i + 1,  i == leagueNames.Length - 1, leagueNames[i].ToUpper() == UserData.pInstance.Zone.ToUpper());
				obj.gameObject.SetActive(true);
			}
			
			// Reverses the caller's array in place so that a search index matches the order
			// widgets were added; this search compares zone names case-sensitively, unlike the
			// marker test above.
			System.Array.Reverse(leagueNames);

			for (int i = 0; i < leagueNames.Length; i++)
			{
				if(leagueNames[i] == UserData.pInstance.Zone)
				{
					mLocalPlayerIndex = i;
					break;
				}
			}
			
			_Grid.Reposition();	
			HandleOnReposition();		
			mIsPopulated = true;
		}
	}

	void HandleOnReposition()
	{
		// Whole rows that fit in the clip height, truncated; for example a 500-high clip with
		// 120-high cells gives 4.
		int visibleItemsCount = (int)(_ScrollView.panel.finalClipRegion.w / _Grid.cellHeight);
		int belowRangeItems = mLeagueCount - visibleItemsCount;

		if(mLocalPlayerIndex > visibleItemsCount)
		{
			Vector3 moveDist;
			// Near the end of the list, scrolling is clamped instead of centred; with 10 leagues
			// and 4 visible, index 7 moves 10-1-4=5 cells, while index 5 moves 5-4/2=3 cells.
			if(mLocalPlayerIndex > belowRangeItems)
			{
				moveDist = (mLeagueCount - 1 - visibleItemsCount) * new Vector3(0, _Grid.cellHeight, 0);
			}
			else
			{
				moveDist = (mLocalPlayerIndex - (visibleItemsCount / 2)) * new Vector3(0, _Grid.cellHeight, 0);
			}
			_ScrollView.MoveRelative(moveDist);
		}
	}
}
