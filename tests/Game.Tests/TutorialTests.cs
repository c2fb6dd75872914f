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
}
