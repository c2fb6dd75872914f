using System;
using UnityEngine;

/// <summary>
/// The friends' scores for the level just played, on the post-match panel: one row per friend
/// (a clone of _ItemTemplate whose labels get rank, name and score), best first, at most _MaxItems.
/// </summary>
public class FBFriendListPanel : MonoBehaviour
{
	public GameObject _ItemTemplate;
	public UIGrid _Grid;
	public int _MaxItems = 5;

	/// <summary>
	/// Raised once the rows are built, also when there are none.
	/// </summary>
	public event Action OnLBItemsLoaded;

	public void ShowLB()
	{
		LeaderboardManager.LoadLeaderboard(StageManager.currentMatch, OnLeaderboardLoaded);
	}

	private void OnLeaderboardLoaded(LeaderboardVO inLeaderboard)
	{
		if (_Grid != null)
		{
			for (int i = _Grid.transform.childCount - 1; i >= 0; i--)
			{
				GameObject child = _Grid.transform.GetChild(i).gameObject;
				if (child != _ItemTemplate)
				{
					Destroy(child);
				}
			}
		}
		if (inLeaderboard != null && inLeaderboard.leaders != null && _ItemTemplate != null && _Grid != null)
		{
			for (int i = 0; i < inLeaderboard.leaders.Count && i < _MaxItems; i++)
			{
				LeaderboardEntryVO entry = inLeaderboard.leaders[i];
				GameObject row = Instantiate(_ItemTemplate, _Grid.transform) as GameObject;
				row.name = i.ToString();
				row.SetActive(true);
				UILabel[] labels = row.GetComponentsInChildren<UILabel>(true);
				string[] texts = { (i + 1).ToString(), entry.firstName, entry.highScore.ToString() };
				for (int j = 0; j < labels.Length && j < texts.Length; j++)
				{
					labels[j].text = texts[j];
				}
			}
			_Grid.Reposition();
		}
		if (OnLBItemsLoaded != null)
		{
			OnLBItemsLoaded();
		}
	}
}
