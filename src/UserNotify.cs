/*
 * Base notification with permissive defaults: always ready and showable, never done, and Load and
 * Show do nothing. Logging goes through the UserNotify debug mask at low priority.
 */
using UnityEngine;
using SelneRa;

public class UserNotify : MonoBehaviour, IUserNotify
{
	public virtual bool IsReady()
	{
		return true;
	}

	public virtual void Load()
	{
	}
	public virtual void Show()
	{
	}

	public virtual bool pShownOnLaunch
	{
		get;
		set;
	}
	
	public virtual bool CanShow()
	{
		return true;
	}
	
	public virtual bool IsDone()
	{
		return false;
	}

	public virtual bool CanLog()
	{
		return SelneRa.CGDebug.CanLog(SelneRa.CGDebug.Mask.UserNotify);
	}
	
	public virtual void Log(string msg)
	{
		SelneRa.CGDebug.Log("UserNotify::" + msg, SelneRa.CGDebug.Mask.UserNotify, SelneRa.CGDebug.Priority.Low);
	}
}
