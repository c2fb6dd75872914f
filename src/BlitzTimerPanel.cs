using UnityEngine;

/// <summary>
/// The Blitz round's clock and score beside the HUD: the time left on the match's blitz clock, in
/// whole seconds rounded up, and the round's score so far.
/// </summary>
public class BlitzTimerPanel : GuiPanel
{
	public UILabel _TimeLabel;
	public UILabel _ScoreLabel;

	public override void Update()
	{
		base.Update();
		if (StageManager.matchStateData == null)
		{
			return;
		}
		_TimeLabel.text = Mathf.CeilToInt(StageManager.matchStateData.TimeRemaining).ToString("00");
		_ScoreLabel.text = StageManager.matchStateData.matchScoreRecord.Score.ToString();
	}
}
