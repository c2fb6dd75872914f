using System;
using UnityEngine;

/// <summary>
/// A toggle button: a click flips its state and tells the listeners (GuiRadioButton keeps one of
/// a group on).
/// </summary>
public class GuiButton : MonoBehaviour
{
	public bool isToggled;
	public GameObject _ToggledState;

	public event Action<GuiButton, bool> OnToggle;

	public void SetToggledState(bool inToggled)
	{
		if (_ToggledState != null)
		{
			_ToggledState.SetActive(inToggled);
		}
	}

	private void OnClick()
	{
		isToggled = !isToggled;
		SetToggledState(isToggled);
		if (OnToggle != null)
		{
			OnToggle(this, isToggled);
		}
	}
}
