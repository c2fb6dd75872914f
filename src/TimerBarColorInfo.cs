/*
 * A serializable timer-bar color for a time range, with an optional clock sound.
 */
using System;
using UnityEngine;

[Serializable]
public class TimerBarColorInfo
{
	public Color _Color;
	public float _FromTime;
	public float _ToTime;
	public bool _PlayClockSfx;
}
