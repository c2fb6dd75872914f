using System;
using System.Collections;
using UnityEngine;

namespace SelneRa
{
	/// <summary>
	/// A hidden object kept across scene loads that runs coroutines for plain classes and reports the
	/// application's pause and quit messages. It is made on first use.
	/// </summary>
	public class UtBehaviour : MonoBehaviour
	{
		private static UtBehaviour mInstance;

		public static event Action<bool> OnAppPauseEvent;
		public static event Action OnAppQuit;

		public static UtBehaviour pInstance
		{
			get
			{
				if (mInstance == null)
				{
					GameObject go = new GameObject("UtBehaviour");
					DontDestroyOnLoad(go);
					mInstance = go.AddComponent<UtBehaviour>();
				}
				return mInstance;
			}
		}

		public static Coroutine RunCoroutine(IEnumerator inRoutine)
		{
			if (inRoutine == null)
			{
				return null;
			}
			return pInstance.StartCoroutine(inRoutine);
		}

		private void Awake()
		{
			if (mInstance == null)
			{
				mInstance = this;
			}
		}

		private void OnApplicationPause(bool inPaused)
		{
			if (OnAppPauseEvent != null)
			{
				OnAppPauseEvent(inPaused);
			}
		}

		private void OnApplicationQuit()
		{
			if (OnAppQuit != null)
			{
				OnAppQuit();
			}
		}
	}
}
