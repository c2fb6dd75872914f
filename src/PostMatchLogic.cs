using System;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Avatar;
using UnityEngine;

/// <summary>
/// The "Post Match" state (object "Post MatchLogic"), entered after a won career match: shows
/// PostMatchPanel with the player in the win pose. Next plays the following match and replay the
/// same one again (both need the energy for all their rounds, otherwise the energy shop opens);
/// the celebration button announces the finished stage and goes back to the career map. The
/// panel's own close button goes to the career map. The rewards the panel lists for the balls won
/// (cash as hard currency, crowns as soft, equipment as owned articles, as the map's gifts pay them) are banked when the panel
/// first shows them; the panel's double-reward video pays them once more.
/// </summary>
public class PostMatchLogic : StateBase
{
	public static event Action<Stage> CelebrationTime;

	public PostMatchPanel _PostMatchPanel;
	public SinglePlayerLogic _SinglePlayerLogic;

	protected override void Init()
	{
		base.Init();

		if (FriendManager.pInstance != null)
		{
			FriendManager.pCanShowNotification = true;
		}
		UiLoadingCursor.Show(false);
		if (Singleton<PlayerModelAligner>.HasInstance() && AvatarManager.pCurrentPlayer != null)
		{
			Singleton<PlayerModelAligner>.Instance.SetPositionMode(PositionMode.PostMatch);
		}

		if (_PostMatchPanel == null)
		{
			CGDebug.LogError("No PostMatchPanel set on " + name, CGDebug.Mask.Gameplay);
			return;
		}
		_PostMatchPanel.OnNextMatchPressed += HandleOnNextMatchPressed;
		_PostMatchPanel.OnReplayPressed += HandleOnReplayPressed;
		_PostMatchPanel.OnCelebrationPressed += HandleOnCelebrationPressed;
		_PostMatchPanel.OnShow += HandleOnPanelShown;
		AddPanel(_PostMatchPanel, true);
	}

	protected override void DeInit()
	{
		base.DeInit();

		if (_PostMatchPanel != null)
		{
			_PostMatchPanel.OnNextMatchPressed -= HandleOnNextMatchPressed;
			_PostMatchPanel.OnReplayPressed -= HandleOnReplayPressed;
			_PostMatchPanel.OnCelebrationPressed -= HandleOnCelebrationPressed;
			_PostMatchPanel.OnShow -= HandleOnPanelShown;
		}
		RemoveAllPanels(true);
	}

	// The rewards are banked when the panel first lists them, so closing the app there keeps them; the panel shown
	// again (after the shop) banks nothing more.
	private void HandleOnPanelShown()
	{
		_PostMatchPanel.OnShow -= HandleOnPanelShown;
		if (_PostMatchPanel.rewardsList != null && _PostMatchPanel.rewardsList.pDataList != null)
		{
			foreach (ItemListData reward in _PostMatchPanel.rewardsList.pDataList)
			{
				if (reward.itemType == ItemListType.CASH)
				{
					UserData.pInstance.AddCurrency(CurrencyType.HardCurrency, reward.quantity);
				}
				else if (reward.itemType == ItemListType.CROWNS)
				{
					UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, reward.quantity);
				}
				else if (reward.itemType == ItemListType.EQUIPMENT)
				{
					// Equipment ids come joined by "/".
					foreach (string id in reward.idString.Split('/'))
					{
						UserData.pInstance.AddToOwnedItems(id);
					}
				}
			}
			UserData.Save();
		}
	}

	private void HandleOnNextMatchPressed(bool inCountFinished)
	{
		PlayMatch(StageManager.currentMatch + 1);
	}

	private void HandleOnReplayPressed(bool inCountFinished)
	{
		PlayMatch(StageManager.currentMatch);
	}

	private void PlayMatch(int inMatch)
	{
		RoundBasedEnergy energy = StageManager.Instance.GetLivesForAllRounds(inMatch);
		if (energy != null && !PlayerIOManager.Energy.IsHaveEnergy(energy._LivesDeduction))
		{
			UiShop.LoadStoreWithType(CurrencyType.Energy, true);
			return;
		}

		StageManager.currentMatch = inMatch;
		StageManager.CurrentMatchType = MatchData.Type.Career;
		StageManager.pCurrentRound = 0;
		StageManager.shouldIntroduceStage = true;
		fsm.ChangeState("Single Player");
	}

	private void HandleOnCelebrationPressed()
	{
		if (CelebrationTime != null)
		{
			CelebrationTime(StageManager.currentStage);
		}

		StageManager.pCurrentRound = 0;
		SinglePlayerLogic singlePlayer = _SinglePlayerLogic != null ? _SinglePlayerLogic : FindObjectOfType<SinglePlayerLogic>();
		if (singlePlayer != null)
		{
			singlePlayer.DestroyStage();
		}
		fsm.ChangeState("Career Map");
	}
}
