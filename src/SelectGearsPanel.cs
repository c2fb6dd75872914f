using UnityEngine;
using System.Collections;
using SelneRa.SoccerHeroes.Gameplay.Booster;
using System.Collections.Generic;
using System.Linq;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Ball;

public class SelectGearsPanel : GuiPanel {
	
	//Defines template for booster
	public SelectBoosterTemplate _BoosterTemplatePrefab;
	
	//Defines template for balls
	public SelectBallsTemplate _BallsTemplatePrefab;
	
	//Shows the time left for selection before match commences.
	public UILabel _PickDuration;
	
	//It contains all boosters
	public UIGrid _BoosterGrid;
	
	//It contains all balls
	public UIGrid _BallsGrid;
	
	//Reference of scrollview drag area
	public UIScrollView _BallScrollView;
	
	//Triggers to skip booster selection.
	public UIButton _SkipBtn;
	
	public System.Action OnGearsPanelMinimised;
	
	//Boosters order in panel.
	public List<PowerupType> _BoostersOrder;
	
	//Duration to show insufficient fund object. 
	public float _InSufficientFundObjMessageWaitTime = 2.5f;
	
	//Animation to show when user doesn't have enough currency to buy booster/ball;
	public Anim3D _InSufficientFundObj;
	
	public UIToggle _CommonTab;
	public UIToggle _RareTab;
	public UIToggle _PremiumTab;
	
	public CGWidget[] _ArrayOfTotalRoundsAvail;
	
	//Label to show when no balls are there in tab.
	public UILabel _LaggingBallsLabel;
	
	//Collider to skip selection
	public GameObject _SkipSelectionCollider;
	
	public Anim3D _AnimContainer;
	
	//Collider to disable touch
	public GameObject _DisableTouch;
	
    //Indicates whether the panel is showing
    public static bool pIsShowing
    {
        get{ return mIsShowing; }
    }
    
    /// <summary>
    /// Static, so the selection outlives this panel, which destroys itself on hide. Other code
    /// reads it through pSelectedBoosters.
    /// </summary>
    private static List<BoosterRuleSet> mSelectedBoosters  = new List<BoosterRuleSet>();
	private static bool mIsShowing = false;
    public static List<BoosterRuleSet> pSelectedBoosters
    {
		get{return mSelectedBoosters;}
    }
    
    //List of all balls
    private List<SelectBallsTemplate> mBalls;
    private float mWaitTimeForBallSelection;
    private float mInSufficientFundObjMessageWaitTime;
    
    //Currently selected ball
    private SelectBallsTemplate mCurrentSelectedBall;
    
    public bool pIsMinimised {get; set;}
    
    //Number of ball icons to load
    private int mTotalBallIconsToLoad;
	
    private GameObject mBallsPool;
    
    private bool mInitialized;
    
    //Called when right arrow button is clicked.
    public void OnRightArrowClick()
    {
	    // Momentum is scaled by frame time, so the nudge per click is small and depends on frame
	    // rate.
	    _BallScrollView.currentMomentum = Vector3.left * Time.deltaTime;
    }
    
    //Called when left arrow button is clicked.
    public void OnLeftArrowClick()
    {
	    _BallScrollView.currentMomentum = Vector3.right * Time.deltaTime;
    }
	
	// Use this for initialization
	void Start ()
	{
		//Deactivate templates
		_BallsTemplatePrefab.gameObject.SetActive(false);
		_BoosterTemplatePrefab.gameObject.SetActive(false);
		
		if(_SkipBtn != null)
		{
			UIEventListener.Get(_SkipBtn.gameObject).onClick += HandleOnSkipBoosterSelection;
		}
		
		if(_SkipSelectionCollider != null)
		{
			UIEventListener.Get(_SkipSelectionCollider.gameObject).onClickBegin += HandleOnSkipBoosterSelection;
		}
		
		//Fetch wait time for ball selection
		mWaitTimeForBallSelection = GameDataConfig.GetFloat("BallSelectionHoldTime",10.0f);
	}
	
	private void OnAnimInComplete()
	{
		_DisableTouch.SetActive(false);
		_SkipSelectionCollider.SetActive(false);
		OnDidHide += OnDidHidePanel;
		Debug.LogError("OnAnimInComplete");
		if(StageManager.CurrentMatchType == MatchData.Type.RealTimeMultiplayer)
		{
			StartCoroutine("StartCountDown");
		}
		else if(StageManager.CurrentMatchType == MatchData.Type.Exhibition)
		{
			//in exhibition we don't have option to skip, so to make panel disappear after the time is over
			_SkipSelectionCollider.SetActive(true);
			// Exhibition has no countdown, so its label is hidden and the skip collider is the way
			// out.
			_PickDuration.transform.parent.gameObject.SetActive(false);
		}
		
		//Start tutorials.
		CheckForTutorials();
	}
	
