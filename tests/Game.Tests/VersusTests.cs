using SelneRa;
using SelneRa.Gameplay;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using SelneRa.SoccerHeroes.Gameplay.BagSlot;
using SelneRa.SoccerHeroes.Gameplay.Ball;
using SelneRa.SoccerHeroes.Gameplay.Cards;
using UnityEngine;
using Xunit;

// The versus mode's stage selection, its arena pick joining the offline room where the
// game's own bot takes the other seat and plays its shots on the 1v1 HUD; the medals of a win and a
// loss by the tier's rules, and what they unlock.
public class VersusTests : HostTest
{
	[Fact]
	public void ABotMatchPlayedToItsResultAwardsTheMedalsThePrizeAndTheTierBag()
	{
		StartOnMainMenu();
		UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, 100);
		// A second match, at 40 total medals: the win's 10 open Indoor (50).
		UserData.pInstance.AddTieredTotalMatchesForMode(0, 1, GameType.OneVsOne);
		MedalSystemManager.AddTotalAmount(40);
		// One medal in hand, fewer than the 2 a loss takes: joining takes that one, and the win gives it back.
		MedalSystemManager.AddOrDeductCurrentAmount(1, true);
		UnityEngine.Random.InitState(1);
		Tap("_VersusButton", "Street");
		// The fee and the loss's medals are booked when the match begins.
		Assert.Equal(0, UserData.pInstance.SoftCurrency);
		Assert.Equal(0, MedalSystemManager.GetCurrentMedalCount());
		Assert.True(EngineLoop.RunUntil(() => CGMatch.pCurrentMatch.GetStatus() == CGMatch.Status.Started, 3000));

		// The player reads the screen and swipes from the ball into the goal; the bot plays its own planned shots.
		KickFromScreen(CGMatch.Status.Started);
		Player local = PlayerManager.GetLocalPlayer<KOTournamentPlayer>();
		Player bot = PlayerManager.Players.Find(p => p.IsBot);
		Assert.Equal(CGMatch.Status.Ended, CGMatch.pCurrentMatch.GetStatus());
		Assert.True(bot.Score > 0 && local.Score > bot.Score);
		Assert.Same(local, CGMatch.pCurrentMatch.GetWinner());

		// The post-match cutscene, then the panel: the win's 10 medals of tier 0 on the one held before, and the prize.
		PlayerCommands.Wait(6f);
		UiOneVsOnePostMatch post = GuiSingleton<UiOneVsOnePostMatch>.Instance;
		Assert.True(post.isShown);
		Assert.Equal("You Win!", post._MatchResultsText.text);
		Assert.Equal(1 + 10, MedalSystemManager.GetCurrentMedalCount());
		Assert.Equal(200, UserData.pInstance.SoftCurrency);

