/*
 * Shows how many shields a stage gate needs and, when clicked, opens a tier-unlock popup for that
 * stage. SetStageData must run first: it stores the stage the popup is initialised with and writes
 * the required count into every shield text mesh. A click confirmed over the object by the map
 * camera loads the popup asynchronously. No load starts while one is already running or while an
 * exclusive panel is open. Once loaded, the popup is placed under the state panels and its skip
 * and unlock events are forwarded to this object's subscribers.
 */
using SelneRa;
using SelneRa.SoccerHeroes.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelRequirements : MonoBehaviour
{
    public event Action<bool> OnSkip;
    public event Action OnUnlockGate;

    public List<TextMesh> _TextMeshes;
    public List<TextMesh> _RequiredMeshes;

    private Stage mStage;
    private StageData mStageData;

    private bool mLoadingUI;

    private void SetRequiredText(string inText)
    {
        if (_RequiredMeshes != null && _RequiredMeshes.Count > 0)
        {
            _RequiredMeshes.ForEach(p => { p.text = inText; }); 
        }
    }

    private void SetRequiredSheilds(int inRequiredShields)
    {
        if (_TextMeshes != null && _TextMeshes.Count > 0)
        {
            _TextMeshes.ForEach(p => { p.text = inRequiredShields.ToString(); }); 
        }
    }

    public void SetStageData(Stage inStage, StageData inStageData)
    {
        mStage = inStage;
        mStageData = inStageData;
        SetRequiredSheilds(mStageData.RequiredBalls);
    }

	void OnMouseUp()
    {
        if (Utilities.IsMouseOverGameObject(CareerMap.pInstance._MapCamera, gameObject, 1000))
        {
            ShowLevelRequirementsPanel();
        }
    }

    public void ShowLevelRequirementsPanel()
    {
        if (GuiPanel._ExclusiveCount == 0 && !mLoadingUI)
        {
            // Set before loading and cleared only on COMPLETE, so repeated clicks during a load
            // are ignored.
            mLoadingUI = true;
            ResourceManager.Load("unlockgate.unity3d/Panel - TierUnlockPopup", HandleOnPanelLoaded);
        }
    }

    private void HandleOnPanelLoaded(ResourceEvent inEvent, string inUrl, object inObj, object inData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            mLoadingUI = false;
            GameObject uiObj = Instantiate((GameObject)inObj);
            uiObj.transform.parent = GuiManager.Instance._StatePanels;
            uiObj.transform.localPosition = Vector3.zero;
            uiObj.transform.localScale = Vector3.one;
            UnlockGatePanel gatePanel = uiObj.GetComponent<UnlockGatePanel>();
            gatePanel.InitGatePanel(mStage);
            // Combining with the event's current delegate copies this object's subscribers as they
            // are now; handlers added to OnSkip or OnUnlockGate afterwards are not reached by this
            // popup, and if there are none, nothing is attached.
            gatePanel.OnSkipUnlockGate += OnSkip;
            gatePanel.OnUnlockGate += OnUnlockGate;
            gatePanel.Show(true);
        }
    }

}
