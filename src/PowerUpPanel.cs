/*
 * Turns taps on booster slot buttons into the static OnPowerUpClicked event, which carries the
 * booster type and a price, and refreshes the slot and mulligan displays. Awake gathers the
 * PowerupSlot and MulliganPanel components beneath the panel and hooks click listeners. Each click
 * stores the tapped slot in mCurrentPowerUpSlot, which UpdatePowerUpSlot and
 * HandleOnPowerupActivated read later. UpdateAllPowerupSlots maps a list of chosen boosters onto
 * slots by index, starts the passive ones at once, and then repositions the booster table.
 */
using SelneRa.SoccerHeroes.Gameplay.Booster;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Power up panel.
/// </summary>
public class PowerUpPanel : GuiPanel 
{
	public static event System.Action<PowerupType, int> OnPowerUpClicked;

    public UIGrid powerUpGrid;
	public TweenPosition[] powerupPanelAnimation;
	public bool _isPanelOpen = false;

    private Dictionary <string, int> _priceDictionary;

    PowerupSlot mCurrentPowerUpSlot = null;
	public PowerupSlot[] _PowerUpSlots;
    public MulliganPanel[] _MulliganPanel;
	public UITable _BoosterPanel;

	protected override void Awake()
	{
		// Passing true includes inactive children, so slots whose parent is hidden are still
		// collected and can be shown again by UpdateUI.
		_PowerUpSlots = transform.GetComponentsInChildren<PowerupSlot>(true);
		_MulliganPanel = transform.GetComponentsInChildren<MulliganPanel>(true);

		if(_PowerUpSlots != null && _PowerUpSlots.Length > 0)
		{
			for(int i = 0; i < _PowerUpSlots.Length; i++)
			{
				if(_PowerUpSlots[i].buttonCollider != null)
				{
					UIEventListener.Get(_PowerUpSlots[i].buttonCollider.gameObject).onClickBegin += OnPowerUpButtonClicked;
				}
			}
		}

		if(powerUpGrid != null)
		{
			for(int i = 0; i < powerUpGrid.transform.childCount; i++)
			{
                
				Transform child = powerUpGrid.transform.GetChild(i);

                PowerupSlot slot = child.GetComponent<PowerupSlot>();

                if(slot != null)
                {
                    // Grid slots typed Undefined get no listener, so tapping them raises no event.
                    if (slot.type == PowerupType.Undefined)
                        continue;
                    
					UIEventListener.Get(slot.gameObject).onClick += OnPowerUpButtonClicked;
                }
			}
		}
	}
	
	void HandleOnPowerupActivated(PowerupType inType)
	{
        // Refreshes every slot only when the activated type matches the last tapped slot and the
        // match is real-time multiplayer.
        if(mCurrentPowerUpSlot != null && inType == mCurrentPowerUpSlot.type)
        {
            if(StageManager.CurrentMatchType == MatchData.Type.RealTimeMultiplayer)
            {
                UpdateAllPowerUpSlots();
            }
        }
	}

	public void OnPowerupDisabled()
	{
		_BoosterPanel.Reposition();
	}

	public void OnEnable()
	{
	}

	public void OnDisable()
	{
		TogglePowerupPanelOpen(false);
	}

	private void OnPowerUpButtonClicked(GameObject go)
	{
        mCurrentPowerUpSlot = go.GetComponent<PowerupSlot>();

        // FTUE takes precedence and always reports a price of 0. Otherwise, single player raises
        // the event only while that booster is not already running, and real-time multiplayer
        // always raises it with the slot's current _Price. Any other match type raises nothing.
        if(StageManager.currentStage == Stage.FTUE)
        {
            OnPowerUpClicked(mCurrentPowerUpSlot.type, 0);
        }
        else if(PowerupManager.PowerupIsActive(mCurrentPowerUpSlot.type) == false && StageManager.CurrentMatchType == MatchData.Type.SinglePlayer)
		{
            OnPowerUpClicked(mCurrentPowerUpSlot.type, mCurrentPowerUpSlot._Price);
		}
        else if(StageManager.CurrentMatchType == MatchData.Type.RealTimeMultiplayer)
        {
            OnPowerUpClicked(mCurrentPowerUpSlot.type, mCurrentPowerUpSlot._Price);
        }
	}

    public void UpdatePowerUpSlot ()
    {
        if(mCurrentPowerUpSlot != null)
        {
            mCurrentPowerUpSlot.UpdateUI();
        }
    }

    public void UpdateAllPowerUpSlots()
    {
        if(_PowerUpSlots != null && _PowerUpSlots.Length > 0)
        {
            for(int i = 0; i < _PowerUpSlots.Length; i++)
            {
                _PowerUpSlots[i].UpdateUI();
            }
        }

        if(_MulliganPanel !=null && _MulliganPanel.Length > 0)
        {
            for (int i = 0; i < _MulliganPanel.Length; i++)
            {
                _MulliganPanel[i].UpdateUI();
            }
        }
    }

	public void UpdateAllPowerupSlots(List<BoosterRuleSet> selectedBoosters)
	{
		if(_PowerUpSlots != null && _PowerUpSlots.Length > 0)
		{
			for(int i = 0; i < _PowerUpSlots.Length; i++)
			{
				// Example: four slots and two boosters fill slots 0 and 1 and pass null to slots 2
				// and 3, which hides their parents.
				if(i < selectedBoosters.Count)
				{
					_PowerUpSlots[i].UpdateUI(selectedBoosters[i]);
					ActivatePassiveBoosters(selectedBoosters[i]);
				}
				else
				{
					_PowerUpSlots[i].UpdateUI(null);
				}
			}
		}

		// The reposition is delayed so the table lays out after the slots' parents have been
		// switched on or off above.
		_BoosterPanel.DelayedReposition();
	}

	private void ActivatePassiveBoosters(BoosterRuleSet inSelectedBooster)
	{
		if(inSelectedBooster != null) 
		{
			// Passive boosters get no visible button, because PowerupSlot.UpdateUI hides their
			// slot, so they are started here as soon as they are selected.
			if(inSelectedBooster._IsActiveBooster == false) 
			{
				PowerupManager.ActivatePassiveBooster(inSelectedBooster._Type);
			}
		}
	}

	public void TogglePowerupPanelOpen(bool direction)
    {
        

    }

	public override void Show(bool animate = true) 
	{
		base.Show(animate);
	}

	public void Deinit()
	{
        
	}

	public void DisablePowerUpSlot()
	{
		// Relies on Awake having filled _PowerUpSlots.
		for (int i = 0; i < _PowerUpSlots.Length; i++) {
			_PowerUpSlots[i].DisablePowerUpSlot ();
		}
	}
}
