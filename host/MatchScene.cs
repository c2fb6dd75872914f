// The start: the part of "mainscene" that plays a match, as the scene holds it. The "Single Player" state's
// MatchLogic with its ScenarioLogic (kick input), the ball system, goal, goalie, field and fail cameras, and the match's panels:
// the HUD with its pause menu, booster slots, objective, countdown, round-complete and shot feedback, the round-fail and
// out-of-kicks panels, and the "Post Match" state's panel. The stage model, outfits, obstacles and
// collectibles are loaded by the game from their bundles (the defender templates come with the player
// world); the goalie model and the effects are the prefabs the scene refers to (src/Resources/Prefabs).
using System.Collections.Generic;
using UnityEngine;

public static partial class GameHost
{
	// The goal's mouth, in metres: posts at +-GoalHalfWidth on the line z = 0, the bar at GoalHeight.
	const float GoalHalfWidth = 3.66f;
	const float GoalHeight = 2.44f;

	// The match's root, inactive until the managers are awake.
	static GameObject BuildMatch(GameObject fsm, GameObject managers)
	{
		GameObject match = Root("Match");
		MatchLogic matchLogic = match.AddComponent<MatchLogic>();
		matchLogic._OutfitNames = new[] { "DefenderOutfit_Street_Mixed1", "DefenderOutfit_Indoor_Mixed1", "DefenderOutfit_Underground_Mixed1", "DefenderOutfit_OverSea_Mixed1" };
		matchLogic.matchCrowdAudio = Add<CrowdAudioController>(Child(match, "CrowdAudio"));
		matchLogic.matchCrowdAudio.crowdManager = managers.GetComponentInChildren<CrowdManager>(true);
		matchLogic.powerupAudio = Add<PowerupAudioController>(Child(match, "PowerupAudio"));
		matchLogic.animationAudio = Add<AudioToolkitAnimationEvents>(Child(match, "AnimationAudio"));
		matchLogic.spawner = Add<PrototypeSpawner>(Child(match, "Spawner"));

		// The field camera frames the kicker from behind, facing the goal.
		GameObject cameraObject = Child(match, "FieldCamera");
		cameraObject.tag = "MainCamera";
		Camera camera = cameraObject.AddComponent<Camera>();
		camera.fieldOfView = 43.5f;
		FieldCameraController fieldCamera = cameraObject.AddComponent<FieldCameraController>();
		fieldCamera.m_kickCameraOffset = new Vector3(0f, 2.2f, -9f);
		fieldCamera.m_kickCameraPitch = 8f;
		fieldCamera.m_framingBallWeight = Vector3.one;
		matchLogic.mainCamera = camera;
		GameObject failCamera = Child(match, "FailCameraNode");
		failCamera.AddComponent<Camera>().enabled = false;

		Goal goal = BuildGoal(match);
		fieldCamera.m_goal = goal.bottomCenter;
		Wire(fieldCamera, 2);

		GameObject goalieObject = Child(match, "Goalie");
		goalieObject.SetActive(false);
		GoalieController goalie = goalieObject.AddComponent<GoalieController>();
		goalie.goalieModelPrefab = Resources.Load<GameObject>("Prefabs/Goalie");
		Wire(goalie, 2);
		goalie._GoalieRightThreshold.transform.localPosition = new Vector3(GoalHalfWidth - 0.5f, 0f, 0f);
		goalie._GoalieLeftThreshold.transform.localPosition = new Vector3(-GoalHalfWidth + 0.5f, 0f, 0f);
		var goalieOutfits = new List<GoalieController.GoalieStageOutfits>();
		foreach (Stage stage in new[] { Stage.Street, Stage.Indoor, Stage.Underground, Stage.OverSea, Stage.SnowCliff, Stage.National, Stage.International, Stage.Outdoor })
			goalieOutfits.Add(GoalieOutfit(stage));
		goalie._GoalieOutfitsForStages = goalieOutfits.ToArray();

		// The kick input: flicks on screen become kicks of the ball.
		GameObject kick = Child(match, "ScenarioLogic");
		ScenarioLogic scenario = kick.AddComponent<ScenarioLogic>();
		FlickInterpreter flicks = kick.GetComponent<FlickInterpreter>();
		flicks.powerForShortSwipe = 0.4f;
		flicks.powerForLongSwipe = 1.2f;
		scenario.goal = goal;
		scenario.goalieController = goalie;
		scenario.cam = fieldCamera;
		scenario._MatchLogic = matchLogic;
		scenario.matchCrowdAudio = matchLogic.matchCrowdAudio;
		scenario._ObstaclesParent = Add<ObstaclesParent>(Child(match, "Obstacles"));
		foreach (ObstaclesDifficulty difficulty in new[] { ObstaclesDifficulty.Easy, ObstaclesDifficulty.Medium, ObstaclesDifficulty.Hard })
			scenario._ObstaclesPath.Add(new ObstcalesPath { _Type = ObstacleType.WallDefender, _Difficulty = difficulty, _Path = "obstacles.unity3d/WallDefender" });
		scenario._ScenariosCamSettings = ScriptableObject.CreateInstance<ScenarioCamSettings>();
		scenario._ClimaxEffects = Resources.Load<GameObject>("Prefabs/ClimaxEffects");
		scenario._BonusValues = new[] { 5, 10, 15, 20 };
		scenario._FailCam = failCamera.GetComponent<Camera>();
		scenario._TeammatesParent = Child(match, "Teammates").transform;
		scenario._DefendersParent = Child(match, "Defenders").transform;
		scenario._CollectibleParent = Child(match, "Collectibles").transform;
		scenario._ContentObject = Child(match, "Content");
		matchLogic.scenarioLogic = scenario;
		// The ball system finds the kick handler when it wakes, and spends a round of the picked ball on a match's first kick.
		Child(match, "BallSystemManager").AddComponent<SelneRa.SoccerHeroes.Gameplay.Ball.BallSystemManager>();

		BuildMatchPanels(fsm, matchLogic, scenario);

		PowerupManager powerups = managers.GetComponentInChildren<PowerupManager>(true);
		powerups.hud = matchLogic.hud;
		powerups._MatchLogic = matchLogic;
		powerups.powerupAudio = matchLogic.powerupAudio;
		// The effects by type; the bonus shot of a round's climax takes the slot after the golden ball.
		var effects = new List<GameObject>();
		foreach (string effect in new[] { "FireBall", "FreezeBall", "MultiBall", "MagnetBall", "GoldenBall", "BonusShot" })
			effects.Add(Resources.Load<GameObject>("Prefabs/Powerups/" + effect));
		powerups.powerupPrefabs = effects.ToArray();
		// The first-time tutorial's flow: its tutorial stage is played on this match, against the bots it names.
		SHBasicsTutorialFlowManager tutorialFlow = Add<SHBasicsTutorialFlowManager>(Child(managers, "SHBasicsTutorialFlowManager"));
		tutorialFlow._MatchLogic = matchLogic;
		tutorialFlow._TutWait = tutorialFlow.gameObject.AddComponent<SHTutorialWaitList>();
		tutorialFlow._BasicsTutorialData = Resources.Load<MatchData>("Prefabs/BasicsTutorial");
		tutorialFlow._BotInfo = new List<SHBasicsTutorialFlowManager.BotInfo>();
		foreach (string bot in new[] { "Peter", "Carlos", "Yuki" })
			tutorialFlow._BotInfo.Add(new SHBasicsTutorialFlowManager.BotInfo { _BotName = bot });
		// The in-match tutorials' manager; its Awake reads the basics tutorial's manager.
		Add<FTUEManager>(Child(managers, "FTUEManager"));
		// The kicker's poses after a won or lost match.
		PlayerModelAligner aligner = managers.GetComponentInChildren<PlayerModelAligner>(true);
		aligner._WinAnims = new[] { "Win" };
		aligner._LostAnims = new[] { "Lose" };
		QuestManager quests = managers.GetComponentInChildren<QuestManager>(true);
		quests._ObjectivePanel = scenario._ObjectivePanel;
		quests._UiTargetObjective = matchLogic.hud._TargetObjective;
		foreach (CollectibleType type in new[] { CollectibleType.MULTIPLIER_2X, CollectibleType.MULTIPLIER_3X, CollectibleType.GAME_CURRENCY, CollectibleType.CASH_CURRENCY, CollectibleType.ENERGY, CollectibleType.SCORE_100, CollectibleType.SCORE_500, CollectibleType.SCORE_1000, CollectibleType.TIMER_5, CollectibleType.TIMER_10, CollectibleType.DRINK_BOTTLE, CollectibleType.STUDS, CollectibleType.TARGET_BOARD, CollectibleType.BOOSTER_FIRE, CollectibleType.BOOSTER_ICE, CollectibleType.BOOSTER_MULTI })
			quests._BundlePaths.Add(new QuestItemBundlePath { _Type = type, _BundlePath = "collectibles.unity3d/" + type, _IconPath = "collectibleicons.unity3d/" + type });

		return match;
	}

