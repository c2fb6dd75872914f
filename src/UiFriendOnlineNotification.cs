using SelneRa;
using SelneRa.UI;
using UnityEngine;

/// <summary>
/// Banner for friends who came online: one friend shows the picture and name, several the group
/// sprite and a count (the manager switches the two). Tapping opens the friends list.
/// </summary>
public class UiFriendOnlineNotification : NotificationsBase
{
	public UIProfilePicture2D _ProfilePic;
	public GameObject _MultipleFriendsSprite;
	public UILabel _Text;

	public void Init(Notification inNotification)
	{
		_Notification = inNotification;
		int count = (inNotification._Players != null) ? inNotification._Players.Count : 0;
		if (count == 1)
		{
			CGPlayerInfo friend = inNotification._Players[0];
			if (_ProfilePic != null)
			{
				_ProfilePic.UserID = friend._UUID;
			}
			SetText(string.Format(Localization.Get("friend_online"), friend.Name));
		}
		else
		{
			SetText(string.Format(Localization.Get("friends_online"), count));
		}
	}

	public void OnClickNotification()
	{
		CloseNotification();
		UiPlayWithFriends.ShowUI(UiPlayWithFriends.FriendsTab);
	}

	private void SetText(string inText)
	{
		if (_Text != null)
		{
			_Text.text = inText;
		}
	}
}
