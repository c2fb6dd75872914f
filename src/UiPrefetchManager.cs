using System.Collections.Generic;
using System.Linq;
using SelneRa;
using UnityEngine;

/// <summary>
/// A simple prefetching utility. It takes the prefetch xml name as input and downloads all the files from that XML list.
/// Only coded for the use case to download any updates to game's assets. Prefetch list xml should refelct necessary downloads only.
/// </summary>
public class UiPrefetchManager : BaseBehaviour
{
	/// <summary>
	/// Indicates the current state of the prefetch manager.
	/// </summary>
	public enum State
	{
		/// <summary>
		/// Each run goes load list, then download, then finish. Pause and Resume are only entered
		/// around level loads, and only during the secondary run.
		/// </summary>
		None = 0,
		Initializing,
		Initialized,
		Waiting,
		LoadingXML,
		LoadingSecondaryXML,
		Prefetching,
		PrefetchingSecondary,
		Done,
		DoneSecondary,
		Pause,
		Resume,
	}

	/// <summary>
	/// Callback listener for state change.
	/// </summary>
	private static event System.Action<State> OnStateChanged = null;

	/// <summary>
	/// Holds the current state.
	/// </summary>
	private State mState = State.None;
	/// <summary>
	/// The setter writes this on every change, so Pause can read which state it interrupted.
	/// </summary>
	private State mPreviousState = State.None;

	/// <summary>
	/// State that was active before prefetching was paused.
	/// </summary>
	private State mStateBeforePause = State.None;

	/// <summary>
	/// Will be set to true once the prefetching is done.
	/// </summary>
	private bool mPrimaryDone = false;

	/// <summary>
	/// Will be set to true once secondary prefetching is done.
	/// </summary>
	private bool mSecondaryDone = false;

	/// <summary>
	/// Indicates if internet connection listener is added.
	/// </summary>
	private bool mIsConnectionListenerAdded = false;

	/// <summary>
	///	Instance of the prefetch manager.
	/// </summary>
	private static UiPrefetchManager mInstance = null;

	/// <summary>
	/// Holds the prefetch list.
	/// </summary>
	private volatile PrefetchList mPrefetchList = null;

	// Keep count of the number of files from the XML for the UI.
	private int mTotalCount = 0;
	/// <summary>
	/// Never reset. After both runs, GetStatus counts primary and secondary files together.
	/// </summary>
	private int mCompletedCount = 0;

	// Max wait time for version list, in seconds. In case if we do not hear back from CDN for version list.
	public string _PrefetchXML = "prefetch_list.xml";
	public string _SecondaryPrefetchXML = "prefetch_list_secondary.xml";
	public int _NumOfThreads = 5;
	/// <summary>
	/// Seconds that Update lets Initializing last before moving on to Initialized without a version
	/// list. At 30 fps the default 5.0 is about 150 frames.
	/// </summary>
	public float _WaitTime = 5.0f;
	private float mElapsedTime = 0.0f;

	public static UiPrefetchManager pInstance
	{
		get
		{
			return mInstance;
		}
	}

	public static bool pPrimaryDone
	{
		get
		{
			// Reports true when there is no instance, so callers waiting on it never block.
			return (mInstance != null) ? mInstance.mPrimaryDone : true;
		}
	}

	public static bool pSecondaryDone
	{
		get
		{
			return (mInstance != null) ? mInstance.mSecondaryDone : true;
		}
	}

