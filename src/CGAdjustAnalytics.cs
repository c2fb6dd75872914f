using UnityEngine;

/// <summary>
/// Attribution events (Adjust event tokens). No attribution service is connected here, so the
/// tokens sent are logged.
/// </summary>
public static class CGAdjustAnalytics
{
	public static void SendCustomEvent(string inEventToken)
	{
		if (string.IsNullOrEmpty(inEventToken))
		{
			return;
		}
		Debug.Log("[Adjust] " + inEventToken);
	}
}
