using System;
using SelneRa.Gameplay.Achievements;
using UnityEngine;

/// <summary>
/// One row of the achievements menu: name, description, progress towards the current tier and icon.
/// Its claim button takes the first reward of the tiers reached and not yet claimed.
/// </summary>
public class UiAchievementItem : MonoBehaviour
{
	public CGWidget _Name;
	public CGWidget _Description;
	public CGWidget _Progress;
	public UIProgressBar _ProgressBar;
	public CGWidget _Icon;
	public GameObject _CompletedMark;
	public GameObject _ClaimButton;

	private UiAchievements.AchievementData mData;

	public void Init(UiAchievements.AchievementData data)
	{
		mData = data;
		int count = data.IsCompleted ? Mathf.Max(data.CurrentCount, data.ThresholdValue) : Mathf.Min(data.CurrentCount, data.ThresholdValue);

		if (_Name != null)
		{
			_Name.SetText(Localization.Get(data.Name), true);
		}
		if (_Description != null)
		{
			_Description.SetText(Localization.Get(data.Description), true);
		}
		if (_Progress != null)
		{
			_Progress.SetText(count + "/" + data.ThresholdValue, true);
		}
		if (_ProgressBar != null)
		{
			_ProgressBar.value = data.ThresholdValue > 0 ? Mathf.Clamp01((float)count / data.ThresholdValue) : 1f;
		}
		if (_Icon != null && !string.IsNullOrEmpty(data.IconPath))
		{
			_Icon.SetTexture(data.IconPath);
		}
		if (_CompletedMark != null)
		{
			_CompletedMark.SetActive(data.IsCompleted);
		}
		if (_ClaimButton != null)
		{
			_ClaimButton.SetActive(data.Rewards != null && data.Rewards.Length > 0 && data.CurrentCount >= data.ThresholdValue);
		}
	}

	/// <summary>
	/// Grants the reward of the tier reached, moves the stored tier on (CGAchievementManager.SetAchievementClaimed)
	/// and counts the claim on the achievements panel; the row then shows the next tier.
	/// </summary>
	public void OnClickClaim()
	{
		if (mData == null || mData.Rewards == null || mData.Rewards.Length == 0 || mData.CurrentCount < mData.ThresholdValue)
		{
			return;
		}
		CGAchievementRewards reward = mData.Rewards[0];
		UserData.pInstance.AddCurrency((CurrencyType)Enum.Parse(typeof(CurrencyType), reward.rewardType.ToString()), reward.count);
		UserData.Save();
		CGAchievementManager.SetAchievementClaimed(mData.ID);

		CGAchievementConfig config = CGAchievementManager.GetAchievementConfig(mData.ID);
		mData.Index++;
		CGAchievementRewards[] rest = new CGAchievementRewards[mData.Rewards.Length - 1];
		Array.Copy(mData.Rewards, 1, rest, 0, rest.Length);
		mData.Rewards = rest;
		mData.IsCompleted = mData.Index >= config.count.Length;
		mData.ThresholdValue = config.count[Mathf.Min(mData.Index, config.count.Length - 1)];
		Init(mData);

		UiAchievements achievements = GetComponentInParent<UiAchievements>();
		if (achievements != null)
		{
			achievements._ClaimedRewardsCount++;
			achievements.UpdateCompleatedAchievementsCount();
		}
	}
}
