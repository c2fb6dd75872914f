/*
 * Shows one challenge as a list row and drives its buttons. Init chooses a single display state in
 * a fixed priority (rejected, complete, expired, live with an ID, else awaiting response), sets
 * prize, avatar and flag, and starts one-second timers for the expiry countdown and for
 * re-enabling the nudge button. Reply and Result open the same result panel; deletion refunds the
 * stake where it applies; nudging stores a new nudge cooldown in the saved sent challenges. The
 * owning list hears about removals through OnChallengeItemDeleted and about changed data through
 * OnChallengeUpdated. Reset cancels the timers before the row is reused.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SelneRa.UI;
using SelneRa;
using static Data;

public class UiChallengeItem : MonoBehaviour
{
	public GameObject _ChallengeContainer;
	public UILabel _ChallengeText;
	public UILabel _ExpiryTimeText;
	public UILabel _PrizeText;
	public UILabel _RefundText;
	public UIProfilePicture2D _ProfilePic;
	public UITexture _CountryIcon;
	public UISprite _ResultsBG;
	public GameObject _WidgetDetails;
	public UILabel _AwaitingResponse;
	public UIButton _ReplyBtn;
	public UIButton _ResultBtn;
	public UIButton _NudgeBtn;
	public UILabel _NudgeText;
	public UIButton _OkayBtn;
	
	private CGChallengeData mChallengeData;
	
	/// <summary>
	/// Raised when this row should be removed, after a successful delete or from the result panel.
	/// </summary>
	public Action<UiChallengeItem> OnChallengeItemDeleted;
	/// <summary>
	/// Raised with the updated data after a nudge resets the cooldown.
	/// </summary>
	public Action<CGChallengeData> OnChallengeUpdated;
	
	public CGChallengeData pChallengeData {
		get {
			return mChallengeData;
		}
	}
	
	public void Init (CGChallengeData challengeData)
	{
		gameObject.SetActive (true);
		mChallengeData = challengeData;

		// Which user's avatar to show: the other party for live challenges, otherwise the first
		// receiver when expired or the challenger when not.
		var ownerUserId = string.Empty;
		// Visibility is reset first because rows are reused and a previous state may have hidden
		// these labels.
		_PrizeText.gameObject.SetActive (true);
		_RefundText.gameObject.SetActive (false);
		_ChallengeText.gameObject.SetActive (true);
		ShowAwaitingResponse (false);
		ContainerStatus (true);

		if (mChallengeData != null && mChallengeData.State == CGChallengeData.ChallengeState.Rejected) {
			_RefundText.gameObject.SetActive (true);
			_PrizeText.gameObject.SetActive (false);
			_ChallengeText.gameObject.SetActive (false);
			SetButtonStatus (false, false, false, true,false);
			// The refund text is built from the opponent name and the bet amount; only the Okay
			// button stays visible.
			_RefundText.text = string.Format (Localization.Get ("challenge_reject_text"), mChallengeData.OpponentName, mChallengeData.BetAmount);
			ownerUserId = mChallengeData.HasExpired() ? challengeData.Receivers[0] : challengeData.Challenger;

		} else if(mChallengeData != null && mChallengeData.IsComplete()) {

			SetButtonStatus(false, true, false, false,false);
			_ChallengeText.text = string.Format(Localization.Get("challenge_complete_text"), mChallengeData.OpponentName);
			ownerUserId = mChallengeData.HasExpired() ? challengeData.Receivers[0] : challengeData.Challenger;

		} else if(mChallengeData != null && mChallengeData.HasExpired()) {
			_RefundText.gameObject.SetActive (true);
			_PrizeText.gameObject.SetActive (false);
			_ChallengeText.gameObject.SetActive (false);
			SetButtonStatus (false, false, false, true,false);
			_RefundText.text = string.Format(Localization.Get("challenge_expired"));
			ownerUserId = challengeData.Receivers[0];
		} else if(mChallengeData != null && !string.IsNullOrEmpty(mChallengeData.ChallengeID)) {

			_ChallengeText.text = string.Format(Localization.Get("challenge_text"), mChallengeData.ChallengerName);
			// Shows the other side: if the player sent the challenge, the first receiver,
			// otherwise the challenger.
			ownerUserId = mChallengeData.Challenger == UserData.GetPlayerID() ? challengeData.Receivers[0] : challengeData.Challenger;
			// The owner is matched by player ID or by the device's unique ID. The owner gets the
			// countdown and nudge button, and the receiver gets Reply plus the countdown.
			if (mChallengeData.ChallengeOwnerUUID == UserData.GetPlayerID () || mChallengeData.ChallengeOwnerUUID == Utilities.GetUniqueID ()) {
				SetButtonStatus (false, false, true, false,true);
			} else {
				SetButtonStatus (true, false, true, false,false);
			}
		} else
		{
			ShowAwaitingResponse (true);
		}
		
		if(mChallengeData != null)
		{
			_PrizeText.text = string.Format(Localization.Get("challenge_bet"), mChallengeData.RewardAmount);
			if(!mChallengeData.IsComplete()) {
				// Both timers first fire after one second and repeat each second until cancelled
				// here, on expiry, or by Reset.
				InvokeRepeating("UpdateExpiryTime", 1f, 1f);
			} else if(_ExpiryTimeText != null) {
				_ExpiryTimeText.gameObject.SetActive(false);
			}

			if(!mChallengeData.IsComplete() && !mChallengeData.HasBuzzExpired()) {
				InvokeRepeating("UpdateBuzzTime", 1f, 1f);
			}
		}
		if (mChallengeData != null) {
			if (_ProfilePic != null) {
				// Host-sent challenges take their avatar from the challenger name and their flag
				// from the host country instead of a user profile.
				if (challengeData.ChallengeOwnerUUID == HostSystem.GetHostUserID ()) {
					_ProfilePic.SetTexture (HostSystem.GetHostIcon (challengeData.ChallengerName));
				} else {
					_ProfilePic.UserID = ownerUserId;
				}
			}
			
			if (_CountryIcon != null) {
				if (challengeData.ChallengeOwnerUUID == HostSystem.GetHostUserID ()) {
					_CountryIcon.mainTexture = UserData.GetCountryFlag (HostSystem.GetHostCountry ());
				} else {
					_CountryIcon.mainTexture = UserData.GetCountryFlag (mChallengeData.ChallengeOwnerCountry);
				}
				
			}
		}
		gameObject.SetActive (true);
		// Only a challenge from the host can start the reply tutorial.
		if (mChallengeData != null && mChallengeData.ChallengeOwnerUUID == HostSystem.GetHostUserID ())
			CheckForTutorial ();
	}
	
	private void CheckForTutorial ()
	{
		// Runs only after the friends highlight tutorial is complete and before the reply tutorial
		// has been done.
		if (Singleton<TutorialManager>.Instance.IsTutorialComplete ("TutorialHighlightvsFriends") && !Singleton<TutorialManager>.Instance.IsTutorialComplete ("TutorialReplyHostChallenge")) {
			Tutorial tutorial = Singleton<TutorialManager>.Instance.GetTutorial ("TutorialReplyHostChallenge");
			if (tutorial != null && tutorial.target == null) {
				// Points the tutorial at this row's Reply button unless a target is already set.
				tutorial.target = _ReplyBtn.GetComponent<BoxCollider> ();
			}
			Singleton<TutorialManager>.Instance.StartTutorial ("TutorialReplyHostChallenge", false, null, string.Empty, null);
			Singleton<TutorialManager>.Instance.OnTutorialFinsihed += OnTutorialFinished;
			Singleton<TutorialManager>.Instance.OnTutorialSkipped += OnTutorialSkipped;
		}
	}
	
	private void OnTutorialSkipped (Tutorial inTutorial)
	{
		if (!PlayerPrefs.HasKey ("FBPopupShownAfterHostChallenge")) {
			PlayerPrefs.SetInt ("FBPopupShownAfterHostChallenge", 1);
			PlayerPrefs.Save ();
		}
		Persistent.MarkTutorialComplete ("TutorialReplyHostChallenge");
	}
	
	private void OnTutorialFinished (Tutorial inTutorial)
	{
		// The finished event is shared by all tutorials, so only the reply tutorial is handled and
		// only then is the handler removed.
		if (inTutorial.name == "TutorialReplyHostChallenge") {
			if (!PlayerPrefs.HasKey ("FBPopupShownAfterHostChallenge")) {
				PlayerPrefs.SetInt ("FBPopupShownAfterHostChallenge", 1);
				PlayerPrefs.Save ();
			}
			// Unity's null check also catches a destroyed row, on which StartCoroutine cannot run.
			if (this != null) {
				StartCoroutine (StartNextTutorial ());
			}
			Singleton<TutorialManager>.Instance.OnTutorialFinsihed -= OnTutorialFinished;
		}
	}
	
	/// <summary>
	/// Opens the reply panel after waiting for two end-of-frame points.
	/// </summary>
	IEnumerator StartNextTutorial ()
	{
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		OnClickReply ();
	}
	/// <summary>
	/// The details widget and the awaiting label are shown one at a time.
	/// </summary>
	private void ShowAwaitingResponse(bool inStatus)
	{
		if (_WidgetDetails != null) {
			_WidgetDetails.SetActive (!inStatus);
		}
		if (_AwaitingResponse != null) {
			_AwaitingResponse.gameObject.SetActive (inStatus);
		}
	}
	
	private void ContainerStatus(bool inStatus)
	{
		if (_ChallengeContainer != null) {
			_ChallengeContainer.SetActive (inStatus);
		}
	}
	
	/// <summary>
	/// Expects mChallengeData to be set by Init; the cursor is hidden in OnDeleteChallenge.
	/// </summary>
	public void DeleteChallenge()
	{
		UiLoadingCursor.Show (true);
		WSChallengeSystem.DeleteChallenge(OnDeleteChallenge, mChallengeData.ChallengeID);
	}
	
	private void OnDeleteChallenge(WebServiceEvent inEvent, string inData, object inUserData)
	{
		UiLoadingCursor.Show (false);
		CGDebug.Log("OnDeleteChallenge : "+inEvent+" : "+inData , CGDebug.Mask.None, CGDebug.Priority.Low);
		if (inEvent == WebServiceEvent.COMPLETE) {
			// The stake comes back once, when a rejected challenge is deleted, or to the owner when
			// deleting an expired challenge.
			if (mChallengeData.State == CGChallengeData.ChallengeState.Rejected || (mChallengeData.HasExpired () && mChallengeData.ChallengeOwnerUUID == UserData.GetPlayerID ())) {
				PlayerIOManager.UserData.AddCurrency (CurrencyType.SoftCurrency, mChallengeData.BetAmount);
			}
			
			OnChallengeDelete ();
		} else {
			UiLoadingCursor.Show (false);
			Singleton<GuiManager>.Instance.popupPanel.ShowPanel (Localization.Get ("challenge_delete_failed"), false);
		}
	}
	
	public void OnClickReply()
	{
		// Reply and Result open the same panel; the flag is passed as the load's user data.
		LoadChallengeResult (true);
	}
	
	public void OnClickResult()
	{
		LoadChallengeResult(false);
	}
	
	public void OnClickShowProfile()
	{
		// Host challenges have no user profile to open.
		if (mChallengeData != null && mChallengeData.ChallengeOwnerUUID != HostSystem.GetHostUserID())
			UiProfile.ShowUi (_ProfilePic.UserID);
	}
	
	public void NudgeFriend() {
		// Needs at least one receiver; the whole challenge is sent as JSON.
		if (mChallengeData != null && mChallengeData.Receivers != null && mChallengeData.Receivers.Length > 0) {
			UiLoadingCursor.Show (true);
			
			WSChallengeSystem.BuzzFriend (OnNudgedFriend, mChallengeData.ToJson ());
		}
	}
	
	private void OnNudgedFriend(WebServiceEvent inEvent, string inData, object inUserData) {
		// Every event other than PROGRESS, completed or not, goes on to the update below.
		if (inEvent == WebServiceEvent.PROGRESS) {
			return;
		}
		List<CGChallengeData> challenges =  PWFModeManager.GetSavedChallenges ();
		if (challenges != null) {
			bool buzzReset = false;
			for (int i = 0; i < challenges.Count; i++) {
				if(challenges[i].ChallengeID == mChallengeData.ChallengeID) {
					_NudgeBtn.isEnabled = false;
					buzzReset = true;
					// Element 1 of BuzzResetTimer is the cooldown in minutes, for example 720
					// makes the nudge available again in 12 hours; with fewer than two elements
					// the fallback is 2880 minutes (48 hours).
					int[] buzztilevalue = GameDataConfig.GetIntArray("BuzzResetTimer", new int[]{});
					if(buzztilevalue != null && buzztilevalue.Length > 1)
					{
						challenges[i].BuzzExpireTime = ServerTime.pCurrentTime.AddMinutes(buzztilevalue[1]);
					}else
					{
						challenges[i].BuzzExpireTime = ServerTime.pCurrentTime.AddMinutes(2880);
					}
					// Copied into this row's data so HasBuzzExpired and UpdateBuzzTime see the new
					// cooldown.
					mChallengeData.BuzzExpireTime = challenges[i].BuzzExpireTime;
					break;
				}
			}
			
			// The saved list is written back and listeners notified only when this challenge was
			// found in it.
			if (buzzReset == true) {
				if(OnChallengeUpdated !=null)
					OnChallengeUpdated(mChallengeData);
				PWFModeManager.SaveToSentChallenges (challenges);
			}
		}
		
		UiLoadingCursor.Show (false);
	}	
	
	private void LoadChallengeResult(bool isReply)
	{
		ResourceManager.Load("playwithfriendsgroup.unity3d/Panel-ChallengeResult", OnChallengeResultUiLoaded, ResourceManager.ResourceType.Object, isReply, true, false);
	}
	
	private void OnChallengeResultUiLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
	{
		if (inEvent == ResourceEvent.COMPLETE)
		{
			UiChallengeResult result = Utilities.Instantiate<UiChallengeResult> (inObject, "UiChallengeResult", Singleton<GuiManager>.Instance._StatePanels);
			// Hands the panel this row's delete notifier so it can remove the row.
			result.InitUI(mChallengeData, OnChallengeDelete);
			
		} else if (inEvent == ResourceEvent.ERROR) {
			CGDebug.LogError ("OnChallengeResultUiLoaded::Failed to load : " + inURL, CGDebug.Mask.None, CGDebug.Priority.High);
		}
	}
	
	/// <summary>
	/// Re-enables the nudge button once the cooldown has passed while the challenge is still live,
	/// then stops its own timer.
	/// </summary>
	private void UpdateBuzzTime() {
		if(!mChallengeData.HasExpired()
		   && mChallengeData.HasBuzzExpired())
		{
			CancelInvoke ("UpdateBuzzTime");
			_NudgeBtn.isEnabled = true;
		}
	}
	private void UpdateExpiryTime()
	{
		if(mChallengeData != null)
		{
			if(mChallengeData.HasExpired())
			{
				_ExpiryTimeText.text = Localization.Get("challenge_expired");
				// On expiry both timers stop and the row switches to Okay only.
				CancelInvoke("UpdateExpiryTime");
				CancelInvoke("UpdateBuzzTime");
				SetButtonStatus(false, false, false, true,false);
				Debug.Log ("Challenge expired, Disabling the button.");
			} else {
				// Remaining time in whole seconds, with fractions cut off by the cast; for example
				// 90.7 s left formats 90.
				_ExpiryTimeText.text = string.Format(Localization.Get("expires_in"),  TimeUtilities.GetTimerStringShort((long)(mChallengeData.ChallengeExpiryTime - ServerTime.pCurrentTime).TotalSeconds));
			}
		}
	}
	
	public void OnChallengeDelete()
	{
		if (OnChallengeItemDeleted != null)
			OnChallengeItemDeleted (this);
	}
	
	void OnDestroy()
	{
		OnChallengeItemDeleted = null;
	}
	
	/// <summary>
	/// Prepares the row for reuse: hides the container, which Init shows again, and stops both
	/// timers so they do not stack with those Init starts.
	/// </summary>
	public void Reset() 
	{
		if(_ReplyBtn != null) {
			_ReplyBtn.isEnabled = true;
		}
		
		ContainerStatus (false);
		CancelInvoke ("UpdateBuzzTime");
		CancelInvoke("UpdateExpiryTime");
	}
	
	/// <summary>
	/// Argument order is reply, result, expiry, okay, waiting; the results background follows the
	/// Result button.
	/// </summary>
	private void SetButtonStatus(bool inReply, bool inResult, bool inExpiry, bool inOkay,bool inWaiting)
	{
		if (_ReplyBtn != null) {
			_ReplyBtn.gameObject.SetActive (inReply);
		}
		if (_ResultBtn != null) {
			_ResultBtn.gameObject.SetActive (inResult);
		}
		if (_ResultsBG != null) {
			_ResultsBG.gameObject.SetActive (inResult);
		}
		if (_ExpiryTimeText != null) {
			_ExpiryTimeText.gameObject.SetActive (inExpiry);
		}
		if (_OkayBtn != null) {
			_OkayBtn.gameObject.SetActive (inOkay);
		}
		if(_NudgeBtn != null)
		{
			// The nudge button's parent object is toggled, and while waiting the button is enabled
			// only once the cooldown has passed, which reads mChallengeData.
			_NudgeBtn.transform.parent.gameObject.SetActive(inWaiting);
			if(inWaiting) {	
				_NudgeBtn.isEnabled = mChallengeData.HasBuzzExpired();
			}
		}
		if (_NudgeText != null) {
			_NudgeText.gameObject.SetActive(inWaiting);
		}
	}
}
