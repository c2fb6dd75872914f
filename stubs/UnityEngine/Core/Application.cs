// Stand-in for the Unity engine: Application, SystemInfo and the platform enums.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		Android = 11,
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		// Each entry of the log, as Debug writes it.
		public static event LogCallback logMessageReceived;

		internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
		{
			LogCallback callback = logMessageReceived;
			if (callback != null)
				callback(condition, stackTrace, type);
		}

		static string s_PersistentDataPath;
		internal static bool s_QuitRequested;

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		/// <summary>
		/// This is always Android, whatever the host; Unity reports the platform it actually runs
		/// on.
		/// </summary>
		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static SystemLanguage systemLanguage
		{
			get { return SystemLanguage.English; }
		}

		public static bool runInBackground { get; set; }

		public static int targetFrameRate { get; set; } = -1;

		public static string version
		{
			get { return "1.0"; }
		}

		public static string persistentDataPath
		{
			get
			{
				if (s_PersistentDataPath == null)
					s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent");
				return s_PersistentDataPath;
			}
			internal set
			{
				s_PersistentDataPath = value ?? Path.Combine(Path.GetTempPath(), "unity-persistent");
				Directory.CreateDirectory(s_PersistentDataPath);
			}
		}

		public static string streamingAssetsPath
		{
			get { return Assets.Root; }
		}

		/// <summary>
		/// This only logs the URL; Unity opens it.
		/// </summary>
		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
		}

		/// <summary>
		/// This only sets s_QuitRequested; Unity ends the player.
		/// </summary>
		public static void Quit()
		{
			s_QuitRequested = true;
		}
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				using (MD5 md5 = MD5.Create())
				{
					byte[] h = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Application.persistentDataPath));
					StringBuilder sb = new StringBuilder();
					foreach (byte b in h)
						sb.Append(b.ToString("x2"));
					return sb.ToString();
				}
			}
		}

		public static string deviceModel
		{
			get { return "PC"; }
		}
	}
}
