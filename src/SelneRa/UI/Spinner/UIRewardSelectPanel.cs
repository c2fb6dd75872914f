/*
 * Builds one UIReward per reward from _Template under _Grid, or under this object when there is no
 * grid. Each item is given this panel, and Select forwards its choice to OnSelect.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SelneRa.UI.Spinner
{
	/// <summary>
	/// List of the wheel's rewards, one UIReward per reward made from a template; a click selects it.
	/// </summary>
	public class UIRewardSelectPanel : MonoBehaviour
	{
		public UIReward _Template;
		public UIGrid _Grid;

		public event Action<SpinManager.Reward> OnSelect;

		private List<UIReward> mRewards = new List<UIReward>();

		public List<UIReward> _Rewards { get { return mRewards; } }

		public void Init(List<SpinManager.Reward> rewards)
		{
			// Items from an earlier Init are destroyed, so the list can be rebuilt.
			foreach (UIReward item in mRewards)
			{
				Destroy(item.gameObject);
			}
			mRewards.Clear();

			GameObject parent = _Grid != null ? _Grid.gameObject : gameObject;
			foreach (SpinManager.Reward reward in rewards)
			{
				GameObject go = NGUITools.AddChild(parent, _Template.gameObject);
				go.SetActive(true);
				UIReward item = go.GetComponent<UIReward>();
				item.Initialise(reward, this);
				mRewards.Add(item);
			}

			// The template is hidden only when it sits under the same parent, so it is not shown
			// as an extra reward.
			if (_Template.gameObject.transform.parent == parent.transform)
			{
				_Template.gameObject.SetActive(false);
			}
			if (_Grid != null)
			{
				_Grid.Reposition();
			}
		}

		public void Select(SpinManager.Reward reward)
		{
			if (OnSelect != null)
			{
				OnSelect(reward);
			}
		}
	}
}
