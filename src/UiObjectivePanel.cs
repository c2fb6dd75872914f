/*
 * OnShown sets mWaitingForClose, fills the labels from QuestManager's current round and, when
 * _AutoCloseTime is positive, starts the timer. The button or the timer hides the panel. OnHidden
 * then raises OnObjectiveUIClosed once per showing, and mWaitingForClose makes sure a later click,
 * the timer or another hide raises nothing more.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The round's objectives shown before a career round starts: kicks or time, and the goals, score,
/// stars and items to collect (a target of 0 is left out). It closes on its button or after
/// _AutoCloseTime seconds (0 waits for the button); closing raises OnObjectiveUIClosed, which
/// starts the round.
/// </summary>
public class UiObjectivePanel : GuiPanel
{
	public static event Action OnObjectiveUIClosed;

	public GameObject _CloseButton;
	public float _AutoCloseTime = 3f;
	public UILabel _KicksLabel;
	public UILabel _TimeLabel;
	public UILabel _GoalsLabel;
	public UILabel _ScoreLabel;
	public UILabel _StarsLabel;
	public UILabel _CollectLabel;
	public UISprite _CollectIcon;

	/// <summary>
	/// True from OnShown until the first hide.
	/// </summary>
	private bool mWaitingForClose;

	protected override void Awake()
	{
		base.Awake();
		if (_CloseButton != null)
		{
			UIEventListener.Get(_CloseButton).onClick += OnCloseClicked;
		}
	}

	protected override void OnShown()
	{
		base.OnShown();
		mWaitingForClose = true;
		FillObjectives();
		if (_AutoCloseTime > 0f)
		{
			StartCoroutine(AutoClose());
		}
	}

	protected override void OnHidden()
	{
		base.OnHidden();
		// A hide that did not follow a showing raises no event.
		if (!mWaitingForClose)
		{
			return;
		}

		mWaitingForClose = false;
		if (OnObjectiveUIClosed != null)
		{
			OnObjectiveUIClosed();
		}
	}

	void OnCloseClicked(GameObject inButton)
	{
		if (mWaitingForClose)
		{
			Hide(true);
		}
	}

	private IEnumerator AutoClose()
	{
		yield return new WaitForSeconds(_AutoCloseTime);
		if (mWaitingForClose)
		{
			Hide(true);
		}
	}

	private void FillObjectives()
	{
		RoundData round = QuestManager.Instance != null ? QuestManager.Instance.GetRoundData() : null;
		// Without round data every label is hidden.
		if (round == null)
		{
			SetTarget(_KicksLabel, 0);
			SetTarget(_TimeLabel, 0);
			SetTarget(_GoalsLabel, 0);
			SetTarget(_ScoreLabel, 0);
			SetTarget(_StarsLabel, 0);
			SetTarget(_CollectLabel, 0);
			return;
		}

		// SHOOT rounds show the shot count, and every other type shows the timer rounded up, so
		// 12.2 seconds shows as 13.
		bool kicks = round._Type == Quest_Type.SHOOT;
		SetTarget(_KicksLabel, kicks ? round._NumberOfShots : 0);
		SetTarget(_TimeLabel, kicks ? 0 : Mathf.CeilToInt(round._Timer));
		SetTarget(_GoalsLabel, round._Goals);
		SetTarget(_ScoreLabel, round._Score);
		SetTarget(_StarsLabel, round._CollectStarsCount);

		List<QuestCollectData> collectData = round._CollectData;
		// Only the first collect target is shown; its icon sprite is named after its type.
		QuestCollectData first = collectData != null && collectData.Count > 0 ? collectData[0] : null;
		SetTarget(_CollectLabel, first != null ? first._CollectCount : 0);
		if (_CollectIcon != null)
		{
			_CollectIcon.gameObject.SetActive(first != null);
			if (first != null)
			{
				_CollectIcon.spriteName = first._Type.ToString();
			}
		}
	}

	private static void SetTarget(UILabel inLabel, int inValue)
	{
		if (inLabel == null)
		{
			return;
		}

		// Values of 0 or less hide the label but still set its text.
		inLabel.gameObject.SetActive(inValue > 0);
		inLabel.text = inValue.ToString();
	}
}
