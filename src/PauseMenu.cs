/*
 * Pause panel for single-player matches. Showing it pauses the game, sets the restart label and
 * shows the hearts a restart would cost. Hiding it unpauses the game and saves data when settings
 * changed. All four buttons go through OnClick. A restart checks energy, may deduct it and calls
 * RestartRound, or opens the energy store instead. Kick and scenario-start events from
 * ScenarioLogic maintain mKickTaken, which decides whether an Arcade restart is charged. The
 * static OnRestarting and OnGivingUp events let other code react.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;

public class PauseMenu : GuiPanel
{
	public static event System.Action OnRestarting = null;
	public static event System.Action OnGivingUp = null;

	#region Inspector Variables
	public SinglePlayerLogic _PlayerLogic;
	
	public CGWidget _ContinueBtn = null;
	public CGWidget _RestartBtn = null;
	public CGWidget _RestartLivesWidget = null;
	public CGWidget _GiveUpBtn = null;
	public CGWidget _CloseBtn = null;
	public UICheckbox _Sounds = null;
	public UICheckbox _Music = null;

	public GameObject _UnlimitedLifeWidget = null;
	#endregion

    #region Private Variables
    /// <summary>
    /// Reset to false on every show. OnHidden saves data only when it is true.
    /// </summary>
    private bool mSettingsChanged = false;

	/// <summary>
	/// True once a kick has happened in the current scenario. Cleared on scenario start and after
	/// an Arcade restart goes through.
	/// </summary>
	private bool mKickTaken = false;
	#endregion

	#region Unity Methods

	private void Start()
	{
		if(_ContinueBtn != null)
		{
			UIEventListener.Get(_ContinueBtn.gameObject).onClick += OnClick;
		}

		if(_CloseBtn != null)
		{
			UIEventListener.Get(_CloseBtn.gameObject).onClick += OnClick;
		}

		// Restart and give-up are subscribed without the null checks used for continue and close,
		// so both must be assigned.
		UIEventListener.Get(_RestartBtn.gameObject).onClick += OnClick;
		UIEventListener.Get(_GiveUpBtn.gameObject).onClick += OnClick;

		ScenarioLogic.OnKick += HandleOnKick;
		ScenarioLogic.OnScenarioStart += HandleOnScenarioStart;
	}

	private void HandleOnScenarioStart(string arg1, bool arg2)
	{
		mKickTaken = false;
	}

	private void HandleOnKick()
	{
		mKickTaken = true;
	}

	#endregion

	#region Base Class Overrides
	
	protected override void OnShown ()
	{
		base.OnShown();
		UpdateUI();

        mSettingsChanged = false;

        if(PauseManager.Instance != null)
		{
			PauseManager.Pause();
		}

		// Round-based Arcade levels label the button "restartRound". Every other case uses
		// "restart".
		if(StageManager.CurrentMatchType == MatchData.Type.Arcade)
		{
			if(_RestartBtn != null && _RestartBtn._Label != null)
			{
				if(QuestManager.Instance != null && QuestManager.Instance.IsRoundBasedLevel()) 
				{
					_RestartBtn._Label.text = Localization.Get("restartRound");
				}
				else
				{
					_RestartBtn._Label.text = Localization.Get("restart");
				}
			}
		}
		else
		{
			_RestartBtn._Label.text = Localization.Get("restart");
		}

		int restartLives = 0;

		if(StageManager.Instance != null)
		{
			// Stays 0 when there is no StageManager, so Arcade restarts then display a cost of 0.
			restartLives = StageManager.Instance.GetLivesForCurrentRound(StageManager.currentMatch);
		}

		EnergyManager energyInstance = EnergyManager.GetInstance();
		if(_RestartLivesWidget != null)
		{
			if(energyInstance != null)
			{
				// With unlimited energy the cost widget is swapped for the unlimited-life widget.
				_RestartLivesWidget.gameObject.SetActive(!energyInstance.pIsUnlimitedEnergyOn);
				_UnlimitedLifeWidget.gameObject.SetActive(energyInstance.pIsUnlimitedEnergyOn);
			}

			if(StageManager.CurrentMatchType == MatchData.Type.Blitz || StageManager.CurrentMatchType == MatchData.Type.Challenge)
			{
				// 2 is used when no Blitz logic is present. Otherwise the cost is the configured
				// replay cost (default 2) or tournament cost (default 5).
				int cost = 2;
				if( BlitzLogic.Instance != null && BlitzLogic.Instance._BlitzPreMatchLogic != null)
				{
					cost = BlitzLogic.Instance._BlitzPreMatchLogic.pIsReplaying ? GameDataConfig.GetInt("TournamentReplayCost", 2) : GameDataConfig.GetInt("TournamentCost", 5);
				}

				// The cost is shown only while the quest timer runs. OnClick likewise charges only
				// in that state, so a restart with the timer stopped displays 0.
				if(QuestTimer.pStartTimer)
				{
					_RestartLivesWidget.SetText(cost.ToString(),true);
				}
				else
				{
					_RestartLivesWidget.SetText("0",true);
				}
			}
			else if(StageManager.CurrentMatchType == MatchData.Type.Arcade)
			{
				RoundData roundData = null;
				if(QuestManager.Instance != null)
				{
					roundData = QuestManager.Instance.GetRoundData();
				}
				if(roundData != null)
				{
					//If there were no goals, misses and mulligans, then nothing happened in this round. So set the cost as 0.
					if(roundData.GetRoundGoals() > 0 || roundData.GetRoundMisses() > 0|| roundData.GetMulliganRecordCount() > 0)
					{
						_RestartLivesWidget.SetText(restartLives.ToString(), true);
					}
					else
					{
						_RestartLivesWidget.SetText("0",true);
					}
				}
				else
				{
					// With no round data, the restart is shown as free.
					_RestartLivesWidget.SetText("0", true);
				}			
			}
		}
	}
	
	private void UpdateUI()
	{
		if(_Sounds != null)
		{
			_Sounds.isChecked = !AudioController.SoundMuted;
		}

		// _Music is used without a null check, so it must be assigned.
		_Music.isChecked = !AudioController.MusicMuted;
	}
	
	protected override void OnHidden ()
	{
		base.OnHidden();
		
		//Make sure to unpause also
		PauseManager.Unpause();

		if(mSettingsChanged)
		{
			Data.Instance.Save();
		}
	}
	
	#endregion
	
	#region Utility Methods

	private void OnClick(GameObject inObject)
	{
		// Continue and close both just hide the panel. OnHidden then unpauses.
		if((_ContinueBtn != null && inObject == _ContinueBtn.gameObject) || (_CloseBtn != null && inObject == _CloseBtn.gameObject))
		{
			Hide();
		}
		else if(inObject == _RestartBtn.gameObject)
		{
			if(StageManager.CurrentMatchType == MatchData.Type.Arcade)
			{
                // Tags the round's failure as a restart before deciding the cost.
                RoundData roundData = QuestManager.Instance.GetRoundData();
                if(roundData != null)
                {
                    roundData._FailReason = "restart";
                }

				int energyToDeduct = StageManager.Instance.GetLivesForCurrentRound(StageManager.currentMatch);

				// A restart is allowed with enough energy, or while still on the first scenario
				// with no kick taken. Example: 0 hearts, scenario 0, no kick restarts without a
				// store popup.
				if(PlayerIOManager.Energy.IsHaveEnergy(energyToDeduct) || (StageManager.matchStateData.currentScenario == 0 && !mKickTaken))
				{
					RoundData roundPlayed = QuestManager.Instance.GetRoundData();

					// Energy is deducted only when something happened (a kick, a later scenario,
					// or a mulligan) and pCurrentRound is above 0. Example: round 0 with a kick
					// restarts without deducting.
					if(mKickTaken || StageManager.matchStateData.currentScenario > 0 || (roundPlayed != null && roundPlayed.GetMulliganRecordCount()>0))
					{
						if(StageManager.pCurrentRound > 0)
						{
							PlayerIOManager.Energy.LostEnergy(energyToDeduct);
							RestartRound();
						}
						else
						{
							RestartRound();
						}
					}
					else
					{
						RestartRound();
					}

					mKickTaken = false;
				}
				else 
				{
					ShowOutOfEnergyPopUp();
				}
			}
			
			// This is a separate if, not an else-if, but the match types do not overlap, so at
			// most one branch runs.
			if(StageManager.CurrentMatchType == MatchData.Type.Blitz || StageManager.CurrentMatchType == MatchData.Type.Challenge)
			{
				// If Blitz logic is missing or the timer is not running, the round restarts
				// without an energy check or an analytics event.
				if(BlitzLogic.Instance != null && BlitzLogic.Instance._BlitzPreMatchLogic != null && QuestTimer.pStartTimer)
				{
					int cost = BlitzLogic.Instance._BlitzPreMatchLogic.pIsReplaying ? GameDataConfig.GetInt("TournamentReplayCost", 2) : GameDataConfig.GetInt("TournamentCost", 5);
					if(PlayerIOManager.Energy.IsHaveEnergy(cost))
					{
						Dictionary<string, object> parameters = new Dictionary<string, object>();

						// The analytics event reports 0 lives under unlimited energy and the
						// computed cost otherwise.
						if (EnergyManager.GetInstance().pIsUnlimitedEnergyOn == true)
						{
							parameters.Add("roundPlayEntryType", "Unlimited_Hearts");
							parameters.Add("livesCount", 0);
						}
						else
						{
							parameters.Add("roundPlayEntryType", "Paid");
							parameters.Add("livesCount", cost);
						}
						
						
						CGAnalyticsManager.SendCustomEvent("leagueRoundPlay", parameters);
						
						RestartRound();
					}
					else 
					{
						ShowOutOfEnergyPopUp();
					}
				}
				else
				{
					RestartRound();
				}
			}
		}

		else if(inObject == _GiveUpBtn.gameObject)
		{
            RoundData roundData = QuestManager.Instance.GetRoundData();
            if(roundData != null)
            {
                roundData._FailReason = "gaveup";
            }

			RoundBasedEnergy roundBasedEnergy = StageManager.Instance.GetLivesForAllRounds(StageManager.currentMatch);

			// Listeners run before Hide, so they see the game still paused.
			if(OnGivingUp != null)
			{
				OnGivingUp();
			}

			Hide();

			// Only Arcade matches hand the give-up to the player logic as a fail.
			if(StageManager.CurrentMatchType == MatchData.Type.Arcade)
			{
				if(_PlayerLogic != null)
				{
					_PlayerLogic.HandleFail();
				}
				else
				{
					Debug.LogError("Player logic is not set in pausemenu for giving up");
				}
			}
		}
	}
	
	/// <summary>
	/// Records a level fail event, then hides the panel, which unpauses it through OnHidden. It
	/// flags the stage intro and raises OnRestarting. It then shuffles every round's scenarios so
	/// the replay runs them in a new order. OnRestarting listeners run before the shuffle.
	/// </summary>
	private void RestartRound()
	{
		//Record level fail event
		PostMatchFailPanel.RecordLevelFailEvent();
		
		Hide();

		StageManager.shouldIntroduceStage = true;
		
		if(OnRestarting != null)
		{
			OnRestarting();
		}

		// Shuffle the list before running it again.
		MatchData cgmatch = StageManager.GetMatch();
		if (cgmatch != null)
		{
			CGQuestData qData = cgmatch._QuestData;
			if (qData != null)
			{
				if (qData._RoundData != null)
				{
					foreach(RoundData roundData in qData._RoundData)
					{
						Utilities.ShuffleList<ScenarioData>(roundData._Scenarios);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Opens the store on the energy currency.
	/// </summary>
	private void ShowOutOfEnergyPopUp()
	{
		//display out of energy panel
		UiShop.LoadStoreWithType(CurrencyType.Energy, false);
	}
	
	public void OnToggleSound ()
	{
		AudioController.ToggleSoundMute();
	}
	
	public void OnToggleMusic ()
	{
		AudioController.ToggleMusicMute();
	}
	
	#endregion
}