	/// <summary>
	/// Used to set the current state.
	/// </summary>
	public State pState
	{
		get
		{
			return mState;
		}

		private set
		{
			if (mState != value)
			{
				mPreviousState = mState;
				mState = value;

				if (mState == State.Done)
				{
					CGDebug.Log("Done primary preftching", CGDebug.Mask.Prefetching, CGDebug.Priority.Low);
					// Finishing stops coroutines and puts runInBackground back to the configured
					// value, which StartPrefetching forced on. pRunInBackground is false until
					// ProductConfig has loaded.
					StopAllCoroutines();
					Application.runInBackground = ProductConfig.pRunInBackground;
					mPrimaryDone = true;
				}
				else if (mState == State.DoneSecondary)
				{
					CGDebug.Log("Done secondary preftching", CGDebug.Mask.Prefetching, CGDebug.Priority.Low);
					StopAllCoroutines();
					Application.runInBackground = ProductConfig.pRunInBackground;
					// The level events stay subscribed after the primary Done because only the
					// secondary run pauses. They are released only here.
					SelneRa.ResourceManager.OnLoadLevelRequested -= OnLevelLoading;
					SelneRa.ResourceManager.OnLevelLoadedEvent -= OnLevelLoadedEvent;
					mSecondaryDone = true;
				}
				else if (mState == State.LoadingXML)
				{
					CGDebug.Log("Loading primary xml", CGDebug.Mask.Prefetching, CGDebug.Priority.Low);
					// OnPrefetchListLoaded handles the reply. It tells primary from secondary by
					// pState still being LoadingXML.
					ResourceManager.LoadURL(PlatformUtilities.GetPlatformAssetPath(_PrefetchXML), OnPrefetchListLoaded, ResourceManager.ResourceType.Text, null);
				}
				else if (mState == State.LoadingSecondaryXML)
				{
					CGDebug.Log("Loading secondary xml", CGDebug.Mask.Prefetching, CGDebug.Priority.Low);
					if (string.IsNullOrEmpty(_SecondaryPrefetchXML))
					{
						// This nested assignment finishes before the listener call at the end of
						// this setter, which reads mState. Listeners are therefore told
						// DoneSecondary by both calls and never see LoadingSecondaryXML.
						pState = State.DoneSecondary;
					}
					else
					{
						ResourceManager.LoadURL(PlatformUtilities.GetPlatformAssetPath(_SecondaryPrefetchXML), OnPrefetchListLoaded, ResourceManager.ResourceType.Text, null);
					}
				}
				else if (mState == State.Prefetching)
				{
					CGDebug.Log("Preftching primary", CGDebug.Mask.Prefetching, CGDebug.Priority.Low);
				}
				else if (mState == State.PrefetchingSecondary)
				{
					CGDebug.Log("Preftching secondary", CGDebug.Mask.Prefetching, CGDebug.Priority.Low);
				}
				else if (mState == State.Pause)
				{
					CGDebug.Log("Preftching Paused", CGDebug.Mask.Prefetching, CGDebug.Priority.Low);
					// mPreviousState still holds the state that Pause replaced.
					mStateBeforePause = mPreviousState;
				}
				else if (mState == State.Resume)
				{
					CGDebug.Log("Preftching Resumed", CGDebug.Mask.Prefetching, CGDebug.Priority.Low);
					if (mStateBeforePause == State.LoadingSecondaryXML || mPrefetchList.Bundles.Count > 0)
					{
						// Assigns the field, not the property, so the restored state's entry
						// actions (such as loading a list) do not run again. Listeners are then
						// told the restored state.
						mState = mStateBeforePause;
					}
					else
					{
						pState = State.DoneSecondary;
					}
				}
				else if (mState == State.Initializing)
				{
					// Resets only on an actual change. Calling Init while already Initializing
					// keeps the running timer.
					mElapsedTime = 0.0f;
				}
				// Listeners run after the entry actions above, so they see their effects.
				if (OnStateChanged != null)
				{
					OnStateChanged.Invoke(mState);
				}
			}
		}
	}

	private void Awake()
	{
		if (mInstance == null)
		{
			mInstance = this;
			SelneRa.ResourceManager.OnLoadLevelRequested += OnLevelLoading;
			SelneRa.ResourceManager.OnLevelLoadedEvent += OnLevelLoadedEvent;
		}
		else
		{
			// A second instance removes its whole GameObject and never subscribes to level events.
			Destroy(gameObject);
		}
	}

	private void OnLevelLoading(string levelName)
	{
		// Only the secondary run yields to level loads. Primary downloads continue.
		if (pState == State.LoadingSecondaryXML || pState == State.PrefetchingSecondary)
		{
			pState = State.Pause;
		}
	}

	private void OnLevelLoadedEvent(string levelName)
	{
		if (pState == State.Pause)
		{
			pState = State.Resume;
		}
	}

	private static void OnInternetStatusChanged(SelneRa.ConnectivityMonitor.Status newStatus)
	{
		if (newStatus == SelneRa.ConnectivityMonitor.Status.Online && (mInstance.pState < State.LoadingXML || mInstance.pState == State.Done || mInstance.pState == State.DoneSecondary))
		{
			CGDebug.Log("Internet state changed to connected.");
			// A reconnect outside a running list load or download re-runs Init, which fetches the version list again.
			Init();
		}
	}

	// Use this for initialization
	void Start ()
	{	
	}

