/*
 * Holds one stage's data and, on UpdateSlot, writes its display name and the balls earned over the
 * maximum of three per match.
 */
using SelneRa;
using UnityEngine;

public class MapItemSlot : MonoBehaviour
{

    public UITexture _MapSlot;
    public CGWidget _MapButton;
    public CGWidget _BallsWidget;

    private StageData mStageData;

    public void SetItemSlot(StageData inStageData)
    {
        this.mStageData = inStageData;
    }

    public void UpdateSlot()
    {
        if (mStageData != null)
        {
            _MapButton.SetText(mStageData._DisplayName);
            // For example, 7 balls earned in a stage of 4 matches shows "7/12".
            _BallsWidget.SetText(StageManager.Instance.GetBallsEarnedInStage(mStageData.stage) + "/" + (StageManager.GetMatches(mStageData.stage).Length * 3));
        }
    }

}
