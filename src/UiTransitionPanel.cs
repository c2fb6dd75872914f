using SelneRa;
using UnityEngine;

/// <summary>
/// Shows a transition panel with localized text, plus an optional title and description block. Text
/// shown with NonOverridable priority stays in place through later ShowTransition calls until Hide
/// resets the priority.
/// </summary>
public class UiTransitionPanel : GuiPanel
{
	public enum TextPriority
	{
		Overridable,
		NonOverridable
	}
	
	public UILabel _TransitionMsgTitle;
	public UILabel _TransitionMsgDescp;
	public GameObject _NoInternetObject;
	public CGWidget _TransitionText;
	
	TextPriority mDisplayingTextPriority = TextPriority.Overridable;

	public void SetText(string textKey)
	{
		_TransitionText._Label.text = Localization.Get(textKey);
	}

	public void ShowTransition(string transitionTextKey, TextPriority priority, string titleKey = "", string descriptionKey = "")
	{
		// Text is only replaced while the current priority is Overridable. Showing "a" as
		// NonOverridable and then "b" keeps "a" on screen.
		if(mDisplayingTextPriority == TextPriority.Overridable)
		{
			SetText(transitionTextKey);
			mDisplayingTextPriority = priority;
		}

		// The message block appears when either key is non-empty.
		if(string.IsNullOrEmpty(titleKey) && string.IsNullOrEmpty(descriptionKey))
		{
			_NoInternetObject.SetActive(false);
		}
		else
		{	
			_NoInternetObject.SetActive(true);
			_TransitionMsgTitle.text = Localization.Get(titleKey);
			_TransitionMsgDescp.text = Localization.Get(descriptionKey);
		}

		if(!isShown)
			Show();
	}
	
	public override void Hide (bool animate = true)
	{
		base.Hide(animate);
		mDisplayingTextPriority = TextPriority.Overridable;
	}
}
