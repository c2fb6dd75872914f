// Stand-in for the DeltaDNA SDK: the singleton and its user id, generated once and kept in PlayerPrefs as the SDK does.
using System;
using UnityEngine;

namespace DeltaDNA
{
	public class DDNA
	{
		private const string UserIdKey = "DDSDK_USER_ID";
		private static DDNA mInstance;

		public static DDNA Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = new DDNA();
				}
				return mInstance;
			}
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
