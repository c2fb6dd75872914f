/*
 * Drives the on-screen presentation of one tutorial step at a time. It listens to
 * TutorialManager's start, finish and skip events, keeps the current Tutorial in _tutorial, and
 * switches masks, arrow, input blocker and either the full tutorial window or a mini window with a
 * host image on or off. Update follows the tutorial's target collider each frame, placing mask,
 * arrow, arrow collider and mini window around it, and finishes timed tutorials. Animation-done
 * and text-printing callbacks chain the mini-window sequence: base window "Show" done caches the
 * text, printing done reveals tap-to-continue and the background collider. InitTutorialPanel must
 * run before any tutorial starts, because it wires these listeners and snapshots the default
 * mini-window layout.
 */
using UnityEngine;

using SelneRa;

public class TutorialPanel : GuiPanel 
{			
	/// <summary>
	/// Animation names passed to Anim3D.Play, ReInitDefaultPosition and SilentReset;
	/// ScreenPosRelativeTutorialWindowAnim picks the _Low or _Mid variants from the tutorial's
	/// screenPos.
	/// </summary>
	public string _InstructionsHideAnim = "TextOut";
	public string _TutorialWindowShowAnim = "Show";
	public string _TutorialWindowShowAnim_Low = "Show_Low";
	public string _TutorialWindowShowAnim_Mid = "Show_Mid";
	public string _TutorialWindowHideAnim = "Go";
	public string _TutorialWindowHideAnim_Low = "Go_Low";
	public string _TutorialWindowHideAnim_Mid = "Go_Mid";	
	public string _TapToContinueShowAnim = "Text";
	public string _GoalsPanelHideAnim = "BallOut";
	/// <summary>
	/// Read only when a finished tutorial has no nextTutorial; if false, the panel is left showing.
	/// </summary>
	public bool _HideOnTutorialComplete = true;
	/// <summary>
	/// Static, so shared by every TutorialPanel; SetUpTutorial deactivates it when it is set.
	/// </summary>
	public static CGWidget _HintBox = null;
	
	/// <summary>
	/// Current tutorial; null means nothing to track, and Update, OnClick and the handlers return
	/// early. Cleared by ScreenPosRelativeTutorialWindowAnim(false), not by the finish handler.
	/// </summary>
	private Tutorial _tutorial;
	/// <summary>
	/// Target collider's original center z, saved before it is pushed to -1 so the finish handler
	/// can put it back.
	/// </summary>
	private float _tutorialTargetZ;
	/// <summary>
	/// Unscaled real time at setup, so timed tutorials keep counting even when Time.timeScale is 0.
	/// </summary>
	private float _tutorialStartTime;

    [System.Serializable]
    public class GoalsTutorialInfo
    {
        public Anim3D _GoalsPanel;
        public Anim3D[] _ActiveAnims;
    }

    private const float TUTORIAL_ANIMATION_LENGTH = 0.7f;
	
	public GameObject _CircularMasking;
	public GameObject _SquareMasking;	
	public GameObject _MaskingEffects;	
	public GameObject arrow;
	public GameObject inputBlocker;
	public Anim3D instructionsPanel;	
	public GameObject _BiggerInstructionsPanel;		
	public UILabel feedbackLabel;
	public UILabel instructionsLabel;
	public UILabel _BiggerInstructionsLabel;	
	public BoxCollider  _ArrowColliderObject;
	public GameObject	_BkgColliderObject;	
	public CGWidget _NextTextWidget;	
	public Transform uiRoot;
	public Animator _TutorialAnim;	
	public Anim3D _ArrowAnim;
	public Anim3D[] _HostImages;
	public Anim3D _MiniWindowBaseAnim;
	
	/// <summary>
	/// Captured once in InitTutorialPanel; LOW and MIDDLE offsets are computed from this copy, so
	/// repeated calls never compound the halving.
	/// </summary>
	private Vector3 mInitialNextWidgetPos = Vector3.zero;
	private const float ARROW_Z_DEPTH = 0.0f;
	
	public GoalsTutorialInfo _GoalsTutorialInfo;	
	public ShotFeedbackPanel _ShotfeedbackPanel;
	public Anim3D 			_TutorialWindow;
	public Anim3D			_MiniInstructionsWindow;
	public Anim3D 			_MiniWindowTapToContinueObj;
	public UILabel			_MiniInstructionsLabel;
	
	/// <summary>
	/// _InitialTutorialSizeSettings is the layout ApplyTutorialSizeSettings(true) applies to the
	/// mini window.
	/// </summary>
	[Space(15)]
	public TutorialSizeSettings _InitialTutorialSizeSettings;
	
	public GameObject _TutorialCompleteAnim;
    public BallPopUp _BallPopup;
	/// <summary>
	/// Inspector layout snapshot taken by CacheDefaultSizeSettings and restored by
	/// ApplyTutorialSizeSettings(false).
	/// </summary>
	private TutorialSizeSettings mDefaultSizeSettings;
	
	/// <summary>
	/// Guards OnArrowPositioned so its setup runs once per tutorial even though Update calls it
	/// every frame; reset in SetUpTutorial.
	/// </summary>
	private bool mIsPlayingArrowsAnim;
	private Anim3D mNextWidgetAnim;
	private UITextPrinter mTextPrinter;
	
	/// <summary>
	/// Cycles 0..3 to pick the feedback word; wrapped by modulo after each use.
	/// </summary>
	private int feedbackCount = 0;

