/*
 * Builds the challenge list each time the panel is enabled. It requests the player's challenges,
 * filters and sorts them, adds the host challenge if one is waiting, then appends the challenges
 * the player sent that are still unanswered. Each row is a ChallengesData handed to
 * UiChallengesMenu, and the number of waiting incoming challenges goes to the bottom bar badge and
 * the notification widget.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;

/// <summary>
/// One list row: _Challenged holds an incoming or finished challenge, _BeingChallenged holds a sent
/// one still awaiting a reply, and both null marks the spacer row between the two groups.
/// </summary>
[System.Serializable]
public class ChallengesData
{
	public CGChallengeData _Challenged;
	public CGChallengeData _BeingChallenged;
}

public class UiChallenges : MonoBehaviour
{
	public UiChallengesMenu _ChallengesMenu;
	public GameObject _NoChallenges;
	public CGWidget _ChallengeNotification;
	public UIGrid _Grid;

	/// <summary>
	/// Challenges kept from the last fetch; AddAwaitingResponses searches this list, so it must be
	/// filled before that call.
	/// </summary>
	List<CGChallengeData> mChallenges = new List<CGChallengeData>();

	void Awake()
	{
	}

	void OnGetChallenges(WebServiceEvent inEvent, string inData, object inUserData)
	{
		if(inEvent == WebServiceEvent.PROGRESS)
		{
			return;
		}

		if (inEvent == WebServiceEvent.COMPLETE)
		{
			List<ChallengesData> list = new List<ChallengesData>();
			int count = 0;
			CGChallengeData[] challenges = inData.FromJson<CGChallengeData[]>();
			if(challenges != null)
			{
				mChallenges.Clear();
				foreach(CGChallengeData challenge in challenges)
				{
					// Skip any blocked users challenges
					if(FriendManager.IsBlocked(challenge.Challenger))
					{
						CGDebug.Log("User "+ challenge.Challenger +" is blocked. skipping challenge", CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
						continue;
					}

					// An accepted challenge whose expiry plus the buffer (5 minutes by default)
					// has passed becomes a completed one with the opponent's score set to 0; one
					// still in time is left out of the list.
					if(challenge.State == CGChallengeData.ChallengeState.Accepted)
					{
						if(challenge.ChallengeExpiryTime.AddMinutes(GameDataConfig.GetInt("ChallengeExpiryBuffer", 5)) < ServerTime.pCurrentTime)
						{
							CGDebug.Log("Challenge was Accepted, But time to complete challenge expired, declaring as winner.", CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
							challenge.State = CGChallengeData.ChallengeState.Completed;
							challenge.OpponentScore = 0;
						}
						else
						{
							CGDebug.Log("Challenge Accepted, Still has time to complete : "+(challenge.ChallengeCompletionTime - ServerTime.pCurrentTime).TotalSeconds, CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
							continue;
						}
					}
					else if(challenge.HasExpired())
					{
						CGDebug.Log("Challenge Expired. Moving to next item", CGDebug.Mask.None, CGDebug.Priority.Low);
					}

					// Only Waiting challenges count toward the badge.
					if(challenge.State == CGChallengeData.ChallengeState.Waiting)
					{
						count++;
					}

					ChallengesData newData = new ChallengesData();
					newData._Challenged = challenge;
					list.Add(newData);
					mChallenges.Add(challenge);
				}


			}

			CGChallengeData hostChallenge = HostChallengeSystem.GetHostChallenge();
			if(hostChallenge != null && hostChallenge.State == CGChallengeData.ChallengeState.Waiting
			   && !hostChallenge.HasExpired())
			{
				count++;
				ChallengesData newData = new ChallengesData();
				newData._Challenged = hostChallenge;
				list.Add(newData);
				mChallenges.Add(hostChallenge);
			}

			if(GuiSingleton<UiBottomBar>.Instance != null)
			{
				GuiSingleton<UiBottomBar>.Instance.pChallengesCount = count;
			}

			if(_ChallengeNotification != null)
			{
				_ChallengeNotification.gameObject.SetActive(count > 0);
				_ChallengeNotification.SetText(count.ToString());
			}

			if(list.Count > 0)
			{
				// Sorts by expiry time, latest first.
				list.Sort(delegate(ChallengesData C1, ChallengesData C2) { return C2._Challenged.ChallengeExpiryTime.CompareTo(C1._Challenged.ChallengeExpiryTime);  });
			}

			// Sent challenges come after a spacer row, below the sorted incoming ones.
			List<ChallengesData> awaitingList = AddAwaitingResponses();
			if(awaitingList.Count > 0)
			{
				ChallengesData emptySpace = new ChallengesData();
				emptySpace._BeingChallenged = null;
				emptySpace._Challenged = null;
				list.Add(emptySpace);
				list.AddRange(awaitingList);
			}

			_ChallengesMenu.PopulateItems(list);
			// This count includes the spacer and sent rows, so the empty placeholder hides
			// whenever either group has entries.
			UpdateChallengesCount(list.Count);

			UiLoadingCursor.Show(false);
		}
		else
		{
			UiLoadingCursor.Show(false);
		}
	}

	/// <summary>
	/// Returns a row for each saved sent challenge with no reply yet. A sent challenge counts as
	/// answered when the fetched list holds the same ID in a state other than Waiting. Such entries
	/// are removed from the saved list, with i stepped back so the next entry is not skipped, and
	/// the list is saved only if something was removed.
	/// </summary>
	List<ChallengesData> AddAwaitingResponses()
	{
		List<ChallengesData> awaitingList = new List<ChallengesData>();

		List<CGChallengeData> sentChallenges = PWFModeManager.GetSavedChallenges();
		if(sentChallenges != null)
		{
			bool removedChallenges = false;

			CGDebug.Log("Awaiting responses from "+sentChallenges.Count, CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
			for (int i = 0; i < sentChallenges.Count; i++) 
			{
				CGChallengeData item = mChallenges.Find(e => e.ChallengeID == sentChallenges[i].ChallengeID 
			    	                                      		&& e.State != CGChallengeData.ChallengeState.Waiting);
				if(item != null)
				{
					CGDebug.Log("Received response, skipping this item", CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
					sentChallenges.RemoveAt(i);
					i--;
					removedChallenges = true;
					continue;
				}

				ChallengesData newData = new ChallengesData();
				newData._BeingChallenged = sentChallenges[i];
				awaitingList.Add(newData);
			}

			if(removedChallenges)
			{
				PWFModeManager.SaveToSentChallenges(sentChallenges);
			}
		}

		return awaitingList;
	}

	/// <summary>
	/// Drops the item's challenge from the fetched list and repositions the grid.
	/// </summary>
	void OnChallengeStatusUpdated(UiChallengeItem item)
	{
		mChallenges.Remove(item.pChallengeData);
		_Grid.DelayedReposition();
		Invoke("UpdateChallengesCount", 0.25f);
	}

	/// <summary>
	/// Every enable clears the menu and fetches again; the cursor stays up until OnGetChallenges
	/// gets a final event, since PROGRESS events are ignored.
	/// </summary>
	void OnEnable()
	{
		_ChallengesMenu.ClearMenu();
		UiLoadingCursor.Show();
		_Grid.DelayedReposition();
		Singleton<HostSystem>.Instance.InitiateHostChallenge();
		WSChallengeSystem.GetChallenges(OnGetChallenges);
	}

	public void OnClickSendChallenges()
	{
		GuiSingleton<UiPlayWithFriends>.Instance._WorldChallengesBtn.Set(true);
	}

	public void UpdateChallengesCount(int count)
	{
		_NoChallenges.SetActive(count == 0);
	}

	public void OnClickAddFriends()
	{
		UiAddFriends.ShowUi();
	}

	public void FriendStatusChanged()
	{
	}
}
