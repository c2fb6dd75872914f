using System;
using UnityEngine;

namespace SelneRa
{
	/// <summary>
	/// The loading screen ResourceManager shows from startup until the loaded level is ready. It
	/// completes, hides and raises _OnLoadingComplete once the level is ready and every WaitList in
	/// the scene reports ready (PauseAutoUpdate holds it, e.g. while offline).
	/// </summary>
	public class UiLoadingScreen : MonoBehaviour
	{
		public event Action _OnLoadingComplete;

		private bool mPaused = false;
		private bool mLevelReady = false;
		private bool mComplete = false;

		public void PauseAutoUpdate(bool inPause)
		{
			mPaused = inPause;
		}

		internal void Show()
		{
			if (mComplete)
			{
				mComplete = false;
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
