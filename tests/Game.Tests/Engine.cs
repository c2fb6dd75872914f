using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The engine stand-in keeps its world in statics: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Gives each test a fresh engine world with its own data folder.
public abstract class EngineTest : IDisposable
{
	protected readonly string mDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	// Whether a new data folder the game starts on (mDataPath, a folder of its own) holds a returning player.
	protected static bool sReturningPlayer = true;

	// A test's player has done the first-time tutorial, unless the test says it is a first launch: the folder
	// gets the tutorial-done flag the way the game saves it when the tutorial ends.
	[ModuleInitializer]
	internal static void SeedReturningPlayers()
	{
		GameHost.pOnDataFolderOpened = SeedReturningPlayer;
	}

	static void SeedReturningPlayer(string dataPath)
	{
		if (!sReturningPlayer || PlayerPrefs.HasKey(UserData.PREFS_KEY))
			return;
		UserData.AddData("FirstLaunch", 133);
		UserData.AddData(SHBasicsTutorialFlowManager._RestartBasicsTutorialKey, 1);
		UserData.Save();
	}

	protected EngineTest()
	{
		sReturningPlayer = true;
		// The game's statics start as a fresh process has them, whatever test ran before.
		GameHost.ResetGameStatics();
		EngineLoop.Reset(mDataPath);
	}

	public virtual void Dispose()
	{
		EngineLoop.Reset(mDataPath);
		try { Directory.Delete(mDataPath, true); } catch (IOException) { }
	}
}

// A test that starts the game as the host does; the server stops with the test. Its server keeps what it stores
// beside an admin file of the test's own (a copy of the shipped one), so no test finds another's accounts or boards.
public abstract class HostTest : EngineTest
{
	readonly string mServerPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N") + "-server");

	protected HostTest()
	{
		Directory.CreateDirectory(mServerPath);
		File.Copy(Path.Combine(AppContext.BaseDirectory, "GameServer", "admin.json"), Path.Combine(mServerPath, "admin.json"));
		Environment.SetEnvironmentVariable(GameServer.Server.AdminVariable, Path.Combine(mServerPath, "admin.json"));
	}

	public override void Dispose()
	{
		GameHost.Stop();
		sReturningPlayer = true;
		Environment.SetEnvironmentVariable(GameServer.Server.AdminVariable, null);
		base.Dispose();
		try { Directory.Delete(mServerPath, true); } catch (IOException) { }
	}

	// The game started in this test's data folder, on the main menu.
	protected void StartOnMainMenu()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
	}

	// Taps each object in turn, a second apart, as a player does.
	protected static void Tap(params string[] objects)
	{
		foreach (string name in objects)
		{
			Assert.True(PlayerCommands.Tap(name), name + " is not on screen");
			PlayerCommands.Wait(1);
		}
	}
}
