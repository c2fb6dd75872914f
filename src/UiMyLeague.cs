/*
 * Shows the player's weekly zoned league. The top entries are requested in Awake, the zone name
 * and shield are set each time the panel is shown, and a countdown to the weekly reset is
 * refreshed on a timer.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using SelneRa;

public class UiMyLeague : GuiPanel
{
    public UILabel _PlayerCurrentZone;
    public UiMyLeagueMenu _Menu;
    public LeaguePopup _LeaguePopUp;
    public UIButton _ViewBtn;
    public UISprite _Trophy;
    public UILabel _LbTimer;
    public float _RefreshTime = 1f;
    string[] mLeagueNames;
    /// <summary>
    /// Seconds left until the next timer refresh. It starts at 0, so the first Update refreshes at
    /// once and later ones every _RefreshTime seconds, for example once a second at the default of
    /// 1.
    /// </summary>
    float mRefreshTIme;

    protected override void Awake()
    {
        base.Awake();
        // Requested in Awake, so the list is fetched once per panel instance and not on every
        // show.
        WSLeague.GetZonedLeaderboardLeaders(new WebServiceEventHandler(OnGetGlobalLeaderboardLeaders), WSLeague.pWeeklyLeaderboard, 1, UserData.pInstance.Zone);
        string leagueNames = GameDataConfig.GetString("LeagueNames", "Beginner");
        mLeagueNames = leagueNames.Split(';');
    }

    protected override void OnShown()
    {
        base.OnShown();
        for (int i = 0; i < mLeagueNames.Length; i++)
        {
            // The comparison ignores case, and the 1-based position picks the labels; for example,
            // index 2 gives league_name_3 and Shield3. If nothing matches, the labels keep their
            // previous values.
            if (UserData.pInstance.Zone.ToUpper() == mLeagueNames[i].ToUpper())
            {
                _PlayerCurrentZone.text = Localization.Get("league_name_"+(i+1)).ToUpper();
                _Trophy.spriteName = "Shield"+(i+1);
                break;
            }
        }
    }

    public override void Update()
    {
        mRefreshTIme -= Time.deltaTime;
        if (mRefreshTIme < 0)
        {
            mRefreshTIme = _RefreshTime;
            if (_LbTimer != null)
            {
                _LbTimer.text = TimeUtilities.GetTimerString(ServerTime.pGuestData.weeklyLBReset);
            }
        }
    }
    // called by callback 
    void OnGetGlobalLeaderboardLeaders(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if ((inEvent == WebServiceEvent.COMPLETE))
        {
            // The response is decrypted before it is deserialized into the entry list.
            List<LBEntry> data = JsonReader.Deserialize<List<LBEntry>>(Utilities.DecryptAndDecode(inData));
            _Menu.PopulateItems(data);
            UiLoadingCursor.Show(false);
        }
        else if (inEvent == WebServiceEvent.ERROR)
        {
            CGDebug.Log("Failed to load the leadboard leaders");
            UiLoadingCursor.Show(false);
        }
    }

    public void OnClickView()
    {
        _LeaguePopUp.ShowLeagueNames(mLeagueNames);
    }

    public void OnClosingLeaguePopUp()
    {
        _LeaguePopUp.Hide();
    }
}
