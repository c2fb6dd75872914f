using UnityEngine;
using SelneRa;

/// <summary>
/// Shows the more-games panel in one of two ways. It can show once per session on launch, when the
/// stored launch count is a multiple of LaunchSessionsToShowMoreGames. It can also show once per
/// focus count, when pFocusCount is a multiple of ShowMoreGamesAfterSession.
/// </summary>
public class UserNotifyMoreGames : UserNotify
{
	#region Member variables

	/// <summary>
	/// Shows whether app was brought to foreground.
	/// </summary>
	private int mPreviousFocusCount = -1;

    /// <summary>
    /// Shows whether the MG panel was shown in the current session.
    /// </summary>
    private bool mShownOnLaunch = false;
    #endregion

    #region Implementation

    /// <summary>
    /// Determines whether this instance is ready
    /// </summary>
    /// <returns><c>true</c> if this instance is ready; otherwise, <c>false</c>.</returns>
    public override bool IsReady()
	{
		// Requires the manager, a configured item and internet access. CanShow and Show both read
		// pMoreGamesItem after this check.
		return (Singleton<MoreGamesManager>.Instance != null &&
				Singleton<MoreGamesManager>.Instance.pMoreGamesItem != null &&
				ConnectivityMonitor.pIsInternetAvailable == true);
	}

    /// <summary>
    /// Gets or sets a value indicating whether promo is already shown in current session.
    /// </summary>
    public override bool pShownOnLaunch
    {
        get
        {
            return mShownOnLaunch;
        }

        set
        {
            mShownOnLaunch = value;
        }
    }

    /// <summary>
    /// Determines whether this instance is done
    /// </summary>
    /// <returns><c>true</c> if this instance is done; otherwise, <c>false</c>.</returns>
    public override bool IsDone()
	{
        // We also check for _ExclusiveCount == 0 because after leaderboard needs to show more games
        // after showcasing rewards
        return (MoreGamesPanel._IsMoreGamesShowing == false && GuiPanel._ExclusiveCount == 0 );
	}

    /// <summary>
    /// Determines whether this instance can show
    /// </summary>
    /// <returns><c>true</c> if this instance can show; otherwise, <c>false</c>.</returns>
    public override bool CanShow()
	{
		if (IsReady() == true &&
			MoreGamesPanel._IsMoreGamesShowing == false)
		{
			// Show on Launch Conditions
			int launchSessionsToShowMoreGames = Singleton<MoreGamesManager>.Instance.pMoreGamesItem.LaunchSessionsToShowMoreGames;
            MoreGamesItem item = Singleton<MoreGamesManager>.Instance.pMoreGamesItem;
			int sessionToShowMoreGames = item.ShowMoreGamesAfterSession;
            // A missing key yields -1. -1 % n is 0 only when n is 1, so with the default a fresh
            // install only shows on launch when the interval is 1.
            int launchCount = UnityEngine.PlayerPrefs.GetInt("DDNA_LaunchCount", -1);

            if (item != null)
            {
                // Both intervals must be positive, which also guards the modulo against division
                // by zero. For example, with ShowMoreGamesAfterSession 3 the focus path fires at
                // focus counts 3, 6, 9 and so on.
                if (pShownOnLaunch == false &&
                        launchSessionsToShowMoreGames > 0 &&
                        item.ShowOnLaunch == true &&
                        item.ShowFullScreen == true &&
                        launchCount % launchSessionsToShowMoreGames == 0 // base on launch count
                    )
                {
                    // Show uses the same conditions, so CanShow and Show pick the same branch.
                    return true; // True as the show count will only be relevant in the next session
                }
                else if ((mPreviousFocusCount != UserNotifyManager.pFocusCount) &&
                        sessionToShowMoreGames > 0 &&
                        item.ShowFullScreen == true &&
                        UserNotifyManager.pFocusCount > 0 &&
                        UserNotifyManager.pFocusCount % sessionToShowMoreGames == 0)
                {
                     return true;
                }
            }
		}

		return false;
	}

	/// <summary>
	/// Show this instance.
	/// </summary>
	public override void Show()
	{
		if (IsReady() == true &&
			MoreGamesPanel._IsMoreGamesShowing == false)
		{
			// Show on Launch Conditions
			int launchSessionsToShowMoreGames = Singleton<MoreGamesManager>.Instance.pMoreGamesItem.LaunchSessionsToShowMoreGames;
			MoreGamesItem item = Singleton<MoreGamesManager>.Instance.pMoreGamesItem;
			int sessionToShowMoreGames = item.ShowMoreGamesAfterSession;
            int launchCount = UnityEngine.PlayerPrefs.GetInt("DDNA_LaunchCount", -1);

            if (item != null)
            {
                if (pShownOnLaunch == false &&
                        launchSessionsToShowMoreGames > 0 &&
                        item.ShowOnLaunch == true &&
                        item.ShowFullScreen == true &&
                        launchCount % launchSessionsToShowMoreGames == 0
                    )
                {
                    ShowMoreGamesPanel ();
                    // The flag is set only after the panel is requested, so the launch path fires
                    // at most once for this instance.
                    pShownOnLaunch = true;
                }
                else if ((mPreviousFocusCount != UserNotifyManager.pFocusCount) &&
                        sessionToShowMoreGames > 0 &&
                        item.ShowFullScreen == true &&
                        UserNotifyManager.pFocusCount > 0 &&
                        UserNotifyManager.pFocusCount % sessionToShowMoreGames == 0)
                {
                    ShowMoreGamesPanel();
                    // Storing the focus count stops the same session from showing the panel twice
                    // through the focus path.
                    mPreviousFocusCount = UserNotifyManager.pFocusCount;
                }
            }            
		}
	}
    #endregion   
    #region Helper

    /// <summary>
    /// Show more games panel
    /// </summary>
    void ShowMoreGamesPanel()
	{
		// A new handler is added each time the panel is shown. The closed event is what clears
		// _IsMoreGamesShowing, and IsDone depends on that flag.
		MoreGamesPanel.OnMoreGamesPanelClosed += () =>
		{
			MoreGamesPanel._IsMoreGamesShowing = false;

		};
		Singleton<MoreGamesManager>.Instance.ShowMoreGamesPanel();
	}
    #endregion
}
