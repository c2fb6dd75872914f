/*
 * Notification step for the daily rewards screen. CanShow requires the screen to be hidden, the
 * manager's data to be loaded and enabled, and enough sessions. It then shows if no next-reward
 * time is stored, refuses if a stored expiry time has passed against ServerTime, and otherwise
 * shows only once the stored next-reward time has passed. IsDone is true once the screen is hidden
 * and not loading.
 */
using UnityEngine;
using DailyRewards;
using System;
using SelneRa;

public class UserNotifyDailyRewards : UserNotify
{
	#region Implement Abstract Methods
	public override bool IsDone ()
	{
		return !UiDailyRewards.pIsShown && !DailyRewardsManager.pLoadingUI;
	}
	
	public override bool CanShow ()
	{
		if(!UiDailyRewards.pIsShown && DailyRewardsManager.pInstance != null && DailyRewardsManager.pInstance.pDailyRewardsData != null && UserData.pInstance.SessionCount >= DailyRewardsManager.pInstance.pDailyRewardsData._MinimumSessions && DailyRewardsManager.pInstance.pDailyRewardsData._Status)
		{
			if(!(UserData.HasKey("DRNextRewardTimer")))
			{
				return true;
			}
			long expireTimerSeconds = 0;
			string str = UserData.GetString("DRNextRewardExpiryTimer", string.Empty);
			if(!string.IsNullOrEmpty (str))
			{
				DateTime expireTimer = DateTime.Now;
				// A stored value that fails to parse is logged and skipped, so the next-reward
				// check still decides.
				if(!(DateTime.TryParse(str, out expireTimer))) 
				{
					Debug.LogError("!!Failed parsing reward expire timer");
				}
				else
				{
					expireTimerSeconds = (long)(expireTimer - ServerTime.pCurrentTime).TotalSeconds;
					if(expireTimerSeconds <= 0)
					{
						return false;
					}
				}
			}

			str = UserData.GetString("DRNextRewardTimer", string.Empty);
			if(!string.IsNullOrEmpty (str))
			{
				DateTime nextTimer = DateTime.Now;
				if(!(DateTime.TryParse(str, out nextTimer))) 
				{
					Debug.LogError("!!Failed parsing reward timer");
				}
				else
				{
					expireTimerSeconds = (long)(nextTimer - ServerTime.pCurrentTime).TotalSeconds;
					if(expireTimerSeconds <= 0)
					{
						return true;
					}
				}
			}
		}
		return false;
	}
	
	public override void Show ()
        {
            // CanShow is checked again here, so Show does nothing if the conditions no longer
            // hold.
            if(CanShow ())
		    {
                DailyRewardsManager.pInstance.pShowingDailyRewards = true;
                DailyRewardsManager.pInstance.HandleOnClickDailyRewards();
			}
		}

	#endregion
}