	/// <summary>
	/// Subscriptions use +=, so each call adds another set of handlers. Finish and skip both route
	/// to the same handler.
	/// </summary>
	public void InitTutorialPanel()
	{
		TutorialManager.Instance.OnTutorialStarted += HandleTutorialManagerOnTutorialStarted;
		TutorialManager.Instance.OnTutorialFinsihed += HandleTutorialMangerOnTutorialFinished;
		TutorialManager.Instance.OnTutorialSkipped += HandleTutorialMangerOnTutorialFinished;	
		
		if(_ArrowColliderObject != null) { UIEventListener.Get(_ArrowColliderObject.gameObject).onClick += HandleArrowOnClick; }
		
		// The tap-to-continue widget's Anim3D; its done event enables the background collider, and
		// SetInstructionsPanel resets its show animation.
		mNextWidgetAnim = _NextTextWidget.GetComponent<Anim3D>();
		if(mNextWidgetAnim != null) { mNextWidgetAnim._OnAnimationDone.AddListener(OnTapToContinueAnimDone); }
		
		if(_MiniWindowBaseAnim != null) { _MiniWindowBaseAnim._OnAnimationDone.AddListener(OnMiniWindowBaseAnimDone); }
		if(_MiniInstructionsLabel != null) 
		{ 
			mTextPrinter = _MiniInstructionsLabel.GetComponent<UITextPrinter>();
			mTextPrinter._OnPrintingDone += HandleOnTextPrintingDone;
		}
		
		// Base for the LOW and MIDDLE offsets applied in ScreenPosRelativeTutorialWindowAnim.
		mInitialNextWidgetPos = _NextTextWidget.transform.localPosition;
		
		if(_TutorialAnim != null)
		{
			// Rebind resets the Animator's bindings before it is deactivated, so it starts clean
			// when shown.
			_TutorialAnim.Rebind();
			_TutorialAnim.gameObject.SetActive(false);
		}
		
		if (_BkgColliderObject != null)
		{
			UIEventListener.Get(_BkgColliderObject).onClick += HandleOnSkipTutorial;
		}
		
		_ShotfeedbackPanel.Hide(true);
		
		arrow.transform.localPosition = Vector3.zero;
		
		mIsPlayingArrowsAnim = false;
		// Reads _HostImages[0], the host chosen by PlayerPrefs, _MiniInstructionsLabel,
		// _MiniWindowBaseAnim and _MiniWindowTapToContinueObj, so all of them must be assigned by
		// now.
		CacheDefaultSizeSettings();
		
		_BallPopup.Hide(false);
	}
	
	/// <summary>
	/// Subscribes to UICamera's global click so skippable tutorials can be skipped by tapping
	/// anywhere; the finish handler removes it. Running window animations are stopped first so the
	/// new step starts from rest.
	/// </summary>
	public void HandleTutorialManagerOnTutorialStarted(Tutorial tutorial)
	{		
		UICamera.onClick += OnClick;
		
		_TutorialWindow.Stop();
		_MiniWindowBaseAnim.Stop();		
		_MiniInstructionsWindow.Stop();			
		
		_tutorial = tutorial;
		SetUpTutorial();
	}
	
	/// <summary>
	/// PlayerPrefs.GetInt returns 0 for a missing key, so the first host image is the default; the
	/// stored index must fit _HostImages. Only the chosen host gets the listener that reacts to its
	/// "Go" animation.
	/// </summary>
	protected void Start()
	{	
		if(_HostImages != null) 
		{
			// set host image
			int hostIdx = PlayerPrefs.GetInt("HostGuide");
			_HostImages[hostIdx].gameObject.SetActive(true);
			
			for(int i=0; i<_HostImages.Length; ++i)
			{
				if(i != hostIdx)
				{
					_HostImages[i].gameObject.SetActive(false);
				}
			}
			
			_HostImages[hostIdx]._OnAnimationDone.AddListener(OnHostAnimationDone);
		}
	}
	
	/// <summary>
	/// With no tutorial or a full-window tutorial this is _TutorialWindow; mini-window tutorials
	/// get _MiniWindowBaseAnim.
	/// </summary>
	public Anim3D GetCurrentTutorailWindow()
	{
		Anim3D curWindow = _TutorialWindow;
		
		if(_tutorial != null)
		{
			curWindow = _tutorial._ShowMiniWindow ? _MiniWindowBaseAnim : curWindow;
		}
		
		return curWindow;
	}
	
