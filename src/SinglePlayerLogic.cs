using System;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Avatar;
using UnityEngine;

/// <summary>
/// The "Single Player" state (object "Single PlayerLogic"): plays one round of the career match
/// StageManager points at (currentMatch, pCurrentRound) through MatchLogic. MatchLogic re-enters
/// this state for the next round or a restarted one. A lost round shows the round-fail or
/// out-of-kicks panel; when the match ends the state goes to "Post Match" if the quest was
/// completed, and back to "Career Map" if it was given up.
/// </summary>
public class SinglePlayerLogic : StateBase
{
	public static event Action OnSinglePlayerMatchEnded;

	public MatchLogic match;
	public UiRoundFail _RoundFailPanel;
	public OutOfKicksPanel _OutOfKicksPanel;

	protected override void Init()
	{
		base.Init();

		MatchLogic.StageLoaded += HandleStageLoaded;
		MatchLogic.OnMatchEnded += HandleOnMatchEnded;
		MatchLogic.OnShowRoundFailUI += HandleOnShowRoundFail;
		MatchLogic.OnShowOutOfKicks += HandleOnShowOutOfKicks;

		if (FriendManager.pInstance != null)
		{
			FriendManager.pCanShowNotification = false;
		}
		if (Singleton<PlayerModelAligner>.HasInstance() && AvatarManager.pCurrentPlayer != null)
		{
			Singleton<PlayerModelAligner>.Instance.SetPositionMode(PositionMode.SinglePlayer);
		}
		if (match.hud != null)
		{
			AddPanel(match.hud, true);
		}

		Initialize();
	}

	protected override void DeInit()
	{
		base.DeInit();

		MatchLogic.StageLoaded -= HandleStageLoaded;
		MatchLogic.OnMatchEnded -= HandleOnMatchEnded;
		MatchLogic.OnShowRoundFailUI -= HandleOnShowRoundFail;
		MatchLogic.OnShowOutOfKicks -= HandleOnShowOutOfKicks;

		match.DeInitialize();
		RemoveAllPanels(true);
	}

	/// <summary>
	/// Starts the current career match (or the QuickPlay match) at the current round. A match
	/// started from its first round forgets the results of any earlier play.
	/// </summary>
	public void Initialize()
	{
		MatchData matchData = StageManager.GetMatch(MatchData.Type.Career);
		if (matchData == null)
		{
			CGDebug.LogError("No match data for career match " + StageManager.currentMatch, CGDebug.Mask.Gameplay, CGDebug.Priority.High);
			HandleFail();
			return;
		}

		if (StageManager.pCurrentRound == 0 && matchData._QuestData != null)
		{
			matchData._QuestData.ClearRoundScenarios();
		}
		match.Initialize(matchData, string.Empty, true);
	}

	public void DestroyStage()
	{
		match.DestroyStage();
	}

	/// <summary>
	/// The level is lost or given up: it is recorded as failed, and the player goes back to the
	/// career map.
	/// </summary>
	public void HandleFail()
	{
		PostMatchFailPanel.RecordLevelFailEvent();
		StageManager.pCurrentRound = 0;
		DestroyStage();
		if (fsm != null)
		{
			fsm.ChangeState("Career Map");
		}
	}

	private void HandleStageLoaded()
	{
		GuiManager.HideTransitionPanel();
		UiLoadingCursor.Show(false);
	}

	private void HandleOnShowRoundFail()
	{
		ShowFailPanel(_RoundFailPanel);
	}

	private void HandleOnShowOutOfKicks()
	{
		ShowFailPanel(_OutOfKicksPanel);
	}

	private void ShowFailPanel(PostMatchFailPanel inPanel)
	{
		if (!isRunning)
		{
			return;
		}
		if (inPanel == null)
		{
			CGDebug.LogWarning("No fail panel set on " + name, CGDebug.Mask.Gameplay);
			HandleFail();
			return;
		}
		if (activePanels.Contains(inPanel))
		{
			inPanel.Show(true);
		}
		else
		{
			AddPanel(inPanel, true);
		}
	}

	private void HandleOnMatchEnded()
	{
		if (!isRunning)
		{
			return;
		}

		if (OnSinglePlayerMatchEnded != null)
		{
			OnSinglePlayerMatchEnded();
		}

		if (QuestManager.Instance != null && !QuestManager.Instance.IsQuestCompleted())
		{
			HandleFail();
		}
		else if (fsm != null)
		{
			fsm.ChangeState("Post Match");
		}
	}
}
