using UnityEngine;

/// <summary>
/// One row of the achievements menu: name, description, progress towards the current tier and icon.
/// </summary>
public class UiAchievementItem : MonoBehaviour
{
	public CGWidget _Name;
	public CGWidget _Description;
	public CGWidget _Progress;
	public UIProgressBar _ProgressBar;
	public CGWidget _Icon;
	public GameObject _CompletedMark;

	public void Init(UiAchievements.AchievementData data)
	{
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
	}
}
