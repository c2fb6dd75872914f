using SelneRa;

/// <summary>
/// Banner telling the player that achievement rewards wait to be claimed.
/// </summary>
public class UiAchievementsPendingNotification : NotificationsBase
{
	public CGWidget _Message;

	public void Init(Notification data)
	{
		_Notification = data;
		if (_Message != null)
		{
			_Message.SetText(string.IsNullOrEmpty(data._ChallengeText) ? Localization.Get("achievements_pending") : data._ChallengeText, true);
		}
	}
}
