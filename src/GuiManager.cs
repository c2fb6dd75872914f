using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The scene's UI hub: the shared popup, transition, tutorial, reward and purchase panels, and the
/// parents (_Root, _StatePanels, _OverlayPanels) that loaded panels are put under. The statics
/// work on the registered instance and do nothing (with a warning) when there is none.
/// </summary>
public class GuiManager : Singleton<GuiManager>
{
	/// <summary>
	/// Which message box follows a purchase confirmation; NONE shows none.
	/// </summary>
	public enum GUIMessageBox
	{
		NONE
	}

	public const string NoInternetTitleKey = "no_internet_title";
	public const string NoInternetMessageKey = "no_internet";
	public const string FBConnectedMessageKey = "fb_connected";

	public GameObject _Root;
	public Transform _StatePanels;
	public Transform _OverlayPanels;
	public Transform _iPhoneXScaler;

	public PopupPanel popupPanel;
	public UiTransitionPanel _TransitionPanel;
	public TutorialPanel tutorialPanel;
	public VideoAdRewardPopup _VideoRewardPopupPanel;
	public EffectsPanel _EffectsPanel;
	public PurchaseConfirmationPanel _PurchaseConfirmationPanel;

	/// <summary>
	/// Seconds callers wait after ShowTransitionPanel before the heavy work, so the transition is on
	/// screen first.
	/// </summary>
	public float _TransitionDeay = 0.5f;

	private static bool mAllowNoInternetPopUp = true;
	private int mTransitionRequest = 0;

	public PopupPanel Popup
	{
		get { return popupPanel; }
	}

	/// <summary>
	/// True while the transition panel covers the screen; back keys are ignored then.
	/// </summary>
	public bool pProcessing
	{
		get { return _TransitionPanel != null && _TransitionPanel.isShown; }
	}

	protected virtual void Awake()
	{
		RegisterSingleton(this);
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
	}

	// A level that holds the tutorials' manager: the tutorial panel follows its tutorials from then on.
	private void OnSceneLoaded(UnityEngine.SceneManagement.Scene inScene, UnityEngine.SceneManagement.LoadSceneMode inMode)
	{
		if (tutorialPanel != null && Singleton<TutorialManager>.HasInstance())
		{
			tutorialPanel.InitTutorialPanel();
		}
	}

	protected virtual void Update()
	{
		// The long PopupPanel.ShowPanel overload only queues its popup; it is shown from here.
		if (popupPanel != null)
		{
			popupPanel.CheckForPopup();
		}
	}

	private static GuiManager GetManager(string inCaller)
	{
		GuiManager manager = Instance;
		if (manager == null)
		{
			Debug.LogWarning("GuiManager." + inCaller + ": no GuiManager in the scene");
		}
		return manager;
	}

	public static void ShowTransitionPanel(string inTextKey, UiTransitionPanel.TextPriority inPriority = UiTransitionPanel.TextPriority.Overridable)
	{
		GuiManager manager = GetManager("ShowTransitionPanel");
		if (manager == null || manager._TransitionPanel == null)
		{
			return;
		}
		// A newer show cancels a delayed hide that is still waiting.
		manager.mTransitionRequest++;
		manager._TransitionPanel.ShowTransition(inTextKey, inPriority);
	}

	public static void HideTransitionPanel(float inDelay = 0f)
	{
		GuiManager manager = GetManager("HideTransitionPanel");
		if (manager == null || manager._TransitionPanel == null)
		{
			return;
		}
		manager.mTransitionRequest++;
		if (inDelay > 0f && manager.isActiveAndEnabled)
		{
			manager.StartCoroutine(manager.HideTransitionAfter(inDelay, manager.mTransitionRequest));
		}
		else
		{
			manager.HideTransition();
		}
	}

	private IEnumerator HideTransitionAfter(float inDelay, int inRequest)
	{
		yield return new WaitForSecondsRealtime(inDelay);
		if (inRequest == mTransitionRequest)
		{
			HideTransition();
		}
	}

	private void HideTransition()
	{
		if (_TransitionPanel.isShown)
		{
			_TransitionPanel.Hide();
		}
	}

	/// <summary>
	/// KOTournamentManager turns the popup off during a match, where an in-game icon replaces it.
	/// </summary>
	public static void AllowNoInternetPopUp(bool inAllow)
	{
		mAllowNoInternetPopUp = inAllow;
	}

	/// <summary>
	/// Shows the no-internet message in the popup panel; OK hides it and calls inOnOkay. With
	/// fullScreen the transition panel's no-internet block covers the screen behind it until OK;
	/// with preventBackButton the back key cannot close it.
	/// </summary>
	public static void ShowNoInternetPopUp(Action inOnOkay = null, bool fullScreen = false, bool preventBackButton = false)
	{
		if (!mAllowNoInternetPopUp)
		{
			return;
		}
		GuiManager manager = GetManager("ShowNoInternetPopUp");
		if (manager == null || manager.popupPanel == null)
		{
			return;
		}

		bool coverScreen = fullScreen && manager._TransitionPanel != null;
		if (coverScreen)
		{
			manager.mTransitionRequest++;
			manager._TransitionPanel.ShowTransition(NoInternetMessageKey, UiTransitionPanel.TextPriority.NonOverridable, NoInternetTitleKey, NoInternetMessageKey);
		}

		PopupData data = new PopupData();
		data.title = NoInternetTitleKey;
		data.message = NoInternetMessageKey;
		data.okayText = "ok";
		data.showOk = true;
		data.onOkayClicked = () =>
		{
			if (coverScreen)
			{
				HideTransitionPanel();
			}
			if (inOnOkay != null)
			{
				inOnOkay();
			}
		};
		manager.popupPanel.ShowPanel(data, true);

		if (preventBackButton)
		{
			manager.popupPanel._BackButton = null;
		}
	}

	public static void ShowConnectedToFBMessage()
	{
		GuiManager manager = GetManager("ShowConnectedToFBMessage");
		if (manager == null || manager.popupPanel == null)
		{
			return;
		}
		PopupData data = new PopupData();
		data.title = string.Empty;
		data.message = FBConnectedMessageKey;
		data.okayText = "ok";
		data.showOk = true;
		manager.popupPanel.ShowPanel(data, true);
	}

	/// <summary>
	/// Replays each tweener from its start.
	/// </summary>
	public static void PlayTweenArray(UITweener[] inTweeners)
	{
		if (inTweeners == null)
		{
			return;
		}
		foreach (UITweener tweener in inTweeners)
		{
			if (tweener != null)
			{
				tweener.enabled = true;
				tweener.ResetToBeginning();
				tweener.PlayForward();
			}
		}
	}

	/// <summary>
	/// Asks the player to confirm spending inCost on inItemName. Without a confirmation panel the
	/// request is cancelled, so the caller is not left waiting.
	/// </summary>
	public void ShowPurchaseConfirmation(string inItemName, int inCost, Action inOnOkay, Action inOnCancel, GUIMessageBox inMessageBox)
	{
		if (_PurchaseConfirmationPanel == null)
		{
			Debug.LogWarning("GuiManager.ShowPurchaseConfirmation: no purchase confirmation panel");
			if (inOnCancel != null)
			{
				inOnCancel();
			}
			return;
		}
		_PurchaseConfirmationPanel.ShowPanel(inItemName, inCost, inOnOkay, inOnCancel);
	}
}
