/*
 * A stopwatch component that changes time each frame by TimeController.deltaTime times scale while
 * count is true. Counting up, StartTimer(target) sets the goal, and OnComplete fires once time
 * reaches it. Counting down, StartTimer() reloads startTime and counting stops at zero without
 * raising an event. StopTimer raises OnStopped.
 */
using System;
using UnityEngine;

namespace SelneRa
{
	public class Timer : MonoBehaviour
	{
		public float startTime = 0f;
		public float time = 0f;
		public bool countDown = false;
		public bool count = false;
		public float scale = 1f;

		public enum Format
		{
			HHMMSS,
			MMSS,
			MMSSmsms
		}

		public event Action<float> OnComplete;
		public event Action<float> OnStopped;

		private float _targetTime;

		public float elapsedTime
		{
			get { return time; }
		}

		public float normalizedTime
		{
			// Uses _targetTime from StartTimer(float); for example, 15 s of a 60 s target gives
			// 0.25.
			get { return time / _targetTime; }
		}

		public int hours 
		{
			get { 
				float hours = time / 3600f;
				return (int)hours; 
			}
		}

		public int minutes
	    {
	        get	{
				// Total minutes, not wrapped at 60: 3725 s gives 62 minutes, 5 seconds and 1 hour.
				float minutes = time / 60f;
				return (int)minutes;
			}
		}

		public int seconds
		{
			get { 
				float seconds = time % 60f;
				return (int)seconds; 
			}
		}

		public int miliseconds
		{
			get {
				// Hundredths of a second: 12.345 s gives 34.
				float miliseconds = time - (int)time;
				miliseconds *= 100.0f;
				return (int)miliseconds;
			}
		}

		public string timeStamp
		{
			get {

                string mins = this.minutes + string.Empty;
                if (this.minutes < 10)
                    mins = "0" + mins;

                string secs = this.seconds + string.Empty;
                if (this.seconds < 10)
                    secs = "0" + secs;

                string ms = this.miliseconds + string.Empty;
                if (this.miliseconds < 10)
                    ms = "0" + ms;

                // Returns only minutes and seconds; for example, 65.4 s gives "01:05".
                return string.Format( mins + ":" + secs );
			}
		}

		public void StartTimer(float targetTime)
		{
			_targetTime = targetTime;
			countDown = false;
			count = true;
		}

		public void StartTimer()
		{
			if (countDown)
			{
				time = startTime;
				count = true;
			}
			else
			{
				count = true;
			}
		}

		public void StopTimer()
		{
			count = false;

			if (OnStopped != null)
				OnStopped(time);
		}

		public void ResetTimer()
		{
			time = 0f;
		}
		
		void Update ()
		{
			if (count == false)
                return;

			if (countDown)
			{
				time -= TimeController.deltaTime * scale;
				if (time <= 0)
				{
					count = false;
				}
			}
			else
			{
                time += TimeController.deltaTime * scale;
				if (time >= _targetTime)
				{
					count = false;

                    if (OnComplete != null)
                        OnComplete(time);
				}
			}
		}
	}
}
