using System;
using System.Linq;
using SelneRa;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// Jobs J23 play with friends, J24 Blitz, J25 turn-based play, J26 free-kick mini-game, from the main menu.
public class FriendPlayTests : HostTest
{
	readonly ITestOutputHelper mOut;
	public FriendPlayTests(ITestOutputHelper output) { mOut = output; }

	static void Tap(string name)
	{
		Assert.True(PlayerCommands.Tap(name), name);
		PlayerCommands.Wait(1f);
	}

	[Fact]
	public void FreeKickCardPaysItsRewardAndARetryCostsTheDataPrice()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		Tap("_MiniGamesButton");
		Tap("FreeKick/Play");
		PlayerCommands.Wait(3f);
		Assert.Equal("Single Player", GameHost.pCurrentState);
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Collectibles>().Length);

		// The kick opens a card: its first-stage reward is paid and the free play waits out its cool-down.
		Flick(UnityEngine.Object.FindObjectOfType<ScenarioLogic>(), new Vector3(-2f, 1.2f, 0f));
		Assert.True(GameHost.RunUntilState("MainMenu", 600));
		MiniGameStageData card = FreeKickManager.Instance.pCurrentStageData;
		Assert.Equal(card.Reward, card.Type == CurrencyType.SoftCurrency ? UserData.pInstance.SoftCurrency : UserData.pInstance.pHardCurrency);
		Assert.True(UnityEngine.Object.FindObjectOfType<MiniGamePopup>().isShown);
		Assert.True(UnityEngine.Object.FindObjectOfType<MiniGamePopup>()._FreekickTimer.gameObject.activeSelf);

		// A retry costs the data's gold: refused without it (the mini-store opens), paid with it.
		int gold = UserData.pInstance.pHardCurrency;
		Tap("FreeKick/Play");
		Assert.Equal("MainMenu", GameHost.pCurrentState);
		Assert.True(UnityEngine.Object.FindObjectOfType<UiMiniStore>().isShown);
		Assert.Equal(gold, UserData.pInstance.pHardCurrency);
		UserData.pInstance.AddHardCurrency(10);
		MiniGamePopup.ShowMiniGamesPopUp();
		Tap("FreeKick/Play");
		Assert.True(GameHost.RunUntilState("Single Player", 300));
		Assert.Equal(gold, UserData.pInstance.pHardCurrency);
	}

	// A player's flick from the ball at a point of the goal, as long as the point's height asks.
	static void Flick(ScenarioLogic scenario, Vector3 target)
	{
		Camera camera = Camera.main;
		FlickInterpreter flicks = scenario.GetComponent<FlickInterpreter>();
		Vector2 ball = camera.WorldToViewportPoint(scenario.player.GhostBallPosition);
		Vector2 heading = ((Vector2)camera.WorldToViewportPoint(target) - ball).normalized;
		float power = (target.y / flicks.goalHeight - flicks.powerForShortSwipe) / (flicks.powerForLongSwipe - flicks.powerForShortSwipe);
		float length = flicks.aimSwipeVerticalDistance + power * (flicks.maxSwipeDistance - flicks.aimSwipeVerticalDistance);
		Vector2 from = new Vector2(ball.x, ball.y + 0.09f);
		Vector2 to = from + heading * (length / heading.y);
		PlayerCommands.Swipe(new Vector2(from.x * Screen.width, from.y * Screen.height), new Vector2(to.x * Screen.width, to.y * Screen.height));
	}
}
