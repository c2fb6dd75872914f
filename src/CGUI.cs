/*
 * Base behaviour for a UI screen that keeps a list of registered child widgets, pushes its
 * visibility flag down to them, and answers the Escape key by clicking its assigned back button. A
 * static list acts as a stack of exclusive screens, and only the top one, or any screen when the
 * stack is empty, may react to Escape. A shared static frame number lets just one screen fire its
 * back button per frame. Language changes raised by Localization are only flagged, then applied in
 * Update once the object is active in the hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;
using SelneRa;

public class CGUI : MonoBehaviour
{
    public bool _Visible = true;
    public bool _ShowRecursive = false;
    public UIButton _BackButton;

    /// <summary>
    /// Shared by every instance: the frame in which some screen last fired its back button, so a
    /// second screen seeing the same Escape press in that frame skips it.
    /// </summary>
    private static int mLastExecutedFrameNumber = 0;
    /// <summary>
    /// The visibility actually applied; Awake and Update compare it with the inspector flag
    /// _Visible and call SetVisibility on a mismatch, so setting _Visible from outside takes effect
    /// on the next Update.
    /// </summary>
    private bool mVisible = false;
    private bool mSetLanguage = false;
    /// <summary>
    /// Set by the Localization callback and cleared only when SetLanguage actually runs on an
    /// active object.
    /// </summary>
    private bool mChangeLanguage = false;
    private bool mChangeFont = false;
    /// <summary>
    /// Stack of exclusive screens in the order they were added; the last entry is the current one.
    /// </summary>
    private static List<CGUI> mExclusiveUIList = new List<CGUI>();

    protected List<CGWidget> mChildWidgets = new List<CGWidget>();

    /// <summary>
    /// Null when no screen is exclusive, which ProcessBackButton treats as letting any screen
    /// handle Escape.
    /// </summary>
    public static CGUI pCurrentExclusiveUI
    {
        get
        {
            return mExclusiveUIList.Count > 0 ? mExclusiveUIList[mExclusiveUIList.Count - 1] : null;
        }
    }

    protected virtual void Awake()
    {
        if (mVisible != _Visible)
        {
            SetVisibility(_Visible);
        }

        // Subscribes to language changes and applies the current language once at startup.
        if (!mSetLanguage)
        {
            Localization.onLocalize += OnLanguageChange;
            SetLanguage();
        }
    }

    private void OnLanguageChange()
    {
        mChangeLanguage = true;
    }

    protected virtual void SetLanguage()
    {

    }

    public bool pVisible
    {
        get
        {
            return mVisible;
        }
    }

    public void RegisterWidget(CGWidget inWidget)
    {
        if (!mChildWidgets.Contains(inWidget))
            mChildWidgets.Add(inWidget);
    }

    public virtual void Update()
    {
        if (mVisible != _Visible)
        {
            SetVisibility(_Visible);
        }

        // Skips back-button handling if any screen already fired one during this frame.
        if (mLastExecutedFrameNumber != Time.frameCount)
        {
            if (ProcessBackButton())
            {
                ExecuteBackButton();
            }
        }

        if (mChangeLanguage)
        {
            // While the object is inactive the flag stays set, so the text is refreshed on the
            // first Update after it becomes active.
            if (this.gameObject.activeInHierarchy)
            {
                mChangeLanguage = false;
                SetLanguage();
            }
            else
            {
                // delay execution until it gets visible
            }
        }
    }

    /// <summary>
    /// Returns true only when a back button is assigned, active and enabled, Escape went down this
    /// frame, this screen is the top exclusive one or none is, and GuiManager is not processing.
    /// Before returning true it pops the top exclusive screen unless _ShowRecursive is set, so the
    /// next screen in the stack can take the following Escape.
    /// </summary>
    protected virtual bool ProcessBackButton()
    {
        if (_BackButton != null && _BackButton.gameObject.activeSelf && _BackButton.isEnabled)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (pCurrentExclusiveUI == this || pCurrentExclusiveUI == null)
                {
                    if (!GuiManager.Instance.pProcessing)
                    {
                        if (pCurrentExclusiveUI != null && !_ShowRecursive)
                            RemoveExclusive(pCurrentExclusiveUI);
                        return true;
                    }
                }
            }
        }

        return false;
    }

    protected virtual void ExecuteBackButton()
    {
        // Recorded before sending OnClick so screens updating later in the same frame see it and
        // do not act again.
        mLastExecutedFrameNumber = Time.frameCount;
        _BackButton.SendMessage("OnClick");
    }

    public CGWidget FindWidget(string inName)
    {
        if (mChildWidgets != null)
        {
            if (mChildWidgets.Count > 0)
            {
                // Returns the first registered widget whose GameObject name matches exactly, or
                // null.
                CGWidget childWidget = mChildWidgets.Find(p => p.gameObject.name.Equals(inName));
                return childWidget;
            }
        }

        return null;
    }

    public CGWidget FindWidgetByIndex(int inIdx)
    {
        if (mChildWidgets != null)
        {
            if (mChildWidgets.Count > 0)
            {
                // Matches on the index given by CGWidget.SetIndex; widgets never given one hold
                // -1.
                CGWidget childWidget = mChildWidgets.Find(p =>p.GetIndex().Equals(inIdx));
                return childWidget;
            }
        }

        return null;
    }

    /// <summary>
    /// Updates both the applied and inspector flags so Update does not trigger again, then passes
    /// the value to every registered widget.
    /// </summary>
    public virtual void SetVisibility(bool inVisibility)
    {
        mVisible = inVisibility;
        _Visible = inVisibility;
        foreach (CGWidget child in mChildWidgets)
        {
            child.SetVisibility(mVisible);
        }
    }

    public virtual void RemoveChild(GameObject inObj, bool destroy)
    {
        // Drops every registered widget on that GameObject; the object itself is destroyed only
        // when asked and not null.
        mChildWidgets.RemoveAll(e => e.gameObject == inObj);
        if (destroy && inObj != null)
        {
            GameObject.Destroy(inObj);
        }
    }

    protected static void SetExclusive(CGUI inUI)
    {
        if (inUI != null)
        {
            // Duplicates are ignored, so a screen sits in the stack at most once; a null argument
            // only logs a warning.
            if (!mExclusiveUIList.Contains(inUI))
            {
                mExclusiveUIList.Add(inUI);
            }
        }
        else
        {
            CGDebug.LogWarning("Trying to set a null UI as exclusive.", CGDebug.Mask.UI, CGDebug.Priority.Mid);
        }

        CGDebug.Log("SetExclusive, Exclusive Count: " + mExclusiveUIList.Count, CGDebug.Mask.UI, CGDebug.Priority.Low);
    }

    protected static void RemoveExclusive(CGUI inUI)
    {
        CGDebug.Log("RemoveExclusive, Exclusive Count: " + mExclusiveUIList.Count, CGDebug.Mask.UI, CGDebug.Priority.Low);
        if (inUI == null)
        {
            CGDebug.LogError("RemoveExclusive:Interface reference is not valid", CGDebug.Mask.None);
            return;
        }
        if (mExclusiveUIList.Count > 0)
        {
            // Entries whose Unity object was destroyed compare equal to null and are purged first.
            mExclusiveUIList.RemoveAll(item => item == null);

            // Removes inUI wherever it sits in the stack, not only at the top.
            var match = mExclusiveUIList.Find(item => item == inUI);
            if (match != null)
            {
                mExclusiveUIList.Remove(match);
                CGDebug.Log("item found and removed", CGDebug.Mask.UI, CGDebug.Priority.Low);
            }
        }
    }
}
