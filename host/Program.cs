// The start: does Unity's part (build the start scene, run the player loop) and no more.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		string dataPath = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".soccergame");
		EngineLoop.Reset(dataPath);
		EngineLoop.Step(30);
		Console.WriteLine("Ran " + Time.frameCount + " frames");
		return 0;
	}
}