	public void HandleGameMode()
	{
		_DisableTouch.SetActive(false);
		_SkipSelectionCollider.SetActive(false);
		OnDidHide += OnDidHidePanel;
		
		if(StageManager.CurrentMatchType == MatchData.Type.RealTimeMultiplayer)
		{
			StartCoroutine("StartCountDown");
		}
		else if(StageManager.CurrentMatchType == MatchData.Type.Exhibition)
		{
			//in exhibition we don't have option to skip, so to make panel disappear after the time is over
			_SkipSelectionCollider.SetActive(true);
			_PickDuration.transform.parent.gameObject.SetActive(false);
		}
		
		//Start tutorials.
		CheckForTutorials();
	}
	
	//Starts ball highlight tutorial if required
	void CheckForTutorials()
	{
		//Highlight rare ball if total number of matches played by player is at least 3
		if(UserData.pInstance.GetPlayersTotalMatches() >= 3 &&
			!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialHighlighPremiumBall"))
		{
			string ballToHighlight = "Rare";
			//Set the rare toggle to ON
			if (!_RareTab.value)
			{
				_RareTab.value = true;
			}
			
			Tutorial t = Singleton<TutorialManager>.Instance.GetTutorial("TutorialHighlighPremiumBall");
			
			// Needs at least one Rare ball in mBalls. AddExtraBalls adds unowned Rare balls when
			// fewer than 4 are owned.
			t.target = mBalls.Find(p => p.pBall._RarityType == ballToHighlight).GetComponent<BoxCollider>();
			
			Singleton<TutorialManager>.Instance.StartTutorial("TutorialHighlighPremiumBall");
			Singleton<TutorialManager>.Instance.OnTutorialFinsihed +=OnTutorialFinish;
		}
	}
	
	void OnTutorialFinish(Tutorial inTutorial)
	{
		if(inTutorial.name == "TutorialHighlighPremiumBall")
		{
			Singleton<TutorialManager>.Instance.OnTutorialFinsihed -= OnTutorialFinish;
			string ballToHighlight = "Rare";
			SelectBallsTemplate t = mBalls.Find(p => p.pBall._RarityType == ballToHighlight);
			OnAvailableRoundsBallClick(t,t.pBall);
		}
	}
	
	IEnumerator StartCountDown()
	{
		_PickDuration.transform.parent.gameObject.SetActive(true);
		// Shows the countdown label, then waits one second before counting.
		yield return new WaitForSeconds(1.0f);
		while(true)
		{
			// The countdown ticks only while the panel is showing. When it reaches zero, the
			// boosters are ordered and the panel is minimised once, then the coroutine ends. With
			// the default of 10 the label first shows "10".
			if(mWaitTimeForBallSelection > 0 && mIsShowing)
			{
				//Display countdown
				_PickDuration.text = Mathf.FloorToInt(mWaitTimeForBallSelection).ToString();
				mWaitTimeForBallSelection -= Time.deltaTime;
			}
			else if(mIsShowing)
			{
				ArrangeBoosters();
				Minimise();
				yield break;
			}
			yield return null;
		}
	}
	
	//Called when old equipped gear panel tween out is completed
	private void OnDidHidePanel(GuiPanel panel)
	{
		panel.OnDidHide -= OnDidHidePanel;
		// The panel destroys its own GameObject once the hide animation finishes, so each match
		// gets a fresh panel.
		if(this.gameObject != null)
			Destroy(this.gameObject);
	}
	
	protected override void OnAnimOutComplete()
	{
		base.OnAnimOutComplete();
		
		mIsShowing = false;
	}
	
    public void UpdateGearsPanel()
    {
		// Guards against building the balls twice. OnOutAnimCompletedAfterSkip resets the flag so
		// the panel can be rebuilt.
		if(mInitialized)
			return;
		
		mInitialized = true;
		_PickDuration.transform.parent.gameObject.SetActive(false);
		
		AddBalls();
    }
    
    //Adds all boosters
    private void AddBoosters()
    {
		//Fetch rulesets for all boosters
		List<BoosterRuleSet> lRuleSets = BoosterManager.GetRulesList();
		if(lRuleSets != null)
		{
			for(int i = 0; i < lRuleSets.Count; i++)
			{
				if(lRuleSets[i]._ForSagaMode)
					continue;
				
				//Create instance of template and attach to pool
				GameObject lobj = NGUITools.AddChild(_BoosterGrid.gameObject,_BoosterTemplatePrefab.gameObject);
				lobj.transform.localScale = _BoosterTemplatePrefab.transform.localScale;
				lobj.transform.localPosition = Vector3.zero;
				
				//Fetch template reference
				SelectBoosterTemplate template = lobj.GetComponent<SelectBoosterTemplate>();
				
				BoosterRuleSet lRuleSet = lRuleSets[i];
				
				//Fetch the cost details of all boosters
				BoosterCostDetails cost = lRuleSet._CostDetails;
				
				//Check if booster is owned by user or not.
				bool isOwned = BoosterManager.IsItemOwend(lRuleSet._Type);
				
				if(isOwned)
				{
					//Called when templates is clicked.
					UIEventListener.Get(template.gameObject).onClickBegin += (GameObject obj) =>
					{
						HandleOnBoosterTemplateClick(template,lRuleSet);
					};
					
					//Update template
					template.UpdateTemplate(lRuleSet);
				}
				else
				{
					//Fetch minimum booster cost detail
					if( cost != null )
					{
						// Sorts the shared cost list in place, cheapest first, so index 0 is the
						// minimum. An empty _Details list throws on the next line.
						cost._Details.Sort((BoosterCostDetails.Details x, BoosterCostDetails.Details y)=>{return x._Amount.CompareTo(y._Amount);});
													  
						//Fetch minimum detail
						BoosterCostDetails.Details lMinCostDetail = cost._Details[0];
						
						// Cleared before subscribing so the template holds exactly one purchase
						// handler.
						UIEventListener.Get(template.gameObject).onClickBegin = null;
						
						//Called when templates is clicked.
						UIEventListener.Get(template.gameObject).onClickBegin += (GameObject obj) =>
						{
							HandleOnBoosterTemplateClick(template,lMinCostDetail,lRuleSet);
						};
					
						//Update template
						template.UpdateTemplate(lRuleSet,lMinCostDetail);
					}
				}
				lobj.SetActive(true);
			}
			
			mIsShowing = true;
		}
		// Emptied after the templates are built, so a new panel starts with no selection even
		// though the list is static.
		mSelectedBoosters.Clear();
    }
    
    //Called when booster item is clicked.
    private void HandleOnBoosterTemplateClick(SelectBoosterTemplate inTemplate, BoosterCostDetails.Details inCostDetail,BoosterRuleSet inRuleSet)
    {
		// Only hard and soft currency are checked here. A cost in any other currency type passes
		// this check.
		if((inCostDetail._CurrencyType == CurrencyType.HardCurrency && inCostDetail._Amount > UserData.pInstance.pHardCurrency)
			|| (inCostDetail._CurrencyType == CurrencyType.SoftCurrency && inCostDetail._Amount > UserData.pInstance.pSoftCurrency))
		{
			ShowInsufficientFundMessage();
			return;
		}
		
		//Update inventory
		BoosterManager.AddQuantityToInventory(inCostDetail._Charges,inRuleSet._Type);
		
		//Update user data
		UserData.pInstance.SubtractCurrency(inCostDetail._CurrencyType,inCostDetail._Amount);
		
		Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("booster_purchase_cost", inCostDetail._Amount);
        eventData.Add("booster_type", inRuleSet._Type.ToString());
        eventData.Add("currency_type", inCostDetail._CurrencyType.ToString());
		CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._SoftPurchaseEvent, eventData);
		
		//Record Analytics for currency type spending
        CGAnalyticEventsData.pInstance.RecordCurrencySpentEvent(inCostDetail._CurrencyType, inCostDetail._Amount, "CutSceneBoosterSelection");
		
		//Update template
		inTemplate.UpdateTemplate(inRuleSet);
		// After a purchase, the booster goes through the equip path straight away, so buying also
		// selects it.
		HandleOnBoosterTemplateClick(inTemplate, inRuleSet);
    }
    
