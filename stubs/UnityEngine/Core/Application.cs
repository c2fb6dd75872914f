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
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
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

		public static bool isMobilePlatform
		{
			get { return true; }
		}

		public static bool isFocused
		{
			get { return true; }
		}

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static SystemLanguage systemLanguage
		{
			get { return SystemLanguage.English; }
		}

		public static NetworkReachability internetReachability
		{
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static bool runInBackground { get; set; }

		public static int targetFrameRate { get; set; } = -1;

		public static string version
		{
			get { return "1.0"; }
		}

		public static string identifier
		{
			get { return "com.game.app"; }
		}

		public static string productName
		{
			get { return "Game"; }
		}

		public static string companyName
		{
			get { return "Company"; }
		}

		public static string unityVersion
		{
			get { return "2017.4.0f1"; }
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

		public static string temporaryCachePath
		{
			get { return Path.Combine(persistentDataPath, "cache"); }
		}

		public static string dataPath
		{
			get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
		}

		public static string streamingAssetsPath
		{
			get { return Assets.Root; }
		}

		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
		}

		public static void Quit()
		{
			s_QuitRequested = true;
		}

		[Obsolete]
		public static int loadedLevel
		{
			get { return SceneManager.GetActiveScene().buildIndex; }
		}

		[Obsolete]
		public static string loadedLevelName
		{
			get { return SceneManager.GetActiveScene().name; }
		}

		[Obsolete]
		public static void LoadLevel(string name)
		{
			SceneManager.LoadScene(name);
		}

		[Obsolete]
		public static void LoadLevel(int index)
		{
			SceneManager.LoadScene(index);
		}

		[Obsolete]
		public static void LoadLevelAdditive(string name)
		{
			SceneManager.LoadScene(name, LoadSceneMode.Additive);
		}

		[Obsolete]
		public static AsyncOperation LoadLevelAsync(string name)
		{
			return SceneManager.LoadSceneAsync(name);
		}

		[Obsolete]
		public static AsyncOperation LoadLevelAsync(int index)
		{
			return SceneManager.LoadSceneAsync(index);
		}

		[Obsolete]
		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			return SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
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

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static string operatingSystem
		{
			get { return Environment.OSVersion.ToString(); }
		}

		public static int systemMemorySize
		{
			get { return 4096; }
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		public static string graphicsDeviceName
		{
			get { return "None"; }
		}
	}
}
