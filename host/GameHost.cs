// The start: Unity's part of running the game. It builds the start scene's root objects with their real
// components, registers how "mainscene" is built, starts the game-server stand-in and runs the player loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Avatar;
using SelneRa.UI;
using UnityEngine;

public static partial class GameHost
{
	public static GameServer.Server pServer { get; private set; }

	// Runs on the player's data folder once the engine has opened it and before the game reads it: the
	// tests give a new folder the save of a player who has been through the first-time tutorial.
	public static Action<string> pOnDataFolderOpened;

	// Resets the engine to a fresh process with its data in dataPath, starts the server the product
	// config points at, and builds the start scene. The frames run with Step/RunUntil.
	public static void Start(string dataPath)
	{
		Stop();
		EngineLoop.Reset(dataPath);
		ResetGameStatics();
		Facebook.Unity.FB.Restart();
		if (pOnDataFolderOpened != null)
			pOnDataFolderOpened(dataPath);
		pServer = new GameServer.Server(ServerPort());
		pServer.Start();
		EngineLoop.RegisterScene("mainscene", BuildMainScene);
		BuildStartScene();
	}

	// The app closed as a phone closes it: sent to the background first (where the game saves), then quit:
	// OnApplicationQuit to every script in a last frame.
	public static void Close()
	{
		EngineLoop.Pause();
		Application.Quit();
		EngineLoop.Step();
	}

	public static void Stop()
	{
		if (pServer != null)
		{
			pServer.Dispose();
			pServer = null;
		}
	}

	public static string pCurrentState
	{
		get { return DalvarenFSM.pInstance != null && DalvarenFSM.pInstance.current != null ? DalvarenFSM.pInstance.current.name : null; }
	}

	// A first launch: the home state waits while a step of the first-time tutorial is on.
	public static bool pInTutorial
	{
		get { return pCurrentState == "Home" && Singleton<TutorialManager>.HasInstance() && Singleton<TutorialManager>.Instance.IsTutorialActive; }
	}

	// Runs frames until the state machine is in the given state; false when the frame limit comes first.
	public static bool RunUntilState(string state, int maxFrames)
	{
		return EngineLoop.RunUntil(() => pCurrentState == state, maxFrames);
	}

	// A fresh process starts the game's static fields over too: each gets back the value the first start found,
	// a collection as one with the same items (a read-only one emptied and refilled). A test calls it at its end
	// so that what follows finds no listeners of its objects.
	static List<KeyValuePair<FieldInfo, object>> sGameStatics;

