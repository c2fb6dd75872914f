/*
 * Loads a bundle of map textures while any of its child widgets is on screen and unloads it when
 * none are. Awake subscribes to every visibility notifier among the children, inactive ones
 * included, and records those carrying a UITexture. The first widget to become visible shows the
 * matches object and arms a timer; Update starts the bundle load once the delay passes. The
 * completion callback assigns each recorded texture from the bundle by its object name. When the
 * last visible widget leaves, the matches object is hidden, a pending load is cancelled and the
 * bundle is unloaded unless this stage lies near the player's gate.
 */
using System.Collections.Generic;
using SelneRa;
using UnityEngine;

public class MapTextureLoader : MonoBehaviour {

    #region Public Var
    public string _BundlePath = string.Empty;
    public float _WaitTimeToLoad = 0.2f;

    #endregion

    #region Void Funcs

    public Stage _Stage;
    public GameObject _MatchesObject;
    private CGUIVisibilityNotify[] mNotifiers;
    private List<UITexture> mTextures = new List<UITexture>();
    private List<UIWidget> mVisibleWidgets = new List<UIWidget>();
    /// <summary>
    /// Zero means no pending load; otherwise it holds the Time.time after which Update starts
    /// loading.
    /// </summary>
    private float mWaitTimeToLoad = 0f;

    private void Awake()
    {
        mNotifiers = gameObject.GetComponentsInChildren<CGUIVisibilityNotify>(true);
        if (mNotifiers != null && mNotifiers.Length > 0)
        {
            for (int i = 0; i < mNotifiers.Length; i++)
            {
                mNotifiers[i]._OnVisibilityChanged += HandleOnVisibilityChanged;

                if (mNotifiers[i].GetComponent<UITexture>() != null)
                {
                    mTextures.Add(mNotifiers[i].GetComponent<UITexture>());
                }
            }
        }
    }

    private void SetMatchesStatus(bool inStatus)
    {
        // Nothing is toggled until the career map's match list exists.
        if (CareerMapPanel.matchList == null)
            return;

        if (_MatchesObject != null)
        {
            _MatchesObject.SetActive(inStatus);
        }
    }

    private void Update()
    {
        if (mWaitTimeToLoad > 0f && Time.time > mWaitTimeToLoad)
        {
            mWaitTimeToLoad = 0;
            ResourceManager.Load(_BundlePath, OnLoadingTexturesData);
        }
    }

    private void HandleOnVisibilityChanged(UIWidget widget, bool isVisible)
    {
        if (isVisible)
        {
            // Only the change from none visible to one visible arms the timer, so further widgets
            // appearing do not push the load back.
            if (mVisibleWidgets != null && mVisibleWidgets.Count == 0)
            {
                SetMatchesStatus(true);
                mWaitTimeToLoad = _WaitTimeToLoad + Time.time;
            }

            // Duplicates are skipped, so the count reflects distinct visible widgets.
            if (!mVisibleWidgets.Contains(widget))
            {
                mVisibleWidgets.Add(widget);
            }
        }
        else
        {
            if (mVisibleWidgets.Contains(widget))
            {
                mVisibleWidgets.Remove(widget);
            }

            if (mVisibleWidgets.Count == 0)
            {
                SetMatchesStatus(false);
                // Clearing the timer cancels a load still waiting out its delay.
                mWaitTimeToLoad = 0;

                if (StageManager.CurrentStageMatchInfo != null && StageManager.Instance != null && StageManager.Instance.mMatches != null && StageManager.Instance.mMatches.Count > 0)
                {
                    // The gate is the stage at the index equal to the recorded match count, just
                    // past the last played; if it is a real stage not yet in the unlocked gates,
                    // the last played match's stage is used instead.
                    Stage unLockedStageGate = StageManager.Instance.GetStageByIndex(StageManager.CurrentStageMatchInfo.Length);
                    if (!StageManager.Instance.UnlockedStageGates.Contains(unLockedStageGate.ToString()) && unLockedStageGate != Stage.NONE)
                    {
                        MatchData data = StageManager.GetMatch(StageManager.CurrentStageMatchInfo.Length - 1);
                        if (data != null)
                        {
                            unLockedStageGate = data.stage;
                        }
                    }

                    int textureVisibleToBeSeen = GameDataConfig.GetInt("CityTextureToBeSeen", 0);

                    // The bundle stays loaded when this stage lies within CityTextureToBeSeen of
                    // that gate; a gate at stage value 6 with a window of 1 keeps stages 5 to 7.
                    // With the default of 0, only the gate's own stage is kept.
                    if (unLockedStageGate - textureVisibleToBeSeen <= _Stage && unLockedStageGate + textureVisibleToBeSeen >= _Stage)
                        return;
                }

                ResourceManager.Unload(_BundlePath);
            }
        }
    }

    private void OnLoadingTexturesData(ResourceEvent inEvent, string inURL, object inObject, object inUserdata)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            if (mTextures != null && mTextures.Count > 0)
            {
                for (int i = 0; i < mTextures.Count; i++)
                {
                    // Each asset is looked up as the bundle path, a slash and the object name, and
                    // the assigned texture is renamed with a "Loaded_" prefix.
                    mTextures[i].mainTexture = (Texture)ResourceManager.LoadAssetFromBundle(_BundlePath + "/" + mTextures[i].gameObject.name);
                    mTextures[i].mainTexture.name = "Loaded_" + mTextures[i].gameObject.name;
                }
            }
        }
    }
    #endregion

}
