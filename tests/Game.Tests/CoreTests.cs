using SelneRa;
using UnityEngine;
using Xunit;

// The project's core classes as the first-commit code uses them.
public class CoreTests : EngineTest
{
	[Fact]
	public void LoadLevelGoesThroughTheTransitionAndReportsTheLevelReady()
	{
		string ready = null;
		System.Action<string> onReady = name => ready = name;
		// The event is static, so the handler is removed in finally; otherwise it would keep
		// firing into later tests.
		LevelInit.OnLevelReady += onReady;
		var kept = new GameObject("Kept");
		Object.DontDestroyOnLoad(kept);
		var dropped = new GameObject("Dropped");
		EngineLoop.RegisterScene("level", () => new GameObject("LevelRoot"));
		try
		{
			ResourceManager.LoadLevel("level");
			EngineLoop.Step(5);
			Assert.Null(GameObject.Find("LevelRoot"));
			EngineLoop.Step(30);

			Assert.NotNull(GameObject.Find("LevelRoot"));
			Assert.True(kept);
			Assert.False(dropped);
			Assert.Equal("level", ready);
			Assert.Equal("level", ResourceManager.pCurrentLevel);
		}
		finally
		{
			LevelInit.OnLevelReady -= onReady;
		}
	}

	[Fact]
	public void SpendingNeedsTheBalanceAndTheSavedBalanceSurvivesARestart()
	{
		UserData.Load();
		UserData data = UserData.pInstance;
		int start = data.SoftCurrency;
		data.AddCurrency(CurrencyType.SoftCurrency, 50);

		// The balance is start + 50, so asking for start + 80 must fail and leave it unchanged;
		// spending 30 then leaves start + 20, which must come back after Reset and Load.
		Assert.False(data.SubtractCurrency(CurrencyType.SoftCurrency, start + 80));
		Assert.Equal(start + 50, data.SoftCurrency);
		Assert.True(data.SubtractCurrency(CurrencyType.SoftCurrency, 30));
		UserData.Save();

		EngineLoop.Reset(mDataPath);
		UserData.Load();
		Assert.Equal(start + 20, UserData.pInstance.SoftCurrency);
	}
}