	// Update is called once per frame
	void Update()
	{
		if (pState == State.Initializing)
		{
			mElapsedTime += Time.deltaTime;
			if (mElapsedTime >= _WaitTime)
			{
				CGDebug.Log("Waiting too long for Initialization, skipping now", CGDebug.Mask.Prefetching, CGDebug.Priority.Low);
				pState = State.Initialized;
			}
		}
	}

	/// <summary>
	/// Used to check if we need to start the prefetch or not.
	/// </summary>
	/// <returns>False if local build, false if no internet connection. otherwise true.</returns>
	private static bool CanPrefetch()
	{
		return (!PlatformUtilities.IsLocalBuild() && ConnectivityMonitor.pIsInternetAvailable);
	}

	/// <summary>
	/// Used to initialize the prefetch manager.
	/// </summary>
	public static void Init()
	{
		// Requires Awake to have set mInstance.
		mInstance.pState = State.Initializing;
		if (!mInstance.mIsConnectionListenerAdded)
		{
			// Guards against adding the connectivity listener again on each Init.
			mInstance.mIsConnectionListenerAdded = true;
			ConnectivityMonitor.AddListener(OnInternetStatusChanged);
		}
		// This is the same condition as CanPrefetch.
		if (ConnectivityMonitor.pIsInternetAvailable && !PlatformUtilities.IsLocalBuild())
		{
			ResourceManager.LoadURL(PlatformUtilities.GetPlatformAssetPath("version_list.xml"), OnVersionListLoaded, ResourceManager.ResourceType.Text, null);
		}
		else
		{
			mInstance.pState = State.Initialized;
		}
	}

	/// <summary>
	/// Used to start prefetching.
	/// </summary>
	public static void StartPrefetching()
	{
		if (mInstance != null)
		{
			if (CanPrefetch() && !mInstance.mPrimaryDone)
			{
				// Keeps the player running while the app is in the background until Done restores
				// the setting.
				Application.runInBackground = true;
				mInstance.pState = State.LoadingXML;
			}
			else
			{
				// When prefetching is impossible, the run is marked finished so pPrimaryDone
				// waiters proceed.
				mInstance.pState = State.Done;
			}
		}
	}

	public static void StartSecondaryPrefetching()
	{
		if (mInstance != null)
		{
			if (CanPrefetch() && !mInstance.mSecondaryDone)
			{
				Application.runInBackground = true;
				mInstance.pState = State.LoadingSecondaryXML;
			}
			else
			{
				mInstance.pState = State.DoneSecondary;
			}
		}
	}

	/// <summary>
	/// Used to process the prefetch list.
	/// </summary>
	/// <param name="inEvent">Event for which this callback was invoked.</param>
	/// <param name="inURL">The URL we are loading.</param>
	/// <param name="inObject">The object of interest.</param>
	/// <param name="inUserData">The user dat we had passed while calling this function.</param>
	private void OnPrefetchListLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
	{
		if (inEvent == ResourceEvent.COMPLETE)
		{
			mPrefetchList = Utilities.DeserializeFromXml<PrefetchList>(inObject as string, inURL);
			if (mPrefetchList != null && mPrefetchList.Bundles != null)
			{
				// The list files themselves are never downloaded through the list.
				mPrefetchList.Bundles.Remove(_PrefetchXML);
				mPrefetchList.Bundles.Remove(_SecondaryPrefetchXML);
				// Shipped assets are merged only into the primary list. The secondary list is used
				// as the server sent it.
				if (pState == State.LoadingXML)
				{
					ShippedAssets localVersionList = SelneRa.ResourceManager.pShippedAssets;
					if (localVersionList != null)
					{
						// Loop thru the files in version on local device and add the new ones to prefetch list.
						foreach (Asset fileAsset in localVersionList.Assets)
						{
							// Shipped entries with hash "NA" are never queued.
							if (fileAsset.Hash.Equals("NA"))
							{
								continue;
							}

							// True if the file is not cashed on the device, so lets download it.
							if (!IsCached(fileAsset.Name))
							{
								// Skip the prefetch list as we already downloaded its latest version
								if (fileAsset.Name == _PrefetchXML ||
									fileAsset.Name == _SecondaryPrefetchXML ||
									fileAsset.Name == "version_list.xml")
								{
									continue;
								}
								SelneRa.CGDebug.Log("Update avaialble for shipped asset : " + fileAsset.Name, CGDebug.Mask.Prefetching, CGDebug.Priority.Low);

								if (!mPrefetchList.Bundles.Contains(fileAsset.Name))
								{
									mPrefetchList.Bundles.Add(fileAsset.Name);
								}
							}
							else
							{
								// A listed file that needs no download is dropped even though the
								// server listed it.
								mPrefetchList.Bundles.Remove(fileAsset.Name);
							}
						}
					}
				}

				if (mPrefetchList.Bundles.Count > 0)
				{
					Debug.Log(pState + " : Prefetching " + mPrefetchList.Bundles.Count + " assets.");
					// Taken before variant resolution, dedupe and cache filtering. With 10 listed
					// names that collapse to 8, the total stays 10.
					mTotalCount = mPrefetchList.Bundles.Count;
					if (pState == State.LoadingXML)
					{
						pState = State.Prefetching;
					}
					else
					{
						pState = State.PrefetchingSecondary;
					}

					// Update and coroutines only run on an active object.
					if (!gameObject.activeSelf)
					{
						gameObject.SetActive(true);
					}

					for (int i = 0; i < mPrefetchList.Bundles.Count; i++)
					{
						if (ResourceManager.GetResourceType(mPrefetchList.Bundles[i]) == ResourceManager.ResourceType.AssetBundle)
						{
							mPrefetchList.Bundles[i] = ResourceManager.ResolveVariantName(mPrefetchList.Bundles[i]);
						}
					}
						
					// Two names can resolve to the same variant, so duplicates are removed only
					// after resolving.
					mPrefetchList.Bundles = mPrefetchList.Bundles.Distinct().ToList();
					// The cache is checked again because a resolved variant name may already be
					// current.
					mPrefetchList.Bundles.RemoveAll(IsCached);

					if (mPrefetchList.Bundles.Count > 0)
					{
						// Downloads run one at a time, always from the head of the list.
						// OnBundleLoaded starts the next one.
						Prefetch(mPrefetchList.Bundles[0]);
					}
					else
					{
						OnPrefetchingDone();
					}
				}
				else
				{
					OnPrefetchingDone();
				}
			}
			else
			{
				OnPrefetchingDone();
			}
		}
		else if (inEvent == ResourceEvent.ERROR)
		{
			OnPrefetchingDone();
		}
	}

