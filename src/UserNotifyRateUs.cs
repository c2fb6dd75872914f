using System;
using System.Globalization;
using UnityEngine;
using SelneRa;

/// <summary>
/// Shows the rate-us panel when it is enabled and all three gates pass: enough launches, the
/// version has not already been rated, and the day is allowed. It also needs either a saga level
/// milestone or a multiplayer match milestone.
/// </summary>
public class UserNotifyRateUs : UserNotify
{
	#region Inspector variables
		
	/// <summary>
	/// Rate us prefab
	/// </summary>
	public UiRateUs _RateUs;
	#endregion

	#region Member varibles

	/// <summary>
	/// Stores whether rate us panel is opened
	/// </summary>
	private bool mRateUsOpened = false;
	
	/// <summary>
	/// User Key to check against
	/// </summary>
	private const string mRatedKey = "USER_RATING_DONE";

    /// <summary>
    /// The level key string
    /// </summary>
    private const string mLevelKey = "RateUsLevelKey";

    /// <summary>
    /// Shown time key string
    /// </summary>
    private const string mShownTimeKey = "RateUsShownAt";

    /// <summary>
    /// Total matches key string
    /// </summary>
    private const string mTotalMatchesKey = "TotalMatchesTracker";
    #endregion

    #region Implementation

    /// <summary>
    /// Determines whether this instance is done
    /// </summary>
    /// <returns><c>true</c> if this instance is done; otherwise, <c>false</c>.</returns>
    public override bool IsDone()
	{
		return mRateUsOpened == false
                && GuiPanel._ExclusiveCount == 0;
	}

    /// <summary>
    /// Returns if rateus can be shpwn
    /// </summary>
    /// <returns></returns>
    public override bool CanShow()
	{
        // The _RateUs null check short-circuits, so the PlayerPrefs reads and writes in
        // CanShowRateUs only happen when a panel is assigned.
        if (_RateUs != null && CanShowRateUs())
		{
			return true;
		}

		return false;
	}


    /// <summary>
    /// Determines whether Rate Us can be displayed using current conditions.
    /// Note -- There are more than one conditions checked via the '&&' operator.
    ///         We check the a minimum count for displaying Rate Us and Later checking
    ///         our other conditions.
    /// </summary>
    /// <returns><c>true</c> if this instance can show rate us; otherwise, <c>false</c>.</returns>
    private bool CanShowRateUs()
    {
        bool isRateUsEnabled = GameDataConfig.GetBool("RateUsEnabled", false);

        // The && chain short-circuits, so the side effects of CanShowForCurrentSession (writing
        // the match baseline) happen only when the feature is enabled.
        bool isRateUsAllowed = isRateUsEnabled
                                && CanShowForCurrentSession()
                                && CanRateInCurrentVersion()
                                && CanRateInCurrentDay();

        if (isRateUsAllowed == true)
        {
            // The saga milestone is checked first. Multiplayer is only considered when the saga
            // check fails.
            isRateUsAllowed = CanShowRateUsForSaga();
            if (isRateUsAllowed == false)
            {
                isRateUsAllowed = CanShowRateUsForMultiplayerMode();
            }
        }

        return isRateUsAllowed;        
    }


    /// <summary>
    /// Show this instance.
    /// </summary>
    public override void Show()
	{
        if (CanShow() == true)
        {
            ShowRateUs();
        }
        else
        {
            // Else go to next notification popup
            mRateUsOpened = false;
        }
	}

    /// <summary>
    /// Show the rate us panel
    /// </summary>
    private void ShowRateUs()
    {
        // The open flag is set before the panel shows. It stays set until one of the callbacks
        // below clears it.
        mRateUsOpened = true;
        RequestRatingPanel();

        // .. Rate us closed
        _RateUs.OnClose += () =>
        {
            mRateUsOpened = false;
        };

        _RateUs.OnRateUs += () =>
        {
            // .. Rate us pressed
            mRateUsOpened = false;
        };
    }


    /// <summary>
    /// Request rating panel
    /// </summary>
    private void RequestRatingPanel()
	{
		_RateUs.Show (true);
    }

    #endregion

    #region Helper

    /// <summary>
    /// Indicates whether the RateUs panel can be displayed for current session.
    /// </summary>
    /// <returns><c>true</c> if this instance can show for current session; otherwise, <c>false</c>.</returns>
    private bool CanShowForCurrentSession()
    {
        int launchCount = 0;
        bool isValid = false;

        if (PlayerPrefs.HasKey("DDNA_LaunchCount") == true)
        {
            launchCount = PlayerPrefs.GetInt("DDNA_LaunchCount");
        }

        // A missing launch key counts as 0. With the default of 3, rate-us only becomes possible
        // from the fourth launch.
        isValid = (launchCount > GameDataConfig.GetInt("SessionsToShowRateUs", 3));

        // Until the launch threshold is reached, the current total match count is saved as a
        // baseline. The multiplayer check then counts only matches played after that point.
        if( isValid == false)
        {
            if( PlayerPrefs.HasKey(mTotalMatchesKey) == true)
            {
                if( PlayerPrefs.GetInt(mTotalMatchesKey) != UserData.pInstance.GetPlayersTotalMatches())
                {
                    PlayerPrefs.SetInt(mTotalMatchesKey, UserData.pInstance.GetPlayersTotalMatches());
                    PlayerPrefs.Save();
                }
            }
            else
            {
                PlayerPrefs.SetInt(mTotalMatchesKey, UserData.pInstance.GetPlayersTotalMatches());
                PlayerPrefs.Save();
            }
        }

        return isValid;
    }

