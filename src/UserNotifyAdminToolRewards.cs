/*
 * Fetches pending admin awards from the web service and works through them one at a time, always
 * using the first entry in the list. Load starts a fetch only when online, idle and with no
 * exclusive UI open. A non-empty parsed list moves the status to LOADED and shows the first
 * message. Admin-tool awards show a popup, and its okay button asks the server to delete the
 * award. League rewards skip the popup and go straight to deletion. Once the deletion is
 * confirmed, the award is applied, user data is saved and the entry is removed. The next award is
 * shown, or, after the last one, the status returns to NONE and showing stops for the session.
 */
using System.Collections.Generic;
using UnityEngine;
using SelneRa;

public class UserNotifyAdminToolRewards : UserNotify
{
	private enum AdminRewardNotifyStatus
	{
		NONE,
		LOADING,
		LOADED,
		SHOWING,
		COMPLETED
	}
		
	List<ServerAwards> mServerAwards = null;

	AdminRewardNotifyStatus Status = AdminRewardNotifyStatus.NONE;

	/// <summary>
	/// Cleared once the last award has been claimed, which makes CanShow false afterwards.
	/// </summary>
	bool mShowForCurrentSession = true;

	public override void Load()
	{
		Log("Loading admin rewards with status: "+ Status + " Exclusive UI open ? " + (CGUI.pCurrentExclusiveUI == null));
		// A second Load while a fetch is in flight or awards are pending does nothing, because the
		// status is no longer NONE.
		if(ConnectivityMonitor.pIsInternetAvailable && Status == AdminRewardNotifyStatus.NONE  && CGUI.pCurrentExclusiveUI == null)
		{
			Status = AdminRewardNotifyStatus.LOADING;
			WebService.GetAdminAwards(OnGetAwardStatus);
		}
	}
	
	public override bool IsReady()
	{
		return (Status == AdminRewardNotifyStatus.LOADED && mServerAwards != null && mServerAwards.Count > 0);
	}
	
	public override bool CanShow()
	{
		// Requires a loaded, non-empty award list and the per-session flag.
		bool status = (Status != AdminRewardNotifyStatus.NONE && IsReady());
		if(CanLog())
			Log ("Admin Rewards : " + (Status != AdminRewardNotifyStatus.NONE) + ", " + IsReady());

		status &= mShowForCurrentSession;

		return status;
	}
	
	public override void Show()
	{
		if(Status == AdminRewardNotifyStatus.LOADED)
		{
			ShowNextMessage();
		}
	}
	
	public override bool IsDone()
	{
		// Idle counts as done, including before the first Load.
		return Status == AdminRewardNotifyStatus.NONE;
	}

	void OnGetAwardStatus(WebServiceEvent inEvent, string inData, object inUserData)
	{
		if(inEvent == WebServiceEvent.COMPLETE)
		{
			Log("OnGetAwardStatus : " + inData);
			try
			{
				// A malformed payload throws into the catch below, which returns the status to
				// NONE so a later Load can try again.
				mServerAwards = new List<ServerAwards>(inData.FromJson<ServerAwards[]>());
				Log("Admin rewards count " + mServerAwards.Count);
				if(mServerAwards.Count > 0)
				{
					Status = AdminRewardNotifyStatus.LOADED;
					if(CGUI.pCurrentExclusiveUI == null)
						ShowNextMessage();
				}
				else
					Status = AdminRewardNotifyStatus.NONE;
			}
			catch(System.Exception e)
			{
				CGDebug.LogException("Failed to parse data : " + inData + "\n User will not be awarded. \n Message : " + e.Message, CGDebug.Priority.High);
				Status = AdminRewardNotifyStatus.NONE;
			}
		}
		else if(inEvent == WebServiceEvent.ERROR)
		{
			// With no awards held, this returns the status to NONE so Load can retry; with awards
			// still held, the current one is shown again.
			ShowNextMessage();
		}
	}

	void OnOkayClicked()
	{
		UiLoadingCursor.Show(true);
		// The deletion always targets the first award, the same one whose message is on screen.
		WebService.DeleteAdminAward(OnRewardDeleted, mServerAwards[0].rewardID);
	}

	void ShowNextMessage()
	{
		if( mServerAwards != null && mServerAwards.Count > 0)
		{
			var reward = mServerAwards[0];
			// Reward names other than the two cases below do nothing and leave the status at
			// LOADED.
			switch(reward.rewardName)
			{
			case "AdminToolAward":
				// Only the label text is mapped: "Coins" is shown as "Cash" and "Cash" as "Gold".
				// AddReward still grants soft currency for "Coins" and hard currency for "Cash".
				string typeString = reward.rewardsType;

				if(typeString == "Coins")
					typeString = "Cash";
				else if(typeString == "Cash")
					typeString = "Gold";

				string serverMsg = Localization.Get("server_reward_message").Replace("{COUNT}", reward.rewardsValue.ToString()).Replace("{TYPE}", typeString);
				// An unlimited-hearts value of 0 or less keeps the generic message.
				if(reward.rewardsType == "Unlimited Hearts")
				{
					if(reward.rewardsValue > 0)
					{
						serverMsg = Localization.Get("server_reward_message_unlimited_energy").Replace("{COUNT}", reward.rewardsValue.ToString()).Replace("{TYPE}", reward.rewardsType);
					}
				}
				else if(reward.rewardsType == "Zone")
				{
					if(!string.IsNullOrEmpty(reward.Zone))
					{
						serverMsg = Localization.Get("server_reward_message_zone").Replace("{ZONE}", reward.Zone.ToUpper());
					}
				}
				ShowRewardMessage(Localization.Get("server_reward_title"), serverMsg);
				break;
			// League rewards have no popup here; deletion starts at once and AddReward shows their
			// results.
			case AwardCategory.LeagueReward:
				OnOkayClicked();
				break;
			}
		}
		else
		{
			Status = AdminRewardNotifyStatus.NONE;
		}
	}

