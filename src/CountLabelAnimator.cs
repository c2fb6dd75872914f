/*
 * Animates a label counting from a start value to a target over a set time, with a tally sound
 * that stops when the count lands, then runs an optional callback. StartCountAnimation stores the
 * run's settings, and FixedUpdate writes the label each fixed step until the run finishes.
 */
using UnityEngine;
using System;
using SelneRa;

public class CountLabelAnimator : MonoBehaviour
{
	public UILabel countLabel;

	public class CountLabelData
	{
		public CountLabelData(int target, int start = 0, string format = null){
			targetCount = target;
			startCount = start;
			stringFormat = format;
		}
		
		public int targetCount;
		public int startCount;
		public string stringFormat = string.Empty;
		
	}
	
	Action _onAnimationFinished;
	
	int _targetCount;
	float _duration;
	int _curCount;
	int _startCount;
	float _startTime;
	bool _hasFinished;
	string _format;
	
	public int pTargetCount { get { return _targetCount; } }
	public int pStartCount { get { return _startCount; } }
	public bool pHasFinished { get { return _hasFinished; } }
	public int pCurrentCount { get { return _curCount; } }
	
	public void StartCountAnimation(CountLabelData inData, float duration, Action onAnimationFinished = null){
		_targetCount = inData.targetCount;
		_duration = duration;
		_onAnimationFinished = onAnimationFinished;
		_curCount = 0;
		_startCount = inData.startCount;
		_format = inData.stringFormat;
		_startTime = Time.time;
		_hasFinished = false;
		
		AudioController.PlaySFX("ScoreTally1", false, "SFX", 1f, 1f, 0f);
	}
	
	void FixedUpdate()
	{
		if(_hasFinished) return;
		
		// Once the duration has passed, the count is set to the exact target, so truncation never
		// leaves it one short.
		if(Time.time > _startTime + _duration)
		{
			_curCount = _targetCount;
			if(!_hasFinished)
			{
				_hasFinished = true;
				AudioController.Stop("ScoreTally1");
				if(_onAnimationFinished != null){
					_onAnimationFinished();
				}
			}
		}
		else
		{
			float elapsedTime = Time.time - _startTime;
			float percent = elapsedTime / _duration;
			// Mathf.Lerp clamps the fraction to 0..1, and the cast truncates. For example, start
			// 0, target 100, 0.5 s into 2 s gives 25.
			_curCount = (int)Mathf.Lerp(_startCount, _targetCount, percent);
		}
		
		countLabel.text = _curCount.ToString(_format);
	}
 }
