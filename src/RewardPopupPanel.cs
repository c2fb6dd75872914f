/*
 * Spawns a reward popup whose bag depends on the static pRateUsReward flag: a rate-us bag or an FB
 * connect bag, each type read from GameDataConfig with a default. Show() instantiates the prefab
 * and sets pIsPopupShown, and Awake places the popup under the overlay panels. Collecting opens
 * the bag screen, hides the popup and waits for the bag screen to close before checking for more
 * popups. When the hide tween ends the flag is reset and the object is destroyed, so pRateUsReward
 * must be set before Show().
 */
using System;
using UnityEngine;
using SelneRa;
using SelneRa.SoccerHeroes.UI.Bag;

public class RewardPopupPanel : GuiPanel
{
	public static Action OnRewardCollected = null;

	public UILabel _Message;
	public UILabel _SuccessMessage;
	public UIButton _CollectButton;
	public static bool pRateUsReward = false;
	public UITexture _BagTexture;

	public static bool pIsPopupShown;

	protected override void Awake()
	{
		base.Awake();

		transform.parent = GuiManager.Instance._OverlayPanels;
		transform.localScale = Vector3.one;
		transform.localPosition = Vector3.zero;

		OnTweenOutComplete += OnOutTweenDone;

		if(_SuccessMessage != null)
		{
			_SuccessMessage.gameObject.SetActive (!pRateUsReward);
		}

		_Message.text = Localization.Get("tap_to_open Mobile");

		if(_CollectButton != null)
		{
			UIEventListener.Get(_CollectButton.gameObject).onClickBegin += delegate(GameObject go) { OnCollectPressed(); };
		}

		if (_BagTexture != null) 
		{
			if (pRateUsReward == true) 
			{
				_BagTexture.mainTexture = UIBagController.GetBagTextureFor (GameDataConfig.GetString ("RateUsCollectBagType", "Common"));
			} 
			else 
			{
				_BagTexture.mainTexture = UIBagController.GetBagTextureFor (GameDataConfig.GetString ("FBCollectBagType", "Premium"));
			}
		}
	}
     
	void OnCollectPressed()
	{
		if (pRateUsReward == true)
		{
			UIBagController.ShowBagFor("Normal", GameDataConfig.GetString("RateUsCollectBagType", "Common"), "rate_us");
		}
		else
		{
			UIBagController.ShowBagFor("Normal", GameDataConfig.GetString("FBCollectBagType", "Premium"), "fbconnect");
		}
          
		UiRewardsBagScreen.OnOpenBagPanelClosed += HandleRewardUiClosed;
		pIsPopupShown = false;
		Hide(true);
	}

	void HandleRewardUiClosed (string bagId)
	{
		UserNotifyManager.CheckForPopUps ();
		// Unsubscribes after one call, so each collect triggers a single popup check.
		UiRewardsBagScreen.OnOpenBagPanelClosed -= HandleRewardUiClosed;
	}

	void OnOutTweenDone()
	{
		pRateUsReward = false;
		OnTweenOutComplete -= OnOutTweenDone;
		Destroy(gameObject);
	}

	public static void Show()
	{
		pIsPopupShown = true;

		GameObject lNewPopUp = Instantiate(ResourceManager.LoadFromResources<GameObject>("Panel - RewardPopUp")) as GameObject;
		lNewPopUp.SetActive(true);
	}
}
