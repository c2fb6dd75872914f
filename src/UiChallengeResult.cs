/*
 * Shows the outcome screen for a one-on-one challenge and lets the player answer it or close it.
 * InitUI fills every label from the challenge data and works out which score belongs to the local
 * player. For rejected or completed challenges it also settles soft currency, per-opponent stats
 * and match counters, and only then calls Show. The accept and reject handlers clone the
 * challenge, change its state and send it back, either through HostChallengeSystem for host-owned
 * challenges or through WSChallengeSystem with the roles swapped. Deletion goes through
 * DeleteChallenge, whose callback hides the panel and fires the close callback passed to InitUI.
 */
using System;
using UnityEngine;
using SelneRa;
using SelneRa.Gameplay.Achievements;
using SelneRa.UI;

public class UiChallengeResult : GuiPanel
{
	public UITexture _PlayerIcon;
	public UILabel _MyName;
	public UILabel _MyScore;

	public UIProfilePicture2D _OtherPlayerIcon;
	public UILabel _OtherPlayerName;
	public UILabel _OtherPlayerScore;

	public UILabel _StageName;
	public UILabel _BetAmount;
	public UILabel _Reward;
	public UILabel _Title;

	public UILabel _ChallengeCompleteGroupResult; // "You Won", "You Lost" or "It's a Draw"
	public GameObject _ReplyGroup;
	public GameObject _ChallengeCompleteGroup;

	public UIButton _ChallengeAgainButton;
	public UIButton _Continue;

	public GameObject _PlayerWinEffects;
	public GameObject _OpponentWinEffects;

	/// <summary>
	/// Set by InitUI and read by every click handler, so InitUI must run before any button is used.
	/// </summary>
	CGChallengeData mChallengeData;
	/// <summary>
	/// Invoked only after a successful deletion or a host rejection, never on a plain Hide.
	/// </summary>
	Action OnCloseCallback;

