/*
 * Drives a challenger character model through animation states chosen with SetPositionMode,
 * pairing each body clip on _Animation with a facial blend-shape clip on playerGeoAnimation. Body
 * and face start together through PlayFirstMatchingFaceAnim, which looks up the face clip by the
 * body clip's name and resets the face to neutral when no clip is linked. The current mode and the
 * idle and warm-up flags are shared state: SetPositionMode writes them, StartAnimLoop reads the
 * mode after its wait, and PlayAnim reads the flags to pick the next clip.
 */
using SelneRa;
using System;
using System.Collections;
using UnityEngine;

public class ChallengerModelAligner : Singleton<ChallengerModelAligner>, IAligner
{
    public Transform challengerModelPosRef;
    public Animation _Animation;
    public PositionModeFaceLink[] faceAnimations;
    public Animation playerGeoAnimation;

    /// <summary>
    /// Links a body clip name to the face clip that plays with it; names are matched by exact,
    /// case-sensitive string equality.
    /// </summary>
    [Serializable]
    public class PositionModeFaceLink
    {
        public AnimationClip faceAnimation;
        public String animationName;
    }

    private PositionMode _curPositionMode;
    private const float eventDelay = 0.1f;

    private bool mIsIdle = false;
    private bool mIsWarmingUp = false;
    private bool mIsLockerWarmUp = false;

    public PositionMode pCurrentPositionMode
    {
        get => _curPositionMode;
        set => _curPositionMode = value;
    }

    public GameObject pGameObject
    {
        get
        {
            // Returns null while no instance is registered.
            if (Singleton<ChallengerModelAligner>.Instance != null)
            {
                return Singleton<ChallengerModelAligner>.Instance.gameObject;
            }
            return null;
        }
    }

    public Animation pAnimation
    {
        get => _Animation;
    }

    void Awake()
    {
        // Registration comes first so Instance is available before the model is hidden; the model
        // stays inactive until a mode shows it.
        RegisterSingleton(this);
        gameObject.SetActive(false);
        PlayWarmingUp();
    }

    public void SetPositionMode(PositionMode positionMode)
    {
        // The mode is stored before any coroutine starts, so a StartAnimLoop still waiting from an
        // earlier call sees the new value and skips its loop clip.
        this._curPositionMode = positionMode;
        _Animation.enabled = true;

        mIsLockerWarmUp = false;

        switch (positionMode)
        {
            case PositionMode.ChallengeAcceptedFromLeft:
                gameObject.SetActive(true);
                mIsWarmingUp = true;
                PlayWarmingUp();
                break;
            case PositionMode.PostChallenge:
                gameObject.SetActive(true);
                PlayFirstMatchingFaceAnim("Win_Loop");
                _Animation.Stop();
                _Animation.Play("Win_Loop");
                mIsIdle = false;
                mIsWarmingUp = true;
                break;
            case PositionMode.FailChallenge:
                gameObject.SetActive(true);
                StartCoroutine(StartAnimLoop(_curPositionMode, "Loss_Loop", "Loss"));
                break;
            case PositionMode.Home:
                gameObject.SetActive(true);
                PlayNextIdle();
                mIsIdle = true;
                mIsWarmingUp = false;
                break;
            // Any other mode moves the model back to its parent's origin with no rotation and
            // hides it.
            default:
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Picks the next clip from the flags in priority order: idle first, then warm-up, then locker
    /// warm-up. With no flag set it plays nothing.
    /// </summary>
    void PlayAnim()
    {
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
    }

    private void PlayWarmingUp()
    {
        string _animationName;

        // Random.value lies in [0, 1], so about 70% of calls pick Warmup_Knee; for example, 0.25
        // is not above 0.3 and gives Warmup.
        float warmupChance = UnityEngine.Random.value;

        if (warmupChance > 0.3f)
        {
            _animationName = "Warmup_Knee";
        }
        else
        {
            _animationName = "Warmup";
        }

        PlayFirstMatchingFaceAnim(_animationName);
        // Stop rewinds every clip, so Play restarts the chosen clip from its start even if it was
        // already playing.
        _Animation.Stop();
        _Animation.Play(_animationName);
    }

    public void PlayLockerRoomWarmUp()
    {

        string _animationName = "Warmup";

        PlayFirstMatchingFaceAnim(_animationName);
        _Animation.Stop();
        _Animation.Play(_animationName);

    }

    public void PlayNextIdle()
    {
        string _animationName;

        float idleChance = UnityEngine.Random.value;


        if (idleChance > 0.9f)
        {
            _animationName = "Warmup_Knee";
        }
        else if (idleChance > 0.7f)
        {
            _animationName = "Warmup";
        }

        _animationName = "Idle1";

        PlayFirstMatchingFaceAnim(_animationName);
        _Animation.Stop();
        _Animation.Play(_animationName);
    }

    void AddAnimEvent(string clipName, string functionName, float time)
    {
        AnimationEvent e = new AnimationEvent();
        e.functionName = functionName;
        e.time = time;
        _Animation.GetClip(clipName).AddEvent(e);
    }


    /// <summary>
    /// Plays the one-shot clip, waits for its length, then switches to the looping clip only if the
    /// mode still matches the one passed in. For example, FailChallenge followed by Home before
    /// Loss ends leaves Home's idle running.
    /// </summary>
    IEnumerator StartAnimLoop(PositionMode curPostionMode, string loopName, string oneName)
    {
        _Animation.Play(oneName);
        PlayFirstMatchingFaceAnim(oneName);
        yield return new WaitForSeconds(_Animation[oneName].length);
        if (_curPositionMode == curPostionMode)
        {
            PlayFirstMatchingFaceAnim(loopName);
            _Animation.Play(loopName);
        }
    }

    void PlayFirstMatchingFaceAnim(String animName)
    {
        // Linear scan in which the first entry with a matching name wins, so later entries with
        // the same name are ignored.
        foreach (var positionModeFaceLink in faceAnimations)
        {
            if (positionModeFaceLink.animationName == animName)
            {
                CGDebug.Log("Playing " + animName + " Blendshape Animation", CGDebug.Mask.None, CGDebug.Priority.Low);
                playerGeoAnimation.clip = positionModeFaceLink.faceAnimation;
                playerGeoAnimation.Play();
                return;
            }
        }
        // With no linked face clip, the face animation is stopped and cleared, and blend shapes 0
        // to 3 are set to weight 0. The face then returns to neutral instead of holding the last
        // clip's pose.
        playerGeoAnimation.Stop();
        playerGeoAnimation.clip = null;

        var smr = playerGeoAnimation.GetComponent<SkinnedMeshRenderer>();

        smr.SetBlendShapeWeight(0, 0);
        smr.SetBlendShapeWeight(1, 0);
        smr.SetBlendShapeWeight(2, 0);
        smr.SetBlendShapeWeight(3, 0);
    }

    //Used to tell the aligner to play a very specific animation.
    public void PlayAnimation(string inAnimName)
    {
        // Only the body clip changes; the face clip and the mode flags stay as they are.
        if (_Animation != null && !String.IsNullOrEmpty(inAnimName))
        {
            _Animation.Stop();
            _Animation.Play(inAnimName);
        }
    }

    public void PlayIdleAnimation()
    {
        if (_Animation != null)
        {
            // Clearing the idle flag keeps PlayAnim from picking idles, though it can still pick a
            // warm-up if that flag is set.
            mIsIdle = false;
            _Animation.Stop();
            _Animation.Play("Idle1");
        }
    }

    public void StopAnimation()
    {
        if (_Animation != null)
        {
            _Animation.Stop();
        }
    }
}
