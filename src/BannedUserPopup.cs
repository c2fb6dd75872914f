/*
 * Shows a single popup for banned users that offers a support button. The first ShowUi call loads
 * the popup asynchronously, and OnPopUpLoaded builds it, stores it in _Instance and shows it.
 * Later calls show the stored instance again instead of loading another one. The button handler
 * opens the support help screen.
 */
using System;
using SelneRa.SoccerHeroes.UI;
using UnityEngine;
using SelneRa;

public class BannedUserPopup : GuiPanel
{
    public static BannedUserPopup _Instance = null;

    /// <summary>
    /// Button callback that sends the banned player to support help.
    /// </summary>
    public void OnButtonClick(){

        SupportManager.ShowHelp ();

    }

    public static void ShowUi()
    {
        // _Instance is assigned once the panel has loaded, so later calls show the existing panel
        // instead of loading another.
        if (_Instance == null)
        {
            ResourceManager.Load("banneduser.unity3d/Panel-BannedUserPopup", OnPopUpLoaded, ResourceManager.ResourceType.Object, null, true, false);
        }
        else
        {
            _Instance.Show(true);
        }
    }

    static void OnPopUpLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            // Parents the new popup under the GUI manager's state panels and names it "Banned
            // User" before caching it.
            BannedUserPopup confirmationPanel = Utilities.Instantiate<BannedUserPopup>(inObject, "Banned User",
                Singleton<GuiManager>.Instance._StatePanels);
            _Instance = confirmationPanel;
            confirmationPanel.Show(true);
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogError("Failed to load AddFriendsPopUp");
            // On a load failure the loading cursor is hidden so the screen is not stuck in a
            // loading state.
            UiLoadingCursor.Show(false);
        }
    }
}
