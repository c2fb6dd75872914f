// Stand-in for the DeltaDNA SDK: the singleton, made once a launch on an object that lasts the launch, which counts the
// launch in PlayerPrefs ("DDNA_LaunchCount"), and its user id, generated once and kept in PlayerPrefs as the SDK does.
using System;
using UnityEngine;

namespace DeltaDNA
{
	public class DDNA : MonoBehaviour
	{
		private const string UserIdKey = "DDSDK_USER_ID";
		private const string LaunchCountKey = "DDNA_LaunchCount";
		private static DDNA mInstance;

		public static DDNA Instance
		{
			get
			{
				if (mInstance == null)
				{
					GameObject sdk = new GameObject("DeltaDNA");
					DontDestroyOnLoad(sdk);
					mInstance = sdk.AddComponent<DDNA>();
				}
				return mInstance;
			}
		}

		// The SDK starts once a launch: one more launch.
		private void Awake()
		{
			PlayerPrefs.SetInt(LaunchCountKey, PlayerPrefs.GetInt(LaunchCountKey, 0) + 1);
			PlayerPrefs.Save();
		}

		public string UserID
		{
			get
			{
				string id = PlayerPrefs.GetString(UserIdKey, string.Empty);
				if (string.IsNullOrEmpty(id))
				{
					id = Guid.NewGuid().ToString();
					PlayerPrefs.SetString(UserIdKey, id);
				}
				return id;
			}
		}
	}
}
