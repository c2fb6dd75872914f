using SelneRa;
using SelneRa.UI;

/// <summary>
/// Banner for a live challenge from an online friend: Accept joins the friend's private room
/// (PWFModeManager), Decline only closes the banner.
/// </summary>
public class UiFriendChallengeNotification : NotificationsBase
{
	public UIProfilePicture2D _ProfilePic;
	public UILabel _Text;

	public void UpdateNotifyData(Notification inNotification)
	{
		_Notification = inNotification;
		CGPlayerInfo challenger = (inNotification._Players != null && inNotification._Players.Count > 0) ? inNotification._Players[0] : null;
		if (_ProfilePic != null && challenger != null)
		{
			_ProfilePic.UserID = challenger._UUID;
		}
		if (_Text != null)
		{
			_Text.text = string.Format(Localization.Get("challenge_text"), challenger != null ? challenger.Name : string.Empty);
		}
	}

	public void OnClickAccept()
	{
		CloseNotification();
		if (PWFModeManager.pInstance != null && _Notification != null && _Notification._RoomToJoin != null)
		{
			PWFModeManager.pInstance.JoinPrivateTournament(_Notification._RoomToJoin.Name, _Notification._Arena);
		}
	}

	public void OnClickDecline()
	{
		CloseNotification();
	}
}
