/*
 * A numbered level node on the career map, built on the clickable base. Init stores the index,
 * looks up its stage, labels it, aims its connector at the next node and refreshes the UI.
 * UpdateUI derives the locked state from the recorded match count and the current-standing flag,
 * then swaps shared active and inactive materials, shows or hides the lock, ball and stars, and
 * tints the base. A permitted click animates, shows the loading cursor and, after a delay, reports
 * the index through OnMatchSlotPressed. SetCurrentLevelStanding, LevelCompleted and
 * ResetCurrentStanding change the standing flag, refresh, then trigger an animation.
 */
using System;
using System.Collections;
using SelneRa;
using UnityEngine;
using SelneRa.SoccerHeroes.UI;

[Serializable]
public class MapStar
{
    public GameObject _Object;
}

public class MapSlot : MapClickableItem
{

    public TextMesh _LevelNumber;
    public Transform _ConnectorGroup;
    public Animator _Animator;
    public GameObject _LockItem;
    public MapStar[] _MapStars;
    public GameObject _Ball;
    public GameObject _Base;

    public Action<int> OnMatchSlotPressed;

    public float _ClickDelay = 0.3f; //The time taken to start a level after the ball is clicked

    public Color _ActiveColor = Color.white;
    public Color _LockedColor = Color.red;
    public Color _UnlockedColor = Color.green;

    private int m_index;
    private Stage mStage;
    private bool mCurrentLevelStanding;
    private bool mBagAvailable;

    #region Props

    public bool pCurrentLevelStanding { get { return this.mCurrentLevelStanding; } }
    public int pIndex { get { return m_index; } }

    #endregion

    void Start()
    {
        // Start runs after Awake, so the inspector-assigned animator is replaced by whatever
        // Animator is on this object, or none.
        this._Animator = GetComponent<Animator>();
    }

    public MatchInfo Info
    {
        get
        {
            // Slots past the recorded matches get a placeholder with no high score and three
            // unearned balls, so star counting in UpdateUI still has an array to read.
            if (m_index >= StageManager.CurrentStageMatchInfo.Length)
            {
                return new MatchInfo
                {
                    highScore = 0,
                    matchBalls = new bool[3]
                };
            }
            return StageManager.CurrentStageMatchInfo[m_index];
        }
    }

    void Awake()
    {
        // Hooking the base click means ProcessClick's checks run before OnSlotClick; OnDestroy
        // removes the handler again.
        base.OnItemClicked += OnSlotClick;
    }

    void OnDestroy()
    {
        base.OnItemClicked -= OnSlotClick;
    }

    public void Init(int levelNumber, Transform nextNode, bool isBagAvailable = false)
    {
        this.m_index = levelNumber;
        mBagAvailable = isBagAvailable;
        mStage = StageManager.Instance.GetStageByIndex(m_index, StageManager.CurrentMatchType);
        // The index is zero-based, so index 0 is labelled "1".
        _LevelNumber.text = (m_index + 1).ToString();

        if (nextNode != null)
        {
            _ConnectorGroup.LookAt(nextNode);
        }
        else
        {
            // The last node has no next node, so its connector is hidden rather than aimed.
            _ConnectorGroup.gameObject.SetActive(false);
        }

        UpdateUI();
    }

