using System;
using UnityEngine;

namespace SelneRa
{
	/// <summary>
	/// The loading screen ResourceManager shows from startup until the loaded level is ready. Its
	/// progress fills on its own (PauseAutoUpdate holds it, e.g. while offline); it completes, hides
	/// and raises _OnLoadingComplete once the level is ready and every WaitList in the scene reports
	/// ready.
	/// </summary>
	public class UiLoadingScreen : MonoBehaviour
	{
		/// <summary>
		/// Seconds the bar takes to fill to 90% while waiting.
		/// </summary>
		public float _FillTime = 3.0f;

		public event Action _OnLoadingComplete;

		private float mProgress = 0.0f;
		private bool mPaused = false;
		private bool mLevelReady = false;
		private bool mComplete = false;

		public float pProgress
		{
			get { return mProgress; }
		}

		public void PauseAutoUpdate(bool inPause)
		{
			mPaused = inPause;
		}

		internal void Show()
		{
			if (mComplete)
			{
				mComplete = false;
				mProgress = 0.0f;
			}
			mLevelReady = false;
			gameObject.SetActive(true);
		}

		internal void SetLevelReady()
		{
			mLevelReady = true;
		}

		private void Update()
		{
			if (mComplete || mPaused)
			{
				return;
			}

			if (_FillTime > 0.0f)
			{
				mProgress = Mathf.Min(0.9f, mProgress + Time.unscaledDeltaTime * 0.9f / _FillTime);
			}

			if (mLevelReady && AreWaitListsReady())
			{
				Complete();
			}
		}

		private static bool AreWaitListsReady()
		{
			WaitList[] waitLists = FindObjectsOfType<WaitList>();
			foreach (WaitList waitList in waitLists)
			{
				if (!waitList.IsReady())
				{
					return false;
				}
			}
			return true;
		}

		private void Complete()
		{
			mProgress = 1.0f;
			mComplete = true;
			Debug.Log("Loading complete : " + Time.realtimeSinceStartup);
			gameObject.SetActive(false);

			if (_OnLoadingComplete != null)
			{
				_OnLoadingComplete();
			}
		}
	}
}
