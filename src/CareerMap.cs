/*
 * Shows a scrolling 3D career map and the player's progress on it. Map asset bundles load one at a
 * time, each load started from the previous one's completion callback, and the stage pieces are
 * laid end to end along z. The map camera then follows drags, coasts with decaying inertia after
 * release, and tweens to center on the current level. Once every bundle is in, OnAllMapsLoaded
 * refreshes slot UI, runs a staggered tile animation and, when pMovePlayer is set, animates a ball
 * from the just-completed slot to the next and checks for a bag reward. State is shared with other
 * code through the static MapSlots list, which this class reads and clears but never fills, and
 * through StageManager's match info.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelneRa;
using SelneRa.Facebook;
using SelneRa.SoccerHeroes.UI;
using SelneRa.SoccerHeroes.UI.Bag;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;




public class CareerMap : MonoBehaviour
{
  /// <summary>
  /// Prefix for per-level leaderboard names; PostEventsScore appends the level index, so level 3
  /// posts to this prefix plus "3".
  /// </summary>
  public const string LevelLBName = "heroes_special_mission_lb_";
  public const string GlobalLBName = "heroes_special_mission_lb_overall";
  public const string EnteredInEvent = "EneterInEvent";
  public const string SetLocalNotifications = "EventsLocalNotifSet";
  public const string SagaRoundIndex = "SagaRoundIndex";
  /// <summary>
  /// UserData key holding collected gift ids as one dash-separated string, read by IsGiftCollected.
  /// </summary>
  public const string GiftRewardKey = "GiftRewardKey";

  /// <summary>
  /// Parent of the instantiated stages; Align lays them out in child order, which is also the load
  /// order.
  /// </summary>
  public Transform _Content;

  /// <summary>
  /// Delay in seconds before StartMoving is invoked by name from CheckForBagReward.
  /// </summary>
  public float _MoveStartTime;

  public string[] _MapAssetBundles;

  public GameObject _BallMoveAnimPrefab;

  public Anim3D _CameraAnim;

  public Camera _MapCamera;

  public Material _InactiveMaterial;

  public Material _ActiveMaterial;

  public Material _StarInactiveMaterial;

  private List<CareerStage> mCareerStages = new List<CareerStage>();

  /// <summary>
  /// Pointer x in screen pixels at the last processed frame of a drag.
  /// </summary>
  private float mLastPosition;

  /// <summary>
  /// Horizontal pointer delta in pixels; after release it is kept and decayed to act as scroll
  /// inertia.
  /// </summary>
  private float mDeltaPosition;

  // The Center Position of Map
  private Vector3 mPosition = Vector3.zero;

  /// <summary>
  /// Converts pixels times deltaTime into world z units, and also serves as the per-frame lerp
  /// factor while coasting.
  /// </summary>
  public float _ScrollSpeedFactor = 0.05f;

  public float _LerpDecayRate = 6.5f;

  public bool _AllowLeftScroll = true;

  public bool _AllowRightScroll = true;

  /// <summary>
  /// The lerp limits are narrower than the drag limits, so a drag may overshoot to -93 and the
  /// post-release lerp pulls the camera back to -70.
  /// </summary>
  public float _MinCamPositionOnLerp = -70.0f;

  public float _MaxCamPositionOnLerp = 450.0f;

  public float _MinCamPositionOnDrag = -93.0f;

  public float _MaxCamPositionOnDrag = 475.0f;

  public float _PrelevelPopUpDelay = 1.0f;

  public float _MoveTimer = 1.0f;

  /// <summary>
  /// Static, so it outlives any one map; HandleOnBackClicked destroys its slots and clears it.
  /// </summary>
  public static List<MapSlot> MapSlots = new List<MapSlot>();

  /// <summary>
  /// When true at load time, OnAllMapsLoaded skips centering and runs the ball-move and bag-reward
  /// sequence instead.
  /// </summary>
  public static bool pMovePlayer = false;

  private static CareerMap mInstance = null;

  private BallMoveAnimator mBallMoveAnim;

  private CareerMapAudioManager mAudioManager;

  private float mPrelevelPopUpDelay;

  public static bool pResetEvents = false;

  /// <summary>
  /// Index into mCareerStages, whose order is the order of _MapAssetBundles; SnowCliff and OverSea
  /// are remapped to 3 and 4, all other stages use their enum value.
  /// </summary>
  private int pStageIndex
  {
    get
    {
      if ( StageManager.currentStage == Stage.SnowCliff )
        return 3;

      if ( StageManager.currentStage == Stage.OverSea )
        return 4;

      return ( int )StageManager.currentStage;
    }
  }

  public static CareerMap pInstance
  {
    get { return mInstance; }
  }

  public CareerMapAudioManager pAudioManager
  {
    get { return mAudioManager; }
  }

  /// <summary>
  /// Recreates the animator from the prefab if it was destroyed; Awake already creates one up
  /// front.
  /// </summary>
  private BallMoveAnimator pBallMoveAnim
  {
    get
    {
      if ( mBallMoveAnim == null )
        mBallMoveAnim = Instantiate( _BallMoveAnimPrefab ).GetComponent<BallMoveAnimator>();
      return mBallMoveAnim;
    }
  }

  private Transform mMapCamera;

  private Vector3 mStartPosition = Vector3.zero;
  private Vector3 mEndPosition = Vector3.zero;

  private bool mPlayCamInAnim;

  private bool mLoaded;

  private bool mCanDoSmoothLerp;

  private bool mTouching;

  private int mLoadCount;

  private bool mDoneWithInAnimations;

  private float mMoveTime;

  private bool mStartMoving;

  /// <summary>
  /// Number of score posts still awaiting a reply; -1 until PostEventsScore first runs.
  /// </summary>
  private int mScoreCallCount = -1;

  /// <summary>
  /// Deactivates itself at the end, so the map stays hidden until Init activates it.
  /// </summary>
  private void Awake()
  {
    mInstance = this;

    mAudioManager = GetComponent<CareerMapAudioManager>();

    // Facebook handlers are hooked only when not yet logged in; both of this class's handlers
    // unsubscribe themselves after first use.
    if ( !FacebookManager.pIsLoggedIn && FacebookManager.Instance != null )
    {
      FacebookManager.Instance.OnGetUserData += OnGetFBUserData;
      FacebookManager.Instance.OnGetUserData += LeaderboardManager.OnFBUserInfoLoaded;
      FacebookManager.Instance.OnLogin += OnFBLogin;
    }
    
    // mPosition starts at the camera's local position so later z edits keep its x and y.
    mMapCamera = GetComponentInChildren<Camera>().transform;
    mPosition = mMapCamera.localPosition;

    mBallMoveAnim = Instantiate( _BallMoveAnimPrefab ).GetComponent<BallMoveAnimator>();
    gameObject.SetActive( false );
  }

  private void OnEnable()
  {
    // Delay leaves a second for leaderboard data before friend avatars are placed on slots.
    Invoke( "ShowFriendLeadersUIWhenReady", 1f );

    RegisterEvents();
  }

  private void OnDisable()
  {
    // Scroll flags are reset so a marker left visible does not block scrolling the next time the
    // map opens.
    _AllowLeftScroll = true;
    _AllowRightScroll = true;
    UnregisterEvents();
  }

  private void OnFBLogin( bool obj )
  {
    FacebookManager.Instance.OnLogin -= OnFBLogin;
    if ( obj )
    {
      // Scores are pushed only when login succeeded.
      StageManager.OnFacebookLogin();
      PostEventsScore();
    }
  }

  private void OnGetFBUserData( User user )
  {
    if ( user != null )
    {
      FacebookManager.Instance.OnGetUserData -= OnGetFBUserData;
    }
  }

  /// <summary>
  /// Runs once per bundle; each completion instantiates the stage, aligns it, and either starts the
  /// next bundle or finishes the whole load.
  /// </summary>
  private void OnMapLoaded( ResourceEvent inEvent , string inURL , object inObject , object inUserData )
  {
    if ( inEvent == ResourceEvent.COMPLETE )
    {
      // The URL must contain a '/'; its second segment names the new instance.
      var cs = Utilities.Instantiate<CareerStage>( inObject , inURL.Split( '/' )[ 1 ] , _Content );
      if ( mLoadCount > 0 )
        cs.gameObject.transform.position = new Vector3( 1000 , 1000 , 1000 );

      mCareerStages.Add( cs );
      mAudioManager.AddMusic( cs._Music , ( int )cs._Stage );
      mLoadCount++;
      Align();
      // With a single bundle the first load is also the last, so that stage gets the end marker
      // and no start marker.
      if ( mLoadCount == _MapAssetBundles.Length )
      {
        UiLoadingCursor.Show( false );
        cs._StartMarker.gameObject.SetActive( false );
        cs._EndMarker.gameObject.SetActive( true );
        mLoaded = true;
        GuiSingleton<UiCommonBackground>.Instance.Hide( true );
        mMapCamera.gameObject.SetActive( true );
        OnAllMapsLoaded();
        mAudioManager.FadeBGMusic( mCareerStages , mMapCamera );
      }
      else
      {
        // Only the first stage shows the start marker and only the last shows the end marker;
        // middle stages show neither.
        if ( mLoadCount == 1 )
        {
          cs._StartMarker.gameObject.SetActive( true );
          cs._EndMarker.gameObject.SetActive( false );
        }
        else
        {
          cs._StartMarker.gameObject.SetActive( false );
          cs._EndMarker.gameObject.SetActive( false );
        }
        // Loading is sequential: the next bundle is requested only after this one completes, so
        // stages arrive in array order.
        if ( mLoadCount < _MapAssetBundles.Length )
          LoadStage( _MapAssetBundles[ mLoadCount ] );
      }
    }
    else if ( inEvent == ResourceEvent.ERROR )
    {
      // On error the chain stops, leaving mLoaded false and the map camera hidden.
      UiLoadingCursor.Show( false );
    }
  }

  private void OnMovementComplete()
  {
    MapClickableItem.pAllowClick = true;
    pMovePlayer = false;
    // CurrentStageMatchInfo.Length is the count of completed matches, so it indexes the next level
    // to play; with 4 completed, slot 4 becomes current.
    MapSlots[ StageManager.CurrentStageMatchInfo.Length ].SetCurrentLevelStanding( true );

    GuiSingleton<UiTopBar>.Instance._InputBlocker.enabled = false;

    AudioController.Stop( "New_Stage_Unlocking_Ball_Moving_Loop" );
    AudioController.PlaySFX( "New_Stage_Unlocking_Ball_Lands_On_Stage" );

    // Update counts this delay down and then opens the pre-level popup by clicking that slot.
    if ( CareerMapPanel.pShowPreLevelUI )
      mPrelevelPopUpDelay = _PrelevelPopUpDelay;

    var unlockedStageIndex = StageManager.currentMatch;
    if ( MapSlots.Count > StageManager.currentMatch + 1 )
      unlockedStageIndex = StageManager.currentMatch + 1;
  }

  private void HandleOnBagClosed( string inBag )
  {
    pBallMoveAnim.gameObject.SetActive( true );
    GuiSingleton<UiTopBar>.Instance._InputBlocker.enabled = true;

    UiRewardsBagScreen.OnOpenBagPanelClosed -= HandleOnBagClosed;
  }

  private static void OnShopClosed()
  {
    mInstance.gameObject.SetActive( true );
    GuiSingleton<UICareerHud>.Instance.Show( true );
    GuiSingleton<UiCommonBackground>.Instance.Hide( true );
    UiShop.OnClose -= OnShopClosed;
  }

  private void OnGiftClosed( int count )
  {
    gameObject.SetActive( true );
    GuiSingleton<UICareerHud>.Instance.Show( true );
    GuiSingleton<UiCommonBackground>.Instance.Hide( true );
  }

  /// <summary>
  /// Relies on each slot's pIndex matching its position in MapSlots; only the top friend for each
  /// level gets an avatar.
  /// </summary>
  private void ShowFriendLeadersUIWhenReady()
  {
    foreach ( var slot in MapSlots )
    {
      var friends = LeaderboardManager.GetLeadersForLevel( slot.pIndex );
      if ( friends != null && friends.Count > 0 )
        UIFriendAvatar.SetSlot( MapSlots[ slot.pIndex ] , friends[ 0 ] );
    }
  }

  private void Update()
  {
    // All map timers and the automatic camera move pause while an exclusive UI is open.
    if ( CGUI.pCurrentExclusiveUI == null )
    {
      if ( mStartMoving )
      {
        mMoveTime += Time.deltaTime;
        if ( mMoveTime <= _MoveTimer )
        {
          // Only z is taken from the lerp, so with _MoveTimer 1 the camera is halfway between the
          // two slots after 0.5 s while x and y stay fixed.
          mPosition.z = Vector3.Lerp( mStartPosition , mEndPosition , mMoveTime / _MoveTimer ).z;
          CheckCameraPositionRangeOnLerp();
          mMapCamera.localPosition = mPosition;
        }
        else
        {
          mStartMoving = false;
        }
      }

      // Counts down the delay set by OnMovementComplete; CheckForBagReward zeroes it when a bag is
      // won, cancelling the popup.
      if ( mPrelevelPopUpDelay > 0 )
      {
        mPrelevelPopUpDelay -= Time.deltaTime;
        if ( mPrelevelPopUpDelay <= 0 )
        {
          if ( MapSlots.Count > StageManager.CurrentStageMatchInfo.Length )
          {
            MapSlots[ StageManager.CurrentStageMatchInfo.Length ].ProcessClick();
          }
          else
          {
            CGDebug.LogError( "CareerMap: MapSlots.Count " + MapSlots.Count + " < StageManager.CurrentStageMatchInfo.Length " + StageManager.CurrentStageMatchInfo.Length );
          }
        }
      }
    }
  }

  private void RegisterEvents()
  {
    UserInput.OnDragEvent += HandleOnDragEvent;
    UserInput.OnReleaseEvent += HandleOnReleaseEvent;
    UserInput.OnPressEvent += HandleOnPressEvent;
  }

  private void UnregisterEvents()
  {
    UserInput.OnDragEvent -= HandleOnDragEvent;
    UserInput.OnPressEvent -= HandleOnPressEvent;
    UserInput.OnReleaseEvent -= HandleOnReleaseEvent;
  }

  private void HandleOnPressEvent()
  {
    mLastPosition = Input.mousePosition.x;
    mTouching = true;
    mCanDoSmoothLerp = false;
  }

  /// <summary>
  /// Drag deltas are ignored here; LateUpdate reads the mouse position directly while mTouching is
  /// set.
  /// </summary>
  private void HandleOnDragEvent( Vector2 delta )
  {
  }

  /// <summary>
  /// mDeltaPosition keeps the last frame's delta and becomes the starting speed for the coasting
  /// branch of LateUpdate.
  /// </summary>
  private void HandleOnReleaseEvent()
  {
    mTouching = false;
    mCanDoSmoothLerp = true;
  }

  /// <summary>
  /// Dragging moves the camera opposite to the pointer: a 20 px move right at speed 0.05 and dt
  /// 0.02 lowers z by 0.02, clamped to the drag limits. After release the target keeps moving by
  /// the decaying delta while the camera eases toward it.
  /// </summary>
  private void LateUpdate()
  {
    if ( mTouching )
    {
      // Computed every touching frame so the release frame leaves a current value for inertia.
      mDeltaPosition = Input.mousePosition.x - mLastPosition;
      if ( Input.GetMouseButton( 0 ) )
      {
        if ( mLastPosition != Input.mousePosition.x )
        {
          // Background music is faded by camera position whenever the map actually moves.
          mAudioManager.FadeBGMusic( mCareerStages , mMapCamera );
          mPosition.z -= mDeltaPosition * _ScrollSpeedFactor * Time.deltaTime;
          CheckCameraPositionRangeOnDrag();
          mMapCamera.localPosition = mPosition;
          mLastPosition = Input.mousePosition.x;
        }
      }
    }
    else if ( mCanDoSmoothLerp )
    {
      // increment the anchor point,
      // so when lerping is completed we don't go back to the initial delta position
      mPosition.z -= mDeltaPosition * _ScrollSpeedFactor * Time.deltaTime;
      CheckCameraPositionRangeOnLerp();

      // use this method cause Lerp clamps to 1
      mMapCamera.localPosition = Vector3.LerpUnclamped( mMapCamera.localPosition , mPosition , _ScrollSpeedFactor * Time.deltaTime );

      // decrements deltaPosition until it reaches 0
      var delta = Mathf.Abs( mDeltaPosition ) * _LerpDecayRate * Time.deltaTime;
      // Distance is measured before the camera catches up next frame; coasting ends once it is
      // under 1.5 units.
      var dist = ( mMapCamera.localPosition - mPosition ).sqrMagnitude;
      // Shrinks the magnitude by |delta| * rate * dt, about 13% per frame at rate 6.5 and dt 0.02,
      // whichever sign it has.
      if ( mDeltaPosition < 0 )
        mDeltaPosition += delta;
      else
        mDeltaPosition -= delta;

      if ( dist < Mathf.Pow( 1.5f , 2 ) )
        mCanDoSmoothLerp = false;
    }
  }

  /// <summary>
  /// Tears down all loaded stages and slots and unloads their bundles, so the next Init starts the
  /// load chain from the first bundle.
  /// </summary>
  private void HandleOnBackClicked()
  {
    mLoaded = false;
    mLoadCount = 0;

    if ( mCareerStages != null && mCareerStages.Count > 0 )
    {
      mCareerStages.ForEach( p => p.ClearGiftBoxes() );
      while ( _Content.childCount > 0 )
      {
        var go = _Content.GetChild( 0 ).gameObject;
        // Unity's Destroy is deferred to the end of the frame, so detaching first is what makes
        // childCount drop and lets the loop end.
        go.transform.parent = null;
        Destroy( go );
      }
    }

    for ( var i = 0 ; i < MapSlots.Count ; i++ )
      Destroy( MapSlots[ i ].gameObject );
    MapSlots.Clear();

    mCareerStages.Clear();

    for ( var i = 0 ; i < _MapAssetBundles.Length ; i++ )
    {
      if ( ResourceManager.IsAssetLoaded( _MapAssetBundles[ i ] ) )
        ResourceManager.Unload( _MapAssetBundles[ i ] );
    }

    ResourceManager.UnloadUnusedAssets();
  }

  /// <summary>
  /// Must be called to show the map; on first use it starts the bundle chain, otherwise it reuses
  /// the loaded stages and only refreshes them.
  /// </summary>
  public void Init()
  {
    gameObject.SetActive( true );

    GiftsPanel.OnClosingGiftPanel += OnGiftClosed;

    if ( GuiSingleton<UICareerHud>.Instance != null )
      GuiSingleton<UICareerHud>.Instance.OnBackClicked += HandleOnBackClicked;

    // The camera intro animation is flagged only when arriving from the main menu; OnCentered
    // plays it after the first centering tween.
    if ( DalvarenFSM.pInstance.pPreviousState != null && DalvarenFSM.pInstance.pPreviousState.name == "MainMenu" )
    {
      mPlayCamInAnim = true;
    }

    if ( !mLoaded )
    {
      LoadStage( _MapAssetBundles[ 0 ] );
    }
    else
    {
      // Slot re-initialization is skipped when pStageIndex falls outside the loaded stages.
      if ( pStageIndex >= 0 && mCareerStages.Count > pStageIndex )
      {
        mCareerStages[ pStageIndex ].ReInitMatchSlots();
      }
      OnAllMapsLoaded();

      GuiManager.HideTransitionPanel();
    }
  }

  public void OnBackClickWithNoDelay()
  {
    if ( _CameraAnim != null && !_CameraAnim.IsPlaying( "Out" ) )
      _CameraAnim.Play( "Out" );
  }

  /// <summary>
  /// Clears mDoneWithInAnimations so the next PlayWaveOnTiles replays the randomized intro before
  /// waving.
  /// </summary>
  public void DeInit()
  {
    GiftsPanel.OnClosingGiftPanel -= OnGiftClosed;

    mAudioManager.StopAllCareerMapSFX();
    CareerMapAudioManager._FadeBGStarted = false;

    if ( GuiSingleton<UICareerHud>.Instance != null )
      GuiSingleton<UICareerHud>.Instance.OnBackClicked -= HandleOnBackClicked;

    mDoneWithInAnimations = false;

  }

  /// <summary>
  /// Needs currentMatch + 1 to be a valid slot index; the camera follows the two slots' parent
  /// positions while the ball animator moves between the slots and calls OnMovementComplete on
  /// arrival.
  /// </summary>
  private void StartMoving()
  {
    mStartMoving = true;
    mMoveTime = 0f;
    mStartPosition = MapSlots[ StageManager.currentMatch ].transform.parent.position;
    mEndPosition = MapSlots[ StageManager.currentMatch + 1 ].transform.parent.position;

    pBallMoveAnim.StartMoving( MapSlots[ StageManager.currentMatch ].transform ,
      MapSlots[ StageManager.currentMatch + 1 ].transform , OnMovementComplete );
  }

  /// <summary>
  /// Hides the map camera and shows the common background until OnMapLoaded finishes the last
  /// bundle.
  /// </summary>
  private void LoadStage( string bundleName )
  {

    if ( !GuiManager.Instance._TransitionPanel.isShown )
      UiLoadingCursor.Show( true );

    mMapCamera.gameObject.SetActive( false );
    GuiSingleton<UiCommonBackground>.Instance.Show( true );

    ResourceManager.Load( bundleName , OnMapLoaded , ResourceManager.ResourceType.Object , null , true );

  }

  /// <summary>
  /// Marker visibility toggles the per-side scroll permission flags; a visible marker blocks that
  /// side.
  /// </summary>
  private void OnMarkerInvisible( bool isLeft )
  {
    if ( isLeft )
      _AllowLeftScroll = true;
    else
      _AllowRightScroll = true;
  }

  private void OnMarkerVisible( bool isLeft )
  {
    if ( isLeft )
      _AllowLeftScroll = false;
    else
      _AllowRightScroll = false;
  }

  /// <summary>
  /// Each stage is placed from its already-placed predecessor, so offsets accumulate: previous z 0
  /// with ground extents 50 and 40 puts the next stage at z 90, edges touching.
  /// </summary>
  private void Align()
  {
    // overlap each map with its adjacent (no area is lost or gained)
    for ( var i = 1 ; i < _Content.childCount ; i++ )
    {
      var prevStage = _Content.GetChild( i - 1 );
      var prevPos = prevStage.localPosition;
      var prevMeshRenderer = prevStage.GetComponent<CareerStage>()._GroundMeshRenderer;
      var nextStage = _Content.GetChild( i );
      var currMeshRenderer = nextStage.GetComponent<CareerStage>()._GroundMeshRenderer;
      prevPos.z += prevMeshRenderer.bounds.extents.z + currMeshRenderer.bounds.extents.z;
      nextStage.localPosition = prevPos;
    }
  }

  /// <summary>
  /// Clamps to 1..Count-1, so index 0 focuses slot 1 and index 12 with 10 slots focuses slot 9,
  /// then tweens the camera there over 0.5 s within the lerp limits.
  /// </summary>
  private void CenterOnMap( int levelIndex )
  {
    if ( levelIndex <= 0 )
      levelIndex = 1; // first tile doesn't matter, so focus on level 1
    else if ( levelIndex >= MapSlots.Count )
      levelIndex = MapSlots.Count - 1; // last tile doesn't matter, so focus on last

    mPosition.z = MapSlots[ levelIndex ].transform.parent.position.z;
    CheckCameraPositionRangeOnLerp();

    var tp = TweenPosition.Begin( mMapCamera.gameObject , 0.5f , mPosition , false );
    tp.AddOnFinished( OnCentered );
  }

  private void OnCentered()
  {
    if ( mPlayCamInAnim && _CameraAnim != null )
    {
      mPlayCamInAnim = false;
      _CameraAnim.Play( "In" );
    }

  }

  private void CheckCameraPositionRangeOnLerp()
  {
    if ( mPosition.z < _MinCamPositionOnLerp )
      mPosition.z = _MinCamPositionOnLerp;
    else if ( mPosition.z > _MaxCamPositionOnLerp )
      mPosition.z = _MaxCamPositionOnLerp;
  }

  private void CheckCameraPositionRangeOnDrag()
  {
    if ( mPosition.z < _MinCamPositionOnDrag )
      mPosition.z = _MinCamPositionOnDrag;
    else if ( mPosition.z > _MaxCamPositionOnDrag )
      mPosition.z = _MaxCamPositionOnDrag;
  }

  /// <summary>
  /// Returns early if no slots exist; otherwise refreshes every slot, picks the level to stand on,
  /// centers the camera and starts the follow-up coroutines.
  /// </summary>
  private void OnAllMapsLoaded()
  {
    if ( MapSlots == null || MapSlots.Count == 0 ) return;

    MapClickableItem.pAllowClick = true;
    var lastUnlockedStage = 0;

    for ( var i = 0 ; i < MapSlots.Count ; i++ )
    {
      var mapSlot = MapSlots[ i ];
      if ( mapSlot != null )
      {
        mapSlot.UpdateUI();
        if ( !mapSlot.pLocked )
          lastUnlockedStage++;
      }
      // Caps the count one below the total so it stays a valid last index: with 10 matches all
      // unlocked, 10 becomes 9.
      if ( lastUnlockedStage == QuestManager.Instance.GetTotalQuestMatches() )
        lastUnlockedStage--;
    }

    // The derived level is used only when no match is set and no ball move is pending.
    if ( StageManager.currentMatch == 0 && !pMovePlayer )
      StageManager.currentMatch = lastUnlockedStage;

    if ( !pMovePlayer )
    {
      // Completed count is capped at total - 1, so a fully finished saga stands on the last slot
      // instead of past the end.
      var currentLevelStanding = ( StageManager.CurrentStageMatchInfo.Length >= QuestManager.Instance.GetTotalQuestMatches() ) ? ( QuestManager.Instance.GetTotalQuestMatches() - 1 ) : StageManager.CurrentStageMatchInfo.Length;
      MapSlots[ currentLevelStanding ].SetCurrentLevelStanding( true );
    }

    // special case: arriving at the map from the main menu or deep link
    if ( !pMovePlayer )
    {
      CenterOnMap( StageManager.CurrentStageMatchInfo.Length );
    }

    LightMapUtilities.RestoreAll( gameObject );
    // Also cancels any earlier bag-reward or tutorial coroutine, since all coroutines of this
    // component are stopped before restarting.
    StopAllCoroutines();
    StartCoroutine( PlayWaveOnTiles() );
    ResourceManager.UnloadUnusedAssets();

    if ( pMovePlayer )
    {
      StartCoroutine( CheckForBagReward() );
    }
    if ( !Singleton<TutorialManager>.Instance.IsTutorialComplete( "TutorialHighlightSagaFirstLevel" ) )
      StartCoroutine( StartSagaFirstLevelTutorial() );
  }

  /// <summary>
  /// Blocks clicks and shows the loading cursor around the tutorial start; the finish handler
  /// restores clicking.
  /// </summary>
  private IEnumerator StartSagaFirstLevelTutorial()
  {
    UiLoadingCursor.Show( true );
    yield return new WaitForSeconds( 0.8f );
    MapClickableItem.pAllowClick = false;

    Singleton<TutorialManager>.Instance.StartTutorial( "TutorialHighlightSagaFirstLevel" );
    Singleton<TutorialManager>.Instance.OnTutorialFinsihed += HandleOnTutorialFinish;
    yield return new WaitForSeconds( 0.2f );
    UiLoadingCursor.Show( false );
  }

  private void HandleOnTutorialFinish( Tutorial inTutorial )
  {
    if ( inTutorial.name == "TutorialHighlightSagaFirstLevel" )
    {
      Singleton<TutorialManager>.Instance.OnTutorialFinsihed -= HandleOnTutorialFinish;
      // Completing the tutorial presses the first slot with the current match.
      MapSlots[ 0 ].OnMatchSlotPressed( StageManager.currentMatch );
      MapClickableItem.pAllowClick = true;
    }
  }

  /// <summary>
  /// Requires at least one completed match, as it works on the slot at Length - 1, the level just
  /// finished. It centers there, places the avatar, schedules the ball move, lights its stars, then
  /// waits until the ball is halfway through "BallJump" before checking the current stage for a
  /// bag.
  /// </summary>
  private IEnumerator CheckForBagReward()
  {
    MapClickableItem.pAllowClick = false;
    UiLoadingCursor.Show( true );
    MapSlots[ StageManager.CurrentStageMatchInfo.Length - 1 ].SetStarsStatus( false );
    yield return new WaitForSeconds( 1.5f );
    UiLoadingCursor.Show( false );

    if ( pMovePlayer && StageManager.CurrentStageMatchInfo.Length < QuestManager.Instance.GetTotalQuestMatches() )
    {
      mCanDoSmoothLerp = mTouching = false;
      CenterOnMap( StageManager.CurrentStageMatchInfo.Length - 1 );
      UIPlayerAvatar.SetSlot( MapSlots[ StageManager.CurrentStageMatchInfo.Length - 1 ] , false );
      Invoke( "StartMoving" , _MoveStartTime );

      yield return new WaitForSeconds( 0.8f );
      MapSlots[ StageManager.CurrentStageMatchInfo.Length - 1 ]._Animator.Play( "StarOn" , 0 , 0 );
      MapSlots[ StageManager.CurrentStageMatchInfo.Length - 1 ].LevelCompleted();
    }

    yield return new WaitUntil( () =>
    {
      return pBallMoveAnim._Animator.GetCurrentAnimatorStateInfo( 0 ).IsName( "BallJump" ) &&
      pBallMoveAnim._Animator.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 0.5f;
    } );
    if ( mCareerStages.Count > 0 && pStageIndex < mCareerStages.Count && mCareerStages[ pStageIndex ] != null )
    {
      mCareerStages[ pStageIndex ].SetCurrentStandingLevelForBag();
      var bagAcquired = mCareerStages[ pStageIndex ].CheckForBagReward();
      // A won bag hides the ball and unblocks input until the bag screen closes; HandleOnBagClosed
      // then shows the ball again and re-blocks input.
      if ( bagAcquired )
      {
        pBallMoveAnim.gameObject.SetActive( false );
        GuiSingleton<UiTopBar>.Instance._InputBlocker.enabled = false;

        AudioController.Stop( "New_Stage_Unlocking_Ball_Moving_Loop" );
        mPrelevelPopUpDelay = 0f;

        yield return new WaitForSeconds( 0.5f );

        UiRewardsBagScreen.OnOpenBagPanelClosed += HandleOnBagClosed;
      }
    }

  }

  /// <summary>
  /// First freezes every non-current tile at its first animation frame, then restarts them one per
  /// physics step in random order with no repeats. After that, once a second in slot order, it
  /// plays "Wave" on each tile whose intro animation has finished.
  /// </summary>
  private IEnumerator PlayWaveOnTiles()
  {
    var tileCount = 0;
    MapSlots.ForEach( p =>
    {
      if ( !p.pCurrentLevelStanding )
      {
        p._Animator.Play( DalvarenFSM.pInstance.pPreviousState.name == "MainMenu" ? "InAnim" : "Freeze" , 0 , 0f );
        p._Animator.speed = 0f;
      }
    } );

    // When the intro already ran in an earlier call, the random phase is skipped and waving starts
    // at tile 0.
    var are_all_tiles_active = mDoneWithInAnimations;
    var finished_with_anims_list = new List<int>();
    while ( MapSlots.Count > tileCount )
    {
      if ( !are_all_tiles_active )
      {
        tileCount = UnityEngine.Random.Range( 0 , MapSlots.Count );

        // Redraws until an index not yet used comes up; the list guarantees each tile is started
        // exactly once.
        while ( finished_with_anims_list.Contains( tileCount ) )
          tileCount = UnityEngine.Random.Range( 0 , MapSlots.Count );

        finished_with_anims_list.Add( tileCount );

        if ( !MapSlots[ tileCount ].pCurrentLevelStanding )
        {
          MapSlots[ tileCount ]._Animator.Play( DalvarenFSM.pInstance.pPreviousState.name == "MainMenu" ? "InAnim" : "Freeze" , 0 , 0f );
          MapSlots[ tileCount ]._Animator.speed = 1f;
        }
        are_all_tiles_active = finished_with_anims_list.Count == MapSlots.Count;
        if ( are_all_tiles_active )
        {
          // Resetting to 0 makes the wave phase start at the first tile and ends the outer loop's
          // early exit on a high index.
          tileCount = 0;
          mDoneWithInAnimations = true;
        }
        yield return new WaitForFixedUpdate();
        MapSlots[ tileCount ].UpdateBaseColor();
      }
      else
      {
        yield return new WaitForSeconds( 1f );
        if ( MapSlots[ tileCount ].pCurrentLevelStanding )
          tileCount++;

        if ( tileCount >= MapSlots.Count )
          break;

        if ( !( ( MapSlots[ tileCount ]._Animator.GetCurrentAnimatorStateInfo( 0 ).IsName( "InAnim" ) || MapSlots[ tileCount ]._Animator.GetCurrentAnimatorStateInfo( 0 ).IsName( "Freeze" ) ) && MapSlots[ tileCount ]._Animator.GetCurrentAnimatorStateInfo( 0 ).normalizedTime < 1f ) )
          MapSlots[ tileCount ].PlayAnimation( "Wave" );

        tileCount++;
      }
    }
  }

  public static bool IsLevelUnlocked( int index )
  {
    // True for any index at or below the number of completed matches.
    return index <= StageManager.CurrentStageMatchInfo.Length;
  }

  /// <summary>
  /// Treats index as a global level number across stages in load order: with stages of 5 and 8
  /// levels, index 7 falls in the second stage. Out-of-range indices give Street.
  /// </summary>
  public static Stage GetStageByIndex( int index )
  {
    var offset = 0;
    for ( var i = 0 ; i < mInstance.mCareerStages.Count ; i++ )
    {
      if ( index >= offset && index < offset + mInstance.mCareerStages[ i ].pNumLevels )
        return mInstance.mCareerStages[ i ]._Stage;
      offset += mInstance.mCareerStages[ i ].pNumLevels;
    }

    return Stage.Street;
  }

  /// <summary>
  /// Same walk as GetStageByIndex but returns the index within the stage, so index 7 with stages of
  /// 5 and 8 levels gives 2; out of range gives 0.
  /// </summary>
  public static int GetMatchIDByIndex( int index )
  {
    var offset = 0;
    for ( var i = 0 ; i < mInstance.mCareerStages.Count ; i++ )
    {
      if ( index >= offset && index < offset + mInstance.mCareerStages[ i ].pNumLevels )
        return index - offset;
      offset += mInstance.mCareerStages[ i ].pNumLevels;
    }

    return 0;
  }

  public static void HideMap()
  {
    if ( mInstance != null )
      mInstance.gameObject.SetActive( false );
  }

  public static void OnCareerMapShopOpen()
  {
    // The map stays hidden until UiShop closes; OnShopClosed then shows it again and unsubscribes
    // itself.
    HideMap();

    UiShop.OnClose += OnShopClosed;
  }

  /// <summary>
  /// Works only while online. Each level with a positive high score is posted to its own board, and
  /// the current user entry, keyed by the unique id, is removed from it. The overall board then
  /// gets the summed score with the level count, and mScoreCallCount tracks the posts still
  /// pending.
  /// </summary>
  private void PostEventsScore()
  {
    mScoreCallCount = 0;
    if ( ConnectivityMonitor.pIsInternetAvailable )
    {
      var levelsProgress = UserData.pInstance.pCareerProgress;
      var totalMissionScore = 0;

      for ( var i = 0 ; i < levelsProgress.Count ; i++ )
      {
        if ( levelsProgress[ i ].highScore > 0 )
        {
          mScoreCallCount++;
          WSLeague.PostToGlobalLeaderboard( OnScorePosted , LevelLBName + i , ( int )levelsProgress[ i ].highScore , 0 , 0 , null );
          WSLeague.RemoveUserFromleaderboard( OnRemoveUserFromleaderboard , LevelLBName + i , Utilities.GetUniqueID() );

          totalMissionScore += ( int )levelsProgress[ i ].highScore;
        }
      }

      WSLeague.RemoveUserFromleaderboard( OnRemoveUserFromleaderboard , GlobalLBName , Utilities.GetUniqueID() );

      if ( totalMissionScore > 0 )
      {
        mScoreCallCount++;
        WSLeague.PostToGlobalLeaderboardSafeOff( OnScorePosted , GlobalLBName , totalMissionScore , UserData.pInstance.pCareerProgress.Count , 0 , 0 , null );
      }
    }
  }

  private void OnScorePosted( WebServiceEvent inEvent , string inData , object inUserData )
  {
    // Errors count as finished, so the pending count still reaches 0 when a post fails.
    if ( inEvent == WebServiceEvent.COMPLETE || inEvent == WebServiceEvent.ERROR )
    {
      mScoreCallCount--;
    }
  }

  private void OnRemoveUserFromleaderboard( WebServiceEvent inEvent , string inData , object inUserData )
  {
    if ( inEvent == WebServiceEvent.COMPLETE )
    {
    }
  }

  /// <summary>
  /// Reads the saved round, defaulting to 0, and stores it into StageManager before returning it.
  /// </summary>
  private int GetSagaRoundIndex()
  {
    if ( UserData.HasKey( SagaRoundIndex ) )
      StageManager.pCurrentSagaRound = UserData.GetInt( SagaRoundIndex );
    else
      StageManager.pCurrentSagaRound = 0;

    CGDebug.Log( StageManager.pCurrentSagaRound );
    return StageManager.pCurrentSagaRound;
  }

  public static bool CheckIsGiftCollected( int id )
  {
    return mInstance.IsGiftCollected( id );
  }




  private void OnGetGlobalLeaderboardLeaders( WebServiceEvent inEvent , string inData , object inUserData )
  {
    if ( inEvent == WebServiceEvent.COMPLETE )
    {
      var leaders = JsonReader.Deserialize<List<LBEntry>>( inData );

      // The player's row is found by matching the member field against the device UUID; if none
      // matches, no rank is shown.
      var playerEntry = leaders.Find( ( LBEntry e ) => { return e.member == Utilities.GetUUID(); } );

      if ( playerEntry != null && GuiSingleton<UICareerHud>.Instance != null )
        GuiSingleton<UICareerHud>.Instance.ShowPlayerRank( playerEntry );
    }
  }

  /// <summary>
  /// Needs the exact id among the dash-separated tokens: "3-12" matches 12 and 3 but not 1.
  /// </summary>
  private bool IsGiftCollected( int id )
  {
    if ( UserData.HasKey( GiftRewardKey ) )
    {
      var ids = UserData.GetString( GiftRewardKey ).Split( '-' );
      if ( ids != null && ids.Length > 0 )
      {
        for ( var i = 0 ; i < ids.Length ; i++ )
        {
          if ( ids[ i ] == id.ToString() ) return true;
        }
      }
    }
    return false;
  }
}
