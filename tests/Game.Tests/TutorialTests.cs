using SelneRa;
using UnityEngine;
using Xunit;

// Jobs J03 first-time tutorial, J43 graphics quality, J44 debug consoles: the game started the way the host starts it.
public class TutorialTests : HostTest
{
	// A first launch enters the tutorial instead of the main menu: the tutorial stage loads, the avatar selection
	// is shown, and the chosen avatar starts the welcome step; a launch after the tutorial goes to the main menu.
	[Fact]
	public void FirstLaunchEntersTheTutorialAndAReturningPlayerSkipsIt()
	{
		sReturningPlayer = false;
		GameHost.Start(mDataPath);
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Panel - PlayerSelect") != null && GameObject.Find("Panel - PlayerSelect").activeInHierarchy, 3000));
		Assert.Equal("Home", GameHost.pCurrentState);
		Assert.Equal(MatchData.Type.FTUE, StageManager.CurrentMatchType);

		Assert.True(PlayerCommands.Tap("Male"));
		Assert.True(EngineLoop.RunUntil(() => Singleton<TutorialManager>.Instance.GetActiveTutorialName() == "TutorialWelcomeGuest", 300));
		Assert.True(UserData.pIsMale);
		Assert.False(UserData.HasKey(SHBasicsTutorialFlowManager._RestartBasicsTutorialKey));

		// The tutorial's end saves its flag; the next launch goes to the main menu.
		UserData.AddData(SHBasicsTutorialFlowManager._RestartBasicsTutorialKey, 1);
		UserData.Save();
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		Assert.True(Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"));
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
