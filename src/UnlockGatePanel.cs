using System;
using UnityEngine;
using SelneRa;

/// <summary>
/// InitGatePanel stores the gate's stage and builds the panel from that stage's data: cost, title,
/// progress texts, tick and cross sprites, the skip and continue buttons, and an asynchronous city
/// texture load. OnSkipGate spends the stage's hard cost and reports the outcome through
/// OnSkipUnlockGate. It then hides the panel on success or opens the store's hard-currency tab on
/// failure. OnUnlockedGate hides the panel, sets the city achievement and raises OnUnlockGate.
/// InitGatePanel has to run first, because both skip and refresh look up data through the stored
/// stage.
/// </summary>
public class UnlockGatePanel : GuiPanel
{
	public event Action OnUnlockGate;
	public event Action<bool> OnSkipUnlockGate;

	public UILabel _TitleLabel;
	public UILabel _CostLabel;
	
	public UILabel _BallsToCollect;
	public GameObject _MoreBallsHintTxt;
	public UILabel _LevelsToComplete;

	public GameObject _SkipButton;
	public GameObject _ContinueButton;

	public UITexture[] _CityMaps;
	public UISprite _BallTickSprite;
	public UISprite _LevelTickSprite;
	
	public UISprite _BallCrossSprite;
	public UISprite _LevelCrossSprite;

	public GameObject _CelebrationParticles;

	public string _TitleText = "city_unlocked";
	
	/// <summary>
	/// The stage whose gate is shown; its enum name is the id used to look up its StageData.
	/// </summary>
	Stage gateState;

	public void OnUnlockedGate()
	{
		Hide();
		SelneRa.Gameplay.Achievements.CGAchievementManager.SetAchievement(SelneRa.Gameplay.Achievements.AchievementType.CompleteOneCity, 1);
		if(OnUnlockGate != null)
		{
			OnUnlockGate();
		}
	}

	protected override void OnHidden ()
	{
		base.OnHidden ();
	}

	public void OnSkipGate()
	{
		// If no stage data is found, nothing is charged and no event is raised.
		StageData stageData = StageManager.Instance.Database.GetStageDataFromID(gateState.ToString());
		
		if(stageData != null)
		{
			bool success = PlayerIOManager.UserData.SubtractHardCurrency(stageData.hardCost);
            // Listeners are told the result before the panel hides or the store opens, whether the
            // purchase succeeded or failed.
            if (OnSkipUnlockGate != null)
            {
                OnSkipUnlockGate(success);
            }
			if(!success)
			{
				UiShop.ShowUi("Store", string.Empty);
				UiPurchase._SubTab = CurrencyType.HardCurrency;
			}
			else
			{
				Hide ();
			}
		}
	}

