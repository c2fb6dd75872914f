/*
 * Connects the custom jersey name and number inputs to JerseyManager and tracks whether the panel
 * is open. Focus changes on either field switch the capture system, and losing focus saves both
 * values to the database. The open state drives the dummy background, and disabling an open panel
 * closes it and tells listeners.
 */
using UnityEngine;
using System;

public class CustomJerseyPanel : MonoBehaviour 
{
	public UIInput inputName;
	public UIInput inputNumber;
	public UIGrid colorGrid;

	public GameObject toggleOpenButton;
	public GameObject closeBtn;
	public GameObject _DummyBg;

	public bool _isOpen;

	public event Action<string> OnNameInput;
	public event Action<string> OnNumberInput;
	public event Action<bool> OnNameInputSelected;
	public event Action<bool> OnNumberInputSelected;
	public event Action<bool> OnCustomJerseyToggle;

	void Start() 
	{
		UIEventListener.Get(toggleOpenButton).onClickBegin += (GameObject obj) => { HandleOnCustomJerseyToggle(); };

		if(closeBtn != null)
			UIEventListener.Get(closeBtn).onClickBegin += (GameObject obj) => { HandleOnCustomJerseyToggle(); };

		UIEventListener.Get(inputName.gameObject).onSelect += (GameObject obj, bool selected) => {
			// Raised without a null check; this works because Start subscribes a handler below,
			// before any select event can arrive.
			OnNameInputSelected(selected);
			if(selected == false)
			{
				SetJerseyNameAndNumberInDatabase();
			}
		};

		UIEventListener.Get(inputNumber.gameObject).onSelect += (GameObject obj, bool selected) => { 
			OnNumberInputSelected(selected); 
			if(selected == false)
			{
				SetJerseyNameAndNumberInDatabase();
			}
		};

		OnNameInput += JerseyManager.UpdateJerseyName;
		OnNumberInput += JerseyManager.UpdateJerseyNumber;

		OnNameInputSelected += JerseyManager.ToggleCaptureSystem;
		OnNumberInputSelected += JerseyManager.ToggleCaptureSystem;
	}

	void OnEnable()
	{
		// Refills both fields from the stored values each time the panel is shown.
		inputName.value = JerseyManager.jerseyName;
		inputNumber.value = JerseyManager.jerseyNumber;
	}

	void OnDisable()
	{
		if(_isOpen)
			SetCustomJerseyPanelOpen(false, true);
	}

	private void HandleOnCustomJerseyToggle()
	{
		SetCustomJerseyPanelOpen(!_isOpen);
		
		if(OnCustomJerseyToggle != null)
			OnCustomJerseyToggle(!_isOpen);		
	}

	public void SetCustomJerseyPanelOpen(bool isOpen, bool broadcastEvent = false)
	{
		if(broadcastEvent && OnCustomJerseyToggle != null)
			OnCustomJerseyToggle(_isOpen);
	
		_isOpen = isOpen;
		
		_DummyBg.SetActive(_isOpen);
	}

	void SetJerseyNameAndNumberInDatabase()
	{
		JerseyManager.UpdateJerseyName(inputName.value);
		
		JerseyManager.UpdateJerseyNumber(inputNumber.value);
		Singleton<JerseyManager>.Instance.SaveToDatabase();
	}
}
