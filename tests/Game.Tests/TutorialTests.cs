using SelneRa.SoccerHeroes.Gameplay.BagSlot;
using SelneRa.SoccerHeroes.BagSlot.UI;
using SelneRa;
using SelneRa.Gameplay;
using SelneRa.SoccerHeroes.Gameplay.Booster;
using UnityEngine;
using Xunit;

// First-time tutorial, graphics quality, debug consoles: the game started the way the host starts it.
public class TutorialTests : HostTest
{
	// A flick at the goal's right half, once the kicker waits for one.
	static void Kick()
	{
		ScenarioLogic scenario = Object.FindObjectOfType<ScenarioLogic>();
		Assert.True(EngineLoop.RunUntil(() => scenario.AcceptingSwipes, 600));
		PlayerCommands.Wait(0.3f);
		MatchTests.Flick(scenario, scenario.goal.bottomCenter.position + new Vector3(2.5f, 1.2f, 0f));
		PlayerCommands.Wait(3f);
	}

	// A first launch: the avatar picked, the welcome tapped through and the tutorial's goals scored, until the
	// match against the bot is announced.
	void PlayToTheBotMatch(string avatar)
	{
		sReturningPlayer = false;
		GameHost.Start(mDataPath);
		Assert.True(EngineLoop.RunUntil(() => GameHost.pInTutorial, 3000));
		Assert.True(PlayerCommands.Tap(avatar));
		PlayerCommands.Wait(3);
		Assert.True(PlayerCommands.Tap("BackgroundCollider"));
		PlayerCommands.Wait(5);
		for (int kick = 0; kick < 4; kick++)
			Kick();
		Assert.True(EngineLoop.RunUntil(() => Singleton<TutorialManager>.Instance.GetActiveTutorialName() == "TutorialvsBot", 300));
	}

