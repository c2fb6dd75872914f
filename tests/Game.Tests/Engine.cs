using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in keeps its world in statics: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Gives each test a fresh engine world with its own data folder.
public abstract class EngineTest : IDisposable
{
	protected readonly string mDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		EngineLoop.Reset(mDataPath);
	}

	public virtual void Dispose()
	{
		EngineLoop.Reset(mDataPath);
		try { Directory.Delete(mDataPath, true); } catch (IOException) { }
	}
}

// A test that starts the game as the host does; the server stops with the test.
public abstract class HostTest : EngineTest
{
	public override void Dispose()
	{
		GameHost.Stop();
		base.Dispose();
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
