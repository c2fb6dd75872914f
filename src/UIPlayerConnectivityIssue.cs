using System.Collections.Generic;
using UnityEngine;
using SelneRa;

/// <summary>
/// The in-match "no internet" icon. While enabled (during a match, Enable(true)) every live
/// instance shows _Icon when the connection is lost and hides it again when it is back.
/// </summary>
public class UIPlayerConnectivityIssue : MonoBehaviour
{
	public GameObject _Icon;

	private static bool mEnabled;
	private static readonly List<UIPlayerConnectivityIssue> mInstances = new List<UIPlayerConnectivityIssue>();

	public static void Enable(bool inEnable)
	{
		mEnabled = inEnable;
		foreach (UIPlayerConnectivityIssue instance in mInstances.ToArray())
		{
			instance.UpdateIcon();
		}
	}

	private void Awake()
	{
		mInstances.Add(this);
		ConnectivityMonitor.AddListener(OnConnectivityChanged);
		UpdateIcon();
	}

	private void OnDestroy()
	{
		mInstances.Remove(this);
		ConnectivityMonitor.RemoveListener(OnConnectivityChanged);
	}

	private void OnConnectivityChanged(ConnectivityMonitor.Status inStatus)
	{
		UpdateIcon();
	}

	private void UpdateIcon()
	{
		if (_Icon != null)
		{
			_Icon.SetActive(mEnabled && ConnectivityMonitor.pStatus == ConnectivityMonitor.Status.Offline);
		}
	}
}
