using System;
using UnityEngine;
using SelneRa;

/// <summary>
/// One named animation entry of an Anim3D: it moves, scales, rotates and fades the Anim3D's object
/// from the from-values to the to-values, each channel over its own duration after a shared delay,
/// and may play a sound as it starts.
/// </summary>
[Serializable]
public class AnimBase
{
	public enum Category { None, In, Out }
	public enum LoopType { Once, Loop, PingPong }

	public string _Name = "";
	public Category _Category = Category.None;
	public LoopType _Loop = LoopType.Once;
	public float _Delay = 0f;

	public bool _AnimatePosition = false;
	/// <summary>
	/// Positions are offsets from the default position (the local position when the entry first
	/// plays, or when Anim3D.ReInitDefaultPosition names it) instead of local positions.
	/// </summary>
	public bool _RelativePosition = false;
	public Vector3 _FromPosition = Vector3.zero;
	public Vector3 _ToPosition = Vector3.zero;
	public float _PositionDuration = 0f;

	public bool _AnimateScale = false;
	public Vector3 _FromScale = Vector3.one;
	public Vector3 _ToScale = Vector3.one;
	public float _ScaleDuration = 0f;

	public bool _AnimateRotation = false;
	public Vector3 _FromRotation = Vector3.zero;
	public Vector3 _ToRotation = Vector3.zero;
	public float _RotationDuration = 0f;

	public bool _AnimateAlpha = false;
	public float _FromAlpha = 1f;
	public float _ToAlpha = 1f;
	public float _AlphaDuration = 0f;

	public string _SFX = "";
	public float _Volume = 1f;

	/// <summary>
	/// Optional: when a Once entry finishes, _Message is sent to _MessageTarget with the entry name.
	/// </summary>
	public GameObject _MessageTarget;
	public string _Message = "";

	[NonSerialized] private float mElapsed = 0f;
	[NonSerialized] private bool mPlaying = false;
	[NonSerialized] private bool mHasDefaultPosition = false;
	[NonSerialized] private Vector3 mDefaultPosition = Vector3.zero;
	[NonSerialized] private Anim3D mOwner;

	public bool pIsPlaying
	{
		get { return mPlaying; }
	}

	/// <summary>
	/// Delay plus the longest duration among the animated channels.
	/// </summary>
	public float pLength
	{
		get
		{
			float length = 0f;
			if (_AnimatePosition) length = Mathf.Max(length, _PositionDuration);
			if (_AnimateScale) length = Mathf.Max(length, _ScaleDuration);
			if (_AnimateRotation) length = Mathf.Max(length, _RotationDuration);
			if (_AnimateAlpha) length = Mathf.Max(length, _AlphaDuration);
			return _Delay + length;
		}
	}

	/// <summary>
	/// Stops the entry and rewinds it; with inApply the start pose is put on the object at once.
	/// </summary>
	public void Reset(bool inApply)
	{
		mPlaying = false;
		mElapsed = 0f;
		if (inApply && mOwner != null)
		{
			Sample(mOwner.transform, 0f);
		}
	}

	internal void SetOwner(Anim3D inOwner)
	{
		mOwner = inOwner;
	}

	internal void ReInitDefaultPosition(Transform inTarget)
	{
		mDefaultPosition = inTarget.localPosition;
		mHasDefaultPosition = true;
	}

	internal void Start(Transform inTarget, bool inPlaySound)
	{
		if (_RelativePosition && !mHasDefaultPosition)
		{
			ReInitDefaultPosition(inTarget);
		}
		mElapsed = 0f;
		mPlaying = true;
		Sample(inTarget, 0f);
		if (inPlaySound && !string.IsNullOrEmpty(_SFX) && _Volume > 0f)
		{
			AudioController.PlaySFX(_SFX, false, "SFX", _Volume);
		}
	}

	internal void Stop()
	{
		mPlaying = false;
	}

	/// <summary>
	/// Advances the entry; true when a Once entry has just reached its end.
	/// </summary>
	internal bool Advance(Transform inTarget, float inDelta)
	{
		if (!mPlaying)
		{
			return false;
		}
		mElapsed += inDelta;
		float length = pLength;
		if (_Loop == LoopType.Once || length <= _Delay)
		{
			if (mElapsed >= length)
			{
				Sample(inTarget, length);
				mPlaying = false;
				return true;
			}
			Sample(inTarget, mElapsed);
			return false;
		}
		float cycle = length - _Delay;
		if (mElapsed < _Delay)
		{
			Sample(inTarget, mElapsed);
			return false;
		}
		float t = mElapsed - _Delay;
		if (_Loop == LoopType.Loop)
		{
			Sample(inTarget, _Delay + Mathf.Repeat(t, cycle));
		}
		else
		{
			Sample(inTarget, _Delay + Mathf.PingPong(t, cycle));
		}
		return false;
	}

	internal void SendDoneMessage()
	{
		if (_MessageTarget != null && !string.IsNullOrEmpty(_Message))
		{
			_MessageTarget.SendMessage(_Message, _Name, SendMessageOptions.DontRequireReceiver);
		}
	}

	static float Factor(float inTime, float inDuration)
	{
		if (inDuration <= 0f)
		{
			return inTime > 0f ? 1f : 0f;
		}
		return Mathf.Clamp01(inTime / inDuration);
	}

	void Sample(Transform inTarget, float inTime)
	{
		if (inTarget == null)
		{
			return;
		}
		float t = Mathf.Max(0f, inTime - _Delay);
		if (_AnimatePosition)
		{
			Vector3 from = _FromPosition;
			Vector3 to = _ToPosition;
			if (_RelativePosition)
			{
				from += mDefaultPosition;
				to += mDefaultPosition;
			}
			inTarget.localPosition = Vector3.Lerp(from, to, Factor(t, _PositionDuration));
		}
		if (_AnimateScale)
		{
			inTarget.localScale = Vector3.Lerp(_FromScale, _ToScale, Factor(t, _ScaleDuration));
		}
		if (_AnimateRotation)
		{
			inTarget.localEulerAngles = Vector3.Lerp(_FromRotation, _ToRotation, Factor(t, _RotationDuration));
		}
		if (_AnimateAlpha)
		{
			float alpha = Mathf.Lerp(_FromAlpha, _ToAlpha, Factor(t, _AlphaDuration));
			UIWidget widget = inTarget.GetComponent<UIWidget>();
			if (widget != null)
			{
				widget.alpha = alpha;
			}
			else
			{
				UIPanel panel = inTarget.GetComponent<UIPanel>();
				if (panel != null)
				{
					panel.alpha = alpha;
				}
			}
		}
	}
}