    //Called when booster item is clicked.
    private void HandleOnBoosterTemplateClick(SelectBoosterTemplate inTemplate, BoosterRuleSet inRuleSet)
    {
		PlayBoosterSFX(inRuleSet);
		
		// Removing the click handler stops the same booster from being added to the selection
		// twice.
		UIEventListener.Get(inTemplate.gameObject).onClickBegin = null;
		
		// Shows the quantity left after this equip. On the purchase path, charges are added to the
		// inventory first, so the value includes them.
		inTemplate.UpdateTemplateOnEquip(BoosterManager.GetQuantityForItem(inRuleSet._Type) - 1);
		//Add booster to list
		mSelectedBoosters.Add(inRuleSet);
    }
    
    //Play SFX for boosters
    private void PlayBoosterSFX(BoosterRuleSet inRuleset)
    {
		if(inRuleset._Type == PowerupType.FireBall)
		{
			AudioController.PlaySFX("Booster_Fire");
		}
		else if(inRuleset._Type == PowerupType.FreezeBall)
		{
			AudioController.PlaySFX("Booster_Freezeball");
		}
		else if(inRuleset._Type == PowerupType.MultiBall)
		{
			AudioController.PlaySFX("Booster_Multiball");
		}
		else if(inRuleset._Type == PowerupType.ComboBooster)
		{
			AudioController.PlaySFX("Booster_Combo_Variation");
		}
    }
    
