using System;
using System.IO;
using System.Linq;
using SelneRa;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The shop's real-money path as the game runs it: the store stand-in answers unpaid, and a purchase the
// test itself approves still has to pass the server's receipt check, which the server stand-in refuses.
public class PurchaseTests : HostTest
{
	[Fact]
	public void RealMoneyPurchaseIsDeclinedAndAnApprovedOneFailsTheReceiptCheck()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		// The shop's gold packs, from the top bar: each tile sells its pack through the store.
		Assert.True(PlayerCommands.Tap("GoldButton"));
		Assert.True(EngineLoop.RunUntil(() => GoldPack() != null, 300));
		int gold = UserData.pInstance.HardCurrency;
		int started = 0, cancelled = 0, purchased = 0, errors = 0;
		Action<Product> onStart = p => started++;
		Action<Product> onCancel = p => cancelled++;
		Action<Product, string> onPurchased = (p, s) => purchased++;
		Action<int> onError = e => errors++;
		CGPurchaseManager.OnItemPurchaseStarted += onStart;
		CGPurchaseManager.OnItemPurchaseCancel += onCancel;
		CGPurchaseManager.OnItemPurchased += onPurchased;
		CGPurchaseManager.OnUnexpectedError += onError;
		try
		{
			Assert.True(UICamera.Click(GoldPack()));
			Assert.True(EngineLoop.RunUntil(() => cancelled > 0, 100));
			Assert.Equal("The purchase could not be completed.", GuiManager.Instance.popupPanel._Title.text);

			UnityPurchasing.ApproveNextPurchase();
			Assert.True(UICamera.Click(GoldPack()));
			Assert.True(EngineLoop.RunUntil(() => errors > 0, 100));

			// Both reached the store; the approved one was paid, then the receipt check refused it.
			Assert.Equal(2, started);
			Assert.Equal(1, cancelled);
			Assert.Equal(0, purchased);
			Assert.Equal(gold, UserData.pInstance.HardCurrency);
			Assert.False(UserData.IsPayingUser());
		}
		finally
		{
			CGPurchaseManager.OnItemPurchaseStarted -= onStart;
			CGPurchaseManager.OnItemPurchaseCancel -= onCancel;
			CGPurchaseManager.OnItemPurchased -= onPurchased;
			CGPurchaseManager.OnUnexpectedError -= onError;
		}
	}

	static GameObject GoldPack()
	{
		UiPurchaseItem item = UnityEngine.Object.FindObjectsOfType<UiPurchaseItem>().FirstOrDefault(i => i._Name.text == "HANDFUL OF GOLD" && i.gameObject.activeInHierarchy);
		return item != null ? item.gameObject : null;
	}
}
