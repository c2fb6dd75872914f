using UnityEngine;
using SelneRa;
using System.Collections.Generic;
using Logger = SelneRa.CGDebug;
using Pathfinding.Serialization.JsonFx;

/* 
 * This class is responsible for handling Event Level leaderboard.
 * This class mainly deals with handling UI of the leaderboards.
 * Event levels are also referred as Special levels
 * */
public class EventLeaderboard : CGUIMenu
{
    private static EventLeaderboard mInstance = null;

    public GameObject           _PlayerTemplate;
	private LBEntry             mCurrentPlayer;
    public GameObject _LoadingGear;
    
    //Number of leading entries searched for the local player.
    private int                     mDisplayCount = 10;
    
    //Panel Component that gives control of Tournament Button.
    private EventLeaderboardPanel   mPanel;

    private List<LBEntry>           mLeaderboardList;
    
    /* 
     * This method creates EventLeaderboard Panel which is parent of Event Leaderboard Item prefab
     * Spawns the Level LB panel
     * */
    public static void ShowLeaderboards()
    {
        // A load already finished blocks a second panel. A load still in flight does not, since
        // mInstance is set only in the callback.
        if(mInstance == null)
        {
            UiLoadingCursor.Show(true);
            ResourceManager.Load("eventlb.unity3d/Panel - EventLeaderboards", OnPreLevelUILoaded);
        }
    }