    /// <summary>
    /// Indicates whether  the Rate Us promo can be show for the current game version.
    /// Note -- RateUs prompt doesnt displays for a specific time if the current version
    /// has been rated by the player. Hence, a check needs to placed here.
    /// If the user does not rates the game in a specific time,the RateUs prompt
    /// can even be shown in the current version. 
    /// </summary>
    /// <returns><c>true</c> if this instance can rate in current version; otherwise, <c>false</c>.</returns>
    private bool CanRateInCurrentVersion()
    {
        bool isValid = true;

        // .. Check if we has key for the current game version
        if (PlayerPrefs.HasKey(mRatedKey) == true)
        {
            // With RateUsOnNewVersion off, a stored rating of any version blocks rate-us. An empty
            // stored value also blocks it.
            string ratedVersion = PlayerPrefs.GetString(mRatedKey);

            // .. Check if we have game version and it doesnt match the current product version.
            if(string.IsNullOrEmpty(ratedVersion) == false
                && ratedVersion.Equals(ProductSettings.GetProductVersion()) == false
                && GameDataConfig.GetBool("RateUsOnNewVersion", false) == true)
            {
                // .. Game version rated earlier does not match the current one.
                // .. Flag to display Rate Us prompt for current version.
                isValid = true;
            }
            else
            {
                isValid = false;
            }
        }

        return isValid;
    }


    /// <summary>
    /// Indicates whether Rate Us can be diplayed on the current day.
    /// Note -- Currently, Rate Us can be displayed every day, with the condition
    /// that the last prompt is not displayed on the same day.
    /// </summary>
    /// <returns><c>true</c> if this instance can rate in current day; otherwise, <c>false</c>.</returns>
    private bool CanRateInCurrentDay()
    {
        bool isValid = true;

        // .. prevent RateUS to show twice in the same day
        if (PlayerPrefs.HasKey(mShownTimeKey) == true)
        {
            // A stored value that does not parse stays
            // DateTime.MinValue and allows the prompt, like a missing one. The result is compared
            // with server time, not device time.
            DateTime shownTime;
            DateTime.TryParse(PlayerPrefs.GetString(mShownTimeKey), CultureInfo.InvariantCulture, DateTimeStyles.None, out shownTime);
            DateTime currentTime = ServerTime.pCurrentTime;

            isValid = (currentTime > shownTime);
        }

        return isValid;
    }

    /// <summary>
    /// Indicates whether Rate Us can be diplayed on the For the Saga mode.
    /// Note -- Currently, Rate Us can be displayed after a player has completed a specific level.
    /// </summary>
    /// <returns><c>true</c> if this instance can rate in Saga Mode; otherwise, <c>false</c>.</returns>
    private bool CanShowRateUsForSaga()
    {
        bool isValid = false;

        if ( StageManager.CurrentStageMatchInfo != null)
        {
            // .. Saga Mode        
            // .. Check if current stage is a multiple of the configured level interval

            if (StageManager.CurrentStageMatchInfo.Length >= GameDataConfig.GetInt("RateUsAppearsInLevel", 5))
            {
                // Example: with the default of 5, stage lengths 5, 10 and 15 qualify and 7 does
                // not. Lengths below 5 never qualify.
                int stageNumber = (StageManager.CurrentStageMatchInfo.Length % GameDataConfig.GetInt("RateUsAppearsInLevel", 5));

                if( stageNumber == 0)
                {
                    isValid = true;
                }
                else
                {
                    isValid = false;
                }
            }
        }
        else
        {
            isValid = false;
        }

        // .. Level Check is enforced
        // .. Check if we have reached the same level again and if we have shown the promo at the same level  
        if (isValid == true 
            && PlayerPrefs.HasKey(mLevelKey) == true
            && PlayerPrefs.GetInt(mLevelKey,0) >= StageManager.CurrentStageMatchInfo.Length)
        {
            // .. RateUs has already been shown in the player's current level
            isValid = false;
        }

        return isValid;
    }

    /// <summary>
    /// Determines whether we can show rate us for multiplayer mode
    /// </summary>
    /// <returns><c>true</c> if this instance can show rate us for multiplayer mode; otherwise, <c>false</c>.</returns>
    private bool CanShowRateUsForMultiplayerMode()
    {
        int totalMatches = UserData.pInstance.GetPlayersTotalMatches();
        bool isValid = false;

        if( PlayerPrefs.HasKey(mTotalMatchesKey) == true)
        {
            int previousTotalMatches = PlayerPrefs.GetInt(mTotalMatchesKey);
            // Matches are counted from the stored baseline. Example: with a baseline of 12, a
            // total of 17 and an interval of 5, the difference is 5 and rate-us is allowed. A
            // total at or below the baseline never qualifies.
            if(totalMatches > previousTotalMatches)
            {
                totalMatches -= previousTotalMatches;
                isValid = ( (totalMatches % GameDataConfig.GetInt("TotalMatchesToShowRateUs", 5)) == 0);
            }
        }
        else
        {
            // .. No matches have been tracked yet, so none of them
            // .. have been consumed by rate us till now
            isValid = ( (totalMatches % GameDataConfig.GetInt("TotalMatchesToShowRateUs", 5)) == 0);
        }

        return isValid;
    }
    #endregion
}
