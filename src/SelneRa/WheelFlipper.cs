/*
 * Flicks this object around the z axis each time the watched wheel turns past a sector, then eases
 * it back. Update sums the angle turned and fires a flick whenever that sum reaches targetFlip
 * minus 10 degrees, and Reset restores the counters for the next spin.
 */
using UnityEngine;
using System.Collections;
using System;
using SelneRa.UI;

namespace SelneRa
{
	namespace UI
	{
		namespace Spinner
		{
			public class WheelFlipper : MonoBehaviour 
			{
				public float angle = 20;
				public float time = 0.4f;
				private float targetFlip = 22.5f;

				[SerializeField]
				private Wheel wheel;
				private float lastAngleCached = 0;
				private float totalAngleMoved = 0;
				private float backValue;

				private Coroutine backCoroutine;

				void Update ()
				{
					if(wheel.IsRotating)
					{
						if(wheel.direction == -1)
						{
							// A rise in z while turning backwards means the angle wrapped past 0;
							// treating the last angle as 360 keeps the step small, e.g. 5 then 355
							// adds 5.
							if(wheel.sectorsRoot.transform.localEulerAngles.z > lastAngleCached)
							{
								lastAngleCached = 360;
							}
						}
						totalAngleMoved += (lastAngleCached)
							- wheel.sectorsRoot.transform.localEulerAngles.z;
						lastAngleCached = wheel.sectorsRoot.transform.localEulerAngles.z;

						bool flipValue = false;
						if(totalAngleMoved >= targetFlip - 10)
						{
							flipValue = true;
							// Integer division: with 8 sectors the next flick comes 45 degrees
							// further on.
							targetFlip += 360 / wheel.sectors.Length;
						}

						if(flipValue)
						{
							if(backValue > 0)
							{
								StopCoroutine(backCoroutine);
							}
							StartCoroutine(SmoothChange(backValue, 1, time, x => 
							{
								transform.eulerAngles = Vector3.forward * angle * x;
								// Lerp clamps, so the forward tween's last frame passes exactly 1
								// and starts the ease back.
								if(x == 1)
								{
									backCoroutine = StartCoroutine(SmoothChange(1, 0, time, 
									                                            x1 =>
									                                            {
										backValue = x1;
										transform.eulerAngles = Vector3.forward * angle * x1;
									}));
								}
							}));
						}
					}
					else
					{
						StopAllCoroutines();
						transform.eulerAngles = Vector3.zero;
					}
				}

				public IEnumerator SmoothChange(float from, float to, float time, Action<float> callback)
				{
					if(callback == null)
						yield break;
					if(time <= 0)
					{
						callback(to);
					}
					float t = 0;
					while(t < time)
					{
						t += Time.deltaTime;
						callback(Mathf.Lerp(from, to, t/time));
						yield return null;
					}
				}

				public void Reset()
				{
					targetFlip = 22.5f;
					lastAngleCached = 0;
					totalAngleMoved = 0;
				}
			}
		}
	}
}
