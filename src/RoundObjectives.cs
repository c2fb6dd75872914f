/*
 * A serializable holder of widgets for a round's objectives panel. SetTypeWidget shows one of two
 * type labels by quest type: SHOOT fills the shoot label with the text plus a localized kicks
 * word, and TIMER fills the timer label with the text unchanged. Any other type leaves both labels
 * as they were. Deactivate hides the parent container.
 */
using UnityEngine;
using SelneRa;
using System;

[Serializable]
public class RoundObjectives
{
    public GameObject _ParentContainer;
    public Anim3D _Container;
    public UIGrid _Grid;
    public CGWidget _Objective1;
    public CGWidget _Objective2;
    public CGWidget _Objective3;
    public UISprite _Objective1_Filler;
    public UISprite _Objective2_Filler;
    public UISprite _Objective3_Filler;
    public CGWidget _Objective1_Completed;
    public CGWidget _Objective2_Completed;
    public CGWidget _Objective3_Completed;
    public CGWidget _RoundComplete;
    public CGWidget _RoundFailed;

    public CGWidget _ShootType;
    public CGWidget _TimerType;

    public void SetTypeWidget(Quest_Type inType, string inText)
    {
        if (inType == Quest_Type.SHOOT)
        {
            if (_ShootType != null)
            {
                _ShootType.gameObject.SetActive(true);
                // For example, the text "5" becomes "5 " followed by the localized kicks string.
                _ShootType.SetText(inText + " " + Localization.Get("kicks"));
            }

            if (_TimerType != null)
            {
                // Each label is toggled only if assigned, so either may be left empty.
                _TimerType.gameObject.SetActive(false);
            }
        }
        else if (inType == Quest_Type.TIMER)
        {
            if (_ShootType != null)
            {
                _ShootType.gameObject.SetActive(false);
            }

            if (_TimerType != null)
            {
                _TimerType.gameObject.SetActive(true);
                _TimerType.SetText(inText);
            }
        }
    }

    public void Deactivate()
    {
        if (_ParentContainer != null)
        {
            _ParentContainer.gameObject.SetActive(false);
        }
    }
}
