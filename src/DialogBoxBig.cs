/*
 * Shows a paged dialog from a list of page data. One instance is loaded from the prefab on the
 * first call and reused after that. Each call rebuilds every page from a hidden template and then
 * shows the requested page. ShowPage is the only place that changes the visible page, the
 * previous/next buttons and the page label. OnDestroy clears the static instance, so the next call
 * loads the prefab again.
 */
using System.Collections.Generic;
using UnityEngine;
using SelneRa;

/// <summary>
/// Large paged dialog (rules, help): one DialogPage per page data, one shown at a time, with
/// previous / next / close buttons. Loaded from Resources on first use.
/// </summary>
public class DialogBoxBig : GuiPanel
{
	public const string PrefabName = "Panel - DialogBoxBig";

	public DialogPage _PageTemplate;
	public GameObject _NextButton;
	public GameObject _PreviousButton;
	public GameObject _CloseButton;
	public UILabel _PageNumber;

	private static DialogBoxBig mInstance;

	private readonly List<DialogPage> mPages = new List<DialogPage>();
	private int mCurrentPage;

	public static void ShowDBPageFor(List<DialogPage.DialogPageData> pages, int page = 0)
	{
		// Only the first call, or the first call after the instance is destroyed, pays for the
		// Resources load and the instantiation.
		if (mInstance == null)
		{
			GameObject prefab = ResourceManager.LoadFromResources<GameObject>(PrefabName);
			// The parent is null when there is no GuiManager or it has no root.
			Transform parent = GuiManager.Instance != null && GuiManager.Instance._Root != null ? GuiManager.Instance._Root.transform : null;
			mInstance = Utilities.Instantiate<DialogBoxBig>(prefab, PrefabName, parent);
			// Returning here leaves mInstance null, so the next call tries to load the prefab
			// again.
			if (mInstance == null)
			{
				Debug.LogError("DialogBoxBig: prefab " + PrefabName + " has no DialogBoxBig");
				return;
			}
		}
		mInstance.SetPages(pages, page);
		mInstance.Show(true);
	}

	void SetPages(List<DialogPage.DialogPageData> pages, int page)
	{
		// Copies from the previous call are destroyed so that pages do not pile up.
		foreach (DialogPage old in mPages)
		{
			Destroy(old.gameObject);
		}
		mPages.Clear();

		for (int i = 0; i < pages.Count; i++)
		{
			// Each copy is a sibling of the template under the same parent, so it takes the
			// template's place in the layout.
			GameObject go = NGUITools.AddChild(_PageTemplate.transform.parent.gameObject, _PageTemplate.gameObject);
			// The copy is activated explicitly because the template itself is deactivated after
			// the first build.
			go.SetActive(true);
			DialogPage dialogPage = go.GetComponent<DialogPage>();
			dialogPage.ShowDialogPage(pages[i], true);
			mPages.Add(dialogPage);
		}
		_PageTemplate.gameObject.SetActive(false);

		// onClick is assigned rather than added to, so rewiring on every call never stacks
		// handlers.
		WireButton(_NextButton, OnNextClicked);
		WireButton(_PreviousButton, OnPreviousClicked);
		WireButton(_CloseButton, OnCloseClicked);
		// An out-of-range page falls back to the first page. For example, page 5 with 3 pages
		// shows page 0.
		ShowPage(page < 0 || page >= mPages.Count ? 0 : page);
	}

	void ShowPage(int page)
	{
		mCurrentPage = page;
		for (int i = 0; i < mPages.Count; i++)
		{
			mPages[i].gameObject.SetActive(i == page);
			if (i == page)
			{
				mPages[i].SetPageTitle();
			}
		}
		if (_NextButton != null)
		{
			// For example, with 3 pages on page 2, Next hides because 2 < 2 is false, Previous
			// shows, and the label reads "3/3".
			_NextButton.SetActive(page < mPages.Count - 1);
		}
		if (_PreviousButton != null)
		{
			_PreviousButton.SetActive(page > 0);
		}
		if (_PageNumber != null)
		{
			_PageNumber.text = (page + 1) + "/" + mPages.Count;
		}
	}

	static void WireButton(GameObject button, UIEventListener.VoidDelegate handler)
	{
		if (button != null)
		{
			UIEventListener.Get(button).onClick = handler;
		}
	}

	void OnNextClicked(GameObject go)
	{
		if (mCurrentPage < mPages.Count - 1)
		{
			ShowPage(mCurrentPage + 1);
		}
	}

	void OnPreviousClicked(GameObject go)
	{
		if (mCurrentPage > 0)
		{
			ShowPage(mCurrentPage - 1);
		}
	}

	void OnCloseClicked(GameObject go)
	{
		Hide(true);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// The static is cleared only when it still points at this object.
		if (mInstance == this)
		{
			mInstance = null;
		}
	}
}
