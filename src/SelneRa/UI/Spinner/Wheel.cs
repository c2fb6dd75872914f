/*
 * Spins sectorsRoot about Z through Update. StartRotation turns at a constant rotationSpeed.
 * StopRotation then plans an eased stop of known length that lands exactly on the chosen sector,
 * and mIsRotating clears when that stop ends. Coroutines can wait on WaitWhileRotating.
 */
using UnityEngine;
using System.Collections;

namespace SelneRa.UI.Spinner
{
	/// <summary>
	/// The turning wheel: spins sectorsRoot at a steady speed, then eases it out so the chosen
	/// sector comes to rest under the pointer (sector i rests at an angle of i * 360 / sector count).
	/// </summary>
	public class Wheel : MonoBehaviour
	{
		public Transform sectorsRoot;
		public WheelSector[] sectors;
		public Anim3D _WheelSpinAnim;
		public GameObject _Highlight;
		public float spinDuration = 3f;
		public float rotationSpeed = 720f;
		public float stopDuration = 2f;
		/// <summary>
		/// Sign of the rotation; values other than 1 and -1 also scale the speed.
		/// </summary>
		public int direction = -1;

		private bool mIsRotating;
		private bool mIsStopping;
		private float mAngle;
		private float mStopStartAngle;
		private float mStopDistance;
		private float mStopTime;
		private float mStopElapsed;

		public bool IsRotating { get { return mIsRotating; } }

		public void StartRotation()
		{
			HideAllHighlights();
			mIsStopping = false;
			mIsRotating = true;
		}

		public void StopRotation(int sector)
		{
			// Ignored unless StartRotation was called first.
			if (!mIsRotating || sectors == null || sectors.Length == 0)
			{
				return;
			}

			// Example: rotationSpeed 720 and stopDuration 2 give baseDistance 720. With mAngle
			// 100, direction -1 and a target of 90, landing is -620 and extra is Repeat(-710, 360)
			// = 10. The stop covers 730 degrees and ends at Repeat(-630, 360) = 90.
			float target = SectorAngle(sector);
			float baseDistance = rotationSpeed * stopDuration * 0.5f;
			float landing = mAngle + direction * baseDistance;
			float extra = Mathf.Repeat((target - landing) * direction, 360f);
			mStopDistance = baseDistance + extra;
			// Eases out with a quadratic curve whose start speed matches the spinning speed.
			mStopTime = 2f * mStopDistance / rotationSpeed;
			mStopStartAngle = mAngle;
			mStopElapsed = 0f;
			mIsStopping = true;
		}

		public IEnumerator WaitWhileRotating()
		{
			while (mIsRotating)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Snaps to the sector at once and cancels any spin or stop.
		/// </summary>
		public void setWheelToSector(int index)
		{
			mIsRotating = false;
			mIsStopping = false;
			SetAngle(SectorAngle(index));
		}

		public void HighlightSector(int index)
		{
			if (_Highlight == null)
			{
				return;
			}
			_Highlight.SetActive(true);
			if (sectors != null && index >= 0 && index < sectors.Length)
			{
				_Highlight.transform.position = sectors[index].transform.position;
			}
		}

		public void HideAllHighlights()
		{
			if (_Highlight != null)
			{
				_Highlight.SetActive(false);
			}
		}

		public void Clear()
		{
			mIsRotating = false;
			mIsStopping = false;
			HideAllHighlights();
			SetAngle(0f);
		}

		void Update()
		{
			if (!mIsRotating)
			{
				return;
			}

			if (!mIsStopping)
			{
				SetAngle(mAngle + direction * rotationSpeed * Time.deltaTime);
				return;
			}

			mStopElapsed += Time.deltaTime;
			float t = mStopTime > 0f ? Mathf.Clamp01(mStopElapsed / mStopTime) : 1f;
			// Ease-out curve: at t = 0.5 the wheel has covered 75% of the stop distance.
			float eased = 1f - (1f - t) * (1f - t);
			SetAngle(mStopStartAngle + direction * mStopDistance * eased);
			if (t >= 1f)
			{
				mIsStopping = false;
				mIsRotating = false;
			}
		}

		float SectorAngle(int index)
		{
			// With no sectors the count is 1, so every index maps to angle 0.
			int count = sectors != null && sectors.Length > 0 ? sectors.Length : 1;
			return Mathf.Repeat(index * 360f / count, 360f);
		}

		void SetAngle(float angle)
		{
			// The angle is kept in 0..360; stop planning measures from this wrapped value.
			mAngle = Mathf.Repeat(angle, 360f);
			Transform root = sectorsRoot != null ? sectorsRoot : transform;
			root.localEulerAngles = new Vector3(0f, 0f, mAngle);
		}
	}
}
