using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelneRa;
using SelneRa.SoccerHeroes.Bag.Sale;
using SelneRa.SoccerHeroes.BagSlot.UI;
using SelneRa.SoccerHeroes.Gameplay.Bag;
using SelneRa.SoccerHeroes.Gameplay.BagSlot;
using SelneRa.SoccerHeroes.Gameplay.Ball;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using SelneRa.SoccerHeroes.UI.Bag;
using SelneRa.SoccerHeroes.UI.Bag.Sale;
using UnityEngine;
using Xunit;
using DropBag = SelneRa.SoccerHeroes.XML.Bag.BagDrop.Multiplayer.Drop.Bag;

// Open a reward bag, bag slots, buy a bag and the bag sale offer: the game started the way the
// host starts it, the bags opened where the game opens them.
public class BagTests : HostTest
{
	static void StartOnMainMenu(string dataPath)
	{
		GameHost.Start(dataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		EngineLoop.Step(5);
	}

	// The open-bag screen once its bag has fallen in.
	static UiRewardsBagScreen WaitForBagScreen()
	{
		Assert.True(EngineLoop.RunUntil(() => GuiSingleton<UiRewardsBagScreen>.HasInstance() && GuiSingleton<UiRewardsBagScreen>.Instance.isShown, 60));
		PlayerCommands.Wait(1);
		return GuiSingleton<UiRewardsBagScreen>.Instance;
	}

	// Taps the open bag until it closes: one tap per reward, one for the table of rewards, one to close.
	static void TapThroughBag()
	{
		for (int i = 0; i < 12 && UIBagController.pIsBagShowing && PlayerCommands.Tap("TapArea"); i++)
			PlayerCommands.Wait(1.5f);
	}

	// The main menu's bag slots shown, the first slot's bag tapped and its countdown started.
	static void ActivateFirstSlot()
	{
		UiBagSlots.ShowUi(UiBagSlots._MainMenu);
		EngineLoop.Step(2);
		Assert.True(PlayerCommands.Tap("Grid/0"));
		EngineLoop.Step(5);
		Assert.True(PlayerCommands.Tap("Activate"));
		Assert.True(PlayerCommands.Tap("Close"));
	}

	static DropBag TierBag(int tier, string bagID)
	{
		return BagManager.GetMultiplayerDrop("OneVsOne", tier)._Bags.Find(b => b.ID == bagID);
	}

	[Fact]
	public void SagaLevelBagRevealsItsRewardsOneTapAtATime()
	{
		StartOnMainMenu(mDataPath);
		int cash = UserData.pInstance.SoftCurrency;

		// Three levels won: level 3's bag tile on the career map opens its bag (bag_drops.xml: a Common bag).
		var won = new List<MatchInfo>();
		for (int i = 0; i < 3; i++)
			won.Add(new MatchInfo { matchBalls = new[] { true, true, true }, highScore = 1, stageID = (int)CareerMap.GetStageByIndex(i), matchID = CareerMap.GetMatchIDByIndex(i), index = i + 1 });
		UserData.pInstance.CareerProgress = won;
		StageManager.CurrentStageMatchInfo = won.ToArray();
		PlayerCommands.Tap("_CareerButton");
		PlayerCommands.Wait(2);
		foreach (string tap in new[] { "Later", "FirstLevelHighlight", "Panel - PreLevelUI(Clone)/Close", "BagItem-002" })
		{
			Assert.True(PlayerCommands.Tap(tap), tap);
			PlayerCommands.Wait(1);
		}
		UiRewardsBagScreen screen = WaitForBagScreen();
		int count = int.Parse(screen._RemainingRewardsCount.text);
		Assert.InRange(count, 2, 3);

		for (int left = count - 1; left >= 0; left--)
		{
			Assert.True(PlayerCommands.Tap("TapArea"));
			PlayerCommands.Wait(1.5f);
			Assert.Equal(left.ToString(), screen._RemainingRewardsCount.text);
		}
		TapThroughBag();

		Assert.False(UIBagController.pIsBagShowing);
		Assert.False(GuiSingleton<UiRewardsBagScreen>.HasInstance());
		// Cash is the Common bag's guaranteed type: 100 or 200. The tile is collected and the bag kept as awarded.
		Assert.True(UserData.pInstance.SoftCurrency >= cash + 100);
		PlayerCommands.Wait(2);
		Assert.Null(GameObject.Find("BagItem-002"));
		Assert.True(UserData.pInstance.CareerProgress.Find(m => m.index == 2).bagAwarded);
	}

	[Fact]
	public void RewardsKeepToTheirBagsRuleAndItsGuaranteedTypes()
	{
		StartOnMainMenu(mDataPath);

		foreach (var bag in BagManager.GetAllBags("Normal"))
		{
			var types = BagManager.GetItemTypes("Normal", bag.ID);
			for (int seed = 0; seed < 40; seed++)
			{
				UnityEngine.Random.InitState(seed);
				List<BagManager.Reward> rewards = BagManager.GetRewardsFor("Normal", bag.ID);

				Assert.InRange(rewards.Count, bag.MinQuantity, bag.MaxQuantity);
				Assert.Equal(rewards.Count, rewards.Select(r => r.ID).Distinct().Count());
				foreach (var guaranteed in types.Where(t => t._Probabilty == -1))
					Assert.Contains(rewards, r => r.Type == guaranteed._Type);
				foreach (BagManager.Reward reward in rewards)
					Assert.Contains(types.First(t => t._Type == reward.Type)._QuantityProbability, q => q.Quantity == reward.Quantity);
			}
		}
	}

	[Fact]
	public void WonBagTakesAFreeSlotAndOpensAfterItsCoolDown()
	{
		StartOnMainMenu(mDataPath);
		Transform slot = GuiSingleton<UiBagSlots>.Instance._MainMenuGrid.transform.Find("0");
		Assert.True(slot.GetComponent<UiBagSlotTemplate>()._EmptyGroup.activeSelf);

		// A versus win's bag goes to the first free slot, as the stage selection's bag progress puts it there.
		DropBag won = TierBag(0, "Common");
		BagSlotsManager.SetBagSlot(new BagSlots.BagSlot(won.ID, won.CoolDownSec, won.Cost, won.CostDropPerHour));
		UiBagSlots.ShowUi(UiBagSlots._MainMenu);
		EngineLoop.Step(2);
		Assert.Equal("Common", slot.GetComponent<UiBagSlotTemplate>()._SlotHeader.text);

		Assert.True(PlayerCommands.Tap("Grid/0"));
		EngineLoop.Step(5);
		Assert.True(PlayerCommands.Tap("Activate"));
		Assert.True(PlayerCommands.Tap("Close"));
		Assert.False(BagSlotsManager.GetBagSlotAt(0).pIsLocked);

		PlayerCommands.Wait(won.CoolDownSec - 5);
		Assert.False(BagSlotsManager.GetBagSlotAt(0).pIsReadyToOpen);
		PlayerCommands.Wait(6);
		Assert.True(BagSlotsManager.GetBagSlotAt(0).pIsReadyToOpen);
		Assert.True(slot.GetComponent<UiBagSlotTemplate>()._UnlockedContents._Parent.activeSelf);

		// Ready: a tap opens it without gems and frees the slot.
		Assert.True(PlayerCommands.Tap("Grid/0"));
		WaitForBagScreen();
		Assert.True(BagSlotsManager.GetBagSlotAt(0).pIsEmpty);
		TapThroughBag();
		Assert.False(UIBagController.pIsBagShowing);
	}

	[Fact]
	public void AnActivatedBagGoesOnCountingDownAfterTheLocaleChanges()
	{
		StartOnMainMenu(mDataPath);
		DropBag won = TierBag(0, "Common");
		BagSlotsManager.SetBagSlot(new BagSlots.BagSlot(won.ID, won.CoolDownSec, won.Cost, won.CostDropPerHour));
		ActivateFirstSlot();

		// The next start, on a device set to another locale.
		CultureInfo culture = CultureInfo.CurrentCulture;
		try
		{
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			StartOnMainMenu(mDataPath);
			Assert.False(BagSlotsManager.GetBagSlotAt(0).pIsLocked);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void RareBagWonWithBothBallsOwnedAndNoEnergyYetOpensWithWhatItCanGive()
	{
		StartOnMainMenu(mDataPath);
		// A player short of the Career medals gets no energy from a bag.
		Assert.True(UserData.pInstance.TotalMedals < MedalSystemManager.GetRequiredQuantityToUnlockGameMode("Career"));
		UserData.pInstance.AddHardCurrency(20);

		// The wheel: the free spin wins the Fire ball, a paid spin the Galaxy ball, so the Rare bag's
		// ball cards are all collected; the next paid spin wins a Rare bag.
		Tap("_MiniGamesButton", "Spinner/Play");
		UnityEngine.Random.InitState(20);
		Assert.Equal("swiped", PlayerCommands.Execute("swipe SwipeArea 540 1200 540 900"));
		PlayerCommands.Wait(12);
		Tap("RewardPopUp/Okay");
		UnityEngine.Random.InitState(3);
		Tap("BuySpin");
		PlayerCommands.Wait(12);
		Tap("RewardPopUp/Okay");
		Assert.True(BallSystemManager.IsOwned("ballFire") && BallSystemManager.IsOwned("ballGalaxy"));
		UnityEngine.Random.InitState(0);
		Tap("BuySpin");
		PlayerCommands.Wait(12);
		Assert.Contains("Rare Bag", PlayerCommands.Screen());

		// Collecting it rolls four rewards, one more than its types without energy and ball cards can give
		// (the draw this seed makes). The game must not freeze on the missing one: the collect runs beside
		// the test, which waits for it a while.
		UnityEngine.Random.InitState(2);
		Task collect = Task.Run(() => PlayerCommands.Tap("RewardPopUp/Okay"));
		Assert.True(collect.Wait(TimeSpan.FromSeconds(15)), "collecting the Rare bag froze the game");
		Assert.Equal("3", WaitForBagScreen()._RemainingRewardsCount.text);
		TapThroughBag();
		Assert.False(UIBagController.pIsBagShowing);
	}

	[Fact]
	public void SlotsHoldFourBagsAndTheSpeedUpCostDropsEachHourAndNeedsGems()
	{
		StartOnMainMenu(mDataPath);
		DropBag premium = TierBag(1, "Premium");
		for (int i = 0; i < BagSlotsManager._TotalBagSlots; i++)
			BagSlotsManager.SetBagSlot(new BagSlots.BagSlot(premium.ID, premium.CoolDownSec, premium.Cost, premium.CostDropPerHour));
		DropBag common = TierBag(0, "Common");
		BagSlotsManager.SetBagSlot(new BagSlots.BagSlot(common.ID, common.CoolDownSec, common.Cost, common.CostDropPerHour));
		Assert.DoesNotContain(BagSlotsManager.GetBagSlots()._Slots, s => s._BagID == "Common");

		ActivateFirstSlot();
		EngineLoop.Step(30);
		Assert.Equal(60, BagSlotsManager.GetBagSlotAt(0)._CurrentCost);

		// The server's clock moves on while the player is away: the tile lowers the cost once per full hour.
		ServerTime.SetServerTime(ServerTime.pCurrentTime.AddHours(1));
		EngineLoop.Step(30);
		Assert.Equal(54, BagSlotsManager.GetBagSlotAt(0)._CurrentCost);
		ServerTime.SetServerTime(ServerTime.pCurrentTime.AddHours(1));
		EngineLoop.Step(30);
		Assert.Equal(48, BagSlotsManager.GetBagSlotAt(0)._CurrentCost);

		// Opening now costs 48 gems: refused without them, the bag stays in its slot.
		Assert.True(PlayerCommands.Tap("Grid/0"));
		EngineLoop.Step(5);
		Assert.True(UICamera.Click(GuiSingleton<UIBagSlotPopup>.Instance._ReadyToOpenGo.transform.parent.gameObject));
		EngineLoop.Step(5);
		Assert.False(UIBagController.pIsBagShowing);
		Assert.Equal("Premium", BagSlotsManager.GetBagSlotAt(0)._BagID);

		UserData.pInstance.AddHardCurrency(50);
		Assert.True(UICamera.Click(GuiSingleton<UIBagSlotPopup>.Instance._ReadyToOpenGo.transform.parent.gameObject));
		Assert.Equal(2, UserData.pInstance.HardCurrency);
		Assert.True(BagSlotsManager.GetBagSlotAt(0).pIsEmpty);
		WaitForBagScreen();
	}

	[Fact]
	public void BoughtBagSpendsItsCostAndOpens()
	{
		StartOnMainMenu(mDataPath);
		// The shop from the top bar, on its Bags tab.
		Assert.True(PlayerCommands.Tap("GoldButton"));
		PlayerCommands.Wait(2);
		Assert.True(PlayerCommands.Tap("BagsTab"));
		PlayerCommands.Wait(2);
		List<UiPurchaseBagTemplate> rows = UnityEngine.Object.FindObjectsOfType<UiPurchaseBagTemplate>().Where(r => r.gameObject.activeInHierarchy).ToList();
		Assert.Equal(new[] { "Premium", "Rare", "Common" }, rows.Select(r => r._BagInfo._BagTypeLabel.text));

		// Without enough gems a bag goes to the gem store, and nothing is asked.
		UserData.pInstance.AddHardCurrency(20);
		UiPurchaseBagConfirmationPopup confirm = UnityEngine.Object.FindObjectOfType<UiPurchaseBags>()._ConfirmationPopup;
		Assert.True(UICamera.Click(rows.First(r => r._BagInfo._Amount.text == "60").gameObject));
		Assert.False(confirm.isShown);

		Assert.True(UICamera.Click(rows.First(r => r._BagInfo._Amount.text == "20").gameObject));
		EngineLoop.Step(5);
		Assert.True(confirm.isShown);
		Assert.Equal("20", confirm._BagCost.text);
		Assert.True(UICamera.Click(confirm._BuyBagButton.gameObject));
		Assert.Equal(0, UserData.pInstance.HardCurrency);
		WaitForBagScreen();
		TapThroughBag();
		Assert.False(UIBagController.pIsBagShowing);
	}

	[Fact]
	public void SaleOfferFollowsItsAppearanceRules()
	{
		StartOnMainMenu(mDataPath);
		// Not before the player's second match.
		Assert.DoesNotContain(Enumerable.Range(0, 20), seed => { UnityEngine.Random.InitState(seed); return SaleBagManager.CanShow("Common"); });
		UserData.pInstance.AddTieredTotalMatchesForMode(0, 2, GameType.OneVsOne);

		// Then by chance, 30 times in a hundred.
		int shown = Enumerable.Range(0, 200).Count(seed => { UnityEngine.Random.InitState(seed); return SaleBagManager.CanShow("Common"); });
		Assert.InRange(shown, 40, 80);
		// Never after the first free bag.
		int lucky = Enumerable.Range(0, 100).First(seed => { UnityEngine.Random.InitState(seed); return UnityEngine.Random.Range(1, 101) <= 30; });
		UnityEngine.Random.InitState(lucky);
		Assert.False(SaleBagManager.CanShow("Free"));
		UnityEngine.Random.InitState(lucky);
		Assert.True(SaleBagManager.CanShow("Free"));
		// The bag offered follows the one just closed.
		Assert.Equal("Common", SaleBagManager.GetBagByChance("FTUE"));
		Assert.Equal("Premium", SaleBagManager.GetBagByChance("Premium"));

		// A starter bag closes and the offer comes: a Common bag, 25% off 20 gems.
		UIBagController.ShowBagFor("Normal", "FTUE", "test");
		int taps = int.Parse(WaitForBagScreen()._RemainingRewardsCount.text) + 1;
		for (int i = 0; i < taps; i++)
		{
			PlayerCommands.Tap("TapArea");
			PlayerCommands.Wait(1.5f);
		}
		UnityEngine.Random.InitState(lucky);
		Assert.True(PlayerCommands.Tap("TapArea"));
		Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<UiSaleBagOffer>() != null, 100));
		UiSaleBagOffer offer = UnityEngine.Object.FindObjectOfType<UiSaleBagOffer>();
		Assert.Equal("15", offer._DiscountedLabel.text);
		Assert.Equal("20", offer._OrignalValue.text);

		// Without the gems the shop opens; its Back closes it and the offer comes back.
		UserData.pInstance.SubtractCurrency(CurrencyType.HardCurrency, UserData.pInstance.HardCurrency);
		Assert.True(UICamera.Click(offer._PurchaseButton.gameObject));
		Assert.True(EngineLoop.RunUntil(() => GuiSingleton<UiShop>.HasInstance() && GuiSingleton<UiShop>.Instance.isShown, 100));
		Assert.False(offer.isShown);
		Assert.True(PlayerCommands.Tap("UiShop/Back"));
		Assert.True(EngineLoop.RunUntil(() => offer.isShown && !GuiSingleton<UiShop>.HasInstance(), 100));

		UserData.pInstance.AddHardCurrency(15 - UserData.pInstance.HardCurrency);
		Assert.True(UICamera.Click(offer._PurchaseButton.gameObject));
		Assert.Equal(0, UserData.pInstance.HardCurrency);
		Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<UiSaleBagOffer>() == null, 100));
		WaitForBagScreen();
		// The bought bag closes without another offer.
		TapThroughBag();
		Assert.False(UIBagController.pIsBagShowing);
		Assert.Null(UnityEngine.Object.FindObjectOfType<UiSaleBagOffer>());
	}
}
