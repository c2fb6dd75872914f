/*
 * Sets the widget's text and bundle icon for the reward it is given and keeps that reward for
 * pSelectedReward.
 */
using UnityEngine;

namespace SelneRa.UI
{
	/// <summary>
	/// Shows the reward the last spin won: its text and icon.
	/// </summary>
	public class UISpinWinItem : MonoBehaviour
	{
		public CGWidget _Widget;

		private SpinManager.Reward mReward;

		public SpinManager.Reward pSelectedReward { get { return mReward; } }

		public void Initialise(SpinManager.Reward reward, UISpinController controller)
		{
			mReward = reward;
			if (_Widget == null)
			{
				return;
			}

			// Info is a localization key looked up lower-cased; without one the quantity is shown.
			string text = string.IsNullOrEmpty(reward.Info) ? reward.Quantity.ToString() : Localization.Get(reward.Info.ToLower());
			_Widget.SetText(text, true);
			if (!string.IsNullOrEmpty(reward.IconBundlePath))
			{
				string bundlePath = reward.IconBundlePath;
				// A path without a slash is taken as the bundle alone, and the reward ID is
				// appended as the asset name.
				if (bundlePath.Split('/').Length == 1)
				{
					bundlePath = bundlePath + "/" + reward.ID;
				}
				_Widget.SetTextureFromBundle(bundlePath);
			}
		}
	}
}
