/*
 * Drives the start-up login state. OnAwake registers listeners and requests geo info, and Start
 * logs in through Facebook when already logged in and online, otherwise as a guest whose account
 * is synced, created, or skipped offline. Every path ends in OnLoginComplete, which sets analytics
 * and crash-report data, marks the user logged in and starts avatar setup. Avatar setup continues
 * through OnPlayerInitialized, the mannequin outfit load and an optional picture capture to
 * CheckForFirstLaunch, which goes to "MainMenu" or starts the basics tutorial. MarkReady sets the
 * WaitList flag from several points, and Update calls OnReady once the user is logged in and
 * "mainscene" is ready.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using SelneRa;
using DeltaDNA;
using SelneRa.SoccerHeroes;
using UnityEngine;
using Facebook.Unity;
using SelneRa.Facebook;
using SelneRa.Networking;
using SelneRa.PushNotifications.OneSignal;
using AvatarView = SelneRa.SoccerHeroes.Gameplay.Avatar.AvatarView;
using Fabric.Crashlytics;
using SelneRa.SoccerHeroes.Gameplay.Booster;
using SelneRa.SoccerHeroes.Gameplay.Avatar;




public class HomeLogic : StateBase
{
	/// <summary>
	/// Raised at the end of OnLoginComplete, after user data has been saved.
	/// </summary>
	public static event Action OnUserLoggedOn;

	public GenericGuiPanel			_LoginUI;
	public Mannequin				mannequin;
	public AudioClip				_MainMenuIntro;
	public AudioClip				_MainMenuLoop;

	/// <summary>
	/// Set when "mainscene" is ready; Update acts on it only once UserData.pLoggedIn is true, and
	/// OnReady clears it so it runs once per ready event.
	/// </summary>
	private bool						mLevelReady = false;
	private bool						mIsFirstTime = true;

	/// <summary>
	/// UserData key whose presence tells CheckForFirstLaunch and OnMannequinOutfitLoaded that
	/// first-launch setup has already run.
	/// </summary>
	private string 						mFirstLaunch = "FirstLaunch";
	
	protected override void OnAwake()
	{
        UiMainMenu.AddListener(OnMainMenuShown);

        Debug.Log("HomeLogic Created : " + Time.realtimeSinceStartup);

        LevelInit.OnLevelReady += HandleOnLevelReady;

        // With tutorials already complete the flow manager is released at once instead of waiting.
        if (TutorialManager._TutorialsComplete)
        {
            MarkFlowManagerReady();
        }

        UiPrefetchManager.StartSecondaryPrefetching();

        WebService.GetGeoInfo(OnGetGeoOnfo, null);
	}

    /// <summary>
    /// Replies of "true" or "false" are not geo data and are skipped; anything else is trimmed of
    /// quotes and parsed into GeoInfo.pInstance, whose country goes to UserData. Parse exceptions
    /// are logged and swallowed, and ERROR replies are ignored.
    /// </summary>
    private void OnGetGeoOnfo(WebServiceEvent inEvent, string inData, object inUserData)
    {
        Debug.Log(inEvent + " : " + inData);

        if (inEvent == WebServiceEvent.COMPLETE)
        {
            try
            {
                if (!Utilities.Equals(inData, "false") && !Utilities.Equals(inData, "true"))
                {
                    GeoInfo.pInstance = inData.Trim('"').FromJson<GeoInfo>();
                    if(GeoInfo.pInstance != null)
                    {
                        UserData.pInstance.Country = GeoInfo.pInstance.country;
                    }
                    else
                    {
                        Debug.LogError("GeoInfo Instance is null");
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }


	/// <summary>
	/// The Facebook path is taken only when both logged in and online; in the guest path the wait
	/// list is released immediately while the welcome guest tutorial is unfinished.
	/// </summary>
	private void Start()
	{
        if (FacebookManager.pIsLoggedIn && ConnectivityMonitor.pIsInternetAvailable)
        {
            HandleOnFacebookPressed();
        }
        else
        {
            OnClickGuestPlay();

            if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialWelcomeGuest"))
            {
                MarkReady(true);
            }
        }

	}


    /// <summary>
    /// Online, an existing guest account is synced and a new one created, both sending the local
    /// JSON; offline the login completes at once on local data.
    /// </summary>
    public void OnClickGuestPlay()
    {
        Debug.Log("Logging in as Guest : " + Time.realtimeSinceStartup);
        CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, "guest_login_intiated");

		if (ConnectivityMonitor.pIsInternetAvailable)
		{
			UiLoadingCursor.Show(true);
			if (Utilities.IsGuestAccountCreated())
			{
				WebService.SyncGuest(OnSyncGuest, UserData.LoadLocalJson());
			}
			else
			{
				WebService.InitGuest(OnInitGuest, UserData.LoadLocalJson());
			}
		}
		else
		{
			OnLoginComplete(true);
		}
    }


    /// <summary>
    /// Success stores the server save data and records the created account in PlayerPrefs; an error
    /// also continues with OnLoginComplete(true), so a failed request does not block play.
    /// </summary>
    private void OnInitGuest(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            CGDebug.Log("OnInitGuest : COMPLETED", CGDebug.Mask.Authetication, CGDebug.Priority.Low);
            PlayerPrefs.SetInt("GuestAccCrtd", 1);
            UserData.SetSaveData(inData);
            UiLoadingCursor.Show(false);
            OnLoginComplete(true);

        }
        else if (inEvent == WebServiceEvent.ERROR)
        {
            CGDebug.LogError("OnInitGuest :  ERROR : " + inData, CGDebug.Mask.Authetication, CGDebug.Priority.High);
            UiLoadingCursor.Show(false);
            OnLoginComplete(true);
        }

    }

	
    /// <summary>
    /// "true" means the server already matches the client and "false" only logs a warning; any
    /// other reply is taken as save data. Success and error both continue the login.
    /// </summary>
    private void OnSyncGuest(WebServiceEvent inEvent, string inData, object inUserData)
    {

		if (inEvent == WebServiceEvent.COMPLETE)
		{
				if(inData == "true")
				{
					CGDebug.Log("The client data is already upto date : "+inData , CGDebug.Mask.Authetication , CGDebug.Priority.Low);
				}
				else if(inData == "false")
				{
					CGDebug.LogWarning("It could be that there was a problem with the guest data : "+inData , CGDebug.Mask.Authetication , CGDebug.Priority.Mid );
				}
				else
				{
					 UserData.SetSaveData( inData );
				}
				
				UiLoadingCursor.Show(false);
				OnLoginComplete(true);
		}
		else if (inEvent == WebServiceEvent.ERROR)
		{
			UiLoadingCursor.Show(false);
			OnLoginComplete(true);
		}
	
    }

	/// <summary>
	/// The MainMenu branch is taken when the first-launch and "RestartBasicTutorials" keys both
	/// exist, or tutorials are complete. Otherwise first-run setup adds the first-launch key and
	/// grants FreeBoostersCount of each of the four boosters when that config is above 0. It also
	/// records FBConnectTimeStamp if absent and saves only when something was added.
	/// </summary>
	private void CheckForFirstLaunch()
    {
		if((UserData.HasKey(mFirstLaunch) && UserData.HasKey("RestartBasicTutorials")) || TutorialManager._TutorialsComplete)
		{
			EndPreviousTutorials();

			if (GuiManager.Instance != null)
			{
				GuiManager.ShowTransitionPanel("loading" , UiTransitionPanel.TextPriority.Overridable);
				StartCoroutine(HandleOnLoadMap(GuiManager.Instance._TransitionDeay));
			}
			else
			{
				StartCoroutine(HandleOnLoadMap(0));	
			}
		}
		else
		{
			bool saveData = false;
			if(!UserData.HasKey(mFirstLaunch))
			{
				UserData.AddData(mFirstLaunch , 133);
				int freeBoostersCount = GameDataConfig.GetInt("FreeBoostersCount" , 0);
				if(freeBoostersCount > 0)
				{
					BoosterManager.AddQuantityToInventory(freeBoostersCount , PowerupType.FreezeBall , false);
					BoosterManager.AddQuantityToInventory(freeBoostersCount , PowerupType.FireBall , false);
					BoosterManager.AddQuantityToInventory(freeBoostersCount , PowerupType.MultiBall , false);
					BoosterManager.AddQuantityToInventory(freeBoostersCount , PowerupType.ComboBooster , false);
				}
				saveData = true;
			}

			if(!UserData.HasKey("FBConnectTimeStamp"))
			{
				UserData.AddData("FBConnectTimeStamp" , ServerTime.pCurrentTimeString);
				saveData = true;
			}
			
			if (saveData)
			{
				UserData.Save();
			}
            // Tutorial history is cleared whether or not this run added any keys.
            UserData.pInstance.tutorialHistory.Clear();

			if(Singleton<SHBasicsTutorialFlowManager>.HasInstance())
			{
				// The handler removes itself on the first stage load and then releases the wait
				// list.
				SHBasicsTutorialFlowManager.OnTutorialStageLoaded += OnTutorialStageLoaded;
				CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, "initiating_tutorials");
				Singleton<SHBasicsTutorialFlowManager>.Instance.InitiateBasicsTutorials();
			}
			else
			{
				// Without a flow manager the tutorial is skipped: MainMenu loads with no delay and
				// both the flow manager and the wait list are released.
				StartCoroutine(HandleOnLoadMap(0));	
				MarkFlowManagerReady();
				MarkReady(true);
			}
		}
	}

	/// <summary>
	/// Marks three tutorials complete where needed and adds "PMSAFB" with -1 once, saving user data
	/// only when it was added.
	/// </summary>
	private void EndPreviousTutorials()
	{
		MarkFlowManagerReady();

		if(!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"))
		{
			Data.Persistent.MarkTutorialComplete("TutorialvsBot");
		}
		
		if(!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialWelcomeGuest"))
		{
			Data.Persistent.MarkTutorialComplete("TutorialWelcomeGuest");
		}
		
		if(!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialIntroduceGoals"))
		{
			Data.Persistent.MarkTutorialComplete("TutorialIntroduceGoals");
		}

		if(!UserData.HasKey("PMSAFB"))
		{
			UserData.AddData("PMSAFB" , -1);
			UserData.Save();
		}
	}

	private void MarkFlowManagerReady()
	{
		// Prefers the singleton and falls back to a scene search; with no manager found nothing is
		// marked.
		SHBasicsTutorialFlowManager manager = Singleton<SHBasicsTutorialFlowManager>.HasInstance() ? Singleton<SHBasicsTutorialFlowManager>.Instance : FindObjectOfType<SHBasicsTutorialFlowManager>();
		if(manager != null)
		{
			manager._TutWait._IsReady = true;
		}
	}
	
	private void OnTutorialStageLoaded()
	{
		SHBasicsTutorialFlowManager.OnTutorialStageLoaded -= OnTutorialStageLoaded;
		MarkReady(true);
	}

	/// <summary>
	/// Waits the given delay, then changes to "MainMenu" if a state machine is attached.
	/// </summary>
	private IEnumerator HandleOnLoadMap(float inDelay)
	{
		yield return new WaitForSeconds(inDelay);
		if(fsm != null)
		{
			fsm.ChangeState("MainMenu");
		}
	}

	private IEnumerator HandleOnTweenInComplete(float inDelay)
	{
		yield return new WaitForSeconds(inDelay);
		if(fsm != null)
		{
			fsm.ChangeState("Single Player");
		}
	}

	private void Update()
	{
		if (UserData.pLoggedIn && mLevelReady)
		{
			OnReady();
		}
	}

	private void HandleBackQuitConfirm()
	{
		Application.Quit();
	}

	private void OnAudioClipSoundEvent(AudioClip clip, SoundEvent inEvent)
	{
		if(inEvent == SoundEvent.End)
		{
			if (clip == _MainMenuIntro)
			{
				AudioController.PlayMusic(_MainMenuLoop, "MainMenu", true, 1);
			} 
		}
	}

    /// <summary>
    /// Subscribed in Init only for users not logged in to Facebook; plays the non-looping intro and
    /// the welcome voice line once the loading screen completes.
    /// </summary>
    private void OnLoadingComplete()
    {
        AudioController.PlayMusic(_MainMenuIntro, "MainMenu", false, 1);
        AudioController.PlayVO("VO_Welcome_To_Soccer_Hero_10", false, "VO");
    }

	/// <summary>
	/// Facebook users get the loading transition instead of the loading-screen music hook. OnLogin
	/// is subscribed so a Facebook login started in HandleOnFacebookPressed reports back to
	/// OnLoginComplete.
	/// </summary>
	protected override void Init()
	{
        AudioController.OnAudioClipSoundEvent += OnAudioClipSoundEvent;
		
		base.Init();
		
		// Set up Player IO
		PlayerIOManager.Instance.SetDatabase();
		GuiManager.HideTransitionPanel();
		
		UiLoadingCursor.Show(false);

        if (!FacebookManager.pIsLoggedIn)
        {
            ResourceManager.pUiLoadingScreen._OnLoadingComplete += OnLoadingComplete;
        }
        else
        {
            GuiManager.ShowTransitionPanel("loading" , UiTransitionPanel.TextPriority.Overridable);
        }

		FacebookManager.Instance.OnLogin += OnLoginComplete;
	}

	protected override void DeInit()
	{
		AudioController.OnAudioClipSoundEvent -= OnAudioClipSoundEvent;
		
		base.DeInit();
		_LoginUI.Hide(true);
		FacebookManager.Instance.OnLogin -= OnLoginComplete;
	}

	/// <summary>
	/// Online and already logged in, it reconnects with OnLoginComplete as callback and requests
	/// user data; not logged in, it starts a login whose result arrives through the OnLogin
	/// subscription made in Init. Offline it shows the no-internet popup.
	/// </summary>
	public void HandleOnFacebookPressed()
	{
        if (ConnectivityMonitor.pIsInternetAvailable)
        {
            UiLoadingCursor.Show(true);
            if (FacebookManager.pIsLoggedIn)
			{
                CGDebug.Log("Already connected to FB, Do a sync", CGDebug.Mask.Facebook, CGDebug.Priority.Low);
				FacebookManager.Instance.OnFBConnect(OnLoginComplete);
				FacebookManager.Instance.GetUserData(null);
			}
			else
			{
                CGDebug.Log("Not a FB user loggin in to FB", CGDebug.Mask.Facebook, CGDebug.Priority.Low);
				FacebookManager.Instance.Login(null);
			}
        }
        else
        {
            GuiManager.ShowNoInternetPopUp(null , true , true);
        }
	}

	private void OnLoginComplete(bool result)
	{
		// An exception anywhere below is logged and the remaining login steps are skipped.
		try
		{
            CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, "guest_login_completed");
            //added for ban users
            WSLeague.IsBanned(OnUserBanned);
            
			OneSignalWrapper.SetUserID();
			OneSignalWrapper.AddTag("name" , UserData.GetName());	

			DateTime loggedOutFromFBTime = DateTime.MinValue;

			Crashlytics.SetUserIdentifier(Utilities.GetUUID());
			Crashlytics.SetUserName(UserData.GetName());
		    Crashlytics.SetKeyValue("Environment", PlatformUtilities.GetBuildServerType());
		    Crashlytics.SetKeyValue("Build", ProductSettings.pInstance._BuildNumber);
            if(DDNA.Instance != null)
            {
				UserData.AddData("DeltaDNAUserID" , DDNA.Instance.UserID);
			}
			if(FacebookManager.pIsLoggedIn)
			{
				Crashlytics.SetKeyValue("FB ID : " , AccessToken.CurrentAccessToken.UserId);
			}
		    // A missing or unparsable stamp stays DateTime.MinValue and so always resets
		    // FBConnectShown. A stamp 30 hours old gives 30 ≥ 24 and resets it; one 5 hours old
		    // keeps it.
		    DateTime.TryParse(UserData.pInstance.GetCustomData<string>("FBConnectTimeStamp") , CultureInfo.InvariantCulture, DateTimeStyles.None, out loggedOutFromFBTime);
			if((ServerTime.pCurrentTime - loggedOutFromFBTime).TotalHours >= 24)
			{
				UserData.pInstance.FBConnectShown = 0;
			}

			UserData.AddData("BuildInfo", ProductSettings.GetProductVersion() + "(" + ProductSettings.pInstance._BuildNumber + ")");

		    // A cancelled Facebook login with a false result stops here, before the user is marked
		    // logged in.
		    if (FacebookManager.Instance != null && (FacebookManager.Instance.pLoginCancelled && !result))
		    {
		        UiLoadingCursor.Show(false);
		        return;
		    }

            	if(FacebookManager.pIsLoggedIn)
            	{
				GuiManager.ShowConnectedToFBMessage();
			}
			
			if (mIsFirstTime)
			{
				mIsFirstTime = false;
			}

			UiLoadingCursor.Show(false);
			if(AvatarManager.Instance != null)
			{
				// The cursor is shown again while the avatar initialises; login continues in
				// OnPlayerInitialized.
				UiLoadingCursor.Show(true);
				AvatarManager.OnPlayerInitialized += OnPlayerInitialized;
				CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, "avatar_manager_init");
				AvatarManager.Instance.Init();
			}

			PlayerIOManager.Instance.SetDatabase();

			// This flag lets Update call OnReady once the level is also ready.
			UserData.pLoggedIn = true;
            if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialWelcomeGuest"))
            {
                MarkReady(true);
            }


			if(StageManager.Instance != null)
			{
				StageManager.Instance.OnUserLoggedIn();
			}
			
			FriendManager.LoadFBFriends(true);

			CGMultiplayerManager.Init(true, OnNetworkEvent);
			UserData.Save();

			if(OnUserLoggedOn != null)
				OnUserLoggedOn();

            Debug.Log("Guest login complete : " + Time.realtimeSinceStartup);
		}
		catch (Exception e)
		{
			CGDebug.LogException(e , CGDebug.Priority.High);
		}
	}

    /// <summary>
    /// Only a completed reply of "true" shows the banned popup; errors are just logged.
    /// </summary>
    private void OnUserBanned(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            if (Utilities.Equals(inData, "true"))
            {
                BannedUserPopup.ShowUi();
                Debug.Log("Banned user found");
            }
        }
        else if (inEvent == WebServiceEvent.ERROR)
        {
            Debug.Log(" Failed to get banned users ");
        }
    }

	/// <summary>
	/// Unsubscribes so the chain runs once, initialises Data now that user info exists, then loads
	/// the queued mannequin outfit.
	/// </summary>
	private void OnPlayerInitialized()
	{
		CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, "avatar_manager_init_completed");
		AvatarManager.OnPlayerInitialized -= OnPlayerInitialized;
		 // Do this after we have user info.
        Data.Instance.Init();

		CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, "loadinng_outfit");
        Singleton<Mannequin>.Instance.LoadQueuedOutfit(Singleton<Mannequin>.Instance.GetOutfitData(), OnMannequinOutfitLoaded);
	}

	/// <summary>
	/// On first launch with no avatar picture, the flow waits for a picture update when
	/// AvPhotoManager exists and continues with null otherwise. In every other case it goes
	/// straight to CheckForFirstLaunch.
	/// </summary>
	private void OnMannequinOutfitLoaded()
    {
        CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, "loadinng_outfit_completed");
        UiLoadingCursor.Show(false);
        UserData.pInstance.RefreshData();

        if (!UserData.HasKey(mFirstLaunch) && UserData.pInstance.pAvatarPicture == null)
        {
            if (AvPhotoManager.Instance != null)
            {
                UserData.OnPlayerPicIsUpdated += OnUserPicUpdated;
            }
            else
            {
                OnUserPicUpdated(null);
            }
        }
        else
        {
            CheckForFirstLaunch();
        }
    }

	

	private void OnUserPicUpdated(Texture tex)
	{
		CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, "avatar_pic_captured");
		UserData.OnPlayerPicIsUpdated -= OnUserPicUpdated;
		CheckForFirstLaunch();
	}

	/// <summary>
	/// Sets the ready flag of a WaitList on this GameObject; without one it only logs.
	/// </summary>
	private void MarkReady(bool inStatus)
	{
        Debug.Log("Home Logic Ready : " + Time.realtimeSinceStartup);
		WaitList waitList = GetComponent<WaitList>();
		if(waitList != null)
		{
			waitList._IsReady = inStatus;
		}
        Debug.Log("Guest login complete : " + Time.realtimeSinceStartup);
	}

	/// <summary>
	/// A one-shot listener: it removes itself before releasing the wait list.
	/// </summary>
	private void OnMainMenuShown()
	{
		UiMainMenu.RemoveListener(OnMainMenuShown);
		MarkReady(true);
	}

	/// <summary>
	/// The session ad count is reset and stored. The daily count is reset when no time is stored or
	/// the stored date is at least one day before the server date, and otherwise restored from
	/// "AdsCountInDay". A time stored two days back gives span.Days 2 and a reset; one from the
	/// same day gives 0 and the stored count.
	/// </summary>
	private void OnReady()
	{
		mLevelReady = false;
		StageManager.Instance.OnUserLoggedIn();
		
		CGAdManager.pAdsWatchedInSession = 0;
		
		PlayerPrefs.SetInt("AdsCountInSession", CGAdManager.pAdsWatchedInSession);
		
		string lastAdShownTime = PlayerPrefs.GetString("LastInterstialsTime", string.Empty);
		
		if(string.IsNullOrEmpty(lastAdShownTime))
		{
			CGAdManager.pAdsWatchedInDay = 0;
		}
		else
		{
			// A stored string that does not parse stays
			// DateTime.MinValue and resets the daily count, like a missing one.
			DateTime time;
			DateTime.TryParse(lastAdShownTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
			
			TimeSpan span = ServerTime.pCurrentTime.Date.Subtract(time.Date);
			
			if(span.Days > 0)
				CGAdManager.pAdsWatchedInDay = 0;
			else
				CGAdManager.pAdsWatchedInDay = PlayerPrefs.GetInt("AdsCountInDay", 0);
		}
	}

	private void HandleOnLevelReady(string inLevelName)
	{
		if (inLevelName == "mainscene")
		{
			mLevelReady = true;
		}
	}

    void OnNetworkEvent(CGNetworkEventCode inEventCode, object[] eventObjects)
    {
        CGDebug.Log("MainMenuLogic::OnNetworkEvent ->" + inEventCode, CGDebug.Mask.None, CGDebug.Priority.Low);
    }


}