    //Called when selection is skipped
    private void HandleOnSkipBoosterSelection(GameObject go)
    {
		ArrangeBoosters();
		
		if(_SkipBtn != null)
		{
			UIEventListener.Get(_SkipBtn.gameObject).onClick -= HandleOnSkipBoosterSelection;
		}
		
		if(_SkipSelectionCollider != null)
		{
			UIEventListener.Get(_SkipSelectionCollider.gameObject).onClickBegin -= HandleOnSkipBoosterSelection;
		}
		
		// The first skip minimises the panel. A skip while already minimised hides it.
		if(pIsMinimised == false)
		{
			Minimise();
		}
		else
		{
			Hide(true);
		}
		
		// Stopping the countdown keeps it from minimising the panel a second time after a skip.
		StopCoroutine("StartCountDown");
    }

	public void Minimise()
	{
		//if tutorial was active and player click on gear icon with booster
		if(Singleton<TutorialManager>.Instance.IsTutorialActive)
		{
			Singleton<TutorialManager>.Instance.FinishTutorial();
		}
		
		// Minimise plays only once. pIsMinimised is set when the animation completes.
		if(_AnimContainer != null && !pIsMinimised)
		{
			//Check iPhoneX state
			if(_AllowiPhoneXScaling && MobileUtilities.IsIPhoneX())
			{
				_AnimContainer.Play("XMinimise");
			}
			else
			{
				_AnimContainer.Play("Minimise");
			}
			_AnimContainer._OnAnimationDone.AddListener(OnOutAnimCompletedAfterSkip);
		}
	}
	
	//Called when out animation is completed.
	void OnOutAnimCompletedAfterSkip(Anim3D anim3D, string animName)
	{
		// Resetting mInitialized lets UpdateGearsPanel rebuild the balls the next time the panel
		// is used.
		pIsMinimised = true;
		mInitialized = false;
		OnTweenOut();
		_AnimContainer._OnAnimationDone.RemoveListener(OnOutAnimCompletedAfterSkip);
		
		if(OnGearsPanelMinimised != null)
		{
			OnGearsPanelMinimised();
		}
	}

    //Reset boosters order as per design
    private void ArrangeBoosters()
    {
		//We have to set booster order
        if(mSelectedBoosters != null && mSelectedBoosters.Count > 0)
        {
		    for(int i = 0; i < _BoostersOrder.Count; i++)
		    {
		        // OrderBy is stable and sorts false before true, so each pass moves boosters of
		        // type _BoostersOrder[i] to the end. The last pass wins, so the final order
		        // follows _BoostersOrder, and types missing from it stay in front. Example: order
		        // [FireBall, FreezeBall] and selection [FreezeBall, FireBall, MultiBall] give
		        // [FreezeBall, MultiBall, FireBall], then [MultiBall, FireBall, FreezeBall].
		        mSelectedBoosters = mSelectedBoosters.OrderBy(p => p._Type == _BoostersOrder[i]).ToList();
		    }
        }
		
    }
    
    //Called per frame, used update different states of panel
    public override void Update()
    {
		base.Update();
		//update insufficient fund message duration.
		if(mInSufficientFundObjMessageWaitTime > 0 && _InSufficientFundObj.gameObject.activeInHierarchy)
		{
			mInSufficientFundObjMessageWaitTime-=Time.deltaTime;
			
			//Hide 
			if(mInSufficientFundObjMessageWaitTime <= 0)
			{
				_InSufficientFundObj.Play("Out");
			}
		}
    }
    
    //called when user has less than required currency to buy booster/ball item.
    private void ShowInsufficientFundMessage()
    {
		// Each failed purchase restarts the full message duration.
		mInSufficientFundObjMessageWaitTime = _InSufficientFundObjMessageWaitTime;
		// The object is deactivated and both animations are reset before it is reactivated, so
		// "Show" replays from the start on repeated failed purchases.
		_InSufficientFundObj.gameObject.SetActive(false);
		_InSufficientFundObj.SilentReset("Show", true);
		_InSufficientFundObj.SilentReset("Out", true);
		
		_InSufficientFundObj.gameObject.SetActive(true);
		_InSufficientFundObj.Play("Show");
	}
    
