/*
 * Raises OnPress whenever this object gets an OnClick message, and shows or hides the attached
 * label and background sprite when asked to.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(UIButton))]
public class ButtonClickAnouncer : MonoBehaviour {

	public UIButton button;
	public UILabel label;
	public UISprite bg;

	public event Action OnPress;

	void Awake() {
		if(button == null) {
			button = GetComponent<UIButton>();
		}
	}

	void OnClick()
	{
		if(OnPress != null) OnPress();
	}

	public void Enable()
	{
		label.enabled = true;
		bg.enabled = true;
	}

	public void Disable()
	{
		label.enabled = false;
		bg.enabled = false;
	}
}
