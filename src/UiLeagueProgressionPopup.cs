/*
 * Shows a popup whose league templates cover a window of the configured league list, with the
 * player's previous league marked as the starting one.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;

///<summary>
/// Popup that shows the player's progression through the leagues
///</summary> 
public class UiLeagueProgressionPopup : GuiPanel
{
    public const string BundlePath = "leaderboard.unity3d/Panel-LeagueProgressionPopup";

    public LeagueTemplate[] _Leagues;

    #region STATIC_METHODS

    public static void ShowPopUp()
    {
        UiLoadingCursor.Show();
        ResourceManager.Load(BundlePath, OnUILoaded, ResourceManager.ResourceType.Object);
    }

    private static void OnUILoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            UiLeagueProgressionPopup currentPanel = Utilities.Instantiate<UiLeagueProgressionPopup>(inObject, "Panel-LeagueProgressionPopup", Singleton<GuiManager>.Instance._Root.transform);
            currentPanel.Show();
            UiLoadingCursor.Show(false);
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogError("Failed to load : " + inURL);
            UiLoadingCursor.Show(false);
        }
    }
    #endregion

    public override void Show(bool animate = true)
    {
        base.Show(animate);
        var zone = UserData.pInstance.Zone;
        //Get default leaguenames
        string leagueNames = GameDataConfig.GetString("LeagueNames","Beginner,Novice");
        //split and convert to a list for easy iteration
        List<string> leagueNamesList = new List<string>(leagueNames.Split(';'));
        // Index of the player's current zone in the configured list.
        int currentZone = leagueNamesList.FindIndex(lbName => lbName == zone);

        // Computed before the shift below, so it still points to the true previous league if the
        // window moves. The loop then lowers currentZone until currentZone - 1 + _Leagues.Length
        // fits in the list.
        int prevLeagueIndex = currentZone - 1;

        //Shift initial league index down if last league
        for ( ; currentZone - 1 + _Leagues.Length > leagueNamesList.Count; currentZone--) ;

        for (int i = 0; i < _Leagues.Length; ++i)
        {
            // Template i covers list index i + currentZone - 1 and receives that index plus one.
            // For example, with 5 leagues, 3 templates and the zone at index 4, currentZone shifts
            // to 2, the templates receive 2, 3 and 4, and only the last one is marked initial.
            bool isInitial = ((i + currentZone - 1) == prevLeagueIndex);
            _Leagues[i].Init(i + currentZone, i == _Leagues.Length - 1, isInitial);         
        }
    }
}
