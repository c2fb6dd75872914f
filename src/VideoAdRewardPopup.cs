using UnityEngine;
using System;

/// <summary>
/// Builds a popup listing rewarded items. The single-reward overload wraps its arguments in a
/// one-element array and passes it to the array overload. That overload fills the popup data and
/// empties the reward table. It then creates one widget per reward with the matching icon and
/// amount, putting a plus sign between neighbouring rewards. Finally it shows the panel and
/// repositions the table.
/// </summary>
public class VideoAdRewardPopup : PopupPanel
{
	public class VideoAdRewards
	{
		public SelneRa.VideoRewardTypes _RewardType;
		public int _RewardAmout;
	}
	
	[System.Serializable]
	public class VideoAdRewardsIcons
	{
		public SelneRa.VideoRewardTypes _RewardType;
		public UILabel _RewardAmout;
	}

	[System.Serializable]
	public class RewardIcons
	{
		public SelneRa.VideoRewardTypes _Type;
		public Texture _Icon;
	}
	public RewardIcons[] _RewardIcons;
	
	public UITable _RewardTable;
	public GameObject _RewardWidgetTemplate;
	public GameObject _PlusSign;
	
	public void ShowRewardPopup(SelneRa.VideoRewardTypes rewardsType, int rewardAmount, string message, Action onOkayClicked)
	{
		VideoAdRewards[] rewards = new VideoAdRewards[]{ new VideoAdRewards()};
		rewards[0]._RewardType = rewardsType;
		rewards[0]._RewardAmout = rewardAmount;
		ShowRewardPopup(rewards, message, onOkayClicked);
	}
	
	public void ShowRewardPopup(VideoAdRewards[] rewards, string message, Action onOkayClicked)
	{
		PopupData pData = new PopupData();
		pData.message = message;
		pData.okayText = Localization.Get("collect");
		pData.title = "thank_you";
		pData.onOkayClicked = onOkayClicked;
		pData.showOk = true;
		
 		// Destroy only takes effect at the end of the frame, so each child is also detached;
 		// without that, childCount would never drop and this loop would not end.
 		while(_RewardTable.transform.childCount > 0)
		{
			Transform child = _RewardTable.transform.GetChild(0);
			Destroy(child.gameObject);
			child.parent = null;
		}
		
		for(int i = 0 ; i < rewards.Length; i++)
		{
			CGWidget widget = Utilities.Instantiate<CGWidget>(_RewardWidgetTemplate, rewards[i]._RewardType.ToString(), _RewardTable.transform);
			widget.gameObject.SetActive(true);
			// The first icon entry with a matching type sets the widget; with no match, the widget
			// keeps the template's texture and label.
			foreach(RewardIcons rewardIcon in _RewardIcons)
			{
				if(rewards[i]._RewardType == rewardIcon._Type)
				{
					widget._Texture.mainTexture = rewardIcon._Icon;
					widget._Label.text = rewards[i]._RewardAmout.ToString();
					break;
				}
			}
			
			// A plus sign goes after every reward but the last, so three rewards get two plus
			// signs.
			if(i + 1 < rewards.Length)
			{
				UILabel plus = Utilities.Instantiate<UILabel>(_PlusSign, rewards[i]._RewardType.ToString(), _RewardTable.transform);
				plus.gameObject.SetActive(true);
			}
		}
		
		ShowPanel(pData);
		_RewardTable.Reposition();
	}
}
