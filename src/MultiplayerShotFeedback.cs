/*
 * Shows per-shot feedback in a multiplayer match. HandleOnGoal advances a local streak, picks a
 * localized cheer, toggles the streak badge from the match's goal streak and replays the success
 * tweens. A coroutine then places a reused score particle. HandleOnMiss resets the streak and
 * shows a random miss phrase. Start must run before these handlers, because it collects the
 * tweeners and builds the phrase tables.
 */
using SelneRa;
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class MultiplayerShotFeedback : GuiPanel
{
	public UILabel streakCountLabel;
	/// <summary>
	/// Match goal streaks at which the streak badge appears. An empty list falls back to any streak
	/// above 1.
	/// </summary>
	public List<int>	_DisplayInARow = new List<int>{3,5,10};

	public UILabel goalLabel;
	public GameObject successObject;
	public Anim3D _ScoreAnim;
	public GameObject _StreakObject;

	public UILabel missLabel;
	public GameObject _Particles;

	UITweener[] successAnims;

	UITweener[] missAnims;

	/// <summary>
	/// Localization keys, where each row is a streak level with three interchangeable phrases.
	/// </summary>
	string[,] _streakText;

	string[] mMissText;

	/// <summary>
	/// A local streak, reset on enable and on a miss, kept separate from the StageManager goal
	/// streak that drives the badge.
	/// </summary>
	int mStreak;
	ScoreParticles3D mScoreParticles;

	void Start()
	{
		successAnims= successObject.GetComponents<UITweener>();
		missAnims   = missLabel.gameObject.GetComponents<UITweener>();

		_streakText = new string[,] { { "goal", "goal", "goal" },
									  { "keep_it_going", "way_to_go", "sweet" },
									  { "greatGoing", "sweet", "keep_it_going" },
									  { "fantastic", "amazing", "unbelievable" },
									  { "excellent", "unbelievable", "marvelous" },
									  { "incredible", "marvelous", "beautiful" },
									  { "beautiful", "amazeballs", "incredible" },
									  { "unreal", "unbelievable", "killin_it" },
									  { "amazeballs", "killin_it", "extraordinary" },
									  { "perfection", "perfection", "perfection" }
									};

		mMissText   = new string[] {"miss", "tryAgain", "oops"};

		if(_ScoreAnim != null)
		{
			_ScoreAnim.gameObject.SetActive(false);
			// The score animation hides itself whenever it finishes.
			_ScoreAnim._OnAnimationDone.AddListener((inAnimComp, inAnimName) =>
			{
				_ScoreAnim.gameObject.SetActive(false);
			});
		}

		missLabel.gameObject.SetActive(false);
		successObject.SetActive(false);
		_StreakObject.SetActive(false);
	}

	void OnEnable()
	{
		mStreak = 0;
	}

	public void HandleOnGoal(int inMultiplier , int inScore, bool showGoalText = true)
	{
		if(showGoalText)
		{
			if(inScore > 0)
			{
				mStreak++;
				
				if(goalLabel != null)
				{
					// An empty localized phrase falls back to the literal GOAL!.
					if(!string.IsNullOrEmpty(Localization.Get(GetStreakText(mStreak))))
					{
						goalLabel.text = Localization.Get(GetStreakText(mStreak));
					}
					else
					{
						goalLabel.text = "GOAL!";
					}
				}
			}

			if(successObject != null)
			{
				successObject.SetActive(true);

			}

			if(_StreakObject != null)
			{
				if(_DisplayInARow != null && _DisplayInARow.Count>0)
				{
					_StreakObject.SetActive(_DisplayInARow.Contains(StageManager.matchStateData.goalStreak));
				}
				else
				{
					_StreakObject.SetActive(StageManager.matchStateData.goalStreak > 1);
				}
			}

			if(inScore > 0 && successAnims != null)
			{
				// Tweens replay on odd local streaks or when the badge shows, so a streak of 2
				// without a milestone skips the replay.
				if(mStreak % 2 != 0 || _StreakObject.activeInHierarchy)
				{
					foreach (UITweener anim in successAnims) {
						if(anim != null)
						{
							anim.ResetToBeginning();
							anim.Play();
						}
					}
				}
			}

			if(streakCountLabel != null)
			{
				streakCountLabel.text = StageManager.matchStateData.goalStreak.ToString();
			}

		}

		if(inScore > 0 && this.gameObject != null && this.gameObject.activeInHierarchy)
		{
			StartCoroutine(ShowScore(inMultiplier, inScore));
		}
	}

	IEnumerator ShowScore(int inMultiplier , int inScore)
	{
		// Waits three frames before spawning the particles.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		if(_Particles != null)
		{
			GameObject particles = null;
			if(mScoreParticles == null)
			{
				// The particles are created once and reused for later goals.
				particles = Instantiate(_Particles);
				mScoreParticles = particles.GetComponent<ScoreParticles3D>();
			}
			else
			{
				particles = mScoreParticles.gameObject;
			}
			
			if(particles != null)
			{
				particles.transform.position = ShotFeedbackPanel.pParticlePosition;
				particles.transform.rotation = Quaternion.identity;
				particles.gameObject.SetActive(true);

				if(mScoreParticles != null)
				{
					// Integer division recovers the base score: 250 at multiplier 3 passes 83, and
					// a multiplier of 0 throws.
					mScoreParticles.SetValues(inScore / inMultiplier, inMultiplier, "Baloon");
				}
			}
		}
	}

	public void HandleOnMiss()
	{
		mStreak = 0;
		if(missLabel != null)
		{
			missLabel.gameObject.SetActive(true);
			missLabel.text = Localization.Get(GetMissText());
		}

		if(missAnims != null && missAnims.Length > 0)
		{
			foreach (UITweener missAnimation in missAnims) {
				missAnimation.ResetToBeginning();
				missAnimation.Play();
			}
		}
	}

	public void HandleOnMissAnimFinished()
	{
		missLabel.gameObject.SetActive(false);
	}

	public void DeInit()
	{
		// Hides the miss label through its alpha and stops its tweens from animating.
		missLabel.alpha = 0;
		if(missAnims != null)
		{
			foreach (UITweener misAnimation in missAnims) {
				misAnimation.enabled =false;
			}
		}

	}

	string GetStreakText(int goalStreak)
	{
		if(_streakText != null)
		{
			int rowCount = _streakText.GetLength(0);

			// A streak of 3 clamps to row 2, and then a random column from 0 to 2 picks the
			// phrase.
			int row = Mathf.Clamp(goalStreak-1,0,rowCount-1);
			row %= rowCount-1;

			int column = UnityEngine.Random.Range(0,3);

			if(row >= rowCount)
			{
				row =0;
			}
			
			return _streakText[row , column];
		}

		return string.Empty;
	}

	string GetMissText()
	{
		if(mMissText != null)
		{
			// Random.Range with ints excludes the upper bound, so every index it returns is valid.
			int randomMiss = UnityEngine.Random.Range(0, mMissText.Length);
			return mMissText[randomMiss];
		}

		return "miss";
	}
}
