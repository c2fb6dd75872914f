/*
 * Shows the top entries of a leaderboard for the current match. Show places the panel under a
 * parent and requests the board from the web service once per instance. The callback turns the
 * JSON reply into entries, and PopulateItems adds up to _ItemCount rows to the grid.
 */
using System.Collections.Generic;
using SelneRa;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

/// <summary>
/// Event friends LB panel.
/// </summary>
public class EventFriendsLBPanel : GuiPanel
{
    public CGWidget _Templete;
    public GameObject _LoadingCursor;
    public UIGrid _Grid;
    public int _ItemCount = 5;
    /// <summary>
    /// Stops repeated Show calls from requesting the board again and stacking duplicate rows. It is
    /// reset when the panel is destroyed.
    /// </summary>
    private bool mCreated;

	protected override void Awake ()
	{
		base.Awake ();
        Show(true);
	}
    
    public void Show(Transform parent)
    {
        Show(true);
        transform.parent = parent;
        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;
        _LoadingCursor.SetActive(true);
        if(!mCreated)
        {
            // The board id ends with the current match number, so match 12 reads
            // "heroes_special_mission_lb_12".
            WSLeague.GetGlobalLeaderboardLeaders(OnLeaderboardLoaded, "heroes_special_mission_lb_" + StageManager.currentMatch);
        }
        mCreated = true;
    }
    
    void OnLeaderboardLoaded(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            List<LBEntry> Leaderboard = JsonReader.Deserialize<List<LBEntry>>(inData);
            PopulateItems(Leaderboard);
            // PopulateItems already hid the panel's own cursor; this also hides the shared loading
            // cursor.
            UiLoadingCursor.Show(false);
        }
        else if(inEvent == WebServiceEvent.ERROR)
        {
            _LoadingCursor.SetActive(false);
            Debug.LogError("Error in loading Events Level LB");
        }
    }

    public void PopulateItems(List<LBEntry> leaderboard)
    {
        _LoadingCursor.SetActive(false);
        if (leaderboard != null && leaderboard.Count > 0)
        {
            // Caps the rows at _ItemCount. With 3 entries and _ItemCount 5, 3 rows are shown; with
            // 8 entries, 5 rows are shown.
            int count = leaderboard.Count >= _ItemCount ? _ItemCount : leaderboard.Count;
            
            for (int i = 0; i < count; i++)
            {
                GameObject newItem = GameObject.Instantiate(_Templete.gameObject) as GameObject;
                newItem.SetActive(true);
                UiLeaderboardItem item = newItem.GetComponent<UiLeaderboardItem>();
                item.SetupItem(leaderboard[i], true);
                _Grid.AddChild(newItem.transform);
                newItem.transform.localScale = Vector3.one;
            }
        }
    }
    
    protected override void OnDestroy () {
        base.OnDestroy();
        mCreated = false;
    }
}
