/*
 * Generic modal popup and its data types. Every ShowPanel overload that takes a message funnels
 * into the long overload, which only stores localized text in a PopupData and sets _showPopup.
 * Nothing appears until CheckForPopup passes that data to ShowPanel(PopupData) with localize left
 * true, so those strings go through Localization.Get a second time. ShowPanel(PopupData) fills the
 * labels, rewires the three events, shows and positions the buttons, picks the back button, and
 * calls Show. Each button click raises its event and then calls HidePanel, which clears all three
 * events so callbacks do not carry over to the next popup.
 */
using System;
using UnityEngine;
using SelneRa;

/// <summary>
/// Per-state colors for the ok and cancel buttons, serialized for editing in the inspector.
/// </summary>
[System.Serializable]
public class PopupColorInfo
{
	public string 		_State;
	
	public ButtonColorInfo 		_OkButton;
	public ButtonColorInfo 		_CancelButton;
}

[System.Serializable]
public class ButtonColorInfo
{	
	public Color		_SpriteColor;
	
	public Color		_NormalColor;
	public Color		_HoverColor;	
	public Color		_PressedColor;
}
/// <summary>
/// Describes one popup: its texts, which buttons appear, whether a text input is used, and the
/// callbacks for each button.
/// </summary>
public class PopupData
{
	public string  title;
	public string  message;
	
	public string  okayText;
	public Action onOkayClicked;
	
	public string  cancelText;
	public Action onCancelClicked;
	
	public bool showCancel = false;
	public bool showOk = false;
	public bool useInput = false;
	public bool _ShowClose = false;

	public Action OnCloseClicked = null;
}


public class PopupPanel : GuiPanel
{
	public event System.Action OnOkayClicked;
	public event System.Action OnCancelClicked;
	public event System.Action OnCloseClicked;
	
	public UILabel 		_Title;
	public GameObject 	btnOkay;
	public GameObject	btnCancel;
	public GameObject   _CloseBtn = null;
	public UILabel lblOkayText;
	public UISprite _OkaySprite;
	public UIButton _OkayButtonUI;
	public UILabel lblCancleText;
	public UISprite _CancelSprite;
	public UIButton _CancelButtonUI;
	public Transform posOkaySingle;
	public Transform posOkayDouble;
	public UILabel lblInfo;
	public UIInput input;
	public UILabel lblInput;
	
	/// <summary>
	/// Pending popup stored by the long ShowPanel overload. It is shown and cleared by
	/// CheckForPopup.
	/// </summary>
	PopupData _popupData;
	bool _showPopup = false;
	
	/// <summary>
	/// These are localization keys, except that defaultMessage is written to the label as is.
	/// </summary>
	string defaultMessage = "default_popup_txt";
	string defaultOkayText = "ok";
	string defaultCancelText = "cancel";

	public string _SubState = string.Empty;
	
	public DalvarenFSM _FSM;
	
	#region Unity Methods

	private void Start()
	{
		if(btnOkay != null)
		{
			// Handlers are attached to onClickBegin, so they fire when a press starts rather than
			// on a completed click.
			UIEventListener.Get(btnOkay).onClickBegin += HandleBtnOkayOnClicked;
		}
		
		if(btnCancel != null)
		{
			UIEventListener.Get(btnCancel).onClickBegin += HandleBtnCancelOnClicked;
		}

		if(_CloseBtn != null)
		{
			UIEventListener.Get(_CloseBtn).onClickBegin += HandleCloseBtnOnClicked;
		}
	}

	#endregion
	
	#region Class Methods
	
	public override void Init ()
	{	
		base.Init ();
	}
	
	/// <summary>
	/// Hides both ok and cancel. The close button also stays hidden, because inClose defaults to
	/// false.
	/// </summary>
	public void ShowInfoPanel(string message)
	{
		ShowPanel( message, defaultOkayText, null, defaultCancelText, null, false, false, false);
	}

	public void ShowPanel(string message, bool showCancel = false)
	{
		ShowPanel( message, defaultOkayText, null, defaultCancelText, null, showCancel, false, true);
	}
	
	public void ShowPanel(string message, Action onOkayClicked, bool showCancel = false)
	{
		ShowPanel( message, defaultOkayText, onOkayClicked, defaultCancelText, null, showCancel, false, true);
	}
	