	/// <summary>
	/// Settles rewards as well as filling labels: a Rejected or Completed challenge changes the
	/// player's currency and stats here, and Show is called last so the panel appears only after
	/// that work.
	/// </summary>
	public void InitUI(CGChallengeData challengeData, Action closeCallback)
	{
		mChallengeData = challengeData;
		OnCloseCallback = closeCallback;

		_MyName.text = Localization.Get("you");
		_PlayerIcon.mainTexture = UserData.pPicture;
		// The owner's side of the match is stored as ChallengerScore. If the local player owns the
		// challenge with ChallengerScore 120 and OpponentScore 90, the panel shows 120 as the
		// player's score and 90 as the other player's; otherwise the two are swapped.
		if(challengeData.ChallengeOwnerUUID == UserData.GetPlayerID())
		{
			_MyScore.text = challengeData.ChallengerScore.ToString();
			_OtherPlayerScore.text = challengeData.OpponentScore.ToString();
		}
		else
		{
			_MyScore.text = challengeData.OpponentScore.ToString();
			_OtherPlayerScore.text = challengeData.ChallengerScore.ToString();
		}

		// Host-owned challenges get their opponent icon from HostSystem by name and can only be
		// continued, not re-issued, so exactly one of the Challenge Again and Continue buttons is
		// visible.
		bool hostChallenge = (mChallengeData.ChallengeOwnerUUID == HostSystem.GetHostUserID());
		if(hostChallenge)
		{
			_OtherPlayerIcon.SetTexture(HostSystem.GetHostIcon(mChallengeData.ChallengerName));
		}
		else
		{
			// The other player is the first receiver when the local player sent the challenge,
			// otherwise the challenger; Receivers must hold at least one entry here.
			string playerID = (mChallengeData.Challenger == UserData.GetPlayerID()) ? challengeData.Receivers[0] : challengeData.Challenger;
			_OtherPlayerIcon.UserID = playerID;
		}

		_ChallengeAgainButton.gameObject.SetActive(!hostChallenge);
		_Continue.gameObject.SetActive(hostChallenge);

		_BetAmount.text = mChallengeData.BetAmount.ToString();
		_Reward.text = Utilities.GetNumInUSFormat(mChallengeData.RewardAmount);

		Stage cStage = (Stage)mChallengeData.MatchData._Stage;
		if(cStage == Stage.OverSea)
		{
			cStage = Stage.SnowCliff;
		}
		else if(cStage == Stage.SnowCliff)
		{
			cStage = Stage.OverSea;
		}

		_StageName.text = StageManager.Instance.Database.GetDisaplayName(cStage);
		if(mChallengeData.IsComplete())
		{
			// The title is personal when the local player or the host issued the challenge;
			// otherwise it names the opponent.
			if(mChallengeData.Challenger.Equals(UserData.GetPlayerID()) || mChallengeData.Challenger.Equals(HostSystem.GetHostUserID()))
				_Title.text = Localization.Get("you_completed_challenge");
			else
				_Title.text = string.Format(Localization.Get("challenge_complete_text"), mChallengeData.OpponentName);
		}
		else
		{
			_Title.text = string.Format(Localization.Get("challenge_text"), mChallengeData.ChallengerName);
		}

		// Result key for the completed group. Equal scores give a draw and leave both win-effect
		// objects as they were; otherwise exactly one side's effects is enabled.
		string title = "youWin";
		if(mChallengeData.ChallengerScore == mChallengeData.OpponentScore)
		{
			title = "matchDraw";
		}
		else
		{
			bool flag = mChallengeData.HasLocalPlayerWonChallenge();
			_PlayerWinEffects.SetActive(flag);
			_OpponentWinEffects.SetActive(!flag);

			title = (flag) ? "you_win" : "you_lose";
			// The win counter and the streak change only once the challenge is Completed, so an
			// unfinished challenge with unequal scores only changes the visuals.
			if (mChallengeData.State == CGChallengeData.ChallengeState.Completed)
			{
				if (flag)
				{
					UserData.pInstance.TotalPWFWon++;
				}

				UserData.UpdateStreakFor("ChallengeFriends", flag, true);
			}
		}

		// Only finished challenges, rejected or completed, show the result group; the others show
		// the reply buttons unless IsComplete reports true.
		if(mChallengeData.State == CGChallengeData.ChallengeState.Rejected || mChallengeData.State == CGChallengeData.ChallengeState.Completed)
		{
			_ChallengeCompleteGroup.SetActive(true);
			_ReplyGroup.SetActive(false);

			string challengeCompleteResult = "youWin";

			// A rejection shows the rejection text instead of the win or lose key and always names
			// OpponentName; for a completed match the shown name is whichever of the two names is
			// not the local player's.
			if(mChallengeData.State == CGChallengeData.ChallengeState.Rejected)
			{
				challengeCompleteResult = "challenge_reject_text";
				_OtherPlayerName.text = challengeData.OpponentName;
			}
			else
			{
				challengeCompleteResult = title;
				_OtherPlayerName.text = (challengeData.ChallengerName == UserData.GetName()) ? challengeData.OpponentName : challengeData.ChallengerName;
			}

			_ChallengeCompleteGroupResult.text = Localization.Get(challengeCompleteResult);
		}
		else
		{
			_ChallengeCompleteGroup.SetActive(false);
			_ReplyGroup.SetActive(!mChallengeData.IsComplete());
			_OtherPlayerName.text = challengeData.ChallengerName;
		}

		if(mChallengeData.State == CGChallengeData.ChallengeState.Rejected)
		{
			// Reward user with their bet amount back as rejected challenges dont count
			_Title.text = string.Format(Localization.Get("challenge_reject_text"), mChallengeData.OpponentName);
			UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency , mChallengeData.BetAmount);
		}
		else if(mChallengeData.State == CGChallengeData.ChallengeState.Completed)
		{
			// Per-opponent stats are keyed by the other player's ID: the first receiver when the
			// local player sent the challenge, otherwise the challenger.
			string opponentID = mChallengeData.Challenger;
			if(mChallengeData.Challenger == Utilities.GetUUID())
			{
				// The local player is the challenger.
				opponentID = mChallengeData.Receivers[0];
			}

			// Loaded before the branch and saved once at the end, so exactly one of Wins, Draws or
			// Losses grows by one per call.
			PWFStats stats = PWFStats.Load(opponentID);
			UserData.pInstance.AddTieredMatchesCompleatedForMode(mChallengeData.MatchData._Stage, 1, GameType.WithFriends);
			if(mChallengeData.HasLocalPlayerWonChallenge())
			{
				// Add reward amount
				UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, (int)mChallengeData.RewardAmount);
				stats.Wins += 1;
				UserData.pInstance.AddTieredMatchesWonForMode(mChallengeData.MatchData._Stage, 1, GameType.WithFriends);
				UserData.pInstance.TotalSCWinningsFM += mChallengeData.RewardAmount;
				// Fires only when the win count against this opponent reaches exactly three, for
				// example going from 2 to 3; a fourth win does not repeat it.
				if (stats.Wins == 3)
				{
					CGGooglePlayAchievementManager.Instance.IncrementAchievement(16, 1);
				}
			}
			else if(mChallengeData.ChallengerScore == mChallengeData.OpponentScore)
			{
				// Its a Draw, add bet amount back
				stats.Draws += 1;
				// A draw is added only to the stage's total, not to its wins or losses; every
				// completed match was already counted as completed above.
				UserData.pInstance.AddTieredTotalMatchesForMode(mChallengeData.MatchData._Stage, 1, GameType.WithFriends);
				UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, (int)mChallengeData.BetAmount);
			}
			else
			{
				UserData.pInstance.AddTieredMatchesLostForMode(mChallengeData.MatchData._Stage, 1, GameType.WithFriends);
				// A running count of lost matches kept in PlayerPrefs and written at once with
				// Save; the bet is not returned on a loss.
				PlayerPrefs.SetInt("MatchLost", PlayerPrefs.GetInt("MatchLost",0) + 1);
				PlayerPrefs.Save();
				stats.Losses += 1;

				// ANALYTICS - SC Spend - Challenges - Offline Matches lost
				CGAnalyticEventsData.pInstance.RecordCurrencySpentEvent(CurrencyType.SoftCurrency, mChallengeData.BetAmount, "OfflineMatchLost");
			}
			stats.Save(opponentID);
		}

		Show();
	}

	/// <summary>
	/// Deletes the challenge on the server when CanDelete allows it, and the panel then hides only
	/// once the request succeeds; otherwise the panel just closes and the challenge stays.
	/// </summary>
	public void OnClickBack()
	{
		if(mChallengeData.CanDelete())
		{
			DeleteChallenge();
		}
		else
		{
			Hide ();
		}
	}

	public void OnClickAccept()
	{
		// Without a mode manager or arena list the match cannot start, so the panel just closes.
		if (PWFModeManager.pInstance == null || PWFModeManager.pInstance.pArenaInfo == null)
		{
			Hide();
			return;
		}

		// If the challenge's stage is marked unavailable in the arena list, the player is offered
		// an app update instead of the match; the link comes from the ProductConfig entry for the
		// current platform, and nothing opens if no entry matches.
		for (int i = 0; i < PWFModeManager.pInstance.pArenaInfo._Arena.Length; i++)
		{
			CGMatchArenaSettings.CGMatchAreana arena = PWFModeManager.pInstance.pArenaInfo._Arena[i];
			if (arena._Id == mChallengeData.MatchData._Stage && !arena._IsAvailableToPlay)
			{
				PopupData p = new PopupData();
				p.title = Localization.Get("app_update_recommendation");
				p.message = Localization.Get("offline_challenge_version_recommendation");
				p.okayText = Localization.Get("update_now");
				p.showOk = true;
				p.onOkayClicked = () =>
				{
					VersionUpdateInfo info = Array.Find(ProductConfig.pInstance.PlatformVersions, (VersionUpdateInfo e) => {
						return e.PlatformName == PlatformUtilities.GetCurrentPlatform();
					});

					if (info != null)
					{
						Application.OpenURL(info.UpdateURL);
					}
				};

				p._ShowClose = true;
				Singleton<GuiManager>.Instance.Popup.ShowPanel(p);
				Hide();
				return;
			}
		}

		// The match can start when the host-challenge tutorial flag is 0, which skips the cost
		// check, or when soft currency covers the bet. Example: a bet of 500, currency of 300 and
		// no flag stored (read as -1) give false, so the shop opens instead.
		bool matchStarting = (UserData.GetInt(UserData.Keys.PlayedFTUEHostChallenge, -1) == 0 || !(UserData.pInstance.SoftCurrency < mChallengeData.BetAmount));

		if(mChallengeData.ChallengeOwnerUUID == HostSystem.GetHostUserID())
		{
			// Marks the host challenge as seen on the first accept. This runs after matchStarting
			// was computed, so it cannot change the current decision, and an existing value such
			// as the tutorial's 0 is left alone.
			if(!UserData.HasKey(UserData.Keys.PlayedFTUEHostChallenge))
			{
				UserData.AddData(UserData.Keys.PlayedFTUEHostChallenge, 1);
			}

		    if (matchStarting)
			{
				// Counts only host matches that actually start.
				int hostChallengePlayedCount = PlayerPrefs.GetInt("TotalHostChallengeMatches", 0);
				PlayerPrefs.SetInt("TotalHostChallengeMatches", ++hostChallengePlayedCount);
			}

			PlayerPrefs.Save();
		}

		if (matchStarting)
		{
			// The accepted response is a clone, so mChallengeData keeps its original state; its
			// completion deadline is the server time plus the configured minutes, 5 by default.
			CGChallengeData response = mChallengeData.Clone();
			response.State = CGChallengeData.ChallengeState.Accepted;
			response.ChallengeCompletionTime = ServerTime.pCurrentTime.AddMinutes(GameDataConfig.GetInt("ChallengeCompletionTime", 5));
			if(mChallengeData.ChallengeOwnerUUID == HostSystem.GetHostUserID())
			{
				HostChallengeSystem.UpdateHostChallengeRespone(response);
			}
			else
			{
				// For player challenges the old record is deleted and a new one is sent back with
				// the roles swapped: the original challenger becomes the only receiver and the
				// local player becomes the challenger.
				WSChallengeSystem.DeleteChallenge(null, mChallengeData.ChallengeID);
				response.ExpiryTime = 43200;
				response.Receivers = new string[] { response.Challenger };
				response.Challenger = UserData.GetPlayerID();
				WSChallengeSystem.SendChallenge(OnChallengeSent, response.ToJson());
			}

			// Remembers whether the inbox or the friends screen was open when the match started.
			if(GuiSingleton<UiInbox>.HasInstance())
			{
				PWFModeManager.pInstance._MatchStartUiType = PWFModeManager.MatchStartUI.Inbox;
			}
			else
			{
				PWFModeManager.pInstance._MatchStartUiType = PWFModeManager.MatchStartUI.PlayWithFriends;
			}

			PWFModeManager.pInstance.OnAcceptingAsyncChallenge(response);
			// Every menu layer is hidden before the match, and the pending-challenge badge drops
			// by one for the accepted challenge.
			Hide();
			if(GuiSingleton<UiPlayWithFriends>.HasInstance())
			{
				GuiSingleton<UiPlayWithFriends>.Instance.Hide();
			}
			if(GuiSingleton<UiInbox>.HasInstance())
			{
				GuiSingleton<UiInbox>.Instance.Hide();
			}
			UiMainMenu.HideMainMenu();
			GuiSingleton<UiTopBar>.Instance.Hide();
			GuiSingleton<UiBottomBar>.Instance.Hide();
			GuiSingleton<UiCommonBackground>.Instance.Hide();
			GuiSingleton<UiBottomBar>.Instance.pChallengesCount--;
		}
		else
		{
			// Not enough soft currency for the bet, so the shop opens on the soft-currency page.
			Hide();
			UiShop.LoadStoreWithType(CurrencyType.SoftCurrency);
		}
	}

	/// <summary>
	/// Starts the accept tutorial once the reply tutorial is done, and OnTutorialFinished then
	/// accepts the challenge. If that tutorial is not due and the flag is 0, the flag is moved on
	/// to 1 and saved.
	/// </summary>
	void CheckForTutorial()
	{
		if (Singleton<TutorialManager>.Instance.IsTutorialComplete(Tutorials.TutorialReplyHostChallenge)
		    && !Singleton<TutorialManager>.Instance.IsTutorialComplete(Tutorials.TutorialAcceptHostChallenge))
		{
			Tutorial tutorial = Singleton<TutorialManager>.Instance.GetTutorial(Tutorials.TutorialAcceptHostChallenge);

			if (tutorial != null && tutorial.target == null)
			{
				// The accept button is found by child name, so the reply group must keep a child
				// named Button-AcceptGroup with a BoxCollider.
				tutorial.target = _ReplyGroup.transform.Find("Button-AcceptGroup").GetComponent<BoxCollider>() as BoxCollider;
			}

			Singleton<TutorialManager>.Instance.StartTutorial(Tutorials.TutorialAcceptHostChallenge);
			Singleton<TutorialManager>.Instance.OnTutorialFinsihed += OnTutorialFinished;
		}
		else if (UserData.GetInt(UserData.Keys.PlayedFTUEHostChallenge, -1) == 0)
		{
			UserData.AddData(UserData.Keys.PlayedFTUEHostChallenge, 1);
			UserData.Save();
		}
	}

	/// <summary>
	/// Ignores other tutorials. It unsubscribes first so a later finish does not accept again, then
	/// sets the flag to 0 before OnClickAccept, which makes matchStarting true whatever the soft
	/// currency.
	/// </summary>
	private void OnTutorialFinished(Tutorial inTutorial)
	{
		if (inTutorial.name == Tutorials.TutorialAcceptHostChallenge)
		{
			Singleton<TutorialManager>.Instance.OnTutorialFinsihed -= OnTutorialFinished;

			UserData.AddData(UserData.Keys.PlayedFTUEHostChallenge, 0);
			UserData.Save();

			OnClickAccept();
		}
	}

	void OnChallengeSent(WebServiceEvent inEvent, string inData, object inUserData)
	{
		CGDebug.Log("OnChallengeSent : "+inEvent+" : "+inData, CGDebug.Mask.None, CGDebug.Priority.Low);
	}

	/// <summary>
	/// Host challenges are answered locally, so OnDeleteChallenge is called directly with COMPLETE
	/// to close the panel and fire the close callback without a server round trip. Player
	/// challenges are deleted on the server, and a Rejected copy is sent back to the challenger
	/// with the roles swapped, as for an acceptance.
	/// </summary>
	public void OnClickReject()
	{
		CGChallengeData response = mChallengeData.Clone();
		response.State = CGChallengeData.ChallengeState.Rejected;
		if(mChallengeData.ChallengeOwnerUUID == HostSystem.GetHostUserID())
		{
			HostChallengeSystem.UpdateHostChallengeRespone(response);
			OnDeleteChallenge(WebServiceEvent.COMPLETE, string.Empty, null);
		}
		else
		{
			DeleteChallenge();
			response.ExpiryTime = 43200;
			response.Receivers = new string[] { response.Challenger };
			response.Challenger = UserData.GetPlayerID();
			WSChallengeSystem.SendChallenge(OnChallengeSent, response.ToJson());
		}
	}

	/// <summary>
	/// The loading cursor stays up until OnDeleteChallenge receives the server reply.
	/// </summary>
	public void DeleteChallenge()
	{
		UiLoadingCursor.Show();
		WSChallengeSystem.DeleteChallenge(OnDeleteChallenge, mChallengeData.ChallengeID);
	}

	void OnDeleteChallenge(WebServiceEvent inEvent, string inData, object inUserData)
	{
		UiLoadingCursor.Show(false);
		CGDebug.Log("OnDeleteChallenge : "+inEvent+" : "+inData, CGDebug.Mask.None, CGDebug.Priority.Low);
		// On success the panel hides and the close callback runs; on failure the panel stays open
		// and an error popup appears.
		if(inEvent == WebServiceEvent.COMPLETE)
		{
			if(this.gameObject != null)
			{
				Hide();
			}

			if(OnCloseCallback != null)
				OnCloseCallback();
		}
		else
		{
			UiLoadingCursor.Show(false);
			Singleton<GuiManager>.Instance.popupPanel.ShowPanel(Localization.Get("challenge_delete_failed"));
		}
	}

	/// <summary>
	/// Deletes the current challenge and opens a new offline challenge against the same other
	/// player; the object is deactivated at once, before the deletion reply arrives.
	/// </summary>
	public void OnChallengeAgain()
	{
		DeleteChallenge();
		UiPlayWithFriends.ChallengeOfflineAgain(mChallengeData.Challenger == UserData.GetPlayerID() ? mChallengeData.Receivers[0] : mChallengeData.Challenger);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Deletes the old challenge only after the re-challenge was sent successfully; otherwise it
	/// shows a send error.
	/// </summary>
	void OnReChallengeSent(WebServiceEvent inEvent, string inData, object inUserData)
	{
		CGDebug.Log("OnReChallengeSent : "+inEvent+" : "+inData, CGDebug.Mask.None, CGDebug.Priority.Low);
		UiLoadingCursor.Show(false);
		if(inEvent == WebServiceEvent.COMPLETE)
		{
			DeleteChallenge();
		}
		else
		{
			Singleton<GuiManager>.Instance.popupPanel.ShowPanel(Localization.Get("challenge_send_failed"));
		}
	}
}
