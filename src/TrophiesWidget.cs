/*
 * Shows one tournament's trophy. Init writes the player's win count into a label, starts an
 * asynchronous load of the trophy texture, and hooks drag and press events. The drag callbacks
 * keep mIsDragging current so OnTrophyPressed can tell a quick tap from a scroll. Only a short
 * release with no drag opens the shared tooltip, which is placed at this widget and shows the
 * localized tournament name.
 */
using System;
using SelneRa;
using UnityEngine;

public class TrophiesWidget : UIDragScrollView
{
	public UITexture _Trophies;
	public UILabel _TotalTrophiesWon;
	
	public CGWidget _ToolTipWidget;
	
	private float 	mPressBeginTime;
	private bool 	mIsDragging;
	private string 	mTournamentName;
	
	public void Init(string tournament, UserData playerData)
	{
		mTournamentName = tournament;
		
		// A tournament missing from TournamentsWon shows 0 instead of failing the lookup.
		if(playerData.TournamentsWon.ContainsKey(tournament))
		{
			_TotalTrophiesWon.text = playerData.TournamentsWon[tournament].ToString();
		}
		else
		{
			_TotalTrophiesWon.text = "0";
		}
		
		ResourceManager.Load("tournamentsettings.unity3d/"+tournament,OnTrophyTextureLoaded,ResourceManager.ResourceType.Object);
	
		
		scrollView.onDragStarted += ()=>{mIsDragging = true;};
		scrollView.onDragFinished += ()=>{mIsDragging = false;};
		UIEventListener.Get(gameObject).onPress += OnTrophyPressed;
	}
	
	private void OnTrophyTextureLoaded (ResourceEvent inEvent, string inURL, System.Object inObject, System.Object inUserData)
	{
		if (inEvent == ResourceEvent.COMPLETE)
		{
			_Trophies.mainTexture = inObject as Texture;
		}
		else if (inEvent == ResourceEvent.ERROR)
		{
			Debug.LogError("Error loading Texture :"+inURL);
		}
	}
	
		
	private void OnTrophyPressed (GameObject go, bool isPressed)
	{
		if(isPressed)
		{
			mPressBeginTime = Time.realtimeSinceStartup;
		}
		else if((Time.realtimeSinceStartup - mPressBeginTime < 0.15f) && !mIsDragging)
		{
			InstantiateToolTip();
		}
	}
	
	private void InstantiateToolTip()
	{
		
		_ToolTipWidget.gameObject.SetActive(true);
		_ToolTipWidget.transform.position = this.transform.position;
		_ToolTipWidget._Label.text = Localization.Get(mTournamentName.ToLower());
		_ToolTipWidget.transform.localScale = Vector3.zero;
		_ToolTipWidget.PlayAnim("Show");
	}
}
