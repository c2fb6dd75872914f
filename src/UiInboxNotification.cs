using SelneRa;

/// <summary>
/// Banner for news waiting in the inbox (a new app version); tapping opens the messages tab.
/// </summary>
public class UiInboxNotification : NotificationsBase
{
	public UILabel _Text;

	public void Init(Notification inNotification)
	{
		_Notification = inNotification;
		if (_Text != null)
		{
			_Text.text = inNotification._ChallengeText;
		}
	}

	public void OnClickNotification()
	{
		CloseNotification();
		UiInbox.ShowInbox(UiInbox.MessagesTab);
	}
}
