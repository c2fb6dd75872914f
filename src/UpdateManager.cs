using System;
using System.Collections.Generic;

/// <summary>
/// Tells the managers that a newer copy of a data file they read is available, so they load it
/// again. Listeners are kept per file name.
/// </summary>
public static class UpdateManager
{
	private static readonly Dictionary<string, List<Action<string>>> mListeners = new Dictionary<string, List<Action<string>>>();

	public static void AddUpdateListener(string inFileName, Action<string> inListener)
	{
		if (string.IsNullOrEmpty(inFileName) || inListener == null)
		{
			return;
		}
		List<Action<string>> list;
		if (!mListeners.TryGetValue(inFileName, out list))
		{
			list = new List<Action<string>>();
			mListeners.Add(inFileName, list);
		}
		if (!list.Contains(inListener))
		{
			list.Add(inListener);
		}
	}

	public static void RemoveUpdateListener(string inFileName, Action<string> inListener)
	{
		List<Action<string>> list;
		if (inFileName != null && mListeners.TryGetValue(inFileName, out list))
		{
			list.Remove(inListener);
		}
	}
}
