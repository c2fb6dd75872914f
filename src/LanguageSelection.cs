using UnityEngine;

/// <summary>
/// This script, when attached to a UIPopupList, will update its selection to match the active language.
/// </summary>
[RequireComponent(typeof(UIPopupList))]
[AddComponentMenu("NGUI/Interaction/Language Selection")]
public class LanguageSelection : MonoBehaviour
{
    /// <summary>
    /// Cached in Awake so Refresh can run before Start.
    /// </summary>
    UIPopupList mList;

    void Awake() { mList = GetComponent<UIPopupList>(); Refresh(); }

    void Start()
    {
        // Registered in Start, after Awake's Refresh has set the initial value.
        EventDelegate.Add(mList.onChange, delegate ()
        {
            // The new selection becomes the active language.
            Localization.language = UIPopupList.current.value;
        });
    }

    /// <summary>
    /// Refresh the drop down list.
    /// </summary>

    public void Refresh()
    {
        // Skipped when no languages are known, leaving the list untouched rather than empty.
        if (mList != null && Localization.knownLanguages != null)
        {
            mList.Clear();
            for (int i = 0, imax = Localization.knownLanguages.Length; i < imax; ++i)
                mList.items.Add(Localization.knownLanguages[i]);
            // Set after filling items so the active language is present in the list.
            mList.value = Localization.language;
        }
    }
}
