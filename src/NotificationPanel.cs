/*
 * Shows a short text over the other panels. One instance is created from the prefab on first use
 * and parented under the overlay panels. Each message resets a timed hide, so the latest message
 * stays for the full hold time.
 */
using SelneRa;
using UnityEngine;

/// <summary>
/// Short message toast (Resources "Panel - NotificationPanel") shown over the other panels for
/// _HoldTime seconds; a new message replaces the one on screen.
/// </summary>
public class NotificationPanel : GuiPanel
{
	public const string PrefabName = "Panel - NotificationPanel";

	public UILabel _Message;
	public float _HoldTime = 2f;

	private static NotificationPanel mInstance;

	public static void ShowUI(string inMessage)
	{
		CGDebug.Log("NotificationPanel: " + inMessage, CGDebug.Mask.None, CGDebug.Priority.Low);
		if (mInstance == null)
		{
			GameObject prefab = ResourceManager.LoadFromResources<GameObject>(PrefabName);
			if (prefab == null)
			{
				// A missing prefab drops the message silently, and the next call tries to load it
				// again.
				return;
			}
			GameObject go = Object.Instantiate(prefab) as GameObject;
			go.name = PrefabName;
			if (GuiManager.Instance != null && GuiManager.Instance._OverlayPanels != null)
			{
				go.transform.parent = GuiManager.Instance._OverlayPanels;
				// Position and scale are reset because assigning the parent keeps the world
				// transform.
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
			}
			mInstance = go.GetComponent<NotificationPanel>();
			if (mInstance == null)
			{
				// The component is added when the prefab lacks one, so mInstance is never null
				// past this point.
				mInstance = go.AddComponent<NotificationPanel>();
			}
		}
		mInstance.ShowMessage(inMessage);
	}

	private void ShowMessage(string inMessage)
	{
		if (_Message != null)
		{
			_Message.text = inMessage;
		}
		gameObject.SetActive(true);
		Show();
		// The pending hide is cancelled first. For example, a second message 1.5 s into the first
		// stays until 2 s after the second arrives.
		CancelInvoke("HideMessage");
		// Invoke finds the method by name, so renaming HideMessage would stop the panel from
		// hiding.
		Invoke("HideMessage", _HoldTime);
	}

	private void HideMessage()
	{
		Hide();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (mInstance == this)
		{
			mInstance = null;
		}
	}
}
