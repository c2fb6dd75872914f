/*
 * Popup shown between objectives or rounds. Show fills its labels from localization keys chosen by
 * quest state. ShowRoundComplete sets a round-begins-only mode, and the container's in-animation
 * callback then plays a different clip for that mode. Hide clears the mode and raises
 * OnRoundBeginsShown. OnBonusShot mutes or unmutes the default second-text animation, depending on
 * which text the next-objectives label shows.
 */
using System;

public class BonusPopUp : GenericGuiPanel
{
    /// <summary>
    /// Localization keys; each text is written to a label only when its localized string is
    /// non-empty.
    /// </summary>
    public string _LevelCompletedText = "goalsCompleted";
    public string _RoundCompletedText = "round_completed";
    public string _RoundsCompletedText = "rounds_completed";
    public string _BonusShotText = "bonusShot";
    public string _NextRoundText = "round_starts";
    public UILabel _ObjectiveCompleted;
    public UILabel _NextObjectives;
    public Anim3D _ObjectiveCompletedAnim;
    public Anim3D _ContainerAnim;
    public Anim3D _SecondTextAnim;
    public System.Action OnRoundBeginsShown;
    /// <summary>
    /// True only between ShowRoundComplete (when more rounds remain) and the next Hide.
    /// </summary>
    bool mShowOnlyRoundBegins;

    public override void Show(bool animate = true)
    {
        // In round-begins-only mode the labels set by ShowRoundComplete are kept and not
        // overwritten here.
        if (!mShowOnlyRoundBegins)
        {
            if (_ObjectiveCompleted != null)
            {
                // Text priority: a next round can start, then a round-based level, then plain
                // goals completed.
                if (QuestManager.Instance != null && QuestManager.Instance.CanStartNextRound())
                {
                    string roundCompletedText = Localization.Get(_RoundCompletedText);
                    if (!string.IsNullOrEmpty(roundCompletedText))
                    {
                        // {x} is replaced with the one-based round, so round index 0 shows "1".
                        _ObjectiveCompleted.text = roundCompletedText.Replace("{x}", (StageManager.pCurrentRound + 1).ToString());
                    }
                }
                else if (QuestManager.Instance != null && QuestManager.Instance.IsRoundBasedLevel())
                {
                    if (!string.IsNullOrEmpty(Localization.Get(_RoundsCompletedText)))
                    {
                        _ObjectiveCompleted.text = Localization.Get(_RoundsCompletedText);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(Localization.Get(_LevelCompletedText)))
                    {
                        _ObjectiveCompleted.text = Localization.Get(_LevelCompletedText);
                    }
                }
            }

            if (_NextObjectives != null)
            {
                if (!string.IsNullOrEmpty(Localization.Get(_BonusShotText)))
                {
                    _NextObjectives.text = Localization.Get(_BonusShotText);
                }
            }
        }

        base.Show(animate);

        if (_ContainerAnim != null)
        {
            _ContainerAnim.Play("Show");
        }
    }

    public override void Hide(bool animate = true)
    {
        base.Hide(animate);

        // The callback fires once per round-begins display, and the flag is then reset so the next
        // Show fills its labels normally.
        if (mShowOnlyRoundBegins)
        {
            if (OnRoundBeginsShown != null)
            {
                OnRoundBeginsShown();
            }
            mShowOnlyRoundBegins = false;
        }
    }

    /// <summary>
    /// Called when the container's "Show" animation ends; it picks the round-begins clip or the
    /// default clip based on the current mode.
    /// </summary>
    public void OnContainerInAnimComplete()
    {
        if (mShowOnlyRoundBegins)
        {
            _ObjectiveCompletedAnim.Play("ShowRoundBegins");
        }
        else
        {
            _ObjectiveCompletedAnim.PlayDefaultAnim();
        }
    }

    public void ShowRoundComplete()
    {
        // Round-begins-only mode applies while rounds remain. With 3 rounds, index 1 gives 1 < 2,
        // true; index 2 gives false, so the last round gets the full completion texts.
        mShowOnlyRoundBegins = StageManager.pCurrentRound < StageManager.GetMatch()._QuestData.GetNumberOfRounds()-1;
        string roundCompletedText = Localization.Get(_RoundCompletedText);
        if (!string.IsNullOrEmpty(roundCompletedText))
        {
            _ObjectiveCompleted.text = roundCompletedText.Replace("{x}", (StageManager.pCurrentRound + 1).ToString());
        }
        Show(true);
    }

    public void OnBonusShot()
    {
        AnimBase bonusAnim = null;
        // Finds the animation entry whose name matches the default animation of _SecondTextAnim.
        foreach (AnimBase anim in _SecondTextAnim._Anims)
        {
            if (anim._Name == _SecondTextAnim._DefaultAnim)
            {
                bonusAnim = anim;
                break;
            }
        }

        // Sound plays at full volume only when the next-objectives label holds the bonus-shot
        // text, and is muted otherwise.
        if (_NextObjectives.text == Localization.Get(_BonusShotText))
        {
            bonusAnim._Volume = 1;
        }
        else
        {
            bonusAnim._Volume = 0;
        }
    }
}
