/*
 * ShowInbox records the wanted tab in a static field, then loads the prefab once under
 * GuiManager's state panels or reuses the live instance. Show applies that tab to the toggles and
 * OnTabChange switches the panels to match. OnDestroy clears the instance, so the next ShowInbox
 * loads the prefab again.
 */
using SelneRa;
using UnityEngine;

/// <summary>
/// Inbox panel with a "Social" tab (challenges and friend items) and a "Messages" tab (server
/// messages, sale and update cards: UiMessages) and the unread-messages badge.
/// </summary>
public class UiInbox : GuiSingleton<UiInbox>
{
	public const string SocialTab = "Social";
	public const string MessagesTab = "Messages";
	public const string AssetPath = "inbox.unity3d/Panel-Inbox";

	public UiMessages _MessagePanel;
	public GameObject _SocialPanel;
	public UIToggle _SocialTabBtn;
	public UIToggle _MessagesTabBtn;
	public CGWidget _MessagesCount;
	public int _CurrentMessageCount;

	/// <summary>
	/// Static, so the tab can be chosen before any instance exists.
	/// </summary>
	private static string mDefaultTab = SocialTab;
	private static UiInbox mInstance;

	public static void ShowInbox(string inTab)
	{
		mDefaultTab = inTab;
		if (mInstance == null)
		{
			UiLoadingCursor.Show();
			ResourceManager.Load(AssetPath, OnInboxLoaded, ResourceManager.ResourceType.Object);
		}
		else
		{
			mInstance.Show();
		}
	}

	private static void OnInboxLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
	{
		if (inEvent == ResourceEvent.COMPLETE)
		{
			UiLoadingCursor.Show(false);
			// The loading cursor is hidden before instantiating; a null instance is skipped
			// without an error.
			mInstance = Utilities.Instantiate<UiInbox>(inObject, "Panel-Inbox", Singleton<GuiManager>.Instance._StatePanels);
			if (mInstance != null)
			{
				mInstance.Show();
			}
		}
		else if (inEvent == ResourceEvent.ERROR)
		{
			UiLoadingCursor.Show(false);
			CGDebug.LogError("Failed to load : " + inURL, CGDebug.Mask.None, CGDebug.Priority.High);
		}
	}

	public override void Show(bool animate = true)
	{
		base.Show(animate);
		// Any tab value other than MessagesTab opens the Social tab.
		bool social = mDefaultTab != MessagesTab;
		if (_SocialTabBtn != null)
		{
			_SocialTabBtn.value = social;
		}
		if (_MessagesTabBtn != null)
		{
			_MessagesTabBtn.value = !social;
		}
		// Called directly, so the panels match the toggles even if the toggles raise no change
		// event.
		OnTabChange();
		UpdateMessagesCount(_CurrentMessageCount);
	}

	/// <summary>
	/// Wired to the tab toggles' change event.
	/// </summary>
	public void OnTabChange()
	{
		bool messages = _MessagesTabBtn != null && _MessagesTabBtn.value;
		if (_SocialPanel != null)
		{
			_SocialPanel.SetActive(!messages);
		}
		if (_MessagePanel != null)
		{
			_MessagePanel.gameObject.SetActive(messages);
		}
	}

	public void UpdateMessagesCount(int inCount)
	{
		// Negative counts become 0, and a count of 0 hides the badge.
		_CurrentMessageCount = Mathf.Max(0, inCount);
		if (_MessagesCount != null)
		{
			_MessagesCount.gameObject.SetActive(_CurrentMessageCount > 0);
			_MessagesCount.SetText(_CurrentMessageCount.ToString());
		}
	}

	public void OnClickBack()
	{
		Hide();
		// Back always leads to MainMenu, whatever state opened the inbox.
		DalvarenFSM.pInstance.ChangeState("MainMenu");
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