    public void UpdateUI()
    {
        gameObject.SetActive(true);

        bool isLocked = pLocked;

        if (_LockItem != null)
        {
            // When a bag is available, both the lock and the ball stay hidden whatever the lock
            // state.
            this._LockItem.SetActive(!mBagAvailable && isLocked);
        }

        if (_Ball != null)
        {
            _Ball.SetActive(!isLocked && !mBagAvailable);
        }

        if (isLocked)
        {
            MeshRenderer[] rendererArray =
            GetComponentsInChildren<MeshRenderer>(true);

            foreach (MeshRenderer rend in rendererArray)
            {
                if (rend == null) continue;

                // Reading rend.material yields an instanced copy whose name carries a suffix, so
                // the shared material is matched by substring; only renderers using the active
                // material are swapped.
                if (rend.material.name.Contains(CareerMap.pInstance._ActiveMaterial.name))
                {
                    rend.material = CareerMap.pInstance._InactiveMaterial;
                }
            }

            if (_MapStars != null)
            {
                for (int i = 0; i < _MapStars.Length; i++ )
                {
                    _MapStars[i]._Object.SetActive(false);
                }
            }
        }
        else
        {
            MeshRenderer[] rendererArray =
            GetComponentsInChildren<MeshRenderer>(true);

            foreach (MeshRenderer rend in rendererArray)
            {
                if (rend == null) continue;

                if (rend.material.name.Contains(CareerMap.pInstance._InactiveMaterial.name))
                {
                    rend.material = CareerMap.pInstance._ActiveMaterial;
                }
            }

            // The node the player stands on draws every connector renderer with the inactive
            // material.
            if (mCurrentLevelStanding && _ConnectorGroup != null)
            {
                rendererArray = _ConnectorGroup.gameObject.GetComponentsInChildren<MeshRenderer>(true);

                if (rendererArray != null)
                {
                    foreach (MeshRenderer rend in rendererArray)
                    {
                        if (rend == null) continue;

                        if (CareerMap.pInstance != null && CareerMap.pInstance._InactiveMaterial != null)
                        {
                            rend.material = CareerMap.pInstance._InactiveMaterial;
                        }
                    }
                }
            }

            int starsEarned = 0;

            // Every star is hidden first and re-enabled by count below; this loop indexes
            // _MapStars by ball index, so it needs at least as many stars as balls.
            for (int i = 0; i < Info.matchBalls.Length; i++)
            {
                if (_MapStars != null)
                {
                    this._MapStars[i]._Object.SetActive(false);
                }

                if (Info.matchBalls[i])
                    ++starsEarned;
            }

            // Stars show only when isQuest is true: when the slot is not the current one, or when
            // it is the last quest match and the recorded count equals the quest total. With 10
            // quest matches, the current slot at index 9 shows stars only once 10 matches are
            // recorded.
            bool isQuest = false;
            if (QuestManager.Instance != null && StageManager.CurrentStageMatchInfo != null)
                isQuest = !mCurrentLevelStanding || (m_index == QuestManager.Instance.GetTotalQuestMatches() - 1 && StageManager.CurrentStageMatchInfo.Length == QuestManager.Instance.GetTotalQuestMatches());

            if (_MapStars != null)
            {
                for (int i = 0; i < _MapStars.Length; i++)
                {
                    // Three balls show all stars, with the second and third moved to x 2.5 and
                    // -2.5. One ball shows only the first star. Two balls show the second and
                    // third at x 2 and -2, leaving the first hidden.
                    if (starsEarned == 3)
                    {
                        this._MapStars[i]._Object.SetActive(isQuest);
                        Vector3 pos = this._MapStars[i]._Object.transform.localPosition;
                        if (i == 1)
                        {
                            this._MapStars[i]._Object.transform.localPosition = new Vector3(2.5f, pos.y, pos.z);
                        }
                        else if (i == 2)
                        {
                            this._MapStars[i]._Object.transform.localPosition = new Vector3(-2.5f, pos.y, pos.z);
                        }
                    }
                    else if (i == 0 && starsEarned == 1)
                    {
                        this._MapStars[i]._Object.SetActive(isQuest);
                    }
                    else if (starsEarned == 2 && i != 0)
                    {
                        this._MapStars[i]._Object.SetActive(isQuest);
                        Vector3 pos = this._MapStars[i]._Object.transform.localPosition;
                        if (i == 1)
                        {
                            this._MapStars[i]._Object.transform.localPosition = new Vector3(2f, pos.y, pos.z);
                        }
                        else if (i == 2)
                        {
                            this._MapStars[i]._Object.transform.localPosition = new Vector3(-2f, pos.y, pos.z);
                        }
                    }
                }
            }
        }


        MatchData[] matches = StageManager.GetMatches();

        // The index is checked against the match list length before reading its quest data.
        if (matches != null && matches.Length > m_index)
        {
            CGQuestData questData = matches[m_index]._QuestData;

            if (questData != null && questData._RoundData != null && questData._RoundData.Count > 0)
            {
                try
                {
                }
                catch (Exception ex)
                {
                    Debug.LogError("INDEX : " + m_index + ", Message : " + ex.Message);
                }
            }
        }

        UpdateBaseColor();
    }

