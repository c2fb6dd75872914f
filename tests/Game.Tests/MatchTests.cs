using System;
using System.IO;
using SelneRa;
using UnityEngine;
using Xunit;

// A career stage played with flicks: goals past the keeper meet the round's objective, the stars are
// saved and the won ball's shirt leads to the locker room, running out of kicks ends the round, and a
// round-based level's lost round shows the round fail; then the scoring combo and the round objectives.
public class MatchTests : HostTest
{
	// The first career stage, entered as its pre-level panel's Play enters it, with the levels played that the
	// career map reads on its way (none).
	static void EnterFirstStage()
	{
		StageManager.shouldIntroduceStage = true;
		EnterStage(0);
	}

	// The career level of that index (0 is level 1), as the map's Play enters it.
	static void EnterStage(int match)
	{
		StageManager.CurrentStageMatchInfo = new MatchInfo[0];
		StageManager.currentMatch = match;
		StageManager.CurrentMatchType = MatchData.Type.Career;
		DalvarenFSM.pInstance.ChangeState("Single Player");
	}

	// Flicks whenever the kicker waits for one, each aimed by aim (from the ball's place) at a point of the
	// goal, until done; returns the kicks taken.
	static int Play(Func<Vector3, Vector3> aim, Func<bool> done)
	{
		ScenarioLogic scenario = UnityEngine.Object.FindObjectOfType<ScenarioLogic>();
		int kicks = 0;
		for (int frame = 0; frame < 6000 && !done(); frame++)
		{
			if (!scenario.AcceptingSwipes)
			{
				EngineLoop.Step();
				continue;
			}
			// A moment to see the shot, as the camera settles behind the ball.
			PlayerCommands.Wait(0.3f);
			Flick(scenario, aim(scenario.ball.position));
			kicks++;
			PlayerCommands.Wait(1f);
		}
		return kicks;
	}

	// A player's flick at a point of the goal: upward from just under the ball's start line, heading at the
	// point on screen, as long as the point's height asks.
	internal static void Flick(ScenarioLogic scenario, Vector3 target)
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

	[Fact]
	public void StagePlayedWithFlicksMeetsItsObjectiveAndSavesItsStars()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		EnterFirstStage();

		// Low into the corner on the kicker's side, away from the keeper.
		int kicks = Play(ball => new Vector3(ball.x < -0.5f ? -3f : 3f, 1f, 0f), () => GameHost.pCurrentState != "Single Player");

		Assert.Equal("Post Match", GameHost.pCurrentState);
		Assert.True(UnityEngine.Object.FindObjectOfType<PostMatchPanel>().isShown);
		RoundData round = StageManager.GetMatches(Stage.Career)[0]._QuestData._RoundData[0];
		Assert.True(round.IsRoundCompleted());
		Assert.True(round.GetRoundGoals() >= round._Goals && kicks <= round._NumberOfShots);
		int score = StageManager.matchStateData.matchScoreRecord.Score;
		Assert.True(score >= round._Score);
		MatchInfo saved = UserData.pInstance.pCareerProgress[0];
		Assert.True(saved.matchBalls[0]);
		Assert.Equal((uint)score, saved.highScore);

		// The first ball's shirt (quest_data.xml): its reward slot owns it and takes the player to try it on.
		Assert.True(EngineLoop.RunUntil(() => PlayerCommands.Tap("EQUIPMENT"), 6000));
		Assert.True(GameHost.RunUntilState("Locker Room", 300));
		Assert.True(UserData.pInstance.IsItemOwned("ShirtBlue"));

