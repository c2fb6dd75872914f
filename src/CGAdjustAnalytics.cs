using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Attribution events (Adjust event tokens). No attribution service is connected here, so the
/// tokens sent are kept in memory.
/// </summary>
public static class CGAdjustAnalytics
{
	private static readonly List<string> mSentEvents = new List<string>();

	public static void SendCustomEvent(string inEventToken)
	{
		if (string.IsNullOrEmpty(inEventToken))
		{
			return;
		}
		mSentEvents.Add(inEventToken);
		Debug.Log("[Adjust] " + inEventToken);
	}
}
