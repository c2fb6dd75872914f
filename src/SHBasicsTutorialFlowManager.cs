using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Avatar;
using UnityEngine;
using UnityEngine.Events;
using SelneRa.Networking;

#if UNITY_IOS || UNITY_ANDROID

using Facebook.Unity;

#endif


public class SHBasicsTutorialFlowManager : Singleton<SHBasicsTutorialFlowManager>
{
	public static System.Action OnTutorialStageLoaded;

	#region KeyFieldsForTutSave&Load

	public const string _RestartBasicsTutorialKey = "RestartBasicTutorials";
	public const string _UnloadBotImagesKey = "UnloadBotImages";
	public const string _PlayerMatchStatusAgainstFirstBotKey = "PMSAFB";
	public const string _PlayedSecondBotMatchKey = "PlayedSecondBotMatch";
	public const string _SecondBotScoreRangeKey = "SecondBotScoreRange";

	private const string _CutScenePrefabPath = "tutorialcamera.unity3d/PfCamera_Tutorial";

	#endregion
	
	public MatchData _BasicsTutorialData;
	public MatchLogic _MatchLogic;

	#region ParticlesForTutorial

	public GameObject _SwipeParticles;
	public GameObject _CurlParticles;

	#endregion
	
	public string _BotImagesPath = "botimages.unity3d/BotImages";
	public string _FTUEBotScenariosPath = "ftuebotscenarios.unity3d";
	public string _RewardBagIdvsBot = "Rare";

	public List<BotInfo> _BotInfo;

	//GetWaitListForTut
	public SHTutorialWaitList _TutWait;

	public Vector3 _SwipeParticlesOffset = new Vector3(0f, 0f, 14.25f);
	public Vector3 _CurlParticlesOffset = new Vector3(0f, 0f, 14.25f);

	#region JoiningPlayersScoreToGetBot

	public int _MinBotScoreRange = 120;
	public int _MaxBotScoreRange = 340;

	#endregion
	
	#region BotParameters

	public int _MinBotMedals = 5;
	public int _MaxBotMedals = 10;
	
	public int _MinBotKickRange = 10;
	public int _MaxBotKickRange = 13;

	#endregion

	private CGMatchArenaSettings mArena;
	private Animator mCutSceneAnimator;
	private string mCurrentScenario = string.Empty;
	private List<ScenarioData> mFTUEBotScenarios = new List<ScenarioData>();
	private GameObject mCutSceneCamParent;

	private TutorialPanel pTutorialPanel
	{
		get{ return Singleton<GuiManager>.Instance.tutorialPanel;}
	}

	private Anim3D pTutorialAnimWindow
	{
		get
		{
			return pTutorialPanel.GetCurrentTutorailWindow();
		}
	}

	private Animator pHandAnim
	{
		get
		{
			return Singleton<GuiManager>.Instance.tutorialPanel._TutorialAnim;
		}
	}

	private PrototypePlayer pPlayer
	{
		get { return _MatchLogic.scenarioLogic.player; }
	}

	void Awake ()
	{
		RegisterSingleton (this);
		SetActiveSwipeParticles(false);
		
		if (UserData.GetInt(_UnloadBotImagesKey, -1) != 100)
		{
			if (UserData.pInstance.GetPlayersTotalMatches() >= 2)
			{
				UserData.AddData(_UnloadBotImagesKey, 100);
				UserData.Save();
			}
			else
			{
				LoadBotImages();
			}
		}
		else
		{
			ClearBotImages();
		}
	}

	// Use this for initialization
	void Start ()
	{
		if (UserData.HasKey(_RestartBasicsTutorialKey))
		{
			_TutWait._IsReady = true;
		}
	}

