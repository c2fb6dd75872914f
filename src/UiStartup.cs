/*
 * Runs the app's startup sequence. Awake shows the loading screen, and Start registers a
 * connectivity listener. Going online calls ProductConfig.Init, whose callback starts ServerTime
 * and the ResourceManager, and that manager's ready callback initialises the gameplay, audio, ad
 * and purchase subsystems. Each frame, Update falls back to a default product config after a
 * timeout and logs a single slow-load report. Once server time, the article catalogue and audio
 * are ready, it loads the main or FBLogin scene and disables itself. A stored launch count of zero
 * adds funnel events at each step.
 */
using UnityEngine;

using SelneRa;
using SelneRa.Notifications;
using FyberPlugin;
using SelneRa.Facebook;
public class UiStartup : MonoBehaviour {
	
	
	/// <summary>
	/// Static, so the slow-load report is logged at most once per process, even if this component
	/// is created again.
	/// </summary>
	private static bool mExceptionLogged = false;

	public static bool pIsLoadingHalfEvent = false;

	public string _MainSceneName = "mainscene";

	/// <summary>
	/// Compared with Time.realtimeSinceStartup, so it counts from app start, not from when this
	/// component starts.
	/// </summary>
	public float _MaxWaitTime = 30.0f;
	public float _InternetCheckTimeOut = 5.0f; // seconds
	/// <summary>
	/// Used as a countdown in Update, so the inspector value is used up rather than kept.
	/// </summary>
	public float _ProductConfigReadyWaitTime = 8.0f; // seconds 

	private bool mProductConfigTimeExpired = false;
	/// <summary>
	/// Stays -1 until Start reads it; 0 means the stored counter is missing or zero, and that
	/// enables the extra funnel events.
	/// </summary>
	private int mLaunchCount = -1;

	// Use this for initialization
	private void Awake()
	{
		ServerTime.mStartTime = System.DateTime.UtcNow;
        Debug.Log("Awake : " + Time.realtimeSinceStartup);
		ResourceManager.ShowLoadingScreen();

	}
	// Use this for initialization
	void Start()
	{
		Debug.Log("Start : " + Time.realtimeSinceStartup);
		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		MobileUtilities.InitAndroid();
		

		mLaunchCount = PlayerPrefs.GetInt("DDNA_LaunchCount", 0);
		
		// Analytics is initialised here only when the count is 0; otherwise OnResourceManagerReady
		// initialises it if it is not ready yet.
		if(mLaunchCount == 0){
			CGAnalyticsManager.Init();
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, CGAnalyticEventsData.pInstance._InitialLoading);
		}