    //Adds all owned balls
    private void AddBalls()
    {
		//Disable touch
		_DisableTouch.SetActive(true);
		
		CreatePoolParent();
		
		//Fetch all balls
		List<BallData> lBalls = BallSystemManager.GetOwnedList();
		
		AddExtraBalls(ref lBalls);
		
		mBalls = new List<SelectBallsTemplate>(lBalls.Count);
		
		// Decremented once for each icon that loads. The panel is shown only when it reaches zero.
		mTotalBallIconsToLoad = lBalls.Count;
		List<SelectBallsTemplate> createdBalls = new List<SelectBallsTemplate>();
		
		for(int i = 0; i < lBalls.Count; i++)
		{
			//Create instance of template and attach to grid
			GameObject lobj = NGUITools.AddChild(mBallsPool,_BallsTemplatePrefab.gameObject);
			lobj.transform.localScale = _BallsTemplatePrefab.transform.localScale;
			lobj.transform.localPosition = Vector3.zero;
			
			//Fetch reference to script 
			SelectBallsTemplate template = lobj.GetComponent<SelectBallsTemplate>();
			
			mBalls.Add(template);
			
			//Fetch ball
			BallData ball = lBalls[i];
			
			//Assign ball to template.
			template.pBall = ball;
			
			//Update texts
			template._RarityType.text = ball._RarityType.ToUpper();
			
			createdBalls.Add(template);
			
			//Load ball icon
			LoadItemIconTexture(template._BallTexture, ball);
			
			//Check whether ball is owned
			bool hasBall = BallSystemManager.IsOwned(ball.ID);
			int lRounds = BallSystemManager.GetRemainingRounds(ball.ID);
			//For ball bought early which has remaining rounds less than 0
			bool hasPremiumBall = (hasBall && lRounds < 0);
			
			//Ball is owned and its rounds are still left
			if(lRounds > 0 || hasPremiumBall)
			{
				//clear last delegate.
				UIEventListener.Get(template.gameObject).onClickBegin = null;
				
				//Called when templates is clicked.
				UIEventListener.Get(template.gameObject).onClickBegin += (GameObject obj) =>
				{
					//We have to reset status of last selected ball
					if(mCurrentSelectedBall != null)
					{
						//Called when balls templates is clicked.
						UIEventListener.Get(template.gameObject).onClickBegin += (GameObject gobj) =>
						{
							OnAvailableRoundsBallClick(mCurrentSelectedBall, mCurrentSelectedBall.pBall);
						};	
						mCurrentSelectedBall.UpdateOwnedTemplate(mCurrentSelectedBall.pBall);
					}
					OnAvailableRoundsBallClick(template,ball);
				};	
				
				//Check if it is currently equipped ball
				if(Singleton<Mannequin>.Instance[ArticleType.ball].ID == ball.ID)
				{
					//Keep current ball as selected one
					mCurrentSelectedBall = template;
					
					//Update template
					template.OnEquip();
				}
				else
				{
					//Update template
					template.UpdateOwnedTemplate(ball);
				}
			}
			else
			{
				//Sort ball cost from min rounds.
				ball._CostDetails._Details.Sort((BallData.CostDetails.Details x, BallData.CostDetails.Details y)=>
				{return x._Rounds.CompareTo(y._Rounds);});
				
				//Fetch minimum booster cost detail
				BallData.CostDetails.Details lMinCost = ball._CostDetails._Details[0];
				
				if(hasBall)
				{
					UIEventListener.Get(template.gameObject).onClickBegin = null;
					
					//Called when templates is clicked.
					UIEventListener.Get(template.gameObject).onClickBegin += (GameObject obj) =>
					{
						OnLaggingRoundsBallClick(ball,template, lMinCost);
					};
				}
				
				//Update template
				template.UpdateLaggingRoundsTemplate(lMinCost,hasBall);
			}
			
			//Hide gameobject after initializing template.
			lobj.SetActive(false);
		}
		
		//Order balls as per design
		SortBalls(ref mBalls);
		
		//Show available count of balls
		ShowAvailableRounds();
    }
    
    //Called When available ball template is clicked
    //In this case we don't have to update inventory/data analytics/currency
    private void OnAvailableRoundsBallClick(SelectBallsTemplate inTemplate, BallData inBall)
    {
		if(mCurrentSelectedBall != null)
		{
			mCurrentSelectedBall.UpdateOwnedTemplate(mCurrentSelectedBall.pBall);
		}
		mCurrentSelectedBall = inTemplate;
		UIEventListener.Get(inTemplate.gameObject).onClick = null;
		inTemplate.OnEquip();
    }
    
    //Called When lagging round ball template is clicked
    private void OnLaggingRoundsBallClick(BallData inBall, SelectBallsTemplate inTemplate, BallData.CostDetails.Details inCostDetail)
    {
		//Check for currency
		if((inCostDetail._CurrencyType == CurrencyType.HardCurrency && inCostDetail._Cost > UserData.pInstance.pHardCurrency)
			|| (inCostDetail._CurrencyType == CurrencyType.SoftCurrency && inCostDetail._Cost > UserData.pInstance.pSoftCurrency))
		{
			ShowInsufficientFundMessage();
			return;
		}
		
		//update player data and record spent currency event
		if(UserData.pInstance.SubtractCurrency(inCostDetail._CurrencyType,inCostDetail._Cost))
		{	
			//Logs Ball purchase event
            RecordBallEvent(inBall, inCostDetail);
		
			//Update ball owned status and totak round available
			BallSystemManager.AddRoundsToInventory(inBall.ID, inCostDetail._Rounds);
			
			UIEventListener.Get(inTemplate.gameObject).onClick = null;
			UIEventListener.Get(inTemplate.gameObject).onClickBegin = null;
			//Called when balls templates is clicked.
			UIEventListener.Get(inTemplate.gameObject).onClickBegin += (GameObject obj) =>
			{
				//We have to reset status of last selected ball
				if(mCurrentSelectedBall != null)
				{
					//Called when balls templates is clicked.
					UIEventListener.Get(inTemplate.gameObject).onClickBegin += (GameObject gobj) =>
					{
						OnAvailableRoundsBallClick(mCurrentSelectedBall, mCurrentSelectedBall.pBall);
					};					
					mCurrentSelectedBall.UpdateOwnedTemplate(mCurrentSelectedBall.pBall);
				}
				OnAvailableRoundsBallClick(inTemplate,inBall);
			};
			
			//Simulate click
			OnAvailableRoundsBallClick(inTemplate,inBall);
		}
    }

