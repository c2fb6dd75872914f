using UnityEngine;
using SelneRa;

/// <summary>
/// Screen state for the versus modes (1v1 and 1v3): the stage selection's arena pick joins a
/// match through the manager this state creates; leaving the state shuts the manager down.
/// </summary>
public class OneVsOneLogic : StateBase
{
	private OneVsOneMatchManager mMatchManager;
	private CGMatchArenaSettings.CGMatchAreana mArena;

	protected override void Init()
	{
		base.Init();
		FriendManager.pCanShowNotification = true;
		StageManager.SetMode(StageManager.Mode.PvP);
		// The bots' profiles (medals, scoring, emojis) for the opponents that fill the room.
		MultiplayerBotManager.pInstance.Init();
		UiStageSelection.OnStageSelection = HandleOnStageSelected;
		UiOneVsOnePostMatch.OnNewMatchButtonClicked = HandleOnNewMatch;
	}

	protected override void DeInit()
	{
		base.DeInit();
		if (mMatchManager != null)
		{
			mMatchManager.DeInit();
			mMatchManager = null;
		}
	}

	private void HandleOnStageSelected(CGMatchArenaSettings.CGMatchAreana inArena)
	{
		UiStageSelection.HideStageSelection();
		FriendManager.pCanShowNotification = false;
		mArena = inArena;
		if (mMatchManager == null)
		{
			mMatchManager = new GameObject("OneVsOneMatchManager").AddComponent<OneVsOneMatchManager>();
		}
		mMatchManager.Init();
		mMatchManager.JoinTournament(inArena);
	}

	// The post-match panel's New match: the last match's room is left, as the panel's Back leaves it, and
	// the same arena is joined again.
	private void HandleOnNewMatch()
	{
		SelneRa.Networking.CGMultiplayerManager.LeaveRoom();
		HandleOnStageSelected(mArena);
	}
}