	// The goal: trigger boxes across the mouth in three zones (inner, mid and the outer, three-star zone by
	// the posts), the miss triggers wide of the posts and over the bar, and the star sprites of each zone.
	static Goal BuildGoal(GameObject match)
	{
		GameObject go = Child(match, "Goal");
		Goal goal = go.AddComponent<Goal>();
		goal.bottomCenter = Child(go, "BottomCenter").transform;
		GameObject triggers = Child(go, "GoalTriggers");
		goal._GoalTriggerParent = triggers;
		float[][] zones = { new[] { 0f, 1.2f }, new[] { 1.2f, 2.4f }, new[] { 2.4f, GoalHalfWidth } };
		string[] zoneNames = { "Inner", "Mid", "Outer" };
		goal._TriggeringCollidersParent = new GameObject[3];
		goal.hitVisualizationSprites = new GameObject[3];
		for (int i = 0; i < 3; i++)
		{
			GameObject zone = Child(triggers, zoneNames[i]);
			goal._TriggeringCollidersParent[i] = zone;
			float from = zones[i][0], to = zones[i][1];
			if (from == 0f)
				Trigger(zone, "Center", new Vector3(0f, GoalHeight / 2f, 0.75f), new Vector3(to * 2f, GoalHeight, 1.5f));
			else
			{
				Trigger(zone, "Left", new Vector3(-(from + to) / 2f, GoalHeight / 2f, 0.75f), new Vector3(to - from, GoalHeight, 1.5f));
				Trigger(zone, "Right", new Vector3((from + to) / 2f, GoalHeight / 2f, 0.75f), new Vector3(to - from, GoalHeight, 1.5f));
			}
			GameObject star = Child(go, "HitStars" + (i + 1));
			star.SetActive(false);
			goal.hitVisualizationSprites[i] = star;
		}
		GameObject misses = Child(go, "MissTriggers");
		goal.NoGoalTriggerColliders = new[]
		{
			Trigger(misses, "WideLeft", new Vector3(-GoalHalfWidth - 20.2f, 10f, 2f), new Vector3(40f, 20f, 3f)),
			Trigger(misses, "WideRight", new Vector3(GoalHalfWidth + 20.2f, 10f, 2f), new Vector3(40f, 20f, 3f)),
			Trigger(misses, "OverBar", new Vector3(0f, GoalHeight + 10.2f, 2f), new Vector3(GoalHalfWidth * 2f + 0.4f, 20f, 3f)),
		};
		goal.OuterColliders = new CollisionAnnouncer[0];
		goal.InnerCollider = new CollisionAnnouncer[0];
		BoxCollider junior = Child(go, "OuterColliderJunior").AddComponent<BoxCollider>();
		junior.center = new Vector3(0f, GoalHeight / 2f, 2.2f);
		junior.size = new Vector3(GoalHalfWidth * 2f, GoalHeight, 0.2f);
		goal.OuterColliderJunior = junior;
		return goal;
	}