	void OnRewardDeleted(WebServiceEvent inEvent, string inData, object inUserData)
	{
		if(inEvent == WebServiceEvent.COMPLETE)
		{
			UiLoadingCursor.Show(false);
			// The award is applied only after the server confirms deletion, and it is saved before
			// it leaves the list.
			AddReward(mServerAwards[0]);
			UserData.Save();
			mServerAwards.RemoveAt(0);
			if(mServerAwards != null && mServerAwards.Count == 0)
			{
				Status = AdminRewardNotifyStatus.NONE;	
				mShowForCurrentSession = false;
			}
			else
			{
				ShowNextMessage();
			}
		}
		else if(inEvent == WebServiceEvent.ERROR)
		{
			// On failure only the cursor is hidden; the award stays first in the list and the
			// status stays LOADED.
			UiLoadingCursor.Show(false);
		}
	}

	void AddReward(ServerAwards reward)
	{
		switch(reward.rewardName)
		{
		case "AdminToolAward":
			if(reward.rewardsType == "Cash")
			{
				// A negative value subtracts its magnitude: -50 calls SubtractHardCurrency(50).
				if(reward.rewardsValue >= 0)
					PlayerIOManager.UserData.AddHardCurrency(reward.rewardsValue);
				else
					PlayerIOManager.UserData.SubtractHardCurrency(-reward.rewardsValue);
				CGDebug.LogException("Rewarded user with " + reward.rewardsValue + " Coins \nThis is an info, Used by AdminTool", CGDebug.Priority.High);
			}
			else if(reward.rewardsType == "Coins")
			{
				if(reward.rewardsValue >= 0)
					PlayerIOManager.UserData.AddSoftCurrency(reward.rewardsValue);
				else
					PlayerIOManager.UserData.SubtractSoftCurrency(-reward.rewardsValue);
				CGDebug.LogException("Rewarded user with " + reward.rewardsValue + " Cash \nThis is an info, Used by AdminTool", CGDebug.Priority.High);
			}
			else if(reward.rewardsType == "Heart")
			{
                if (reward.rewardsValue >= 0)
                    PlayerIOManager.Energy.AddEnergy(reward.rewardsValue, false, true);
				else
					PlayerIOManager.Energy.LostEnergy(-reward.rewardsValue);
				CGDebug.LogException("Rewarded user with " + reward.rewardsValue + " Hearts \nThis is an info, Used by AdminTool", CGDebug.Priority.High);
			}
			else if(reward.rewardsType == "Unlimited Hearts")
			{
				if(reward.rewardsValue > 0)
				{
					EnergyManager.GetInstance().SetUnlimitedEnergyStatus(true, reward.rewardsValue);
					// The value is multiplied by 60 before formatting, so 30 is formatted as 1800.
					CGDebug.LogException("Rewarded user with " + TimeUtilities.GetTimerStringShort(reward.rewardsValue*60) + "Unlimited Hearts \nThis is an info, Used by AdminTool", CGDebug.Priority.High);
				}
			}
			else if(reward.rewardsType == "Zone")
			{
				if(!string.IsNullOrEmpty(reward.Zone))
				{
					// Promotion only moves upward in the semicolon-separated league list. With
					// "A;B;C" and the user in B, a reward of C (2 > 1) promotes the user, while A
					// leaves the zone unchanged.
					string[] zoneNames = GameDataConfig.GetString("LeagueNames", "Beginner").Split(';');
					if(zoneNames.indexOf(reward.Zone) > zoneNames.indexOf(UserData.pInstance.Zone))
					{
						UserData.pInstance.Zone = reward.Zone;
						UserData.InvokeUpdatedEvent();
						CGDebug.LogException("Promoted user to "+reward.Zone + " :Zone \nThis is an info, Used by AdminTool", CGDebug.Priority.High);
					}
					break;
				}
			}
			else if(reward.rewardsType == "Medals")
			{
				// The flag passed is whether the value is positive, so 0 passes false.
				UserData.UpdateCurrentMedalCount(reward.rewardsValue, reward.rewardsValue > 0 ? true : false);
				CGDebug.LogException("Awarded user with " + reward.rewardsValue + " Medals \nThis is an info, Used by AdminTool", CGDebug.Priority.High);
			}
			else
			{
				CGDebug.LogError("Invalid type of reward : " + reward.rewardsType);
			}

			break;
		case AwardCategory.LeagueReward:
			UiLeagueResultsPopup.ShowLeagueResults(reward);
			break;
		}
	}

	void ShowRewardMessage(string title, string message)
	{
		PopupData pData = new PopupData();
		pData.showOk = true;
		pData.title = title;
		pData.message = message;
		pData.onOkayClicked += OnOkayClicked;
		Singleton<GuiManager>.Instance.popupPanel.ShowPanel(pData);
	}

	void OnAplicationPause(bool inFocus)
	{
		if(!inFocus)
		{
			mShowForCurrentSession = true;
		}
	}
}
