using UnityEngine;
using SelneRa;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using System;

/// <summary>
/// Displays the Tournament Last Winners List
/// </summary>
public class LastWeeksWinnerPanel : GuiPanel 
{
    public GameObject _TemplateWidget = null;
    public GameObject _PlayerTemplateWidget = null;
    public GameObject _OkButton = null;
    public UIGrid _Grid = null;
    public UiLastWeeksWinnerMenu _WinnersMenu = null;


    //============================================================================
    // Methods
    //============================================================================

    #region GUIPanel methods

    protected override void Awake()
    {
        // Subscribed once per instance and removed in OnOutTweenDone, so closing the panel
        // destroys it exactly once after the out-tween finishes.
        base.Awake();
        UIEventListener.Get(_OkButton).onClick += OnCloseButtonClick;
        OnTweenOutComplete += OnOutTweenDone;
    }

    void OnOutTweenDone()
    {
        // Unsubscribe before Destroy so the handler cannot fire again on a destroyed object.
        OnTweenOutComplete -= OnOutTweenDone;
        Destroy(gameObject);
    }

    #endregion

    /// <summary>
    /// Hides the Panel with Out-Tween
    /// </summary>
    /// <param name="inGO"></param>
    public void OnCloseButtonClick(GameObject inGO)
    {
        Hide();
    }

    /// <summary>
    /// Loads the Weekly Tournament Leader-Board PopUp
    /// </summary>
    public static void LoadLeaderBoardPopUp()
    {
        // The loading cursor stays visible until the load callback reports COMPLETE or ERROR;
        // other events leave it shown.
        UiLoadingCursor.Show(true);
        ResourceManager.Load("lastweekwinners.unity3d/Panel - TournamentLastWinners", OnLeaderBoardLoaded, ResourceManager.ResourceType.Object);
    }

    /// <summary>
    /// Callback for when 'Tournament Last Winners' prefab is loaded
    /// </summary>
    /// <param name="inEvent"></param>
    /// <param name="inUrl"></param>
    /// <param name="inObject"></param>
    /// <param name="inData"></param>
    private static void OnLeaderBoardLoaded(ResourceEvent inEvent, string inUrl, object inObject, object inData)
    {
        if(inEvent == ResourceEvent.COMPLETE)
        {
			// Shown and filled right after instantiation; ShowLeaderboard raises the cursor again,
			// so hiding it afterwards covers only the load cursor.
			LastWeeksWinnerPanel lLeaderBoard = Utilities.Instantiate<LastWeeksWinnerPanel>(inObject, "LastWeekWinners", GuiManager.Instance._StatePanels);
			
            lLeaderBoard.Show();
			lLeaderBoard.ShowLeaderboard();
			
			UiLoadingCursor.Show(false);
        }
        else
        {
            if(inEvent == ResourceEvent.ERROR)
            {
                CGDebug.LogError("Failed to load Weekly leader board", CGDebug.Mask.None, CGDebug.Priority.High);
                UiLoadingCursor.Show(false);
            }
        }
    }

    /// <summary>
    /// Calls the Tournament LeaderBoard method of Server-Side
    /// </summary>
    public void ShowLeaderboard()
    {
        UiLoadingCursor.Show(true);
        WSLeague.GetLastWeekWinners(OnLeaderboardLoaded, "heroes_special_mission_lb_overall", 1);
    }

    /// <summary>
    /// Callback for Tournament LeaderBoard
    /// </summary>
    /// <param name="inEvent"></param>
    /// <param name="inData"></param>
    /// <param name="inUserData"></param>
    private void OnLeaderboardLoaded(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
			// The service returns nested objects as quoted strings; stripping the quotes around
			// braces lets JsonFx read them as objects. Example: "{\"a\":1}" becomes {\"a\":1}.
			inData = inData.Replace("\"{","{");
            inData = inData.Replace("}\"","}");
			List<SelneRa.LBEntry> lLeaderBoardData = JsonReader.Deserialize<List<LBEntry>>(inData);			
            PopulateItems(lLeaderBoardData);	
			UiLoadingCursor.Show(false);
        }
        else if (inEvent == WebServiceEvent.ERROR)
        {
            UiLoadingCursor.Show(false);
        }       
    }
	
    /// <summary>
    /// Populates Winners List
    /// </summary>
    /// <param name="entries"></param>
    private void PopulateItems(List<SelneRa.LBEntry> entries)
    {
        if (entries != null && _WinnersMenu != null)
        {
            _WinnersMenu.PopulateItems(entries);
            UIScrollView lScrollView = _WinnersMenu._ScrollView;
            // Delayed Invoke gives the grid time to lay out the new children before the scroll
            // view resets its position to the top.
            _WinnersMenu._Grid.Invoke("Reposition", (float)0.2f);
            lScrollView.Invoke("ResetPosition", (float)0.5f);
        }
    }
}
