/*
 * Info panel that lists the possible rewards and previews one. Set fills the selection list and
 * previews its first reward, and each later selection replaces the preview.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SelneRa.UI.Spinner
{
	public class UIInfoPanel : GuiPanel  
	{
		public UIPreviewController 	_PreviewController;
		public UIRewardSelectPanel 	_RewardSelectPanel;
		
		public void Set(List<SpinManager.Reward> rewards)
		{
            _RewardSelectPanel.Init(rewards);

            // Needs at least one reward, because Set reads index 0 after Init.
            SpinManager.Reward reward = _RewardSelectPanel._Rewards[0].pReward;
			_PreviewController.Set(reward);
		}
		
		public override void Show(bool animate = true)
		{     
			gameObject.SetActive(true);
			base.Show(animate);
		}
		
		public void OnClose()
		{
			Hide(true);
		}

        void Start()
        {
			_RewardSelectPanel.OnSelect += HandleOnRewardSelect;
        }

		void HandleOnRewardSelect (SpinManager.Reward reward)
		{
			_PreviewController.Set(reward);
		}
	}
}
