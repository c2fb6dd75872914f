/*
 * Shows last week's tournament result. OnShown fills fixed leaderboard rows from
 * UserNotifyTournamentRewards.pLeaders, and SetReward parses a "type|amount" string into the
 * collect button text, the reward type and the amount. The collect click applies that amount to
 * the player's coins or cash and then hides the panel. The all-winners button loads the winners
 * panel prefab and starts its leaderboard request, and when the out-tween finishes, HandleOnClose
 * destroys this panel and unloads its asset bundle.
 */
using UnityEngine;
using SelneRa;
using System.Collections.Generic;

/// <summary>
/// Handles the Tournament Previous Week Rewards
/// </summary>
public class UiTournamentRewards : GuiPanel 
{
    public CGWidget _CollectBtn = null;
    public UISprite _CashIcon = null;
    public UISprite _CoinsIcon = null;
    public UIGrid _Grid = null;
    public UIButton _AllWinnersBtn = null;

    public List<UiLeaderboardItem> _LeaderboardItems = new List<UiLeaderboardItem>();

    /// <summary>
    /// Set by SetReward; keeps its earlier value (0 at start) if the amount does not parse.
    /// </summary>
    protected int mServerReward = 0;
    protected string mRewardType = string.Empty;


    #region GuiPanel Methods

    protected override void Awake()
    {
        base.Awake();
        UIEventListener.Get(_AllWinnersBtn.gameObject).onClickBegin    += (GameObject go) => { OnClickAllWinners(); };
        UIEventListener.Get(_CollectBtn.gameObject).onClickBegin       += (GameObject go) => { OnClickCollectRewards(); };
        OnTweenOutComplete += HandleOnClose;
    }

    /// <summary>
    /// Loads the LastWeeksWinner prefab
    /// </summary>
    void OnClickAllWinners()
    {
        // With no connection, the no-internet popup is shown and nothing is loaded.
        if (ConnectivityMonitor.pIsInternetAvailable)
        {
            ResourceManager.Load("lastweekwinners.unity3d/Panel - TournamentLastWinners", OnRewardPanelLoaded, ResourceManager.ResourceType.Object);
        }
        else
        {
            GuiManager.ShowNoInternetPopUp(null, true, true);
        }
    }

    /// <summary>
    /// Instantiates 'LastWeeksWinners' panel
    /// </summary>
    private void OnRewardPanelLoaded(ResourceEvent inEvent, string inUrl, object inObject, object inData)
    {
        if (inEvent.Equals(ResourceEvent.COMPLETE))
        {
            GameObject lGo = Instantiate(inObject as GameObject) as GameObject;
            lGo.transform.parent = GuiManager.Instance._StatePanels;
            lGo.transform.localPosition = Vector3.zero;
            lGo.transform.localScale = Vector3.one;

            // The instance is first placed under the state panels and then moved to the overlay
            // panels. Local scale and position are reset after each move, so it ends centered at
            // unit scale.
            lGo.transform.parent = GuiManager.Instance._OverlayPanels;
            lGo.transform.localScale = Vector3.one;
            lGo.transform.localPosition = Vector3.zero;

            LastWeeksWinnerPanel lPanel = lGo.GetComponent<LastWeeksWinnerPanel>();
            lPanel.Show();
            lPanel.ShowLeaderboard();
        }
    }
    
    /// <summary>
    /// Shows the Win listings of tournament at Top 
    /// </summary>
    protected override void OnShown()
    {
        base.OnShown();
        if (_LeaderboardItems != null && _LeaderboardItems.Count > 0)
        {
            for (int i = 0; i < _LeaderboardItems.Count; i++)
            {
                // Rows are matched to leaders by position; with 3 rows and 2 leaders, the third
                // row is hidden.
                if (UserNotifyTournamentRewards.pLeaders.Count > i)
                {
                    _LeaderboardItems[i].gameObject.SetActive(true);
                    _LeaderboardItems[i].SetupItem(UserNotifyTournamentRewards.pLeaders[i]);
                }
                else
                {
                    _LeaderboardItems[i].gameObject.SetActive(false);
                }
            }
        }

        if (_Grid != null)
        {
            // Asks the grid to lay out again now that rows may have been shown or hidden.
            _Grid.repositionNow = true;
        }
    }
    #endregion

    /// <summary>
    /// Set the Reward [Coins/Cash]  of player for last week
    /// </summary>
    /// <param name="inVal"></param>
    public void SetReward(string inVal)
    {
        if(!string.IsNullOrEmpty(inVal) && _CollectBtn != null)
        {
            // Expects "type|amount": "Coins|500" sets the button text to 500, the type to Coins,
            // the coin icon on and the amount to 500. A string with no '|' changes nothing.
            string[] lStr = inVal.Split('|');
            if(lStr != null && lStr.Length > 1)
            {
                _CollectBtn.SetText(lStr[1]);

                mRewardType = lStr[0];

                // A type other than Coins or Cash leaves both icons as they were, and
                // OnClickCollectRewards then adds nothing.
                if(lStr[0] == "Coins" )
                {
                    if(_CoinsIcon != null) _CoinsIcon.gameObject.SetActive(true);
                    if(_CashIcon != null) _CashIcon.gameObject.SetActive(false);
                }
                else if(lStr[0] == "Cash" )
                {
                    if(_CoinsIcon != null) _CoinsIcon.gameObject.SetActive(false);
                    if(_CashIcon != null) _CashIcon.gameObject.SetActive(true);
                }

                try
                {
                    mServerReward = int.Parse(lStr[1]);
                }
                catch (System.Exception exc)
                {
                    CGDebug.LogError("Rewards Parsing Error : " + exc, CGDebug.Mask.Tournament, CGDebug.Priority.High);
                }
            }
        }
    }

    public void HandleOnClose()
    {
        OnTweenOutComplete -= HandleOnClose;
        Destroy(this.gameObject);
        ResourceManager.Unload("pftournamentreward.unity3d/Panel - TournamentWeeklyRewards", false, true);
    }

    /// <summary>
    /// Updates Reward in player bank
    /// </summary>
    private void OnClickCollectRewards()
    {
        if(mRewardType == "Coins" )
        {
            // A negative amount is taken from the balance as its absolute value, e.g. -200
            // subtracts 200. Only non-negative coin amounts count toward TotalSCWinningsMisc.
            if(mServerReward >= 0)
            {
                PlayerIOManager.UserData.AddSoftCurrency(mServerReward);
                UserData.pInstance.TotalSCWinningsMisc += mServerReward;
            }
            else
            {
                PlayerIOManager.UserData.SubtractSoftCurrency(-mServerReward);
            }

            CGDebug.LogException("Rewarded user with "+mServerReward+" Coins \n"+"This is an info, Used by AdminTool", CGDebug.Priority.High);
        }
        else if(mRewardType == "Cash")
        {
            if(mServerReward >= 0)
            {
                PlayerIOManager.UserData.AddHardCurrency(mServerReward);
            }
            else
            {
                PlayerIOManager.UserData.SubtractHardCurrency(-mServerReward);
            }
            CGDebug.LogException("Rewarded user with "+mServerReward+" Cash \n"+"This is an info, Used by AdminTool", CGDebug.Priority.High);
        }
        // Saves after the balance change and clears the two stored PlayerPrefs keys, then hides
        // the panel, whose out-tween completion runs HandleOnClose.
        UserData.Save();
        PlayerPrefs.DeleteKey("LeaderboardAwards");
        PlayerPrefs.DeleteKey("PlayerRankEntry");
        Hide();
    }
}