    //callback from above method.
    private static void OnPreLevelUILoaded(ResourceEvent inEvent, string inUrl, object inObj, object inData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            UiLoadingCursor.Show(false);
            if(inObj != null)
            {
                GameObject obj = GameObject.Instantiate((GameObject)inObj)  as GameObject;
                if(obj != null)
                {
                    mInstance = obj.GetComponent<EventLeaderboard>();
                    GameObject anchor = GameObject.Find("[UI]/Anchor/StatePanels");
                    mInstance.transform.parent = anchor.transform;
                    mInstance.transform.localPosition = Vector3.zero;
                    mInstance.transform.localScale = Vector3.one;
                    mInstance.Show(100);
                }
            }
            
        }else if(inEvent == ResourceEvent.ERROR)
        {
            UiLoadingCursor.Show(false);
            Logger.LogError("ERROR!!: in loading Event LB");
        }
    }

    public void Show(int inLbPlayerDisplayCount = 100)
    {
        if(mPanel == null)
        {
            mPanel = GetComponent<EventLeaderboardPanel>();
        }
        if(_LoadingGear!=null){
                _LoadingGear.SetActive(true);
        }
        
        mDisplayCount = inLbPlayerDisplayCount;
        WSLeague.GetGlobalLeaderboardLeaders(OnLeaderboardLoaded, "heroes_special_mission_lb_overall");
        // Called before the data arrives, so mCurrentPlayer is still unset on first show. This
        // starts a separate rank lookup next to the main request.
        ShowCurrentPlayer();
        if(mPanel != null)
        {
            mPanel.Show(true);
        }
    }

    //WebService callback.
    void OnLeaderboardLoaded(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            List<LBEntry> Leaderboard = JsonReader.Deserialize<List<LBEntry>>(inData);
            PopulateItems(Leaderboard);
            UiLoadingCursor.Show(false);
        }
        else if(inEvent == WebServiceEvent.ERROR)
        {
            if(_LoadingGear!=null){
                _LoadingGear.SetActive(false);
            }
            Logger.LogError("Error in loading Events Level LB");
        }
    }

    /* 
     * This method populates list of Leaderboard players (player entry ).
     * this method doesn't know from where did it get the list ( World/Regional/Friends LB ), it simply does its job.
     * */
    
    public void PopulateItems(List<LBEntry> leaderboard)
    {
        if (leaderboard != null && leaderboard.Count > 0)
        {
            mLeaderboardList = leaderboard;
            // Only the first mDisplayCount entries are searched for the local player. A player
            // below that cutoff is found later through the rank lookup.
            mMaxItems=  mLeaderboardList.Count;
            
            //take ownership of the leaderboard list.
            int count = Mathf.Min(mDisplayCount, leaderboard.Count);
            for(int i = 0; i < count; i++)
            {
                //make sure that the leader board data contains information on the local player.
                //this does not mean that all Leaderboards should contain this data, only overall, national.
                //NOT regional/weekly
                if (leaderboard[i].member == Utilities.GetUUID())
                {
                    mCurrentPlayer = leaderboard[i];//only do this if leaderboard contains the current player
                    break;
                }
            }

            //populate items here.
            for (int i = 0; i < mItemsInMenu + _BufferItemsCount; i++) {
                if (leaderboard.Count  > i) {
                   GameObject newItem = AddTemplateWidget ();
                   UiLeaderboardItem item = newItem.GetComponent<UiLeaderboardItem> ();
				   item.SetupItem(leaderboard[i], true);
                    CGWidget widget = newItem.GetComponent<CGWidget> ();
                    if (widget != null) {
                        widget.SetIndex (i);
                    }
                    newItem.SetActive (true);
                }
            }
            
            ShowCurrentPlayer();
            if(_LoadingGear!=null){
                _LoadingGear.SetActive(false);
            }
            _Grid.Reposition();
        }
        else if(_LoadingGear!=null)
        {
            _LoadingGear.SetActive(false);
        }
    }

    protected override void SetNextItemInMenu(CGWidget inWidget)
    {
        base.SetNextItemInMenu(inWidget);
        if (inWidget != null) {
            UiLeaderboardItem widget = inWidget.gameObject.GetComponent<UiLeaderboardItem>();
            try
            {
                // The count check skips recycled widgets whose index is past the list. The catch
                // logs any setup failure instead of breaking the scroll.
                if (widget != null && mLeaderboardList != null && mLeaderboardList.Count > inWidget.GetIndex())
                {
                    widget.Reset();
                    widget.SetupItem(mLeaderboardList[inWidget.GetIndex()], true);
                }
                      
            }
            catch(System.Exception e)
            {
                Debug.LogError(e.Message + " : " + inWidget.GetIndex());
            }
        }
    }

	//displays the current player in the leaderboard
    private void ShowCurrentPlayer()
    {
        if(mCurrentPlayer == null)
        {
            GetUserRank();
        }
        else
        {
            SetCurrentPlayer();
        }
    }

    private void SetCurrentPlayer()
    {
        //to make sure that _PlayerTemplate doesn't contain the profilepic from some other player.
        UiLeaderboardItem item = _PlayerTemplate.GetComponent<UiLeaderboardItem>();
        item.SetupItem(mCurrentPlayer, true);
        _PlayerTemplate.SetActive(true);
    }

    /*
     * This is called only when leaderboard doesn't contain current player's leaderboard data.
     * Can be skipped.
     * */
    public void GetUserRank()
    {
        if (ConnectivityMonitor.pIsInternetAvailable)
		{
		    WSLeague.GetGlobalLeaderboardRank(new WebServiceEventHandler(OnGetUserRank), "heroes_special_mission_lb_overall");
		}
    }
    
	//receive and parse user's rank number
	//NOTE : search server LB data to get this current player entry, through its postion ( as per rank ) 
    private void OnGetUserRank(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            int playerRank = 0;
            if (!int.TryParse(inData, out playerRank))
            {
                Logger.LogError("Failed to parse player rank.");
            }
            else
            {
                int playerPageSize = GameDataConfig.GetInt("TournamentPageSize", 100);
                // A rank within the first page needs no extra fetch. For example, rank 250 with
                // page size 100 gives (250 / 100) + 1 = 3.
                if (playerRank > playerPageSize)
                {
                    int calulatedPageSize = (playerRank / playerPageSize) + 1;

					WSLeague.GetGlobalLeaderboardLeaders(OnGetGlobalLeaderboardLeaders, "heroes_special_mission_lb_overall", calulatedPageSize);
                }
            }
        }
        else if(inEvent == WebServiceEvent.ERROR)
        {
            Debug.LogError("failed to get mission LB rank");
        }
    }

    //recieve and compare the LBEntry data to the rank data to PARSE user's Leaderboard Entry content (level, name, picture)
    private void OnGetGlobalLeaderboardLeaders(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            List<LBEntry> Leaderboard = JsonReader.Deserialize<List<LBEntry>>(inData);
            // If the parse gives null, Find throws here. A player missing from the page leaves the
            // pinned row hidden.
            mCurrentPlayer = Leaderboard.Find(e => e.member == Utilities.GetUUID());
            
            if(mCurrentPlayer != null)
            {
                SetCurrentPlayer();
            }
        }
    }

    public void OnLoadRules()
    {
    }

	/* 
     * These are UIButton Callbacks from Panel and LB.
     * */
    public void OnLoadWeeklyLB()
	{
        LastWeeksWinnerPanel.LoadLeaderBoardPopUp();
	}

    public void OnClose()
    {
        ClearMenu();
        // The static instance is cleared so ShowLeaderboards can load a fresh panel next time.
        mCurrentPlayer = null;
        _PlayerTemplate.SetActive(false);
        mInstance = null;
        Destroy(this.gameObject);
    }

    void OnDestroy()
    {
        
    }
}