	// Called when prefetch is done.
	void OnPrefetchingDone()
	{
		Debug.Log(pState + " : Either prefetch list is empty or everything is alreay prefetched");
		// Only the loading, prefetching and paused states are moved on. In any other state this only logs.
		if (pState == State.LoadingXML || pState == State.Prefetching)
		{
			pState = State.Done;
		}
		else if (pState == State.LoadingSecondaryXML || pState == State.PrefetchingSecondary || pState == State.Pause)
		{
			pState = State.DoneSecondary;
		}
	}

	/// <summary>
	/// Called when the loading of an asset from the prefetch list is completed.
	/// </summary>
	/// <param name="inEvent">Event for which this callback was invoked.</param>
	/// <param name="inURL">The URL we are loading.</param>
	/// <param name="inObject">The object of interest.</param>
	/// <param name="inUserData">The user dat we had passed while calling this function.</param>
	void OnBundleLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
	{
		if (inEvent == ResourceEvent.PROGRESS)
		{
			// Progress events are ignored. Only completion or error advances the queue.
			return;
		}

		// This is the asset name passed by Prefetch, not the platform URL. It matches the list
		// entries.
		string stringUserData = inUserData as string;

		if (inEvent == ResourceEvent.COMPLETE)
		{
			SelneRa.CGDebug.Log("Prefetched : " + inURL + ", " + Time.frameCount + " Status : " + (mTotalCount - mPrefetchList.Bundles.Count) + "/" + mTotalCount, CGDebug.Mask.Prefetching, CGDebug.Priority.Low);
			// Release it as we will not use it.
			SelneRa.ResourceManager.Unload(inURL, false, true);
			if (ResourceManager.IsTextAsset(inURL))
			{
				// Update cache
				PlayerPrefs.SetString(stringUserData, inObject as string);
				SelneRa.ResourceManager.AddToCache(stringUserData, SelneRa.ResourceManager.GetVersionAssetHash(stringUserData));
			}
		}
		else if (inEvent == ResourceEvent.ERROR)
		{
			SelneRa.CGDebug.LogError("Failed to load : " + inURL, CGDebug.Mask.Prefetching, CGDebug.Priority.High);
		}

		// This runs on error too. A failed file is dropped and not retried in this run.
		mPrefetchList.Bundles.Remove(stringUserData);
		mCompletedCount++;

		if (mPrefetchList.Bundles.Count == 0)
		{
			if (pState == State.Prefetching)
			{
				pState = State.Done;
			}
			else if (pState == State.PrefetchingSecondary)
			{
				pState = State.DoneSecondary;
			}
		}
		else
		{
			Prefetch(mPrefetchList.Bundles[0]);
		}
	}