	/// <summary>
	/// Everything is switched off first, then SetTutorialInstructions may reactivate a window, and
	/// only then are the target or no-target branches applied, so each step starts from the same
	/// blank state.
	/// </summary>
	public void SetUpTutorial()
	{		
		if(_tutorial == null)
		{
			return;
		}
		Show(true);
		
		mIsPlayingArrowsAnim = false;		
		
		if(_BkgColliderObject != null) { _BkgColliderObject.SetActive(false); }
		if(_TutorialAnim != null) { _TutorialAnim.gameObject.SetActive(false); }
		if(_MiniInstructionsWindow != null) { _MiniInstructionsWindow.gameObject.SetActive(false); }
		if(_TutorialWindow != null) { _TutorialWindow.gameObject.SetActive(false); }
		if(_HintBox != null) { _HintBox.gameObject.SetActive(false); }
		
		SetTutorialInstructions();
		
		if(_tutorial.blocksInput)
		{
			inputBlocker.SetActive(true);
		}
		
		if(_tutorial.target != null)
		{
			// Target goes to z -1 and MoveTargetColiderInZ puts the input blocker at z 0, one unit
			// apart, keeping the target ahead of the blocker.
			_tutorialTargetZ = _tutorial.target.center.z;
			MoveTargetColiderInZ(_tutorial.target, -1.0f);
			
			if(inputBlocker != null) { inputBlocker.SetActive(_tutorial.blocksInput); }
			// Placed at zero for now; Update moves it relative to the target each frame. The arrow
			// stays hidden until OnArrowPositioned decides.
			if(_tutorial._ShowMiniWindow) { _MiniInstructionsWindow.transform.localPosition = Vector3.zero; }
			if(arrow != null) { arrow.SetActive(false); }
			
			// The mask shape follows _MaskType, and every mask object is shown only when
			// _ShowMasking is set.
			bool isCircleMask = (_tutorial._MaskType == Tutorial.MaskType.Circle);
			if(_CircularMasking != null) { _CircularMasking.SetActive(_tutorial._ShowMasking && isCircleMask); }
			if(_SquareMasking != null) { _SquareMasking.SetActive(_tutorial._ShowMasking && !isCircleMask); }
			if(_MaskingEffects != null) { _MaskingEffects.SetActive(_tutorial._ShowMasking); }
			
			_BkgColliderObject.SetActive(false);
		}
		else
		{			
			if(_ArrowColliderObject != null) { _ArrowColliderObject.gameObject.SetActive(false); }
			if(_CircularMasking != null) { _CircularMasking.SetActive(false); }
			if(_SquareMasking != null) { _SquareMasking.SetActive(false); }
			if(_MaskingEffects != null) { _MaskingEffects.SetActive(false); }
			
			// With no target, Update never calls OnArrowPositioned, so the mini window is started
			// here instead.
			if(_tutorial._ShowMiniWindow)
			{
				_MiniInstructionsWindow.transform.localPosition = Vector3.zero;
				TryShowMiniWindow();
			}			
		}
		
		_tutorialStartTime = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Runs when the mini label's printer finishes. A negative time marks a step that waits for a
	/// tap rather than timing out, so only then is tap-to-continue shown. The background collider
	/// is enabled only for non-skippable steps, because skippable ones are handled by the global
	/// OnClick.
	/// </summary>
	private void HandleOnTextPrintingDone()
	{
		if(_tutorial != null && _tutorial._ShowMiniWindow)
		{
			bool isFinalTutorial = (_tutorial.time < 0.0f);
			if(_MiniWindowTapToContinueObj != null) 
			{ 
				if(isFinalTutorial) { _MiniWindowTapToContinueObj.SilentReset("Idle", true); }
				_MiniWindowTapToContinueObj.gameObject.SetActive(isFinalTutorial);
				_MiniWindowTapToContinueObj.Play("Idle");
			}
			
			if(_BkgColliderObject != null) { _BkgColliderObject.SetActive(isFinalTutorial && ! _tutorial._Skippable); }
			
			// The arrow collider only matters when there is a target to click.
			_ArrowColliderObject.enabled = (_tutorial.target != null);
			
			// Restores the tutorial's own input blocking after TryShowMiniWindow forced it on
			// while the text printed.
			inputBlocker.SetActive(_tutorial.blocksInput);
		}	
	}
	
	/// <summary>
	/// Resource-load callback: on COMPLETE it hides the cursor, uses the object as the popup
	/// texture and fills the popup from inData as BallData; on ERROR it hides the cursor and logs
	/// the path; other events are ignored.
	/// </summary>
	private void OnBallTextureLoaded(ResourceEvent inEvent, string inPath, object inObject, object inData)
	{				
		if(inEvent == ResourceEvent.COMPLETE)
		{
			UiLoadingCursor.Show(false);
			_BallPopup._BallTexture.mainTexture = inObject as Texture2D;
			SetBallPopup(inData as BallData);
		}
		else if(inEvent == ResourceEvent.ERROR)
		{
			UiLoadingCursor.Show(false);
			CGDebug.Log("Failed to load the icon texture for " + inPath);
		}
	}
	
	/// <summary>
	/// Sliders get normalized values while labels show the raw numbers: curl and accuracy divide by
	/// 100, speed by 300, so speed 150 gives a slider value of 0.5 and the text "150".
	/// </summary>
	private void SetBallPopup(BallData ball)
	{
		_BallPopup._ID = ball.ID;
		_BallPopup._CurrencyType = ball._CurrencyType;
		_BallPopup._BallCost = ball.cost;
		_BallPopup._InUse = false;
		_BallPopup._BallName.text = ball.name;
		_BallPopup._Curve.value = ball._CurlAmount / 100.0f;
		_BallPopup._CurveValue.text = ball._CurlAmount.ToString();
		_BallPopup._Speed.value = ball._SpeedFactor / 300.0f;
		_BallPopup._SpeedValue.text = ball._SpeedFactor.ToString();
		_BallPopup._Accuracy.value = ball._Accuracy / 100.0f;
		_BallPopup._AccuracyValue.text = ball._Accuracy.ToString();
		_BallPopup.Show(true);
	}
	
	/// <summary>
	/// Three cases: instructions in the normal window, instructions in the bigger window, or no
	/// instructions (windows off). The screenPos enum is cast to int and used directly as the
	/// window's local y.
	/// </summary>
	private void SetTutorialInstructions()
	{
		if(!string.IsNullOrEmpty(_tutorial.Instructions) && !_tutorial._UseBiggerWindow)
		{
			if(!_tutorial._UseBiggerWindow && _TutorialWindow != null)
			{
				_TutorialWindow.transform.localPosition = new Vector3(0, (int)_tutorial.screenPos, 0);
			}
			else if(_BiggerInstructionsPanel != null)
			{
				_BiggerInstructionsPanel.transform.localPosition = new Vector3(0, (int)_tutorial.screenPos, 0);
			}
			
			if(_BiggerInstructionsPanel != null) { _BiggerInstructionsPanel.SetActive(false); }
			
			if(_tutorial != null)
			{
				string sInstructions = string.Empty;
				// Some tutorial names fill "{x}" in the localized text with live game data; every
				// branch but TutorialFKCardOpen also turns ';' into ','.
				if(_tutorial.name == "TutorialObjective1" || _tutorial.name == "TutorialKeepGoing")
				{
					sInstructions = Localization.Get(_tutorial.Instructions);
					CGQuestData quest = QuestManager.Instance.GetXMLQuestData();
					// If there is no quest or round data, neither label is updated and the
					// previous text stays.
					if(quest != null && quest._RoundData != null && quest._RoundData.Count > 0)
					{
						// Goals still needed: _Goals minus what GetRoundGoals returns, e.g. 5 and
						// 2 turn "{x}" into "3".
						int scoreMore = quest._RoundData[0].GetRoundGoals();
						scoreMore =  quest._RoundData[0]._Goals - scoreMore;
						sInstructions = sInstructions.Replace("{x}", scoreMore.ToString());
						if(instructionsLabel != null)
						{
						instructionsLabel.text 	= sInstructions.Replace(";", ",");
						}
						if(_MiniInstructionsLabel != null)
						{
							_MiniInstructionsLabel.text = sInstructions.Replace(";", ",");
						}
					}
				}
				else if(_tutorial.name == "TutorialKick" || _tutorial.name == "TutorialShowTime")
				{
					sInstructions = Localization.Get(_tutorial.Instructions);
					// Kicks left in the match, e.g. 10 scenarios per match with currentScenario 3
					// gives "7".
					int kick = StageManager.matchStateData.ScenariosPerMatch - StageManager.matchStateData.currentScenario;
					sInstructions = sInstructions.Replace("{x}", kick.ToString());
					if(instructionsLabel != null)
					{
						instructionsLabel.text 	= sInstructions.Replace(";", ",");
					}
					if(_MiniInstructionsLabel != null)
					{
						_MiniInstructionsLabel.text = sInstructions.Replace(";", ",");
					}
				}
				else if(_tutorial.name == "TutorialScore")
				{
					sInstructions = Localization.Get(_tutorial.Instructions);
					RoundData round = QuestManager.Instance.GetRoundData();
					sInstructions = sInstructions.Replace("{x}", round._Score.ToString());
					if(instructionsLabel != null)
					{
						instructionsLabel.text = sInstructions.Replace(";", ",");
					}
					if(_MiniInstructionsLabel != null)
					{
						_MiniInstructionsLabel.text = sInstructions.Replace(";", ",");
					}
				}
				else if(_tutorial.name == "TutorialOutOfKicks" )
				{
					sInstructions = Localization.Get(_tutorial.Instructions);
					
					// "{x}" becomes the localized word for kicks or time, depending on the quest
					// type.
					if(QuestManager.Instance.IsKickQuest())
					{
						sInstructions = sInstructions.Replace("{x}", Localization.Get("kicks"));
					}
					else
					{
						sInstructions = sInstructions.Replace("{x}", Localization.Get("time"));
					}
					if(instructionsLabel != null)
					{
						instructionsLabel.text 	= sInstructions.Replace(";", ",");
					}
					if(_MiniInstructionsLabel != null)
					{
						_MiniInstructionsLabel.text = sInstructions.Replace(";", ",");
					}
				}
				else if(_tutorial.name == "TutorialFKCardOpen")
				{
					sInstructions = Localization.Get(_tutorial.Instructions);
					// Uses string.Format, so this localized text needs a {0} slot. It gets the
					// reward followed by " Cash" for soft currency or " Gold" otherwise, e.g. a
					// soft reward of 50 gives "50 Cash".
					sInstructions = string.Format(sInstructions, 
						(SelneRa.FreeKickManager.Instance.pCurrentStageData.Reward + 
						(	SelneRa.FreeKickManager.Instance.pCurrentStageData.Type == CurrencyType.SoftCurrency 
							?" Cash":" Gold")));
					if(instructionsLabel != null)
					{
						instructionsLabel.text 	= sInstructions;
					}
					if(_MiniInstructionsLabel != null)
					{
						_MiniInstructionsLabel.text = sInstructions;
					}
				}
				else if(instructionsLabel != null)
				{
					sInstructions = Localization.Get(_tutorial.Instructions);
					instructionsLabel.text 	= sInstructions.Replace(";", ",");
					if(_MiniInstructionsLabel != null)
					{
						_MiniInstructionsLabel.text = sInstructions.Replace(";", ",");
					}
				}
			}
			// Called after the text is set, so the window animates in with its final text.
			SetInstructionsPanel(true);			
		}
		else if(!string.IsNullOrEmpty(_tutorial.Instructions) && _tutorial._UseBiggerWindow)
		{
			// show instructions panel
			SetInstructionsPanel(true);
			// set instructions panel active
			if(_BiggerInstructionsPanel != null)
			{
				_BiggerInstructionsPanel.SetActive(true);
			}
			// set the text in the bigger label
			if(_BiggerInstructionsLabel != null)
			{
				string sInstructions = Localization.Get(_tutorial.Instructions);
				_BiggerInstructionsLabel.text = sInstructions.Replace(";", ",");
			}
		}
		else
		{
			// Empty instructions: both windows are switched off.
			_TutorialWindow.gameObject.SetActive(false);
			if(_BiggerInstructionsPanel != null)
			{
				_BiggerInstructionsPanel.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Handles both finish and skip. It ignores its argument and works on _tutorial, which it
	/// leaves set. It undoes the setup: removes the click hook, drops the blocker and restores the
	/// target's z.
	/// </summary>
	private void HandleTutorialMangerOnTutorialFinished(Tutorial tutorial)
	{	
		
		if(_tutorial == null)
		{
			return;
		}
		
		UICamera.onClick -= OnClick;
		
		inputBlocker.SetActive(false);
		if(_tutorial.target != null)
		{
			MoveTargetColiderInZ(_tutorial.target, _tutorialTargetZ);
		}		
		
		if(!_tutorial.nextTutorial)
		{
			if(_HideOnTutorialComplete)
			{
				// With instructions and game time running, the window animates out; with no
				// instructions or timeScale 0, Hide is called at once.
				if(!string.IsNullOrEmpty(_tutorial.Instructions) && Time.timeScale > 0.0f)
				{
					if(_tutorial._ShowMiniWindow)
					{
						_MiniInstructionsWindow.ReInitDefaultPosition(_TutorialWindowHideAnim);
						_MiniInstructionsWindow.Play(_TutorialWindowHideAnim);						
					}
					else
					{
						SetInstructionsPanel(false);
					}					
				}
				else
				{
					Hide();
				}
			}	
			
			// The arrow collider and masks are reset to the origin and deactivated only when no
			// tutorial follows; a chained tutorial just gets Hide(false).
			_ArrowColliderObject.transform.localPosition = Vector3.zero;
			_ArrowColliderObject.gameObject.SetActive(false);
			
			if(_CircularMasking != null)
			{
				_CircularMasking.transform.localPosition = Vector3.zero;
				_CircularMasking.gameObject.SetActive(false);
			}			
			
			if(_SquareMasking != null) 
			{ 
				_SquareMasking.gameObject.SetActive(false);
				_SquareMasking.transform.localPosition = Vector3.zero;
			}
		}
		else
		{
			Hide(false);
		}
	}
	
	/// <summary>
	/// Picks the show or hide animation for the tutorial's screenPos and moves the tap-to-continue
	/// widget to match. LOW gives y / -2 and MIDDLE y / 2, so an initial y of -200 becomes 100 or
	/// -100; other positions keep the initial y. Calling it with show false also clears _tutorial,
	/// which stops Update from tracking.
	/// </summary>
	public string ScreenPosRelativeTutorialWindowAnim(bool show)
	{
		Vector3 nextPos = mInitialNextWidgetPos;
		string animName = show ? _TutorialWindowShowAnim : _TutorialWindowHideAnim;
		
		if(_tutorial != null)
		{
			if(_tutorial.screenPos == Tutorial.ScreenPos.LOW)
			{
				animName = show ? _TutorialWindowShowAnim_Low : _TutorialWindowHideAnim_Low;
				nextPos.y /= -2.0f;
			}
			else if(_tutorial.screenPos == Tutorial.ScreenPos.MIDDLE)
			{
				animName = show ? _TutorialWindowShowAnim_Mid : _TutorialWindowHideAnim_Mid;
				nextPos.y /= 2.0f;
			}
			_NextTextWidget.transform.localPosition = nextPos;
		}
		
		if(!show) 
		{ 
			_tutorial = null;
		}
		
		return animName;
	}
	
	/// <summary>
	/// Show path for the full window: deactivate, reset every animation, reset only the
	/// tap-to-continue show animation, then reactivate and play, so replaying the same step starts
	/// from the first frame. Mini-window steps only keep the full window off; TryShowMiniWindow
	/// shows them.
	/// </summary>
	public void SetInstructionsPanel(bool inActive)
	{
		if(_tutorial != null)
		{
			if(inActive) 
			{							
				if(_tutorial._ShowMiniWindow)
				{
					_TutorialWindow.gameObject.SetActive(false);
				}
				else
				{	
					_TutorialWindow.gameObject.SetActive(false);
					_TutorialWindow._Anims.ForEach(p => p.Reset(true));
					_NextTextWidget.gameObject.SetActive(false);
					mNextWidgetAnim._Anims.ForEach(p => { if(p._Name == _TapToContinueShowAnim) { p.Reset(true); } });
					
					// The tap-to-continue widget appears only for steps that wait for a tap
					// (negative time).
					if(_NextTextWidget != null) { _NextTextWidget.gameObject.SetActive(_tutorial.time < 0.0f); }
					
					_TutorialWindow.gameObject.SetActive(true);
					// With a target, the arrow collider stays disabled until the window's show
					// animation ends and OnShowingInstructionsPanel enables it again.
					if(_tutorial != null && _tutorial.target != null)
					{
						_ArrowColliderObject.enabled = false;
						_TutorialWindow._OnAnimationDone.AddListener(OnShowingInstructionsPanel);
					}
					instructionsPanel.gameObject.SetActive(true);
					
					if(_TutorialWindow != null)
					{
						_TutorialWindow.Play(ScreenPosRelativeTutorialWindowAnim(inActive));
					}
				}
			}
			else
			{
				// Hide path: an active instructions panel plays its out animation; otherwise a
				// mini-window step animates the mini window out.
				if(instructionsPanel.gameObject.activeInHierarchy)
				{
					instructionsPanel.Play(_InstructionsHideAnim);				
				}
				else
				{
					if(_tutorial._ShowMiniWindow)
					{
						_TutorialWindow.gameObject.SetActive(false);
						_MiniInstructionsWindow.ReInitDefaultPosition(_TutorialWindowHideAnim);
						_MiniInstructionsWindow.Play(_TutorialWindowHideAnim);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Plays the goals panel's out animation and waits for its done event; the listener deactivates
	/// the panel and removes itself.
	/// </summary>
	public void HideGoalsPanel()
	{	
		
		// play the ball's out
		_GoalsTutorialInfo._GoalsPanel.Play(_GoalsPanelHideAnim);
		// make sure the animation is done before hiding the goals panel
		_GoalsTutorialInfo._GoalsPanel._OnAnimationDone.AddListener(HideGoalsPanel);
		
	}
	
	/// <summary>
	/// The goals panel is activated only when _GoalsTutorialInfo and its _ActiveAnims are assigned.
	/// </summary>
	public void ShowGoalsPanel()
	{		
		// hide the instructions panel
		instructionsPanel.gameObject.SetActive(false);
		// show the tutorial window
		_TutorialWindow.gameObject.SetActive(true);
		_TutorialWindow.Play(_TutorialWindowShowAnim);
		
		// activate the goals panel
		if(_GoalsTutorialInfo != null && _GoalsTutorialInfo._ActiveAnims != null)
		{
			_GoalsTutorialInfo._GoalsPanel.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// idx must be a valid index into _ActiveAnims.
	/// </summary>
	public void SetGoalStatusFor(int idx)
	{
		if(_GoalsTutorialInfo != null && _GoalsTutorialInfo._ActiveAnims != null)
		{
			_GoalsTutorialInfo._ActiveAnims[idx].Play("Collect");
		}
	}
	
	/// <summary>
	/// Removes itself from the goals panel's done event, so it acts once for each time it is added.
	/// </summary>
	private void ActivateGoalsPanel(Anim3D inAnim, string inName)
	{
		if(_TutorialWindow != null)
		{
			_TutorialWindow.Play("Show");
		}
		_GoalsTutorialInfo._GoalsPanel._OnAnimationDone.RemoveListener(ActivateGoalsPanel);
	}	
	
	private void HideGoalsPanel(Anim3D inAnim, string inName)
	{
		_GoalsTutorialInfo._GoalsPanel.gameObject.SetActive(false);
		_GoalsTutorialInfo._GoalsPanel._OnAnimationDone.RemoveListener(HideGoalsPanel);
	}
	
	/// <summary>
	/// Plays the screen-position hide animation; that call also clears _tutorial.
	/// </summary>
	public void HideInstructionsPanel(Anim3D inAnim, string inName)
	{
		_TutorialWindow.Play(ScreenPosRelativeTutorialWindowAnim(false));
		instructionsPanel.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Fires on any animation-done of the window, re-enables clicking the target through the arrow
	/// collider and removes itself.
	/// </summary>
	private void OnShowingInstructionsPanel(Anim3D inAnim, string inName)
	{
		_ArrowColliderObject.enabled = true;
		_TutorialWindow._OnAnimationDone.RemoveListener(OnShowingInstructionsPanel);
	}
	
	/// <summary>
	/// base.Update runs first, even when no tutorial is active.
	/// </summary>
	public override void Update()
	{
		base.Update();
		if (_tutorial == null)
		{
			return;
		}
		
		// Unity's object-to-bool test, so a destroyed target also takes the no-target branch.
		if(_tutorial.target)
		{
			// Local position of the target under uiRoot; masks, arrow and mini window are all
			// placed as offsets from it.
			Vector3 focusPos = GetDestinationInScreenSpace(_tutorial.target); 
			
			if(_tutorial._MaskType == Tutorial.MaskType.Circle)
			{
				_CircularMasking.transform.localPosition = focusPos + _tutorial._MaskPos;
				_CircularMasking.transform.localScale = _tutorial._MaskScale;
			}
			else
			{
				_SquareMasking.transform.localPosition = focusPos + _tutorial._MaskPos;
				_SquareMasking.transform.localScale = _tutorial._MaskScale;
			}
			
			_ArrowColliderObject.transform.position = _tutorial.target.transform.position;
			_ArrowColliderObject.size = _tutorial.target.size;
			
			// The arrow's local position is its parent's local position minus the focus point,
			// plus the tutorial's arrow offset.
			arrow.transform.localPosition = (arrow.transform.parent.localPosition - focusPos) + _tutorial._ArrowPos;
			arrow.transform.localRotation = Quaternion.Euler(_tutorial._ArrowRotation);

			if(_tutorial._ShowMiniWindow)
			{
				_MiniInstructionsWindow.transform.localPosition = focusPos + _tutorial._MiniWindowPosition;
				_MiniInstructionsWindow.transform.localRotation = Quaternion.Euler(_tutorial._MiniWindowRotation);
				_MiniInstructionsWindow.transform.localScale = _tutorial._MiniWindowScale;
			}			
			
			// Called every frame; mIsPlayingArrowsAnim makes its body run once per tutorial.
			OnArrowPositioned();
		}
		else
		{
			// keep the mini window positioned even when the tutorial has no target
			if(_tutorial._ShowMiniWindow)
			{
				_MiniInstructionsWindow.transform.localPosition = _tutorial._MiniWindowPosition;
				_MiniInstructionsWindow.transform.localRotation = Quaternion.Euler(_tutorial._MiniWindowRotation);
				_MiniInstructionsWindow.transform.localScale = _tutorial._MiniWindowScale;
			}	
		}
		
		// Only positive times expire, e.g. time 3 finishes once more than 3 real seconds have
		// passed; zero or negative times never expire here.
		if(_tutorial.time > 0.0f && (Time.realtimeSinceStartup - _tutorialStartTime) > _tutorial.time)
		{
			TutorialManager.Instance.FinishTutorial(_tutorial.name);
		}
	}
	
	/// <summary>
	/// Words go NICE!, GREAT!, PERFECT, AWESOME and then wrap, since the modulo keeps the count in
	/// 0..3. The label shows at the target, moves from 200 to 300 units above it and fades to 0
	/// over 0.5 seconds. Requires _tutorial.target.
	/// </summary>
	private void PlayFeedbackAnimation()
	{		
		feedbackLabel.gameObject.SetActive(true);
		
		string feedback;
		switch(feedbackCount)
		{
		case 0:
			feedback = Localization.Get("NICE!");
			break;
		case 1:
			feedback = Localization.Get("GREAT!");
			break;
		case 2:
			feedback = Localization.Get("PERFECT");
			break;
		default:
			feedback = Localization.Get("AWESOME");
			break;
		}
		
		feedbackLabel.text = feedback;
		Vector3 feedbackLabelPos = GetDestinationInScreenSpace(_tutorial.target);
		feedbackLabel.transform.position = feedbackLabelPos;
		feedbackLabel.alpha = 1.0f;
		
		TweenPosition movingUp = TweenPosition.Begin(feedbackLabel.gameObject, 0.5f, feedbackLabelPos + Vector3.up * 300);
		movingUp.from = feedbackLabelPos + Vector3.up * 200;
		
		TweenAlpha fadeOut = TweenAlpha.Begin(feedbackLabel.gameObject, 0.5f, 0.0f);
		fadeOut.from = 1.0f;
		
		feedbackCount++;
		feedbackCount = feedbackCount % 4;
	}
	
	/// <summary>
	/// The input blocker's collider center is set to one unit beyond the given z, e.g. -1 gives a
	/// blocker at 0, so the blocker must have a BoxCollider.
	/// </summary>
	private void MoveTargetColiderInZ(BoxCollider bc, float zDepth)
	{
		Vector3 coliderCenter = bc.center;
		coliderCenter.z = zDepth;
		
		Vector3 blockerCenter = inputBlocker.GetComponent<BoxCollider>().center;
		blockerCenter.z = zDepth + 1.0f;
		inputBlocker.GetComponent<BoxCollider>().center = blockerCenter;
		
		bc.center = coliderCenter;
	}
	
	/// <summary>
	/// Only the tap-to-continue show animation counts. The background collider is enabled for
	/// non-skippable steps that wait for a tap, and clicking it goes to HandleOnSkipTutorial, which
	/// finishes the step.
	/// </summary>
	private void OnTapToContinueAnimDone(Anim3D inAnim, string inName)
	{
        if(inName.Equals(_TapToContinueShowAnim) && _BkgColliderObject != null && _tutorial != null) { _BkgColliderObject.SetActive(_tutorial.time < 0.0f && ! _tutorial._Skippable); }
	}
	
	/// <summary>
	/// After the base window's "Show" ends, the printer caches the text and the label is shown;
	/// when printing ends, HandleOnTextPrintingDone runs.
	/// </summary>
	private void OnMiniWindowBaseAnimDone(Anim3D inAnim3D, string inName)
	{
		if(inName == "Show" && mTextPrinter != null && _tutorial != null)
		{
			mTextPrinter.CacheText();
			_MiniInstructionsLabel.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// The host's "Go" animation closes the mini window and hides the panel unless the shot
	/// feedback panel is still showing.
	/// </summary>
	private void OnHostAnimationDone(Anim3D inAnim3D, string inName)
	{
		if(inName == "Go")
		{
			_MiniInstructionsWindow.gameObject.SetActive(false);
			if(!_ShotfeedbackPanel.gameObject.activeSelf) 
			{
				Hide();
			}
		}
	}
	
	/// <summary>
	/// Non-skippable steps finish through FinishTutorial, which advances to the next step;
	/// skippable steps go to OnSkipTutorial.
	/// </summary>
	private void HandleOnSkipTutorial(GameObject go)
	{	
		if(_tutorial != null)		
		{
			if(! _tutorial._Skippable)
			{
				TutorialManager.Instance.FinishTutorial(_tutorial.name);
				return;
			}
			else
			{
				TutorialManager.Instance.OnSkipTutorial();
			}
		}
	}
	
	/// <summary>
	/// Targets on the "UI" layer are ignored here; other targets report the click to
	/// TutorialManager.
	/// </summary>
	private void HandleArrowOnClick(GameObject go)
	{
		// Hide the panel if the target isn't a ui element
		if(_tutorial != null && _tutorial.target != null 
			&& _tutorial.target.gameObject.layer != LayerMask.NameToLayer("UI"))
		{
			if(TutorialManager.Instance != null)
			{
				TutorialManager.Instance.OnTutorialTargetClicked(_tutorial.target.gameObject);
			}
		}
	}
	
	/// <summary>
	/// Adds up localPosition from the collider's transform up to, but not including, uiRoot,
	/// ignoring parent rotation and scale. For example, local (10,20) under a parent at (100,0)
	/// that sits directly under uiRoot gives (110,20) plus the collider center. If uiRoot is not an
	/// ancestor, the sum runs to the scene root. z is always set to ARROW_Z_DEPTH.
	/// </summary>
	private Vector3 GetDestinationInScreenSpace(BoxCollider collider)
	{
		Vector3 retPos = Vector3.zero;
		
		Transform checkParent = collider.transform;
		do
		{
			retPos += checkParent.localPosition;	
			checkParent = checkParent.parent;
		}while( checkParent != null && checkParent != uiRoot);
		
		retPos.x += collider.center.x;
		retPos.y += collider.center.y;		
		retPos.z = ARROW_Z_DEPTH;
		
		return retPos;
	}
	
	/// <summary>
	/// With instructions, the arrow collider starts disabled and is enabled later by
	/// OnShowingInstructionsPanel or HandleOnTextPrintingDone; without instructions it is clickable
	/// at once. The arrow is hidden for skippable steps.
	/// </summary>
	private void OnArrowPositioned()
	{
		if(!mIsPlayingArrowsAnim)
		{
			_ArrowColliderObject.gameObject.SetActive(true);
			
			if( !string.IsNullOrEmpty(_tutorial.Instructions) ) 
			{ 
				_ArrowColliderObject.enabled = false;
			}
			else
			{
				_ArrowColliderObject.enabled = true;
			}
			 
			arrow.SetActive(_tutorial.pShowArrow && ! _tutorial._Skippable);
			
			_ArrowAnim.PlayDefaultAnim();
			mIsPlayingArrowsAnim = true;
			TryShowMiniWindow();
		}
	}
	
	/// <summary>
	/// The base window, host image and mini window are silently reset to their start poses before
	/// the host's "Show" plays, so the sequence replays from the start. The blocker is forced on
	/// and the tap and background colliders off until printing ends.
	/// </summary>
	public void TryShowMiniWindow()
	{
		if(_tutorial != null && _tutorial._ShowMiniWindow)
		{
			int hostIdx = PlayerPrefs.GetInt("HostGuide");
			
			_MiniWindowBaseAnim.SilentReset(_TutorialWindowShowAnim);
			_HostImages[hostIdx].SilentReset(_TutorialWindowShowAnim);
			_MiniInstructionsWindow.SilentReset(_TutorialWindowHideAnim);
			
			if(_MiniInstructionsWindow != null) { _MiniInstructionsWindow.gameObject.SetActive(true); }	
			if(_MiniWindowTapToContinueObj != null) { _MiniWindowTapToContinueObj.gameObject.SetActive(false); }	
				
			inputBlocker.SetActive(true);
			
			if(_BkgColliderObject != null) { _BkgColliderObject.SetActive(false); }	
			if(_MiniInstructionsLabel != null) { _MiniInstructionsLabel.gameObject.SetActive(false); }
			
			// Same y rule as the full window: the screenPos enum value is used as local y; Update
			// then overrides it each frame.
			_MiniInstructionsWindow.transform.localPosition = new Vector3(0, (int)_tutorial.screenPos, 0);
			_TutorialWindow.Stop();
			_TutorialWindow.gameObject.SetActive(false);
			
			_HostImages[hostIdx].Play("Show");
		}
	}
	
	/// <summary>
	/// Same rule as the host "Go" callback: the panel hides only when shot feedback is not active.
	/// </summary>
	public void OnMainPanelAnimOut()
	{		
		if(!_ShotfeedbackPanel.gameObject.activeSelf)
		{
			Hide();
		}
	}
	
	/// <summary>
	/// Host size comes from _HostImages[0], but host position from the chosen host's "Show"
	/// animation, which must exist because Find returns null otherwise.
	/// </summary>
	private void CacheDefaultSizeSettings()
	{
		mDefaultSizeSettings = new TutorialSizeSettings();
		mDefaultSizeSettings._HostImageSize = _HostImages[0].GetComponent<UISprite>().localSize;
		mDefaultSizeSettings._HostImagePos = _HostImages[PlayerPrefs.GetInt("HostGuide")]._Anims.Find(p => p._Name == "Show")._ToPosition;
		mDefaultSizeSettings._FontSize = _MiniInstructionsLabel.fontSize;
		mDefaultSizeSettings._LabelSize = _MiniInstructionsLabel.localSize;
		mDefaultSizeSettings._LabelPos = _MiniInstructionsLabel.transform.localPosition;
		mDefaultSizeSettings._BaseWindowSize = _MiniWindowBaseAnim.GetComponent<UISprite>().localSize;
		mDefaultSizeSettings._BasePos = _MiniWindowBaseAnim.transform.localPosition;
		UILabel label = _MiniWindowTapToContinueObj.GetComponent<UILabel>();
		mDefaultSizeSettings._TapToContinueWidgetSize = label.localSize;
		mDefaultSizeSettings._TapToContinueWidgetPos = label.transform.localPosition;
	}
	
	/// <summary>
	/// Pass true for the inspector's initial layout or false to restore the cached defaults. Sizes
	/// are cast to int, so 120.7 becomes 120. Changing the host's "Show" target position moves
	/// where the next "Show" ends.
	/// </summary>
	public void ApplyTutorialSizeSettings(bool forInitialTutorials = false)
	{
		TutorialSizeSettings settings = forInitialTutorials ? _InitialTutorialSizeSettings : mDefaultSizeSettings;
		
		UISprite hostSprite = _HostImages[PlayerPrefs.GetInt("HostGuide")].GetComponent<UISprite>();
		hostSprite.width = (int)settings._HostImageSize.x;
		hostSprite.height = (int)settings._HostImageSize.y;
		_HostImages[PlayerPrefs.GetInt("HostGuide")]._Anims.Find(p => p._Name == "Show")._ToPosition = settings._HostImagePos;
		
		_MiniInstructionsLabel.fontSize = settings._FontSize;
		_MiniInstructionsLabel.width = (int)settings._LabelSize.x;
		_MiniInstructionsLabel.height = (int)settings._LabelSize.y;
		_MiniInstructionsLabel.transform.localPosition = settings._LabelPos;
		
		UISprite baseSprite = _MiniWindowBaseAnim.GetComponent<UISprite>();
		baseSprite.width = (int)settings._BaseWindowSize.x;
		baseSprite.height = (int)settings._BaseWindowSize.y;
		baseSprite.transform.localPosition = settings._BasePos;
		
		_MiniInstructionsLabel.width = (int)settings._LabelSize.x;
		_MiniInstructionsLabel.height = (int)settings._LabelSize.y;
		_MiniInstructionsLabel.transform.localPosition = settings._LabelPos;
		
		UILabel tap2Continue = _MiniWindowTapToContinueObj.GetComponent<UILabel>();
		tap2Continue.width = (int)settings._TapToContinueWidgetSize.x;
		tap2Continue.height = (int)settings._TapToContinueWidgetSize.y;
		tap2Continue.transform.localPosition = settings._TapToContinueWidgetPos;
	}
	
	/// <summary>
	/// Vector2 positions become Vector3 localPositions with z set to 0 by Unity's implicit
	/// conversion.
	/// </summary>
	[System.Serializable]
	public class TutorialSizeSettings
	{
		public Vector2 _HostImageSize;
		public Vector2 _HostImagePos;
		public Vector2 _LabelSize;
		public Vector2 _LabelPos;
		public int _FontSize;
		public Vector2 _BaseWindowSize;
		public Vector2 _BasePos;
		public Vector2 _TapToContinueWidgetSize;
		public Vector2 _TapToContinueWidgetPos;
	}
	
	public void SetTutorialCompleteAnim(bool inStatus)
	{
		_TutorialCompleteAnim.SetActive(inStatus);
	}
	
	/// <summary>
	/// Global click hook for skippable steps: any click other than on the arrow collider counts as
	/// a skip, so clicking the target itself is never treated as a skip.
	/// </summary>
	private void OnClick(GameObject go)
	{
		if(_tutorial == null || ! _tutorial._Skippable)
		{
			return;
		}
		
		if(go != _ArrowColliderObject.gameObject)
		{
			HandleOnSkipTutorial(go);
		}
	}
}
