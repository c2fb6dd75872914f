/*
 * One clickable reward entry. Initialise stores the reward and its owning panel and draws the
 * label and icon the same way UIPreviewWindow does. A click passes the stored reward to the
 * panel's Select.
 */
using UnityEngine;

namespace SelneRa.UI.Spinner
{
	public class UIReward : MonoBehaviour 
	{
		public CGWidget 			_Widget;
		private UIRewardSelectPanel mParent;
		private SpinManager.Reward 	mReward;
		public SpinManager.Reward pReward { get { return mReward; } }
		
		public void Initialise(SpinManager.Reward reward, UIRewardSelectPanel parent)
		{
			mReward = reward;
			mParent = parent;
            string textInfo = string.IsNullOrEmpty(reward.Info) ? reward.Quantity.ToString() : Localization.Get(reward.Info.ToLower());
            _Widget.SetText(textInfo, true);
			string bundlePath = reward.IconBundlePath;
			if(bundlePath.Split('/').Length == 1)
			{
				bundlePath = bundlePath + "/" + reward.ID;
			}
			_Widget.SetTextureFromBundle(bundlePath);  
			_Widget._Texture.width = reward.IconSize.Width;
			_Widget._Texture.height = reward.IconSize.Height;
		}

		void Start()
		{
			// The listener is added in Start, so Initialise must run before a click, or mParent is
			// null.
			UIEventListener.Get(gameObject).onClick += OnBtnClick;
		}
		
		void OnBtnClick(GameObject go)
		{
			mParent.Select(mReward);
		}
	}
}
