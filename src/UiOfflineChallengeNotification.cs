using SelneRa;
using SelneRa.UI;

/// <summary>
/// Banner for new or finished offline challenges; _ChallengeID holds the other player's id when
/// there is only one. Tapping opens the challenges list.
/// </summary>
public class UiOfflineChallengeNotification : NotificationsBase
{
	public UIProfilePicture2D _ProfilePic;
	public UILabel _Text;

	public void Init(Notification inNotification)
	{
		_Notification = inNotification;
		if (_Text != null)
		{
			_Text.text = inNotification._ChallengeText;
		}
		if (_ProfilePic != null)
		{
			_ProfilePic.gameObject.SetActive(!string.IsNullOrEmpty(inNotification._ChallengeID));
			if (!string.IsNullOrEmpty(inNotification._ChallengeID))
			{
				_ProfilePic.UserID = inNotification._ChallengeID;
			}
		}
	}

	public void OnClickNotification()
	{
		CloseNotification();
		UiPlayWithFriends.ShowUI(UiPlayWithFriends.InboxTab);
	}
}
