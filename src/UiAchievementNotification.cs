using SelneRa;

/// <summary>
/// Banner shown when an achievement tier is reached: banner text, "count/count" and the icon.
/// </summary>
public class UiAchievementNotification : NotificationsBase
{
	public CGWidget _Title;
	public CGWidget _Count;
	public CGWidget _Icon;

	public void Init(Notification data)
	{
		_Notification = data;
		if (_Title != null)
		{
			_Title.SetText(data._ChallengeText, true);
		}
		if (_Count != null)
		{
			_Count.SetText(data._ChallengeID, true);
		}
		if (_Icon != null && !string.IsNullOrEmpty(data._TexturePath))
		{
			_Icon.SetTexture(data._TexturePath);
		}
	}
}
