/*
 * Shows the result of an opponent's shot in one of two HUD layouts, chosen for each shot by the
 * mode flag. OnShotComplete turns on the matching layout, picks the miss or the score label group,
 * fills in the score text and starts the tweeners. In the two-player layout each tweener is
 * counted as it starts. On2PlayersAnimDone counts down and resets the layout only after the last
 * one finishes. Awake calls SetToDefault, so both layouts start hidden with their tweeners
 * rewound.
 */
using UnityEngine;
using System;

public class HudOpponentShotFeedback : MonoBehaviour
{
	public GameObject _2PlayersParent;
	public GameObject _4PlayersParent;
	public ShotFeedBackInfo _2PlayersShotFeedBack;
	public ShotFeedBackInfo _4PlayersShotFeedBack;

	/// <summary>
	/// Number of two-player tweeners still running. OnShotComplete sets it and On2PlayersAnimDone
	/// decrements it.
	/// </summary>
	private int mAnimPlayCount;

	#region Unity Events

	void Awake ()
	{
		SetToDefault ();
	}

	#endregion

	#region Shot feedback Events

	public void Reset2PlayersShotFeedBack ()
	{
		_2PlayersShotFeedBack._ComboAndScoreLabel.transform.parent.gameObject.SetActive (false);
		_2PlayersShotFeedBack._MissLabel.transform.parent.gameObject.SetActive (false);

		_2PlayersParent.SetActive (false);

		// Rewinding each tweener makes the next Play(true) start from its first frame.
		for (int i = 0; i < _2PlayersShotFeedBack._Tweeners.Length; i++) { // tweeners
			_2PlayersShotFeedBack._Tweeners [i].ResetToBeginning ();
		}	
	}

	public void Reset4PlayersShotFeedBack ()
	{
		_4PlayersShotFeedBack._TotalScoreLabel.transform.parent.gameObject.SetActive (false);
		_4PlayersShotFeedBack._MissLabel.transform.parent.gameObject.SetActive (false);

		_4PlayersParent.SetActive (false);

		for (int i = 0; i < _4PlayersShotFeedBack._Tweeners.Length; i++) { // tweeners
			_4PlayersShotFeedBack._Tweeners [i].ResetToBeginning ();
		}	
	}


	/// <summary>
	/// Called when a shot is complete
	/// </summary>
	/// <param name="score">Score.</param>
	/// <param name="multiplier">Multiplier.</param>
	public void OnShotComplete (int score, int multiplier, bool isFourPlayersMode, int totalScore)
	{		
		bool shotScored = score > 0;
		_2PlayersParent.SetActive (!isFourPlayersMode);
		_4PlayersParent.SetActive (isFourPlayersMode);

		if (isFourPlayersMode) {
			// Only one of the miss and score groups is visible, chosen by whether the score is
			// above zero.
			_4PlayersShotFeedBack._MissLabel.transform.parent.gameObject.SetActive (!shotScored);
			_4PlayersShotFeedBack._TotalScoreLabel.transform.parent.gameObject.SetActive (shotScored);

			if (shotScored) {
				// total score
				_4PlayersShotFeedBack._TotalScoreLabel.text = totalScore.ToString();
			} else { // Miss
				// Only a miss plays the four-player tweeners. On4PlayersMissAnimDone then shows
				// the total score group once the miss animation ends.
				for (int i = 0; i < _4PlayersShotFeedBack._Tweeners.Length; i++) {
					_4PlayersShotFeedBack._Tweeners [i].Play (true);
				}
			}
		} else {
			_2PlayersShotFeedBack._MissLabel.transform.parent.gameObject.SetActive (!shotScored);
			_2PlayersShotFeedBack._ComboAndScoreLabel.transform.parent.gameObject.SetActive (shotScored);

			if (shotScored) {
				// score, maybe multiplier
				bool hasMultiplier = multiplier > 1;
				// The separate total label appears only when the multiplier is above 1.
				_2PlayersShotFeedBack._TotalScoreLabel.gameObject.SetActive (hasMultiplier);

				if (hasMultiplier) {
					// Splits the score back into its parts: score 300 with multiplier 3 gives
					// "3x100" on the combo label and "300" on the total label. Integer division
					// drops any remainder.
					_2PlayersShotFeedBack._ComboAndScoreLabel.text = multiplier + "x" + (score / multiplier).ToString ();
					_2PlayersShotFeedBack._TotalScoreLabel.text = score.ToString(); 
				} else {
					_2PlayersShotFeedBack._ComboAndScoreLabel.text = score.ToString ();
				}
			}

			// The counter restarts from zero for each shot, so after the loop it equals the
			// tweener count, for hits and misses alike.
			mAnimPlayCount = 0;
			for (int i = 0; i < _2PlayersShotFeedBack._Tweeners.Length; i++) { // tweeners
				_2PlayersShotFeedBack._Tweeners [i].Play (true);
				mAnimPlayCount++;
			}
		}
	}

	/// <summary>
	/// Called when any one of the shot feedback (score/miss) animations for default mode is done
	/// </summary>
	public void On2PlayersAnimDone ()
	{
		mAnimPlayCount--;
		// If all the animations are done, reset the feedback window
		if (mAnimPlayCount == 0) {
			Reset2PlayersShotFeedBack ();
		}
	}

	/// <summary>
	/// Called when 4 players miss tween is done, to show the score
	/// </summary>
	public void On4PlayersMissAnimDone ()
	{
		_4PlayersShotFeedBack._TotalScoreLabel.transform.parent.gameObject.SetActive (true);
	}
	#endregion

	#region External Events

	public void SetToDefault ()
	{
		Reset2PlayersShotFeedBack ();
		Reset4PlayersShotFeedBack ();
	}

	#endregion

	#region Local Class

	[System.Serializable]
	public class ShotFeedBackInfo
	{
		public UILabel _ComboAndScoreLabel;
		public UILabel _TotalScoreLabel;
		public UILabel _MissLabel;
		public UITweener[] _Tweeners;
	}

	#endregion
}
