using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DailyRewards;
using SelneRa;
using SelneRa.Spinner.XML;
using SelneRa.UI;
using SelneRa.UI.Spinner;
using UnityEngine;
using Xunit;

// Spin the wheel, daily reward streak, special offer and free cash: the game started the way the
// host starts it. Days pass on the game's clock as a server reports them (ServerTime.SetServerTime).
public class SpinAndDailyRewardTests : HostTest
{
	[Fact]
	public void FreeSpinByTheLeverPaysTheWeightedSectorAndStartsTheCoolDown()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		XMLSpinRuleSet.Spin free = SpinManager.GetSpinWithID(SpinManager.RULEID_Free);
		int sector = WeightedSector(free, 7);
		XMLSpinRuleSet.Spin.RewardInfo reward = free._SectorData[sector]._RewardInfo;
		Assert.Equal(SpinManager.REWARDTYPE_CASH, reward.Type);
		int cash = UserData.pInstance.SoftCurrency;

		Tap("_MiniGamesButton");
		Tap("Spinner/Play");
		UnityEngine.Random.InitState(7);
		// The lever: a swipe down over the wheel's swipe area.
		Assert.Equal("swiped", PlayerCommands.Execute("swipe SwipeArea 540 1200 540 900"));
		PlayerCommands.Wait(1);
		Tap("RewardPopUp/Okay");

		Assert.Equal(sector, UnityEngine.Object.FindObjectOfType<WheelController>().SelectedSector);
		Assert.Equal(cash + (int)reward.Quantity, UserData.pInstance.SoftCurrency);
		// The free spin waits out its cool-down; the wheel offers the paid spin meanwhile.
		Assert.Null(SpinManager.GetAvailableFreeSpin());
		Assert.True(SpinManager.GetCoolDownLeft(free).TotalMinutes > free.CoolDownMin - 1);
		Assert.Equal(SpinManager.RULEID_Premium, UnityEngine.Object.FindObjectOfType<UISpinPanel>().Spin.ID);

		// The device's locale changes before the next start: the cool-down still holds.
		CultureInfo culture = CultureInfo.CurrentCulture;
		try
		{
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			GameHost.StartOtherPlayer(mDataPath);
			Assert.True(GameHost.RunUntilState("MainMenu", 3000));
			free = SpinManager.GetSpinWithID(SpinManager.RULEID_Free);
			Assert.Null(SpinManager.GetAvailableFreeSpin());
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}

