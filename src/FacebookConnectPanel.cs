using System;
using UnityEngine;
using SelneRa;
using SelneRa.Facebook;

/// <summary>
/// Popup asking the player to connect with Facebook. It loads from its bundle on first use and is
/// kept for later showings. Connect starts the Facebook login (the first successful connect gives
/// the Facebook reward bag); close just hides it. pIsShown is true from Show until it is closed.
/// </summary>
public class FacebookConnectPanel : GuiPanel
{
	public const string BundlePath = "fbconnect.unity3d/Panel-FBConnect";
	private const string RewardedKey = "FBConnectRewarded";

	public UIButton _ConnectButton;
	public UIButton _CloseButton;

	private static FacebookConnectPanel mInstance;
	private static bool mIsShown = false;
	private static Action mOnConnect;
	private static Action mOnCancel;

	public static bool pIsShown
	{
		get { return mIsShown; }
	}

	public static void Show()
	{
		Show(null, null);
	}

	/// <summary>
	/// inOnConnect runs when connect is pressed (the login then goes on), inOnCancel when the
	/// popup is closed without connecting or fails to load. A call while it is up is ignored.
	/// </summary>
	public static void Show(Action inOnConnect, Action inOnCancel)
	{
		if (mIsShown)
		{
			return;
		}

		mIsShown = true;
		mOnConnect = inOnConnect;
		mOnCancel = inOnCancel;

		// HomeLogic restarts this count a day after FBConnectTimeStamp, which marks its first showing.
		if (UserData.pInstance.FBConnectShown == 0)
		{
			UserData.AddData("FBConnectTimeStamp", ServerTime.pCurrentTimeString);
		}
		UserData.pInstance.FBConnectShown++;
		UserData.Save();

		if (mInstance != null)
		{
			mInstance.Show(true);
		}
		else
		{
			UiLoadingCursor.Show(true);
			ResourceManager.Load(BundlePath, OnPanelLoaded, ResourceManager.ResourceType.Object);
		}
	}

	private static void OnPanelLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
	{
		if (inEvent == ResourceEvent.COMPLETE)
		{
			UiLoadingCursor.Show(false);
			mInstance = Utilities.Instantiate<FacebookConnectPanel>(inObject, "Panel-FBConnect", GuiManager.Instance._OverlayPanels.transform);
			if (mInstance != null)
			{
				mInstance.Show(true);
			}
			else
			{
				Closed(mOnCancel);
			}
		}
		else if (inEvent == ResourceEvent.ERROR)
		{
			UiLoadingCursor.Show(false);
			CGDebug.LogError("Failed to load : " + inURL);
			Closed(mOnCancel);
		}
	}

	private static void Closed(Action inCallback)
	{
		mIsShown = false;
		mOnConnect = null;
		mOnCancel = null;
		if (inCallback != null)
		{
			inCallback();
		}
	}

	protected override void Awake()
	{
		if (_ConnectButton != null)
		{
			EventDelegate.Add(_ConnectButton.onClick, OnClickConnect);
		}
		if (_CloseButton != null)
		{
			EventDelegate.Add(_CloseButton.onClick, OnClickClose);
		}
		base.Awake();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (mInstance == this)
		{
			mInstance = null;
			mIsShown = false;
		}
	}

	public void OnClickConnect()
	{
		if (!ConnectivityMonitor.pIsInternetAvailable)
		{
			GuiManager.ShowNoInternetPopUp(null);
			return;
		}

		Closed(mOnConnect);
		Hide(true);
		UiLoadingCursor.Show(true);
		FacebookManager.Instance.OnLogin += OnLogin;
		FacebookManager.Instance.Login(null);
	}

	public void OnClickClose()
	{
		Closed(mOnCancel);
		Hide(true);
	}

	/// <summary>
	/// Hidden by anything other than its buttons (e.g. GuiPanel.HideAll) counts as closed.
	/// </summary>
	protected override void OnHidden()
	{
		base.OnHidden();
		if (isShown && mIsShown && mInstance == this)
		{
			Closed(mOnCancel);
		}
	}

	private static void OnLogin(bool inSuccess)
	{
		FacebookManager.Instance.OnLogin -= OnLogin;
		UiLoadingCursor.Show(false);
		if (inSuccess && !UserData.HasKey(RewardedKey))
		{
			UserData.AddData(RewardedKey, 1);
			UserData.Save();
			RewardPopupPanel.pRateUsReward = false;
			RewardPopupPanel.Show();
		}
	}
}
