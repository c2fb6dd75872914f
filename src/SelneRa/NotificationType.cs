namespace SelneRa
{
	/// <summary>
	/// Kind of in-game banner a Notification shows (CGNotificationManager).
	/// </summary>
	public enum NotificationType
	{
		NOT_SET,
		ONLINE_FRIENDS,
		ONLINE_CHALLENGE,
		OFFLINE_CHALLENGES,
		FRIEND_REQUEST,
		VERSION_UPDATE,
		ACHIEVEMENT_COMPLETE_IN_UI,
		PENDING_ACHIVEMENTS_NOTIFICATION
	}
}
