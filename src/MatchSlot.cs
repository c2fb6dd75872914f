/*
 * Drives one selectable match button in a stage's match list. InitWithData binds the slot to an
 * index and its stage, plays the intro tween and calls UpdateUI. UpdateUI reads Locked and the
 * per-match info from StageManager to show earned balls, the bulb color and a quest-type icon. A
 * press is forwarded through OnMatchSlotPressed with the unlocked state and the index, and the
 * subscriber decides what happens next.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MatchSlot : MonoBehaviour
{
	/// <summary>
	/// Receives (isUnlocked, index), and it fires for locked slots as well.
	/// </summary>
	public Action<bool, int> OnMatchSlotPressed;
	public GameObject ballsParent;

	public string _BallPopSFXName = "Skin Change";
	public List<OnBalls> _OnBalls = new List<OnBalls>();

	public UISprite _IconSprite;
	public string _TimerEnabledSpriteName = string.Empty;
	public string _ShootEnabledSpriteName = string.Empty;
	public UISprite _IconBulb;
	public Color _DisabledColor = Color.clear;
	public Color _EnabledColor = Color.clear;

	public Color _BronzeColor = Color.clear;
	public Color _SilverColor = Color.clear;
	public Color _GoldenColor = Color.clear;

	public Anim3D _UnlockAnim;
	public UILabel matchNumber;
	public UITweener introAnim;

	private int m_index;
	private Stage mStage;
	/// <summary>
	/// Set by SetCurrentLevelStanding so the next unplayed match counts as unlocked before it has
	/// any match info.
	/// </summary>
	private bool mCurrentLevelStanding;

	public void Awake()
	{
		HookListener();
	}

	public void	InitWithData(int index)
	{
		m_index				= index;
		mStage				= StageManager.Instance.GetStageByIndex(m_index);
		matchNumber.text	= (m_index + 1).ToString();
		introAnim.ResetTween();
		introAnim.Play(true);
		UpdateUI();
	}

	public MatchInfo Info
	{
		get
		{
			MatchInfo info;
			// An index past the recorded info gets a default with a zero high score and three
			// unearned balls.
			if(m_index < StageManager.CurrentStageMatchInfo.Length)
			{
				info = StageManager.CurrentStageMatchInfo[m_index];
			}
			else
			{
				info = new MatchInfo();
				info.highScore = 0;
				info.matchBalls = new bool[3];
			}

			return info;
		}
	}

	public bool Locked
	{
		get
		{
			if(StageManager.Instance.UnlockAllMatches)
			{
				return false;
			}
			else
			{
				bool stageUnlocked = true;
				// Without a valid stage no gate applies, and the stage counts as unlocked.
				if(mStage != Stage.INVALID)
				{
					stageUnlocked = StageManager.Instance.UnlockedStageGates.Contains(mStage.ToString());
				}

				// && binds tighter than ||, so the slot is locked when its index has no info and
				// it is not the current level, or when the stage gate is closed. For example, an
				// info length of 4 with index 4 is locked, unless SetCurrentLevelStanding ran and
				// the gate is open.
				bool result = m_index >= StageManager.CurrentStageMatchInfo.Length && !mCurrentLevelStanding || !stageUnlocked;
				return result;
			}
		}
	}

	public void Reset()
	{
		ballsParent.SetActive(false);
	}

	public void HookListener()
	{
		UIEventListener.Get(gameObject).onClickBegin += HandleButtonPress;
	}

	public void SetCurrentLevelStanding(bool showEffects = false)
	{
		mCurrentLevelStanding = true;
		UpdateUI();

		if(_UnlockAnim != null)
		{
			_UnlockAnim.Play("Unlock");
		}
	}

	public void OnAnimDone(string inName)
	{
	}

	public void PlayPopingAnimation(string inName = "")
	{
		if(_OnBalls != null)
		{
			for(int i = 0; i < _OnBalls.Count; i++)
			{
				OnBalls onBalls = _OnBalls[i];
				
				Anim3D anim = onBalls._Object.GetComponent<Anim3D>();
				if(anim != null)
				{
					if(string.IsNullOrEmpty(inName))
					{
						anim.Play(Info.matchBalls[i] == true ? "Achieved" : "Disable");
					}
					else
					{
						anim.Play(inName);
					}
				}
			}
		}
	}

	public void UpdateUI()
	{
		gameObject.SetActive(true);
		bool isLocked = Locked;

		ballsParent.SetActive(!isLocked);

		if(!isLocked)
		{
			ballsParent.SetActive(true);

			if(isLocked)
			{
				_IconBulb.color = _DisabledColor;
			}
			else
			{
				_IconBulb.color = _EnabledColor;
			}

			for(int i = 0; i < _OnBalls.Count; i++)
			{
				// Balls show only when the match has recorded info, so a current but unplayed
				// match keeps them hidden.
				_OnBalls[i]._Object.SetActive(m_index < StageManager.CurrentStageMatchInfo.Length);
				_OnBalls[i]._Sprite.spriteName = Info.matchBalls[i] == true ? _OnBalls[i]._OnSpriteName : _OnBalls[i]._OffSpriteName;
				// Each earned ball overwrites the bulb color in order, so the last earned one
				// wins: with balls 0 and 2 earned, the bulb ends up golden.
				if(!isLocked && Info.matchBalls[i])
				{
					Color setEnabledColor = Color.clear;
					switch(i)
					{
						case 0:
							setEnabledColor = _BronzeColor;
							break;

						case 1:
							setEnabledColor = _SilverColor;
							break;

						case 2:
							setEnabledColor = _GoldenColor;
							break;
					}

					if(_IconBulb != null)
					{
						_IconBulb.color = setEnabledColor;
					}
				}
			}
		}

		MatchData[] questData = StageManager.GetMatches();
		if(questData != null && questData.Length > m_index)
		{
			CGQuestData currentMatch = questData[m_index]._QuestData;
			// Only the first round's type picks the icon, and other types leave the sprite name
			// empty.
			if(currentMatch != null && currentMatch._RoundData != null && currentMatch._RoundData.Count > 0)
			{
				string setSPriteName = string.Empty;

				try
				{
					switch(currentMatch._RoundData[0]._Type)
					{
						case Quest_Type.SHOOT:
							setSPriteName = _ShootEnabledSpriteName;
							break;

						case Quest_Type.TIMER:
							setSPriteName = _TimerEnabledSpriteName;
							break;
					}
				}
				catch (Exception exception)
				{
					Debug.LogError("INDEX : " + m_index + ", Message : " + exception.Message);
				}

				if(_IconSprite != null)
				{
					_IconSprite.spriteName = setSPriteName;
				}
			}
		}
	}

	public void UpdateUI(Stage stage)
	{
		if(mStage == stage)
		{
			UpdateUI();
		}
	}

	private void HandleButtonPress(GameObject go)
	{
		if(OnMatchSlotPressed != null)
		{
			OnMatchSlotPressed(!Locked, m_index);
		}
	}

	public void UnlockMatch()
	{
		UpdateUI();
	}

	public int GetMatchIndex()
	{
		return m_index;
	}

	public Stage GetStage()
	{
		return mStage;
	}
}
