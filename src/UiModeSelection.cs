/*
 * Shows the mode selection panel. The first call loads the panel asset and instantiates it under
 * the GUI root, and later calls show the existing instance again. Both paths hide the transition
 * panel once the panel is shown. Tile clicks are forwarded to the static OnModeSelection callback,
 * which receives the clicked object's name.
 */
using SelneRa;
using UnityEngine;

public class UiModeSelection : GuiSingleton<UiModeSelection>
{
    /// <summary>
    /// Receives the name of the clicked tile's GameObject; while it is null, tile clicks do
    /// nothing.
    /// </summary>
    public static System.Action<string> OnModeSelection;

    public static void ShowModeSelection()
    {
        if (GuiSingleton<UiModeSelection>.Instance == null)
        {
            ResourceManager.Load("modeselectionui.unity3d/Panel-ModelTiles", OnModeSelectionLoaded);
        }
        else
        {
            GuiSingleton<UiModeSelection>.Instance.Show();
            GuiManager.HideTransitionPanel();
        }
    }

    public static void HideModeSelection()
    {
        if (GuiSingleton<UiModeSelection>.Instance != null)
        {
            GuiSingleton<UiModeSelection>.Instance.Hide();
        }
    }

    static void OnModeSelectionLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            // The new panel is shown through the singleton Instance rather than through the
            // returned object.
            Utilities.Instantiate<UiModeSelection>(inObject, "ModeSelection", Singleton<GuiManager>.Instance._Root.transform);
            GuiSingleton<UiModeSelection>.Instance.Show();
            GuiManager.HideTransitionPanel();
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            // On error only a log is written; the transition panel is not hidden on this path.
            CGDebug.LogError("Failed to load : " + inURL);
        }
    }

    /// <summary>
    /// The clicked GameObject's name is the mode key handed to listeners.
    /// </summary>
    public void OnSelectingMode(GameObject go)
    {
        if (OnModeSelection != null)
        {
            OnModeSelection(go.name);
        }
    }

}