    public void UpdateBaseColor()
    {
        if (_Base != null)
        {
            MeshRenderer rend = _Base.GetComponent<MeshRenderer>();
            if (rend != null)
            {
                Color color = this._UnlockedColor;
                // The current slot takes the active colour even if its index is past the recorded
                // matches; other slots at or beyond that count get the locked colour, and the rest
                // the unlocked colour.
                if (mCurrentLevelStanding) color = this._ActiveColor;
                else if (StageManager.CurrentStageMatchInfo.Length <= m_index) color = this._LockedColor;

                rend.material.color = color;
            }
        }
    }

    public bool pLocked
    {
        get
        {
            if (StageManager.Instance.UnlockAllMatches)
                return false;

            // The current-standing slot counts as unlocked even when its index equals the recorded
            // match count, so the next level to play can be opened.
            return !(m_index < StageManager.CurrentStageMatchInfo.Length || mCurrentLevelStanding);
        }
    }

    public void OnSlotClick(MapClickableItem inSlot)
    {
        // Repeats the base checks with this slot's own lock rule and callback; pLocked, unlike the
        // base Locked, also lets the current-standing slot through.
        if (!pLocked && !UICamera.isOverUI && OnMatchSlotPressed != null && (GuiPanel._ExclusiveCount <= 0 || CGUI.pCurrentExclusiveUI == null))
        {
            PlayAnimation("UnlockClicked");
            CareerMapPanel.pShowPreLevelUI = true;

            UiLoadingCursor.Show(true);
            // The index is reported when the coroutine resumes after _ClickDelay seconds, which
            // also hides the loading cursor.
            StartCoroutine(TriggerOnClick());
        }
        else
        {
            CGDebug.Log(string.Format("Locked {0}, isOverUI {1}, OnMatchSlotPressed {2}, Base Exl {3}, guiPanel {4}",
                pLocked,
                UICamera.isOverUI,
                OnMatchSlotPressed == null,
                CGUI.pCurrentExclusiveUI == null,
                UICamera.hoveredObject == null ? "NULL" : UICamera.hoveredObject.name),
                CGDebug.Mask.UI,
                CGDebug.Priority.Low);
            PlayAnimation("LockClicked");
            AudioController.PlaySFX("Stage_Locked");
        }
    }

    private IEnumerator TriggerOnClick()
    {
        yield return new WaitForSeconds(_ClickDelay);
        UiLoadingCursor.Show(false);
        this.OnMatchSlotPressed(m_index);
        if (mCurrentLevelStanding)
        {
            PlayAnimation("Active");
        }
    }

    public void SetCurrentLevelStanding(bool showEffects = false)
    {
        // Only sets the flag true; LevelCompleted and ResetCurrentStanding clear it. UpdateUI runs
        // afterwards so the lock, stars and colours reflect the new standing.
        this.mCurrentLevelStanding = true;

        this.UpdateUI();

        PlayAnimation("Active");

        UIPlayerAvatar.SetSlot(this);
    }

    public void SetStarsStatus(bool inStatus)
    {
        // Toggles every star regardless of balls earned; the next UpdateUI recomputes their
        // visibility.
        for (int i = 0; i < _MapStars.Length; i++)
        {
            _MapStars[i]._Object.SetActive(inStatus);
        }
    }

    public void LevelCompleted()
    {
        this.mCurrentLevelStanding = false;
        UpdateUI();

        PlayAnimation("StarOn");
    }

    public void ResetCurrentStanding()
    {
        mCurrentLevelStanding = false;
        UpdateUI();
        PlayAnimation("Idle");
    }

    public void PlayAnimation(string animName)
    {
        if (_Animator != null)
        {
            _Animator.SetTrigger(animName);
        }
    }

    public void AnimationComplete(string inAnimName)
    {
    }

    /// <summary>
    /// Each PlayStarSound call moves on one star and pings only if that star is active; the counter
    /// only grows, so each star is considered once.
    /// </summary>
    private int mStartSoundCount;
    private void PlayStarSound()
    {
        if (mStartSoundCount < _MapStars.Length)
        {
            if (_MapStars[mStartSoundCount]._Object.activeInHierarchy)
            {
                AudioController.PlaySFX("FreeS_glass_ping");
            }
            mStartSoundCount++;
        }
    }
}