	public static void ResetGameStatics()
	{
		if (sGameStatics == null)
		{
			sGameStatics = new List<KeyValuePair<FieldInfo, object>>();
			foreach (Type type in typeof(UiStartup).Assembly.GetTypes())
			{
				if (type.ContainsGenericParameters)
					continue;
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!field.IsLiteral)
						sGameStatics.Add(new KeyValuePair<FieldInfo, object>(field, Copy(field.GetValue(null))));
			}
			return;
		}
		foreach (KeyValuePair<FieldInfo, object> pair in sGameStatics)
		{
			if (!pair.Key.IsInitOnly)
				pair.Key.SetValue(null, Copy(pair.Value));
			else if (pair.Value is System.Collections.IList && !(pair.Value is Array))
			{
				System.Collections.IList list = (System.Collections.IList)pair.Key.GetValue(null);
				list.Clear();
				foreach (object item in (System.Collections.IList)pair.Value)
					list.Add(item);
			}
			else if (pair.Value is System.Collections.IDictionary)
			{
				System.Collections.IDictionary dictionary = (System.Collections.IDictionary)pair.Key.GetValue(null);
				dictionary.Clear();
				foreach (System.Collections.DictionaryEntry entry in (System.Collections.IDictionary)pair.Value)
					dictionary[entry.Key] = entry.Value;
			}
		}
	}

	static object Copy(object value)
	{
		if (value is System.Collections.ICollection && !(value is Array) && value.GetType().GetConstructor(Type.EmptyTypes) != null)
		{
			object copy = Activator.CreateInstance(value.GetType());
			if (value is System.Collections.IDictionary)
				foreach (System.Collections.DictionaryEntry entry in (System.Collections.IDictionary)value)
					((System.Collections.IDictionary)copy)[entry.Key] = entry.Value;
			else if (value is System.Collections.IList)
				foreach (object item in (System.Collections.IList)value)
					((System.Collections.IList)copy).Add(item);
			return copy;
		}
		return value is Array ? ((Array)value).Clone() : value;
	}

	// The port of the game-server stand-in is a setting of the shipped product config, not an address in the code.
	public static int ServerPort()
	{
		string appName = ProductSettings.pInstance._AppName;
		string xml = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", appName + ".xml"));
		return int.Parse(Regex.Match(xml, @"http://127\.0\.0\.1:(\d+)/").Groups[1].Value);
	}

	#region Start scene

	static void BuildStartScene()
	{
		GameObject startup = Root("Startup");
		startup.AddComponent<UiStartup>();
		startup.SetActive(true);

		GameObject services = Root("Services");
		services.AddComponent<SelneRa.Facebook.FacebookManager>();
		services.AddComponent<QualityManager>();
		services.AddComponent<MemoryManager>();
		services.AddComponent<LogConsole>();
		UnityEngine.Object.DontDestroyOnLoad(services);
		services.SetActive(true);

		BuildUi();
	}

	// [UI]: the GuiManager with its anchors, popup and transition panels. Kept across the level load.
	static void BuildUi()
	{
		GameObject ui = Root("[UI]");
		// The UI root stands apart from the pitch, so its widgets' colliders never touch the ball.
		ui.transform.position = new Vector3(0f, 10000f, 0f);
		GuiManager gui = ui.AddComponent<GuiManager>();
		Transform anchor = Child(ui, "Anchor").transform;
		gui._Root = anchor.gameObject;
		gui._StatePanels = Child(anchor, "StatePanels").transform;
		gui._OverlayPanels = Child(anchor, "OverlayPanels").transform;
		gui.popupPanel = Add<PopupPanel>(Child(gui._OverlayPanels, "Popup"));
		gui.popupPanel.btnOkay = gui.popupPanel._OkayButtonUI.gameObject;
		gui.popupPanel.btnCancel = gui.popupPanel._CancelButtonUI.gameObject;
		gui._TransitionPanel = Add<UiTransitionPanel>(Child(gui._OverlayPanels, "Transition"));
		gui._EffectsPanel = Add<EffectsPanel>(Child(gui._OverlayPanels, "Effects"));
		gui._PurchaseConfirmationPanel = Add<PurchaseConfirmationPanel>(Child(gui._OverlayPanels, "PurchaseConfirmation"));
		gui._PurchaseConfirmationPanel.btnOkay.AddComponent<BoxCollider>();
		gui._PurchaseConfirmationPanel.btnCancel.AddComponent<BoxCollider>();
		gui._VideoRewardPopupPanel = BuildVideoRewardPopup(Child(gui._OverlayPanels, "VideoRewardPopup"));
		// The tutorials' panel over the others: the first-time tutorial's windows, the highlights' arrow and masks.
		GameObject tutorialPanel = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Panel - Tutorial"), gui._OverlayPanels, false);
		tutorialPanel.name = "Panel - Tutorial";
		gui.tutorialPanel = tutorialPanel.GetComponent<TutorialPanel>();
		UnityEngine.Object.DontDestroyOnLoad(ui);
		ui.SetActive(true);
	}

	// The thank-you popup after a video ad or a follow: one reward widget (icon and amount) made from its template.
	static VideoAdRewardPopup BuildVideoRewardPopup(GameObject go)
	{
		VideoAdRewardPopup popup = Add<VideoAdRewardPopup>(go);
		Add<CGWidget>(popup._RewardWidgetTemplate);
		popup._RewardWidgetTemplate.SetActive(false);
		popup._PlusSign.AddComponent<UILabel>().text = "+";
		popup._PlusSign.SetActive(false);
		popup.btnOkay.AddComponent<BoxCollider>();
		popup.lblOkayText.transform.SetParent(popup.btnOkay.transform, false);
		popup.lblCancleText.transform.SetParent(popup.btnCancel.transform, false);
		var icons = new List<VideoAdRewardPopup.RewardIcons>();
		foreach (VideoRewardTypes type in Enum.GetValues(typeof(VideoRewardTypes)))
		{
			icons.Add(new VideoAdRewardPopup.RewardIcons { _Type = type, _Icon = new Texture2D { name = type.ToString() } });
		}
		popup._RewardIcons = icons.ToArray();
		return popup;
	}

	#endregion

	#region Main scene

	// The state machine's states, in order: the first is the default. Each child is named as StateBase
	// expects ("<state>Logic").
	static readonly string[] States = { "Home", "MainMenu", "Career Map", "Locker Room", "Single Player", "Post Match", "OneVsOne", "KOTournament", "ChallengeFriends", "Blitz Pre Match", "Blitz" };

	static void BuildMainScene()
	{
		Root("[CONTENT]").SetActive(true);

		GameObject fsm = BuildStateMachine();
		GameObject panels = BuildMainPanels();
		GameObject managers = BuildManagers();

		CareerMapPanel careerMapPanel = panels.GetComponentInChildren<CareerMapPanel>(true);
		CareerMapLogic careerMapLogic = fsm.GetComponentInChildren<CareerMapLogic>(true);
		careerMapLogic.careerMapPanel = careerMapPanel;
		careerMapPanel._CareermapLogic = careerMapLogic;
		careerMapLogic._CareerMap = managers.GetComponentInChildren<CareerMap>(true);
		careerMapLogic._CareerMapHud = panels.GetComponentInChildren<UICareerHud>(true);
		// The tutorial that highlights the map's first level, a child of the TutorialManager: its target lies
		// over level 1 on the map panel.
		Tutorial firstLevel = Child(managers, "TutorialHighlightSagaFirstLevel").AddComponent<Tutorial>();
		firstLevel.target = Child(careerMapPanel.gameObject, "FirstLevelHighlight").AddComponent<BoxCollider>();
		UiTopBar settingsTopBar = panels.GetComponentInChildren<UiTopBar>(true);
		settingsTopBar._Settings.onClick.Add(new EventDelegate { target = settingsTopBar, methodName = "OnClickSettings" });
		// The more-games button sits on the career map's HUD.
		GameObject moreGamesButton = managers.GetComponentInChildren<MoreGamesManager>(true)._MoreGamesButton;
		moreGamesButton.transform.SetParent(careerMapLogic._CareerMapHud.transform, false);
		moreGamesButton.AddComponent<BoxCollider>();
		GameObject match = BuildMatch(fsm, managers);
		BuildFriendPlay(fsm, panels, managers, match);
		BuildSocial(panels);

		// Awake order as the scene has it: the state machine first, since managers read its instance.
		fsm.SetActive(true);
		panels.SetActive(true);
		managers.SetActive(true);
		ActivateMatch(match);
	}

	// The panels mainscene holds itself (GuiSingletons with no bundle path), under [UI]/Anchor/StatePanels.
	static GameObject BuildMainPanels()
	{
		GameObject panels = Child(GuiManager.Instance._StatePanels, "MainScenePanels");
		panels.SetActive(false);
		Add<CareerMapPanel>(Child(panels, "CareerMapPanel"));
		Add<UiCommonBackground>(Child(panels, "UiCommonBackground"));
		UiTopBar topBar = Add<UiTopBar>(Child(panels, "UiTopBar"));
		Button(topBar, "GoldButton", "OnGoldClick");
		Button(topBar, "CashButton", "OnCashClick");
		topBar._ProfilPic.gameObject.AddComponent<BoxCollider>();
		EventDelegate.Add(topBar._ProfilPic.gameObject.AddComponent<UIButton>().onClick, topBar.OnProfileClick);
		UICareerHud careerHud = Add<UICareerHud>(Child(panels, "UICareerHud"));
		careerHud._GiftsCount = Add<GiftsCount>(Child(careerHud.gameObject, "GiftsCount"));
		careerHud._GiftsCount._GiftType = "ENERGY";
		careerHud._BackButton.onClick.Add(new EventDelegate { target = careerHud, methodName = "OnBack" });
		// The HUD's leaderboard button opens the event leaderboard.
		Button(careerHud, "LeaderboardButton", "OnLBClicked");
		UiMainMenu menu = Add<UiMainMenu>(Child(panels, "UiMainMenu"));
		menu._ModeUnlockPopUp = Add<ModeUnlockPopUp>(Child(menu.gameObject, "ModeUnlockPopUp"));
		Add<UiBottomBar>(Child(panels, "UiBottomBar"));
		// The top bar's energy button opens the shop on its energy tab, as the bar's view wires it.
		topBar._EnergyBtn.onClick.Add(new EventDelegate { target = topBar, methodName = "OnEnergyBtnClick" });
		// The career HUD's lives, currencies and mode buttons: a panel of its own inside the career HUD, shown with it.
		CareerMapHUD mapHud = Add<CareerMapHUD>(Child(panels.transform.Find("UICareerHud"), "CareerMapHUD"));
		mapHud.isShown = true;
		careerHud.OnDidShow += panel => mapHud.Show(false);
		mapHud._SalePromoButton.transform.SetParent(Child(mapHud.gameObject, "SalePromo").transform, false);
		// The free-video widget: its toggle opens and closes the drawer (In/Out scale it up and down) of energy, coins and cash videos.
		Button(mapHud, "FreeButton", "OnFreeButtonClick");
		mapHud.transform.Find("FreeButton").SetParent(mapHud._FreeRewardWidget.transform, false);
		Transform drawer = mapHud._FreeRewardAnim.transform;
		drawer.SetParent(mapHud._FreeRewardWidget.transform, false);
		drawer.localScale = Vector3.zero;
		mapHud._FreeRewardAnim._Anims.Add(new AnimBase { _Name = "OnClick_In", _AnimateScale = true, _FromScale = Vector3.zero, _ScaleDuration = 0.3f });
		mapHud._FreeRewardAnim._Anims.Add(new AnimBase { _Name = "OnClick_Out", _AnimateScale = true, _ToScale = Vector3.zero, _ScaleDuration = 0.3f });
		foreach (UIButton free in new[] { mapHud._FreeEnergyButton, mapHud._FreeCoinsButton, mapHud._FreeCashButton })
			free.transform.SetParent(drawer, false);
		mapHud._FreeEnergyButton.onClick.Add(new EventDelegate { target = mapHud, methodName = "OnFreeHeartClick" });
		mapHud._FreeCoinsButton.onClick.Add(new EventDelegate { target = mapHud, methodName = "OnFreeCoinsClick" });
		mapHud._FreeCashButton.onClick.Add(new EventDelegate { target = mapHud, methodName = "OnFreeCashClick" });
		BuildVersusPanels(panels);
		return panels;
	}

	// The managers and singletons that mainscene holds.
	static GameObject BuildManagers()
	{
		GameObject managers = Root("Managers");
		Add<Data>(managers);
		Add<TutorialManager>(managers);
		// The first-time tutorial's steps and the select-gears panel's rare-ball highlight, children of the TutorialManager that finds them by name.
		Tutorials(managers, new[] { "TutorialPickPlayer", "TutorialWelcomeGuest", "TutorialSwipe", "TutorialCurl", "TutorialIntroduceGoals", "TutorialvsBot", "TutorialHighlighPremiumBall" });
		// The highlights after a won first match: its bag's slot, the bag's free open, a ball to use, then the first tier.
		// The code that starts each one sets its target.
		foreach (string name in new[] { "TutorialHighlightBagSlot", "TutorialHighlightBagSlotOpenNow", "TutorialPickBall", "TutorialHighlightFirstTier" })
			Child(managers, name).AddComponent<Tutorial>();
		// The other tutorials the game starts by name: each one with a target ends on its tap; the ones the code
		// starts without a target show their text for a few seconds.
		Tutorials(managers, new[] { "TutorialOutOfKicks", "TutorialEquipShirt", "TutorialEquipItem", "TutorialLeaveLocker", "TutorialHighlightUnlockedBall", "TutorialHighlightPostMatchBackBtn", "TutorialHighlightBagSlotActivateTimer", "TutorialVaultUnlock" });
		string[] shown = { "TutorialGoalie", "TutorialKeepGoing", "TutorialObjectiveCompleted", "TutorialMatchInstructions", "TutorialCashWon", "TutorialCollectMorePrizes", "TutorialSpeedFlick", "TutorialMatchBallCompletion" };
		Tutorials(managers, shown);
		foreach (string name in shown)
			managers.transform.Find(name).GetComponent<Tutorial>().time = 3f;
		Add<StageManager>(managers);
		Add<QuestManager>(managers);
		Add<EnergyManager>(managers);
		Add<DailyRewards.DailyRewardsManager>(managers);
		Add<PowerupManager>(managers);
		Add<UiPrefetchManager>(managers);
		Add<FriendManager>(managers);
		Add<CGPurchaseManager>(managers);
		Add<Mannequin>(managers);
		Add<AvPhotoManager>(managers);
		Add<PlayerModelAligner>(Child(managers, "PlayerModelAligner"));
		// The startup popup queue, in the order the notices are offered.
		UserNotifyManager notify = Add<UserNotifyManager>(managers);
		GameObject notices = Child(managers, "UserNotify");
		notify._UserNotifyList.Add(Add<UserNotifyAdminToolRewards>(notices));
		notify._UserNotifyList.Add(Add<UserNotifyDailyRewards>(notices));
		notify._UserNotifyList.Add(Add<SelneRa.Trigger.UserNotifyFreeSpin>(notices));
		notify._UserNotifyList.Add(Add<UserNotifySalePromo>(notices));
		notify._UserNotifyList.Add(Add<UserNotifyTournamentRewards>(notices));
		notify._UserNotifyList.Add(Add<UserNotifyReturningUserRewards>(notices));
		UserNotifyRateUs rateUs = Add<UserNotifyRateUs>(notices);
		rateUs._RateUs = Add<UiRateUs>(Child(GuiManager.Instance._OverlayPanels, "UiRateUs"));
		notify._UserNotifyList.Add(rateUs);
		notify._UserNotifyList.Add(Add<UserNotifyFacebookConnect>(notices));
		notify._UserNotifyList.Add(Add<UserNotifyMoreGames>(notices));
		Add<AvatarManager>(Child(managers, "AvatarManager"));

		GameObject content = Child(managers, "ContentLoader");
		SkinLoader skins = Add<SkinLoader>(content);
		foreach (string id in new[] { "face01", "Female_face01", "face02", "Female_face02" })
		{
			var sets = new List<PlayerType.SkinMaterialSet>();
			foreach (SkinType type in Enum.GetValues(typeof(SkinType)))
			{
				sets.Add(new PlayerType.SkinMaterialSet { _SkinType = type, _SkinMaterial = new Material { name = id + type }, _EyeMaterial = new Material { name = id + type + "Eye" } });
			}
			skins._PlayerTypes.Add(new PlayerType { _ID = id, _SkinMaterialsSet = sets });
		}
		SetField(Add<ContentLoader>(content), "_skinLoader", skins);

		// The career map: one CareerStage prefab per stage, laid along z away from the UI, seen from above by
		// its camera with the screen's x along the map.
		GameObject careerMap = Child(managers, "CareerMap");
		careerMap.transform.position = new Vector3(0f, -1000f, 0f);
		Add<CareerMapAudioManager>(careerMap);
		CareerMap map = Add<CareerMap>(careerMap);
		// The ball that hops from a won level to the next one.
		map._BallMoveAnimPrefab = Resources.Load<GameObject>("Prefabs/BallMoveAnim");
		map._MapAssetBundles = new[] { "careermap.unity3d/Stage1", "careermap.unity3d/Stage2", "careermap.unity3d/Stage3", "careermap.unity3d/Stage4" };
		map._MapCamera.orthographic = true;
		map._MapCamera.orthographicSize = 30f;
		map._MapCamera.transform.localPosition = new Vector3(0f, 100f, 0f);
		map._MapCamera.transform.localRotation = Quaternion.Euler(90f, -90f, 0f);
		// A drag moves the map with the finger: 2.5 x 1/30 s is the camera's 106 units over 1280 pixels.
		map._ScrollSpeedFactor = 2.5f;
		Add<ScenarioManager>(Child(managers, "ScenarioManager"));
		Add<SalePromoManager>(Child(managers, "SalePromoManager"));
		Add<SelneRa.SoccerHeroes.UI.Bag.UIBagController>(Child(managers, "UIBagController"));
		Add<SelneRa.SoccerHeroes.Gameplay.BagSlot.BagSlotsManager>(Child(managers, "BagSlotsManager"));
		Add<UISpinController>(Child(managers, "UISpinController"));
		Add<TimeController>(Child(managers, "TimeController"));
		Add<BulletTime>(Child(managers, "BulletTime"));
		Add<UserInput>(Child(managers, "UserInput"));
		BuildChallengerMannequin(managers);
		BuildChallengerModelAligner(managers);
		Add<CatalogueManager>(Child(managers, "CatalogueManager"));
		JerseyManager jersey = Add<JerseyManager>(Child(managers, "JerseyManager"));
		jersey.jerseyLogic = Add<JerseyLogic>(Child(jersey.gameObject, "Jersey"));
		jersey.jerseyLogic.gameObject.AddComponent<UIPanel>();
		Add<HostSystem>(Child(managers, "HostSystem"));
		Add<MoreGamesManager>(Child(managers, "MoreGamesManager"));
		Add<PurchaseManager>(Child(managers, "PurchaseManager"));
		Add<PauseManager>(Child(managers, "PauseManager"));
		Add<CGNotificationManager>(Child(managers, "CGNotificationManager"));
		// The reminders the device shows while the game is away, and the push service: each schedules its local
		// notification when the app loses focus and cancels it when the app is back.
		GameObject reminders = Child(managers, "LocalNotifications");
		Add<SelneRa.SoccerHeroes.Notification.LNotificationEnergyFull>(reminders);
		Add<SelneRa.SoccerHeroes.Notification.LNotificationBagAvailable>(reminders);
		Add<SelneRa.SoccerHeroes.Notification.LNotificationComeBack>(reminders);
		Add<LNotificationFreeSpin>(reminders);
		Add<SelneRa.PushNotifications.OneSignal.OneSignalWrapper>(reminders);
		Add<BlobShadowManager>(Child(managers, "BlobShadowManager"));
		Add<ScreenshotManager>(Child(managers, "ScreenshotManager"));
		Add<NativeShare>(Child(managers, "NativeShare"));
		Add<RewardManager>(Child(managers, "RewardManager"));
		Add<LongSelectionPanel>(Child(managers, "LongSelectionPanel"));
		Add<TriviaManager>(Child(managers, "TriviaManager"));
		Add<PWFModeManager>(Child(managers, "PWFModeManager"));
		Add<FreeKickManager>(Child(managers, "FreeKickManager"));
		Add<CrowdManager>(Child(managers, "CrowdManager"));
		return managers;
	}

	// Tutorials with their instructions' text key (the name in lower case), told by the host in the mini window: a
	// step with time -1 waits for a tap.
	static void Tutorials(GameObject parent, string[] names)
	{
		foreach (string name in names)
		{
			Tutorial tutorial = Child(parent, name).AddComponent<Tutorial>();
			tutorial.Instructions = name.ToLowerInvariant();
			tutorial.time = name == "TutorialWelcomeGuest" || name == "TutorialvsBot" ? -1f : 0f;
			tutorial._ShowArrow = false;
			tutorial._ShowMiniWindow = true;
			tutorial.isRepeatable = name == "TutorialvsBot";
		}
	}

	static GameObject BuildStateMachine()
	{
		GameObject root = Root("FSM");
		DalvarenFSM fsm = root.AddComponent<DalvarenFSM>();
		var states = new List<DalvarenFiniteState>();
		var keys = new List<string>();
		foreach (string state in States)
		{
			states.Add(new DalvarenFiniteState(state));
			keys.Add(state);
		}
		BuildVersusStates(root, states, keys);
		SetField(fsm, "_states", states);
		SetField(fsm, "_stateKeys", keys);

		GameObject home = State(root, "Home", typeof(HomeLogic));
		Add<WaitList>(home);
		HomeLogic homeLogic = home.GetComponent<HomeLogic>();
		homeLogic._LoginUI = Add<GenericGuiPanel>(Child(home, "LoginUI"));

		State(root, "MainMenu", typeof(MainMenuLogic));
		State(root, "Career Map", typeof(CareerMapLogic));
		State(root, "Locker Room", typeof(LockerRoomLogic));
		State(root, "Single Player", typeof(SinglePlayerLogic));
		State(root, "Post Match", typeof(PostMatchLogic));
		State(root, "OneVsOne", typeof(OneVsOneLogic));
		State(root, "KOTournament", typeof(KOTournamentLogic));
		State(root, "ChallengeFriends", typeof(PlayWithFriendsLogic));
		State(root, "Blitz Pre Match", typeof(BlitzPreMatchLogic));
		State(root, "Blitz", typeof(BlitzLogic));
		return root;
	}

	static GameObject State(GameObject fsm, string state, Type logic)
	{
		GameObject go = Child(fsm, state + "Logic");
		StateBase logicComponent = (StateBase)go.AddComponent(logic);
		logicComponent.stateID = state;
		Wire(logicComponent, 2);
		return go;
	}

	#endregion

	#region Building helpers

	// A new root object, inactive until its components and fields are set (as a loaded scene is).
	static GameObject Root(string name)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	static GameObject Child(GameObject parent, string name)
	{
		return Child(parent.transform, name);
	}

	static GameObject Child(Transform parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go;
	}

	// Adds a component and wires its unset serialized references to blank objects, as the scene's own
	// children would be: widgets, colliders, renderers and plain objects. Missing art is a blank placeholder.
	static T Add<T>(GameObject go) where T : Component
	{
		T component = go.AddComponent<T>();
		Wire(component, 2);
		return component;
	}

	static void Wire(Component component, int depth)
	{
		for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if ((!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) || field.GetValue(component) != null)
					continue;
				Type fieldType = field.FieldType;
				if (fieldType == typeof(GameObject))
				{
					field.SetValue(component, Child(component.gameObject, field.Name));
				}
				else if (typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract && IsViewPart(fieldType))
				{
					GameObject part = Child(component.gameObject, field.Name);
					Component added = fieldType == typeof(Transform) ? part.transform : part.AddComponent(fieldType);
					if (added is UIButton)
						part.AddComponent<BoxCollider>();
					if (depth > 1 && !(added is Transform))
						Wire(added, depth - 1);
					field.SetValue(component, added);
				}
				else if (typeof(UnityEngine.Object).IsAssignableFrom(fieldType) && !typeof(Component).IsAssignableFrom(fieldType) && !typeof(ScriptableObject).IsAssignableFrom(fieldType) && fieldType.GetConstructor(Type.EmptyTypes) != null)
				{
					UnityEngine.Object asset = (UnityEngine.Object)Activator.CreateInstance(fieldType);
					asset.name = field.Name;
					field.SetValue(component, asset);
				}
			}
		}
	}

	// A button of a scene view that its prefab wires to one of the view's methods.
	static void Button(MonoBehaviour view, string name, string method)
	{
		GameObject go = Child(view.gameObject, name);
		go.AddComponent<BoxCollider>();
		EventDelegate.Add(go.AddComponent<UIButton>().onClick, new EventDelegate { target = view, methodName = method });
	}

	// The engine's and NGUI's parts of a view, and the game's own widget helpers.
	static bool IsViewPart(Type type)
	{
		return type.Assembly == typeof(GameObject).Assembly || type == typeof(Anim3D) || type == typeof(CGWidget) || type == typeof(UIProfilePicture2D);
	}

	// Serialized private fields, as the scene file would set them.
	static void SetField(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}

	#endregion
}
