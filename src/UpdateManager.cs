using System;

/// <summary>
/// Where the managers ask to hear of a newer copy of a data file they read. No newer copy arrives
/// here, so nothing is announced and the listeners are not kept.
/// </summary>
public static class UpdateManager
{
	public static void AddUpdateListener(string inFileName, Action<string> inListener)
	{
	}

	public static void RemoveUpdateListener(string inFileName, Action<string> inListener)
	{
	}
}
