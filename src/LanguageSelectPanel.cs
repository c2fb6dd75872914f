/*
 * Rebuilds the language buttons each time the panel is shown. Each button is named after its
 * language, and the click handler reads the language back from that name. The current language is
 * disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists the known languages, one button each made from a template; a click makes that language
/// active, tells the caller and closes the panel.
/// </summary>
public class LanguageSelectPanel : GuiPanel
{
	public UIGrid _Grid;
	public CGWidget _Template;
	public GameObject _CloseButton;

	public Action OnLanguageChanged;

	private readonly List<CGWidget> mItems = new List<CGWidget>();

	public override void Show(bool animate = true)
	{
		base.Show(animate);
		Populate();
		if (_CloseButton != null)
		{
			UIEventListener.Get(_CloseButton).onClick = OnCloseClicked;
		}
	}

	void Populate()
	{
		// Buttons from the last Show are destroyed so reopening does not duplicate them.
		foreach (CGWidget item in mItems)
		{
			Destroy(item.gameObject);
		}
		mItems.Clear();

		string[] languages = Localization.knownLanguages;
		if (languages == null || _Template == null)
		{
			return;
		}

		GameObject parent = _Grid != null ? _Grid.gameObject : gameObject;
		for (int i = 0; i < languages.Length; i++)
		{
			GameObject go = NGUITools.AddChild(parent, _Template.gameObject);
			// The button's name carries the language to OnLanguageClicked.
			go.name = languages[i];
			go.SetActive(true);
			CGWidget item = go.GetComponent<CGWidget>();
			item.SetText(languages[i], true);
			item.SetDisabled(languages[i] == Localization.language, true);
			UIEventListener.Get(go).onClick = OnLanguageClicked;
			mItems.Add(item);
		}
		_Template.gameObject.SetActive(false);
		if (_Grid != null)
		{
			_Grid.Reposition();
		}
	}

	void OnLanguageClicked(GameObject go)
	{
		// Choosing the language already active only closes the panel, and no change is reported.
		if (go.name != Localization.language)
		{
			Localization.language = go.name;
			if (OnLanguageChanged != null)
			{
				OnLanguageChanged();
			}
		}
		Hide(true);
	}

	void OnCloseClicked(GameObject go)
	{
		Hide(true);
	}
}
