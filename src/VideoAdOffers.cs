/*
 * Popup that offers soft currency for watching a rewarded video ad. ShowPopup loads the panel
 * prefab when no instance exists and otherwise reshows it; the panel is destroyed on hide. Watch
 * starts the ad. When the ad reports it closed finished, the panel hides, and after its hide
 * animation it shows a reward popup whose collect callback grants the cash and sends an analytics
 * event.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;

// panel offering free cash for watching a video ad.
public class VideoAdOffers : GuiPanel
{
	public UILabel 	_Title 				= null;
	public UISprite _RewardIcon			= null;
	public UILabel  _Description 		= null;
	public static bool pIsShowing = false;

	private static VideoAdOffers mInstance = null;
	/// <summary>
	/// Set only by a finished ad and read when the hide animation ends, so the reward popup appears
	/// after this panel is gone.
	/// </summary>
	private bool				 mShowRewards = false;

	private static void OnPopupLoaded(ResourceEvent inEvent,string inUrl,object inObject,object inData)
	{
		if(inEvent == ResourceEvent.COMPLETE)
		{	
			mInstance = Utilities.Instantiate<VideoAdOffers>(inObject,"Panel-FreeVideoAd",Singleton<GuiManager>.Instance._Root.transform);
			mInstance._DestroyOnHide = true;
			mInstance.Show();
		}
		else if(inEvent == ResourceEvent.ERROR)
		{
			CGDebug.LogError("Failed to load video ad pop up for path " + inUrl);
		}
	}

	public static void ShowPopup()
	{
		// The panel destroys itself on hide, and Unity's null comparison then reports the
		// destroyed instance as null, so the prefab is loaded again.
		if(mInstance == null)
		{
			ResourceManager.Load("freecashpopup.unity3d/Panel-FreeVideoAd",OnPopupLoaded,ResourceManager.ResourceType.Object);
		}
		else
		{
			mInstance.Show();
		}
	}

	public void OnClickWatch()
	{
		mShowRewards = false;
        RenbevikAdManager.ShowRewardAds(VideoRewardTypes.Coins,VideoAdStateHandler,"freeCashPopup");
	}

	private void ShowRewards()
	{
		int cashReward = CGAdManager.GetRewardValueForType(VideoRewardTypes.Coins); 
		Singleton<GuiManager>.Instance._VideoRewardPopupPanel.ShowRewardPopup(VideoRewardTypes.Coins,cashReward,Localization.Get(CGAdManager.pVideoRewardsText),OnCollectRewards);
	}

	private void VideoAdStateHandler(object inSender,AdState inState)
	{
		// Any other ad state is logged as a load failure, and the panel stays open.
		if(inState == AdState.AdCloseFinish)
		{
			Hide();		
			mShowRewards = true;		
		}
		else
		{
			CGDebug.Log("Failed to load the video ad");
		}
	}

	private void OnCollectRewards()
	{
		// The reward amount is read again here rather than carried over from ShowRewards.
		int cashReward = CGAdManager.GetRewardValueForType(VideoRewardTypes.Coins); 
		UserData.pInstance.AddSoftCurrency(cashReward);
		RecordEvent(cashReward);
	}

	public void RecordEvent(int inCash)
	{
		Dictionary<string,object> parameters = new Dictionary<string, object>();
		parameters = new Dictionary<string, object>();
		parameters.Add("location","video_ad");
		parameters.Add("amount",inCash);
		CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._FreeCashEarnedEvent,parameters);
	}

	public void OnClose()
	{
		Hide();
	}

	protected override void OnAnimInComplete()
	{
		base.OnAnimInComplete();
		// True only once the show animation finishes, and false again after the hide animation.
		pIsShowing = true;
	}

	protected override void OnAnimOutComplete()
	{
		base.OnAnimOutComplete();
		pIsShowing = false;
		if(mShowRewards)
		{
			ShowRewards();			
		}
	}
}
