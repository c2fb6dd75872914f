using System;
using UnityEngine;
using SelneRa;

public class PauseGroup : GuiSingleton<PauseGroup> 
{
	#region DataMembers

	public static Action OnQuit;
	public static Action OnResume;

	public GameObject _BackContent;
	public UIToggle _MusicToggle;
	public UIToggle _SFXToggle;

	public bool mIsExitContentOn;

	#endregion

	#region UnityEvents

	public override void Update()
	{
		base.Update();

		// While the exit confirmation content is open, a click outside its bounds closes it again.
		if(Input.GetMouseButtonDown(0))
		{
			if(mIsExitContentOn)
			{
				Bounds widgetBounds = NGUIMath.CalculateAbsoluteWidgetBounds(_BackContent.transform);

				Vector3 clickedPoint = Input.mousePosition;

				// Converts the click to world space so it can be compared with NGUI's absolute
				// widget bounds.
				clickedPoint = UICamera.currentCamera.ScreenToWorldPoint(clickedPoint);

				// Only x and y are compared; depth is ignored.
				if(clickedPoint.x < widgetBounds.min.x || clickedPoint.x > widgetBounds.max.x || clickedPoint.y < widgetBounds.min.y || clickedPoint.y > widgetBounds.max.y)
				{
					ToggleBackContent();
				}
			}
		}
	}

	#endregion

	#region Events

	/// <summary>
	/// Show the pause window
	/// </summary>
	public static void ShowPause ()
	{
		Instance.Show(true);
	}
	
	public void ToggleBackContent ()
	{
		// The exit content and the back button are always shown opposite to each other.
		mIsExitContentOn = !mIsExitContentOn;
		_BackContent.SetActive(mIsExitContentOn);
		_BackButton.gameObject.SetActive(!mIsExitContentOn);
	}

	#endregion

	#region UI events
	
	/// <summary>
	/// Occurs when exit clicked and all data is saved
	/// </summary>
	public void OnExitClicked ()
	{
		// show pop up for confimation
		Singleton<GuiManager>.Instance.popupPanel.ShowPanel("quit_confirmation", "yes", OnQuitMatch, "cancel", OnResumeMatch, true, false, true, null, false, "exit_tournament_title");
	}


	/// <summary>
	/// Occurs when music toggle is on/off
	/// </summary>
	public void OnMusicClicked ()
	{
		// The toggle value is the muted flag, so a checked toggle means music is off.
		AudioController.MusicMuted = _MusicToggle.value;
	}
	
	/// <summary>
	/// Occurs when sound toggle is on/off
	/// </summary>
	public void OnSoundClicked()
	{
		AudioController.SoundMuted = _SFXToggle.value;
	}

	/// <summary>
	/// Called when pause menu exit button clicked
	/// </summary>
	void OnQuitMatch ()
	{
		if(OnQuit != null)
		{
			OnQuit.Invoke ();
		}
	}
		
	/// <summary>
	/// pause menu resume clicked
	/// </summary>
	void OnResumeMatch ()
	{
		if(OnResume != null)
		{
			OnResume.Invoke();
		}
	}

	#endregion

	protected override void OnShown ()
	{
		base.OnShown ();

		// Pulls current mute state into the toggles each time the pause window is shown.
		_MusicToggle.value = AudioController.MusicMuted;
		_SFXToggle.value = AudioController.SoundMuted;
	}
}
