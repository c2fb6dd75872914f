/*
 * Static gate for interstitial and rewarded video ads. ShowInterstitials mutes music, then checks
 * level, region, paying user and a per-placement frequency before asking CGAdManager for a Fyber
 * ad. Every early exit reports a failed load through HandlePlacementAdState, so music is restored
 * and OnInterstitialsClosed fires. ShowRewardAds stores the callback, panel and reward type in
 * static fields and checks daily caps kept in UserData. VideoAdStateHandler later restores music,
 * sends analytics, counts the view and forwards the state after half a second.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using SelneRa;
using UnityEngine;

public class RenbevikAdManager
{
	/// <summary>
	/// Each counter grows by inFrequency for its placement and resets to 0 once it reaches the
	/// remote frequency. The counters live only in memory.
	/// </summary>
	public static int LevelEndShown;
	public static int MultiplayerMatchEndCount;
	public static int TournamentExitCount;
	public static int ChallengeFriendsCount;

	public static bool pShowingInterstitials;
	public static Action<AdState> OnInterstitialsClosed;
	private static Action<object, AdState> mVideoAdCallback;
	private static string mPanelName = string.Empty;
	private static VideoRewardTypes mRewardType = VideoRewardTypes.Cash;

	private static bool mWasAudioMuted = false;


	public static void ShowInterstitials(AdsPlacementType inPlacement, int inFrequency = 1)
	{
		// The mute state is saved before muting, so HandlePlacementAdState turns music back on
		// only if this call muted it.
		mWasAudioMuted = AudioController.MusicMuted;

		if (!AudioController.MusicMuted)
		{
			AudioController.ToggleMusicMute();
		}

		if (inPlacement == AdsPlacementType.LevelCompleted)
		{
			int minLevelToShowInterstitials = CGAdManager.GetMinLevelToShowInterstitials ();
			// For level-complete placements, no ad is shown when there is no StageManager, when
			// currentStageMatchInfo has fewer entries than the minimum, or in the China build
			// region.
			if (StageManager.Instance == null || StageManager.Instance.currentStageMatchInfo.Length < minLevelToShowInterstitials
				|| Utilities.GetBuildRegion() == BuildRegion.China) 
			{
				HandlePlacementAdState (null, AdState.AdFailedToLoad);
				return;
			}
		}

		if (UserData.IsPayingUser ()) 
		{
			HandlePlacementAdState (null, AdState.AdFailedToLoad);
			return;
		}

		int frequency = CGAdManager.GetInterstitialsFrequency (inPlacement);

		// A frequency of 0 disables the placement completely.
		if (frequency == 0) 
		{
			HandlePlacementAdState (null, AdState.AdFailedToLoad);
			return;
		}

		if (inPlacement == AdsPlacementType.LevelCompleted)
		{
			// Example: with frequency 3 and inFrequency 1, the first two calls skip. The third
			// reaches 3, resets the counter to 0 and shows an ad. A larger inFrequency reaches the
			// threshold sooner.
			LevelEndShown += inFrequency;
			if (LevelEndShown < frequency) 
			{
				HandlePlacementAdState (null, AdState.AdFailedToLoad);
				return ;
			}
			else
				LevelEndShown = 0;

		} else if (inPlacement == AdsPlacementType.MultiplayerMatchEnd) 
		{
			MultiplayerMatchEndCount += inFrequency;
			if (MultiplayerMatchEndCount < frequency) 
			{
				HandlePlacementAdState (null, AdState.AdFailedToLoad);
				return;
			}
			else
				MultiplayerMatchEndCount = 0;

		} else if (inPlacement == AdsPlacementType.ClashExit) 
		{
			TournamentExitCount += inFrequency;
			if (TournamentExitCount < frequency) 
			{
				HandlePlacementAdState (null, AdState.AdFailedToLoad);
				return;
			}
			else
				TournamentExitCount = 0;

		} else if (inPlacement == AdsPlacementType.ChallengeFriends) 
		{
			ChallengeFriendsCount += inFrequency;
			if (ChallengeFriendsCount < frequency) 
			{
				HandlePlacementAdState (null, AdState.AdFailedToLoad);
				return;
			}
			else
				ChallengeFriendsCount = 0;

		} else
        {
            // Any other placement is treated as a failed load.
            CGDebug.Log("Couldnt find placement" + inPlacement, CGDebug.Mask.None, CGDebug.Priority.Low);
            HandlePlacementAdState(null, AdState.AdFailedToLoad);
            return;
        }

		CGAdManager.ShowPlacementAd (AdsProvider.Fyber, HandlePlacementAdState, inPlacement);
	}

	void OnApplicationFocus(bool inFocus)
	{
		if (inFocus)
		{
			// When focus returns, an earlier calendar day in the stored timestamp resets both
			// counters to 0. Otherwise the daily count is reloaded from PlayerPrefs.
			string lastInterstialsTime = PlayerPrefs.GetString ("LastInterstialsTime", string.Empty);

			if (!string.IsNullOrEmpty(lastInterstialsTime))
			{
				DateTime lastShownTime;
				// If parsing fails, lastShownTime stays DateTime.MinValue, so the day difference
				// is positive and the counters reset.
				DateTime.TryParse(lastInterstialsTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastShownTime);

				TimeSpan ts = ServerTime.pCurrentTime.Date.Subtract(lastShownTime.Date);

				if (ts.Days > 0)
				{
					CGAdManager.pAdsWatchedInSession = 0;
					CGAdManager.pAdsWatchedInDay = 0;

					PlayerPrefs.SetInt("AdsCountInSession", CGAdManager.pAdsWatchedInSession);
					PlayerPrefs.SetInt("AdsCountInDay", CGAdManager.pAdsWatchedInDay);
					PlayerPrefs.Save ();
				} 
				else 
				{
					CGAdManager.pAdsWatchedInDay = PlayerPrefs.GetInt("AdsCountInDay", 0);
				}
			}
		}
	}

	private static void HandlePlacementAdState(object inSender, AdState inState)
	{
		// Every state clears the showing flag, but music is restored only for the terminal states
		// below.
		pShowingInterstitials = false;

		if (inState == AdState.AdCloseFinish || inState == AdState.AdCloseAborted
			|| inState == AdState.AdFailedToLoad || inState == AdState.NotEnabled
			|| inState == AdState.ReachedMaxLimit)
		{
			// mWasAudioMuted is true when music was already muted before the request, so music
			// stays muted.
			if (!mWasAudioMuted)
				AudioController.ToggleMusicMute();

			mWasAudioMuted = false;
		}

		if (inState == AdState.AdCloseFinish || inState == AdState.AdCloseAborted)
		{
			// Both finished and aborted closes count as a watched ad.
			CGAdManager.pAdsWatchedInDay++;
			CGAdManager.pAdsWatchedInSession ++;
			PlayerPrefs.SetInt("AdsCountInDay", CGAdManager.pAdsWatchedInDay);
			PlayerPrefs.SetInt("AdsCountInSession", CGAdManager.pAdsWatchedInSession);

			string lastInterstialsTime = PlayerPrefs.GetString ("LastInterstialsTime", string.Empty);

			if (!string.IsNullOrEmpty(lastInterstialsTime))
			{
				DateTime lastShownTime;
				DateTime.TryParse(lastInterstialsTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastShownTime);

				TimeSpan ts = ServerTime.pCurrentTime.Date.Subtract(lastShownTime.Date);

				// The timestamp moves only when a new day has begun, so it marks the first
				// interstitial of the current day.
				if (ts.Days > 0)
					PlayerPrefs.SetString ("LastInterstialsTime", ServerTime.pCurrentTime.ToString(CultureInfo.InvariantCulture));

			} 
			else 
			{
				PlayerPrefs.SetString ("LastInterstialsTime", ServerTime.pCurrentTime.ToString(CultureInfo.InvariantCulture));
			}
				
			PlayerPrefs.Save();

			if (OnInterstitialsClosed != null)
				OnInterstitialsClosed(inState);

			//Analytics Event
			Dictionary<string, object> aEventDictionary = new Dictionary<string, object>();

			aEventDictionary.Add(CGAnalyticEventsData.pInstance._AdTypeParam, "interstitials");

			CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._AdsEvent, aEventDictionary);
		} 
		else if (inState == AdState.AdFailedToLoad || inState == AdState.NotEnabled
			|| inState == AdState.ReachedMaxLimit)
		{
			// Failures notify listeners without counting or analytics.
			if (OnInterstitialsClosed != null)
				OnInterstitialsClosed(inState);
		}
	}

	public static bool HasReachedAdLimit(VideoRewardTypes inType, string inWatchedTimeKey, string inWatchedCountKey)
	{
		// This local flag is true when another ad may be watched, and the method returns its
		// negation.
		bool hasReachedLimit = false;

		if (!UserData.HasKey (inWatchedTimeKey)) 
		{
			hasReachedLimit = true;
		} 
		else 
		{
			string adWatchedTime = UserData.GetString (inWatchedTimeKey, string.Empty);

			if (string.IsNullOrEmpty(adWatchedTime)) 
			{
				hasReachedLimit = true;
			} 
			else 
			{
				DateTime lastShownTime;
				DateTime.TryParse(adWatchedTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastShownTime);

				TimeSpan ts = ServerTime.pCurrentTime.Date.Subtract(lastShownTime.Date);

				// Example with a daily maximum of 5: a count of 4 today returns false (an ad is
				// allowed), and a count of 5 returns true. A stored date in the future also
				// returns true.
				if (ts.Days == 0) 
				{
					int watchCount = UserData.GetInt (inWatchedCountKey, 0);
					if (watchCount < CGAdManager.GetMaxRewardsAdsPerDay (inType)) 
					{
						hasReachedLimit = true;
					}
				}
				else if (ts.Days > 0)
				{
					hasReachedLimit = true;

					// A new day resets only the count. The time key is rewritten by
					// UpdateAdWatchedData when the count next starts from 0.
					UserData.AddData (inWatchedCountKey, 0);
					UserData.Save ();
				}
			}
		}

		return !hasReachedLimit;
	}

	private static void UpdateAdWatchedData(string inWatchedTimeKey, string inWatchedCountKey)
	{
		int watchCount = UserData.GetInt (inWatchedCountKey, 0);
		// The time is stamped only on the first watch of a period, so it records when the current
		// count began. Going from 0 to 1 stamps it; going from 1 to 2 does not.
		if (watchCount == 0)
			UserData.AddData (inWatchedTimeKey, ServerTime.pCurrentTime.ToString(CultureInfo.InvariantCulture));

		watchCount++;
		UserData.AddData (inWatchedCountKey, watchCount);
		UserData.Save ();
	}

	public static void ShowRewardAds(VideoRewardTypes inRewardType, Action<object, AdState> inCallback, string inPanelName)
	{
		mVideoAdCallback = inCallback;
		mPanelName = inPanelName;
		mRewardType = inRewardType;
		mWasAudioMuted = true;

		// Only Cash and Coin have daily caps. Other reward types go straight to the ad request.
		if (inRewardType == VideoRewardTypes.Cash 
			&& HasReachedAdLimit (inRewardType, "cashadwatchedtime", "cashadwatchedcount")) 
		{
			VideoAdStateHandler (null, AdState.ReachedMaxLimit);
			return;
		} 

		if (inRewardType == VideoRewardTypes.Coin 
			&& HasReachedAdLimit (inRewardType, "coinadwatchedtime", "coinadwatchedcount")) 
		{
			VideoAdStateHandler (null, AdState.ReachedMaxLimit);
			return;
		} 

		// Past the caps, the real mute state is saved before muting for the ad.
		mWasAudioMuted = AudioController.MusicMuted;

		if (!AudioController.MusicMuted)
		{
			AudioController.ToggleMusicMute();
		}

		CGAdManager.ShowRewardAd (inRewardType, AdsProvider.Fyber, VideoAdStateHandler);
	}

	private static void VideoAdStateHandler(object inSender, AdState inState)
	{
		// A capped request returns before muting, with the saved state marked muted so nothing is
		// toggled here.
		if (inState == AdState.AdFailedToLoad || inState == AdState.AdCloseFinish || inState == AdState.AdCloseAborted
			|| inState == AdState.NotEnabled || inState == AdState.ReachedMaxLimit)
		{
			if (!mWasAudioMuted)
				AudioController.ToggleMusicMute();

			mWasAudioMuted = false;
		}

		// In the editor, a failed load is also reported as a view, even when the panel name is
		// empty.
		if ((inState == AdState.AdCloseFinish && !string.IsNullOrEmpty(mPanelName)) || (Application.isEditor && inState == AdState.AdFailedToLoad))
		{
			//Analytics Event
			string rewardType = string.Empty;
			// Cash is sent as "gold" and Coin as "cash". A type not listed here leaves the label
			// empty.
			if (mRewardType == VideoRewardTypes.Cash)
			{
				rewardType = "gold";
			}
			else if (mRewardType == VideoRewardTypes.Coin)
			{
				rewardType = "cash";
			}
			else if (mRewardType == VideoRewardTypes.Energy)
			{
				rewardType = "energy";
			}
			else if (mRewardType == VideoRewardTypes.FreeKick)
			{
				rewardType = "freeKick";
			}
			else if (mRewardType == VideoRewardTypes.ExtraKick)
			{
				rewardType = "extraKick";
			}
			else if (mRewardType == VideoRewardTypes.ExtraTime)
			{
				rewardType = "extraTime";
			}

			Dictionary<string, object> aEventDictionary = new Dictionary<string, object>();

			aEventDictionary.Add(CGAnalyticEventsData.pInstance._AdTypeParam, "rewarded_video_ad");

			aEventDictionary.Add(CGAnalyticEventsData.pInstance._AdRewardTypeParam, rewardType);

			aEventDictionary.Add("adPlacement", mPanelName);

			CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._AdsEvent, aEventDictionary);
		}

		// In the editor, every state, including ReachedMaxLimit, adds to the cash or coin count.
		if (inState == AdState.AdCloseFinish || Application.isEditor)
		{
			if (mRewardType == VideoRewardTypes.Cash)
			{
				UpdateAdWatchedData ("cashadwatchedtime", "cashadwatchedcount");
			} 
			else if (mRewardType == VideoRewardTypes.Coin) 
			{
				UpdateAdWatchedData ("coinadwatchedtime", "coinadwatchedcount");
			}
		}

		// The callback is not called directly. It runs from a coroutine after the half-second
		// wait.
		UtBehaviour.RunCoroutine (DelayCallback (inSender, inState));
	}

	private static IEnumerator DelayCallback(object inSender, AdState inState)
	{
		float aTime = Time.time;

		// Time.time is scaled game time, so while timeScale is 0 this loop keeps waiting.
		while (Time.time < aTime + 0.5f) 
		{
			yield return null;
		}

		// The callback is read after the wait, so it is whichever one the latest ShowRewardAds
		// call stored.
		if (mVideoAdCallback != null) 
		{
            mVideoAdCallback(inSender, inState);
        }

		yield return null;
	}
}
