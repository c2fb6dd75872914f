/*
 * Shows the agreement panel, optionally with agree and cancel buttons, and opens the terms,
 * competition terms and privacy pages in the browser when their labels are clicked. Start wires
 * the click handlers. ShowEula sets button visibility and stores a callback that only agreeing
 * runs.
 */
using UnityEngine;
using System;

public class EulaPanel : GuiPanel
{
	public GameObject agreeButton;
	public GameObject cancelButton;
	public UILabel tosLink;
	public UILabel competitionLink;
	public UILabel privacyLink;
	
	private Action _successAction;
	
	private void Start()
	{
		UIEventListener.Get(agreeButton).onClick += OnAgree;
		UIEventListener.Get(cancelButton).onClick += OnCancel;
		UIEventListener.Get(tosLink.gameObject).onClick += OnTosClicked;
		UIEventListener.Get(competitionLink.gameObject).onClick += OnCompetitionTerms;
		UIEventListener.Get(privacyLink.gameObject).onClick += OnPrivacyPolicy;
	}
	
	public void ShowEula(bool showButtons = false, Action successAction = null)
	{
		agreeButton.SetActive(showButtons);
		cancelButton.SetActive(showButtons);
		_successAction = successAction;
		Show(true);
	}
	
	private void OnAgree(GameObject go)
	{
		Hide(true);
		// The callback runs once and is then cleared, so a later agree without a new ShowEula
		// calls nothing.
		if(_successAction != null)
		{
			_successAction();
			_successAction = null;
		}
		agreeButton.SetActive(false);
		cancelButton.SetActive(false);
	}
	
	/// <summary>
	/// Cancel hides the panel without running the callback, and the next ShowEula replaces it.
	/// </summary>
	private void OnCancel(GameObject go)
	{
		Hide(true);
		agreeButton.SetActive(false);
		cancelButton.SetActive(false);
	}
	
	private void OnTosClicked(GameObject go)
	{
		Application.OpenURL("http://www.gameapp.example/app/terms-of-service/");
	}
	
	private void OnCompetitionTerms(GameObject go)
	{
		Application.OpenURL("http://www.gameapp.example/app/competition-terms/");
	}
	
	private void OnPrivacyPolicy(GameObject go)
	{
		Application.OpenURL("http://www.gameapp.example/app/privacy-policy/");
	}
}