	static CollisionAnnouncer Trigger(GameObject parent, string name, Vector3 center, Vector3 size)
	{
		GameObject go = Child(parent, name);
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.center = center;
		box.size = size;
		return go.AddComponent<CollisionAnnouncer>();
	}

	// The keeper's kits on a stage: the sets the catalogue ships with the app, one of which differs from the
	// player's shirt, and the Brazil kit, which differs from both when a versus opponent wears the other.
	static GoalieController.GoalieStageOutfits GoalieOutfit(Stage stage)
	{
		var stageOutfits = new GoalieController.GoalieStageOutfits { _Stage = stage };
		foreach (string colour in new[] { "Blue", "Red", "Brazil" })
		{
			var outfit = new GoalieController.GoalieStageOutfits.StageOutfits();
			foreach (var article in new[] { (ArticleType.shirt, "Shirt" + colour), (ArticleType.shorts, "Shorts" + colour), (ArticleType.socks, "Socks" + colour), (ArticleType.shoes, "Shoes" + colour), (ArticleType.hair, "hairDapper") })
				outfit._Outfit.Add(new GoalieController.GoalieStageOutfits.StageOutfits.OutfitData { _Type = article.Item1, _ID = article.Item2 });
			stageOutfits._StageOutfitData.Add(outfit);
		}
		return stageOutfits;
	}