	void OnCutSceneCameraLoaded(ResourceEvent inEvent, string inURL, object inObject, object inData)
	{
		if (inEvent == ResourceEvent.COMPLETE)
		{
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel,
				"tutorial_cut_scene_loaded");
			mCutSceneCamParent = Instantiate(inObject as GameObject);
			mCutSceneAnimator = mCutSceneCamParent.GetComponentInChildren<Animator>(true);
			mCutSceneCamParent.SetActive(false);
			
			SubscribeEvents();
			
			LoadSettings();

			GuiSingleton<UiCommonBackground>.Instance.Hide(true);
			pTutorialPanel.ApplyTutorialSizeSettings(true);
			PrepareMatch();
		}
		else if (inEvent == ResourceEvent.FAILED)
		{
			CGDebug.LogError("Failed to load cut scene camera for tutorial for path " + inURL, CGDebug.Mask.None,
				CGDebug.Priority.High);
		}
	}

	void HandleOnScenarioStart(string scenarioId, bool inClimaxShot)
	{
		if (!string.IsNullOrEmpty(mCurrentScenario) && mCurrentScenario != scenarioId)
		{
			if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialWelcomeGuest")
				&& !Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialIntroduceGoals"))
			{
				DoSetupForNextTutorial();

				if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialIntroduceGoals") && scenarioId == "Scenario_Goal1")
				{
					pTutorialAnimWindow._OnAnimationDone.RemoveListener(OnTutorialWindowAnimDone);
					StartTutorial("TutorialIntroduceGoals");
					Singleton<GuiManager>.Instance.tutorialPanel.ShowGoalsPanel();
					StartCoroutine(PrepareScenario(0.4f));
					
					string inEvent = string.Format(CGAnalyticEventsData.pInstance._TutorialStepStarted, 2);
					CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, inEvent);
				}
			}
		}
		
		if (scenarioId == "Scenario_Goal2")
		{
			string inEvent = string.Format(CGAnalyticEventsData.pInstance._TutorialStepStarted, 3);
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, inEvent);
		}
		
		if(scenarioId == "Scenario_Goal3")
		{
			string inEvent = string.Format(CGAnalyticEventsData.pInstance._TutorialStepStarted, 4);
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, inEvent);
		}
		
		mCurrentScenario = scenarioId;
	}

	void OnApproachAnimationComplete(PrototypePlayer inPlayer)
	{
		if (!string.IsNullOrEmpty(mCurrentScenario))
		{
			if (mCurrentScenario == "ScenarioFlick")
			{
				ShowFingerGestures(true);
			}

			ShowSwipeParticles(true);

			if (mCurrentScenario == "ScenarioCurl")
			{
				SetActiveFingerGesture(false);
				ShowSwipeParticles(true);
			}
		}
	}

	void HandleOnGoal(Rigidbody b)
	{
		if (mCurrentScenario == "Scenario_Goal1")
		{
			string inEvent = string.Format(CGAnalyticEventsData.pInstance._TutorialStepCompleted, 2);
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, inEvent);

			Singleton<GuiManager>.Instance.tutorialPanel.SetGoalStatusFor(0);
		}
		else if (mCurrentScenario == "Scenario_Goal2")
		{
			string inEvent = string.Format(CGAnalyticEventsData.pInstance._TutorialStepCompleted, 3);
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, inEvent);
			
			Singleton<GuiManager>.Instance.tutorialPanel.SetGoalStatusFor(1);
		}
		else if(mCurrentScenario == "Scenario_Goal3")
		{
			string inEvent = string.Format(CGAnalyticEventsData.pInstance._TutorialStepCompleted, 4);
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, inEvent);
			
			Singleton<GuiManager>.Instance.tutorialPanel.SetGoalStatusFor(2);
		}

		if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialSwipe"))
		{
			pTutorialPanel._HideOnTutorialComplete = true;
			pTutorialPanel.SetInstructionsPanel(false);

			Data.Persistent.MarkTutorialComplete("TutorialSwipe");
			Data.Persistent.MarkTutorialComplete("TutorialCurl");
		}
		else if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialCurl"))
		{
			pTutorialPanel._HideOnTutorialComplete = true;
			pTutorialPanel.SetInstructionsPanel(false);

			Data.Persistent.MarkTutorialComplete("TutorialCurl");
		}

		pTutorialPanel._ShotfeedbackPanel.HandleOnGoal();
	}

	void HandleOnMiss()
	{
		pTutorialPanel._ShotfeedbackPanel.HandleOnMiss("tryAgain");
	}

	void HandleOnScenarioComplete(ScenarioLogic sl, bool inClimaxShot, bool inGoal)
	{
		int currentScenario = StageManager.matchStateData.currentScenario;

		// Reduce iterator along with missShot.
		if (sl.Misshappened && currentScenario < _BasicsTutorialData.scenarios.Count)
		{
			StageManager.matchStateData.currentScenario--;
		}
	}

	void StartTutorial(string tutorialId, float delay)
	{
		StartCoroutine(StartTutorialCoroutine(tutorialId, delay));
	}

	void StartTutorial(string tutorialId)
	{
		Singleton< TutorialManager >.Instance.StartTutorial( tutorialId );
	}

	IEnumerator StartTutorialCoroutine(string inTutorialName, float inDelay)
	{
		yield return new WaitForSeconds(inDelay);
		
		Singleton< TutorialManager >.Instance.StartTutorial( inTutorialName );
	}

	IEnumerator PrepareScenario(float inDelay)
	{
		yield return new WaitForSeconds(inDelay);
		
		_MatchLogic.scenarioLogic.SetupScenario(true);
	}
	
	void SampleKickAnimation()
	{
		pPlayer.pAnimation[pPlayer.KickClip.name].weight = 1.0f;
		pPlayer.pAnimation[pPlayer.KickClip.name].normalizedTime = 1.0f;
		pPlayer.pAnimation[pPlayer.KickClip.name].enabled = true;
		pPlayer.pAnimation.Sample();
		pPlayer.pAnimation[pPlayer.KickClip.name].enabled = false;

		pPlayer.GhostBallPosition = pPlayer.animatedBallRoot.position;
		_MatchLogic.scenarioLogic.cam.SetState(FieldCameraController.State.PreKickLocked);
		_MatchLogic.scenarioLogic.cam.SetState(FieldCameraController.State.Invalid);
		pPlayer.pAnimation[pPlayer.KickClip.name].normalizedTime = 0.0f;
	}

	void DoSetupForNextTutorial()
	{
		_MatchLogic.scenarioLogic.SetupScenario(false);

		SampleKickAnimation();

		pPlayer.pAnimation.Stop();
		pPlayer.StopAllCoroutines();
		pPlayer.transform.position = new Vector3(1000f, 1000f, 1000f);
	}

	void HandleOnTutorialFinished(Tutorial inTutorial)
	{
		if (inTutorial.name == "TutorialWelcomeGuest")
		{
			_MatchLogic.scenarioLogic.cam.gameObject.SetActive(true);
			Singleton<PlayerModelAligner>.Instance.StopAllCoroutines();
			mCutSceneAnimator.SetInteger("SetState", -1);
			mCutSceneCamParent.gameObject.SetActive(false);
			DoSetupForNextTutorial();
			pPlayer._EnableBallApproach = false;
			QualityManager._CanChangeQuality = true;
		}
		else if(inTutorial.name == "TutorialSwipe")
		{
			string inEvent = string.Format(CGAnalyticEventsData.pInstance._TutorialStepCompleted, 1);
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, inEvent);
			pTutorialAnimWindow._OnAnimationDone.AddListener(OnTutorialWindowAnimDone);
		}
		else if (inTutorial.name == "TutorialCurl")
		{
			string inEvent = string.Format(CGAnalyticEventsData.pInstance._TutorialStepCompleted, 2);
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, inEvent);
		}
		else if (inTutorial.name == "TutorialvsBot")
		{
			SetActiveSwipeParticles(false);
			SetActiveFingerGesture(false);

			if (mCutSceneAnimator != null)
			{
				SelneRa.ResourceManager.Unload(_CutScenePrefabPath);
				SelneRa.ResourceManager.UnloadUnusedAssets();
			}

			if (mCutSceneCamParent != null)
			{
				Destroy(mCutSceneCamParent.gameObject);
			}
			UnSubscribeEvenst();
			_MatchLogic.DeInitialize();
			StopAllCoroutines();
			
			StageManager.SetMode(StageManager.Mode.PvP);
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel,
				CGAnalyticEventsData.pInstance._FirstMatchMaking);

			pTutorialPanel._TutorialWindow._OnAnimationDone.RemoveListener(OnTutorialWindowAnimDone);
			pTutorialAnimWindow._OnAnimationDone.RemoveListener(OnTutorialWindowAnimDone);
			pTutorialPanel.ApplyTutorialSizeSettings(false);
			
			pTutorialPanel.SetTutorialCompleteAnim(false);
			UserData.AddData(_RestartBasicsTutorialKey, 1);
			
			UserData.OnPlayerPicIsUpdated += OnPlayerPickDone;
			StartCoroutine(UserData.TakePlayerPic(true));
			
			UserData.Save();
			
			#if UNITY_IOS || UNITY_ANDROID
			// Log tutorial complete in FBAnalytics.
			Dictionary<string, object> csParameters = new Dictionary<string, object>();
			csParameters["fb_content_id"] = UserData.GetPlayerID();
			csParameters["fb_success"] = 1;			
			FB.LogAppEvent("fb_mobile_tutorial_completion", null, csParameters);
			#endif
			
			CGAdjustAnalytics.SendCustomEvent("ADJUST_EVENT_TOKEN");
		}
	}

	void OnPlayerPickDone(Texture inTexture)
	{
		UserData.OnPlayerPicIsUpdated -= OnPlayerPickDone;

		// Moving to 1v1 lobby scene directly.
		DalvarenFSM.pInstance.ChangeState("OneVsOne");
		KOTournamentManager.CurrentTier = 0;
		UiStageSelection.TriggerOnStageSelectionEvent(mArena._Arena[0]);
	}

	void OnTutorialWindowAnimOut()
	{
		if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialSwipe") && mCurrentScenario == "ScenarioFlick")
		{
			StartCoroutine(PrepareScenario(0.1f));
			StartTutorial("TutorialSwipe", 0.15f);
			pTutorialAnimWindow._OnAnimationDone.RemoveListener(OnTutorialWindowAnimDone);
		}
		
		if(mCurrentScenario == "Scenario_Goal3")
		{
			pTutorialAnimWindow._OnAnimationDone.RemoveListener(OnTutorialWindowAnimDone);
			StartTutorial("TutorialvsBot", 0.2f);
		}
	}

	void OnTutorialWindowAnimIn()
	{
		StartCoroutine(PrepareScenario(1.3f));
	}

	void HandleOnTutorialStarted(Tutorial inTutorial)
	{
		if (inTutorial.name.Equals("TutorialSwipe"))
		{
			string inEvent = string.Format(CGAnalyticEventsData.pInstance._TutorialStepStarted, 1);
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, inEvent);
			pTutorialPanel._HideOnTutorialComplete = false;
		}
		else if (inTutorial.name.Equals("TutorialCurl"))
		{
			string inEvent = string.Format(CGAnalyticEventsData.pInstance._TutorialStepStarted, 2);
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, inEvent);
			pTutorialPanel._HideOnTutorialComplete = false;
		}
		else
		{
			pTutorialPanel._HideOnTutorialComplete = true;
		}
		
		if (inTutorial.name == "TutorialvsBot")
		{
			pTutorialPanel.SetTutorialCompleteAnim(true);
		}
	}

	void OnTutorialWindowAnimDone(Anim3D inAnim, string inName)
	{
		if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialWelcomeGuest"))
		{
			return;
		}

		if (inName.Contains("Show"))
		{
			OnTutorialWindowAnimIn();
		}

		if (inName.Contains("Go"))
		{
			OnTutorialWindowAnimOut();
		}
	}

	void LoadSettings()
	{
		MultiplayerBotManager.pInstance.Init();
		ResourceManager.Load("onevsonedata.unity3d/OneVsOne", OnSettingLoadEvent,
			ResourceManager.ResourceType.Object);
		ResourceManager.Load(_FTUEBotScenariosPath, OnFTUEBotScenariosLoaded,
			ResourceManager.ResourceType.AssetBundle);
	}

	void LoadBotImages()
	{
		for (int i = 0; i < _BotInfo.Count; i++)
		{
			ResourceManager.Load(_BotImagesPath + "/Bot_" + (i + 1), OnBotImageLoaded, ResourceManager.ResourceType.Object,
				i);
		}
	}

	void OnBotImageLoaded(ResourceEvent inEvent, string inPath, object inObject, object inUserdata)
	{
		if (inEvent == ResourceEvent.COMPLETE)
		{
			int index = (int)inUserdata;
			if (_BotInfo != null)
			{
				_BotInfo[index].pBotImage = inObject as Texture;
			}
			
			if (index == _BotInfo.Count - 1)
			{
				int botIndex = UserData.GetInt(_UnloadBotImagesKey, -1);
				if (botIndex >= 0 && botIndex < _BotInfo.Count)
				{
					_BotInfo.RemoveAt(botIndex);
				}
			}
		} else if (inEvent == ResourceEvent.FAILED)
		{
			CGDebug.LogError("Failed to add bot image" + inPath, CGDebug.Mask.None, CGDebug.Priority.High);
		}
	}

	void OnSettingLoadEvent(ResourceEvent inEvent, string inPath, object inObject, object inUserdata)
	{
		if (inEvent == ResourceEvent.COMPLETE)
		{
			mArena = inObject as CGMatchArenaSettings;
		}
		else if(inEvent == ResourceEvent.FAILED)
		{
			CGDebug.LogError("Failed to load the setting" + inPath, CGDebug.Mask.None, CGDebug.Priority.High);
		}
	}

	void OnFTUEBotScenariosLoaded(ResourceEvent inEvent, string inPath, object inObject, object inUserdata)
	{
		if (inEvent == ResourceEvent.COMPLETE)
		{
			mFTUEBotScenarios = ((AssetBundle) (inObject)).LoadAllAssets<ScenarioData>().ToList();
		}
		else if (inEvent == ResourceEvent.FAILED)
		{
			CGDebug.LogError("Failed to load FTUE bot scenarios at path " + inPath, CGDebug.Mask.None,
                             CGDebug.Priority.High);
		}
	}
	
	void HandleOnKick()
	{
		// Explicitly disabling the swipe as having multiple handlers will make imposable to manage.
		SetActiveSwipeParticles(false);
		SetActiveFingerGesture(false);
	}

	void HandleOnMatchEnded()
	{
		Singleton<PlayerModelAligner>.Instance.SetPositionMode(PositionMode.FTUE);
		Singleton<PlayerModelAligner>.Instance.PlayFTUEWinAnimation();
		Singleton<GuiManager>.Instance.tutorialPanel.HideGoalsPanel();
		_MatchLogic.DisableNPCnPlayer();
		mCutSceneCamParent.gameObject.SetActive(true);
		mCutSceneAnimator.SetInteger("SetState", 1);
		pTutorialPanel._ShotfeedbackPanel.Hide(true);
		pTutorialPanel._TutorialWindow._OnAnimationDone.AddListener(OnTutorialWindowAnimDone);
		pTutorialPanel.HideGoalsPanel();
	}

	void UnSubscribeEvenst()
	{
		Singleton< TutorialManager >.Instance.OnTutorialFinsihed -= HandleOnTutorialFinished;
		Singleton< TutorialManager >.Instance.OnTutorialStarted -= HandleOnTutorialStarted;
		MatchLogic.OnMatchEnded -= HandleOnMatchEnded;
		ScenarioLogic.OnKick -= HandleOnKick;
		Goal.OnGoal -= HandleOnGoal;
		Goal.OnMiss -= HandleOnMiss;
		ScenarioLogic.OnScenarioStart -= HandleOnScenarioStart;
		_MatchLogic.scenarioLogic.OnScenarioComplete -= HandleOnScenarioComplete;
		pPlayer.OnApproachAnimationComplete -= OnApproachAnimationComplete;
		MatchLogic.RemoveStageLoadedEvent(HandleOnStageDataReady);
	}
	
	#region StageAndCameraSetup
	
	void PrepareMatch()
	{
		StageManager.SetCustomMatchData(Singleton<SHBasicsTutorialFlowManager>.Instance._BasicsTutorialData);
		StageManager.CurrentMatchType = MatchData.Type.FTUE;

		if (Singleton<SHBasicsTutorialFlowManager>.Instance._BasicsTutorialData != null)
		{
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel,
				"loading_tutorial_stage");
			Singleton<SHBasicsTutorialFlowManager>.Instance._MatchLogic.Initialize(Singleton<SHBasicsTutorialFlowManager>.Instance._BasicsTutorialData, string.Empty, true);
		}
	}

	void HandleOnStageDataReady()
	{
		CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel,
			"tutorial_stage_ready");

		GuiManager.HideTransitionPanel();
		SetActiveSwipeParticles(false);

		mCutSceneCamParent.SetActive(true);
		mCutSceneAnimator.speed = 0;
		mCutSceneAnimator.SetInteger("SetState", 0);
		_MatchLogic.scenarioLogic.cam.gameObject.SetActive(false);
		AvatarManager.pCurrentPlayer.gameObject.SetActive(false);
		pPlayer.ballRigidbody.GetComponent<Renderer>().enabled = false;

		CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel,
			CGAnalyticEventsData.pInstance._InitialLoadingComplete);
		
		AvatarSelection.OnAvatarSelectionHide = OnSelectingAvatar;
		
		CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel,
			"load_avatar_selection");
		
		AvatarSelection.ShowPanel();
		
		_TutWait._IsReady = true;

		if (OnTutorialStageLoaded != null)
		{
			OnTutorialStageLoaded.Invoke();
		}
	}

	IEnumerator WaitForAnimationEndEvent()
	{
		if (mCutSceneAnimator != null)
		{
			mCutSceneAnimator.speed = 1.8f;
			yield return new WaitUntil(() => mCutSceneAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.45f);
			
			StartTutorial("TutorialWelcomeGuest");
			// here start cut scene
			mCutSceneAnimator.speed = 1f;
			
			pTutorialAnimWindow._OnAnimationDone.AddListener(OnTutorialWindowAnimDone);
			string inText = string.Format(CGAnalyticEventsData.pInstance._TutorialStepStarted, 0);
			// sending the tutorial start event.
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, inText);
		}
	}

	IEnumerator JoinTournament(CGMatchArenaSettings.CGMatchAreana inArena)
	{
		yield return new WaitUntil(() => CGMultiplayerManager.mIsInLobby);
		Dictionary<string, object> roomProps = new Dictionary<string, object>()
		{
			{"MNSL", 5},
			{"MXSL", 10},
			{"SI", inArena._Id},
		};

		CGMultiplayerManager.JoinOrCreateRoom(roomProps, inArena._PlayersCount, false, false);
	}

	void OnSelectingAvatar()
	{
		CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel,
			CGAnalyticEventsData.pInstance._AvatarSelection);
		
		AvatarManager.pCurrentPlayer.gameObject.SetActive(true);
		pPlayer.OnApproachAnimationComplete += OnApproachAnimationComplete;
		pTutorialPanel._ShotfeedbackPanel.Show(true);
		pTutorialPanel._ShotfeedbackPanel.Deinit();

		pPlayer.ballRigidbody.GetComponent<Renderer>().enabled = true;
		pPlayer._EnableBallApproach = false;
		
		mCutSceneAnimator.speed = 1.0f;
		StartCoroutine(WaitForAnimationEndEvent());
	}
	#endregion

	#region Handling Bot Info

	public static BotInfo GetRandomBotInfo()
	{
		BotInfo info = null;
		if (Instance != null && Instance._BotInfo != null && Instance._BotInfo.Count > 0)
		{
			info = Instance._BotInfo[Random.Range(0, Instance._BotInfo.Count)];
		}
		return info;
	}

	public static Texture GetRandomBotTexture()
	{
		Texture botImage = null;
		if (Instance != null && Instance._BotInfo != null && Instance._BotInfo.Count > 0)
		{
			int index = Random.Range(0, Instance._BotInfo.Count);
			botImage = Instance._BotInfo[index].pBotImage;
			Instance._BotInfo.RemoveAt(index);
			
			UserData.AddData(_UnloadBotImagesKey, index);
			UserData.Save();
		}
		return botImage;
	}
	
	public static bool FinishedBotMatches()
	{
		bool unload = (UserData.pInstance.GetPlayersTotalMatches() >= 2) && (UserData.GetInt(_UnloadBotImagesKey, -1) == 100);
		
		return unload;
	}

	public static void SetBotImageUnloadKey()
	{
		if (UserData.GetInt(_UnloadBotImagesKey, -1) != 100 && UserData.pInstance.GetPlayersTotalMatches() >= 2)
		{
			UserData.AddData(_UnloadBotImagesKey, 100);
			UserData.Save();
			ClearBotImages();
		}
	}

	public static bool CanUnloadFTUEBotScenarios()
	{
		bool inUnload = false;
		if (Instance != null && Instance.mFTUEBotScenarios.Count > 0)
		{
			inUnload = true;
		}

		return inUnload;
	}
	
	public static void ClearBotImages()
	{
		Instance._BotInfo.Clear();
	}

	public static void ClearScenarios()
	{
		Instance.mFTUEBotScenarios.Clear();
	}

	public static Texture GetBotTextureFor(string inBotName)
	{
		Texture botImage = null;
		if (Instance != null && Instance._BotInfo != null && Instance._BotInfo.Count > 0)
		{
			var botInfo = Instance._BotInfo.Find(p => p._BotName == inBotName);
			if (botInfo != null)
			{
				botImage = botInfo.pBotImage;
			}
		}

		return botImage;
	}

	public static string GetNameForBot(string inBotImageName)
	{
		string inBotName = "Peter";
		if (Instance != null && Instance._BotInfo != null && Instance._BotInfo.Count > 0)
		{
			var botInfo = Instance._BotInfo.Find(p => p.pBotImage.name == inBotImageName);
			if (botInfo != null)
			{
				inBotName = botInfo._BotName;
			}
		}

		return inBotName;
	}

	public static string GetRandomBotName()
	{
		string botName = "Peter";
		if (Instance != null && Instance._BotInfo != null && Instance._BotInfo.Count > 0)
		{
			int index = Random.Range(0, Instance._BotInfo.Count);
			int rangeIndex = UserData.GetInt(_UnloadBotImagesKey, -1);
			
			while (index == rangeIndex && rangeIndex >= 0 && Instance._BotInfo.Count > 1)
			{
				index = Random.Range(0, Instance._BotInfo.Count);
			}

			botName = Instance._BotInfo[index]._BotName;
			
			UserData.AddData(_UnloadBotImagesKey, index);
			UserData.Save();
		}

		return botName;
	}

	#endregion
	
	#region Handling FTUE bot match data

	public static List<MatchScenarioData> GetFTUEBotScenarios()
	{
		List<MatchScenarioData> scenarios = new List<MatchScenarioData>();
		if (Instance != null && Instance.mFTUEBotScenarios.Count > 0)
		{
			for (int i = 0; i < Instance.mFTUEBotScenarios.Count; i++)
			{
				MatchScenarioData matchScenarioData = new MatchScenarioData();
				matchScenarioData.MatchID = 0;
				int random_scenario = Random.Range(0, Instance.mFTUEBotScenarios.Count);
				
				var scenario = scenarios.Find(p => p.ScenarioID == random_scenario);
				if (scenario != null)
				{
					while (scenario.ScenarioID == random_scenario)
					{
						random_scenario = Random.Range(0, Instance.mFTUEBotScenarios.Count);
					}
				}
				
				matchScenarioData.ScenarioID = random_scenario;
				scenarios.Add(matchScenarioData);
			}
		}
		else
		{
			scenarios = ScenarioManager.pInstance.GetRandomEasyScenarios(Stage.Street);
		}
		
		return scenarios;
	}

	#endregion
	
	#region Handling FTPU match data
	public static MatchData GetFTUEMatchData()
	{
		MatchData matchData = ScriptableObject.CreateInstance<MatchData>();

		matchData.stage = (Stage) Instance.mArena._Arena[0]._Id;
		matchData.stageModel = matchData.stage.ToString().ToLower() + ".unity3d/" + matchData.stage.ToString();
		matchData.scenarios = new List<ScenarioData>();
		StageManager.currentStage = matchData.stage;
		
		for (int i = 0; i < Instance.mFTUEBotScenarios.Count; i++)
		{
			matchData.scenarios.Add(Instance.mFTUEBotScenarios[i]);
		}

		matchData.scoreBonus = 0;
		matchData.id = -1;
		matchData.type = MatchData.Type.RealTimeMultiplayer;
		
		StageManager.SetCustomMatchData(matchData);
		AudioController.PlayVO(new[] {"VO_Lets_Do_This_3", "VO_May_The_Games_Begin_4"});
		
		return matchData;
	}
	#endregion

	public void SubscribeEvents()
	{
		Singleton< TutorialManager >.Instance.OnTutorialFinsihed += HandleOnTutorialFinished;
		Singleton< TutorialManager >.Instance.OnTutorialStarted += HandleOnTutorialStarted;
		ScenarioLogic.OnScenarioStart += HandleOnScenarioStart;
		_MatchLogic.scenarioLogic.OnScenarioComplete += HandleOnScenarioComplete;
		Goal.OnGoal += HandleOnGoal;
		Goal.OnMiss += HandleOnMiss;
		ScenarioLogic.OnKick += HandleOnKick;
		MatchLogic.OnMatchEnded += HandleOnMatchEnded;
		MatchLogic.AddStageLoadedEvent (HandleOnStageDataReady);
	}

	public void InitiateBasicsTutorials()
	{
		ResourceManager.Load(_CutScenePrefabPath, OnCutSceneCameraLoaded,
			ResourceManager.ResourceType.Object);
	}

	public void InitiatevsBotTutorial( CGMatchArenaSettings.CGMatchAreana inArena )
	{
		StartCoroutine(JoinTournament(inArena));
	}

	public void ShowSwipeParticles(bool swipe)
	{
		if (swipe)
		{
			_SwipeParticles.transform.parent = pPlayer.ghostBall.transform;
			_SwipeParticles.transform.localPosition = _SwipeParticlesOffset;

			_SwipeParticles.transform.localRotation = Quaternion.Euler(Vector3.zero);
			_SwipeParticles.transform.localScale = Vector3.one;
		}
		else
		{
			_CurlParticles.transform.parent = pPlayer.ghostBall.transform;
			_CurlParticles.transform.localPosition = _CurlParticlesOffset;

			_CurlParticles.transform.localRotation = Quaternion.Euler(Vector3.zero);
			_CurlParticles.transform.localScale = Vector3.one;
		}

		_SwipeParticles.SetActive(swipe);
		_CurlParticles.SetActive(!swipe);
	}

	public void SetActiveSwipeParticles(bool inActive)
	{
		_SwipeParticles.transform.parent = transform;
		_CurlParticles.transform.parent = transform;
		
		_SwipeParticles.SetActive(inActive);
		_CurlParticles.SetActive(inActive);
	}

	public void ShowFingerGestures(bool swipe)
	{
		pHandAnim.gameObject.SetActive(true);

		if (swipe)
		{
			pHandAnim.SetInteger("SetTutorial", 0);
		}
		else
		{
			pHandAnim.SetInteger("SetTutorial", 1);
		}
	}

	public void SetActiveFingerGesture(bool active)
	{
		pHandAnim.gameObject.SetActive(active);
	}

	[System.Serializable]
	public class BotInfo
	{
		public string _BotName;
		
		private Texture mBotImage;

		public Texture pBotImage
		{
			get
			{
				return mBotImage;
			}
			set
			{
				mBotImage = value;
			}
		}

	}
}
