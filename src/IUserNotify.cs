/// <summary>
/// One notice in UserNotifyManager's start-up queue: Load refreshes its data, CanShow says whether
/// it may show now, Show shows it and IsDone tells the queue to move on.
/// </summary>
public interface IUserNotify
{
	bool IsReady();
	void Load();
	void Show();
	bool pShownOnLaunch { get; set; }
	bool CanShow();
	bool IsDone();
	bool CanLog();
	void Log(string msg);
}
