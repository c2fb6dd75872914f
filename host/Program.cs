// The start: runs the game as Unity would until the main menu is reached (or a frame limit), printing the game's log,
// then takes a player's commands from standard input (tap, swipe, wait, screen) until its end.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		string dataPath = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".soccergame");
		GameHost.Start(dataPath);
		bool reached = GameHost.RunUntilState("MainMenu", 3000);
		int frames = Time.frameCount;
		// A few seconds on the main menu: from the second session on, the startup popup queue offers its notices.
		EngineLoop.Step(150);
		Console.WriteLine(reached ? "Reached MainMenu after " + frames + " frames" : "MainMenu not reached; state: " + GameHost.pCurrentState);
		if (reached)
			PlayerCommands.Run(Console.In, Console.Out);
		GameHost.Stop();
		return reached ? 0 : 1;
	}
}
