using System;
using System.Collections.Generic;
using SelneRa;
using UnityEngine;

/// <summary>
/// Base of the panels shown when a career round is lost (UiRoundFail, OutOfKicksPanel). It finds
/// the match's ScenarioLogic, wires its close and try-again buttons to OnClick, keeps swipes off
/// while shown and plays the lose sound when the panel has animated in. Try again hides the panel
/// and plays the round again. SetKicks gives the extra kicks or seconds bought on the panel, and
/// RecordLevelFailEvent sends the level-fail analytics.
/// </summary>
public class PostMatchFailPanel : GuiPanel
{
	public static event Action OnTryAgainPressed;

	public ScenarioLogic _ScenarioLogic;

	[SerializeField]
	protected CGWidget mLevelFailedWidget;
	[SerializeField]
	protected CGWidget mCloseBtn;
	[SerializeField]
	protected CGWidget mTryAgainBtn;

	protected virtual void Start()
	{
		if (_ScenarioLogic == null)
		{
			_ScenarioLogic = FindObjectOfType<ScenarioLogic>();
		}
		if (mCloseBtn != null)
		{
			UIEventListener.Get(mCloseBtn.gameObject).onClick += OnClick;
		}
		if (mTryAgainBtn != null)
		{
			UIEventListener.Get(mTryAgainBtn.gameObject).onClick += OnClick;
		}
	}

	/// <summary>
	/// Handles try again; the panels handle their other buttons, the close button included.
	/// </summary>
	protected virtual void OnClick(GameObject go)
	{
		if (mTryAgainBtn != null && go == mTryAgainBtn.gameObject)
		{
			Hide(true);
			if (OnTryAgainPressed != null)
			{
				OnTryAgainPressed();
			}

			RoundData roundData = QuestManager.Instance != null ? QuestManager.Instance.GetRoundData() : null;
			if (roundData != null)
			{
				roundData._FailReason = "try_again";
				roundData.Clear();
			}
			StageManager.shouldIntroduceStage = true;
			if (DalvarenFSM.pInstance != null)
			{
				DalvarenFSM.pInstance.ChangeState("Single Player");
			}
		}
	}

	protected override void OnShown()
	{
		base.OnShown();

		if (_ScenarioLogic != null)
		{
			_ScenarioLogic.AcceptingSwipes = false;
		}
	}

	protected override void OnAnimInComplete()
	{
		base.OnAnimInComplete();
		AudioController.PlaySFX("Stage_Lose");
	}

	/// <summary>
	/// Gives the round more play: in a kick quest inValue kicks are added after the last one
	/// played (the round's scenarios are used again for them); in a timed quest inValue seconds
	/// go on the clock.
	/// </summary>
	protected void SetKicks(bool inKickQuest, int inValue)
	{
		if (!inKickQuest)
		{
			if (QuestManager.Instance != null && QuestManager.Instance.pCurrentQuest != null)
			{
				QuestManager.Instance.OnTimerCollected(inValue, true);
			}
			return;
		}

		MatchStateData state = StageManager.matchStateData;
		int kicksPlayed = state.ScenariosPerMatch;
		int kicks = kicksPlayed + inValue;
		// Ending the match moved the index past the last kick; play continues right after it.
		state.currentScenario = kicksPlayed - 1;
		StageManager.pCurrentScenarioCount = kicks;
		if (_ScenarioLogic != null)
		{
			_ScenarioLogic._LifeCountPanel.OnExtraKicks(inValue);
		}

		RoundData roundData = QuestManager.Instance != null ? QuestManager.Instance.GetRoundData() : null;
		if (roundData != null && roundData._Scenarios != null && roundData._Scenarios.Count > 0)
		{
			while (roundData.pScenariosData.Count < kicks)
			{
				roundData.pScenariosData.Add(roundData._Scenarios[roundData.pScenariosData.Count % roundData._Scenarios.Count]);
			}
		}
	}

	/// <summary>
	/// Sends the level-fail event: level, failed attempts, round, score and the round's fail
	/// reason.
	/// </summary>
	public static void RecordLevelFailEvent()
	{
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData.Add(CGAnalyticEventsData.pInstance._LevelIDKey, StageManager.currentMatch + 1);
		if (Singleton<Data>.HasInstance())
		{
			eventData.Add(CGAnalyticEventsData.pInstance._AttemptNumber, Data.Persistent.GetFailedAttempts(StageManager.currentMatch));
		}
		eventData.Add("currentRound", StageManager.pCurrentRound);
		if (StageManager.matchStateData != null)
		{
			eventData.Add(CGAnalyticEventsData.pInstance._ScoreKey, StageManager.matchStateData.matchScoreRecord.Score);
		}

		RoundData roundData = QuestManager.Instance != null ? QuestManager.Instance.GetRoundData() : null;
		if (roundData != null)
		{
			eventData.Add("failReason", roundData._FailReason);
			eventData.Add(CGAnalyticEventsData.pInstance._ExtraKicksKey, roundData._ExtraKicksUsedCount);
		}

		CGAnalyticsManager.SendCustomEvent("level_fail", eventData);
	}
}
