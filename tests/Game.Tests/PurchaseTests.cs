using System;
using System.IO;
using System.Linq;
using SelneRa;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The shop's real-money path as the game runs it: the store stand-in answers unpaid, and a purchase the
// test itself approves still has to pass the server's receipt check, which the server stand-in refuses.
public class PurchaseTests : IDisposable
{
	readonly string mDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		GameHost.Stop();
		EngineLoop.Reset(mDataPath);
		try { Directory.Delete(mDataPath, true); } catch (IOException) { }
	}

	[Fact]
	public void RealMoneyPurchaseIsDeclinedAndAnApprovedOneFailsTheReceiptCheck()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		CGMarkeItem pack = CGPurchaseManager.GetMarketItems().First(i => !string.IsNullOrEmpty(i._ProductId));
		int gold = UserData.pInstance.HardCurrency;
		int cancelled = 0, purchased = 0, errors = 0;
		Action<Product> onCancel = p => cancelled++;
		Action<Product, string> onPurchased = (p, s) => purchased++;
		Action<int> onError = e => errors++;
		CGPurchaseManager.OnItemPurchaseCancel += onCancel;
		CGPurchaseManager.OnItemPurchased += onPurchased;
		CGPurchaseManager.OnUnexpectedError += onError;
		try
		{
			CGPurchaseManager.BuyItem(pack._ProductId, string.Empty);
			EngineLoop.Step(5);
			Assert.Equal(1, cancelled);

			UnityPurchasing.ApproveNextPurchase();
			CGPurchaseManager.BuyItem(pack._ProductId, string.Empty);
			Assert.True(EngineLoop.RunUntil(() => errors > 0, 100));

			Assert.Equal(0, purchased);
			Assert.Equal(gold, UserData.pInstance.HardCurrency);
		}
		finally
		{
			CGPurchaseManager.OnItemPurchaseCancel -= onCancel;
			CGPurchaseManager.OnItemPurchased -= onPurchased;
			CGPurchaseManager.OnUnexpectedError -= onError;
		}
	}
}