		// The listener stays registered until Update's final block removes it.
		ConnectivityMonitor.AddListener(OnInternetStatusChanged);
       
	}

    
	/// <summary>
	/// Holds the last status other than Unknown, so repeated notifications of the same status are
	/// ignored.
	/// </summary>
	private ConnectivityMonitor.Status mPrevNetState;
	private void OnInternetStatusChanged(ConnectivityMonitor.Status newStatus)
	{
		if(newStatus == ConnectivityMonitor.Status.Unknown)
			return;

		if(mPrevNetState == newStatus)
			return;

		mPrevNetState = newStatus;

		bool isConnected = (newStatus == ConnectivityMonitor.Status.Online);

		if(!isConnected)
		{
			Debug.Log("OnInternetStatusChanged : " + newStatus + ", Showing no internet msg : " + Time.realtimeSinceStartup);
			// Loading-screen auto-update is paused while offline and resumed in the Online branch.
			ResourceManager.pUiLoadingScreen.PauseAutoUpdate(true);
			GuiManager.ShowNoInternetPopUp(null, false, false);
		}
		else
		{
			ResourceManager.pUiLoadingScreen.PauseAutoUpdate(false);
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, "network_verification_complete");
			GuiManager.Instance.popupPanel.Hide(true);
           
			Debug.Log("Internet state changed " + newStatus + " : " + Time.realtimeSinceStartup);
			// Each new transition to Online calls Init again; the second argument is always false
			// here because this branch needs isConnected.
			ProductConfig.Init(OnProductConfigReady, !isConnected);
			
		}
	}

	private void OnProductConfigReady()
	{
		// After Update has created a default config on timeout, a late callback returns here, so
		// the rest of startup is not run from it.
		if(mProductConfigTimeExpired)
		{
			Debug.Log("ProductConfig Wait time expired, returing" + Time.realtimeSinceStartup);
			return;
		}

		Debug.Log("Product Config Ready : "+  Time.realtimeSinceStartup);
        Fabric.Crashlytics.Crashlytics.SetUserIdentifier(Utilities.GetUniqueID());
        Fabric.Crashlytics.Crashlytics.SetUserName(UserData.GetName());

		if(mLaunchCount == 0){
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, CGAnalyticEventsData.pInstance._ProductConfigReady);
		}

		
		System.DateTime firstLaunchDate = new System.DateTime();
		// The first launch date is stored only when none is stored yet.
		if(!Utilities.GetFirstLaunchDate(ref firstLaunchDate))
		{
			Utilities.SetFirstLaunchDate();
		}

		
		Application.targetFrameRate = ProductConfig.pInstance.TargetFrameRate;

		
		if(ProductConfig.pInstance.CreateDeviceLog && LogConsole.pInstance != null){

			LogConsole.pInstance.CreateLogFile();
		}

		ServerTime.Init();

		// If the manager is already ready, the callback is called directly, so both paths meet in
		// OnResourceManagerReady.
		if(!ResourceManager.pIsReady)
		{
			ResourceManager.Init(OnResourceManagerReady);
		}
		else
		{
			OnResourceManagerReady();
		}
	}


	private void OnEnergyDataLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserdata)
	{
		if(inEvent == ResourceEvent.COMPLETE){
			Debug.Log("Energy Data Loaded : " + Time.realtimeSinceStartup);
		}
		else if(inEvent == ResourceEvent.FAILED){
			Debug.LogError(inURL + "failed to load" );
		}
	}

	private void OnResourceManagerReady()
	{
		Debug.Log("ResourceManager Ready : "+  Time.realtimeSinceStartup);
		ResourceManager.OnReady -= OnResourceManagerReady;

	
		if(mLaunchCount == 0){
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, CGAnalyticEventsData.pInstance._ResourceManagerReady);
		}
		else if(!CGAnalyticsManager.pIsReady){
			CGAnalyticsManager.Init();
		}

		QualityManager.Init();
		// Called directly with Initialized, so subsystem setup runs at once instead of waiting for
		// a prefetch event.
		OnPrefetchStateChanged(UiPrefetchManager.State.Initialized);

	}


	private void OnPrefetchStateChanged(UiPrefetchManager.State newState)
	{
		Debug.Log("OnPrefetchStateChanged : " + newState + " " + Time.realtimeSinceStartup);


		if(newState == UiPrefetchManager.State.Initialized)
		{
            CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, "prefetch_state_changed");

			Utilities.LoadLocalization(null);


			// Load Energy data and WebServiceConfig else some classes throw excpetions
            ResourceManager.Load("energy_data.xml", OnEnergyDataLoaded, ResourceManager.ResourceType.Text, null, true, true);
			
			
			GameDataConfig.Init(false);
			WebServiceConfig.Init(null);

			SelneRa.SoccerHeroes.Gameplay.Booster.BoosterManager.Init();
			AudioController.Init();
			SelneRa.SoccerHeroes.Gameplay.Bag.BagManager.Init("bag_rule_set.xml", "bag_rewards.xml", "bag_drops.xml");
			SpinManager.Initialise("spin_rule_set.xml");
			SelneRa.SoccerHeroes.Gameplay.MedalSystem.MedalSystemManager.Init();
			SelneRa.SoccerHeroes.Bag.Sale.SaleBagManager.Init();
			SelneRa.Gameplay.Achievements.CGAchievementManager.Init();
			CGSocialPlayServices.Activate();
			CGGooglePlayAchievementManager.Init();

			CGAdManager.Init();
			CGPurchaseManager.Init();

			// The catalogue bundle loads only when either catalogue is missing;
			// ArticleCatalogue.pIsReady is one of Update's gate conditions.
			if(LockerRoomLogic.articleCat == null || LockerRoomLogic.outfitCat == null){
				
				ArticleCatalogue.LoadCatalogues("catalogue.unity3d");
			}
		}

	}


	private void Update()
	{
		if(!ProductConfig.pIsReady && !mProductConfigTimeExpired)
		{
			_ProductConfigReadyWaitTime -= Time.deltaTime;
			if(_ProductConfigReadyWaitTime < 0.0f)
			{
				Debug.Log("Was waiting for ProductConfig ready, creating default one now");
				ProductConfig.CreateDefault();
				mProductConfigTimeExpired = true;
			}
		}


		// With the default of 30, the first frame after 30 real seconds logs each readiness flag
		// once.
		if(!mExceptionLogged && Time.realtimeSinceStartup > _MaxWaitTime)
		{
			mExceptionLogged = true;
            string strExceptionData = "Taking too long to load : " + Time.realtimeSinceStartup;
            strExceptionData += "\n ResourceManager Ready = " + ResourceManager.pIsReady;
            strExceptionData += "\n ProductConfig Ready = " + ProductConfig.pIsReady;
            strExceptionData += "\n Server Time Ready : " + ServerTime.pIsReady;
            strExceptionData += "\n LockerRoomLogic.articleCat : " + (LockerRoomLogic.articleCat != null);
            strExceptionData += "\n LockerRoomLogic.outfitCat : " + (LockerRoomLogic.outfitCat != null);
            strExceptionData += "\n AudioController : " + AudioController.pIsReady;
            strExceptionData += "\n ConnectivityMonitor Status : " + ConnectivityMonitor.pStatus;
            strExceptionData += "\n Exceptions : " + LogConsole.pNumExceptions;
               
            CGDebug.LogException(strExceptionData, CGDebug.Priority.High);
		}

        // Energy data and product config are not part of this gate; only these three flags decide
        // when the scene loads.
        if (ServerTime.pIsReady && ArticleCatalogue.pIsReady && AudioController.pIsReady )
		{
			ConnectivityMonitor.RemoveListener(OnInternetStatusChanged);

			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, CGAnalyticEventsData.pInstance._LoadingMainScene);
			// Only the "Launches" key is removed; the launch count read in Start is left as it is.
			PlayerPrefs.DeleteKey("Launches");
			PlayerPrefs.Save();

            bool bWillLoadMainScene = true;

			UserData.Load();
			LocalNotifications.Init();
			

			Debug.Log("Loading main scene : " + Time.realtimeSinceStartup);

            // Unity Facebook or Facebook simulation builds go to the FBLogin scene instead of
            // _MainSceneName.
            if(PlatformUtilities.IsUnityFacebook() || PlatformUtilities.IsFBSimulation() )
            {
                bWillLoadMainScene = false;
            }


            if(bWillLoadMainScene == true)
            {
                ResourceManager.LoadLevel(_MainSceneName);
            }
            else
            {
                // Facebook, need to check if user is logged in and loggin in
                ResourceManager.LoadLevel("FBLogin");
            }
            // Disabling the component stops Update, so the scene load and the one-time calls above
            // run only once.
            this.enabled = false;
		}


	}

}
