using UnityEngine;

/// <summary>
/// Goal and miss feedback of a single-player shot: praise text that grows with the goal streak, a
/// miss text, and the score popup at the spot where the ball went in. The popup spot is kept for
/// the multiplayer feedback, which places its own popup there.
/// </summary>
public class ShotFeedbackPanel : GuiPanel
{
	public UILabel goalLabel;
	public GameObject successObject;
	public UILabel missLabel;
	public GameObject _Particles;

	/// <summary>
	/// Localisation keys: goal texts by streak (the last one repeats), and miss texts picked at
	/// random.
	/// </summary>
	public string[] _GoalTexts = new string[] { "goal", "keep_it_going", "greatGoing", "fantastic", "excellent", "incredible", "unreal", "perfection" };
	public string[] _MissTexts = new string[] { "miss", "tryAgain", "oops" };

	private static ShotFeedbackPanel mInstance;
	private static Vector3 mParticlePosition;

	private int mStreak;
	private ScoreParticles3D mScoreParticles;

	public static Vector3 pParticlePosition
	{
		get { return mParticlePosition; }
	}

	/// <summary>
	/// Keeps the spot and shows the multiplier popup there from the panel in use.
	/// </summary>
	public static void ShowScoreParticleAtPosition(Vector3 inPosition, int inMultiplier)
	{
		mParticlePosition = inPosition;
		if (mInstance != null && mInstance.gameObject.activeInHierarchy)
		{
			mInstance.ShowParticles(inMultiplier);
		}
	}

	void OnEnable()
	{
		mInstance = this;
		mStreak = 0;
	}

	void OnDisable()
	{
		if (mInstance == this)
		{
			mInstance = null;
		}
	}

	public void HandleOnGoal()
	{
		mStreak++;
		if (missLabel != null)
		{
			missLabel.gameObject.SetActive(false);
		}

		if (goalLabel != null && _GoalTexts != null && _GoalTexts.Length > 0)
		{
			int index = Mathf.Clamp(mStreak - 1, 0, _GoalTexts.Length - 1);
			goalLabel.text = Localization.Get(_GoalTexts[index]);
		}

		if (successObject != null)
		{
			successObject.SetActive(true);
			PlayTweens(successObject);
		}
	}

	public void HandleOnMiss()
	{
		HandleOnMiss(null);
	}

	/// <summary>
	/// Shows the given miss text, or a random one when none is given.
	/// </summary>
	public void HandleOnMiss(string inMissText)
	{
		mStreak = 0;
		if (successObject != null)
		{
			successObject.SetActive(false);
		}

		if (missLabel != null)
		{
			string key = inMissText;
			if (string.IsNullOrEmpty(key) && _MissTexts != null && _MissTexts.Length > 0)
			{
				key = _MissTexts[Random.Range(0, _MissTexts.Length)];
			}
			missLabel.gameObject.SetActive(true);
			missLabel.alpha = 1f;
			missLabel.text = Localization.Get(key);
			PlayTweens(missLabel.gameObject);
		}
	}

	/// <summary>
	/// Clears the feedback of the last shot and the streak.
	/// </summary>
	public void Deinit()
	{
		mStreak = 0;
		if (successObject != null)
		{
			StopTweens(successObject);
			successObject.SetActive(false);
		}

		if (missLabel != null)
		{
			StopTweens(missLabel.gameObject);
			missLabel.alpha = 0f;
			missLabel.gameObject.SetActive(false);
		}

		if (mScoreParticles != null)
		{
			mScoreParticles.gameObject.SetActive(false);
		}
	}

	private void ShowParticles(int inMultiplier)
	{
		if (_Particles == null)
		{
			return;
		}

		if (mScoreParticles == null)
		{
			GameObject particles = Instantiate(_Particles) as GameObject;
			mScoreParticles = particles != null ? particles.GetComponent<ScoreParticles3D>() : null;
			if (mScoreParticles == null)
			{
				return;
			}
		}

		mScoreParticles.transform.position = mParticlePosition;
		mScoreParticles.transform.rotation = Quaternion.identity;
		mScoreParticles.gameObject.SetActive(true);
		mScoreParticles.SetValues(0, inMultiplier, "Baloon", null);
	}

	private static void PlayTweens(GameObject inObject)
	{
		foreach (UITweener tween in inObject.GetComponents<UITweener>())
		{
			tween.ResetToBeginning();
			tween.Play(true);
		}
	}

	private static void StopTweens(GameObject inObject)
	{
		foreach (UITweener tween in inObject.GetComponents<UITweener>())
		{
			tween.enabled = false;
		}
	}
}
