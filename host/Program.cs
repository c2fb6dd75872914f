// The start: runs the game as Unity would until the player is asked for input, printing the game's log: the main
// menu, or on a first launch the first-time tutorial once it shows its first step. Then it takes a player's
// commands from standard input (tap, swipe, wait, screen) until its end.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		string dataPath = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".soccergame");
		GameHost.Start(dataPath);
		bool reached = EngineLoop.RunUntil(() => GameHost.pCurrentState == "MainMenu" || GameHost.pInTutorial, 3000);
		int frames = Time.frameCount;
		// A few seconds on the main menu: from the second session on, the startup popup queue offers its notices.
		if (GameHost.pCurrentState == "MainMenu")
			EngineLoop.Step(150);
		if (!reached)
			Console.WriteLine("MainMenu not reached; state: " + GameHost.pCurrentState);
		else
			Console.WriteLine((GameHost.pInTutorial ? "Reached the first-time tutorial after " : "Reached MainMenu after ") + frames + " frames");
		if (reached)
			PlayerCommands.Run(Console.In, Console.Out);
		// The input's end closes the app.
		GameHost.Close();
		GameHost.Stop();
		return reached ? 0 : 1;
	}
}
