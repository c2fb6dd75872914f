using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace SelneRa
{
	/// <summary>
	/// Loads the game's data and assets by name and hands them to a callback on a later frame:
	/// "name.xml" gives the text of that data file in the resources folder, "bundle.unity3d" the
	/// AssetBundle, "bundle.unity3d/Asset" an asset of that bundle and any other name an asset read
	/// with Resources.Load. It keeps what it loaded until Unload, and moves between levels through the
	/// Transition holding object and the loading screen.
	/// </summary>
	public static class ResourceManager
	{
		public enum ResourceType
		{
			Object = 0,
			Text,
			AssetBundle,
			Texture
		}

		public const string BUNDLE_EXTENSION = ".unity3d";
		private const string CACHE_PREFS_KEY = "ResourceManager_Cache";
		private const string SHIPPED_ASSETS_FILE = "version_list";
		private static readonly string[] TEXT_EXTENSIONS = { ".xml", ".txt", ".json", ".csv", ".bytes", ".html" };
		private static readonly string[] TEXTURE_EXTENSIONS = { ".png", ".jpg", ".jpeg", ".tga" };

		private static bool mIsReady = false;
		private static string mCurrentLevel = null;
		private static UiLoadingScreen mLoadingScreen;
		private static ShippedAssets mShippedAssets;
		private static readonly Dictionary<string, Object> mAssets = new Dictionary<string, Object>();
		private static readonly Dictionary<string, AssetBundle> mBundles = new Dictionary<string, AssetBundle>(StringComparer.OrdinalIgnoreCase);
		private static readonly HashSet<string> mImmortals = new HashSet<string>();
		private static readonly List<string> mVariants = new List<string>();

		/// <summary>
		/// Versions of the assets on the CDN (version_list.xml), set by the prefetcher.
		/// </summary>
		public static ShippedAssets mAssetVersions;

		public static event Action OnReady;
		public static event Action<string> OnLoadLevelRequested;
		public static event Action<string> OnLevelLoadedEvent;

		public static bool pIsReady
		{
			get { return mIsReady; }
		}

		/// <summary>
		/// The level last loaded through LoadLevel, or the active scene before any.
		/// </summary>
		public static string pCurrentLevel
		{
			get
			{
				if (mCurrentLevel != null)
				{
					return mCurrentLevel;
				}
				string active = SceneManager.GetActiveScene().name;
				return active ?? string.Empty;
			}
		}

		/// <summary>
		/// The asset versions shipped with the build (Resources/version_list), or null.
		/// </summary>
		public static ShippedAssets pShippedAssets
		{
			get { return mShippedAssets; }
		}

		public static UiLoadingScreen pUiLoadingScreen
		{
			get
			{
				if (mLoadingScreen == null)
				{
					ShowLoadingScreen();
				}
				return mLoadingScreen;
			}
		}

		#region Init

		/// <summary>
		/// Reads the shipped asset list and becomes ready; the callback (and any OnReady listener) runs
		/// once, at once.
		/// </summary>
		public static void Init(Action inCallback)
		{
			if (inCallback != null)
			{
				OnReady += inCallback;
			}

			if (!mIsReady)
			{
				mShippedAssets = ReadShippedAssets();
				mIsReady = true;
			}

			Action ready = OnReady;
			OnReady = null;
			if (ready != null)
			{
				ready();
			}
		}

		private static ShippedAssets ReadShippedAssets()
		{
			TextAsset list = Resources.Load<TextAsset>(SHIPPED_ASSETS_FILE);
			if (list == null || string.IsNullOrEmpty(list.text))
			{
				return null;
			}

			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(ShippedAssets));
				using (StringReader reader = new StringReader(list.text))
				{
					return serializer.Deserialize(reader) as ShippedAssets;
				}
			}
			catch (Exception e)
			{
				Debug.LogError("ResourceManager: cannot read " + SHIPPED_ASSETS_FILE + " : " + e.Message);
				return null;
			}
		}

		#endregion

		#region Loading

		public static void Load(string inURL, ResourceEventHandler inCallback)
		{
			Load(inURL, inCallback, GetResourceType(inURL));
		}

		/// <summary>
		/// Loads inURL as inType and calls back on the next frame with COMPLETE and the object, or ERROR.
		/// inCache keeps the asset for later loads and IsAssetLoaded; inImmortal keeps it through
		/// UnloadUnusedAssets and Unload.
		/// </summary>
		public static void Load(string inURL, ResourceEventHandler inCallback, ResourceType inType, object inUserData = null, bool inCache = true, bool inImmortal = false)
		{
			if (inImmortal)
			{
				MarkImmortal(inURL);
			}
			UtBehaviour.RunCoroutine(DoLoad(inURL, inCallback, inType, inUserData, inCache));
		}

		private static IEnumerator DoLoad(string inURL, ResourceEventHandler inCallback, ResourceType inType, object inUserData, bool inCache)
		{
			yield return null;

			object result = null;
			try
			{
				result = LoadNow(inURL, inType, inCache);
			}
			catch (Exception e)
			{
				Debug.LogError("ResourceManager: failed to load " + inURL + " : " + e.Message);
				result = null;
			}

			if (result == null)
			{
				Debug.LogWarning("ResourceManager: " + inURL + " not found.");
			}
			Deliver(inCallback, result != null ? ResourceEvent.COMPLETE : ResourceEvent.ERROR, inURL, result, inUserData);
		}

		private static void Deliver(ResourceEventHandler inCallback, ResourceEvent inEvent, string inURL, object inObject, object inUserData)
		{
			if (inCallback != null)
			{
				inCallback(inEvent, inURL, inObject, inUserData);
			}
		}

		private static object LoadNow(string inURL, ResourceType inType, bool inCache)
		{
			if (string.IsNullOrEmpty(inURL))
			{
				return null;
			}

			switch (inType)
			{
				case ResourceType.Text:
					return LoadText(inURL);
				case ResourceType.AssetBundle:
					return GetBundle(inURL);
				default:
					return LoadAsset(inURL, inType == ResourceType.Texture ? typeof(Texture2D) : typeof(Object), inCache);
			}
		}

		/// <summary>
		/// A copy the prefetcher downloaded and recorded (AddToCache) wins over the shipped file.
		/// </summary>
		private static string LoadText(string inName)
		{
			if (ReadCacheRecords().ContainsKey(inName) && PlayerPrefs.HasKey(inName))
			{
				return PlayerPrefs.GetString(inName);
			}

			TextAsset asset = Resources.Load<TextAsset>(StripExtension(inName));
			return asset != null ? asset.text : null;
		}

		private static Object LoadAsset(string inURL, Type inType, bool inCache)
		{
			Object asset;
			if (mAssets.TryGetValue(inURL, out asset) && asset != null && inType.IsInstanceOfType(asset))
			{
				return asset;
			}

			string bundleName;
			string assetName;
			if (SplitBundlePath(inURL, out bundleName, out assetName))
			{
				AssetBundle bundle = GetBundle(bundleName);
				asset = bundle != null ? bundle.LoadAsset(assetName, inType) : null;
			}
			else
			{
				asset = Resources.Load(inURL, inType);
			}

			if (asset != null && inCache)
			{
				mAssets[inURL] = asset;
			}
			return asset;
		}

		private static AssetBundle GetBundle(string inBundleName)
		{
			AssetBundle bundle;
			if (mBundles.TryGetValue(inBundleName, out bundle) && bundle != null)
			{
				return bundle;
			}

			bundle = AssetBundle.LoadFromFile(GetBundleFilePath(ResolveVariantName(inBundleName)));
			if (bundle != null)
			{
				mBundles[inBundleName] = bundle;
			}
			return bundle;
		}

		private static string GetBundleFilePath(string inBundleName)
		{
			return Path.Combine(ResourcesRoot, inBundleName);
		}

		private static string ResourcesRoot
		{
			get { return Application.streamingAssetsPath; }
		}

		private static bool SplitBundlePath(string inURL, out string outBundle, out string outAsset)
		{
			int index = inURL.IndexOf(BUNDLE_EXTENSION + "/", StringComparison.OrdinalIgnoreCase);
			if (index < 0)
			{
				outBundle = null;
				outAsset = null;
				return false;
			}
			outBundle = inURL.Substring(0, index + BUNDLE_EXTENSION.Length);
			outAsset = inURL.Substring(index + BUNDLE_EXTENSION.Length + 1);
			return true;
		}

		private static string StripExtension(string inName)
		{
			string extension = Path.GetExtension(inName);
			if (string.IsNullOrEmpty(extension))
			{
				return inName;
			}
			return inName.Substring(0, inName.Length - extension.Length);
		}

		/// <summary>
		/// Loads inURL over WWW (http(s) or file://) and calls back when it is done: Text gives the
		/// string, Texture a Texture2D, AssetBundle the bundle.
		/// </summary>
		public static void LoadURL(string inURL, ResourceEventHandler inCallback, ResourceType inType, object inUserData = null, bool inCache = true)
		{
			UtBehaviour.RunCoroutine(DoLoadURL(inURL, inCallback, inType, inUserData, inCache));
		}

		private static IEnumerator DoLoadURL(string inURL, ResourceEventHandler inCallback, ResourceType inType, object inUserData, bool inCache)
		{
			Object cached;
			if (inCache && !string.IsNullOrEmpty(inURL) && mAssets.TryGetValue(inURL, out cached) && cached != null)
			{
				yield return null;
				Deliver(inCallback, ResourceEvent.COMPLETE, inURL, cached, inUserData);
				yield break;
			}

			if (string.IsNullOrEmpty(inURL))
			{
				yield return null;
				Deliver(inCallback, ResourceEvent.ERROR, inURL, null, inUserData);
				yield break;
			}

			WWW www = new WWW(inURL);
			yield return www;

			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.LogWarning("ResourceManager: " + inURL + " : " + www.error);
				Deliver(inCallback, ResourceEvent.ERROR, inURL, www.error, inUserData);
				yield break;
			}

			object result = null;
			switch (inType)
			{
				case ResourceType.Text:
					result = www.text;
					break;
				case ResourceType.Texture:
					// Images are not decoded here: the picture is a blank texture named by its URL.
					Texture2D texture = new Texture2D(2, 2);
					texture.name = inURL;
					if (inCache)
					{
						mAssets[inURL] = texture;
					}
					result = texture;
					break;
				case ResourceType.AssetBundle:
					AssetBundle bundle = www.assetBundle;
					if (bundle != null)
					{
						mBundles[inURL] = bundle;
					}
					result = bundle;
					break;
				default:
					result = www.bytes;
					break;
			}

			Deliver(inCallback, result != null ? ResourceEvent.COMPLETE : ResourceEvent.ERROR, inURL, result, inUserData);
		}

		public static Object LoadFromResources(string filename)
		{
			return Resources.Load(filename);
		}

		public static T LoadFromResources<T>(string filename) where T : Object
		{
			return Resources.Load<T>(filename);
		}

		/// <summary>
		/// Loads "bundle.unity3d/Asset" at once, from the bundle already loaded or read now.
		/// </summary>
		public static Object LoadAssetFromBundle(string inPath)
		{
			return LoadAsset(inPath, typeof(Object), true);
		}

		#endregion

		#region Cache

		public static bool IsAssetLoaded(string inURL)
		{
			if (string.IsNullOrEmpty(inURL))
			{
				return false;
			}

			Object asset;
			if (mAssets.TryGetValue(inURL, out asset) && asset != null)
			{
				return true;
			}

			AssetBundle bundle;
			return mBundles.TryGetValue(inURL, out bundle) && bundle != null;
		}

		/// <summary>
		/// Keeps inURL loaded through Unload and UnloadUnusedAssets.
		/// </summary>
		public static void MarkImmortal(string inURL)
		{
			if (!string.IsNullOrEmpty(inURL))
			{
				mImmortals.Add(inURL);
			}
		}

		/// <summary>
		/// Forgets inURL. A bundle name releases the bundle and its assets; an asset of a bundle also
		/// releases the bundle when inUnloadBundle is set and no other of its assets is kept.
		/// inUnloadAllLoadedObjects destroys the objects loaded from a released bundle.
		/// </summary>
		public static void Unload(string inURL, bool inUnloadAllLoadedObjects = false, bool inUnloadBundle = true)
		{
			if (string.IsNullOrEmpty(inURL) || mImmortals.Contains(inURL))
			{
				return;
			}

			if (mBundles.ContainsKey(inURL) || inURL.EndsWith(BUNDLE_EXTENSION, StringComparison.OrdinalIgnoreCase))
			{
				ReleaseBundle(inURL, inUnloadAllLoadedObjects);
				return;
			}

			mAssets.Remove(inURL);

			string bundleName;
			string assetName;
			if (inUnloadBundle && SplitBundlePath(inURL, out bundleName, out assetName) && !HasAssetsOf(bundleName))
			{
				ReleaseBundle(bundleName, inUnloadAllLoadedObjects);
			}
		}

		/// <summary>
		/// Drops a loaded bundle but keeps the assets already taken from it.
		/// </summary>
		public static void ReleaseBundleData(string inURL)
		{
			if (string.IsNullOrEmpty(inURL) || mImmortals.Contains(inURL))
			{
				return;
			}

			AssetBundle bundle;
			if (mBundles.TryGetValue(inURL, out bundle))
			{
				mBundles.Remove(inURL);
				if (bundle != null)
				{
					bundle.Unload(false);
				}
			}
		}

		private static void ReleaseBundle(string inBundleName, bool inUnloadAllLoadedObjects)
		{
			if (mImmortals.Contains(inBundleName))
			{
				return;
			}

			string prefix = inBundleName + "/";
			List<string> keys = new List<string>(mAssets.Keys);
			foreach (string key in keys)
			{
				if (key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && !mImmortals.Contains(key))
				{
					mAssets.Remove(key);
				}
			}

			AssetBundle bundle;
			if (mBundles.TryGetValue(inBundleName, out bundle))
			{
				mBundles.Remove(inBundleName);
				if (bundle != null)
				{
					bundle.Unload(inUnloadAllLoadedObjects);
				}
			}
		}

		private static bool HasAssetsOf(string inBundleName)
		{
			string prefix = inBundleName + "/";
			foreach (KeyValuePair<string, Object> pair in mAssets)
			{
				if (pair.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && pair.Value != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Lets the engine free unused assets and forgets entries whose objects are gone.
		/// </summary>
		public static void UnloadUnusedAssets()
		{
			Resources.UnloadUnusedAssets();

			List<string> dead = new List<string>();
			foreach (KeyValuePair<string, Object> pair in mAssets)
			{
				if (pair.Value == null)
				{
					dead.Add(pair.Key);
				}
			}
			foreach (KeyValuePair<string, AssetBundle> pair in mBundles)
			{
				if (pair.Value == null)
				{
					dead.Add(pair.Key);
				}
			}
			foreach (string key in dead)
			{
				mAssets.Remove(key);
				mBundles.Remove(key);
			}
		}

		#endregion

		#region Types and variants

		public static ResourceType GetResourceType(string inName)
		{
			if (string.IsNullOrEmpty(inName))
			{
				return ResourceType.Object;
			}
			if (inName.EndsWith(BUNDLE_EXTENSION, StringComparison.OrdinalIgnoreCase))
			{
				return ResourceType.AssetBundle;
			}
			if (inName.IndexOf(BUNDLE_EXTENSION + "/", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return ResourceType.Object;
			}

			string extension = Path.GetExtension(inName);
			foreach (string text in TEXT_EXTENSIONS)
			{
				if (string.Equals(extension, text, StringComparison.OrdinalIgnoreCase))
				{
					return ResourceType.Text;
				}
			}
			foreach (string texture in TEXTURE_EXTENSIONS)
			{
				if (string.Equals(extension, texture, StringComparison.OrdinalIgnoreCase))
				{
					return ResourceType.Texture;
				}
			}
			return ResourceType.Object;
		}

		public static bool IsTextAsset(string inName)
		{
			return GetResourceType(inName) == ResourceType.Text;
		}

		/// <summary>
		/// Adds a bundle variant ("hd", "sd"); bundles that ship a "name.unity3d.variant" copy load it.
		/// </summary>
		public static void AddVariant(string inVariant)
		{
			if (!string.IsNullOrEmpty(inVariant) && !mVariants.Contains(inVariant))
			{
				mVariants.Add(inVariant);
			}
		}

		public static string ResolveVariantName(string inBundleName)
		{
			if (string.IsNullOrEmpty(inBundleName))
			{
				return inBundleName;
			}

			foreach (string variant in mVariants)
			{
				string candidate = inBundleName + "." + variant;
				if (Directory.Exists(GetBundleFilePath(candidate)))
				{
					return candidate;
				}
			}
			return inBundleName;
		}

		#endregion

		#region Versions

		public static string GetVersionAssetHash(string inName)
		{
			return FindHash(mAssetVersions, inName);
		}

		/// <summary>
		/// True when the CDN lists a version of inName that is neither shipped nor already cached.
		/// </summary>
		public static bool IsUpdateAvailable(string inName, ResourceType inType)
		{
			string serverHash = GetVersionAssetHash(inName);
			if (string.IsNullOrEmpty(serverHash))
			{
				return false;
			}
			if (serverHash == FindHash(mShippedAssets, inName))
			{
				return false;
			}
			return true;
		}

		public static bool IsCached(string inName, ResourceType inType)
		{
			string cachedHash;
			if (!ReadCacheRecords().TryGetValue(inName, out cachedHash))
			{
				return false;
			}
			if (inType == ResourceType.Text && !PlayerPrefs.HasKey(inName))
			{
				return false;
			}
			string serverHash = GetVersionAssetHash(inName);
			return serverHash == null || serverHash == cachedHash;
		}

		public static bool IsAssetBundleCached(string inName)
		{
			return IsCached(inName, ResourceType.AssetBundle);
		}

		/// <summary>
		/// Records that version inHash of inName is stored on the device (kept in PlayerPrefs).
		/// </summary>
		public static void AddToCache(string inName, string inHash)
		{
			if (string.IsNullOrEmpty(inName))
			{
				return;
			}
			Dictionary<string, string> records = ReadCacheRecords();
			records[inName] = inHash ?? string.Empty;
			SaveCacheRecords(records);
		}

		private static string FindHash(ShippedAssets inList, string inName)
		{
			if (inList == null || inList.Assets == null)
			{
				return null;
			}
			foreach (Asset asset in inList.Assets)
			{
				if (asset != null && asset.Name == inName)
				{
					return asset.Hash;
				}
			}
			return null;
		}

		/// <summary>
		/// Name and version of each file the prefetcher stored, kept in PlayerPrefs one "name\thash" a line.
		/// </summary>
		private static Dictionary<string, string> ReadCacheRecords()
		{
			Dictionary<string, string> records = new Dictionary<string, string>();
			string text = PlayerPrefs.GetString(CACHE_PREFS_KEY, string.Empty);
			foreach (string line in text.Split('\n'))
			{
				int tab = line.IndexOf('\t');
				if (tab > 0)
				{
					records[line.Substring(0, tab)] = line.Substring(tab + 1);
				}
			}
			return records;
		}

		private static void SaveCacheRecords(Dictionary<string, string> inRecords)
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, string> pair in inRecords)
			{
				text.Append(pair.Key).Append('\t').Append(pair.Value).Append('\n');
			}
			PlayerPrefs.SetString(CACHE_PREFS_KEY, text.ToString());
			PlayerPrefs.Save();
		}

		#endregion

		#region Levels

		/// <summary>
		/// Queues inLevelName (Transition.pLevelToLoad), shows the loading screen and puts up the
		/// Transition holding object, which calls ProcessLoadLevel after its wait.
		/// </summary>
		public static void LoadLevel(string inLevelName)
		{
			if (string.IsNullOrEmpty(inLevelName))
			{
				return;
			}

			Transition.pLevelToLoad = inLevelName;
			ShowLoadingScreen();

			if (OnLoadLevelRequested != null)
			{
				OnLoadLevelRequested(inLevelName);
			}

			GameObject holder = new GameObject("Transition");
			holder.AddComponent<Transition>();
		}

		/// <summary>
		/// Loads the queued level through the engine. One frame after it is built (its objects have
		/// woken and started) it becomes pCurrentLevel, OnLevelLoadedEvent and LevelInit.OnLevelReady
		/// fire and the loading screen may finish.
		/// </summary>
		public static void ProcessLoadLevel()
		{
			string level = Transition.pLevelToLoad;
			if (string.IsNullOrEmpty(level))
			{
				return;
			}

			Transition.pLevelToLoad = string.Empty;
			SceneManager.LoadScene(level);
			UtBehaviour.RunCoroutine(WaitForLevel(level));
		}

		private static IEnumerator WaitForLevel(string inLevelName)
		{
			yield return null;

			if (SceneManager.GetActiveScene().name != inLevelName)
			{
				Debug.LogError("ResourceManager: level " + inLevelName + " was not loaded.");
				yield break;
			}

			// The level is ready once the managers it holds (its WaitLists) have their data.
			while (Array.Exists(Object.FindObjectsOfType<WaitList>(), w => !w.IsReady()))
			{
				yield return null;
			}

			mCurrentLevel = inLevelName;
			Debug.Log("Level loaded : " + inLevelName);

			if (OnLevelLoadedEvent != null)
			{
				OnLevelLoadedEvent(inLevelName);
			}

			LevelInit.LevelReady(inLevelName);

			if (mLoadingScreen != null)
			{
				mLoadingScreen.SetLevelReady();
			}
		}

		/// <summary>
		/// Shows the loading screen (kept across loads); it finishes once a level is ready and all its
		/// WaitLists report ready.
		/// </summary>
		public static void ShowLoadingScreen()
		{
			if (mLoadingScreen == null)
			{
				GameObject screen = new GameObject("UiLoadingScreen");
				Object.DontDestroyOnLoad(screen);
				mLoadingScreen = screen.AddComponent<UiLoadingScreen>();
			}
			mLoadingScreen.Show();
		}

		#endregion
	}
}
