using System;
using UnityEngine;

/// <summary>
/// The crowd's mood in a match, both from 0 to 1: excitement grows as the match goes on (the drone
/// volume follows it), loyalty is the share of scenarios so far that ended in a goal (the cheers
/// follow it). A change is reported through the update events.
/// </summary>
public class CrowdManager : Singleton<CrowdManager>
{
	public event Action<float> OnExcitementUpdate;
	public event Action<float> OnLoyaltyUpdate;

	public float _StartExcitement = 0.2f;
	public float _StartLoyalty = 0.5f;

	private float mExcitement;
	private float mLoyalty;

	public float Excitement
	{
		get { return mExcitement; }
	}

	public float Loyalty
	{
		get { return mLoyalty; }
	}

	void Awake()
	{
		RegisterSingleton(this);
		mExcitement = _StartExcitement;
		mLoyalty = _StartLoyalty;
	}

	/// <summary>
	/// A new match starts the crowd over and reports both values.
	/// </summary>
	public void MatchInitialized(MatchData.Type inMatchType)
	{
		mExcitement = _StartExcitement;
		mLoyalty = _StartLoyalty;
		if (OnExcitementUpdate != null)
		{
			OnExcitementUpdate(mExcitement);
		}
		if (OnLoyaltyUpdate != null)
		{
			OnLoyaltyUpdate(mLoyalty);
		}
	}

	public void ScenarioInitialized()
	{
		var state = StageManager.matchStateData;
		if (state == null || state.ScenariosPerMatch <= 0)
		{
			return;
		}

		int played = state.currentScenario;
		float progress = Mathf.Clamp01(played / (float)state.ScenariosPerMatch);
		SetExcitement(Mathf.Lerp(_StartExcitement, 1f, progress));
		if (played > 0)
		{
			SetLoyalty(Mathf.Clamp01((float)state.goals / played));
		}
	}

	private void SetExcitement(float inValue)
	{
		if (Mathf.Approximately(mExcitement, inValue))
		{
			mExcitement = inValue;
			return;
		}

		mExcitement = inValue;
		if (OnExcitementUpdate != null)
		{
			OnExcitementUpdate(mExcitement);
		}
	}

	private void SetLoyalty(float inValue)
	{
		if (Mathf.Approximately(mLoyalty, inValue))
		{
			mLoyalty = inValue;
			return;
		}

		mLoyalty = inValue;
		if (OnLoyaltyUpdate != null)
		{
			OnLoyaltyUpdate(mLoyalty);
		}
	}
}