		// Back on the stage select, the tier's bag meter fills to its 10 medals and the bag goes into a free slot.
		Tap("UiOneVsOnePostMatch/Back");
		PlayerCommands.Wait(10f);
		Assert.Equal(UserData.pInstance.GetTierInfoForMode(0, GameType.OneVsOne)._Bag.ID, BagSlotsManager.GetBagSlotAt(0)._BagID);
		Assert.Equal(0, MedalSystemManager.GetTotalAmountWonForState("OneVsOne", 0));
		// Past the league's snapshot, Indoor's lock opens in the same session.
		Tap("Continue");
		Assert.False(GameObject.Find("Indoor").GetComponent<UiStageInfo>()._LockedState.activeSelf);
	}

	// Flicks while the match is in the given status, each at the far side of the goal from the ball, aimX from
	// its middle: the outer zone scores 30 a goal, the mid zone (1.2 to 2.4) 20, times the goal streak.
	internal static void PlayUntil(CGMatch.Status playing, System.Func<float> aimX)
	{
		ScenarioLogic scenario = UnityEngine.Object.FindObjectOfType<ScenarioLogic>();
		while (CGMatch.pCurrentMatch.GetStatus() == playing)
		{
			if (!scenario.AcceptingSwipes)
			{
				EngineLoop.Step();
				continue;
			}
			PlayerCommands.Wait(0.3f);
			MatchTests.Flick(scenario, new Vector3((scenario.ball.position.x < -0.5f ? -1f : 1f) * aimX(), 1.6f, 0f));
			EngineLoop.RunUntil(() => !scenario.AcceptingSwipes || CGMatch.pCurrentMatch.GetStatus() != playing, 600);
		}
	}

	[Fact]
	public void NewMatchOnThePostMatchPanelPlaysAgainInTheSameArena()
	{
		StartOnMainMenu();
		UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, 200);
		Tap("_VersusButton", "Street");
		CGMatch first = CGMatch.pCurrentMatch;
		// Played out without kicks; a rematch the bot may ask for after it has run out.
		PlayerCommands.Wait(110f);
		Assert.True(GuiSingleton<UiOneVsOnePostMatch>.Instance.isShown);
		// The last room is left and Street's fee of 100 taken again (the prize of a lost match is none); a new match begins.
		Tap("NewMatch");
		Assert.True(EngineLoop.RunUntil(() => CGMatch.pCurrentMatch != first && CGMatch.pCurrentMatch.GetStatus() == CGMatch.Status.Started, 3000));
		Assert.Equal(0, UserData.pInstance.SoftCurrency);
	}

	[Fact]
	public void ATierBagWonBeforeIsGivenOnTheNextSessionsFirstVisit()
	{
		StartOnMainMenu();
		Data.Persistent.MarkTutorialComplete("TutorialvsBot");
		Tap("_VersusButton");
		PlayerCommands.Wait(3f);
		// Tier 0's bag meter filled by wins (10 medals each) without its bag given, e.g. the slots were full.
		for (int won = 0; won < MedalSystemManager.GetRequiredAmountToUnlockBagForTier(0, GameType.OneVsOne); won += 10)
			MedalSystemManager.AddAmountForTier(0, GameType.OneVsOne);

		// The next start: the versus stage select, shown before its arenas are loaded, gives the bag.
		GameHost.StartOtherPlayer(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		Tap("_VersusButton");
		PlayerCommands.Wait(10f);
		Assert.Equal(UserData.pInstance.GetTierInfoForMode(0, GameType.OneVsOne)._Bag.ID, BagSlotsManager.GetBagSlotAt(0)._BagID);
	}

	[Fact]
	public void AOneVsThreeTieGoesToExtraTimeBetweenTheTiedPlayers()
	{
		StartOnMainMenu();
		UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, 200);
		MedalSystemManager.AddTotalAmount(30);
		UnityEngine.Random.InitState(8);
		Tap("_VersusButton", "Right", "Street");
		Assert.True(EngineLoop.RunUntil(() => CGMatch.pCurrentMatch.GetStatus() == CGMatch.Status.Started, 3000));
		Assert.Equal(4, PlayerManager.Players.Count);

		// The top bot's planned shots make 550: the player's fifth goal goes in the mid zone, 30+60+90+120+100+150.
		KOTournamentStageMatch match = (KOTournamentStageMatch)CGMatch.pCurrentMatch;
		Player local = PlayerManager.GetLocalPlayer<KOTournamentPlayer>();
		PlayUntil(CGMatch.Status.Started, () => local.Score == 300 ? 1.8f : 3f);
		Assert.Equal(550, local.Score);
		Player rival = PlayerManager.Players.Find(p => p.IsBot && p.Score == 550);
		Assert.Equal(2, PlayerManager.Players.FindAll(p => p.pStatus == Player.Status.Exited).Count);

		// The header shows the tie, then the extra time, which the tied pair play to a result.
		HeaderTextManager header = null;
		Assert.True(EngineLoop.RunUntil(() => (header = UnityEngine.Object.FindObjectOfType<HeaderTextManager>()) != null && header._ExtraTime.gameObject.activeSelf, 3000));
		Assert.Equal("Draw!", header._Tie.text);
		Assert.Equal("Extra time: 20 seconds", header._ExtraTime._Label.text);
		Assert.True(EngineLoop.RunUntil(() => match.GetStatus() == CGMatch.Status.Started, 3000));
		Assert.True(match.IsPlayingUnderExtraTime());
		PlayUntil(CGMatch.Status.Started, () => 3f);
		Assert.Equal(CGMatch.Status.Ended, match.GetStatus());
		Player winner = match.GetWinner();
		Assert.True(winner == local || winner == rival);
		Assert.True(winner.Score > (winner == local ? rival : local).Score);
	}

	[Fact]
	public void WinsAndLossesMoveMedalsByTheTierRulesAndUnlockTiersModesAndBags()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));

		// medal_system_rule_set.xml: tier 0 of 1v1 gives 10 for a win and takes 2 for a loss; tier 1
		// opens at 50 medals, 1v3 at 30.
		Assert.Equal(10, MedalSystemManager.GetAmountOnWinForMode(GameType.OneVsOne, 0));
		Assert.Equal(2, MedalSystemManager.GetAmountOnLoseForMode(GameType.OneVsOne, 0));
		Assert.Equal(50, MedalSystemManager.GetTotalAmountToUnlockTier(1, GameType.OneVsOne));
		Assert.Equal(30, MedalSystemManager.GetRequiredQuanitityToUnlockMode(GameType.OneVsThree));

		// A loss, then wins, as the match manager books them.
		MedalSystemManager.AddOrDeductCurrentAmount(2, false);
		Assert.Equal(0, MedalSystemManager.GetCurrentMedalCount());
		for (int i = 0; i < 5; i++)
		{
			MedalSystemManager.AddAmountForTier(0, GameType.OneVsOne);
			MedalSystemManager.AddTotalAmount(MedalSystemManager.GetAmountOnWinForMode(GameType.OneVsOne, 0));
			MedalSystemManager.AddOrDeductCurrentAmount(MedalSystemManager.GetAmountOnWinForMode(GameType.OneVsOne, 0), true);
		}
		Assert.Equal(50, MedalSystemManager.GetCurrentMedalCount());
		Assert.True(MedalSystemManager.GetPlayersTotalMedals() >= MedalSystemManager.GetTotalAmountToUnlockTier(1, GameType.OneVsOne));
		Assert.True(MedalSystemManager.GetPlayersTotalMedals() >= MedalSystemManager.GetRequiredQuanitityToUnlockMode(GameType.OneVsThree));

		// The tier's bag is won once its medals reach the bag's threshold.
		new UnityEngine.GameObject("StageSelectionBase").AddComponent<UiStageSelectionBase>().UpdateBag(0, GameType.OneVsOne);
		int needed = MedalSystemManager.GetRequiredAmountToUnlockBagForTier(0, GameType.OneVsOne);
		Assert.True(needed > 0);
		Assert.Equal(needed <= 50, MedalSystemManager.CanRewardBagForTier(0, GameType.OneVsOne));
	}
	[Fact]
	public void TheThirdMatchShowsTheSelectGearsPanelAndPlaysThePickedBall()
	{
		StartOnMainMenu();
		// Two matches played, and the post-match's bot-matches flag: the next match is the third.
		UserData.pInstance.AddTieredTotalMatchesForMode(0, 2, GameType.OneVsOne);
		SHBasicsTutorialFlowManager.SetBotImageUnloadKey();
		// Ten fire-ball cards from bags unlock the rare ball with its first 3 rounds.
		CardManager.AddQuanitityForItem("ballFire", 10);
		UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, 100);
		Tap("_VersusButton", "Street");
		Assert.True(EngineLoop.RunUntil(() => SelectGearsPanel.pIsShowing, 3000));
		// Each rarity lists 4 balls; the third match opens the rare tab on its highlighted ball.
		PlayerCommands.Wait(2f);
		SelectGearsPanel panel = UnityEngine.Object.FindObjectOfType<SelectGearsPanel>();
		Assert.Equal(4, panel._BallsGrid.GetChildList().Count);
		Assert.Equal("ballFire", panel._BallsGrid.GetChildList()[0].GetComponent<SelectBallsTemplate>().pBall.ID);
		Assert.Equal("ballClassic", Mannequin.Instance.ball.ID);

		// The player taps it by its rounds and it is ticked; the pick's countdown minimises the panel and the
		// match begins with it.
		Assert.True(PlayerCommands.Tap("x3"));
		Assert.True(panel._BallsGrid.GetChildList()[0].GetComponent<SelectBallsTemplate>()._Tick.activeSelf);
		Assert.True(EngineLoop.RunUntil(() => CGMatch.pCurrentMatch.GetStatus() == CGMatch.Status.Started, 3000));
		Assert.Equal("ballFire", Mannequin.Instance.ball.ID);
		// Its speed sets the kick's range, and the first kick, the README's swipe, uses one of its rounds, saved at once.
		Assert.Equal(26f * 220f / 300f + 8f, UnityEngine.Object.FindObjectOfType<KickHandler>().minNormalKickDistance, 3);
		ScenarioLogic scenario = UnityEngine.Object.FindObjectOfType<ScenarioLogic>();
		Assert.True(EngineLoop.RunUntil(() => scenario.AcceptingSwipes, 3000));
		PlayerCommands.Swipe(new Vector2(540, 890), new Vector2(990, 1350));
		PlayerCommands.Wait(1f);
		Assert.Equal(2, BallSystemManager.GetRemainingRounds("ballFire"));
		Assert.Contains("\"ballFire_Rounds_{x}\":\"2\"", PlayerPrefs.GetString(UserData.PREFS_KEY));

		// Left by Back once it ends, the next pick in the same session brings the panel and a match again.
		PlayerCommands.Wait(70f);
		Tap("UiOneVsOnePostMatch/Back");
		UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, 100);
		Tap("Street");
		Assert.True(EngineLoop.RunUntil(() => SelectGearsPanel.pIsShowing, 3000));
		Assert.True(EngineLoop.RunUntil(() => CGMatch.pCurrentMatch.GetStatus() == CGMatch.Status.Started, 3000));
	}
	[Fact]
	public void ABallWithoutRoundsIsBoughtOnThePanelOnlyWithTheBalance()
	{
		StartOnMainMenu();
		UserData.pInstance.AddTieredTotalMatchesForMode(0, 2, GameType.OneVsOne);
		SHBasicsTutorialFlowManager.SetBotImageUnloadKey();
		// The fire ball is owned and its rounds are used up.
		CardManager.AddQuanitityForItem("ballFire", 10);
		for (int i = 0; i < 3; i++)
			BallSystemManager.ConsumeRoundsFor("ballFire");
		UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, 100);
		Tap("_VersusButton", "Street");
		Assert.True(EngineLoop.RunUntil(() => SelectGearsPanel.pIsShowing, 3000));
		PlayerCommands.Wait(2f);
		SelectGearsPanel panel = UnityEngine.Object.FindObjectOfType<SelectGearsPanel>();
		GameObject fire = panel._BallsGrid.GetChildList()[0].gameObject;
		Assert.Equal("ballFire", fire.GetComponent<SelectBallsTemplate>().pBall.ID);

		// A round costs 100 cash, which the match fee took: the panel says so and sells nothing.
		Assert.True(UICamera.Click(fire));
		Assert.True(panel._InSufficientFundObj.gameObject.activeSelf);
		Assert.Equal(0, BallSystemManager.GetRemainingRounds("ballFire"));
		// With the cash the same tap buys the round.
		UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, 100);
		Assert.True(UICamera.Click(fire));
		Assert.Equal(1, BallSystemManager.GetRemainingRounds("ballFire"));
		Assert.Equal(0, UserData.pInstance.SoftCurrency);
	}

	// While the match is in the given status, each time the screen says the kicker is ready: a swipe from just
	// above the ball to a point inside the post away from the defenders, at half the bar's height.
	static void KickFromScreen(CGMatch.Status playing)
	{
		while (CGMatch.pCurrentMatch.GetStatus() == playing)
		{
			string screen = PlayerCommands.Screen();
			if (!screen.Contains(", ready to kick"))
			{
				EngineLoop.Step();
				continue;
			}
			PlayerCommands.Wait(0.3f);
			float[] ball = Pixels(screen, @"ball (\d+),(\d+)");
			float[] goal = Pixels(screen, @"goal: posts (\d+),(\d+) and (\d+),(\d+), bar (\d+),(\d+)");
			float side = 1f;
			foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(screen, @"defender (\d+),\d+ to (\d+),"))
				side = (float.Parse(m.Groups[1].Value) + float.Parse(m.Groups[2].Value)) / 2f > (goal[0] + goal[2]) / 2f ? -1f : 1f;
			Vector2 target = new Vector2((goal[0] + goal[2]) / 2f + side * 0.38f * (goal[2] - goal[0]), (goal[1] + goal[5]) / 2f);
			Vector2 from = new Vector2(ball[0], ball[1] + 170f);
			Vector2 heading = target - new Vector2(ball[0], ball[1]);
			PlayerCommands.Swipe(from, from + heading * (546f / heading.y));
			EngineLoop.RunUntil(() => !PlayerCommands.Screen().Contains(", ready to kick") || CGMatch.pCurrentMatch.GetStatus() != playing, 600);
		}
	}

	static float[] Pixels(string screen, string pattern)
	{
		System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(screen, pattern);
		Assert.True(m.Success, pattern + " not on screen:\n" + screen);
		float[] pixels = new float[m.Groups.Count - 1];
		for (int i = 0; i < pixels.Length; i++)
			pixels[i] = float.Parse(m.Groups[i + 1].Value);
		return pixels;
	}
}
