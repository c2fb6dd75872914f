using System;
using System.Collections.Generic;
using SelneRa;
using SelneRa.UI;

/// <summary>
/// Banner for a friend request: shows the first waiting requester, and Accept or Reject answers it
/// on the server. OnUpdateFriendRequest tells the manager which request was answered.
/// </summary>
public class UiFriendRequestNotification : NotificationsBase
{
	public UIProfilePicture2D _ProfilePic;
	public UILabel _Text;

	public event Action<CGPlayerInfo> OnUpdateFriendRequest;

	private CGPlayerInfo mRequester;

	public void Init(Notification inNotification)
	{
		_Notification = inNotification;
		mRequester = (inNotification._Players != null && inNotification._Players.Count > 0) ? inNotification._Players[0] : null;
		if (mRequester == null)
		{
			return;
		}
		if (_ProfilePic != null)
		{
			_ProfilePic.UserID = mRequester._UUID;
		}
		if (_Text != null)
		{
			_Text.text = string.Format(Localization.Get("friend_request_received"), mRequester.Name);
		}
	}

	public void OnClickAccept()
	{
		Answer(true);
	}

	public void OnClickReject()
	{
		Answer(false);
	}

	private void Answer(bool inAccept)
	{
		if (mRequester == null)
		{
			CloseNotification();
			return;
		}
		string codes = new List<string> { mRequester._BuddyCode }.ToJson();
		if (inAccept)
		{
			WSBuddySystem.AcceptBuddyRequests(OnAnswered, codes, mRequester);
		}
		else
		{
			WSBuddySystem.DeleteBuddyRequests(OnAnswered, codes, mRequester);
		}
		if (OnUpdateFriendRequest != null)
		{
			OnUpdateFriendRequest(mRequester);
		}
		CloseNotification();
	}

	private void OnAnswered(WebServiceEvent inEvent, string inData, object inUserData)
	{
		CGPlayerInfo requester = inUserData as CGPlayerInfo;
		bool accepted = inEvent == WebServiceEvent.COMPLETE && inData == "true";
		if (accepted && requester != null && !FriendManager.IsFriendByBuddyCode(requester._BuddyCode))
		{
			// The callback arrives after the banner is gone, so it reads only the user data.
			FriendManager.AddFriend(requester);
			if (FriendManager.OnFriendStatusChangedEvent != null)
			{
				FriendManager.OnFriendStatusChangedEvent();
			}
		}
	}
}