	// A first launch plays the tutorial instead of going to the main menu: the avatar chosen, a welcome, a flick,
	// three goals, then the match against a bot is announced and the tutorial is saved as done; that match played,
	// the main menu, which the next launch goes to.
	[Fact]
	public void FirstLaunchRunsTheTutorialToItsMatchAndTheNextLaunchSkipsIt()
	{
		sReturningPlayer = false;
		GameHost.Start(mDataPath);
		Assert.True(EngineLoop.RunUntil(() => GameHost.pInTutorial, 3000));
		Assert.Equal("TutorialPickPlayer", Singleton<TutorialManager>.Instance.GetActiveTutorialName());
		Assert.True(PlayerCommands.Tap("Male"));
		PlayerCommands.Wait(3);
		Assert.Equal("TutorialWelcomeGuest", Singleton<TutorialManager>.Instance.GetActiveTutorialName());
		Assert.Equal("Welcome! Let's learn how to score.", Singleton<GuiManager>.Instance.tutorialPanel._MiniInstructionsLabel.text);
		Assert.True(UserData.pIsMale);
		Assert.True(PlayerCommands.Tap("BackgroundCollider"));
		PlayerCommands.Wait(5);
		Assert.Equal("TutorialSwipe", Singleton<TutorialManager>.Instance.GetActiveTutorialName());

		for (int kick = 0; kick < 4; kick++)
			Kick();
		Assert.True(EngineLoop.RunUntil(() => Singleton<TutorialManager>.Instance.GetActiveTutorialName() == "TutorialvsBot", 300));
		Assert.False(UserData.HasKey(SHBasicsTutorialFlowManager._RestartBasicsTutorialKey));
		PlayerCommands.Wait(3);
		Assert.True(PlayerCommands.Tap("BackgroundCollider"));
		PlayerCommands.Wait(2);
		Assert.True(UserData.HasKey(SHBasicsTutorialFlowManager._RestartBasicsTutorialKey));
		Assert.Equal(StageManager.Mode.PvP, StageManager.pCurrentMode);
		// The tutorial's match against the bot, lost without a kick, leaves for the main menu with no step over it.
		Assert.True(GameHost.RunUntilState("MainMenu", 3600));
		Assert.False(Singleton<GuiManager>.Instance.tutorialPanel.gameObject.activeInHierarchy);

		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		Assert.True(Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"));
		// The first launch gave one charge of each free booster.
		Assert.Equal(1, BoosterManager.GetQuantityForItem(PowerupType.FireBall));
	}

	// A player who picks Female kicks her own ball, not the hidden male player's: the same flicks score the three
	// goals and announce the match against the bot.
	[Fact]
	public void AFemalePlayerFinishesTheTutorialAsAMaleOneDoes()
	{
		PlayToTheBotMatch("Female");
		Assert.False(UserData.pIsMale);
	}

	// A won first match leads on through the tutorial's highlights: a tap on the highlighted bag slot opens its
	// popup once, and a tap on the highlighted Open opens the starter bag free, with no mini-store for its gold.
	[Fact]
	public void AWonFirstMatchOpensItsBagFreeThroughTheHighlights()
	{
		PlayToTheBotMatch("Male");
		PlayerCommands.Wait(3);
		Tap("BackgroundCollider");
		Assert.True(EngineLoop.RunUntil(() => CGMatch.pCurrentMatch != null && CGMatch.pCurrentMatch.GetStatus() == CGMatch.Status.Started, 3000));
		VersusTests.PlayUntil(CGMatch.Status.Started, () => 3f);
		Assert.True(EngineLoop.RunUntil(() => Singleton<TutorialManager>.Instance.GetActiveTutorialName() == "TutorialHighlightBagSlot", 3000));
		PlayerCommands.Wait(1);
		Tap("StageSelection/Grid/0");
		Assert.Single(Object.FindObjectsOfType<UIBagSlotPopup>());
		Assert.True(EngineLoop.RunUntil(() => Singleton<TutorialManager>.Instance.GetActiveTutorialName() == "TutorialHighlightBagSlotOpenNow", 300));
		PlayerCommands.Wait(1);
		Tap("Panel-BagSlotPopup/Open");
		PlayerCommands.Wait(2);
		Assert.Null(Object.FindObjectOfType<UiMiniStore>());
		Assert.True(BagSlotsManager.GetBagSlotAt(0).pIsEmpty);
		Assert.True(Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialHighlightBagSlotOpenNow"));
	}

	static string Quality()
	{
		return QualitySettings.names[QualitySettings.GetQualityLevel()];
	}

	// Good needs 28 frames a second: a device held at 24 drops to Simple once the degrade time has passed with
	// the rate under it, and climbs back on the next menu when the rate has recovered.
	[Fact]
	public void QualityDropsALevelWhenTheFrameRateStaysUnderItsMinimum()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		PlayerCommands.Wait(12);
		Assert.Equal("Good", Quality());

		Application.targetFrameRate = 24;
		PlayerCommands.Wait(1);
		Assert.Equal("Good", Quality());
		PlayerCommands.Wait(11);
		Assert.Equal("Simple", Quality());

		// After a drop the level holds, however fast the frames, until the player is back on a menu.
		Application.targetFrameRate = 30;
		PlayerCommands.Wait(12);
		Assert.Equal("Simple", Quality());
		Assert.True(PlayerCommands.Tap("_CareerButton"));
		Assert.True(GameHost.RunUntilState("Career Map", 300));
		PlayerCommands.Wait(12);
		Assert.Equal("Good", Quality());
	}

	// The console is closed until the settings panel has been opened five times; then a typed command runs.
	[Fact]
	public void TheFifthSettingsVisitOpensTheConsoleWhoseCommandsRun()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		for (int i = 0; i < 4; i++)
		{
			Assert.True(PlayerCommands.Tap("_Settings"));
			PlayerCommands.Wait(1);
			Assert.True(PlayerCommands.Tap("SettingsPanel/Close"));
			PlayerCommands.Wait(1);
		}
		Assert.Null(GameObject.Find("Panel - Console"));

		Assert.True(PlayerCommands.Tap("_Settings"));
		PlayerCommands.Wait(1);
		GameObject console = GameObject.Find("Panel - Console");
		Assert.NotNull(console);
		UIInput input = console.GetComponentInChildren<UIInput>();
		UILabel output = console.transform.Find("Output").GetComponent<UILabel>();
		input.value = "Qlt get";
		input.Submit();
		EngineLoop.Step();
		Assert.EndsWith("Current Quality : Good", output.text);

		input.value = "Qlt set Fastest";
		input.Submit();
		EngineLoop.Step();
		Assert.EndsWith("Current Quality : Fastest", output.text);
		Assert.Equal("Fastest", Quality());

		// A level the game does not have, and a command no handler registered.
		input.value = "Qlt set 9";
		input.Submit();
		input.value = "warp 3";
		input.Submit();
		EngineLoop.Step();
		Assert.EndsWith("Invalid index : 9\nUnknown command : warp", output.text);
		Assert.Equal("Fastest", Quality());
	}
}
