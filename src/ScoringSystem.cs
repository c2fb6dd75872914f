using SelneRa;
using UnityEngine;

/// <summary>
/// The combo meter of one player. Each goal fills the meter by an amount that depends on the goal
/// zone (more for the outer, three-star zone); a miss empties it. The multiplier that scores a goal
/// is the one the meter had filled before that goal, so a full meter shows one step ahead of
/// pCurrentMultiplier until the next goal. The combo booster makes every goal fill more.
/// </summary>
public class ScoringSystem
{
	private static int sMaxCombo = 5;
	// Meter filled by a goal, by zone: 0 no zone, 1 inner, 2 mid, 3 outer.
	private static float[] sZoneProgress = { 0.25f, 0.25f, 0.5f, 1f };

	private int mCurrentMultiplier = 1;
	private float mMultiplierInProgress = 1f;
	private float mComboBonus;

	private bool mHasLastShot;
	private bool mLastShotWasGoal;
	private int mMultiplierBeforeShot;
	private float mProgressBeforeShot;

	public static int GetMaxComboAllowed()
	{
		return sMaxCombo;
	}

	/// <summary>
	/// Reads the combo limit and the fill per goal zone from the game config.
	/// </summary>
	public static void LoadScoreSetup()
	{
		sMaxCombo = Mathf.Max(1, GameDataConfig.GetInt("MaxComboAllowed", 5));
		sZoneProgress = new float[]
		{
			GameDataConfig.GetFloat("ComboProgressNoZone", 0.25f),
			GameDataConfig.GetFloat("ComboProgressInner", 0.25f),
			GameDataConfig.GetFloat("ComboProgressMid", 0.5f),
			GameDataConfig.GetFloat("ComboProgressOuter", 1f)
		};
	}

	public int pCurrentMultiplier
	{
		get { return mCurrentMultiplier; }
	}

	/// <summary>
	/// The multiplier the meter has reached, with the fraction towards the next one (2.6 = x2 and
	/// the bar 60% full).
	/// </summary>
	public float pMultiplierInProgress
	{
		get { return mMultiplierInProgress; }
	}

	public void Init()
	{
		LoadScoreSetup();
		ResetToDefault();
	}

	public void ResetToDefault()
	{
		mCurrentMultiplier = 1;
		mMultiplierInProgress = 1f;
		mComboBonus = 0f;
		mHasLastShot = false;
	}

	/// <summary>
	/// Bots pass inWithoutBonus = true: the combo booster is the local player's.
	/// </summary>
	public void OnGoal(int inScoreRangeIdx, bool inWithoutBonus = false)
	{
		RememberShot(true);
		// The small margin absorbs float error when the meter has just reached a whole step.
		mCurrentMultiplier = Mathf.Min(sMaxCombo, Mathf.FloorToInt(mMultiplierInProgress + 0.001f));
		int zone = Mathf.Clamp(inScoreRangeIdx, 0, sZoneProgress.Length - 1);
		float fill = sZoneProgress[zone] * (inWithoutBonus ? 1f : 1f + mComboBonus);
		mMultiplierInProgress = Mathf.Min(sMaxCombo, mMultiplierInProgress + fill);
	}

	public void OnMiss()
	{
		RememberShot(false);
		mCurrentMultiplier = 1;
		mMultiplierInProgress = 1f;
	}

	/// <summary>
	/// A retake undoes the retaken shot's effect on the meter: the goal's fill when a goal was
	/// scored, the reset when it was a miss.
	/// </summary>
	public void OnShotRetake(bool inGoalHappened)
	{
		if (mHasLastShot && mLastShotWasGoal == inGoalHappened)
		{
			mCurrentMultiplier = mMultiplierBeforeShot;
			mMultiplierInProgress = mProgressBeforeShot;
			mHasLastShot = false;
		}
	}

	/// <summary>
	/// The combo booster's increase, in percent (20 makes every goal fill 20% more).
	/// </summary>
	public void SetComboBonus(float inPercent)
	{
		mComboBonus = inPercent / 100f;
	}

	private void RememberShot(bool inGoal)
	{
		mHasLastShot = true;
		mLastShotWasGoal = inGoal;
		mMultiplierBeforeShot = mCurrentMultiplier;
		mProgressBeforeShot = mMultiplierInProgress;
	}
}
