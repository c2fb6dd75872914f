/*
 * A panel whose back control hides it and whose last-winners control, or the P key checked each
 * frame, closes the attached EventLeaderboard and asynchronously loads a separate last-week
 * winners panel from a bundle. The load callback is static, so it uses none of this panel's state.
 * When the load completes, it hides the loading cursor, instantiates the prefab, parents it under
 * the state-panel anchor found by path, resets its transform and shows its leaderboard. When the
 * load fails, it hides the cursor and logs an error.
 */
using UnityEngine;
using System;
using SelneRa;

public class EventLeaderboardPanel : GuiPanel {

    public CGWidget _LastWinners;

    protected override void Awake() {
        base.Awake();
        // Each listener is attached only when its widget is assigned, so either widget may be left
        // empty in the scene.
        if (_BackButton != null) {
            UIEventListener.Get(_BackButton.gameObject).onClick += (go) => { Hide(true); };
        }

        if(_LastWinners != null) {
            UIEventListener.Get(_LastWinners.gameObject).onClick += (go) => { LoadLastWeekWinners(); };
        }
    }

    private void LoadLastWeekWinners() {
        // The current leaderboard is closed before the load starts; the loading cursor shown next
        // covers the gap until the new panel appears.
        gameObject.GetComponent<EventLeaderboard>().OnClose();

        UiLoadingCursor.Show(true);
        SelneRa.ResourceManager.Load("lastweekwinners.unity3d/Panel - TournamentLastWinners", OnLastWinnerUILoaded, SelneRa.ResourceManager.ResourceType.Object);
    }

    private static void OnLastWinnerUILoaded(SelneRa.ResourceEvent inEvent, string inUrl, object inObj, object inData) {
        // Only COMPLETE and ERROR hide the cursor; any other event leaves it showing.
        if (inEvent == SelneRa.ResourceEvent.COMPLETE) {
            UiLoadingCursor.Show(false);
            if (inObj != null) {
                GameObject obj = GameObject.Instantiate((GameObject)inObj) as GameObject;
                if (obj != null) {
                    LastWeeksWinnerPanel ui = obj.GetComponent<LastWeeksWinnerPanel>();
                    GameObject anchorObj = GameObject.Find("[UI]/Anchor/StatePanels");
                    // Reparenting before resetting local position and scale puts the panel at the
                    // anchor's origin at unit scale, whatever its transform was in the prefab.
                    ui.transform.parent = anchorObj.transform;
                    ui.transform.localPosition = Vector3.zero;
                    ui.transform.localScale = Vector3.one;
                    ui.Show(true);

                    ui.ShowLeaderboard();
                }
            }
        } else if(inEvent == SelneRa.ResourceEvent.ERROR) {
            UiLoadingCursor.Show(false);
            SelneRa.CGDebug.LogError("ERROR!!: in loading Event LB", SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.High);
        }
    }

    public override void Update() {
        base.Update();
        if (Input.GetKeyDown(KeyCode.P)) {
            LoadLastWeekWinners();
        }
    }

}
