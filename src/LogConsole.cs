using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Keeps the app's log on the device: counts the exceptions logged and, once CreateLogFile is
/// called, writes the log entries that the _LogglyShow* switches let through to a file under
/// Application.persistentDataPath. Log entries come in through HandleLog, Unity's log callback.
/// </summary>
public class LogConsole : MonoBehaviour
{
	public bool _LogglyShowLog = false;
	public bool _LogglyShowWarning = false;
	public bool _LogglyShowError = false;
	public bool _LogglyShowException = true;
	public bool _LogglyShowStackTrace = true;

	private static LogConsole mInstance = null;
	private static int mNumExceptions = 0;
	private StreamWriter mLogFile = null;

	public static LogConsole pInstance
	{
		get
		{
			return mInstance;
		}
	}

	public static int pNumExceptions
	{
		get
		{
			return mNumExceptions;
		}
	}

	private void Awake()
	{
		if (mInstance == null)
		{
			mInstance = this;
			DontDestroyOnLoad(gameObject);
			Application.logMessageReceived += HandleLog;
		}
		else
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Starts a new device log file named by the current time; does nothing when one is open.
	/// </summary>
	public void CreateLogFile()
	{
		if (mLogFile != null)
		{
			return;
		}
		try
		{
			string folder = Path.Combine(Application.persistentDataPath, "Logs");
			Directory.CreateDirectory(folder);
			string path = Path.Combine(folder, "DeviceLog_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss") + ".txt");
			mLogFile = new StreamWriter(path, false);
			mLogFile.AutoFlush = true;
			mLogFile.WriteLine("Device log of " + SystemInfo.deviceModel + ", started " + DateTime.UtcNow.ToString("u"));
		}
		catch (Exception e)
		{
			mLogFile = null;
			Debug.LogWarning("LogConsole : could not create the log file : " + e.Message);
		}
	}

	public void HandleLog(string inLog, string inStackTrace, LogType inType)
	{
		if (inType == LogType.Exception)
		{
			mNumExceptions++;
		}
		if (mLogFile == null || !IsShown(inType))
		{
			return;
		}
		mLogFile.WriteLine("[" + DateTime.UtcNow.ToString("HH:mm:ss") + "] [" + inType + "] " + inLog);
		if (_LogglyShowStackTrace && !string.IsNullOrEmpty(inStackTrace) && inType != LogType.Log && inType != LogType.Warning)
		{
			mLogFile.WriteLine(inStackTrace);
		}
	}

	private bool IsShown(LogType inType)
	{
		switch (inType)
		{
		case LogType.Log:
			return _LogglyShowLog;
		case LogType.Warning:
			return _LogglyShowWarning;
		case LogType.Exception:
			return _LogglyShowException;
		default:
			return _LogglyShowError;
		}
	}

	private void OnDestroy()
	{
		if (mLogFile != null)
		{
			mLogFile.Dispose();
			mLogFile = null;
		}
		if (mInstance == this)
		{
			Application.logMessageReceived -= HandleLog;
			mInstance = null;
		}
	}
}
