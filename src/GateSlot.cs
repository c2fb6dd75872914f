/*
 * Shows and drives one stage gate on a map. The gate's open state lives in StageManager's
 * UnlockedStageGates set, under the name of the stage after gateOwner. Init copies that state into
 * the locked flag. UnlockGate() opens the gate only when enough balls were earned in gateOwner,
 * while SkipUnlockedClicked opens it with no check. Both paths record and save the gate, refresh
 * every MatchSlot in the scene for the stage after gateOwner, and show the firework; UpdateUI then
 * mirrors the locked flag onto the sprites and the button.
 */
using System;
using SelneRa;
using UnityEngine;

public class GateSlot : MonoBehaviour
{
    public Stage gateOwner;
    [SerializeField]
    private GameObject lockedSprite;
    [SerializeField]
    private GameObject unlockedSprite;
    [SerializeField]
    private GameObject firework;
    [SerializeField]
    private bool locked = true;

    #pragma warning disable 0067
    public event Action<string> OnGateUnlocked;
    #pragma warning restore 0067

    void Awake()
    {
        HookListener();
    }

    void Start()
    {
    }

    public void Init()
    {
        if (firework != null)
            firework.SetActive(false);

        // Locked unless the next stage's name is already in the unlocked set, so saved progress
        // overrides the serialized default.
        locked = !StageManager.Instance.UnlockedStageGates.Contains(StageManager.GetNextStage(gateOwner).ToString());
        UpdateUI();
    }

    void HookListener()
    {
        UIEventListener.Get(gameObject).onClick += HandleButtonPress;
    }

    void HandleButtonPress(GameObject go)
    {
    }

    public void SkipUnlockedClicked()
    {
        UnlockGate(StageManager.GetNextStage(gateOwner).ToString());
        Init();

        var MatchSlots = new System.Collections.Generic.List<MatchSlot>(FindObjectsOfType<MatchSlot>());
        // Every MatchSlot found in the scene is refreshed for the stage whose enum value is one
        // above gateOwner.
        MatchSlots.ForEach(item => item.UpdateUI((Stage)((int)gateOwner + 1)));

        UpdateUI();

        if (firework != null)
            firework.SetActive(true);
    }

    void UnlockGate(string inGateName)
    {
        // The name is added before SaveGates runs, so the saved set includes it, and listeners are
        // told before the save.
        StageManager.Instance.UnlockedStageGates.Add(inGateName);
        if (OnGateUnlocked != null)
            OnGateUnlocked(inGateName);

        StageManager.Instance.SaveGates();

        EnergyManager energyManager = EnergyManager.GetInstance();
        // Energy data is re-read after every unlock, whichever path opened the gate.
        energyManager.ReadEnergyData();
    }

    public bool UnlockGate()
    {
        bool status = false;
        if (locked)
        {
            SelneRa.StageData stageData = StageManager.Instance.Database.GetStageDataFromID(gateOwner.ToString());

            // The gate opens once the balls earned reach the requirement: with 30 required, 30
            // earned opens it and 29 does not.
            if (stageData.RequiredBalls <= StageManager.Instance.GetBallsEarned(gateOwner))
            {
                status = true;
            }

            if (status)
            {
                locked = !locked;
                UnlockGate(StageManager.GetNextStage(gateOwner).ToString());
                UpdateUI();

                var MatchSlots = new System.Collections.Generic.List<MatchSlot>(FindObjectsOfType<MatchSlot>());
                MatchSlots.ForEach(item => item.UpdateUI((Stage)((int)gateOwner + 1)));

                if (firework != null)
                    firework.SetActive(true);
            }
        }

        // False both when the balls fall short and when the gate was already open.
        return status;
    }

    public void UpdateUI()
    {
        if (lockedSprite != null)
        {
            lockedSprite.SetActive(locked);
        }

        if (unlockedSprite != null)
        {
            unlockedSprite.SetActive(!locked);
        }

        UIButton button = gameObject.GetComponent<UIButton>();
        if (button != null)
        {
            // The button is clickable only while the gate is locked.
            button.isEnabled = locked;
        }
    }

    public string GetGateState()
    {
        return gateOwner.ToString();
    }

    public bool IsLocked()
    {
        return locked;
    }
}