		ServerTime.SetServerTime(ServerTime.pCurrentTime.AddMinutes(free.CoolDownMin));
		Assert.Same(free, SpinManager.GetAvailableFreeSpin());
	}

	[Fact]
	public void TheWheelShowsAgainEachTimeItIsOpened()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		Tap("_MiniGamesButton");
		Tap("Spinner/Play");
		Tap("Wheel/Close");

		Tap("_MiniGamesButton");
		Tap("Spinner/Play");
		Assert.True(EngineLoop.RunUntil(() => OnScreen("Wheel/Close"), 400));
	}

	[Fact]
	public void PaidSpinSpendsItsCostAndIsRefusedWithoutIt()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		XMLSpinRuleSet.Spin premium = SpinManager.GetSpinWithID(SpinManager.RULEID_Premium);
		XMLSpinRuleSet.Spin.RewardInfo reward = premium._SectorData[WeightedSector(premium, 5)]._RewardInfo;
		Assert.Equal(SpinManager.REWARDTYPE_CASH, reward.Type);
		UserData.pInstance.AddHardCurrency(premium._Cost._Value);
		int cash = UserData.pInstance.SoftCurrency;

		UISpinController.Show(premium);
		UnityEngine.Random.InitState(5);
		Tap("BuySpin");
		Assert.Equal(0, UserData.pInstance.pHardCurrency);
		Tap("RewardPopUp/Okay");
		Assert.Equal(cash + (int)reward.Quantity, UserData.pInstance.SoftCurrency);

		// Without the cost the wheel stays still and nothing is spent or won.
		UISpinController.Show(premium);
		Tap("BuySpin");
		EngineLoop.Step(30);
		Assert.False(UnityEngine.Object.FindObjectOfType<Wheel>(true).IsRotating);
		Assert.Equal(0, UserData.pInstance.pHardCurrency);
		Assert.Equal(cash + (int)reward.Quantity, UserData.pInstance.SoftCurrency);
	}

	[Fact]
	public void FreeCashAndTheSpecialOfferWaitForTheirTimers()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		DailyRewardsData data = DailyRewardsManager.pInstance.pDailyRewardsData;
		int cash = UserData.pInstance.SoftCurrency;

		Tap("_DailyRewardsButton");
		Tap("FreeCash");
		Assert.Equal(cash + data._FreeCashValue, UserData.pInstance.SoftCurrency);
		Assert.False(PlayerCommands.Tap("FreeCash"));

		// The cash offer costs gold: refused without it, bought with it, then on cool-down.
		Tap("Cash/Buy");
		Assert.Equal(cash + data._FreeCashValue, UserData.pInstance.SoftCurrency);
		UserData.pInstance.AddHardCurrency(100);
		UiDailyRewards panel = UnityEngine.Object.FindObjectOfType<UiDailyRewards>();
		int price = int.Parse(panel._GoldWidget._Label.text);
		int offer = int.Parse(panel._OfferValueWidget._Label.text);
		Tap("Cash/Buy");
		Assert.Equal(100 - price, UserData.pInstance.pHardCurrency);
		Assert.Equal(cash + data._FreeCashValue + offer, UserData.pInstance.SoftCurrency);
		Assert.True(panel._CooldownWidget.gameObject.activeSelf);

		CloseDailyRewards();
		ServerTime.SetServerTime(ServerTime.pCurrentTime.AddMinutes(Math.Max(data._FreeCashTimer, data._SpecialOfferTimer)));
		Tap("_DailyRewardsButton");
		Assert.False(UnityEngine.Object.FindObjectOfType<UiDailyRewards>()._CooldownWidget.gameObject.activeSelf);
		Tap("FreeCash");
		Assert.Equal(cash + 2 * data._FreeCashValue + offer, UserData.pInstance.SoftCurrency);
		CloseDailyRewards();
	}

	[Fact]
	public void DailyRewardStreakAdvancesEachDayAndRestartsAfterItsExpiry()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		DailyRewardsData data = DailyRewardsManager.pInstance.pDailyRewardsData;

		for (int day = 0; day < 2; day++)
		{
			if (day > 0)
			{
				ServerTime.SetServerTime(ServerTime.pCurrentTime.AddMinutes(data._DailyRewardTimer));
				UserNotifyManager.CheckForPopUps();
			}
			Assert.True(EngineLoop.RunUntil(() => UiDailyRewards.pIsShown, 300));
			int cash = UserData.pInstance.SoftCurrency;
			Tap("Claim");
			Assert.Equal(cash + data.DailyRewards[day].Rewards[0].RewardValue, UserData.pInstance.SoftCurrency);
			Assert.Equal(day + 2, UserData.GetInt(DailyRewardsManager._DRRewardDay, 0));
			Assert.False(PlayerCommands.Tap("Claim"));
			CloseDailyRewards();
		}

		// Past the expiry the queue offers nothing, and the next claim starts the streak again.
		ServerTime.SetServerTime(ServerTime.pCurrentTime.AddMinutes(3 * data._DailyRewardTimer));
		UserNotifyManager.CheckForPopUps();
		Assert.False(EngineLoop.RunUntil(() => UiDailyRewards.pIsShown, 90));
		Tap("_DailyRewardsButton");
		Tap("Claim");
		Assert.Equal(1, UserData.GetInt(DailyRewardsManager._DRRewardDay, 0));
		CloseDailyRewards();
	}

	// The panel's shown flag is static: closing it leaves none behind for the next launch.
	static void CloseDailyRewards()
	{
		Tap("DailyRewardsPanel/Close");
		Assert.True(EngineLoop.RunUntil(() => !UiDailyRewards.pIsShown, 300));
	}

	// Taps the object a frame after it comes on screen, once its scripts have started.
	static void Tap(string name)
	{
		Assert.True(EngineLoop.RunUntil(() => OnScreen(name), 400), name + " never came on screen");
		EngineLoop.Step();
		Assert.True(PlayerCommands.Tap(name), name);
	}

	static bool OnScreen(string name)
	{
		return UnityEngine.Object.FindObjectsOfType<Collider>().Any(c => UICamera.CanTouch(c.gameObject) && ("/" + PathOf(c.transform)).EndsWith("/" + name));
	}

	static string PathOf(Transform t)
	{
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}

	// The sector the first draw of the generator seeded so lands on: the first whose running total of
	// weights reaches a draw between 0 and the sum of the weights.
	static int WeightedSector(XMLSpinRuleSet.Spin spin, int seed)
	{
		UnityEngine.Random.InitState(seed);
		float draw = UnityEngine.Random.Range(0f, spin._SectorData.Sum(x => x.relativeProbability));
		float sum = 0f;
		int index = 0;
		while (index < spin._SectorData.Count - 1 && (sum += spin._SectorData[index].relativeProbability) < draw)
			index++;
		return index;
	}
}
