using System;
using System.IO;
using System.Linq;
using SelneRa;
using SelneRa.Promotion.Sale;
using SelneRa.SoccerHeroes.Gameplay.Ball;
using SelneRa.SoccerHeroes.Gameplay.Cards;
using UnityEngine;
using Xunit;

// Shop, ball store, sale promotions: the game started the way the host starts it, the player's taps
// on its panels. The real-money path and the receipt check are in PurchaseTests.
public class ShopTests : HostTest
{
	// Opens the shop's store from a top-bar button and waits for its tiles.
	static void OpenStore(string topBarButton)
	{
		Assert.True(PlayerCommands.Tap(topBarButton));
		Assert.True(EngineLoop.RunUntil(() => Tile("POCKET CASH") != null && !UiLoadingCursor.IsActive(), 300));
	}

	// The store tile whose name label reads name.
	static GameObject Tile(string name)
	{
		UiPurchaseItem item = UnityEngine.Object.FindObjectsOfType<UiPurchaseItem>().FirstOrDefault(i => i._Name.text == name && i.gameObject.activeInHierarchy);
		return item != null ? item.gameObject : null;
	}

	// Opens the ball store from the bottom bar and the fire ball's card.
	static void OpenBallStore()
	{
		Assert.True(PlayerCommands.Tap("_BallStoreButton"));
		Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<UiBallsMenuItem>() != null && !UiLoadingCursor.IsActive(), 300));
		Assert.True(PlayerCommands.Tap("ballFire"));
	}

	static int Gold { get { return UserData.pInstance.HardCurrency; } }

	static int Cash { get { return UserData.pInstance.SoftCurrency; } }

	// What the game logs while the player taps the object.
	static string LoggedOnTap(string name)
	{
		string logged = "";
		Application.LogCallback keep = (line, stack, type) => logged += line + "\n";
		Application.logMessageReceived += keep;
		try { Assert.True(PlayerCommands.Tap(name)); }
		finally { Application.logMessageReceived -= keep; }
		return logged;
	}

	[Fact]
	public void TopBarOpensTheShopWhereGoldBuysCash()
	{
		StartOnMainMenu();
		UserData.pInstance.AddCurrency(CurrencyType.HardCurrency, 20);
		OpenStore("CashButton");

		Assert.True(UICamera.Click(Tile("POCKET CASH")));
		EngineLoop.Step(5);
		string logged = LoggedOnTap("PurchasePopUp/Buy");

		Assert.Equal(15, Gold);
		Assert.Equal(500, Cash);
		Assert.Contains("[Analytics] soft_purchase_event {\"cash_pack\":\"cash_small\"", logged);

		// Saved at once: the next start has it.
		StartOnMainMenu();
		Assert.Equal(15, Gold);
		Assert.Equal(500, Cash);
	}

	[Fact]
	public void UnlimitedEnergyBoughtWithGoldStartsThePass()
	{
		StartOnMainMenu();
		UserData.pInstance.AddCurrency(CurrencyType.HardCurrency, 15);
		EnergyManager energy = EnergyManager.GetInstance();
		OpenStore("GoldButton");

		Assert.True(UICamera.Click(Tile("UNLIMITED ENERGY")));
		EngineLoop.Step(5);
		Assert.True(PlayerCommands.Tap("PurchasePopUp/Buy"));

		Assert.Equal(0, Gold);
		// The pass, not a life over the full count.
		Assert.True(energy.pIsUnlimitedEnergyOn);
		Assert.Equal(energy.MaxEnergy, energy.EnergyCount);
	}

	[Fact]
	public void AnItemIsRefusedWithoutTheBalance()
	{
		StartOnMainMenu();
		OpenStore("GoldButton");

		// Too little gold for the tile: the mini-store offers gold instead.
		Assert.True(UICamera.Click(Tile("POCKET CASH")));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("MiniStore") != null, 60));
		Assert.True(PlayerCommands.Tap("MiniStore/Close"));

		// The balance spent while the confirmation is up: its Buy goes back to the gold packs.
		UserData.pInstance.AddCurrency(CurrencyType.HardCurrency, 10);
		Assert.True(UICamera.Click(Tile("WALLET OF CASH")));
		EngineLoop.Step(5);
		UserData.pInstance.SubtractCurrency(CurrencyType.HardCurrency, 5);
		string logged = LoggedOnTap("PurchasePopUp/Buy");

		Assert.Equal(5, Gold);
		Assert.Equal(0, Cash);
		Assert.DoesNotContain("soft_purchase_event", logged);
	}

	[Fact]
	public void BallStoreSellsRoundsOfAnOwnedBallAndAKickUsesOne()
	{
		StartOnMainMenu();
		// Ten fire-ball cards from bags unlock the ball with its first rounds.
		CardManager.AddQuanitityForItem("ballFire", 10);
		int rounds = BallSystemManager.GetRemainingRounds("ballFire");
		UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, 100);

		OpenBallStore();
		Assert.True(PlayerCommands.Tap("BallPopUp/Table/Option1"));
		Assert.Equal(rounds + 1, BallSystemManager.GetRemainingRounds("ballFire"));
		Assert.Equal(0, Cash);
		// Picked for play.
		Assert.True(PlayerCommands.Tap("BallPopUp/Equip/Button"));
		Assert.True(PlayerCommands.Tap("BallPopUp/Back"));
		// The classic ball's card opens too, its rounds unlimited.
		Assert.DoesNotContain("Exception", LoggedOnTap("ballClassic"));
		Assert.True(PlayerCommands.Tap("BallPopUp/Back"));
		Assert.True(PlayerCommands.Tap("UiShop/Back"));
		PlayerCommands.Wait(1);

		// A career stage: its first kick uses a round of the picked ball, the next kicks none.
		Tap("_CareerButton", "Later", "FirstLevelHighlight", "Panel - PreLevelUI(Clone)/Play");
		ScenarioLogic scenario = UnityEngine.Object.FindObjectOfType<ScenarioLogic>();
		for (int kick = 0; kick < 2; kick++)
		{
			Assert.True(EngineLoop.RunUntil(() => scenario.AcceptingSwipes, 3000));
			PlayerCommands.Wait(0.3f);
			Assert.Equal(kick == 0 ? rounds + 1 : rounds, BallSystemManager.GetRemainingRounds("ballFire"));
			MatchTests.Flick(scenario, new Vector3(2f, 1f, 0f));
			PlayerCommands.Wait(2);
		}
		Assert.Equal(rounds, BallSystemManager.GetRemainingRounds("ballFire"));
	}

	[Fact]
	public void ShopBannerOpensTheSalePromoAndGoldBuysIt()
	{
		StartOnMainMenu();
		UserData.pInstance.AddCurrency(CurrencyType.HardCurrency, 40);
		OpenStore("GoldButton");

		Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<ShopSalePromoItem>() != null, 60));
		Assert.True(PlayerCommands.Tap("BuyNow"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Panel - SalePromo") != null, 60));
		EngineLoop.Step(2);
		Assert.True(PlayerCommands.Tap("Panel - SalePromo/Buy"));

		Assert.Equal(0, Gold);
		Assert.Equal(3000, Cash);
		Assert.True(EnergyManager.GetInstance().pIsUnlimitedEnergyOn);
		// Bought once: the next pack for free players is offered instead.
		Assert.True(SalePromoManager.IsSalePromoAvailable());
		Assert.Equal("starter_pack", SalePromoManager.pSalePromoItem._SaleId);
	}

	[Fact]
	public void SalePromoShowsInsideItsTimeWindowForItsTargetUsers()
	{
		StartOnMainMenu();
		Assert.True(SalePromoManager.IsSalePromoAvailable());
		Assert.Equal("cash_energy_pack", SalePromoManager.pSalePromoItem._SaleId);

		// Before the window opens, nothing is on sale.
		DateTime now = ServerTime.pCurrentTime;
		ServerTime.SetServerTime(new DateTime(2023, 12, 31, 23, 0, 0, DateTimeKind.Utc));
		Assert.False(SalePromoManager.IsSalePromoAvailable());
		ServerTime.SetServerTime(now);

		// Once the pack for all players is bought, the starter pack is left, for players who never paid.
		UserData.AddData(UiPurchase.InAppPurchasedKey, 1);
		SalePromoManager.SalePromoPurchased("cash_energy_pack");
		Assert.False(SalePromoManager.IsSalePromoAvailable());
		UserData.AddData(UiPurchase.InAppPurchasedKey, 0);
		Assert.True(SalePromoManager.IsSalePromoAvailable());
		Assert.Equal("starter_pack", SalePromoManager.pSalePromoItem._SaleId);
	}
}
