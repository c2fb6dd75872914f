/*
 * Lists the current stage's matches as a table of MatchSlot clones and forwards their presses to
 * listeners. The slots are built from the template on the first show, one per entry of
 * StageManager.GetMatches(). Each show then re-inits them by index and loads the stage's
 * background. Hiding drops the texture and unloads unused assets.
 */
using System.Collections.Generic;
using UnityEngine;

using SelneRa;
using System;

/// <summary>
/// This panel shows at the match select screen, this panel operates the UI buttons for the matches.
/// </summary>
public class MatchSelectPanel : GuiPanel
{
    public UITable table;
    public MatchSlot matchSlot;
    public GameObject backButton;
    public UITexture stageTexture;
    List<MatchSlot> _matchSlotList = new List<MatchSlot>();
    public event System.Action<int> OnMatchButtonPressed;
    public event System.Action OnBackButtonPressed;

    private void HandleMatchSlotPress(bool loadMatch, int matchIndex)
    {
        // Presses that do not ask to load a match are ignored.
        if (loadMatch)
        {
            OnMatchButtonPressed((int)matchIndex);
        }
    }

    private void InitMatchSlots()
    {
        UIEventListener.Get(backButton).onClick += (go) => OnBackButtonPressed();

        matchSlot.gameObject.SetActive(false);
        for (int i = 0; i < StageManager.GetMatches().Length; i++)
        {
            // Clones become children of the table so that table.Reposition can lay them out, and
            // the template itself stays hidden.
            MatchSlot go = NGUITools.AddChild(table.gameObject, matchSlot.gameObject).GetComponent<MatchSlot>();

            // The suffix is the 1-based index in three digits, so i = 4 gives 005.
            go.name += (i + 1).ToString("000");

            // Staggers the intro animations: the tenth slot (i = 9) starts after 0.18 s.
            go.introAnim.delay = i * 0.02f;
            go.OnMatchSlotPressed += HandleMatchSlotPress;
            _matchSlotList.Add(go);
        }

        table.Reposition();
    }

    protected override void OnShown()
    {
        // Slots are built only once and reused on later shows.
        if (_matchSlotList.Count == 0)
            InitMatchSlots();

        for (int i = 0; i < StageManager.GetMatches().Length; i++)
        {
            if (i >= _matchSlotList.Count)
            {
                CGDebug.LogWarning("Do we have more matches than slots? match number is " + i);
            }
            else
            {
                _matchSlotList[i].InitWithData((int)i);
            }
        }

        // A stage named Career, for example, loads StagePreviews/CareerStageBG.
        string textureFileName = Enum.GetName(typeof(Stage), StageManager.currentStage) + "StageBG";

        stageTexture.mainTexture = ResourceManager.LoadFromResources("StagePreviews/" + textureFileName) as Texture;
    }

    protected override void OnHidden()
    {
        if (stageTexture != null)
            stageTexture.mainTexture = null;

        // The texture reference is cleared first so that this unload can free the texture.
        Resources.UnloadUnusedAssets();
    }

    public void SetMatchSocialInfoArray(MatchSocialInfo[] matchSocialInfoArray)
    {
    }
}
