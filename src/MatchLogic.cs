/*
 * Runs one match from load to result. Initialize records the match, picks a defender outfit and
 * subscribes to the timer and panel events. The outfit is either four article bundles counted down
 * to zero or one outfit prefab. LoadStage and OnStageReady then reuse or load the stage model and
 * start a cutscene or the first scenario. Once the static initialized flag is set, Update polls
 * the scenarioComplete flag and the blitz and challenge timers. Goal, miss, kick and
 * scenario-complete events from ScenarioLogic feed coroutines that load the next scenario, show a
 * fail panel or submit the result, which raises OnMatchEnded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Avatar;
using SelneRa.SoccerHeroes.Cutscene;
using SelneRa.SoccerHeroes.Gameplay.Booster;
using SelneRa.Gameplay;
using SelneRa.Gameplay.Achievements;

public class MatchLogic : BaseBehaviour
{
	public CareerMapPanel careerMapPanel;
	public CrowdAudioController matchCrowdAudio;
	public PowerupAudioController powerupAudio;

	public AudioToolkitAnimationEvents animationAudio;

	public Hud hud;

	public UnityEngine.Camera mainCamera;

	public ScenarioLogic scenarioLogic;

	public PrototypeSpawner spawner;

	/// <summary>
	/// Seconds NewScenario waits before it loads the next scenario.
	/// </summary>
	public float nextSequenceDelay = 4.5f;
	/// <summary>
	/// Delay used by DisplayFinalUI for the fail presentations. ShowRoundFailed and ShowOutOfKick
	/// wait it twice, before and after the teardown, so the default gives 5 seconds before the fail
	/// panel event.
	/// </summary>
	public float endMatchDelay = 2.5f;

	
	/// <summary>
	/// Prefix put in front of every outfit name in LoadOutfit(string); the trailing slash separates
	/// it from the asset name.
	/// </summary>
	private const string _DefenderOutfitBundle = "defenderoutfits.unity3d/";
	/// <summary>
	/// Pool that a random outfit is drawn from for stages ordered at or after Stage.Bronze.
	/// </summary>
	public string[] _OutfitNames;
	/// <summary>
	/// When non-empty, Initialize picks one entry at random and builds the defender from its four
	/// articles. DeInitialize sets it to null, so the next match takes the bundle path unless it is
	/// assigned again.
	/// </summary>
	public OutfitData[] _DefenderOutfitdata;
	/// <summary>
	/// These four arrays are replaced with one-element arrays as each article bundle arrives in
	/// OnOutfitBundleLoaded.
	/// </summary>
	public UnityEngine.Material[] shirtMaterials;
	public UnityEngine.Material[] shortsMaterials;
	public UnityEngine.Material[] socksMaterials;
	public UnityEngine.Material[] shoesMaterials;
	/// <summary>
	/// Used by OnDefenderLoaded when no shoe material was loaded (null or empty array).
	/// </summary>
	public UnityEngine.Material[] _DefaultShoesMaterials;

	/// <summary>
	/// Outfit asset loaded for the FTUE stage when no outfit name is given.
	/// </summary>
	public string defaultOutfitName = "DefenderOutfit_Test";

	/// <summary>
	/// Granted on a career miss until the retake tutorial is marked complete.
	/// </summary>
	public MatchData.FreePowerup[] _FreeRetakePowerUps;

	private string mDefender_Gender = "Male";

	/// <summary>
	/// Last value reported by the quest timer. RecordData stores it as time left, and
	/// CheckForScenarioComplete uses it to decide on a climax shot.
	/// </summary>
	private float mTimer;

	public DalvarenFSM _FSM { get { return DalvarenFSM.pInstance; } }
	
	/// <summary>
	/// Set by several paths to ask for the next step; DoScenarioWrapUp consumes it on the next
	/// frame and clears it.
	/// </summary>
	private bool scenarioComplete = false;
	/// <summary>
	/// Static, so it is shared with the static accessors. It gates Update and the goal, miss and
	/// kick handlers. OnStageReady sets it for every type except Challenge, which sets it in
	/// HandleChallengeBegin.
	/// </summary>
	private static bool initialized = false;
	/// <summary>
	/// Makes sure the low-time alarm starts only once per stretch of low time.
	/// </summary>
	private bool lowTimeAlarmActive = false;

	private DefenderOutfit defenderOutfit;
	
	private BoxCollider mPauseBtnCollider;
	
	/// <summary>
	/// Named after the stage enum by OnStageLoaded, so LoadStage and DestroyStage can tell by name
	/// whether it can be reused.
	/// </summary>
	GameObject mLoadedStage;
	string mLoadedStagePath = string.Empty;
	/// <summary>
	/// Static and readable through pIsMatchingEndingNow. It is set as soon as an ending or fail
	/// coroutine starts and blocks timers, wrap-up and new scenarios.
	/// </summary>
	static bool matchEndingNow = false;
	/// <summary>
	/// Set when a stage load is requested and cleared only by DestroyStage when it destroys the
	/// stage.
	/// </summary>
	bool mIsLoadingStage = false;
	string mCutSceneName = string.Empty;
	
	/// <summary>
	/// Realtime stamp from which the challenge timer measures each deduction.
	/// </summary>
	float lastChallengeTime = 0.0f;
	
	bool mulliganInProgress = false;
	static int mScoreBonus = 0;
	
	/// <summary>
	/// Setting it to true also clears matchEndingNow, so a retake can cancel an ending that
	/// DelayedEndMatch has begun but not yet carried out.
	/// </summary>
	private bool MulliganInProgress {
		get { return mulliganInProgress; }
		set {
			mulliganInProgress = value;
			if (mulliganInProgress) {
				matchEndingNow = false;
			} else {
				CGDebug.LogWarning("Mulligan In Progress set to FALSE", CGDebug.Mask.None);
			}
		}
	}

	/// <summary>
	/// True only in career outside an active FTUE once misses reach 3; for example, 3 misses give
	/// true and 2 give false.
	/// </summary>
	private bool MatchFailed {
		get {
			return StageManager.CurrentMatchType == MatchData.Type.Career && StageManager.matchStateData.misses >= 3 && !Singleton<FTUEManager>.Instance.isActive;
		}
	}
	
	public static event Action OnMatchEnded;
	public static event Action OnDeinit;
	
	public static event Action OnShowOutOfKicks;
	public static event Action OnShowRoundFailUI;
	
	public static event Action<bool> OnClimaxActivated;
	
	public static event Action StageLoaded;

	public static event Action OnFirstScenarioInit;

	/// <summary>
	/// Late subscribers are invoked at once when a match is already initialized and are not added,
	/// so they will not fire for later loads. A null callback is ignored.
	/// </summary>
	public static void AddStageLoadedEvent( Action callback ) {
		if( callback != null ) {
			if( initialized ) {
				callback.Invoke();
			}
			else {
				StageLoaded += callback;
			}
		}
	}
	
	public static void RemoveStageLoadedEvent( Action callback ) {
		StageLoaded -= callback;
	}
	
	public static bool pIsMatchingEndingNow { get { return matchEndingNow; } }
	public static bool pIsMatchOngoing { get { return initialized; } }
	
	MatchData mMatchData;
	
	/// <summary>
	/// Number of article bundles still pending; LoadOutfit(OutfitData) sets it to 4 and each bundle
	/// result lowers it by one.
	/// </summary>
	int mPlayerOutfitCount;
	
	bool mQuestTimerStarted;
	bool mQuestTimerFinished;
	
	/// <summary>
	/// Marks that the next scenario should be the climax shot. SharedHandleSubmit and DeInitialize
	/// clear it.
	/// </summary>
	bool mStartClimaxShot;

	/// <summary>
	/// Cleared each time a scenario completes. While true, NewScenario steps the index back before
	/// advancing, so the same scenario index is served again.
	/// </summary>
	bool mReplayTutorialLevel;
	
	/// <summary>
	/// Needs hud, scenarioLogic and mainCamera assigned beforehand. The camera stays off until
	/// OnStageReady turns it on.
	/// </summary>
	protected void Awake()
	{
		AvatarManager.OnPlayerInitialized += OnPlayerInitialized;
		ScenarioLogic.OnGoal += HandleOnGoal;
		ScenarioLogic.OnMiss += HandleOnMiss;
		ScenarioLogic.OnKick += HandleOnKick;
		scenarioLogic.OnScenarioComplete += HandleOnScenarioComplete;
		mPauseBtnCollider = hud._PauseBtn.GetComponent<BoxCollider>();
		mainCamera.gameObject.SetActive( false );
	}

	/// <summary>
	/// Re-reads the animation audio component from whichever player the avatar manager now holds.
	/// </summary>
	void OnPlayerInitialized() {
		animationAudio = null;
		animationAudio = AvatarManager.pCurrentPlayer.GetComponent<AudioToolkitAnimationEvents>();
	}

	/// <summary>
	/// The order matters: StageManager's match type and stage are set before the outfit load
	/// because LoadOutfit reads currentStage. The outfit load then continues asynchronously into
	/// LoadStage and OnStageReady. Each call adds the event handlers again, and DeInitialize
	/// removes most of them.
	/// </summary>
	public void Initialize( MatchData matchData, string cutSceneName = "", bool destroyStage = true )
	{
		CGDebug.Log( "Loading Match : " + matchData.name, CGDebug.Mask.None );
		mMatchData = matchData;

		mCutSceneName = cutSceneName;

		if( hud != null && hud.mulliganPanel != null ) {
			hud.mulliganPanel.HandleMulliganOnPress += HandleMulliganPress;
		}
		// Lets DeductEnergy charge once for this match.
		mHasReducedEnergy = false;

		// With destroyStage false the current stage is kept; otherwise DestroyStage removes it
		// only if it differs from this match's stage.
		if (mMatchData != null && destroyStage) {
			DestroyStage( mMatchData );
		}
		
		StageManager.CurrentMatchType = mMatchData.type;
		StageManager.currentStage = mMatchData.stage;

		if( _DefenderOutfitdata != null && _DefenderOutfitdata.Length > 0 ) {
			// The int overload of Random.Range excludes its upper bound, so the index runs from 0
			// to Length - 1.
			int rand = UnityEngine.Random.Range( 0, _DefenderOutfitdata.Length );
			OutfitData outfitData = _DefenderOutfitdata[rand];
			LoadOutfit( outfitData );
		}
		else {
			try {
				LoadOutfit( matchData.defenderUniformBundleName );
			}
			catch {
				// An empty name makes LoadOutfit choose an outfit from the current stage.
				LoadOutfit( string.Empty );
			}
		}
		
		QuestTimer.OnTimerStarted += OnQuestTimerStarted;
		QuestTimer.OnTimerFinished += OnQuesTimerFinished;
		
		OutOfKicksPanel.OnClose += OnCloseOutOfKick;
		OutOfKicksPanel.OnStartKicks += StartKicks;

		UiRoundFail.OnGiveUp += OnCloseOutOfKick;
		UiRoundFail.OnRestartRound += HandleOnContinueRound;
		PauseMenu.OnRestarting += HandleOnContinueRound;
		UiRoundFail.OnStartKicks += StartKicks;
		QuestTimer.OnTimerUpdate += OnQuestTimerUpdated;
		PauseMenu.OnGivingUp += HandleOnGivingUp;
		ScenarioLogic.OnScenarioStart += HandleOnScenarioStart;
	}
	
	/// <summary>
	/// Marking the quest timer finished stops wrap-up from serving more scenarios, and RecordData
	/// stores the kicks or time left before the match is flagged as ending.
	/// </summary>
	void HandleOnGivingUp()
	{
		mQuestTimerFinished = true;
		RecordData();
		matchEndingNow = true;
		AudioController.Stop("BlitzTimer");
	}
	
	/// <summary>
	/// Any scenario start ends a pending retake.
	/// </summary>
	void HandleOnScenarioStart(string inName, bool inClimaxshot)
	{
		MulliganInProgress = false;
	}

	/// <summary>
	/// Shared by the round-fail restart and the pause menu restart. For every type except Blitz and
	/// Challenge, it clears the current round data and re-enters the "Single Player" FSM state to
	/// start a new round.
	/// </summary>
	void HandleOnContinueRound() {
		bool isBlitzCareerOrChallengeMatch = StageManager.CurrentMatchType == MatchData.Type.Blitz ||
											 StageManager.CurrentMatchType == MatchData.Type.Challenge;
		if( isBlitzCareerOrChallengeMatch == false ) {
			if( QuestManager.Instance.GetRoundData() != null ) {
				QuestManager.Instance.GetRoundData().Clear();
			}

			// Start a new round.
			if( _FSM != null ) {
				_FSM.ChangeState( "Single Player" );
			}
		}
	}

	/// <summary>
	/// Challenge matches become initialized here and not in OnStageReady. Stamping
	/// lastChallengeTime makes the first timer deduction start from this moment.
	/// </summary>
	void HandleChallengeBegin( bool success )
	{
		UiLoadingCursor.Show( false );
		lastChallengeTime = Time.realtimeSinceStartup;
		initialized = true;
	}

	/// <summary>
	/// Until the guest welcome tutorial is complete, the given name is ignored and a random default
	/// article set is used. Otherwise an empty name is replaced by one based on the stage. FTUE
	/// gets the default. Stages at or after Bronze pick from _OutfitNames. Earlier stages, with
	/// Career mapped to a real stage through the match index, use
	/// "DefenderOutfit_&lt;stage&gt;_Mixed" plus 1 or 2, for example
	/// "defenderoutfits.unity3d/DefenderOutfit_X_Mixed2". The choice depends on the declared order
	/// of the Stage enum.
	/// </summary>
	void LoadOutfit( string outfitName )
	{
		bool isTutorialComplete = Singleton<TutorialManager>.Instance.IsTutorialComplete( "TutorialWelcomeGuest" );
		if( isTutorialComplete == true ) {
			if( string.IsNullOrEmpty( outfitName ) ) {
				outfitName = _DefenderOutfitBundle;
				if( StageManager.currentStage == Stage.FTUE ) {
					outfitName += defaultOutfitName;
				} else if( StageManager.currentStage >= Stage.Bronze ) {
					outfitName += _OutfitNames[UnityEngine.Random.Range( 0, _OutfitNames.Length )];
				} else {
					Stage currentStage = StageManager.currentStage;
					if (currentStage == Stage.Career)
					{
						currentStage = StageManager.Instance.GetStageByIndex(StageManager.currentMatch);
					}

					outfitName += "DefenderOutfit_" + currentStage.ToString() + "_Mixed" + UnityEngine.Random.Range( 1, 3 );
				}
			} else {
				outfitName = _DefenderOutfitBundle + outfitName;
			}

			ResourceManager.Load( outfitName, OnDefenderOutfitLoaded, ResourceManager.ResourceType.Object, null, true );
		} else {
			LoadOutfit( GetRandomOutfitFromDefaultSet() );
		}
	}
	
	/// <summary>
	/// The counter is set to 4 before the four loads are issued, so OnOutfitBundleLoaded can tell
	/// when all of them have reported. Each load carries its ArticleType as user data, which routes
	/// the result to the right material array.
	/// </summary>
	void LoadOutfit( OutfitData data )
	{
		mPlayerOutfitCount = 4;
		mDefender_Gender = data._Gender;

		UiLoadingCursor.Show( true );
		ResourceManager.Load( ArticleCatalogue.GetBundleNameByArticleType( ArticleType.shirt, data.shirt.ID ) + data.shirt.ID, OnOutfitBundleLoaded, ResourceManager.ResourceType.Object, ArticleType.shirt );
		ResourceManager.Load( ArticleCatalogue.GetBundleNameByArticleType( ArticleType.shorts, data.shorts.ID ) + data.shorts.ID, OnOutfitBundleLoaded, ResourceManager.ResourceType.Object, ArticleType.shorts );
		ResourceManager.Load( ArticleCatalogue.GetBundleNameByArticleType( ArticleType.socks, data.socks.ID ) + data.socks.ID, OnOutfitBundleLoaded, ResourceManager.ResourceType.Object, ArticleType.socks );
		ResourceManager.Load( ArticleCatalogue.GetBundleNameByArticleType( ArticleType.shoes, data.shoes.ID ) + data.shoes.ID, OnOutfitBundleLoaded, ResourceManager.ResourceType.Object, ArticleType.shoes );
	}

	/// <summary>
	/// A completed result that is not a Material is ignored but still counts, and an error also
	/// counts, so the defender is built once all four have reported. For example, three completes
	/// and one shoe error take the counter from 4 to 0. Arrays with no new result keep their
	/// earlier contents. Other events leave the counter unchanged.
	/// </summary>
	void OnOutfitBundleLoaded( ResourceEvent inEvent, string inURL, object inObject, object inUserData ) {
		if( inEvent == ResourceEvent.COMPLETE ) {
			switch( (ArticleType)inUserData ) {
			case ArticleType.shirt: {
					if( inObject.GetType() == typeof( Material ) ) {
						Material mat = AssetBundleShaderFix.FixShader( (Material)inObject );
						shirtMaterials = new Material[]{ mat };
					}
					break;
				}
			case ArticleType.shorts: {
					if( inObject.GetType() == typeof( Material ) ) {
						Material mat = AssetBundleShaderFix.FixShader( (Material)inObject );
						shortsMaterials = new Material[]{ mat };
					}
					break;
				}
			case ArticleType.socks: {
					if( inObject.GetType() == typeof( Material ) ) {
						Material mat = AssetBundleShaderFix.FixShader( (Material)inObject );
						socksMaterials = new Material[]{ mat };
					}
					break;
				}
			case ArticleType.shoes: {
					if( inObject.GetType() == typeof( Material ) ) {
						Material mat = AssetBundleShaderFix.FixShader( (Material)inObject );
						shoesMaterials = new Material[]{ mat };
					}
					break;
				}
			}
			mPlayerOutfitCount--;
		}
		else if( inEvent == ResourceEvent.ERROR ) {
			mPlayerOutfitCount--;
			UiLoadingCursor.Show( false );
		}
		if ( mPlayerOutfitCount == 0 )
		{
			UiLoadingCursor.Show( false );
			OnDefenderLoaded();
		}
	}

	/// <summary>
	/// On success the prefab copy goes under the content parent and its DefenderOutfit is kept for
	/// scenarios. On error only a log is written, and the stage load does not start.
	/// </summary>
	void OnDefenderOutfitLoaded( ResourceEvent inEvent, string inURL, object inObject, object inUserData )
	{
		if( inEvent == ResourceEvent.COMPLETE ) {
			GameObject go = Instantiate( inObject as GameObject );
			go.transform.parent = Singleton<ContentLoader>.Instance.contentParent;
			
			defenderOutfit = go.GetComponent<DefenderOutfit>() as DefenderOutfit;
			LoadStage();
		}
		else if( inEvent == ResourceEvent.ERROR ) {
			CGDebug.LogError( "Failed to load defenders out fit " + inURL, CGDebug.Mask.None );
		}
	}
	
	/// <summary>
	/// Builds the defender on a new empty GameObject from the loaded material arrays; shoes fall
	/// back to the defaults when none loaded.
	/// </summary>
	void OnDefenderLoaded()
	{
		// DEFENDER
		GameObject go = new GameObject();
		
		defenderOutfit = go.AddComponent<DefenderOutfit>() as DefenderOutfit;
		defenderOutfit.shirt = shirtMaterials;
		defenderOutfit.shorts = shortsMaterials;
		defenderOutfit.socks = socksMaterials;
		defenderOutfit.shoes = ( shoesMaterials == null || shoesMaterials.Length == 0 ) ? _DefaultShoesMaterials : shoesMaterials;
		defenderOutfit._Gender = mDefender_Gender;
		
		LoadStage();
	}
	
	/// <summary>
	/// Outside quick play it grants the match's free powerups and fetches boosters. A fresh
	/// MatchStateData resets per-match counters before any scenario runs.
	/// </summary>
	void LoadStage()
	{
		if( QuickPlay.pInstance == null ) {
			PowerupManager.FreePowerUps( mMatchData.powerupList, true );
			PowerupManager.FetchBoosters();
		}
		
		StageManager.matchStateData = new MatchStateData( StageManager.currentMatch, mMatchData.type );

		if( StageManager.CurrentMatchType == MatchData.Type.Career ) {
			QuestManager.Instance.UpdateCurrentQuestList();
		}

		// Only reload the stage if different than currently loaded stage.
		if ( mLoadedStage == null || mMatchData.stage.ToString() != mLoadedStage.name ) {
			// The old stage is destroyed at once and its bundle unloaded before the new load
			// starts.
			if (mLoadedStage != null) {
				DestroyImmediate( mLoadedStage );
				ResourceManager.Unload( mLoadedStagePath );
			}
			
			if (!mIsLoadingStage) {
				mIsLoadingStage = true;

				// The same lowercased path is kept so that the bundle can be unloaded later.
				mLoadedStagePath = mMatchData.stageModel.ToLower();
				ResourceManager.Load(mMatchData.stageModel.ToLower(),
														 OnStageLoaded,
														 ResourceManager.ResourceType.Object,
														 mMatchData );
			}
		} else {
			// A reused stage skips loading and goes straight to OnStageReady within this call.
			mLoadedStage.SetActive( true );
			OnStageReady();
		}
	}

	public GameObject GetLoadedStage() {
		return mLoadedStage;
	}
	
	/// <summary>
	/// Restores lightmaps and resets the scenario, ending and retake flags that a previous match
	/// may have left set. It then starts match audio and the timers, turns the camera on and
	/// decides how play begins. FREEKICK matches start neither a cutscene nor the first scenario
	/// here.
	/// </summary>
	void OnStageReady()
	{
		LightMapUtilities.RestoreAll( mLoadedStage );
		scenarioComplete = false;
		matchEndingNow = false;
		MulliganInProgress = false;
		
		// Only play match theme if not in quick play.
		if( QuickPlay.pInstance == null ) {
			matchCrowdAudio.Initialize( StageManager.GetMatch( StageManager.CurrentMatchType ) );
			animationAudio.Init();
			
			// set appropriate crowd volume and play mood
			Singleton<CrowdManager>.Instance.MatchInitialized( StageManager.CurrentMatchType );
		}
		
		// Blitz time is reset on every stage ready, including reused stages.
		StageManager.matchStateData.ResetBlitzTime();
		
		CGAchievementManager.pInstance.SetExplorerAchievement( StageManager.currentStage.ToString().ToUpper() );
		
		if ( StageManager.CurrentMatchType == MatchData.Type.Career )
		{
			UiLoadingCursor.Show( false );
		}		

		mainCamera.gameObject.SetActive( true );

		// Let's put all of the rigidbodies in the scene to sleep to reduce CPU usage. They will be woken up by
		// actions when they need to be active.
		Rigidbody[] rigidbodies = FindObjectsOfType( typeof( Rigidbody ) ) as Rigidbody[];
		for( int i = 0; i < rigidbodies.Length; i++ ) {
			rigidbodies[i].Sleep();
		}

		if( StageManager.CurrentMatchType != MatchData.Type.FREEKICK ) {
			if( string.IsNullOrEmpty( mCutSceneName ) ) {
				InitialiseFirstScenario();
			} else {
				// Cutscenes run only when the config flag is on and only for the two player
				// cutscene names. The player and ball shadow are moved far out of view while it
				// plays, and the first scenario then starts from OnCutsceneFinished.
				if( GameDataConfig.GetBool( "EnableCutscene", false ) == true ) {
					// Check if the cutscenes are the kind we might have to hide
					if( mCutSceneName == "cutscenes.unity3d/PfPlayer_Warmup" || mCutSceneName == "cutscenes.unity3d/PfPlayer_Cutscene" ) {
						Singleton<Mannequin>.Instance.player.position = new Vector3( 1000f, 1000f, 1000f );
						scenarioLogic.player._BallBlobShadow.position = new Vector3( 1000f, 1000f, 1000f );
	
						// The last argument is the number of defender outfit entries plus one, or
						// 1 when there are none.
						CutsceneManager.StartMovie( mCutSceneName, gameObject, new object[]{ StageManager.currentStage, Singleton<Mannequin>.Instance.GetOutfitData(), _DefenderOutfitdata, scenarioLogic.goalieController.GetOutfitData(), _DefenderOutfitdata == null ? 1 : _DefenderOutfitdata.Length + 1 } );
					} else {
						Debug.LogError( "Cutscene not allowed: " + mCutSceneName );
					}
				} else {
					CutsceneManager.StopMovie();
				}

				if( StageManager.CurrentMatchType == MatchData.Type.Career ) {
					scenarioLogic._ObjectivePanel.Show( true );
				}
			}
		}

		if( StageManager.CurrentMatchType != MatchData.Type.Challenge ) {
			// Challenge waits for HandleChallengeBegin, so its Update loop and timer do not start
			// yet.
			initialized = true;
		}

		UiLoadingCursor.Show( false );

		// Raised after initialized is set, matching AddStageLoadedEvent, which calls late
		// subscribers at once.
		if( StageLoaded != null ) {
			StageLoaded();
		}

		Cloth net = mLoadedStage.GetComponentInChildren<Cloth>();
		// The ball's sphere collider is given to the goal net cloth as a single pair so the cloth
		// collides with the ball.
		var colliders = new ClothSphereColliderPair[ 1 ];
		SphereCollider sparkleSphereCollider = scenarioLogic.ball.GetComponent<SphereCollider>();
		colliders[ 0 ] = new ClothSphereColliderPair( sparkleSphereCollider, sparkleSphereCollider ); // <- fix issue with the ball clipping through the net.
		if( null != net ) {
			net.sphereColliders = colliders;
		}
	}
	
	/// <summary>
	/// The MatchData passed as user data names the instance after its stage for the later reuse
	/// checks. Error events are ignored.
	/// </summary>
	void OnStageLoaded( ResourceEvent inEvent, string inURL, object inObject, object inUserData )
	{
		if ( inEvent == ResourceEvent.COMPLETE ) {
			MatchData data = inUserData as MatchData;
			mLoadedStage = Instantiate( inObject as GameObject );
			mLoadedStage.name = data.stage.ToString();
			
			OnStageReady();
		}
	}
	
	/// <summary>
	/// Entry point for the cutscene to start play once it finishes.
	/// </summary>
	public void OnCutsceneFinished()
	{
		InitialiseFirstScenario();
	}
	
	/// <summary>
	/// Reactivates the goalie that DeInitialize hides. Career round scenarios must be set up before
	/// scenarioLogic.Initialize reads scenario data. The reset flag is true only for career rounds
	/// after the first one.
	/// </summary>
	void InitialiseFirstScenario() {
		if( scenarioLogic != null && scenarioLogic.goalieController != null ) {
			scenarioLogic.goalieController.gameObject.SetActive( true );
		}

		if( OnFirstScenarioInit != null ) {
			OnFirstScenarioInit();
		}

		SetUpCareerScenarios();

		bool bIsReset = ( StageManager.pCurrentRound > 0 ) && StageManager.CurrentMatchType == MatchData.Type.Career;

		scenarioLogic.Initialize( StageManager.Instance.GetScenarioData(), defenderOutfit, bIsReset, false );

		scenarioLogic.AcceptingSwipes = false;
		scenarioLogic.player.ShowBlobShadow( true );
	}
	
	/// <summary>
	/// Refills the current round's scenario list and clears its failed and successful lists. For
	/// SHOOT rounds only the first _NumberOfShots scenarios are used. For example, 5 listed and 3
	/// shots give a count of 3 and the first three scenarios. Other rounds use every listed
	/// scenario.
	/// </summary>
	void SetUpCareerScenarios()
	{
		if( StageManager.CurrentMatchType == MatchData.Type.Career ) {
			// Adding scenarios based on the current round
			MatchData matchData = StageManager.GetMatch( StageManager.CurrentMatchType );
			if( matchData != null && matchData._QuestData != null && matchData._QuestData._RoundData != null ) {
				List <RoundData> rounds = matchData._QuestData._RoundData;
				if( rounds.Count > StageManager.pCurrentRound ) {
					RoundData roundData = rounds[StageManager.pCurrentRound];
					roundData.pScenariosData.Clear();
					roundData.pFailedScenarios.Clear();
					roundData.pSuccessfulScenarios.Clear();

					// Adding only the scenarios sent in the round data, not all the available ones
					if( roundData._Type == Quest_Type.SHOOT ) {
						StageManager.pCurrentScenarioCount = roundData._NumberOfShots;
						for( int i = 0; i < roundData._NumberOfShots; i++ ) {
							roundData.pScenariosData.Add( roundData._Scenarios[i] );
						}
					} else {
						StageManager.pCurrentScenarioCount = roundData._Scenarios.Count;
						roundData.pScenariosData.AddRange( roundData._Scenarios );
					}
				}
			}
		}
	}
	
	/// <summary>
	/// With no data, any loaded stage is destroyed. With data, the stage is destroyed only if it
	/// differs; for example, a loaded Bronze stage is kept for a Bronze match. The camera is always
	/// turned off.
	/// </summary>
	public void DestroyStage( MatchData inData = null )
	{
		if ( (inData == null && mLoadedStage != null) || (mLoadedStage != null && inData.stage.ToString() != mLoadedStage.name) )
		{
			mIsLoadingStage = false;
			GameObject.Destroy( mLoadedStage );
			mLoadedStage = null;
			
			ResourceManager.Unload( mLoadedStagePath );
			ResourceManager.UnloadUnusedAssets();
		}
		if (mainCamera != null) mainCamera.gameObject.SetActive( false );
	}
	
	/// <summary>
	/// Career keeps its stage loaded so the next round or match can reuse it; every other type
	/// destroys it. It resets gender, outfit data and timer flags, cancels the scenario, stops
	/// coroutines and looping sounds, and removes the panel and timer handlers.
	/// </summary>
	public void DeInitialize()
	{
		mDefender_Gender = "Male";
		
		_DefenderOutfitdata = null;
		
		mQuestTimerStarted = false;
		mQuestTimerFinished = false;
		
		initialized = false;
		if ( defenderOutfit != null ) Destroy( defenderOutfit.gameObject );
		
		// Unload Stage
		if ( StageManager.CurrentMatchType != MatchData.Type.Career ) DestroyStage();

		scenarioLogic.player.ShowBlobShadow( false );
		CancelMatch();

		mStartClimaxShot = false;

		hud.mulliganPanel.HandleMulliganOnPress -= HandleMulliganPress;

		StopAllCoroutines();

		matchCrowdAudio.DeInit();
		animationAudio.DeInit();
		powerupAudio.DeInit();

		lowTimeAlarmActive = false;
		AudioController.Stop( "BlitzTimer" );

		if( OnDeinit != null ) {
			OnDeinit();
		}
		
		AudioController.Stop( "FireballIgnite" );
		AudioController.Stop( "IceballFreeze" );
		AudioController.Stop( "MagnetballCharge" );
		AudioController.Stop( "MultiballIgnite" );
		AudioController.Stop( "GoldenballIgnite" );
		scenarioLogic.goalieController.gameObject.SetActive( false );
		
		mTimer = 0f;
		
		QuestTimer.OnTimerFinished -= OnQuesTimerFinished;
		
		OutOfKicksPanel.OnClose -= OnCloseOutOfKick;
		OutOfKicksPanel.OnStartKicks -= StartKicks;

		UiRoundFail.OnStartKicks -= StartKicks;
		UiRoundFail.OnGiveUp -= OnCloseOutOfKick;
		UiRoundFail.OnRestartRound -= HandleOnContinueRound;
		PauseMenu.OnRestarting -= HandleOnContinueRound;
		
		QuestTimer.OnTimerUpdate -= OnQuestTimerUpdated;
	}
	
	/// <summary>
	/// Nothing runs until the match is initialized. Wrap-up runs first, then the timer for the
	/// current match type.
	/// </summary>
	void Update()
	{
		if ( !initialized ) return;
		
		DoScenarioWrapUp();
		DoBlitzTimer();
		DoChallengeTimer();
	}
	
	/// <summary>
	/// Runs only in Blitz while the quest timer is running. At 5 seconds or less the alarm starts
	/// once; at 0 it stops. DelayedEndMatch sets matchEndingNow before its first wait, so the
	/// matchEndingNow guard ensures expiry ends the match only once. Scaled deltaTime is used, so
	/// time does not run while the game is paused.
	/// </summary>
	void DoBlitzTimer()
	{
		if ( StageManager.CurrentMatchType != MatchData.Type.Blitz ) return;
		if ( !QuestTimer.pStartTimer ) return;
		
		// On low time alarm
		if ( StageManager.matchStateData.TimeRemaining <= 5f ) {
			if ( StageManager.matchStateData.TimeRemaining <= 0f ) {
				lowTimeAlarmActive = false;
				AudioController.Stop( "BlitzTimer" );
			}
			else if ( !lowTimeAlarmActive ) {
				AudioController.PlaySFX( "BlitzTimer", false, "SFX", 1f, 1f, 0f );
				lowTimeAlarmActive = true;
			}
		}
		
		// On blitz over
		if ( !matchEndingNow )
		{
			if ( StageManager.matchStateData.DeductBlitzTime( Time.deltaTime ) ) {
				scenarioLogic.AcceptingSwipes = false;
				StartCoroutine( DelayedEndMatch( 0f ) );
			}
		}
	}
	
	/// <summary>
	/// Same alarm rule as Blitz but played as music. The deduction is the realtime gap since the
	/// last frame, or since HandleChallengeBegin. The stamp is refreshed every frame, even once the
	/// match is ending.
	/// </summary>
	void DoChallengeTimer()
	{
		if ( StageManager.CurrentMatchType != MatchData.Type.Challenge ) return;
		
		// On low time alarm
		if ( StageManager.matchStateData.TimeRemaining <= 5f ) {
			if ( StageManager.matchStateData.TimeRemaining <= 0f ) {
				lowTimeAlarmActive = false;
				AudioController.Stop( "BlitzTimer" );
			}
			else if( !lowTimeAlarmActive ) {
				AudioController.PlayMusic( "BlitzTimer", "Music" );
				lowTimeAlarmActive = true;
			}
		}
		
		// On challenge over
		if ( !matchEndingNow )
		{
			// Updating it here - the user could pause the match when he is waiting to join
			if ( StageManager.matchStateData.DeductBlitzTime( Time.realtimeSinceStartup - lastChallengeTime ) )
			{
				StartCoroutine( DelayedEndMatch( 0f ) );
			}
		}
		
		lastChallengeTime = Time.realtimeSinceStartup;
	}
	
	void OnQuestTimerStarted()
	{
		mQuestTimerStarted = true;
	}
	
	/// <summary>
	/// A warning while the round is still open clears the finished flag, so wrap-up keeps serving
	/// scenarios.
	/// </summary>
	void OnQuestTimerUpdated( float inTimerValue, int inValue, bool inCollected, bool inWarning )
	{
		mTimer = inTimerValue;
		if ( inWarning ) if ( !QuestManager.Instance.IsRoundComplete() ) mQuestTimerFinished = false;
	}
	
	/// <summary>
	/// Acts once per finish. For a timed, unfinished quest with a countdown, it blocks swipes,
	/// hides the pause button and shows the times-up animation, which leads to OnTimesUp. In every
	/// other case it goes straight to DisplayFinalUI.
	/// </summary>
	void OnQuesTimerFinished()
	{
		if( mQuestTimerFinished == false ) {
			AudioController.Stop( "BlitzTimer" );
			if( scenarioLogic != null && scenarioLogic._Countdown != null && QuestManager.Instance.IsKickQuest() == false && QuestManager.Instance.IsQuestCompleted() == false ) {
				mQuestTimerFinished = true;
				StopCoroutine( NewScenario() );
				scenarioLogic.AcceptingSwipes = false;
				scenarioLogic._Countdown.OnTimesUpDone += OnTimesUp;
				scenarioLogic._Countdown.ShowTimesUp();
				if( mPauseBtnCollider != null ) {
					mPauseBtnCollider.gameObject.SetActive( false );
				}
			}
			else {
				DisplayFinalUI();
			}
		}
	}

	/// <summary>
	/// Removes itself so a later times-up animation cannot call it twice, and does nothing once the
	/// match is already ending.
	/// </summary>
	public void OnTimesUp() {
		if( scenarioLogic != null && scenarioLogic._Countdown != null ) {
			scenarioLogic._Countdown.OnTimesUpDone -= OnTimesUp;
		}
		if( matchEndingNow == false ) {
			DisplayFinalUI();
		}
	}
	
	/// <summary>
	/// A completed quest either advances to the next round through the FSM or ends the match.
	/// Otherwise, round-based levels show the round-fail flow and the rest show the out-of-kicks
	/// flow, both after endMatchDelay.
	/// </summary>
	public void DisplayFinalUI()
	{
		if( QuestManager.Instance.IsQuestCompleted() ) {
			mQuestTimerFinished = true;
			if( QuestManager.Instance.CanStartNextRound() ) {
				StageManager.pCurrentRound++;
				
				// End round and start a new round.
				if( _FSM != null ) {
					_FSM.ChangeState( "Single Player" );
				}
			}
			else {
				StartCoroutine( DelayedEndMatch( 0f ) );
			}
		} 
		else {
			if( QuestManager.Instance.IsRoundBasedLevel() ) {
				StartCoroutine( ShowRoundFailed( endMatchDelay ) );
			}
			else {
				StartCoroutine( ShowOutOfKick( endMatchDelay ) );
			}
		}
	}
	
	/// <summary>
	/// Give-up from either fail panel ends the match at once.
	/// </summary>
	void OnCloseOutOfKick()
	{
		mQuestTimerFinished = true;
		StartCoroutine( DelayedEndMatch( 0f ) );
	}
	
	/// <summary>
	/// Resumes play from a fail panel. It clears the ending and retake flags and sets
	/// scenarioComplete, so the next Update wrap-up decides whether to serve another scenario, then
	/// shows the countdown.
	/// </summary>
	void StartKicks()
	{
		AudioController.Stop( "FTUETheme" );
		if( scenarioLogic != null && scenarioLogic.matchCrowdAudio != null ) {
			scenarioLogic.matchCrowdAudio.Initialize( StageManager.GetMatch( StageManager.CurrentMatchType ) );
		}
		hud.Show( true );
		matchEndingNow = false;
		MulliganInProgress = false;
		scenarioComplete = true;
		scenarioLogic.ShowCountDown();
	}
	
	/// <summary>
	/// With the quest timer running, reaching the last index wraps to -1 and shuffles the
	/// scenarios, so NewScenario's +1 starts again at 0. A running timer keeps serving scenarios
	/// until it finishes. Without it, scenarios continue while the index is below the last one. For
	/// example, with 5 per match, index 3 moves on and index 4 ends the match after 2 seconds.
	/// </summary>
	void DoScenarioWrapUp()
	{
		if( scenarioComplete && !matchEndingNow && !MulliganInProgress ) {
			if( mQuestTimerStarted && StageManager.matchStateData.currentScenario == StageManager.matchStateData.ScenariosPerMatch - 1 ) {
				StageManager.matchStateData.currentScenario = -1;
				Utilities.ShuffleList<ScenarioData>( StageManager.matchStateData.GetScenarios() );
			}
			
			if( ( mQuestTimerStarted && mQuestTimerFinished == false ) || ( !mQuestTimerStarted && StageManager.matchStateData.currentScenario < StageManager.matchStateData.ScenariosPerMatch - 1 ) ) {
				// Move onto the next scenario
				CGDebug.Log( "HandleScenarioComplete - " + StageManager.matchStateData.currentScenario + "/" + StageManager.matchStateData.ScenariosPerMatch, CGDebug.Mask.None );
				StartCoroutine( NewScenario() );
			}
			else {
				// Match over.
				CGDebug.Assert( StageManager.CurrentMatchType != MatchData.Type.Blitz && StageManager.CurrentMatchType != MatchData.Type.Challenge );
				EndMatchWithDelay( 2f );
			}
			
			scenarioComplete = false;
		}
	}
	
	/// <summary>
	/// After the delay, a finished quest timer in a career non-kick quest stops any new scenario. A
	/// pending retake also blocks it and is then cleared. A climax shot falls back to ordinary
	/// scenario data when none is available.
	/// </summary>
	IEnumerator NewScenario()
	{
		yield return new WaitForSeconds( nextSequenceDelay );
		
		if ( !matchEndingNow )
		{
			bool goNextScenario = true;
			
			if ( StageManager.CurrentMatchType == MatchData.Type.Career && QuestManager.Instance.IsKickQuest() == false) {
				if ( mQuestTimerFinished ) goNextScenario = false;
			}
			
			if (!MulliganInProgress) {
				if (goNextScenario) {
					if (mReplayTutorialLevel) {
						StageManager.matchStateData.currentScenario--;
					}
					
					StageManager.matchStateData.currentScenario += 1;
					
					ScenarioData nextScenario = null;
					if( mStartClimaxShot ) {
						nextScenario = StageManager.Instance.GetClimaxShot();
						if( nextScenario == null ) {
							nextScenario = StageManager.Instance.GetScenarioData();
						}
					}
					else {
						nextScenario = StageManager.Instance.GetScenarioData();
					}
					
					scenarioLogic.Initialize( nextScenario, null, false, mStartClimaxShot );
				}
			}
			else {
				CGDebug.LogWarning("MulliganInProgress, preventing next scenario load", CGDebug.Mask.None);
				MulliganInProgress = false;
			}
		}
	}
	
	/// <summary>
	/// The scenario index is advanced and swipes are blocked even when the match is already ending;
	/// only what follows is skipped. Career repeats DisplayFinalUI's choice but hides the countdown
	/// first and uses endDelay. FREEKICK always waits 1 second, and other types wait endDelay.
	/// </summary>
	public void EndMatchWithDelay( float endDelay = 2f )
	{
		scenarioComplete = false;
		StopCoroutine( NewScenario() );
		StageManager.matchStateData.currentScenario += 1;
		scenarioLogic.AcceptingSwipes = false;
		if (matchEndingNow) {
			return;
		}
		
		CGDebug.Log( "MATCH END CALLED", CGDebug.Mask.None );
		
		lowTimeAlarmActive = false;
		AudioController.Stop( "BlitzTimer" );
		
		if ( StageManager.CurrentMatchType != MatchData.Type.Career  && StageManager.CurrentMatchType != MatchData.Type.FREEKICK )
		{
			StartCoroutine( DelayedEndMatch( endDelay ) );
		}
		else if( StageManager.CurrentMatchType == MatchData.Type.FREEKICK )
		{
			StartCoroutine( DelayedEndMatch( 1 ) );
		}
		else
		{
			if ( QuestManager.Instance.IsQuestCompleted() )
			{
				scenarioLogic._Countdown.Hide( true );
				
				if ( QuestManager.Instance.CanStartNextRound() )
				{
					StageManager.pCurrentRound++;
					
					if( _FSM != null ) {
						_FSM.ChangeState( "Single Player" );
					}
				}
				else
				{
					StartCoroutine( DelayedEndMatch( endDelay ) );
				}
			}
			else
			{
                if ( QuestManager.Instance.IsRoundBasedLevel() )
                {
                    StartCoroutine( ShowRoundFailed( endDelay ) );
                }
                else
                {
                    StartCoroutine( ShowOutOfKick( endDelay ) );
                }
			}
		}
	}
	
	/// <summary>
	/// Applies only to Career, RealTimeMultiplayer and FTUE. The goalie is moved far out of view,
	/// not deactivated, while the ball and ghost ball are hidden.
	/// </summary>
	public void DisableNPCnPlayer()
	{
		if( StageManager.CurrentMatchType == MatchData.Type.Career || StageManager.CurrentMatchType == MatchData.Type.RealTimeMultiplayer || StageManager.CurrentMatchType == MatchData.Type.FTUE )
		{
			scenarioLogic.RemoveDefendersAndTeammates();
			if( scenarioLogic.ball != null && scenarioLogic.player.ghostBall != null && scenarioLogic.goalieController != null ) {
				scenarioLogic.ball.gameObject.SetActive( false );
				scenarioLogic.player.ghostBall.gameObject.SetActive( false );
				scenarioLogic.goalieController.gameObject.transform.position = new Vector3( -5000, -5000, -5000 );
			}
		}
	}

    /// <summary>
    /// The ending flag is set before the first wait, so timers and wrap-up stop at once.
    /// OnShowRoundFailUI lets the fail UI offer restart, more kicks or give-up, which come back
    /// through the UiRoundFail handlers added in Initialize.
    /// </summary>
    private IEnumerator ShowRoundFailed(float inDelay)
    {
		matchEndingNow = true;
		yield return new WaitForSeconds(inDelay);
        scenarioLogic.matchCrowdAudio.DeInit();
        DisableNPCnPlayer();
        DisablePowerUps();
        
        scenarioLogic._Countdown.Hide(true);
        Singleton<PlayerModelAligner>.Instance.SetPositionMode(PositionMode.FailMatch);
        AudioController.PlayVO(Sounds.MatchLoseVOs, false, "VO", 1f, 1f);
        AudioController.Stop("BlitzTimer");
        
        yield return new WaitForSeconds(inDelay);
        
        if (OnShowRoundFailUI != null)
        {
            OnShowRoundFailUI();
        }
    }
	
	/// <summary>
	/// Same sequence as ShowRoundFailed plus the lose sound effect; the out-of-kicks panel replies
	/// through OnClose and OnStartKicks.
	/// </summary>
	IEnumerator ShowOutOfKick( float delay ) {
		matchEndingNow = true;
		
		yield return new WaitForSeconds( delay );
		
		if (scenarioLogic.matchCrowdAudio != null) scenarioLogic.matchCrowdAudio.DeInit();
		
		scenarioLogic._Countdown.Hide( true );

		DisableNPCnPlayer();
		DisablePowerUps();
		
		Singleton<PlayerModelAligner>.Instance.SetPositionMode(PositionMode.FailMatch);
		
		AudioController.PlayVO( Sounds.MatchLoseVOs, false, "VO", 1f, 1f );
		AudioController.Stop( "BlitzTimer" );
		AudioController.PlaySFX( "Stage_Lose",false, "SFX", 1f, 1f, 0f ); 
		
		yield return new WaitForSeconds( delay );
		
		if (OnShowOutOfKicks != null) {
			OnShowOutOfKicks();
		}
	}
	
	protected void DisablePowerUps()
	{
		PowerupManager.Instance.DisableBoosterHighlight();
		hud.mulliganPanel.DisableMulligan();
		foreach( PowerupSlot slot in hud.powerUpPanel._PowerUpSlots ) {
			slot.DisablePowerUpSlot();
		}
	}
	
	/// <summary>
	/// Sets matchEndingNow at once. After the delay a retake in progress cancels the ending by
	/// clearing the flag. Otherwise the FTUE finishes, or the result goes through the submit path
	/// for its type. Challenge, FTUE and FREEKICK report success directly, and types not listed
	/// submit nothing. The alarm is stopped in every case.
	/// </summary>
	IEnumerator DelayedEndMatch( float delay )
	{
		matchEndingNow = true;
		
		yield return new WaitForSeconds( delay );

		if (MulliganInProgress) {
			CGDebug.Log("Mulligan in progress, canceling any match-fail.", CGDebug.Mask.None);
			matchEndingNow = false;
		} else {
			CGDebug.Log("Now Ending Match -- No mulligan in progress", CGDebug.Mask.None);
			scenarioLogic.OnFinalScenarioOver();

			if( Singleton<FTUEManager>.Instance.isActive ) {
				Singleton<FTUEManager>.Instance.FinishFTUE();
			}
			else {
				StageManager.UpdateOldMatchBalls();

				scenarioLogic._Countdown.Hide( true );

				if ( StageManager.CurrentMatchType == MatchData.Type.Career ) {
					SubmitMatch( StageManager.matchStateData.matchScoreRecord, HandleMatchSubmit );
				}
				else if( StageManager.CurrentMatchType == MatchData.Type.Challenge ) {
					SharedHandleSubmit( true );
				}
				else if( StageManager.CurrentMatchType == MatchData.Type.Blitz ) {
					SubmitBlitz( StageManager.matchStateData.matchScoreRecord, HandleBlitzSubmit );
				}
				else if ( StageManager.CurrentMatchType == MatchData.Type.FTUE || StageManager.CurrentMatchType == MatchData.Type.FREEKICK ) {
					SharedHandleSubmit( true );
				}
			}
		}

		lowTimeAlarmActive = false;
		AudioController.Stop( "BlitzTimer" );
	}
	
	void HandleMulliganPress( int price )
	{
		bool result = DoMulligan( price );
		if( result ) {
			hud.mulliganPanel.AnimateMulliganOut();
		}
		CGDebug.LogWarning( "Mulligan: " + result, CGDebug.Mask.None );
	}

	/// <summary>
	/// Each kick ends any retake state. The retake panel is hidden on the last scenario and shown
	/// otherwise, and energy is charged in Career and Blitz.
	/// </summary>
	void HandleOnKick()
	{
		if( !initialized ) {
			return;
		}

		MulliganInProgress = false;
		StageManager.matchStateData.ResetMulligan();

		if( StageManager.matchStateData.currentScenario >= StageManager.matchStateData.ScenariosPerMatch - 1 ) {
			hud.mulliganPanel.AnimateMulliganOut();
		}
		else {
			hud.mulliganPanel.AnimateMulliganIn();
		}
			
		scenarioLogic.EndBulletTime();
		
		if( StageManager.CurrentMatchType == MatchData.Type.Career || StageManager.CurrentMatchType == MatchData.Type.Blitz ) {
			DeductEnergy();
		}
	}

    /// <summary>
    /// Limits energy charges to one per Initialize.
    /// </summary>
    bool mHasReducedEnergy = false;
	/// <summary>
	/// A career match after the first is charged on its first scenario only with no retakes
	/// recorded and in round 0 or a round flagged for charging. The cost is the current round's
	/// lives. Match 0 charges the flat deduction once and marks "IsLevelStarted" the first time.
	/// Blitz costs 2 on replay and 5 otherwise by default, and is charged only when the player
	/// cannot play and has no free round. For example, not replaying with both flags false costs 5
	/// energy.
	/// </summary>
	void DeductEnergy() {
		RoundBasedEnergy roundEnergyData = StageManager.Instance.GetLivesForAllRounds( StageManager.currentMatch );
		// Round based level. Reduce energy for only once for different quest types.
		if( roundEnergyData != null && roundEnergyData._ReduceLivesOnLevelComplete && StageManager.CurrentMatchType == MatchData.Type.Career ) {
			RoundData rData = QuestManager.Instance.GetRoundData();
			if( !mHasReducedEnergy 
				&& StageManager.currentMatch > 0
				&& StageManager.matchStateData.currentScenario == 0
				&& rData.GetMulliganRecordCount() == 0
				&& ( StageManager.pCurrentRound == 0 || StageManager.pReduceEnergyForRound) ) {
				mHasReducedEnergy = true;
				StageManager.pReduceEnergyForRound = false;
				int lifeCost = StageManager.Instance.GetLivesForCurrentRound( StageManager.currentMatch );
				PlayerIOManager.Energy.LostEnergy( lifeCost );
			}
			else if( StageManager.currentMatch == 0 ) {
                if(Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialSwipe_Saga") &&
                     !Singleton<TutorialManager>.Instance.IsTutorialComplete("IsLevelStarted")
                    && !mHasReducedEnergy)
                {
                    mHasReducedEnergy = true;
                    Data.Persistent.MarkTutorialComplete("IsLevelStarted");
                    PlayerIOManager.Energy.LostEnergy( roundEnergyData._LivesDeduction );
                }
				else if( !mHasReducedEnergy ) {
					mHasReducedEnergy = true;
                    PlayerIOManager.Energy.LostEnergy( roundEnergyData._LivesDeduction );
				}
			}
		} else if( StageManager.CurrentMatchType == MatchData.Type.Blitz && BlitzLogic.Instance != null && BlitzLogic.Instance._BlitzPreMatchLogic != null && !mHasReducedEnergy ) {
			int blitzCost = BlitzLogic.Instance._BlitzPreMatchLogic.pIsReplaying ? GameDataConfig.GetInt( "TournamentReplayCost", 2 ) : GameDataConfig.GetInt( "TournamentCost", 5 );
			if( BlitzLogic.Instance._BlitzPreMatchLogic.pCanPlay == false && BlitzLogic.Instance._BlitzPreMatchLogic.pFreeRound == false ) {
				PlayerIOManager.Energy.LostEnergy( blitzCost );
			}
			BlitzLogic.Instance._BlitzPreMatchLogic.pFreeRound = false;
			mHasReducedEnergy = true;

			// When a free play is used, the next play time is set to server time plus 240 minutes
			// by default and saved in invariant culture.
			DateTime timeNow = ServerTime.pCurrentTime.AddMinutes( GameDataConfig.GetInt( "TournamentReplayTime", 240 ) );
			if( BlitzLogic.Instance._BlitzPreMatchLogic.pCanPlay ) {
				UserData.AddData( "NextPlayTime", timeNow.ToString(CultureInfo.InvariantCulture) );
				UserData.Save();

				BlitzLogic.Instance._BlitzPreMatchLogic.pCanPlay = false;
			}
		}
	}

	/// <summary>
	/// For career matches after the first and outside the climax shot, it hands out free retakes
	/// until the retake tutorial is done, points the powerup manager at the ball, kick bone and
	/// goal, and starts that tutorial.
	/// </summary>
	void HandleOnMiss( ScenarioLogic sl )
	{
		if( !initialized ) {
			return;
		}

		CGDebug.Log( "MatchLogic.HandleMiss", CGDebug.Mask.None );
		
		// Need to place this here to do analytics properly
		StageManager.matchStateData.MissedKickResult( sl.gestureResult );
		
		if( StageManager.CurrentMatchType == MatchData.Type.Career && StageManager.currentMatch >= 1 && !mStartClimaxShot ) {
			if( Singleton<TutorialManager>.Instance.IsTutorialComplete( "TutorialRetake" ) == false ) {
				PowerupManager.FreePowerUps( _FreeRetakePowerUps, false );
			}
			PowerupManager.Initialize( scenarioLogic.ball.transform, scenarioLogic.player.ImpactBone, scenarioLogic.goal.bottomCenter.position );
			Singleton<TutorialManager>.Instance.StartTutorial( "TutorialRetake" );
		}
	}

	/// <summary>
	/// One-shot bonus added to the next goal's score; HandleOnGoal resets it to 0.
	/// </summary>
	public static void SetScoreBonus( int inScoreBonus )
	{
		mScoreBonus = inScoreBonus;
	}
	
	void HandleOnGoal( ScenarioLogic sl, float multiplier, Vector2 pos, int inScoreRangeIdx )
	{
		if( !initialized ) {
			return;
		}

		// Career goals mark the swipe tutorial done on the first goal and the bend tutorial on the
		// next.
		if( StageManager.CurrentMatchType == MatchData.Type.Career ) {
			if( Singleton<TutorialManager>.Instance.IsTutorialComplete( "TutorialSwipe_Saga" ) == false ) {
				Data.Persistent.MarkTutorialComplete( "TutorialSwipe_Saga" );
			}
			else if( Singleton<TutorialManager>.Instance.IsTutorialComplete( "TutorialBend" ) == false ) {
				Data.Persistent.MarkTutorialComplete( "TutorialBend" );
			}
		}

		CGDebug.Log( "MatchLogic.HandleGoal", CGDebug.Mask.None );
		
		StageManager.matchStateData.GoalKickResult( multiplier, pos, sl.gestureResult, inScoreRangeIdx, mScoreBonus );
		mScoreBonus = 0;
		if( UserData.HasKey( "RestartBasicTutorials" ) ) {
			CGAchievementManager.SetAchievement( AchievementType.ScoreGoals, 1 );
		}
	}
	
	/// <summary>
	/// Setting the index to the second-to-last lets wrap-up advance it once more to the final
	/// index. For example, with 5 per match it becomes 3 and NewScenario moves it to 4.
	/// </summary>
	public void ClimaxEffectComplete()
	{
		StageManager.matchStateData.currentScenario = StageManager.matchStateData.ScenariosPerMatch - 2;
		scenarioComplete = true;
	}
	
	void HandleOnScenarioComplete( ScenarioLogic sl, bool inClimaxShot, bool inGoal )
	{
		StartCoroutine( CheckForScenarioComplete( sl, inClimaxShot, inGoal ) );
	}
	
	/// <summary>
	/// For SHOOT rounds, kicks left is the last index minus the current one; for example, 10 per
	/// match at index 6 leaves 3. Other round types store the quest timer value.
	/// </summary>
	public void RecordData() {
		RoundData rData = QuestManager.Instance.GetRoundData();
		if( rData != null ) {
			if( rData._Type == Quest_Type.SHOOT ) {
				rData._KicksLeft = ( StageManager.matchStateData.ScenariosPerMatch - 1 ) - StageManager.matchStateData.currentScenario;
			}
			else {
				rData._TimeLeft = mTimer;
			}
		}
	}
	
	/// <summary>
	/// The short wait lets the scenario's own handlers run first. In career outside the climax, a
	/// completed round sends a progress event for the first ten matches. If another round can
	/// start, it shows the objective panel. A climax shot starts instead if a kick quest has kicks
	/// left or the timer rounds above 1 (1.6 gives 2, 1.4 gives 1). Otherwise the scenario is
	/// marked complete. Every other case except turn-based multiplayer, including a career climax
	/// shot, is marked complete directly.
	/// </summary>
	IEnumerator CheckForScenarioComplete( ScenarioLogic sl, bool inClimaxShot, bool inGoal )
	{
		yield return new WaitForSeconds( 0.1f );
		
		mReplayTutorialLevel = false;
		
		float inTime = 0.05f;
		if ( StageManager.CurrentMatchType == MatchData.Type.Career && !mStartClimaxShot ) 
		{
			if ( QuestManager.Instance.IsRoundComplete() )
			{
				if( StageManager.currentMatch < 10 ) {
					string eventName = string.Format( CGAnalyticEventsData.pInstance._LevelTaskComplete, StageManager.currentMatch + 1 );
					CGAnalyticsManager.SendFunnelEvent( CGAnalyticEventsData.pInstance._GameProgressFunnel, eventName );
				}
				
				inTime = 0.5f;
				if (QuestManager.Instance.CanStartNextRound()) {
					mQuestTimerFinished = true;
					StartCoroutine(ShowObjectiveComplete());
				} else {
					if (QuestManager.Instance.IsKickQuest() && StageManager.matchStateData.currentScenario < StageManager.matchStateData.ScenariosPerMatch - 1 || Mathf.Round( mTimer ) > 1f )
					{
						mStartClimaxShot = true;
					
						RecordData();
						StageManager.matchStateData.currentScenario += 1;
					}
					else
					{
						RecordData();
						scenarioComplete = true;
					}
				}
			}
			else
			{
				mStartClimaxShot = false;
			}
			StartCoroutine(CheckForClimaxShot(inTime, inGoal));
		}
		else if(StageManager.CurrentMatchType != MatchData.Type.TurnBasedMultiplayer)
		{
			scenarioComplete = true;
		}
	}
	
	/// <summary>
	/// Listeners learn whether a climax starts. Without a climax, only an open round asks for the
	/// next scenario, because completed rounds are handled by ShowObjectiveComplete or
	/// CheckForScenarioComplete.
	/// </summary>
	IEnumerator CheckForClimaxShot(float inTime, bool inGoal) 
	{
		yield return new WaitForSeconds(inTime);
		
		if (OnClimaxActivated != null) OnClimaxActivated(mStartClimaxShot);
		
		if (mStartClimaxShot) {
			scenarioLogic.StartClimaxShot();
		} else {
			if (!QuestManager.Instance.IsRoundComplete()) {
				scenarioComplete = true;
			}
		}
	}
	
	/// <summary>
	/// Moving to the last index makes the next wrap-up end the match, which for career goes on to
	/// the next round.
	/// </summary>
	IEnumerator ShowObjectiveComplete()
	{
		scenarioLogic.ShowObjectiveCompletePanel();
		
		yield return new WaitForSeconds(4.5f);
		
		StageManager.matchStateData.currentScenario = StageManager.matchStateData.ScenariosPerMatch - 1;
		scenarioComplete = true;
	}
	
	/// <summary>
	/// Stage info is always refreshed; new match balls are stored only on success.
	/// </summary>
	void HandleMatchSubmit(byte[] matchBalls, bool status)
	{
		StageManager.CurrentStageMatchInfo = PlayerIOManager.Database.GetStageData();
		if( status ) { StageManager.Instance.newMatchBalls = matchBalls; }
		SharedHandleSubmit(status);
	}
	
	void HandleChallengeSubmit(bool status, List<PostBlitzUserData> userData)
	{
		SharedHandleSubmit(true);
	}
	
	/// <summary>
	/// Post-blitz data is stored whatever the status.
	/// </summary>
	void HandleBlitzSubmit(bool status, List<PostBlitzUserData> userData)
	{
		StageManager.Instance.postBlitzUserData = userData;
		SharedHandleSubmit(status);
	}
	
	/// <summary>
	/// On failure only the cursor is hidden, and OnMatchEnded is not raised.
	/// </summary>
	void SharedHandleSubmit(bool status)
	{
		UiLoadingCursor.Show( false );
		
		if ( !status ) return;
		
		CGDebug.Log( "User submitted career score to server with status: " + status, CGDebug.Mask.None );
		mStartClimaxShot = false;
		
		if( OnMatchEnded != null ) {
			OnMatchEnded();
		}
	}

	/// <summary>
	/// No retake once the final scenario has been kicked; otherwise match state decides.
	/// </summary>
	public bool CanMulligan()
	{
		if( StageManager.matchStateData.currentScenario == StageManager.matchStateData.ScenariosPerMatch - 1 && scenarioLogic.Kicked ) {
			return false;
		}
		
		return StageManager.matchStateData.CanMulligan( scenarioLogic.Kicked );
	}
	
	/// <summary>
	/// Setting the flag first clears matchEndingNow, and StopAllCoroutines stops pending ending or
	/// next-scenario coroutines. On success the match state records the retake and the same
	/// scenario is started again. Using every booster type unlocks the all-boosters achievement. A
	/// declined purchase clears the flag again.
	/// </summary>
	public void ActivateRetake( bool result )
	{
		MulliganInProgress = true;

		if( result ) {
			QuestManager.Instance.QuestEventRetry();

			StopAllCoroutines();
			
			StageManager.matchStateData.DoMulligan( scenarioLogic.Kicked, scenarioLogic.GoalMissHappened );

			scenarioLogic.HandleOnRetake( scenarioLogic.pGoalHappened );
			scenarioLogic._LifeCountPanel.HandleOnRetake();

			scenarioLogic.Initialize( StageManager.Instance.GetScenarioData(), defenderOutfit );
			matchCrowdAudio.DoRewind();
			
			CGAchievementManager.SetAchievement( AchievementType.FirstTimeBoosterUse, 1 );
			CGAchievementManager.pInstance.SetAcquiredBooster( PowerupType.Retake );
			if( CGAchievementManager.pInstance._UsedBoosters.Count == BoosterManager.GetRulesList().Count ) {
				CGAchievementManager.SetAchievement( AchievementType.UseAllBoosters, 1 );
			}
		}
		else {
			MulliganInProgress = false;
			CGDebug.Log( "User didn't purchase mulligan", CGDebug.Mask.None );
		}
		
		if( result ) {
			hud.mulliganPanel.AnimateMulliganOut();
		}
	}
	
	bool DoMulligan( int price ) {
		return false;
	}
	
	public void CancelMatch()
	{
		MulliganInProgress = false;
		scenarioLogic.Cancel();
		
		lowTimeAlarmActive = false;
		AudioController.Stop("BlitzTimer");
	}

	/// <summary>
	/// Goal and score totals go to the quests before the offline result calculation, which calls
	/// back with match balls and status.
	/// </summary>
	void SubmitMatch( MatchScoreRecord matchScoreRecord, System.Action<byte[], bool> statusCallback )
	{
		CGDebug.Log( "Sumbmitting data for stage: " + matchScoreRecord.stage, CGDebug.Mask.None );
		QuestManager.Instance.QuestEventTotalGoals( StageManager.matchStateData.goals );
		QuestManager.Instance.QuestEventTotalScore( matchScoreRecord.Score );

		OfflineServerCalculations.MatchFinish( statusCallback, matchScoreRecord );
	}
	
	public static void SubmitBlitz( MatchScoreRecord matchScoreRecord, System.Action<bool, List<PostBlitzUserData>> statusCallback )
	{
		PlayerIOManager.BlitzServer.MatchFinish( statusCallback, matchScoreRecord );
	}
	
	public void MoveToNextScenario() {
		scenarioComplete = true;
	}
	
	/// <summary>
	/// Excludes the mannequin's own shirt and the event shirt. It then takes the first ID
	/// containing each article name and removes it from the list, so later searches only look at
	/// the remaining IDs. Hair is matched on the lowercase "hair".
	/// </summary>
	OutfitData GetRandomOutfitFromDefaultSet()
	{
		List<string> surplusIDs = new List<string>()
		{
			Singleton<Mannequin>.Instance.shirt.ID, "Event_Shirt_01"
		};
		
		string gender = AvatarManager.GetCurrentGender();
		
		List<string> outfitIDs = CatalogueManager.GetRandomAvatarSet( gender == "Male" ? true : false, surplusIDs.ToArray() );
		
		OutfitData data = new OutfitData();
		string shirtID = outfitIDs.Find(( id ) => { return id.Contains( "Shirt" ); });
		data.shirt = CatalogueManager.GetArticleByID( shirtID ) as Shirt;
		outfitIDs.Remove( shirtID );
		
		string hsoesID = outfitIDs.Find(( id ) => { return id.Contains( "Shoes" ); });
		data.shoes = CatalogueManager.GetArticleByID( hsoesID ) as Shoes;
		outfitIDs.Remove( hsoesID );
		
		string shortsID = outfitIDs.Find(( id ) => { return id.Contains( "Shorts" ); });
		data.shorts = CatalogueManager.GetArticleByID( shortsID ) as Shorts;
		outfitIDs.Remove( shortsID );
		
		string socksID = outfitIDs.Find(( id ) => { return id.Contains( "Socks" ); });
		data.socks = CatalogueManager.GetArticleByID( socksID ) as Socks;
		outfitIDs.Remove( socksID );
		
		string hairID = outfitIDs.Find(( id ) => { return id.Contains( "hair" ); });
		data.hair = CatalogueManager.GetArticleByID( hairID ) as Hair;
		
		data._Gender = gender;
		
		return data;
	}
}