		// The next launch finds the stage won.
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		Assert.True(UserData.pInstance.pCareerProgress[0].matchBalls[0]);
		Assert.Equal((uint)score, UserData.pInstance.pCareerProgress[0].highScore);
		Assert.Equal(score, UserData.pInstance.TotalScore);
	}

	[Fact]
	public void ALevelWonWithoutAConnectionStillShowsItsResult()
	{
		StartOnMainMenu();
		// The connection drops: the game's server no longer answers, and the game notices.
		GameHost.Stop();
		Assert.True(EngineLoop.RunUntil(() => ConnectivityMonitor.pStatus == ConnectivityMonitor.Status.Offline, 400));
		EnterFirstStage();
		Play(ball => new Vector3(ball.x < -0.5f ? -3f : 3f, 1f, 0f), () => GameHost.pCurrentState != "Single Player");

		// The result panel comes up all the same, showing the win and its close button.
		Assert.Equal("Post Match", GameHost.pCurrentState);
		PlayerCommands.Wait(1f);
		Assert.True(UnityEngine.Object.FindObjectOfType<PostMatchPanel>().GetComponent<UIPanel>().alpha > 0f, PlayerCommands.Screen());
		Assert.Contains("Level won!", PlayerCommands.Screen());
		Assert.True(PlayerCommands.Tap("_CloseButton"));
		Assert.True(GameHost.RunUntilState("Career Map", 300));
	}

	[Fact]
	public void PostMatchBanksTheBallsRewardsAndLeadsBackToTheMapAndOnToPausedPlay()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		EnterFirstStage();
		Play(ball => new Vector3(ball.x < -0.5f ? -3f : 3f, 1f, 0f), () => GameHost.pCurrentState != "Single Player");
		Assert.Equal("Post Match", GameHost.pCurrentState);
		Assert.Equal(4, UserData.pInstance.energyData.energyCount);
		PlayerCommands.Wait(1f);
		// The first ball's 75 cash (quest_data.xml) is banked as the panel shows it, so closing the app there keeps it.
		Assert.Equal(75, UserData.pInstance.HardCurrency);

		// Close: nothing more is banked, and the map's ball hops to level 2.
		Assert.True(PlayerCommands.Tap("_CloseButton"));
		Assert.True(GameHost.RunUntilState("Career Map", 300));
		Assert.Equal(75, UserData.pInstance.HardCurrency);
		PlayerCommands.Wait(6f);
		Assert.True(CareerMap.MapSlots[1].pCurrentLevelStanding && !CareerMap.MapSlots[1].pLocked);

		// Level 2 paused: Continue plays on, Give Up goes back to the map with nothing saved.
		Assert.True(PlayerCommands.Tap("Later"));
		Assert.True(PlayerCommands.Tap("MapSlot-002"));
		PlayerCommands.Wait(1f);
		Assert.True(PlayerCommands.Tap("Panel - PreLevelUI(Clone)/Play"));
		Assert.True(GameHost.RunUntilState("Single Player", 300));
		PlayerCommands.Wait(3f);
		Assert.True(PlayerCommands.Tap("_PauseBtn"));
		PlayerCommands.Wait(1f);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(PlayerCommands.Tap("_ContinueBtn"));
		PlayerCommands.Wait(1f);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(PlayerCommands.Tap("_PauseBtn"));
		PlayerCommands.Wait(1f);
		Assert.True(PlayerCommands.Tap("_GiveUpBtn"));
		Assert.True(GameHost.RunUntilState("Career Map", 300));
		Assert.Single(UserData.pInstance.pCareerProgress);
	}

	[Fact]
	public void RunningOutOfKicksEndsTheRound()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		EnterFirstStage();
		OutOfKicksPanel outOfKicks = UnityEngine.Object.FindObjectOfType<SinglePlayerLogic>()._OutOfKicksPanel;

		// Every kick at the keeper's chest.
		int kicks = Play(ball => new Vector3(0f, 1f, 0f), () => outOfKicks.isShown);

		RoundData round = StageManager.GetMatches(Stage.Career)[0]._QuestData._RoundData[0];
		Assert.Equal(round._NumberOfShots, kicks);
		Assert.False(round.IsRoundCompleted());
		Assert.Equal("Single Player", GameHost.pCurrentState);
		PlayerCommands.Wait(1f);

		// The first time, its +3 kicks are free: a tap on the highlighted button plays them on.
		Assert.Equal("Free", outOfKicks._BuyCostWidget._Label.text);
		UILabel text = Singleton<GuiManager>.Instance.tutorialPanel._MiniInstructionsLabel;
		Assert.True(EngineLoop.RunUntil(() => text.text == "Out of kicks? The first extra ones are free: tap here!", 300));
		Assert.True(PlayerCommands.Tap("_BuyBtn"));
		LifeCountPanel hud = UnityEngine.Object.FindObjectOfType<LifeCountPanel>();
		Assert.True(EngineLoop.RunUntil(() => hud.scoreLabel.text == "3", 300));
		Assert.Equal(3, Play(ball => new Vector3(0f, 1f, 0f), () => outOfKicks.isShown));
		// The next time they cost the data's 10 gold; without it, the shop opens.
		PlayerCommands.Wait(1f);
		Assert.Equal("10", outOfKicks._BuyCostWidget._Label.text);
		Assert.True(PlayerCommands.Tap("_BuyBtn"));
		PlayerCommands.Wait(2f);
		Assert.True(PlayerCommands.Tap("UiShop/Back"));
		PlayerCommands.Wait(1f);
		Assert.True(outOfKicks.isShown);

		// Giving up goes back to the map with nothing saved.
		Assert.True(PlayerCommands.Tap("_GiveUpBtn"));
		Assert.True(GameHost.RunUntilState("Career Map", 300));
		Assert.Empty(UserData.pInstance.pCareerProgress);
	}

	[Fact]
	public void FailingARoundOfARoundBasedLevelShowsTheRoundFail()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		// Level 4 plays two rounds (quest_data.xml); every kick of the first at the keeper's chest.
		EnterStage(3);
		SinglePlayerLogic singlePlayer = UnityEngine.Object.FindObjectOfType<SinglePlayerLogic>();
		Play(ball => new Vector3(0f, 1f, 0f), () => singlePlayer._RoundFailPanel.isShown || singlePlayer._OutOfKicksPanel.isShown);

		Assert.True(singlePlayer._RoundFailPanel.isShown);
		Assert.False(singlePlayer._OutOfKicksPanel.isShown);
		PlayerCommands.Wait(1f);
		Assert.True(PlayerCommands.Tap("_GiveUpBtn"));
		Assert.True(GameHost.RunUntilState("Career Map", 300));
		Assert.Empty(UserData.pInstance.pCareerProgress);
	}

	[Fact]
	public void GoalsFillTheComboAndScoreTowardsTheRoundObjectives()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));

		// A goal is scored with the combo the meter had before it; the outer zone fills a whole step.
		var combo = new ScoringSystem();
		combo.Init();
		combo.OnGoal(3);
		Assert.Equal(1, combo.pCurrentMultiplier);
		combo.OnGoal(2);
		combo.OnGoal(1);
		Assert.Equal(2, combo.pCurrentMultiplier);
		Assert.Equal(2.75f, combo.pMultiplierInProgress, 3);
		combo.OnShotRetake(true);
		Assert.Equal(2.5f, combo.pMultiplierInProgress, 3);
		combo.OnMiss();
		Assert.Equal(1, combo.pCurrentMultiplier);
		for (int i = 0; i < 8; i++)
			combo.OnGoal(3);
		Assert.Equal(ScoringSystem.GetMaxComboAllowed(), combo.pCurrentMultiplier);

		// Points by zone times the combo, plus a picked-up bonus.
		var match = new MatchStateData(0, MatchData.Type.Career);
		match.GoalKickResult(2f, Vector2.zero, null, 3, 100);
		match.GoalKickResult(1f, Vector2.zero, null, 1);
		match.MissedKickResult(null);
		Assert.Equal(170, match.matchScoreRecord.Score);
		Assert.Equal(2, match.goals);
		Assert.Equal(1, match.misses);

		// The first stage's kick round (quest_data.xml): goals, points and stars, and a retake takes its stars back.
		RoundData round = StageManager.GetMatches(Stage.Career)[0]._QuestData._RoundData[0];
		var kicks = new QuestShoot();
		kicks.OnAccepted(round);
		Assert.Equal(Quest_Type.SHOOT, round._Type);
		for (int i = 0; i < round._Goals; i++)
			round.AddRoundScenario(new ScenarioScoreRecord { scenarioID = i, Goal = true, score = round._Score / round._Goals + 1 });
		Assert.False(round.IsRoundCompleted());
		kicks.OnStarsCollect(round._CollectStarsCount);
		Assert.True(round.IsRoundCompleted());
		kicks.OnMulliganDone();
		Assert.False(round.IsRoundCompleted());
		kicks.OnUpdateStatus(round._Goals, round._Score, round._CollectStarsCount);
		Assert.True(kicks.GetStatus());
		kicks.OnUpdateStatus(round._Goals - 1, round._Score, round._CollectStarsCount);
		Assert.False(kicks.GetStatus());

		// The third stage's timed round runs only from the first kick, and time picked up lets it run on.
		RoundData timed = StageManager.GetMatches(Stage.Career)[2]._QuestData._RoundData[0];
		StageManager.matchStateData = new MatchStateData(2, MatchData.Type.Career);
		var clock = new QuestTimer();
		int finished = 0;
		Action onFinished = () => finished++;
		QuestTimer.OnTimerFinished += onFinished;
		try
		{
			clock.OnAccepted(timed);
			Assert.Equal(Quest_Type.TIMER, timed._Type);
			clock.OnUpdate();
			Assert.Equal(timed._Timer, timed._TimeLeft);
			QuestTimer.pStartTimer = true;
			for (int i = 0; i < 3000 && finished == 0; i++)
				clock.OnUpdate();
			Assert.Equal(1, finished);
			Assert.Equal(0f, timed._TimeLeft);
			clock.OnTimerCollected(5, true, false);
			for (int i = 0; i < 3000 && finished == 1; i++)
				clock.OnUpdate();
			Assert.Equal(2, finished);
		}
		finally
		{
			QuestTimer.OnTimerFinished -= onFinished;
			clock.Clear();
		}
	}

	[Fact]
	public void ABallThroughTheLevelsCollectibleCountsTowardsItsObjective()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		// Level 2: collect 2 target boards, which sweep across the goal's mouth in front of the line.
		EnterStage(1);
		ScenarioLogic scenario = UnityEngine.Object.FindObjectOfType<ScenarioLogic>();
		Assert.True(EngineLoop.RunUntil(() => scenario.AcceptingSwipes, 3000));
		QuestCollectData boards = QuestManager.Instance.GetRoundData()._CollectData[0];
		Assert.Equal(CollectibleType.TARGET_BOARD, boards._Type);
		Collectibles board = UnityEngine.Object.FindObjectOfType<Collectibles>();
		Assert.Equal("TARGET_BOARD", board.name);

		// Kicked when the board turns by a post, where the keeper can't reach, it is taken and counts.
		Assert.True(EngineLoop.RunUntil(() => Mathf.Abs(board.transform.position.x) > 2.45f, 1000));
		Flick(scenario, new Vector3(board.transform.position.x, board.transform.position.y, 0f));
		Assert.True(EngineLoop.RunUntil(() => !board.gameObject.activeSelf, 200));
		Assert.Equal(1, boards.GetCollectCount());
	}
}
