using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The in-match objective strip of the HUD: progress toward the round's goals, score, stars and
/// items ("made/target"; a target of 0 is left out), and shields that light up for the stars of
/// the last shot. During the climax shot the strip gives way to the climax badge.
/// </summary>
public class UiTargetObjective : GuiPanel
{
	public UILabel _GoalsLabel;
	public UILabel _ScoreLabel;
	public UILabel _StarsLabel;
	public UILabel _CollectLabel;
	public UISprite _CollectIcon;
	public UISprite[] _Shields;
	public string _ShieldOnSprite = "ShieldOn";
	public string _ShieldOffSprite = "ShieldOff";
	public GameObject _ObjectivesRoot;
	public GameObject _ClimaxObject;

	private int mGoals;
	private int mScore;
	private int mStars;
	private List<QuestCollectData> mCollectData;

	public void SetObjectives(int inGoals, int inScore, int inStars, List<QuestCollectData> inCollectData)
	{
		mGoals = inGoals;
		mScore = inScore;
		mStars = inStars;
		mCollectData = inCollectData;
		HandleOnClimaxActivated(false);
		ResetShields();

		QuestCollectData first = FirstCollectData();
		if (_CollectIcon != null)
		{
			_CollectIcon.gameObject.SetActive(first != null);
			if (first != null)
			{
				_CollectIcon.spriteName = first._Type.ToString();
			}
		}
		Refresh();
	}

	public override void Update()
	{
		base.Update();
		Refresh();
	}

	/// <summary>
	/// The stars of one shot, 0 to the number of shields.
	/// </summary>
	public void OnStarCollected(int inStars)
	{
		if (_Shields == null)
		{
			return;
		}

		for (int i = 0; i < _Shields.Length; i++)
		{
			if (_Shields[i] != null)
			{
				_Shields[i].spriteName = i < inStars ? _ShieldOnSprite : _ShieldOffSprite;
			}
		}
	}

	public void ResetShields()
	{
		OnStarCollected(0);
	}

	public void HandleOnClimaxActivated(bool inActive)
	{
		if (_ObjectivesRoot != null)
		{
			_ObjectivesRoot.SetActive(!inActive);
		}
		if (_ClimaxObject != null)
		{
			_ClimaxObject.SetActive(inActive);
		}
	}

	private void Refresh()
	{
		QuestManager quests = QuestManager.Instance;
		if (quests == null)
		{
			return;
		}

		SetProgress(_GoalsLabel, mGoals > 0 ? (int)StageManager.matchStateData.goals : 0, mGoals);
		SetProgress(_ScoreLabel, mScore > 0 ? quests.GetScore() : 0, mScore);
		SetProgress(_StarsLabel, quests.GetStarsCollectedCount(), mStars);
		QuestCollectData first = FirstCollectData();
		SetProgress(_CollectLabel, first != null ? first.GetCollectCount() : 0, first != null ? first._CollectCount : 0);
	}

	private QuestCollectData FirstCollectData()
	{
		return mCollectData != null && mCollectData.Count > 0 ? mCollectData[0] : null;
	}

	private static void SetProgress(UILabel inLabel, int inMade, int inTarget)
	{
		if (inLabel == null)
		{
			return;
		}

		inLabel.gameObject.SetActive(inTarget > 0);
		inLabel.text = Mathf.Min(inMade, inTarget) + "/" + inTarget;
	}
}