	// The match's panels under [UI]: the HUD (pause menu, objective, multiplier, shot feedback), the
	// scenario's objective, countdown and round-complete panels, the fail panels and the post-match panel.
	static void BuildMatchPanels(GameObject fsm, MatchLogic matchLogic, ScenarioLogic scenario)
	{
		GameObject panels = Child(GuiManager.Instance._StatePanels, "MatchPanels");
		panels.SetActive(false);
		SinglePlayerLogic singlePlayer = fsm.GetComponentInChildren<SinglePlayerLogic>(true);
		PostMatchLogic postMatch = fsm.GetComponentInChildren<PostMatchLogic>(true);

		Hud hud = Add<Hud>(Child(panels, "Hud"));
		hud._PauseBtn.AddComponent<BoxCollider>();
		hud.powerUpPanel = Add<PowerUpPanel>(Child(hud.gameObject, "PowerUpPanel"));
		// The booster slots, one per booster a career match offers, each in its frame in the panel's table; a
		// slot shows its charges, or its price when none are owned, and a tap fires it. The slot's own widget is
		// the one locked while its price can't be paid and after the kick.
		foreach (PowerupType type in new[] { PowerupType.FireBall, PowerupType.FreezeBall, PowerupType.MultiBall, PowerupType.MagnetBall, PowerupType.GoldenBall })
		{
			GameObject slotObject = Child(Child(hud.powerUpPanel._BoosterPanel.gameObject, type + "Slot"), type.ToString());
			PowerupSlot slot = slotObject.AddComponent<PowerupSlot>();
			slot.type = type;
			slot.buttonCollider = slotObject.AddComponent<BoxCollider>();
			slot._LockedWidget = slotObject.AddComponent<CGWidget>();
			slot._Charges = Add<UILabel>(Child(Child(slotObject, "Charges"), "Label"));
			Wire(slot, 2);
		}
		hud.lifeCountPanel = Add<LifeCountPanel>(Child(hud.gameObject, "LifeCountPanel"));
		hud.shotFeedBackPanel = Add<ShotFeedbackPanel>(Child(hud.gameObject, "ShotFeedbackPanel"));
		hud.shotFeedBackPanel._Particles = Resources.Load<GameObject>("Prefabs/ScoreParticles");
		hud.shotFeedBackPanel.goalLabel.transform.SetParent(hud.shotFeedBackPanel.successObject.transform, false);
		hud.mulliganPanel = Add<MulliganPanel>(Child(hud.gameObject, "MulliganPanel"));
		hud._TargetObjective = Add<UiTargetObjective>(Child(hud.gameObject, "TargetObjective"));
		hud._MultiplierPanel = Add<MultiplierPanel>(Child(hud.gameObject, "MultiplierPanel"));
		hud._Multiplier = new UiHudOneVsOne.UiMultiplierAnim();
		GameObject multiplier = Child(hud._MultiplierPanel.gameObject, "Multiplier");
		hud._Multiplier._ParentGO = Child(multiplier, "Meter");
		hud._Multiplier._CurrentMultiplierText = Add<CGWidget>(Child(hud._Multiplier._ParentGO, "Value"));
		hud._Multiplier._Booster = Add<CGWidget>(Child(hud._Multiplier._ParentGO, "Booster"));
		hud._Multiplier._MultiplierAnimComp = Add<Anim3D>(hud._Multiplier._ParentGO);
		hud._Multiplier._Max = Child(hud._Multiplier._ParentGO, "Max");
		hud._OnFireProgress = Add<CGProgressTweener>(Child(multiplier, "OnFireProgress"));
		hud._OnFireProgress._ProgressBar = hud._OnFireProgress.gameObject.AddComponent<UIProgressBar>();
		PauseMenu pause = Add<PauseMenu>(Child(panels, "PauseMenu"));
		pause._PlayerLogic = singlePlayer;
		Buttons(pause._ContinueBtn, pause._RestartBtn, pause._GiveUpBtn, pause._CloseBtn);
		hud._PauseMenu = pause;
		matchLogic.hud = hud;
		scenario.hud = hud;
		scenario.shotFeedbackPanel = hud.shotFeedBackPanel;
		scenario._LifeCountPanel = hud.lifeCountPanel;

		scenario._ObjectivePanel = Add<UiObjectivePanel>(Child(panels, "ObjectivePanel"));
		scenario._ObjectivePanel._CloseButton.AddComponent<BoxCollider>();
		scenario._Countdown = Add<CountDown>(Child(panels, "CountDown"));
		// The round-complete banner pops in, holds its text, then hides itself.
		BonusPopUp roundComplete = Add<BonusPopUp>(Child(panels, "RoundComplete"));
		roundComplete._ContainerAnim._Anims.Add(new AnimBase { _Name = "Show", _AnimateScale = true, _FromScale = Vector3.zero, _ScaleDuration = 0.3f, _MessageTarget = roundComplete.gameObject, _Message = "OnContainerInAnimComplete" });
		roundComplete._ObjectiveCompletedAnim._DefaultAnim = "Show";
		foreach (string anim in new[] { "Show", "ShowRoundBegins" })
			roundComplete._ObjectiveCompletedAnim._Anims.Add(new AnimBase { _Name = anim, _AnimateAlpha = true, _FromAlpha = 0f, _AlphaDuration = 2.5f, _MessageTarget = roundComplete.gameObject, _Message = "HideAndAnimate" });
		scenario._ObjectiveCompletePanel = roundComplete;

		UiRoundFail roundFail = Add<UiRoundFail>(Child(panels, "RoundFail"));
		Buttons(roundFail._RestartBtn, roundFail._GiveUpBtn, roundFail._OutOfKicksBtn, roundFail._VideoAdBtn);
		// One objective per round of a round-based level (two at most in the shipped levels).
		roundFail._RoundsData = new UiRoundFail.RoundData { _Grid = Add<UIGrid>(Child(roundFail.gameObject, "Rounds")), _Objectives = new List<Anim3D>() };
		for (int i = 1; i <= 2; i++)
			roundFail._RoundsData._Objectives.Add(Add<Anim3D>(Child(roundFail._RoundsData._Grid.gameObject, "Round" + i)));
		OutOfKicksPanel outOfKicks = Add<OutOfKicksPanel>(Child(panels, "OutOfKicks"));
		outOfKicks._Hud = hud;
		Buttons(outOfKicks._BuyBtn, outOfKicks._GiveUpBtn);
		outOfKicks._WatchAd.gameObject.AddComponent<BoxCollider>();
		singlePlayer.match = matchLogic;
		singlePlayer._RoundFailPanel = roundFail;
		singlePlayer._OutOfKicksPanel = outOfKicks;

		PostMatchPanel postMatchPanel = Add<PostMatchPanel>(Child(panels, "PostMatch"));
		postMatchPanel._SinglePlayerLogic = singlePlayer;
		foreach (UIButton button in new[] { postMatchPanel.nextMatchButton, postMatchPanel.replayButton, postMatchPanel.celebrationButton })
			Add<UILabel>(Child(button.gameObject, "Label"));
		// The three balls (stars) the score fills, the score count, the rewards and the friends' scores.
		for (int i = 1; i <= 3; i++)
		{
			GameObject ball = Child(postMatchPanel.gameObject, "Ball" + i);
			postMatchPanel._OnBalls.Add(new OnBalls { _Object = ball, _Sprite = Add<UISprite>(Child(ball, "Fill")), _BkgSprite = Add<UISprite>(Child(ball, "Background")), _Effects = Child(ball, "Effects"), _OnSpriteName = "BallOn", _OffSpriteName = "BallOff" });
		}
		postMatchPanel.countLabelAnimator = Add<CountLabelAnimator>(Child(postMatchPanel.gameObject, "Score"));
		postMatchPanel.rewardsList = Add<ItemListPanel>(Child(postMatchPanel.gameObject, "Rewards"));
		postMatchPanel.rewardsList._SlotTemplate = Add<ItemListSlot>(Child(postMatchPanel.rewardsList.gameObject, "Slot"));
		postMatchPanel.rewardsList._SlotTemplate.gameObject.AddComponent<BoxCollider>();
		postMatchPanel._FriendListPanel = Add<FBFriendListPanel>(Child(postMatchPanel.gameObject, "Friends"));
		foreach (string rank in new[] { "Rank", "Name", "Score" })
			Add<UILabel>(Child(postMatchPanel._FriendListPanel._ItemTemplate, rank));
		postMatchPanel._FriendListPanel._ItemTemplate.SetActive(false);
		postMatch._PostMatchPanel = postMatchPanel;
		postMatch._SinglePlayerLogic = singlePlayer;

		// These panels have no back button of their own.
		foreach (CGUI panel in panels.GetComponentsInChildren<CGUI>(true))
			if (panel._BackButton != null && panel._BackButton.transform.parent == panel.transform)
			{
				Object.DestroyImmediate(panel._BackButton.gameObject);
				panel._BackButton = null;
			}

	}

	// The match and its panels wake after the managers they use.
	static void ActivateMatch(GameObject match)
	{
		GuiManager.Instance._StatePanels.Find("MatchPanels").gameObject.SetActive(true);
		match.SetActive(true);
	}

	// Widgets that take a finger's tap.
	static void Buttons(params CGWidget[] widgets)
	{
		foreach (CGWidget widget in widgets)
			if (widget != null && widget.GetComponent<Collider>() == null)
				widget.gameObject.AddComponent<BoxCollider>();
	}
}