    private void RecordBallEvent(BallData inBall, BallData.CostDetails.Details inCostDetail)
    {
        Dictionary<string, object> ballData = new Dictionary<string, object>();
        ballData.Add(CGAnalyticEventsData.pInstance._BallTypeKey, inBall._RarityType);
        ballData.Add(CGAnalyticEventsData.pInstance._Ball_Purchase_Location, "cut_scene");
        ballData.Add(CGAnalyticEventsData.pInstance._Ball_Currency_Type, inCostDetail._CurrencyType);
        ballData.Add(CGAnalyticEventsData.pInstance._Ball_Currency_Spent, inCostDetail._Cost);
		
        CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._BallEvent, ballData);
		
        CGAnalyticEventsData.pInstance.RecordCurrencySpentEvent(inCostDetail._CurrencyType, inCostDetail._Cost, "CutSceneBallSelectionPanel");
    }
    
    private void LoadItemIconTexture(UITexture inTexture,BallData inArticle)
    {
		if(inArticle != null)
			ResourceManager.Load(CatalogueManager.GetBundleNameByType(inArticle.type, inArticle.ID),OnIconLoaded,ResourceManager.ResourceType.Object, inTexture);
    }
    
    private void OnIconLoaded(ResourceEvent inEvent,string inUrl,object inObject,object inUserData)
    {
		if(inEvent == ResourceEvent.COMPLETE)
		{
    		UITexture lTexture = inUserData as UITexture;
    		lTexture.mainTexture = inObject as Texture2D;
			mTotalBallIconsToLoad--;
			
			//All icons are loaded create balls now.
			if(mTotalBallIconsToLoad == 0)
			{
				Show();
				SetDefaultTab();
				mIsShowing = true;
				// One second after showing, the panel runs OnAnimInComplete to start the
				// mode-specific flow.
				StartCoroutine(WaitAndStartCountDown(1.0f));
			}
		}
		else if(inEvent == ResourceEvent.ERROR)
		{
			CGDebug.LogError("[UIBagRewardItem] -> Failed to apply avatar texture for " + inUrl);
			mTotalBallIconsToLoad--;
			
			//All icons are done loading, show the panel now.
			if(mTotalBallIconsToLoad == 0)
			{
				Show();
				SetDefaultTab();
				mIsShowing = true;
				StartCoroutine(WaitAndStartCountDown(1.0f));
			}
		}
    }
    
    private IEnumerator WaitAndStartCountDown(float delay)
    {
		yield return new WaitForSeconds(delay);
		OnAnimInComplete();
    }
    
    private void OnTweenOut()
    {
		//Skip default equipping for ball prefab. Apply selected ball as per user.
		if(mCurrentSelectedBall != null && Singleton<Mannequin>.Instance[ArticleType.ball].ID != mCurrentSelectedBall.pBall.ID)
		{
			UserData.pInstance.SavePlayerCustomizationByType(ArticleType.ball,mCurrentSelectedBall.pBall.ID);
			Singleton<Mannequin>.Instance.ApplyCategory(ArticleType.ball, CatalogueManager.GetArticleByID(mCurrentSelectedBall.pBall.ID));
		}
    }
    
    private void CreatePoolParent()
    {
		if(mBallsPool == null)
		{
			mBallsPool = new GameObject("Pool");
			mBallsPool.transform.parent = this.gameObject.transform;
			mBallsPool.transform.localPosition = Vector3.zero;
			mBallsPool.transform.localScale = Vector3.one;
			mBallsPool.layer = this.gameObject.layer;
		}
    }
    
    //Shows total available balls
    private void ShowAvailableRounds()
    {
		//Calcluate total number of regular balls available
		int lCount = mBalls.FindAll(p => p.pBall._RarityType == "Common" && BallSystemManager.IsOwned(p.pBall.ID)).Count;
		// Indexes 0, 1 and 2 are Common, Rare and Premium, so the array needs at least 3 entries.
		// The count is of owned balls, not of rounds.
		_ArrayOfTotalRoundsAvail[0].gameObject.SetActive(lCount > 0);
		if(lCount > 0)
		{
			_ArrayOfTotalRoundsAvail[0]._Label.text = lCount.ToString();
		}
		//Calcluate total number of rare balls available
		lCount = mBalls.FindAll(p => p.pBall._RarityType == "Rare" && BallSystemManager.IsOwned(p.pBall.ID)).Count;
		_ArrayOfTotalRoundsAvail[1].gameObject.SetActive(lCount > 0);
		if(lCount > 0)
		{
			_ArrayOfTotalRoundsAvail[1]._Label.text = lCount.ToString();
		}
		//Calcluate total number of premium balls available
		lCount = mBalls.FindAll(p => p.pBall._RarityType == "Premium" && BallSystemManager.IsOwned(p.pBall.ID)).Count;
		_ArrayOfTotalRoundsAvail[2].gameObject.SetActive(lCount > 0);
		if(lCount > 0)
		{
			_ArrayOfTotalRoundsAvail[2]._Label.text = lCount.ToString();
		}
    }
    
    private void SetDefaultTab()
    {
		// All tabs are reset first so only the tab matching the equipped ball starts active.
		_CommonTab.startsActive = _RareTab.startsActive = _PremiumTab.startsActive = false;
		
		//Fetch current equipped ball
		SelectBallsTemplate lCurrentBall = mBalls.Find(p => Singleton<Mannequin>.Instance[ArticleType.ball].ID == p.pBall.ID);
		
		//No ball found
		if(lCurrentBall == null)
		{
			// If no equipped ball is in the list, the Common tab is the default.
			_CommonTab.startsActive = true;
			return;
		}
		
		BallData ball = lCurrentBall.pBall;
		
		if(ball)
		{
			if(ball._RarityType == "Common")
			{
				_CommonTab.startsActive = true;
			}
			else if(ball._RarityType == "Rare")
			{
				_RareTab.startsActive = true;
			}
			else if(ball._RarityType == "Premium")
			{
				_PremiumTab.startsActive = true;
			}
			
			
		}
		else
		{
			CGDebug.LogError("No equipped ball found!!");
			_CommonTab.startsActive = true;
		}
    }
    
    private void CleanUpObjects()
    {
		if(_BallsGrid.transform.childCount > 0)
		{
			List<Transform> lChildren = _BallsGrid.GetChildList();
			for(int i = 0; i < lChildren.Count;i++)
			{
				lChildren[i].gameObject.SetActive(false);
				// Moved back into the pool and deactivated, so the grid only ever holds the balls
				// of the active tab.
				lChildren[i].parent = mBallsPool.transform;
			}
		}
    }
    
    //Add extra balls when player has less than 4 balls of a rarity
    private void AddExtraBalls(ref List<BallData> inBalls)
    {
		//Slot Available balls
		List<BallData> lSlotBalls = inBalls.FindAll(p=>p._RarityType == "Common");
		List<BallData> lRareBalls = inBalls.FindAll(p=>p._RarityType == "Rare");
		List<BallData> lPremiumBalls = inBalls.FindAll(p=>p._RarityType == "Premium");
		//Find all unavailable balls
		List<BallData> lUnAvailableBalls = LockerRoomLogic.articleCat.balls.FindAll(p=>BallSystemManager.IsOwned(p.ID) == false);
		
		// Each rarity is padded to 4 entries with unowned catalogue balls, in catalogue order.
		// Example: 1 owned Common ball adds 3 unowned Common balls. If the catalogue has fewer
		// unowned balls of that rarity, the indexer throws.
		if(lSlotBalls.Count < 4)
		{
			List<BallData> lSlot = lUnAvailableBalls.FindAll(p=>p._RarityType == "Common");
			int lRquired = 4 - lSlotBalls.Count;
			for(int i = 0; i < lRquired;i++)
			{
				inBalls.Add(lSlot[i]);
			}
		}
		
		if(lRareBalls.Count < 4)
		{
			
			List<BallData> lRare = lUnAvailableBalls.FindAll(p=>p._RarityType == "Rare");
			int lRquired = 4 - lRareBalls.Count;
			for(int i = 0; i < lRquired;i++)
			{
				inBalls.Add(lRare[i]);
			}
		}
		
		if(lPremiumBalls.Count < 4)
		{
			
			List<BallData> lPremium = lUnAvailableBalls.FindAll(p=>p._RarityType == "Premium");
			int lRquired = 4 - lPremiumBalls.Count;
			for(int i = 0; i < lRquired;i++)
			{
				inBalls.Add(lPremium[i]);
			}
		}
    }
    
    //Sort balls as per design
    private void SortBalls(ref List<SelectBallsTemplate> balls)
    {
		//Ordered balls
		List<SelectBallsTemplate> mOrderedBalls = new List<SelectBallsTemplate>(balls.Count);
		
		//Find current ball and add it on first
		SelectBallsTemplate curentBall = balls.Find(p=>Singleton<Mannequin>.Instance[ArticleType.ball].ID == p.pBall.ID);
		
		// The currently equipped ball always comes first.
		if(curentBall)
		{
			//Add current equipped ball on first
			mOrderedBalls.Add(curentBall);
			//Remove this ball from main list.
			balls.Remove(curentBall);
		}
		
		//Add balls which has round left
		//sort this group with speed and curl
		List<SelectBallsTemplate> lInUse = balls.FindAll(p=>BallSystemManager.GetRemainingRounds(p.pBall.ID) > 0).OrderByDescending(p => BallSystemManager.GetRemainingRounds(p.pBall.ID)).ToList();
		
		//Second criteria
		lInUse.Sort((SelectBallsTemplate x, SelectBallsTemplate y)=>
		{
			// When two balls have equal rounds left, the higher speed plus curl comes first, for
			// example 3+2 before 2+2.
			if(BallSystemManager.GetRemainingRounds(x.pBall.ID) == BallSystemManager.GetRemainingRounds(y.pBall.ID))
			{
				float lRate1 = y.pBall._SpeedFactor + y.pBall._CurlAmount;
				float lRate2 = x.pBall._SpeedFactor + x.pBall._CurlAmount;
			
				//Check rates first
				//Sort in descending order.
				return lRate1.CompareTo(lRate2);
			}	
			return 0;
		});
		
		mOrderedBalls.AddRange(lInUse);
		
		
		//Add balls which has round less than 0
		mOrderedBalls.AddRange(balls.FindAll(p=>BallSystemManager.GetRemainingRounds(p.pBall.ID) < 0));
		
		//Add balls which used all rounds
		List<SelectBallsTemplate> lFinishedRounds = balls.FindAll(p=> BallSystemManager.IsOwned(p.pBall.ID) && BallSystemManager.GetRemainingRounds(p.pBall.ID) == 0);
		//sort this group with speed and curl
		lFinishedRounds.Sort((SelectBallsTemplate x, SelectBallsTemplate y)=>
		{
			float lRate1 = y.pBall._SpeedFactor + y.pBall._CurlAmount;
			float lRate2 = x.pBall._SpeedFactor + x.pBall._CurlAmount;
			
			//Check rates first
			//Sort in descending order.
			return lRate1.CompareTo(lRate2);
		});
		
		mOrderedBalls.AddRange(lFinishedRounds);
		
		//Add not owned balls
		List<SelectBallsTemplate> lNotOwned = balls.FindAll(p=>BallSystemManager.IsOwned(p.pBall.ID) == false);
		mOrderedBalls.AddRange(lNotOwned);
		
		//Clear main list
		balls.Clear();
		
		//reinsert ordered balls
		balls = mOrderedBalls;
    }
    
    //common tab select
    public void OnCommonTabSelect(bool inValue)
    {
		if(inValue)
		{
			CleanUpObjects();
			
			List<SelectBallsTemplate> lCommonBalls = mBalls.FindAll(p=> p.pBall._RarityType == "Common");
			_LaggingBallsLabel.gameObject.SetActive(lCommonBalls.Count == 0);
			if(lCommonBalls.Count > 0)
			{
				for(int i = 0; i < lCommonBalls.Count; i++)
				{
					lCommonBalls[i].transform.parent = _BallsGrid.transform;
					lCommonBalls[i].transform.localPosition = Vector3.zero;
					lCommonBalls[i].gameObject.SetActive(true);
				}
			}
			_BallsGrid.enabled = true;
			_BallScrollView.ResetPosition();
		}
    }
    
    //Rare tab select
    public void OnRareTabSelect(bool inValue)
    {
		if(inValue)
		{
			CleanUpObjects();
			
			List<SelectBallsTemplate> lRareBalls = mBalls.FindAll(p=> p.pBall._RarityType == "Rare");
			_LaggingBallsLabel.gameObject.SetActive(lRareBalls.Count == 0);
			if(lRareBalls.Count > 0)
			{
				for(int i = 0; i < lRareBalls.Count; i++)
				{
					lRareBalls[i].transform.parent = _BallsGrid.transform;
					lRareBalls[i].transform.localPosition = Vector3.zero;
					lRareBalls[i].gameObject.SetActive(true);
				}
			}
			_BallsGrid.enabled = true;
			_BallScrollView.ResetPosition();
		}
    }
    
    //Premium tab select
    public void OnPremiumTabSelect(bool inValue)
    {
		if(inValue)
		{
			CleanUpObjects();
			
			List<SelectBallsTemplate> lPremiumBalls = mBalls.FindAll(p=> p.pBall._RarityType == "Premium");
			_LaggingBallsLabel.gameObject.SetActive(lPremiumBalls.Count == 0);
			if(lPremiumBalls.Count > 0)
			{
				for(int i = 0; i < lPremiumBalls.Count; i++)
				{
					lPremiumBalls[i].transform.parent = _BallsGrid.transform;
					lPremiumBalls[i].transform.localPosition = Vector3.zero;
					lPremiumBalls[i].gameObject.SetActive(true);
				}
			}
			_BallsGrid.enabled = true;
			_BallScrollView.ResetPosition();
		}
    }
}