	/// <summary>
	/// Used to prefetch the asset.
	/// </summary>
	/// <param name="assetName">Asset to prefetch.</param>
	private void Prefetch(string assetName)
	{
		SelneRa.CGDebug.Log("Prefetching : " + assetName + ", " + Time.frameCount, CGDebug.Mask.Prefetching, CGDebug.Priority.Low);
		// The asset name goes along as user data so the callback can remove the matching entry.
		ResourceManager.LoadURL(PlatformUtilities.GetPlatformAssetPath(assetName), OnBundleLoaded, ResourceManager.GetResourceType(assetName), assetName);
		ResourceManager.MarkImmortal(assetName);
	}

	/// <summary>
	/// We receive the version list which tell the currect asset versions.
	/// </summary>
	/// <param name="inEvent">Never Used.</param>
	/// <param name="inURL">Never Used.</param>
	/// <param name="inObject">Version list asset.</param>
	/// <param name="inUserData">Never Used.</param>
	private static void OnVersionListLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
	{
		if (inEvent == ResourceEvent.COMPLETE)
		{
			SelneRa.CGDebug.Log("Loaded VersionList " + inURL, CGDebug.Mask.Prefetching, CGDebug.Priority.Low);
			// Loat hte latest version list from CDN.
			SelneRa.ResourceManager.mAssetVersions = Utilities.Deserialize<ShippedAssets>(inObject as string);
			SelneRa.ResourceManager.Unload(inURL, true, true);
			// Success and error both end in Initialized unless the wait has already moved on, so
			// anything waiting on initialization always proceeds.
			if (mInstance.pState == State.Initializing)
			{
				mInstance.pState = State.Initialized;
			}
		}
		else if (inEvent == ResourceEvent.ERROR)
		{
			SelneRa.CGDebug.LogError("Error! Failed to load " + inURL + " nothing will be prefetched.", CGDebug.Mask.Prefetching, CGDebug.Priority.High);
			if (mInstance.pState == State.Initializing)
			{
				mInstance.pState = State.Initialized;
			}
		}
	}

	/// <summary>
	/// Find is the requested file is already cached, useful to find if a file is already present on disk or its ineeded to be downlaoded.
	/// </summary>
	/// <param name="assetPath">File to verify</param>
	/// <returns>True if file is ready to use from disk.</returns>
	public static bool IsCached(string assetPath)
	{
		SelneRa.ResourceManager.ResourceType resType = SelneRa.ResourceManager.GetResourceType(assetPath);
		// "Cached" here means no download is needed. Any file without an available update counts
		// as cached.
		if (SelneRa.ResourceManager.IsUpdateAvailable(assetPath, resType))
		{
			if (resType == ResourceManager.ResourceType.AssetBundle)
			{
				return SelneRa.ResourceManager.IsAssetBundleCached(assetPath);
			}
			else
			{
				return SelneRa.ResourceManager.IsCached(assetPath, resType);
			}
		}

		return true;
	}

	/// <summary>
	/// Used to add the state change callback.
	/// </summary>
	/// <param name="inListener">Listener to add.</param>
	public static void AddStateChangeLister(System.Action<State> inListener)
	{
		if (inListener != null)
		{
			OnStateChanged += inListener;
			// A new listener is told the current state at once. This requires an instance to
			// exist.
			inListener(mInstance.pState);
		}
	}

	/// <summary>
	/// Remove the state change listener.
	/// </summary>
	/// <param name="inListener">Listener to remove.</param>
	public static void RemoveStateChangeLister(System.Action<State> inListener)
	{
		if (inListener != null)
		{
			OnStateChanged -= inListener;
		}
	}

	/// <summary>
	/// Get the status of the prefetching i.e. number of assets down loaded/total
	/// </summary>
	/// <returns>Number of assets downloaded / total number of assets to download</returns>
	public static string GetStatus()
	{
		if (mInstance == null || mInstance.mPrefetchList == null || mInstance.mPrefetchList.Bundles == null)
		{
			return string.Empty;
		}
		// The result is completed over completed plus remaining. For example, 3 done with 7 left
		// gives "3/10". An empty string means no list has been loaded.
		return mInstance.mCompletedCount + "/" + (mInstance.mPrefetchList.Bundles.Count + mInstance.mCompletedCount);
	}
}
