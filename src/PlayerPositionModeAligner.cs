/*
 * Places and animates the current avatar player for each screen mode. SetPositionMode stops the
 * warmup loop and the player's coroutines, resets the animation flags, moves the player to a
 * reference transform, starts the body clips and then notifies OnPositionModeChanges subscribers.
 * The flags mIsIdle, mIsWarmingUp and mIsLockerWarmUp choose which clip PlayAnim replays, and
 * mOverRideAnimEvent blocks it while win, lose or juggle loops run. Most body clip changes also go
 * through PlayFacialBlendAnimation, which picks a face clip from faceAnimations by clip name and
 * gender, or else restores the stored blend shape weights.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Avatar;
using UnityEngine;
using static Utilities;

#endregion

/// <summary>
/// IntroVictory and Snap_localtop share PostChallenge's value, and Defeat and Snap_localbottom
/// share FailChallenge's value, so passing them to SetPositionMode runs those same cases.
/// ChallengeInvite and ChallengeAcceptedFromRight have no case there, so for them only the flags
/// are reset and the event fires.
/// </summary>
public enum PositionMode
{
    Home,
    LockerRoom,
    SinglePlayer,
    PostMatch,
    FailMatch,
    ChallengeInvite,
    ChallengeAcceptedFromLeft,
    ChallengeAcceptedFromRight,
    PostChallenge,
    FailChallenge,
    FTUE,
    IntroVictory = PostChallenge,
    Defeat = FailChallenge,
    Snap_localtop = PostChallenge,
    Snap_localbottom = FailChallenge
}

public class PlayerModelAligner : Singleton<PlayerModelAligner>, IAligner
{
    #region Public Variables

    /// <summary>
    /// Raised at the end of SetPositionMode with the requested mode, after the position and clips
    /// have been set up.
    /// </summary>
    public static Action<PositionMode> OnPositionModeChanges;
    /// <summary>
    /// Home and LockerRoom copy the world pose of their reference transform, while the FTUE
    /// reference is only used as a temporary parent.
    /// </summary>
    public Transform playerModelPosRef;
    public Transform playerModelFTUERef;
    public Transform playerModelPosRefLockerRoom;

    /// <summary>
    /// Searched in list order. The first entry whose _BlendID is contained in the current face ID
    /// and that has a matching category and clip type supplies the face clip.
    /// </summary>
    public List<FacialBlendBehaviour> faceAnimations;
    public string _LockerRoomOutClipName = "LockerRoomLeftOut";

    /// <summary>
    /// Base clip names. "_Loop" is appended for the looping body clip and "_OneShot" for the first
    /// face clip. PostMatch cycles through them in order and PostChallenge picks one at random.
    /// </summary>
    public string[] _WinAnims;
    public string[] _LostAnims;

    #endregion

    #region Properties

    /// <summary>
    /// StartAnimLoop compares this after its one-shot finishes, so it can tell whether a newer mode
    /// has taken over.
    /// </summary>
    private PositionMode _curPositionMode;

    public PositionMode pCurrentPositionMode
    {
        get { return _curPositionMode; }
        set { _curPositionMode = value; }
    }

    /// <summary>
    /// Read from AvatarManager on each access, so it follows whichever player is current rather
    /// than this component's object.
    /// </summary>
    public GameObject pGameObject
    {
        get { return AvatarManager.pCurrentPlayer.gameObject; }
    }

    public Animation pAnimation
    {
        get { return AvatarManager.pCurrentPlayer.pAnimation; }
    }

    #endregion

    #region Private Variables

    private const float eventDelay = 0.1f;
    /// <summary>
    /// PlayAnim checks mOverRideAnimEvent first, then mIsIdle, mIsWarmingUp and mIsLockerWarmUp in
    /// that order, so the first true flag wins.
    /// </summary>
    private bool mIsIdle;
    private bool mIsWarmingUp;
    private bool mIsLockerWarmUp;
    private bool mOverRideAnimEvent;

    private SwipeRotator mSwipeRotator;
    /// <summary>
    /// Handle to the endless juggle coroutine, kept so StopWarmupLoop can end it.
    /// </summary>
    private Coroutine mWarmupLoop;

    private string mWinAnim;
    private string mLoseAnim;
    /// <summary>
    /// These indices persist across calls, so repeated PostMatch calls rotate through the clips.
    /// With three win clips the order is 0, 1, 2, 0.
    /// </summary>
    private int mCurrentWinLoopAnimIndex;
    private int mCurrentLoseLoopAnimIndex;

    #endregion

    #region MonoBehaviour Methods
    private void Awake()
    {
        RegisterSingleton(this);
        // Starting idle makes PlayAnim pick the idle clip until a mode changes the flags.
        mIsIdle = true;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Caches the player's SwipeRotator. Swiping is turned on only when the main menu UI is active
    /// in the hierarchy or the FSM's current state is named "Locker Room".
    /// </summary>
    public void Init()
    {
        mSwipeRotator = AvatarManager.pCurrentPlayer.GetComponent<SwipeRotator>();
        bool isMainMenuRoot = GuiSingleton<UiMainMenu>.HasInstance()
            ? GuiSingleton<UiMainMenu>.Instance.gameObject.activeInHierarchy
            : false;
        isMainMenuRoot |= (DalvarenFSM.pInstance.current.name == "Locker Room");

        SetSwipingOnPlayer(isMainMenuRoot);
    }

    /// <summary>
    /// Mirrors the flag priority: nothing plays while an override loop runs, and when no flag is
    /// set it falls back to PlayIdleAnimation.
    /// </summary>
    private void PlayAnim()
    {
        if (mOverRideAnimEvent)
        {
            return;
        }
        if (mIsIdle)
        {
            PlayNextIdle();
        }
        else if (mIsWarmingUp)
        {
            PlayWarmingUp();
        }
        else if (mIsLockerWarmUp)
        {
            PlayLockerRoomWarmUp();
        }
        else
        {
            PlayIdleAnimation();
        }
    }

    /// <summary>
    /// Coroutines started on this component are not stopped here, only those on the player. Older
    /// StartAnimLoop calls therefore rely on the mode check to skip their loop clip.
    /// </summary>
    public void SetPositionMode(PositionMode positionMode)
    {
        PrototypePlayer player = AvatarManager.pCurrentPlayer;
        player.StopAllCoroutines();
        StopWarmupLoop();
        // Set before the switch so the StartAnimLoop coroutines started below capture and compare
        // against the new mode.
        _curPositionMode = positionMode;
        mIsLockerWarmUp = false;
        mOverRideAnimEvent = false;
        switch (positionMode)
        {
            case PositionMode.Home:
                player.gameObject.SetActive(true);
                player.transform.position = playerModelPosRef.position;
                player.transform.rotation = playerModelPosRef.rotation;
                // A kinematic rigidbody is not moved by physics, so the ball stays put while the
                // player is shown.
                player.ballRigidbody.isKinematic = true;
                PlayerInFromLeftSide();
                mIsIdle = true;
                mIsWarmingUp = false;
                break;

            case PositionMode.LockerRoom:
                player.transform.position = playerModelPosRefLockerRoom.position;
                player.transform.rotation = playerModelPosRefLockerRoom.rotation;
                player.ballRigidbody.isKinematic = true;
                PlayerInFromLeftSide();
                mIsLockerWarmUp = true;
                mIsIdle = false;
                mIsWarmingUp = false;
                break;

            // Only the local pose is reset, to the parent's origin. The animation flags keep their
            // previous values.
            case PositionMode.SinglePlayer:
                PlayFacialBlendAnimation(string.Empty);
                player.transform.localPosition = Vector3.zero;
                player.transform.localRotation = Quaternion.identity;
                break;
            case PositionMode.PostMatch:
                player.ShowBlobShadow(true);
                mOverRideAnimEvent = true;
                // Yaws the player 135 degrees around the vertical axis.
                player.transform.localEulerAngles = new Vector3(0f, 135f, 0f);
                // Wraps the index. With two clips an index of 2 goes back to 0. An empty array
                // would still fail on the indexing below.
                if (mCurrentWinLoopAnimIndex >= _WinAnims.Length)
                {
                    mCurrentWinLoopAnimIndex = 0;
                }
                mWinAnim = _WinAnims[mCurrentWinLoopAnimIndex];
                mCurrentWinLoopAnimIndex++;
                // For a base name "Win" this plays "Win" once, then "Win_Loop" if the mode is
                // unchanged.
                StartCoroutine(StartAnimLoop(_curPositionMode, mWinAnim + "_Loop", mWinAnim));
                mIsIdle = false;
                mIsWarmingUp = false;
                break;

            case PositionMode.FailMatch:
                player.ShowBlobShadow(true);
                mOverRideAnimEvent = true;
                player.transform.localEulerAngles = new Vector3(0f, -150f, 0f);

                // Coroutines can't start on an inactive GameObject, so when this one is inactive
                // only the shadow and rotation change.
                if (gameObject.activeInHierarchy)
                {
                    if (mCurrentLoseLoopAnimIndex >= _LostAnims.Length)
                    {
                        mCurrentLoseLoopAnimIndex = 0;
                    }
                    mLoseAnim = _LostAnims[mCurrentLoseLoopAnimIndex];
                    mCurrentLoseLoopAnimIndex++;
                    // Runs alongside the animation loop and turns the player toward the fail
                    // camera node for 0.3 seconds.
                    StartCoroutine(LookAtFailCam(player));
                    StartCoroutine(StartAnimLoop(_curPositionMode, mLoseAnim + "_Loop", mLoseAnim));
                }
                break;

            case PositionMode.PostChallenge:
                mOverRideAnimEvent = true;
                // Unity's integer Random.Range excludes the maximum, so any index from 0 to
                // Length-1 can be picked.
                mWinAnim = _WinAnims[UnityEngine.Random.Range(0, _WinAnims.Length)];
                StartCoroutine(StartAnimLoop(_curPositionMode, mWinAnim + "_Loop", mWinAnim));
                mIsIdle = false;
                mIsWarmingUp = true;
                break;

            case PositionMode.FailChallenge:
                mOverRideAnimEvent = true;
                mLoseAnim = _LostAnims[UnityEngine.Random.Range(0, _LostAnims.Length)];
                StartCoroutine(StartAnimLoop(_curPositionMode, mLoseAnim + "_Loop", mLoseAnim));
                break;

            case PositionMode.ChallengeAcceptedFromLeft:
                player.ballRigidbody.isKinematic = true;
                PlayerInFromLeftSide();
                mIsIdle = false;
                mIsWarmingUp = true;
                break;

            // Reparents the player to the FTUE reference and zeroes its local pose to take on the
            // reference's world pose. It then restores the old parent, and assigning parent keeps
            // that world pose.
            case PositionMode.FTUE:
                Transform origParent = player.transform.parent;
                player.transform.parent = playerModelFTUERef.transform;
                player.transform.localPosition = Vector3.zero;
                player.transform.localRotation = Quaternion.Euler(Vector3.zero);
                player.transform.parent = origParent;
                break;
        }
        if (OnPositionModeChanges != null)
        {
            OnPositionModeChanges(positionMode);
        }
    }

    /// <summary>
    /// Random.value lies in [0, 1], so each call picks "Warmup_Knee" or "Warmup" with roughly even
    /// odds.
    /// </summary>
    private void PlayWarmingUp()
    {
        string clip;
        float rndVal = UnityEngine.Random.value;
        if (rndVal > 0.5)
        {
            clip = "Warmup_Knee";
        }
        else
        {
            clip = "Warmup";
        }
        PlayFacialBlendAnimation(clip);

        AvatarManager.pCurrentPlayer.pAnimation.Stop();
        AvatarManager.pCurrentPlayer.pAnimation.Play(clip);
    }

    /// <summary>
    /// Sets the override so PlayAnim leaves the juggle alone. The coroutine handle is stored so
    /// SetPositionMode or PlayFTUEWinAnimation can end it.
    /// </summary>
    public void PlayWarmingUpForFTUE()
    {
        mOverRideAnimEvent = true;
        PlayFacialBlendAnimation(string.Empty);

        AvatarManager.pCurrentPlayer.pAnimation.Stop();
        StopWarmupLoop();
        mWarmupLoop = StartCoroutine(StartWarmupLoop("Juggle", "Juggle"));
    }

    private void PlayLockerRoomWarmUp()
    {
        string clip = "Warmup";
        PlayFacialBlendAnimation(string.Empty);
        AvatarManager.pCurrentPlayer.pAnimation.Stop();
        AvatarManager.pCurrentPlayer.pAnimation.Play(clip);
    }

    public void PlayNextIdle()
    {
        string clip = "Idle1";

        PlayFacialBlendAnimation(clip);

        AvatarManager.pCurrentPlayer.pAnimation.Stop();
        AvatarManager.pCurrentPlayer.pAnimation.Play(clip);
    }

    /// <summary>
    /// Plays "LeftIn" and queues "Idle1" to start once it finishes.
    /// </summary>
    public void PlayerInFromLeftSide()
    {
        if (AvatarManager.pCurrentPlayer.pAnimation != null)
        {
            PlayFacialBlendAnimation(string.Empty);
            AvatarManager.pCurrentPlayer.pAnimation.Stop();
            AvatarManager.pCurrentPlayer.pAnimation.Play("LeftIn");
            AvatarManager.pCurrentPlayer.pAnimation.PlayQueued("Idle1");
        }
    }

    public void PlayerOutToLeftSide()
    {
        if (AvatarManager.pCurrentPlayer.pAnimation != null)
        {
            PlayFacialBlendAnimation(string.Empty);
            AvatarManager.pCurrentPlayer.pAnimation.Stop();
            AvatarManager.pCurrentPlayer.pAnimation.Play("LeftOut");
        }
    }

    /// <summary>
    /// Clearing mIsIdle means the next PlayAnim moves on to the warmup flags or back to this method
    /// instead of PlayNextIdle.
    /// </summary>
    public void PlayIdleAnimation()
    {
        if (AvatarManager.pCurrentPlayer.pAnimation != null)
        {
            mIsIdle = false;
            PlayFacialBlendAnimation(string.Empty);
            AvatarManager.pCurrentPlayer.pAnimation.Stop();
            AvatarManager.pCurrentPlayer.pAnimation.Play("Idle1");
        }
    }

    /// <summary>
    /// Changes the playback rate of one clip's state, where 1 is normal speed. A name with no state
    /// only logs an error.
    /// </summary>
    public void SetAnimationSpeed(string inAnimationName, float inSpeed = 1f)
    {
        AnimationState animState = AvatarManager.pCurrentPlayer.pAnimation[inAnimationName];
        if (animState != null)
        {
            animState.speed = inSpeed;
        }
        else
        {
            CGDebug.LogError("No state found for animation " + inAnimationName + " to set the speed!",
                CGDebug.Mask.None, CGDebug.Priority.High);
        }
    }

    public void PlayLockerRoomOutAnimation()
    {
        if (AvatarManager.pCurrentPlayer.pAnimation != null)
        {
            PlayFacialBlendAnimation(string.Empty);
            AvatarManager.pCurrentPlayer.pAnimation.Stop();
            AvatarManager.pCurrentPlayer.pAnimation.Play(_LockerRoomOutClipName);
        }
    }

    /// <summary>
    /// Returns 0 when the clip is missing, so callers that wait on it wait for nothing.
    /// </summary>
    public float GetClipLengthFor(string inClipName)
    {
        float clipLen = 0f;
        if (AvatarManager.pCurrentPlayer.pAnimation[inClipName] != null)
        {
            clipLen = AvatarManager.pCurrentPlayer.pAnimation[inClipName].length;
        }
        else
        {
            CGDebug.LogError("Clip not found for " + inClipName, CGDebug.Mask.None, CGDebug.Priority.High);
        }

        return clipLen;
    }

    private void StopWarmupLoop()
    {
        if (mWarmupLoop != null)
        {
            StopCoroutine(mWarmupLoop);
            mWarmupLoop = null;
        }
    }

    /// <summary>
    /// Adds the event to the named clip, so when playback reaches time seconds Unity calls
    /// functionName on the animated object's scripts.
    /// </summary>
    private void AddAnimEvent(string clipName, string functionName, float time)
    {
        var anim_idle_event = new AnimationEvent();
        anim_idle_event.functionName = functionName;
        anim_idle_event.time = time;

        AvatarManager.pCurrentPlayer.pAnimation.GetClip(clipName).AddEvent(anim_idle_event);
    }

    /// <summary>
    /// Plays the one-shot, waits its full length, then starts the loop only if the mode still
    /// matches. For example, if the mode becomes Home while "Win" plays, "Win_Loop" is skipped.
    /// </summary>
    private IEnumerator StartAnimLoop(PositionMode curPostionMode, string loopName, string oneName)
    {
        AvatarManager.pCurrentPlayer.pAnimation.Play(oneName);
        PlayFacialBlendAnimation(oneName + "_OneShot");
        yield return new WaitForSeconds(AvatarManager.pCurrentPlayer.pAnimation[oneName].length);
        if (_curPositionMode == curPostionMode)
        {
            PlayFacialBlendAnimation(loopName);
            AvatarManager.pCurrentPlayer.pAnimation.Play(loopName);
        }
    }

    /// <summary>
    /// Counts the clip length down by each frame's delta and restarts the clip when it reaches
    /// zero, so it loops until stopped. A zero-length clip is restarted every frame.
    /// </summary>
    private IEnumerator StartWarmupLoop(string loopName, string oneName)
    {
        float anim_length = 0f;

        while (true)
        {
            if (anim_length <= 0)
            {
                PlayFacialBlendAnimation(loopName);
                AvatarManager.pCurrentPlayer.pAnimation.Stop();
                AvatarManager.pCurrentPlayer.pAnimation.Play(loopName);
                anim_length = AvatarManager.pCurrentPlayer.pAnimation[loopName].length;
            }

            if (anim_length > 0)
                anim_length -= Time.deltaTime;

            yield return null;
        }
    }

    /// <summary>
    /// The component is added only for this look, then destroyed after 0.3 seconds.
    /// </summary>
    private IEnumerator LookAtFailCam(PrototypePlayer player)
    {
        var lookAt = player.gameObject.AddComponent<ObLookAt>();
        lookAt._LookAtGameObjectName = "FailCameraNode";
        lookAt._LockXY = true;
        lookAt.BeginLookAt();
        yield return new WaitForSeconds(0.3f);
        Destroy(lookAt);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Splits the name on '_': the first part must contain a category and the second must equal a
    /// clip type. For "Win_Loop" that is "Win" and "Loop". If no entry matches at any level, the
    /// face clip is stopped and cleared and the stored blend weights are reapplied.
    /// </summary>
    private void PlayFacialBlendAnimation(string animName)
    {
        Face playerFacialBlend = Mannequin.Instance.GetCurrentFacialBlend() as Face;
        if (playerFacialBlend == null)
            return;

        if (!string.IsNullOrEmpty(animName))
        {
            foreach (FacialBlendBehaviour blendAnimController in faceAnimations)
            {
                if (playerFacialBlend.ID.Contains(blendAnimController._BlendID) &&
                    blendAnimController._BlendAnimationInfo != null && blendAnimController._BlendAnimationInfo.Count > 0)
                {
                    string[] anim_name = animName.Split('_');

                    FacialBlendBehaviour.BlendAnimationInfo animationInfo =
                        blendAnimController._BlendAnimationInfo.Find(
                            p => anim_name[0].Contains(p.animationCategory));

                    if (animationInfo != null)
                    {
                        FacialBlendBehaviour.BlendAnimationInfo.BlendClipInfo clipInfo = animationInfo._BlendClipInfo.Find(clip => clip.animationType == anim_name[1]);

                        if (clipInfo != null)
                        {
                            FacialBlendBehaviour.BlendAnimationInfo.BlendClipInfo.GenderInfo genderClipInfo = clipInfo._Gender.Find(p => p._Gender == AvatarManager.GetCurrentGender());

                            if (genderClipInfo != null && genderClipInfo.faceAnimation != null)
                            {
                                CGDebug.Log("Now playing facial blend animation " + animName + " and clip" + genderClipInfo.faceAnimation.name);
                                // A clip already registered becomes the default clip; otherwise it
                                // is added under its own name, so the Play by name below finds it.
                                if (AvatarManager.pCurrentPlayer._PlayerGeoAnimation.GetClip(genderClipInfo.faceAnimation.name) != null)
                                    AvatarManager.pCurrentPlayer._PlayerGeoAnimation.clip = genderClipInfo.faceAnimation;
                                else
                                    AvatarManager.pCurrentPlayer._PlayerGeoAnimation.AddClip(genderClipInfo.faceAnimation, genderClipInfo.faceAnimation.name);

                                AvatarManager.pCurrentPlayer._PlayerGeoAnimation.Play(genderClipInfo.faceAnimation.name);
                                return;
                            }

                            CGDebug.Log("Clip not found for animation " + animName + ", and for gender " + AvatarManager.GetCurrentGender());
                        }
                    }
                }
            }
        }

        AvatarManager.pCurrentPlayer._PlayerGeoAnimation.Stop();
        AvatarManager.pCurrentPlayer._PlayerGeoAnimation.clip = null;

        var skin = Mannequin.Instance.skinRenderer;
        // Applies each stored weight to every mesh blend shape whose name matches. _BlendNames is
        // indexed by the weight index, so the two lists are read as parallel.
        for (int index = 0; index < skin.sharedMesh.blendShapeCount; index++)
        {
            for (int i = 0; i < playerFacialBlend._BlendWeights.Count; i++)
            {
                if (skin.sharedMesh.GetBlendShapeName(index) == playerFacialBlend._BlendNames[i])
                {
                    skin.SetBlendShapeWeight(index, playerFacialBlend._BlendWeights[i]);
                }
            }
        }
    }

    /// <summary>
    /// Ignores an empty name or a missing Animation, so no face or body clip changes in those
    /// cases.
    /// </summary>
    public void PlayAnimation(string inAnimName)
    {
        if (AvatarManager.pCurrentPlayer.pAnimation != null && !string.IsNullOrEmpty(inAnimName))
        {
            PlayFacialBlendAnimation(inAnimName);
            AvatarManager.pCurrentPlayer.pAnimation.Stop();
            AvatarManager.pCurrentPlayer.pAnimation.Play(inAnimName);
        }
    }

    /// <summary>
    /// Ends any juggle loop, then plays "Win" and "Win_Loop", with the override set so PlayAnim
    /// does not interrupt.
    /// </summary>
    public void PlayFTUEWinAnimation()
    {
        StopWarmupLoop();
        AvatarManager.pCurrentPlayer.pAnimation.Stop();
        mOverRideAnimEvent = true;
        StartCoroutine(StartAnimLoop(_curPositionMode, "Win_Loop", "Win"));
        mIsIdle = false;
        mIsWarmingUp = false;
    }

    public void StopAnimation()
    {
        if (AvatarManager.pCurrentPlayer.pAnimation != null)
        {
            PlayFacialBlendAnimation(string.Empty);
            AvatarManager.pCurrentPlayer.pAnimation.Stop();
        }
    }

    /// <summary>
    /// Fetches the rotator lazily in case Init has not run. Enabling always pairs with Init, and
    /// disabling with DeInit.
    /// </summary>
    public void SetSwipingOnPlayer(bool isOn)
    {
        if (mSwipeRotator == null)
        {
            mSwipeRotator = AvatarManager.pCurrentPlayer.GetComponent<SwipeRotator>();
        }
        mSwipeRotator.enabled = isOn;
        if (isOn)
        {
            mSwipeRotator.Init();
        }
        else
        {
            mSwipeRotator.DeInit();
        }
    }
    #endregion
}