	void UpdateUI()
	{
		StageData stageData = StageManager.Instance.Database.GetStageDataFromID(gateState.ToString());

		int ballsEarned = StageManager.Instance.GetBallsEarned(gateState);
		// With RequiredBalls 30 and 32 balls earned, 30 - 32 = -2 <= 0, so the balls requirement
		// is met.
		bool ballsInPosession = (stageData.RequiredBalls - ballsEarned <= 0);

		string title = stageData._DisplayName;
		_CostLabel.text = stageData.hardCost.ToString();
		_TitleLabel.text = title;

		// Resets every tick, cross and button to hidden and the text labels to shown; the branches
		// below turn on only what applies.
		SetDefault(false);

		string message = Localization.Get("levels_to_complete");
		//subtract 1 cause city1 unlocks after 0 cities is completed
		Stage cityToUnlock = (Stage)(gateState - 1);
		bool cityPassed = StageManager.Instance.IsStagePassed(cityToUnlock);
		// {x} becomes the number of matches needed to reach the previous stage.
		message = message.Replace("{x}", StageManager.GetMatchesTillStage((int)cityToUnlock).ToString());
		_LevelsToComplete.text = message;
		message = Localization.Get("balls_to_collect");

		// The shown count is capped at the requirement: 35 of 30 earned shows 30 for both
		// placeholders.
		if(ballsEarned >= stageData.RequiredBalls)
			message = message.Replace("{x}", stageData.RequiredBalls.ToString()).
				Replace("{y}", stageData.RequiredBalls.ToString());
		else
			message = message.Replace("{x}", ballsEarned.ToString()).
				Replace("{y}", stageData.RequiredBalls.ToString());


		_BallsToCollect.text = message;
	
		// The full-unlock layout also needs the effects panel to exist; without it the else branch
		// runs even when both requirements are met.
		if(ballsInPosession && cityPassed && Singleton<GuiManager>.Instance._EffectsPanel != null)
		{
			_TitleLabel.text = Localization.Get(_TitleText);
			_BallTickSprite.gameObject.SetActive(true);
			_MoreBallsHintTxt.gameObject.SetActive(false);
			_LevelTickSprite.gameObject.SetActive(true);

			// Continue only appears when more matches exist than the current stage's match info
			// holds.
			if(StageManager.GetMatches().Length > StageManager.CurrentStageMatchInfo.Length)
			{
				_ContinueButton.SetActive(true);
			}
			
            if (!string.IsNullOrEmpty(stageData._AssetPath))
            {
                ResourceManager.Load(stageData._AssetPath, OnCityTextureLoaded, ResourceManager.ResourceType.Object, null, true, false);
            }
		}
		else
		{
			//show the crosses first
			if(ballsInPosession)
			{
				_BallCrossSprite.gameObject.SetActive(false);
				_BallTickSprite.gameObject.SetActive(true);
			}
			else
			{
				_BallCrossSprite.gameObject.SetActive(true);
			}
			
			//if levels are passed but balls are missing then show tick and offer the skip
			if(cityPassed && !ballsInPosession)
			{
				_LevelCrossSprite.gameObject.SetActive(false);
				_LevelTickSprite.gameObject.SetActive(true);
				
				// Skipping for currency is offered only while matches remain to earn balls from.
				if(StageManager.GetMatches().Length > StageManager.CurrentStageMatchInfo.Length)
				{
					_SkipButton.SetActive(true);
				}
				else
				{
					//if we have reached here it means the player has completed whole game
					//so no matches available
					_MoreBallsHintTxt.gameObject.SetActive(false);
				}
			}
			else if(!cityPassed)
			{
				_LevelCrossSprite.gameObject.SetActive(true);
			}
			
            if (!string.IsNullOrEmpty(stageData._AssetPath))
            {
                ResourceManager.Load(stageData._AssetPath, OnCityTextureLoaded, ResourceManager.ResourceType.Object, null, true, false);
            }

			// In this branch both requirements can only be met when the effects panel is missing,
			// and that is the only case that turns the particles on.
			_CelebrationParticles.SetActive(ballsInPosession && cityPassed);
		}
	}

    /// <summary>
    /// Only the skip button is null-checked here; every other reference must be assigned.
    /// </summary>
    void SetDefault(bool inStatus)
    {
        if (_SkipButton != null)
        {
            _SkipButton.gameObject.SetActive(inStatus);
        }
        _LevelsToComplete.gameObject.SetActive(!inStatus);
        _BallsToCollect.gameObject.SetActive(!inStatus);
        _MoreBallsHintTxt.gameObject.SetActive(!inStatus);
        
        _LevelCrossSprite.gameObject.SetActive(inStatus);
        _BallCrossSprite.gameObject.SetActive(inStatus);
        _BallTickSprite.gameObject.SetActive(inStatus);
        _LevelTickSprite.gameObject.SetActive(inStatus);
        _ContinueButton.SetActive(inStatus);
    }

	/// <summary>
	/// The same loaded object goes to every assigned city map; an object that isn't a Texture is
	/// assigned as null.
	/// </summary>
	void OnCityTextureLoaded(ResourceEvent inEvent, string inURL, object inObject, object nUserData)
	{
		if(inEvent == ResourceEvent.COMPLETE)
		{
			foreach(UITexture cityTexture in _CityMaps)
			{
				if(inObject != null && cityTexture != null)
				{
					cityTexture.mainTexture = inObject as Texture;
				}
			}
		}
	}

	
	public void InitGatePanel(Stage inState)
	{
		gateState = inState;
		UpdateUI();
	}
}