	public void ShowPanel(string message, string okayText, bool showCancel = false)
	{
		ShowPanel( message, okayText, null, defaultCancelText, null, showCancel, false, true);
	}
	
	public void ShowPanel(string message, string okayText, Action onOkayClicked, bool showCancel = false)
	{
		ShowPanel( message, okayText, onOkayClicked, defaultCancelText, null, showCancel, false, true);
	}
	
	/// <summary>
	/// Supplying both callbacks always shows the cancel button.
	/// </summary>
	public void ShowPanel(string message, Action onOkayClicked, Action onCancelClicked)
	{
		ShowPanel( message, defaultOkayText, onOkayClicked, defaultCancelText, onCancelClicked, true, false, true);
	}
	
	public void ShowPanel(string message, string okayText, Action onOkayClicked, Action onCancelClicked, string cancelText)
	{
		ShowPanel( message, okayText, onOkayClicked, cancelText, onCancelClicked, true, false, true);
	}
	
	public void ShowPanel(string message, string okayText, Action onOkayClicked, string cancelText, Action onCancelClicked, bool showCancel=false, bool useInput=false, bool showOk = true, Action onCloseClicked = null, bool inClose = false, string inTitle = "")
	{
		CGDebug.Log("Showing Popup");
		
		_popupData = new PopupData();

		if(!string.IsNullOrEmpty(inTitle))
		{
			// Semicolons in the localized text are replaced with commas.
			_popupData.title = Localization.Get(inTitle).Replace(";", ",");
		}
		else
		{
			_popupData.title = inTitle;
		}

		if(!string.IsNullOrEmpty(message))
		{
			_popupData.message = Localization.Get(message).Replace(";", ",");
		}
		else
		{
			_popupData.message = message;
		}

		_popupData.okayText = Localization.Get(okayText);
		_popupData.onOkayClicked = onOkayClicked;
		
		_popupData.cancelText = Localization.Get(cancelText);
		_popupData.onCancelClicked = onCancelClicked;

		_popupData.showCancel = showCancel;
		_popupData.showOk = showOk;
		_popupData.useInput = useInput;

		_popupData._ShowClose = inClose;
		_popupData.OnCloseClicked = onCloseClicked;

		// Only marks the popup as pending. CheckForPopup must run before it is displayed.
		_showPopup = true;
	}

	public void ShowPanel(PopupData popupData, bool localize = true)
	{
		// A popup already on screen is hidden before it is reused.
		if(this.gameObject.activeSelf)
		{
			Hide();
		}
		
		CGDebug.Log("Showing Popup");
		
		if(!string.IsNullOrEmpty(popupData.title) && localize)
		{
			_Title.text  = Localization.Get(popupData.title);
		}
		else
		{
			_Title.text = popupData.title;
		}
		
		// Previous handlers are dropped before the new callbacks are added, so only this popup's
		// callbacks fire.
		OnOkayClicked	= null;
		OnCancelClicked	= null;
		OnCloseClicked	= null;
		
		this.OnOkayClicked += popupData.onOkayClicked;
		this.OnCancelClicked += popupData.onCancelClicked;
		this.OnCloseClicked += popupData.OnCloseClicked;
		
		if(!string.IsNullOrEmpty(popupData.okayText))
		{
			string okay = popupData.okayText;

			if(localize)
			{
				lblOkayText.text = Localization.Get(okay);
			}
			else
			{
				lblOkayText.text = okay;
			}
		}
		else if(lblOkayText != null)
		{
			lblOkayText.text = Localization.Get(defaultOkayText);
		}
		
		if(!string.IsNullOrEmpty(popupData.cancelText))
		{
			string cancel = popupData.cancelText;
			
			lblCancleText.text = Localization.Get(cancel);
		}
		else if(lblCancleText != null)
		{
			lblCancleText.text = Localization.Get(defaultCancelText);
		}

		if(btnOkay != null)
		{
			btnOkay.SetActive(popupData.showOk);
		}

		if(btnCancel != null)
		{
			btnCancel.SetActive(popupData.showCancel);
		}

		if(_CloseBtn != null)
		{
			_CloseBtn.SetActive(popupData._ShowClose);
		}

		if(btnOkay != null)
		{
			// The ok button sits in the single-button slot when cancel is hidden, and in the
			// paired slot otherwise.
			if(!popupData.showCancel)
			{
				btnOkay.transform.localPosition = posOkaySingle.localPosition;
			}
			else
			{
				btnOkay.transform.localPosition = posOkayDouble.localPosition;
			}
		}
		
		
		if(!string.IsNullOrEmpty(popupData.message))
		{
			if(localize)
			{
				lblInfo.text = Localization.Get(popupData.message).Replace(";", ",");
			}
			else
			{
				lblInfo.text = popupData.message;
			}
		}
		else if(lblInfo != null)
		{
			lblInfo.text = defaultMessage;
		}
		
		// In input mode the message moves from lblInfo to lblInput. It is localized there
		// regardless of the localize flag.
		if(popupData.useInput && lblInfo != null)
		{
			lblInfo.text = string.Empty;
			if (!string.IsNullOrEmpty(popupData.message))
			{
				lblInput.text =  Localization.Get(popupData.message).Replace(";", ",");
			}
			else
			{
				lblInput.text = popupData.message;
			}
		}
		
		// The back button maps to cancel when cancel is shown, else to ok when only ok is shown.
		// With neither shown, _BackButton keeps its previous value.
		if(popupData != null && popupData.showCancel)
		{
			UIButton backBtn = btnCancel.GetComponent<UIButton>();

			if(backBtn != null)
			{
				_BackButton = backBtn;
			}
		}
		else if(popupData != null && popupData.showOk && !popupData.showCancel)
		{
			UIButton okayBtn = btnOkay.GetComponent<UIButton>();
			if(okayBtn != null)
			{
				_BackButton = okayBtn;
			}
		}

		if(input != null)
		{
			input.gameObject.SetActive(popupData.useInput);
		}
		
		Show();
	}
	
