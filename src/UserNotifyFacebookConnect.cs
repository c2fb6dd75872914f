using UnityEngine;
using SelneRa.Facebook;
using SelneRa;

/// <summary>
/// Start-up notice suggesting a Facebook login, limited to certain sessions and to moments with no
/// other popup open.
/// </summary>
public class UserNotifyFacebookConnect : UserNotify 
{
	private bool mNotFromHome;
	/// <summary>
	/// Remembers the session in which the popup was last shown, so it appears at most once per
	/// session.
	/// </summary>
	private int mPreviousSessionCount = -1;

	public override bool IsDone()
	{
		return !FacebookConnectPanel.pIsShown;
	}
	
	public override bool CanShow()
	{
		// A stored flag of 1 forces one showing after hosting a challenge. Setting it to 2 when the
		// popup is shown makes that happen only once.
		if (PlayerPrefs.HasKey("FBPopupShownAfterHostChallenge") && PlayerPrefs.GetInt("FBPopupShownAfterHostChallenge") == 1)
		{
			return true;
		}

		if(!FacebookConnectPanel.pIsShown
		   && !FacebookManager.pIsLoggedIn
		   && ConnectivityMonitor.pIsInternetAvailable
		   && GuiPanel._ExclusiveCount == 0
		   && CanShowFbPopup() && mNotFromHome)
		{
			return true;
		}
		// The first check that fails sets this flag, so the popup can only appear on a later
		// check.
		mNotFromHome = true;
		return false;
	}

	bool CanShowFbPopup()
	{
		System.DateTime dateTime;
		// A missing or unparsable stamp leaves the default DateTime. The parsed value is not used
		// by the condition below.
		System.DateTime.TryParse(UserData.pInstance.GetCustomData<string>("FBConnectTimeStamp"), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateTime);
		// Only every fourth session (count 3, 7, 11 and so on), after a mode change, and only
		// while no reward or mini-game popup is showing.
		if (UserData.pInstance.SessionCount % 4 == 3 && mPreviousSessionCount != UserData.pInstance.SessionCount &&
			GuiSingleton<UiMainMenu>.Instance._ModeChangedInSession && !RewardPopupPanel.pIsPopupShown &&
		    	(GuiSingleton<MiniGamePopup>.Instance == null || 
		    	(GuiSingleton<MiniGamePopup>.Instance != null && !GuiSingleton<MiniGamePopup>.Instance.isShown)))
		{
			return true;
		}
		return false;
	}
	
	void ShowFbPopup()
	{
		FacebookConnectPanel.Show();
		mPreviousSessionCount = UserData.pInstance.SessionCount;
		if (PlayerPrefs.HasKey("FBPopupShownAfterHostChallenge") && PlayerPrefs.GetInt("FBPopupShownAfterHostChallenge") == 1)
		{
			PlayerPrefs.SetInt("FBPopupShownAfterHostChallenge",2);
			PlayerPrefs.Save();
		}
	}

	public override void Show ()
	{
		// CanShow is evaluated again here; the one-time host-challenge flag is consumed when the popup is shown.
		if(CanShow())
		{
			ShowFbPopup();
		}
	}
}
