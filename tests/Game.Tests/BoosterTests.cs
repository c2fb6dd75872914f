using System.Linq;
using SelneRa.SoccerHeroes.Gameplay.Booster;
using UnityEngine;
using Xunit;

// Boosters: the free charges of a first launch picked from the match HUD fire their effect and use a charge; the
// shop's boosters tab sells charges for cash and gives a booster after its video ads.
public class BoosterTests : HostTest
{
	static int Charges(PowerupType type)
	{
		return BoosterManager.GetQuantityForItem(type);
	}

	// Waits until the kicker waits for a flick, and a moment for the camera to settle.
	static ScenarioLogic WaitForKick()
	{
		ScenarioLogic scenario = Object.FindObjectOfType<ScenarioLogic>();
		Assert.True(EngineLoop.RunUntil(() => scenario.AcceptingSwipes, 3000));
		PlayerCommands.Wait(0.3f);
		return scenario;
	}

	// The main menu of a player who has the first launch's free charge of each booster (the tutorial tests see it given).
	void StartWithFreeCharges()
	{
		StartOnMainMenu();
		foreach (PowerupType type in new[] { PowerupType.FreezeBall, PowerupType.FireBall, PowerupType.MultiBall, PowerupType.ComboBooster })
			BoosterManager.AddQuantityToInventory(1, type);
	}

	[Fact]
	public void PickedBoosterFiresInTheMatchAndUsesACharge()
	{
		StartWithFreeCharges();
		Assert.Equal(1, Charges(PowerupType.FireBall));
		Assert.True(PlayerCommands.Tap("_CareerButton"));
		PlayerCommands.Wait(2);
		Assert.True(PlayerCommands.Tap("Later"));
		Assert.True(PlayerCommands.Tap("FirstLevelHighlight"));
		PlayerCommands.Wait(1);
		Assert.True(PlayerCommands.Tap("Panel - PreLevelUI(Clone)/Play"));
		Assert.True(GameHost.RunUntilState("Single Player", 300));
		ScenarioLogic scenario = WaitForKick();

		// The fire ball from the HUD: its charge is used, and the slot now asks its price, which a player
		// without gold can't pay, so a tap does nothing.
		Assert.True(PlayerCommands.Tap("FireBall"));
		Assert.True(PowerupManager.PowerupIsActive(PowerupType.FireBall));
		Assert.Equal(0, Charges(PowerupType.FireBall));
		Assert.Equal("10", GameObject.Find("FireBall").GetComponent<PowerupSlot>()._Cost.text);
		Assert.False(PlayerCommands.Tap("MagnetBall"));
		Assert.False(PowerupManager.PowerupIsActive(PowerupType.MagnetBall));

		// A shot at the keeper's chest: the fire ball knocks the keeper out of its way.
		GoalieController goalie = Object.FindObjectOfType<GoalieController>();
		float keeperX = goalie.transform.position.x;
		MatchTests.Flick(scenario, new Vector3(0f, 1f, 0f));
		Assert.True(EngineLoop.RunUntil(() => StageManager.matchStateData.goals == 1, 600));
		Assert.True(goalie.transform.position.x > keeperX + 50f);

		// The next shot with the freeze ball and the multi ball: the keeper freezes, two more balls fly.
		scenario = WaitForKick();
		Assert.True(PlayerCommands.Tap("FreezeBall"));
		Assert.True(PlayerCommands.Tap("MultiBall"));
		Assert.Equal(0, Charges(PowerupType.FreezeBall) + Charges(PowerupType.MultiBall));
		Assert.Equal(0f, goalie.GetComponentInChildren<Animator>().speed);
		MatchTests.Flick(scenario, new Vector3(2f, 1f, 0f));
		MultiBall multi = (MultiBall)PowerupManager.FindFirstPowerupOfType<MultiBall>();
		Rigidbody extraA = multi.extraBallA.GetComponent<Rigidbody>(), extraB = multi.extraBallB.GetComponent<Rigidbody>();
		Assert.True(EngineLoop.RunUntil(() => extraA.velocity.z > 5f && extraB.velocity.z > 5f, 120));
		Assert.NotEqual(extraA.velocity.x, extraB.velocity.x);
	}

	// The shop's boosters tab and the fire ball's purchase popup.
	static void OpenFireBallPopup()
	{
		Assert.True(PlayerCommands.Tap("CashButton"));
		PlayerCommands.Wait(2);
		Assert.True(PlayerCommands.Tap("BoostersTab"));
		PlayerCommands.Wait(2);
		Assert.True(PlayerCommands.Tap("FIRE BALL"));
		PlayerCommands.Wait(1);
	}

	[Fact]
	public void ShopSellsChargesForCashAndRefusesWithoutIt()
	{
		StartWithFreeCharges();
		OpenFireBallPopup();

		// 300 cash for one charge: without it the mini-store offers more.
		Assert.True(PlayerCommands.Tap("Buy1"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("MiniStore") != null, 60));
		Assert.Equal(1, Charges(PowerupType.FireBall));
		Assert.True(PlayerCommands.Tap("MiniStore/Close"));

		UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, 350);
		Assert.True(PlayerCommands.Tap("Buy1"));
		Assert.Equal(2, Charges(PowerupType.FireBall));
		Assert.Equal(50, UserData.pInstance.SoftCurrency);
		Assert.Null(GameObject.Find("Panel - PurchaseBoosters/Popup"));
		Assert.Contains(Object.FindObjectsOfType<UILabel>(), l => l.text == "x 2");
	}

	[Fact]
	public void VideoAdsAwardABoosterAfterTheirSessions()
	{
		StartOnMainMenu();
		Assert.True(PlayerCommands.Tap("CashButton"));
		PlayerCommands.Wait(2);
		Assert.True(PlayerCommands.Tap("BoostersTab"));
		PlayerCommands.Wait(2);
		PowerupType[] types = { PowerupType.FireBall, PowerupType.FreezeBall, PowerupType.MultiBall, PowerupType.ComboBooster };
		int before = types.Sum(Charges);

		// Each ad counts towards the three the rule asks; the third gives a random booster's charge.
		Assert.True(PlayerCommands.Tap("VideoAd"));
		PlayerCommands.Wait(1);
		for (int ad = 1; ad <= 3; ad++)
		{
			Assert.Equal(before, types.Sum(Charges));
			Assert.True(PlayerCommands.Tap("_OkayButtonUI"));
			PlayerCommands.Wait(1);
		}
		Assert.Equal(before + BoosterManager.pBoosterDetails._BoosterVideoAdRewardRule._ChargesToAward, types.Sum(Charges));
		Assert.True(PlayerCommands.Tap("Collect"));
		Assert.Equal(0, PlayerPrefs.GetInt("BoosterVideoAdsWatched", -1));
		Assert.Equal("0/3", Object.FindObjectOfType<BoosterVideoAdRewardTemplate>()._TotalVideosWatched.text);
	}
}
