/// <summary>
/// One notice in UserNotifyManager's start-up queue; the queue calls its notices through UserNotify.
/// </summary>
public interface IUserNotify
{
}
