/*
 * Runs the career map state. Init enters only when quest data is ready; otherwise it shows an
 * error popup whose OK button returns to "MainMenu". On entry it hides the main menu, shows the
 * map, panel and HUD, stores the stage match data and starts the menu music. A match button press
 * records the chosen match in StageManager and shows the pre-level panel, loading it from a bundle
 * the first time. That panel's Play button leads through two waits to the "Single Player" state,
 * and DeInit removes the subscriptions and hides every panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelneRa;
using SelneRa.SoccerHeroes;
using SelneRa.SoccerHeroes.Gameplay;
using SelneRa.SoccerHeroes.UI;
using UnityEngine;
using Random = System.Random;





public class CareerMapLogic : StateBase 
{
	public CareerMapPanel careerMapPanel;
	public UICareerHud _CareerMapHud;
	public PreLevelPanel _PreLevelUI;
	public int _FocusCount;

    public bool[] stageCompletion = new bool[5];

	public AudioClip		_MainMenuIntro;
	public AudioClip		_MainMenuLoop;
	public CareerMap _CareerMap;
	
	
	/// <summary>
	/// True only when a QuestManager exists and reports its quest data as ready; Init refuses to
	/// enter the state otherwise.
	/// </summary>
	private bool pCanEnterCareerMode { get { return (QuestManager.Instance != null) && QuestManager.Instance.pIsQuestDataReady; } }
	/// <summary>
	/// Set when the pre-level bundle load starts and cleared on a load error or when the loaded
	/// panel finishes tweening out, so repeated match presses during a pending load start no second
	/// load.
	/// </summary>
	private bool mIsLoadingPreLevelUI = false;

	/// <summary>
	/// Only a pre-level panel assigned before Start gets its Play handler here; a panel loaded at
	/// runtime is wired in OnPreLevelUILoaded.
	/// </summary>
	public void Start()
	{
		PostMatchLogic.CelebrationTime += HearCelebration;
		_FocusCount = 0;
		if(_PreLevelUI!=null)
		{
			_PreLevelUI.OnPlayPressed += HandleOnPlayPressed;
		}
	}

    /// <summary>
    /// Subscribed only between Init and DeInit; when the machine moves to any state other than
    /// "Career Map", a popup still shown is cancelled.
    /// </summary>
    private void HandleOnStateChange()
    {
        if (GuiManager.Instance != null && GuiManager.Instance.popupPanel.isShown)
        {
            if (fsm.current.name != "Career Map")
            {
                GuiManager.Instance.popupPanel.CancelPanel();
            }
        }
    }
	

	protected override void OnAwake()
	{
		careerMapPanel.OnMatchButtonPressed += OnMatchButtonPressed;
    }

	/// <summary>
	/// Counts focus gains and clears _SalePromoShown on every N-th one, N being
	/// LaunchSessionsToShowSalePromo; with N = 3, gains 3, 6 and 9 reset the flag. No promo item
	/// gives -1, and that or any N ≤ 0 never resets it.
	/// </summary>
	private void OnApplicationFocus(bool inFocus)
	{
		if(inFocus)
		{
			int salePromoWindowFrequency = SalePromoManager.pSalePromoItem != null ? SalePromoManager.pSalePromoItem.LaunchSessionsToShowSalePromo : -1;
			_FocusCount++;
			if(salePromoWindowFrequency > 0 && (_FocusCount % salePromoWindowFrequency) == 0)
			{
				if(careerMapPanel != null)
				{
					careerMapPanel._SalePromoShown = false;
				}
			}
		}
	}

	private void HandleOnTweenOutComplete()
	{
		mIsLoadingPreLevelUI = false;
	}

	/// <summary>
	/// With a GuiManager the loading transition is shown and its _TransitionDeay is awaited before
	/// LoadGame; without one there is no delay.
	/// </summary>
	private void HandleOnPlayPressed()
	{
		if(GuiManager.Instance != null)
		{
			GuiManager.ShowTransitionPanel("loading", UiTransitionPanel.TextPriority.Overridable);
			StartCoroutine(HandleOnTweenInComplete(GuiManager.Instance._TransitionDeay));
		}
		else
		{
			StartCoroutine(HandleOnTweenInComplete(0));	
		}
	}

	private IEnumerator HandleOnTweenInComplete(float inDelay)
	{
		yield return new WaitForSeconds(inDelay);
		
		StartCoroutine(LoadGame());
	}

	/// <summary>
	/// A further 0.3 s wait, then the loading cursor is hidden and the machine switches to "Single
	/// Player".
	/// </summary>
	private IEnumerator LoadGame()
	{
		yield return new WaitForSeconds(.3f);

		UiLoadingCursor.Show(false);

		fsm.ChangeState("Single Player");
	}

	protected override void Init()
	{
		base.Init();

		// Additional checks just to make sure we have valid data before entering Career Mode.
		if (!pCanEnterCareerMode)
		{
			ShowErrorMessage();
			return;
		}

		FriendManager.pCanShowNotification = true;

        AudioController.OnAudioClipSoundEvent += OnAudioClipSoundEvent;

		UiMainMenu.HideMainMenu(true);
		_CareerMap.gameObject.SetActive(true);
        Data.Instance.Save();
		PlayerModelAligner.Instance.SetPositionMode(PositionMode.Home);

		// Stores the stage data in StageManager.CurrentStageMatchInfo before the panels are shown.
		HandleMatchInfo(PlayerIOManager.Database.GetStageData());
		
		careerMapPanel.Show(true);
		_CareerMapHud.Show(true);

        if (!AudioController.MusicMuted)
        {
            AudioController.MusicVolume = _CareerMap.pAudioManager._MainMenuBGVolume;
            // The intro starts only when neither menu track is playing, so music running from an
            // earlier state carries on; OnAudioClipSoundEvent swaps to the loop when the intro
            // ends.
            if (!AudioController.IsPlayingMusic(_MainMenuIntro) && !AudioController.IsPlayingMusic(_MainMenuLoop))
            {
                AudioController.PlayMusic(_MainMenuIntro, "MainMenu", false, 1);
            }
        }
       

		_CareerMap.Init();

		fsm.OnStateChange += HandleOnStateChange;
    }

	protected override void DeInit()
	{
		AudioController.OnAudioClipSoundEvent -= OnAudioClipSoundEvent;
		
		base.DeInit();

		_CareerMap.gameObject.SetActive(false);
		_CareerMap.DeInit();
		fsm.OnStateChange -= HandleOnStateChange;

		HideUI();
    }

	public void HearCelebration(Stage celebrationStage)
	{
	}


	/// <summary>
	/// When the non-looping intro ends, the loop track starts with looping on; all other clips and
	/// events are ignored.
	/// </summary>
	private void OnAudioClipSoundEvent(AudioClip clip, SoundEvent inEvent)
	{
		if(inEvent == SoundEvent.End)
		{
			if (clip == _MainMenuIntro)
			{
				AudioController.PlayMusic(_MainMenuLoop, "MainMenu", true, 1);
			} 
		}
	}

	/// <summary>
	/// Match id, type Career and the stage intro flag go to StageManager first; when
	/// CareerMapPanel.pShowPreLevelUI is false nothing else happens here.
	/// </summary>
	public void OnMatchButtonPressed(int id)
	{
		CGDebug.Log("Match ID: "+ id);
		StageManager.currentMatch = id;
        StageManager.CurrentMatchType = MatchData.Type.Career;
        StageManager.shouldIntroduceStage = true;

		// The bundle is loaded only when the pre-level panel is wanted, none exists yet and no
		// load is pending. An already loaded panel is shown again here.
		if(CareerMapPanel.pShowPreLevelUI && _PreLevelUI == null && !mIsLoadingPreLevelUI)
		{
			mIsLoadingPreLevelUI = true;
			ResourceManager.Load("prelevelpanel.unity3d/Panel - PreLevelUI" , OnPreLevelUILoaded, ResourceManager.ResourceType.Object, null, true, false);
		}
		else if(CareerMapPanel.pShowPreLevelUI && _PreLevelUI != null)
		{
			InitPreLevelPanel();
		}
	}

	/// <summary>
	/// Shows the panel only if it is not already shown, disabling the map panel's mask first.
	/// </summary>
	private void InitPreLevelPanel()
	{
		if(_PreLevelUI != null && _PreLevelUI.isShown == false)
		{
			careerMapPanel.EnableMask(false);
			_PreLevelUI.Show(true);
		}
	}

	/// <summary>
	/// On COMPLETE the prefab is instantiated under "[UI]/Anchor/StatePanels" at zero local
	/// position and unit scale, wired and shown; on ERROR the loading flag is cleared so the next
	/// press retries. Other events are ignored.
	/// </summary>
	private void OnPreLevelUILoaded(ResourceEvent inEvent, string inUrl, object inObj, object inData)
	{
		if(inEvent.Equals(ResourceEvent.COMPLETE))
		{
			GameObject preLevelObject = GameObject.Instantiate<GameObject>((GameObject)inObj);
			GameObject parentObject = GameObject.Find("[UI]/Anchor/StatePanels");
			preLevelObject.transform.parent = parentObject.transform;
			preLevelObject.transform.localPosition = Vector3.zero;
			preLevelObject.transform.localScale	= Vector3.one;
			_PreLevelUI = preLevelObject.GetComponent<PreLevelPanel>();
			_PreLevelUI.OnPlayPressed += HandleOnPlayPressed;
			_PreLevelUI.OnTweenOutComplete += HandleOnTweenOutComplete;
			InitPreLevelPanel();
		}
		else if(inEvent.Equals(ResourceEvent.ERROR))
		{
			mIsLoadingPreLevelUI = false;
		}
	}


	private void HandleMatchInfo(MatchInfo[] matches)
	{
		    StageManager.CurrentStageMatchInfo = matches;
            careerMapPanel.Show(true);
	}

	private void HandleMatchSocialInfo(MatchSocialInfo[] matchSocialInfoArray)
	{
	}
	
	private void ShowErrorMessage()
	{
		GuiManager.Instance.popupPanel.ShowPanel(Localization.Get("webservice_failed"), Localization.Get("ok"), OnOkayClicked, string.Empty, null, false, false, true, null, false, Localization.Get("error_title"));
	}

	private void OnOkayClicked()
	{
		DalvarenFSM.pInstance.ChangeState("MainMenu");
	}
	
	/// <summary>
	/// Panels in GuiPanel.activePanels that are null, inactive in the hierarchy or not shown are
	/// first removed from that shared list; the rest are hidden through a copy, so the loop stays
	/// valid if Hide changes the list.
	/// </summary>
	public void HideUI()
	{
		_CareerMapHud.Hide(true);
		CareerMap.HideMap();
		careerMapPanel.Hide(true);

		if(_PreLevelUI != null)
		{
			_PreLevelUI.Hide(true);
		}

		List<GuiPanel> activePanels = GuiPanel.activePanels;
		activePanels.RemoveAll(p => p == null || !p.gameObject.activeInHierarchy || !p.isShown);
		new List<GuiPanel>(activePanels).ForEach(p => p.Hide(true));
	}

}