	public void SetPopupText(string text)
	{
		lblInfo.text = Localization.Get(text).Replace(";", ",");
	}
	
	/// <summary>
	/// Shows the title and message with every button hidden and leaves the events untouched. Only
	/// HidePanel or another ShowPanel call removes it.
	/// </summary>
	public void ShowPopupOnlyText(PopupData data)
	{
		_Title.text = Localization.Get(data.title);
		lblInfo.text = Localization.Get(data.message);

		if(btnCancel != null)
		{
			btnCancel.SetActive(false);
		}

		if(_CloseBtn != null)
		{
			_CloseBtn.SetActive(false);
		}

		if(btnOkay != null)
		{
			btnOkay.SetActive(false);
		}
		
		Show();
	}
	
	/// <summary>
	/// Clears all three events after hiding, so any later click raises nothing until
	/// ShowPanel(PopupData) wires new callbacks.
	/// </summary>
	public void HidePanel()
	{
		Hide();
		
		OnOkayClicked	= null;
		OnCancelClicked	= null;
		OnCloseClicked	= null;
	}

	public void CancelPanel()
	{
		if(OnCancelClicked != null)
		{
			OnCancelClicked();
		}
		
		HidePanel();
	}

	public void ClosePanel()
	{
		if(OnCloseClicked != null)
		{
			OnCloseClicked();
		}
		
		HidePanel();
	}
	
	/// <summary>
	/// Displays the popup stored by the long ShowPanel overload, then clears the flag so it is
	/// shown once.
	/// </summary>
	public void CheckForPopup()
	{
		if(_showPopup)
		{
			ShowPanel(_popupData);
			_showPopup = false;
		}
	}

	#endregion
	#region Implementation
	
	protected override void OnShown()
	{
		base.OnShown();
	}
	
	protected override void OnHidden()
	{
	}
	
	/// <summary>
	/// The event is raised before HidePanel. A callback that synchronously calls
	/// ShowPanel(PopupData) would have that popup hidden and its events cleared right after. A
	/// callback that uses the deferred overloads only queues the new popup.
	/// </summary>
	private void HandleBtnOkayOnClicked(GameObject obj)
	{
		if(OnOkayClicked!=null)
		{
			OnOkayClicked();
		}
		
		HidePanel();	
	}
	
	private void HandleBtnCancelOnClicked(GameObject obj)
	{
		CancelPanel();	
	}

	private void HandleCloseBtnOnClicked(GameObject obj)
	{
		ClosePanel();
	}
	#endregion
}
